/*
 * Defines the fixed help dialog that MainForm opens; its single button closes it by click, Enter
 * or Escape.
 */
using System;
using System.Windows.Forms;

namespace Welretro
{
	/// <summary>
	/// Help window: tells what the parts of the main window do.
	/// </summary>
	public class HelpForm : Form
	{
		private System.Windows.Forms.TextBox HelpTextBox;
		private System.Windows.Forms.Button CloseButton;

		public HelpForm()
		{
			this.InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.HelpTextBox = new System.Windows.Forms.TextBox();
			this.CloseButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// HelpTextBox
			// 
			this.HelpTextBox.AccessibleName = "Súgó szövege";
			this.HelpTextBox.Location = new System.Drawing.Point(12, 12);
			this.HelpTextBox.Multiline = true;
			this.HelpTextBox.Name = "HelpTextBox";
			this.HelpTextBox.ReadOnly = true;
			this.HelpTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.HelpTextBox.Size = new System.Drawing.Size(336, 250);
			this.HelpTextBox.TabIndex = 0;
			this.HelpTextBox.Text = "A Kutatási modul kezelővel a telepített fenverix termékek kutatási moduljait telepítheti és távolíthatja el." + Environment.NewLine + Environment.NewLine +
				"Célalkalmazás: itt választja ki a terméket, amelynek moduljait kezeli. A választást kattintással vagy az Enter billentyűvel erősítheti meg." + Environment.NewLine + Environment.NewLine +
				"Kutatási modulok: a bejelölt modulok telepítve lesznek vagy maradnak, a jelöletlenek eltávolításra kerülnek. A kijelölt modul leírása a lista alatt olvasható." + Environment.NewLine + Environment.NewLine +
				"Az Összes bejelölése és az Összes bejelölés törlése gomb minden modult bejelöl, illetve minden jelölést töröl." + Environment.NewLine + Environment.NewLine +
				"A Végrehajtandó műveletek mutatása jelölőnégyzet megjeleníti a végrehajtásra váró telepítések és eltávolítások listáját." + Environment.NewLine + Environment.NewLine +
				"Az Alkalmaz gomb végrehajtja a műveleteket, az OK gomb végrehajtja őket és kilép, a Kilépés gomb változtatás nélkül kilép. Az F1 billentyű ezt a súgót nyitja meg.";
			// 
			// CloseButton
			// 
			this.CloseButton.AccessibleName = "Bezárás";
			this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.CloseButton.Location = new System.Drawing.Point(273, 274);
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.Size = new System.Drawing.Size(75, 23);
			this.CloseButton.TabIndex = 1;
			this.CloseButton.Text = "&Bezárás";
			this.CloseButton.UseVisualStyleBackColor = true;
			// 
			// HelpForm
			// 
			this.AcceptButton = this.CloseButton;
			this.AccessibleName = "Súgó";
			this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.CloseButton;
			this.ClientSize = new System.Drawing.Size(360, 309);
			this.Controls.Add(this.HelpTextBox);
			this.Controls.Add(this.CloseButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "HelpForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Súgó";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
