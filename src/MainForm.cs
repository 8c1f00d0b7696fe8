/*
 * Runs a Windows Forms dialog where the user picks an installed product from a combo box and ticks
 * or unticks its research modules, which are then installed or removed through WELRETROController
 * and the selected ResearchModuleManager. When first shown, it checks that the server can be
 * reached, loads the managers, picks a default product and restores the saved summary setting.
 * Each product change rebuilds the module list from selectedModuleContainer, ticking the modules
 * whose state is INSTALLED. ItemCheck then keeps a summary list of pending install and removal
 * entries, and the size of that list drives whether Apply and OK are enabled. Apply and OK both
 * end in performPendingActions, which removes modules first and then installs them, refreshes the
 * states and rebuilds the list.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace Welretro 
{
    public class MainForm : Form 
    {  
		/// <summary>
		/// The one controller shared by every handler; it holds moduleManagerCollection,
		/// selectedModuleContainer and programSettings.
		/// </summary>
		private	WELRETROController welretroController;

		/// <summary>
		/// These constants are the target checked state passed to markOrUnmarkAll: true ticks every
		/// module and false unticks every module.
		/// </summary>
		private const bool mark = true;
		private const bool unmark = false;

		/// <summary>
		/// A parameterless delegate type, so a method can be handed to Control.BeginInvoke, which
		/// takes a Delegate rather than a method group.
		/// </summary>
		private delegate void pendingActionsDelegate();
		pendingActionsDelegate pendingActionsHandler;
		pendingActionsDelegate startupActionsHandler;

		/// <summary>
		/// The ModulesListBox index seen at the previous click; ModulesListBox_Click compares
		/// against it to decide whether to toggle a tick, and updateUserInterface resets it to 0.
		/// </summary>
		private int previousSelectedIndex;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.StatusStrip MainStatusStrip;
		private System.Windows.Forms.ToolStripStatusLabel InstalledToolstripStatusLabel;
		private System.Windows.Forms.ToolStripStatusLabel TotalStatusLabel;
		private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar;
		private System.Windows.Forms.ToolStripMenuItem InstallAllMenuItem;
		private System.Windows.Forms.ToolStripMenuItem UpdateAllMenuItem;
		private System.Windows.Forms.ToolStripMenuItem RemoveAllMenuItem;
		private System.Windows.Forms.ToolTip ToolTip;
		private System.Windows.Forms.Panel MainPanel;
		private System.Windows.Forms.Button DeselectAllButton;
		private System.Windows.Forms.Button SelectAllButton;
		private System.Windows.Forms.Button ApplyButton;
		/// <summary>
		/// The new keyword hides the inherited Form property of the same name, so inside this class
		/// CancelButton means this button field.
		/// </summary>
		private new System.Windows.Forms.Button CancelButton;
		private System.Windows.Forms.CheckedListBox ModulesListBox;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.Label ModulInfoLabel;
		private System.Windows.Forms.ComboBox FSComboBox;
		private System.Windows.Forms.RichTextBox ModulInfoTextBox;
		private System.Windows.Forms.Label DestinationLlabel;
		private System.Windows.Forms.Label ModulesLabel;
		private System.Windows.Forms.CheckBox MoreInfocheckBox;
		private System.Windows.Forms.Label ModulSumLabel;
		private System.Windows.Forms.ListBox ModulSumListBox;
		/// <summary>
		/// This hides Form.HelpButton (a bool property) in the same way, so HelpButton here is the
		/// button that opens the help form.
		/// </summary>
		private new System.Windows.Forms.Button HelpButton;
		
		public MainForm()
		{
			this.InitializeComponent();

			this.welretroController = new WELRETROController();

			// Apply queues this delegate with BeginInvoke, so the work runs on the UI thread after
			// the click handler has returned.
			this.pendingActionsHandler = new pendingActionsDelegate(this.performPendingActions);

			this.startupActionsHandler = new pendingActionsDelegate(welretroController.performStartupActions);
		}

		/// <summary>
		/// Returns true as soon as canConnectToServer succeeds; otherwise it shows
		/// noInternetMessage with Retry and Cancel, tries again on each Retry, and returns false
		/// once the user picks Cancel.
		/// </summary>
		private bool checkInternetConnection(string noInternetMessage)
		{
			bool isConnected = this.welretroController.canConnectToServer();

			if( isConnected)
			{
				return isConnected;
			}

			DialogResult result = MessageBox.Show(noInternetMessage, "Hiba", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);

			if( result == DialogResult.Cancel)
			{
				return isConnected;
			}	

			do
			{
				isConnected = this.welretroController.canConnectToServer();

				if( isConnected)
				{
					break;
				}

				result = MessageBox.Show(noInternetMessage, "Hiba", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);

			} while ( result == DialogResult.Retry && !isConnected);

			return isConnected;
		}
		
		/// <summary>
		/// The startup order matters: the connection check and the installed-product check come
		/// before the controller's startup actions, and the combo box is filled only after those
		/// actions have run. Every failure closes the form.
		/// </summary>
		private void MainForm_Shown(object sender, EventArgs e)
		{
			// Clears the accept button so that Enter no longer presses OK, which would apply
			// changes and close the form; MainForm_KeyDown uses Enter to move focus to the module
			// list instead.
			this.AcceptButton = null;

			string rememberMoreInfoCheckBoxSetting;

			// A default pair with Key 0; the search loops below overwrite it with the matching
			// manager.
			KeyValuePair<int, ResearchModuleManager> runningFsProductManagerContainer = new KeyValuePair<int,ResearchModuleManager>();

			this.welretroController.deleteIndexFiles();

			// Keeps the user out of the controls during the checks below; MainPanel_EnabledChanged
			// shows the wait cursor meanwhile.
			this.MainPanel.Enabled = false;

			if( !this.checkInternetConnection("A Kutatási modul kezelő nem tud csatlakozni az internethez. Az \"ismét\" gomb megnyomásával megkísérelheti újra a csatlakozást. A \"Mégse\" gombra kattintva kilép a program."))
			{
				this.Close();
				return;
			}

			if( FSProductInfo.GetInstalledFsProducts().Count == 0 )
			{
				WELRETROController.showMessageDialog("Nem található telepített fenverix termék. A Kutatási modul kezelő kilép.", "Hiba");
				this.Close();
				return;
			}

			this.welretroController.performStartupActions();

			this.MainPanel.Enabled = true;
			
			// The combo entries follow the collection's enumeration order, and SelectedIndex is
			// later set from a collection Key. This relies on each Key being equal to the combo
			// position of its entry, because changeProduct indexes the collection by
			// SelectedIndex.
			foreach( KeyValuePair<int, ResearchModuleManager> managerContainer in this.welretroController.moduleManagerCollection )
			{
				this.FSComboBox.Items.Add(managerContainer.Value.productInfo.ToString());
			}

			this.ModulInfoTextBox.AccessibleName = "Leírás";

			if( this.FSComboBox.Items.Count == 0)
			{
				WELRETROController.showMessageDialog("Nem található telepített fenverix szoftver", "Hiba");
				this.Close();
				return;
			}

			// The first loop takes any manager whose lowercased name contains the running
			// product's token, and the second loop replaces it with any match of a higher version.
			// For example, matches at versions 11 and 13 select the Key of the version 13 manager.
			// Setting SelectedIndex raises SelectedIndexChanged, and that fills the module list.
			if( FSProductInfo.runningFsProduct == "jaws")
			{
				foreach( KeyValuePair<int, ResearchModuleManager> managerContainer in this.welretroController.moduleManagerCollection)
				{
					if(managerContainer.Value.productInfo.name.ToLower().Contains("jaws"))
					{
						runningFsProductManagerContainer = managerContainer;
						break;
					}
				}

				foreach(KeyValuePair<int, ResearchModuleManager> managerContainer in this.welretroController.moduleManagerCollection)
				{
					if( managerContainer.Value.productInfo.name.ToLower().Contains("jaws") && managerContainer.Value.productInfo.version > runningFsProductManagerContainer.Value.productInfo.version)
					{
						runningFsProductManagerContainer = managerContainer;
					}
				}

				this.FSComboBox.SelectedIndex = runningFsProductManagerContainer.Key;
			}

			else if (FSProductInfo.runningFsProduct == "magic")
			{
				foreach( KeyValuePair<int, ResearchModuleManager> managerContainer in this.welretroController.moduleManagerCollection)
				{
					if(managerContainer.Value.productInfo.name.ToLower().Contains("magic"))
					{
						runningFsProductManagerContainer = managerContainer;
						break;
					}
				}

				foreach(KeyValuePair<int, ResearchModuleManager> managerContainer in this.welretroController.moduleManagerCollection)
				{
					if( managerContainer.Value.productInfo.name.ToLower().Contains("magic") && managerContainer.Value.productInfo.version > runningFsProductManagerContainer.Value.productInfo.version)
					{
						runningFsProductManagerContainer = managerContainer;
					}
				}

				this.FSComboBox.SelectedIndex = runningFsProductManagerContainer.Key;
			}

			else
			{
				// If the running product is neither token, the first product in the combo box is
				// used.
				this.FSComboBox.SelectedIndex = 0;
			}

			this.FSComboBox.Focus();

			// If no MoreInfoCheckBox setting exists yet, it is stored as unchecked; the settings
			// are saved only later, in MoreInfocheckBox_CheckedChanged.
			try
			{
				rememberMoreInfoCheckBoxSetting = this.welretroController.programSettings["MoreInfoCheckBox"];

			}
			catch(KeyNotFoundException)
			{
				rememberMoreInfoCheckBoxSetting = "unchecked";

				this.welretroController.programSettings.Add("MoreInfoCheckBox", rememberMoreInfoCheckBoxSetting);
			}

			// Setting Checked raises CheckedChanged, which shows the summary, enlarges the form
			// and saves the settings. When the setting is unchecked no event fires, and the
			// collapsed layout from the designer stays.
			if( rememberMoreInfoCheckBoxSetting == "checked")
			{
				this.MoreInfocheckBox.Checked = true;
			}
		}

		/// <summary>
		/// Rebuilds the module list and the status labels for selectedModuleContainer. It empties
		/// the summary, so any pending ticks for the previous product are lost and Apply and OK
		/// start disabled.
		/// </summary>
		private void updateUserInterface()
		{
			//Update listboxes
			
			this.ModulesListBox.Items.Clear();

			this.ModulSumListBox.Items.Clear();

			this.ApplyButton.Enabled = false;
			this.OkButton.Enabled = false;

			if( this.welretroController.selectedModuleContainer != null)
			{
				// ModulesListBox is sorted, so an item's position is not the order in which it was
				// added; the next loop therefore looks each module up by its displayed name.
				foreach (ResearchModuleInfo module in this.welretroController.selectedModuleContainer.additionalResearchModules.Values)
				{
					this.ModulesListBox.Items.Add(module.name);
				}

				// A module starts ticked exactly when its state is INSTALLED, so a tick that differs from
				// this is a pending change.
				for( int i = 0; i < this.ModulesListBox.Items.Count; i ++)
				{
					if( this.welretroController.selectedModuleContainer.additionalResearchModules[this.ModulesListBox.Items[i].ToString()].state == (int)ResearchModuleInfo.moduleStates.INSTALLED)
					{
						// SetItemChecked raises ItemCheck; for an INSTALLED module becoming
						// Checked, that handler only removes a removal entry, so the summary that
						// was just cleared stays empty.
						this.ModulesListBox.SetItemChecked(i, true);
					}
				}
			}

			this.TotalStatusLabel.Text = "Összes: " + this.ModulesListBox.Items.Count.ToString();

			int	installedModulesCount = 0;

			foreach ( ResearchModuleInfo module in this.welretroController.selectedModuleContainer.additionalResearchModules.Values )
			{           
				if( module.state == (int)ResearchModuleInfo.moduleStates.INSTALLED)
				{
					installedModulesCount++;
				}
			}

			this.InstalledToolstripStatusLabel.Text = "Telepítve: " + installedModulesCount.ToString();

			this.Cursor = Cursors.Default;

			this.previousSelectedIndex = 0;
		}

		/// <summary>
		/// The containerIndex is used directly as a key into moduleManagerCollection.
		/// </summary>
		private void changeProduct( int containerIndex)
		{
			this.welretroController.selectedModuleContainer = this.welretroController.moduleManagerCollection[containerIndex];

			this.updateUserInterface();
		}

		private void FSComboBox_Click(object sender, EventArgs e)
		{
			if( this.FSComboBox.SelectedIndex != -1)
			{
				this.changeProduct(this.FSComboBox.SelectedIndex);
			}

		}

		private void FSComboBox_KeyDown(object sender, KeyEventArgs e)
		{
			if( e.KeyCode == Keys.Enter && e.Modifiers == Keys.None)
			{
				if(  this.FSComboBox.SelectedIndex != -1)
				{
					this.changeProduct(this.FSComboBox.SelectedIndex);
				}
			}
		}

		/// <summary>
		/// This fires both on user selection and when SelectedIndex is set in MainForm_Shown.
		/// </summary>
		private void FSComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{	
			this.changeProduct(this.FSComboBox.SelectedIndex);
		}

		private void SelectAllButton_Click(object sender, EventArgs e)
		{
			this.markOrUnmarkAll(MainForm.mark);
		}

		private void DeselectAllButton_Click(object sender, EventArgs e)
		{
			this.markOrUnmarkAll(MainForm.unmark);
		}

		/// <summary>
		/// Only items whose tick differs from the target are changed, so ItemCheck fires once per
		/// real change and the summary gains or loses exactly those entries.
		/// </summary>
		private void markOrUnmarkAll(bool action)
		{
			for( int i = 0; i< this.ModulesListBox.Items.Count; i++)
			{
				if( this.ModulesListBox.GetItemChecked(i) != action)
				{
					this.ModulesListBox.SetItemChecked(i, action);
				}
			}
		}

		/// <summary>
		/// Selecting the first item when the list gains focus shows that module's description
		/// through SelectedIndexChanged.
		/// </summary>
		private void ModulesListBox_Enter (object sender, EventArgs e)
		{
			if( this.ModulesListBox.SelectedIndex == -1 && this.ModulesListBox.Items.Count != 0)
			{
				this.ModulesListBox.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// ItemCheck fires before the checked state changes, so e.NewValue is the coming state. The
		/// module's state is compared with it: INSTALLED is counted as installed and CAN_BE_INSTALLED as not
		/// installed.
		/// </summary>
		private void ModulesListBox_ItemCheck(object sender, ItemCheckEventArgs e) 
		{
			int state;
			string moduleName;

			moduleName = this.ModulesListBox.Items[e.Index].ToString();

			state = this.welretroController.selectedModuleContainer.additionalResearchModules[moduleName].state;

			// The count is read before this change is recorded; handlers such as
			// ModulesListBox_Click and MainForm_KeyDown recompute the button state afterwards.
			if( this.ModulSumListBox.Items.Count > 0)
			{
				this.ApplyButton.Enabled = true;
				this.OkButton.Enabled = true;
			}
			else
			{
				this.ApplyButton.Enabled = false;
				this.OkButton.Enabled = false;
			}

			// There are four cases. Ticking an installable module adds an install entry, and
			// unticking an installed module adds a removal entry. The reverse actions cancel any
			// such entry that exists. Modules in any other state add nothing.
			if( e.NewValue == CheckState.Checked && state == (int)ResearchModuleInfo.moduleStates.CAN_BE_INSTALLED)
			{
				this.ModulSumListBox.Items.Add( moduleName + " telepítése");

				this.ApplyButton.Enabled = true;
				this.OkButton.Enabled = true;
			}
			else if( e.NewValue == CheckState.Checked && state == (int)ResearchModuleInfo.moduleStates.INSTALLED)
			{
				if( this.ModulSumListBox.Items.Contains( moduleName + " eltávolítása"))
				{
					this.ModulSumListBox.Items.RemoveAt( this.ModulSumListBox.Items.IndexOf( moduleName + " eltávolítása") );
				}

				// Re-ticking an installed module only cancels a pending removal, so the button
				// state set above is left unchanged.
				return;
			}

			else if(  e.NewValue == CheckState.Unchecked && state == (int)ResearchModuleInfo.moduleStates.INSTALLED)
			{
				this.ModulSumListBox.Items.Add( moduleName + " eltávolítása");
				
				this.ApplyButton.Enabled = true;
				this.OkButton.Enabled = true;
			}

			else if( e.NewValue == CheckState.Unchecked && state == (int)ResearchModuleInfo.moduleStates.CAN_BE_INSTALLED)
			{
				if( this.ModulSumListBox.Items.Contains( moduleName + " telepítése"))
				{
					this.ModulSumListBox.Items.RemoveAt( this.ModulSumListBox.Items.IndexOf( moduleName + " telepítése") );
				}
			}
		}

		private void SelectAllButton_KeyDown( object sender, KeyEventArgs e)
		{
			// This handler is shared by both select buttons, and the sender decides whether to
			// tick or untick. The operators | and & act on bools here, so the result matches ||
			// and &&.
			if( (e.KeyCode == Keys.Space | e.KeyCode == Keys.Enter) & (e.Modifiers == Keys.None) )
			{

				if( sender == this.SelectAllButton)
				{
					this.markOrUnmarkAll(MainForm.mark);
				}

				else 
				{
					this.markOrUnmarkAll(MainForm.unmark);
				}

			}
		}

		private void ApplyButton_Click(object sender, EventArgs e)
		{
			// Disabling the panel first puts the wait cursor in place before the queued
			// performPendingActions runs.
			this.MainPanel.Enabled = false;

			this.ModulesListBox.BeginInvoke(this.pendingActionsHandler);
		}

		private void showHelp()
		{
			HelpForm helpForm = new HelpForm();

			helpForm.ShowDialog();
		}

		/// <summary>
		/// The decisions come from each item's tick compared with its stored state, not from the
		/// summary text. Removals run before installs. Each result is sorted into success and
		/// failure lists for the final message.
		/// </summary>
		private void performPendingActions()
		{
			ArrayList installedModules = new ArrayList();
			ArrayList modulesWithInstallerErrors = new ArrayList();
			ArrayList uninstalledModules = new ArrayList();
			ArrayList uninstallErrorModules = new ArrayList();
			
			string message;

		/*
		 *  Eltávolítjuk a telepített, de jelölés nélküli modulokat.
		 */
			
			for( int i = 0; i < this.ModulesListBox.Items.Count; i++)
			{
				string moduleName;
				ResearchModuleInfo module;

				moduleName = this.ModulesListBox.Items[i].ToString();
				module = this.welretroController.selectedModuleContainer.additionalResearchModules[moduleName];

				// Only unticked modules with state INSTALLED are removed. Any result other than SUCCESS
				// puts the module on the error list.
				if( !this.ModulesListBox.GetItemChecked(i) && this.welretroController.selectedModuleContainer.additionalResearchModules[moduleName].state == (int)ResearchModuleInfo.moduleStates.INSTALLED)
				{

					if( this.welretroController.selectedModuleContainer.uninstallModule( module ) == ResearchModuleManager.SUCCESS)
					{
						uninstalledModules.Add(module);
					}
					else
					{
						uninstallErrorModules.Add(module);
					}
				}
			}

		/*
		 *  Telepítjük a jelölést kapott, még nem telepített modulokat.
		 */

			for ( int i = 0; i < this.ModulesListBox.Items.Count; i++)
			{
				string moduleName;
				ResearchModuleInfo module;

				moduleName = this.ModulesListBox.Items[i].ToString();
				module = this.welretroController.selectedModuleContainer.additionalResearchModules[moduleName];

                // Only ticked modules with state CAN_BE_INSTALLED are installed.
                if ( this.ModulesListBox.GetItemChecked(i) && this.welretroController.selectedModuleContainer.additionalResearchModules[moduleName].state == (int)ResearchModuleInfo.moduleStates.CAN_BE_INSTALLED)
				{
					if( this.welretroController.selectedModuleContainer.installModule(module) == ResearchModuleManager.SUCCESS)
					{
						installedModules.Add(module);
					}
					else
					{
						modulesWithInstallerErrors.Add(module);
					}
				}
			}

			// This is called with the module dictionary before the list is rebuilt, so
			// updateUserInterface ticks the modules from the states this call leaves behind.
			this.welretroController.selectedModuleContainer.setModulesState(this.welretroController.selectedModuleContainer.additionalResearchModules);

			this.updateUserInterface();

			this.MainPanel.Enabled = true;

			// The message gains one section for each non-empty list. For example, two successful
			// installs and one failed removal give the install count line followed by the failed
			// removal list. The dialog is skipped when nothing was attempted.
			message = "";

			if( installedModules.Count != 0)
			{
				message += installedModules.Count.ToString() + " modul sikeresen telepítve.\n";
				message += "\n";
			}
			
			if( modulesWithInstallerErrors.Count != 0)
			{
				message += "Az alábbi modulok telepítése sikertelen:\n";

				foreach(ResearchModuleInfo module in modulesWithInstallerErrors)
				{
					message += module.name + ";";
				}

				message += "\n";
			}

			if( uninstalledModules.Count != 0)
			{
				message += uninstalledModules.Count.ToString() + " modul sikeresen eltávolítva.\n";
				message += "\n";
			}

			if ( uninstallErrorModules.Count != 0)
			{
				message += "Az alábbi modulok eltávolítása közben hiba lépett fel. Ezeket a program a továbbiakban nem telepítettnek jelöli:\n";

				foreach( ResearchModuleInfo module in uninstallErrorModules)
				{
					message += module.name + "; ";
				}

				message += "\n";
			}

			if( message.Length != 0)
			{
				WELRETROController.showMessageDialog(message, "Információ");
			}

			this.ModulesListBox.Focus();
		}
	
		private void workInBackground()
		{
			if (!this.ApplyButton.Enabled)
			{
				return;
			}

			Thread thread = new Thread(new ThreadStart(workInBackground));

			thread.Name = "Alkalmaz";
			thread.IsBackground = true;

			thread.Start();

			this.ModulesListBox.Items.Clear();

			this.welretroController.selectedModuleContainer.setModulesState(this.welretroController.selectedModuleContainer.additionalResearchModules);

			this.MainPanel.Enabled = false;
		}

		/// <summary>
		/// Runs the pending actions synchronously on the click, then closes the form.
		/// </summary>
		private void OkButton_Click(object sender, EventArgs e)
		{

			this.performPendingActions();

			this.welretroController.deleteIndexFiles();

			this.Close();
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			this.welretroController.deleteIndexFiles();

			this.Close();
		}

		/// <summary>
		/// SelectedIndex is -1 after the list is cleared, so there is nothing to describe.
		/// </summary>
		private void ModulesListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			string moduleName;
			ResearchModuleInfo module;

			if( this.ModulesListBox.SelectedIndex == -1)
			{
				return;
			}

			moduleName = this.ModulesListBox.Items[this.ModulesListBox.SelectedIndex].ToString();

			module = this.welretroController.selectedModuleContainer.additionalResearchModules[moduleName];

			this.ModulInfoTextBox.Text = module.description;
		}

		/// <summary>
		/// This keeps the cursor tied to the panel state: a wait cursor while the panel is
		/// disabled, the default cursor otherwise.
		/// </summary>
		private void MainPanel_EnabledChanged(object sender, EventArgs e)
		{
			if (this.MainPanel.Enabled)
			{
				this.Cursor = Cursors.Default;
			}
			else
			{
				this.Cursor = Cursors.WaitCursor;
			}
		}

		private void MainForm_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			this.showHelp();
		}

		private void ModulesListBox_Click(object sender, EventArgs e)
		{
			/*
			 *  A module lista kitöltésére a SelectedIndexChanged esemény nem alkalmas. Ha a lista több, mint 1 items-t tartalmaz,
			 *  és a 2. items-on végzünk -és csak ott- műveletet, akkor nem történik index változás, így nem is jön létre eseményként
			 *  esemény. A click azonban sikeres.
			 */

			if( this.ModulSumListBox.Items.Count > 0)
			{
				this.ApplyButton.Enabled = true;
				this.OkButton.Enabled = true;
			}
			else
			{
				this.ApplyButton.Enabled = false;
				this.OkButton.Enabled = false;
			}

			// The control toggles an item by itself when an already selected item is clicked, so
			// the code toggles only when the click moved to a new index. For example, with a
			// previous index of 2, a click on item 4 toggles it here, and a second click on item 4
			// is left to the control.
			if ( this.previousSelectedIndex != this.ModulesListBox.SelectedIndex)
			{
				this.ModulesListBox.SetItemChecked( this.ModulesListBox.SelectedIndex, !this.ModulesListBox.GetItemChecked(this.ModulesListBox.SelectedIndex));
			}

			this.previousSelectedIndex = this.ModulesListBox.SelectedIndex;
		}

		/// <summary>
		/// Saves the choice, shows or hides the summary, and moves the buttons and the form by the
		/// summary's height. The shift is measured from controls that do not move, so hiding
		/// exactly undoes showing.
		/// </summary>
		private void MoreInfocheckBox_CheckedChanged(object sender, EventArgs e)
		{
			int verticalShift;

			if( this.MoreInfocheckBox.Checked)
			{
				this.welretroController.programSettings["MoreInfoCheckBox"] = "checked";
			}
			else
			{
				this.welretroController.programSettings["MoreInfoCheckBox"] = "unchecked";
			}

			this.ModulSumLabel.Visible = this.ModulSumListBox.Visible = this.MoreInfocheckBox.Checked;

			// Using the designer values, (337 + 95) - 313 + 10 = 129 pixels.
			verticalShift = (this.ModulSumListBox.Location.Y + this.ModulSumListBox.Size.Height) - this.ModulSumLabel.Location.Y + 10;

			if( !this.ModulSumLabel.Visible)
			{
				this.OkButton.Location = new System.Drawing.Point( this.OkButton.Location.X, this.OkButton.Location.Y - verticalShift);
				this.CancelButton.Location = new Point( this.CancelButton.Location.X, this.CancelButton.Location.Y - verticalShift);
				this.ApplyButton.Location = new Point( this.ApplyButton.Location.X, this.ApplyButton.Location.Y - verticalShift);
				this.HelpButton.Location = new Point( this.HelpButton.Location.X, this.HelpButton.Location.Y - verticalShift);
				
				this.Size = new Size( this.Width, this.Height - verticalShift);
				this.MainPanel.Size = new Size(this.MainPanel.Size.Width, this.MainPanel.Size.Height - verticalShift);
			}
			else
			{
				this.Size = new Size( this.Width, this.Height + verticalShift);
				this.MainPanel.Size = new Size(this.MainPanel.Size.Width, this.MainPanel.Size.Height + verticalShift);

				this.OkButton.Location = new Point( this.OkButton.Location.X, this.OkButton.Location.Y + verticalShift);
				this.CancelButton.Location = new Point( this.CancelButton.Location.X, this.CancelButton.Location.Y + verticalShift);
				this.ApplyButton.Location = new Point( this.ApplyButton.Location.X, this.ApplyButton.Location.Y + verticalShift);
				this.HelpButton.Location = new Point( this.HelpButton.Location.X, this.HelpButton.Location.Y + verticalShift);
			}

			this.welretroController.saveProgramSettings();
		}

		private void HelpButton_Click(object sender, EventArgs e)
		{
			this.showHelp();
		}

		/// <summary>
		/// This enables Apply and OK whenever the summary holds at least one entry.
		/// </summary>
		private void ModulSumListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if( this.ModulSumListBox.Items.Count == 0 && this.ModulSumListBox.SelectedIndex == -1)
			{
				this.ApplyButton.Enabled = false;
				this.OkButton.Enabled = false;
			}
			else
			{
				this.ApplyButton.Enabled = true;
				this.OkButton.Enabled = true;
			}
		}

		/// <summary>
		/// Selecting the first entry when the summary gains focus gives it a current item.
		/// </summary>
		private void ModulSumListBox_Enter(object sender, EventArgs e)
		{
			if( this.ModulSumListBox.SelectedIndex == -1 && this.ModulSumListBox.Items.Count != 0)
			{
				this.ModulSumListBox.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// KeyPreview is on, so this runs for every key before the focused control does. It
		/// recomputes Apply and OK from the summary size, F1 opens help, and Enter focuses the
		/// module list.
		/// </summary>
		private void MainForm_KeyDown(object sender, KeyEventArgs e)
		{
			if( this.ModulSumListBox.Items.Count > 0)
			{
				this.ApplyButton.Enabled = true;
				this.OkButton.Enabled = true;
			}
			else
			{
				this.ApplyButton.Enabled = false;
				this.OkButton.Enabled = false;
			}

			if( e.KeyCode == Keys.F1 && e.Modifiers == Keys.None)
			{
				this.showHelp();
			}

			if( e.KeyCode == Keys.Enter && e.Modifiers == Keys.None)
			{
				this.ModulesListBox.Focus();
			}
		}

		/// <summary>
		/// Focusing the description box recomputes Apply and OK from the summary size.
		/// </summary>
		private void ModulInfoTextBox_Enter(object sender, EventArgs e)
		{
			if( this.ModulSumListBox.Items.Count > 0 )
			{
				this.ApplyButton.Enabled = true;
				this.OkButton.Enabled = true;
			}
			else
			{
				this.ApplyButton.Enabled = false;
				this.OkButton.Enabled = false;
			}
		}

		/// <summary>
		/// The components container owns the tooltip and is disposed together with the form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing && this.components != null)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds and places the controls. Both list boxes are sorted, the summary label and list
		/// start hidden, Apply starts disabled, KeyPreview is on, and the Shown and KeyDown
		/// handlers of the form are wired here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.MainStatusStrip = new System.Windows.Forms.StatusStrip();
			this.TotalStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.InstalledToolstripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
			this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.DeselectAllButton = new System.Windows.Forms.Button();
			this.SelectAllButton = new System.Windows.Forms.Button();
			this.MainPanel = new System.Windows.Forms.Panel();
			this.HelpButton = new System.Windows.Forms.Button();
			this.ModulSumListBox = new System.Windows.Forms.ListBox();
			this.ModulSumLabel = new System.Windows.Forms.Label();
			this.MoreInfocheckBox = new System.Windows.Forms.CheckBox();
			this.ApplyButton = new System.Windows.Forms.Button();
			this.CancelButton = new System.Windows.Forms.Button();
			this.ModulesListBox = new System.Windows.Forms.CheckedListBox();
			this.OkButton = new System.Windows.Forms.Button();
			this.ModulInfoLabel = new System.Windows.Forms.Label();
			this.FSComboBox = new System.Windows.Forms.ComboBox();
			this.ModulInfoTextBox = new System.Windows.Forms.RichTextBox();
			this.DestinationLlabel = new System.Windows.Forms.Label();
			this.ModulesLabel = new System.Windows.Forms.Label();
			this.MainStatusStrip.SuspendLayout();
			this.MainPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// MainStatusStrip
			// 
			this.MainStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.TotalStatusLabel,
			this.InstalledToolstripStatusLabel,
			this.toolStripProgressBar});
			this.MainStatusStrip.Location = new System.Drawing.Point(0, 359);
			this.MainStatusStrip.Name = "MainStatusStrip";
			this.MainStatusStrip.Size = new System.Drawing.Size(360, 22);
			this.MainStatusStrip.TabIndex = 30;
			// 
			// TotalStatusLabel
			// 
			this.TotalStatusLabel.Name = "TotalStatusLabel";
			this.TotalStatusLabel.Size = new System.Drawing.Size(42, 17);
			this.TotalStatusLabel.Text = "Összes";
			// 
			// InstalledToolstripStatusLabel
			// 
			this.InstalledToolstripStatusLabel.Name = "InstalledToolstripStatusLabel";
			this.InstalledToolstripStatusLabel.Size = new System.Drawing.Size(56, 17);
			this.InstalledToolstripStatusLabel.Text = "Telepített";
			// 
			// toolStripProgressBar
			// 
			this.toolStripProgressBar.Name = "toolStripProgressBar";
			this.toolStripProgressBar.Size = new System.Drawing.Size(100, 16);
			// 
			// DeselectAllButton
			// 
			this.DeselectAllButton.AccessibleName = "Összes bejelölés törlése";
			this.DeselectAllButton.Image = Welretro.Properties.Resources.deselectall;
			this.DeselectAllButton.Location = new System.Drawing.Point(309, 165);
			this.DeselectAllButton.Name = "DeselectAllButton";
			this.DeselectAllButton.Size = new System.Drawing.Size(36, 34);
			this.DeselectAllButton.TabIndex = 8;
			this.ToolTip.SetToolTip(this.DeselectAllButton, "Összes bejelölés törlése");
			this.DeselectAllButton.UseVisualStyleBackColor = true;
			this.DeselectAllButton.Click += new System.EventHandler(this.DeselectAllButton_Click);
			this.DeselectAllButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SelectAllButton_KeyDown);
			// 
			// SelectAllButton
			// 
			this.SelectAllButton.AccessibleName = "Összes bejelölése";
			this.SelectAllButton.Image = Welretro.Properties.Resources.selectall;
			this.SelectAllButton.Location = new System.Drawing.Point(309, 120);
			this.SelectAllButton.Name = "SelectAllButton";
			this.SelectAllButton.Size = new System.Drawing.Size(36, 34);
			this.SelectAllButton.TabIndex = 7;
			this.ToolTip.SetToolTip(this.SelectAllButton, "Összes bejelölése");
			this.SelectAllButton.UseVisualStyleBackColor = true;
			this.SelectAllButton.Click += new System.EventHandler(this.SelectAllButton_Click);
			this.SelectAllButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SelectAllButton_KeyDown);
			// 
			// MainPanel
			// 
			this.MainPanel.Controls.Add(this.HelpButton);
			this.MainPanel.Controls.Add(this.ModulSumListBox);
			this.MainPanel.Controls.Add(this.ModulSumLabel);
			this.MainPanel.Controls.Add(this.MoreInfocheckBox);
			this.MainPanel.Controls.Add(this.DeselectAllButton);
			this.MainPanel.Controls.Add(this.SelectAllButton);
			this.MainPanel.Controls.Add(this.ApplyButton);
			this.MainPanel.Controls.Add(this.CancelButton);
			this.MainPanel.Controls.Add(this.ModulesListBox);
			this.MainPanel.Controls.Add(this.OkButton);
			this.MainPanel.Controls.Add(this.ModulInfoLabel);
			this.MainPanel.Controls.Add(this.FSComboBox);
			this.MainPanel.Controls.Add(this.ModulInfoTextBox);
			this.MainPanel.Controls.Add(this.DestinationLlabel);
			this.MainPanel.Controls.Add(this.ModulesLabel);
			this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.MainPanel.Location = new System.Drawing.Point(0, 0);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(360, 359);
			this.MainPanel.TabIndex = 31;
			this.MainPanel.EnabledChanged += new System.EventHandler(this.MainPanel_EnabledChanged);
			// 
			// HelpButton
			// 
			this.HelpButton.AccessibleName = "Súgó";
			this.HelpButton.Location = new System.Drawing.Point(267, 313);
			this.HelpButton.Name = "HelpButton";
			this.HelpButton.Size = new System.Drawing.Size(75, 23);
			this.HelpButton.TabIndex = 14;
			this.HelpButton.Text = "&Súgó";
			this.HelpButton.UseVisualStyleBackColor = true;
			this.HelpButton.Click += new System.EventHandler(this.HelpButton_Click);
			// 
			// ModulSumListBox
			// 
			this.ModulSumListBox.AccessibleName = "Összegzés";
			this.ModulSumListBox.FormattingEnabled = true;
			this.ModulSumListBox.Location = new System.Drawing.Point(16, 337);
			this.ModulSumListBox.Name = "ModulSumListBox";
			this.ModulSumListBox.Size = new System.Drawing.Size(278, 95);
			this.ModulSumListBox.Sorted = true;
			this.ModulSumListBox.TabIndex = 10;
			this.ModulSumListBox.Visible = false;
			this.ModulSumListBox.SelectedIndexChanged += new System.EventHandler(this.ModulSumListBox_SelectedIndexChanged);
			this.ModulSumListBox.Enter += new System.EventHandler(this.ModulSumListBox_Enter);
			// 
			// ModulSumLabel
			// 
			this.ModulSumLabel.AccessibleName = "A modulokkal végzendő műveletek";
			this.ModulSumLabel.AutoSize = true;
			this.ModulSumLabel.Location = new System.Drawing.Point(13, 313);
			this.ModulSumLabel.Name = "ModulSumLabel";
			this.ModulSumLabel.Size = new System.Drawing.Size(173, 13);
			this.ModulSumLabel.TabIndex = 9;
			this.ModulSumLabel.Text = "A modulokkal végzendő műveletek";
			this.ModulSumLabel.Visible = false;
			// 
			// MoreInfocheckBox
			// 
			this.MoreInfocheckBox.AutoSize = true;
			this.MoreInfocheckBox.Location = new System.Drawing.Point(16, 49);
			this.MoreInfocheckBox.Name = "MoreInfocheckBox";
			this.MoreInfocheckBox.Size = new System.Drawing.Size(171, 17);
			this.MoreInfocheckBox.TabIndex = 2;
			this.MoreInfocheckBox.Text = "Végrehajtandó műveletek mutatása";
			this.MoreInfocheckBox.AccessibleName = this.MoreInfocheckBox.Text;
			this.MoreInfocheckBox.UseVisualStyleBackColor = true;
			this.MoreInfocheckBox.CheckedChanged += new System.EventHandler(this.MoreInfocheckBox_CheckedChanged);
			// 
			// ApplyButton
			// 
			this.ApplyButton.AccessibleName = "Alkalmaz";
			this.ApplyButton.Enabled = false;
			this.ApplyButton.Location = new System.Drawing.Point(184, 313);
			this.ApplyButton.Name = "ApplyButton";
			this.ApplyButton.Size = new System.Drawing.Size(75, 23);
			this.ApplyButton.TabIndex = 13;
			this.ApplyButton.Text = "&Alkalmaz";
			this.ApplyButton.UseVisualStyleBackColor = true;
			this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
			// 
			// CancelButton
			// 
			this.CancelButton.AccessibleName = "Kilépés";
			this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelButton.Location = new System.Drawing.Point(101, 313);
			this.CancelButton.Name = "CancelButton";
			this.CancelButton.Size = new System.Drawing.Size(75, 23);
			this.CancelButton.TabIndex = 12;
			this.CancelButton.Text = "&Kilépés";
			this.CancelButton.UseVisualStyleBackColor = true;
			this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			// 
			// ModulesListBox
			// 
			this.ModulesListBox.AccessibleName = "Kutatási modulok";
			this.ModulesListBox.AccessibleRole = System.Windows.Forms.AccessibleRole.List;
			this.ModulesListBox.FormattingEnabled = true;
			this.ModulesListBox.Location = new System.Drawing.Point(16, 95);
			this.ModulesListBox.Name = "ModulesListBox";
			this.ModulesListBox.Size = new System.Drawing.Size(278, 124);
			this.ModulesListBox.Sorted = true;
			this.ModulesListBox.TabIndex = 4;
			this.ModulesListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.ModulesListBox_ItemCheck);
			this.ModulesListBox.Click += new System.EventHandler(this.ModulesListBox_Click);
			this.ModulesListBox.SelectedIndexChanged += new System.EventHandler(this.ModulesListBox_SelectedIndexChanged);
			this.ModulesListBox.Enter += new System.EventHandler(this.ModulesListBox_Enter);
			// 
			// OkButton
			// 
			this.OkButton.AccessibleName = "OK";
			this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkButton.Location = new System.Drawing.Point(18, 313);
			this.OkButton.Name = "OkButton";
			this.OkButton.Size = new System.Drawing.Size(75, 23);
			this.OkButton.TabIndex = 11;
			this.OkButton.Text = "&OK";
			this.OkButton.UseVisualStyleBackColor = true;
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// ModulInfoLabel
			// 
			this.ModulInfoLabel.AccessibleName = "A modul leírása";
			this.ModulInfoLabel.AutoSize = true;
			this.ModulInfoLabel.Location = new System.Drawing.Point(16, 231);
			this.ModulInfoLabel.Name = "ModulInfoLabel";
			this.ModulInfoLabel.Size = new System.Drawing.Size(80, 13);
			this.ModulInfoLabel.TabIndex = 5;
			this.ModulInfoLabel.Text = "A modul leírása";
			// 
			// FSComboBox
			// 
			this.FSComboBox.AccessibleDescription = "";
			this.FSComboBox.AccessibleName = "Célalkalmazás";
			this.FSComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.FSComboBox.FormattingEnabled = true;
			this.FSComboBox.Location = new System.Drawing.Point(107, 16);
			this.FSComboBox.Name = "FSComboBox";
			this.FSComboBox.Size = new System.Drawing.Size(237, 21);
			this.FSComboBox.TabIndex = 1;
			this.FSComboBox.SelectedIndexChanged += new System.EventHandler(this.FSComboBox_SelectedIndexChanged);
			this.FSComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FSComboBox_KeyDown);
			// 
			// ModulInfoTextBox
			// 
			this.ModulInfoTextBox.AccessibleName = "Leírás";
			this.ModulInfoTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ModulInfoTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.ModulInfoTextBox.Location = new System.Drawing.Point(16, 258);
			this.ModulInfoTextBox.Name = "ModulInfoTextBox";
			this.ModulInfoTextBox.ReadOnly = true;
			this.ModulInfoTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
			this.ModulInfoTextBox.Size = new System.Drawing.Size(278, 43);
			this.ModulInfoTextBox.TabIndex = 6;
			this.ModulInfoTextBox.Text = "";
			this.ModulInfoTextBox.Enter += new System.EventHandler(this.ModulInfoTextBox_Enter);
			// 
			// DestinationLlabel
			// 
			this.DestinationLlabel.AutoSize = true;
			this.DestinationLlabel.Location = new System.Drawing.Point(16, 20);
			this.DestinationLlabel.Name = "DestinationLlabel";
			this.DestinationLlabel.Size = new System.Drawing.Size(80, 13);
			this.DestinationLlabel.TabIndex = 0;
			this.DestinationLlabel.Text = "Célalkalmazás :";
			// 
			// ModulesLabel
			// 
			this.ModulesLabel.AutoSize = true;
			this.ModulesLabel.Location = new System.Drawing.Point(16, 73);
			this.ModulesLabel.Name = "ModulesLabel";
			this.ModulesLabel.Size = new System.Drawing.Size(88, 13);
			this.ModulesLabel.TabIndex = 3;
			this.ModulesLabel.Text = "Kutatási modulok";
			// 
			// MainForm
			// 
			this.AcceptButton = this.OkButton;
			this.AccessibleName = "";
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(360, 381);
			this.Controls.Add(this.MainPanel);
			this.Controls.Add(this.MainStatusStrip);
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = Welretro.Properties.Resources.selvitroIcon;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Kutatási modul kezelő 2020";
			this.Shown += new System.EventHandler(this.MainForm_Shown);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
			this.MainStatusStrip.ResumeLayout(false);
			this.MainStatusStrip.PerformLayout();
			this.MainPanel.ResumeLayout(false);
			this.MainPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
