/*
 * Drives MainForm through Sandbox.run, with per-test product folders, module files and a local
 * module server. Each test then checks the window's lists and status labels, the files in each
 * product's RuleSets folder and the recorded dialogs. The three helpers find the product combo,
 * the module list and the pending-actions list by control name, searching nested controls too.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Welretro.Tests
{
	/// <summary>
	/// One test a job of JOBS.md, each running MainForm as Program.Main does.
	/// </summary>
	public class MainFormTests
	{
		private static ComboBox products(Form form)
		{
			return Sandbox.control<ComboBox>(form, "FSComboBox");
		}

		private static CheckedListBox modules(Form form)
		{
			return Sandbox.control<CheckedListBox>(form, "ModulesListBox");
		}

		private static ListBox summary(Form form)
		{
			return Sandbox.control<ListBox>(form, "ModulSumListBox");
		}

		/// <summary>
		/// Without a server, the default Cancel answer to the connection dialog closes the window.
		/// The empty catalogs written beforehand show that closing deletes any existing ones.
		/// </summary>
		[Fact]
		public void startEndsOnCancelWhenServerIsUnreachable()
		{
			using (Sandbox sandbox = new Sandbox(withServer: false))
			{
				sandbox.addProduct("Olvasó", "2.0");
				Directory.CreateDirectory(sandbox.programDir);
				File.WriteAllText(Path.Combine(sandbox.programDir, "frules.xml"), "");
				File.WriteAllText(Path.Combine(sandbox.programDir, "rules.xml"), "");

				Assert.True(sandbox.run().IsDisposed);
				Assert.False(File.Exists(Path.Combine(sandbox.programDir, "frules.xml")));
				Assert.False(File.Exists(Path.Combine(sandbox.programDir, "rules.xml")));
				Assert.Single(sandbox.dialogs);
				Assert.StartsWith("Hiba: A Kutatási modul kezelő nem tud csatlakozni", sandbox.dialogs[0]);
			}
		}

		[Fact]
		public void retryGoesOnWithoutAnotherDialogOnceServerAnswers()
		{
			using (Sandbox sandbox = new Sandbox(withServer: false))
			{
				sandbox.addProduct("Olvasó", "2.0");
				// answer runs before the dialog is recorded, so its first call still sees zero
				// dialogs and starts the server. Retry then reaches the server, and no further
				// dialog appears.
				sandbox.answer = text =>
				{
					if (sandbox.dialogs.Count == 0)
					{
						sandbox.startServer();
					}
					return DialogResult.Retry;
				};

				sandbox.run(form => Assert.Equal(new[] { "Olvasó 2.0" }, products(form).Items.Cast<string>()));
				Assert.Single(sandbox.dialogs);
			}
		}

		[Fact]
		public void installedProductsAreListed()
		{
			using (Sandbox sandbox = new Sandbox())
			{
				sandbox.addProduct("Olvasó", "2.0");
				sandbox.addProduct("Nagyító", "1.0");

				// Although added as Olvasó then Nagyító, the products list in folder-name order.
				sandbox.run(form => Assert.Equal(new[] { "Nagyító 1.0", "Olvasó 2.0" }, products(form).Items.Cast<string>()));
				Assert.Empty(sandbox.dialogs);
			}
		}

		[Fact]
		public void noInstalledProductEndsWithOneDialog()
		{
			using (Sandbox sandbox = new Sandbox())
			{
				// An empty sandbox has no Fenverix folder, so no product is found and the window
				// closes itself after one error dialog.
				Assert.True(sandbox.run().IsDisposed);
				Assert.Equal(new[] { "Hiba: Nem található telepített fenverix termék. A Kutatási modul kezelő kilép." }, sandbox.dialogs);
			}
		}

		[Fact]
		public void startupDownloadsCatalogsInstallsFactoryModulesAndUpdates()
		{
			using (Sandbox sandbox = new Sandbox())
			{
				// ruleSets only builds the path, and addModule creates the folders. szotar at 1.0
				// and hirek at 0.9 end up with Version 2.0 and 1.0, and alapkereso, absent before,
				// gets installed.
				string ruleSets = sandbox.ruleSets("Olvasó", "2.0");
				sandbox.addModule("Olvasó", "2.0", "szotar", "1.0");
				sandbox.addModule("Olvasó", "2.0", "hirek", "0.9");

				sandbox.run(form =>
				{
					// The catalogs are checked inside a step because they exist only while the
					// window is open.
					Assert.True(File.Exists(Path.Combine(sandbox.programDir, "frules.xml")));
					Assert.True(File.Exists(Path.Combine(sandbox.programDir, "rules.xml")));
				});
				Assert.True(File.Exists(Path.Combine(ruleSets, "alapkereso.rul")));
				Assert.True(File.Exists(Path.Combine(ruleSets, "alapkereso.qry")));
				Assert.Contains("Version=2.0", File.ReadAllText(Path.Combine(ruleSets, "szotar.rul")));
				Assert.Contains("Version=1.0", File.ReadAllText(Path.Combine(ruleSets, "hirek.rul")));
				Assert.Empty(sandbox.dialogs);
			}
		}

		[Fact]
		public void startupNamesFailedFactoryInstallInOneDialog()
		{
			using (Sandbox sandbox = new Sandbox())
			{
				// A folder in the place of the .rul makes its download fail.
				Directory.CreateDirectory(Path.Combine(sandbox.ruleSets("Olvasó", "2.0"), "szotar.rul"));

				sandbox.run();
				// The dialog uses the module's display name Szótár, not its file id, followed by
				// the product and version.
				Assert.Equal(new[] { "Hiba: Az alábbi modulok telepítése vagy frissítése sikertelen:\nSzótár (Olvasó 2.0); " }, sandbox.dialogs);
			}
		}

		[Fact]
		public void runningProductPreselectsItsHighestVersion()
		{
			using (Sandbox sandbox = new Sandbox())
			{
				// Both the running process's name and this product's folder name contain
				// productWords[1]. Of its three versions, added out of order, 3.0 is selected, and
				// Olvasó is not.
				string product = FSProductInfo.productWords[1] + " Nagyító";
				sandbox.addProduct(product, "1.0");
				sandbox.addProduct(product, "3.0");
				sandbox.addProduct(product, "2.0");
				sandbox.addProduct("Olvasó", "2.0");
				sandbox.runProcessNamed(FSProductInfo.productWords[1] + "teszt");

				sandbox.run(form => Assert.Equal(product + " 3.0", products(form).SelectedItem));
			}
		}

		[Fact]
		public void choosingProductListsItsModulesAndCounts()
		{
			using (Sandbox sandbox = new Sandbox())
			{
				// Products sort as Nagyító 1.0, Olvasó 2.0, so index 1 chooses Olvasó, whose
				// Lexikon files make Lexikon the only ticked module.
				sandbox.addProduct("Nagyító", "1.0");
				sandbox.addModule("Olvasó", "2.0", "lexikon", "1.0");

				sandbox.run(form =>
				{
					products(form).SelectedIndex = 1;
					// Modules list alphabetically by display name. Összes counts all four modules
					// and Telepítve the one that is ticked.
					Assert.Equal(new[] { "Hírek", "Időjárás", "Lexikon", "Menetrend" }, modules(form).Items.Cast<string>());
					Assert.Equal(new[] { "Lexikon" }, modules(form).CheckedItems.Cast<string>());
					Assert.Equal("Összes: 4", Sandbox.status(form, "TotalStatusLabel"));
					Assert.Equal("Telepítve: 1", Sandbox.status(form, "InstalledToolstripStatusLabel"));

					// Enter on the combo rebuilds the list and drops pending changes.
					modules(form).SetItemChecked(0, true);
					Sandbox.press(products(form), Keys.Enter);
					Assert.Equal(new[] { "Lexikon" }, modules(form).CheckedItems.Cast<string>());
					Assert.Empty(summary(form).Items);
				});
			}
		}

		[Fact]
		public void selectingModuleShowsItsDescription()
		{
			using (Sandbox sandbox = new Sandbox())
			{
				sandbox.addProduct("Olvasó", "2.0");

				sandbox.run(form =>
				{
					// Index 2 is Lexikon in the four-module list, and its description fills the
					// rich text box below.
					modules(form).SelectedIndex = 2;
					Assert.Equal("Szócikkek keresése az online lexikonban.", Sandbox.control<RichTextBox>(form, "ModulInfoTextBox").Text);
				});
			}
		}

		[Fact]
		public void tickChangesArePendingUntilWithdrawn()
		{
			using (Sandbox sandbox = new Sandbox())
			{
				sandbox.addModule("Olvasó", "2.0", "lexikon", "1.0");

				sandbox.run(form =>
				{
					// Ticking Hírek (index 0) queues an install and unticking the installed
					// Lexikon (index 2) queues a removal, which enables Apply and OK. Undoing both
					// empties the queue again.
					modules(form).SetItemChecked(0, true);
					modules(form).SetItemChecked(2, false);
					Assert.Equal(new[] { "Hírek telepítése", "Lexikon eltávolítása" }, summary(form).Items.Cast<string>());
					Assert.True(Sandbox.control<Button>(form, "ApplyButton").Enabled);
					Assert.True(Sandbox.control<Button>(form, "OkButton").Enabled);

					modules(form).SetItemChecked(2, true);
					modules(form).SetItemChecked(0, false);
					Assert.Empty(summary(form).Items);
				});
			}
		}

		[Fact]
		public void selectAllAndDeselectAllButtons()
		{
			using (Sandbox sandbox = new Sandbox())
			{
				sandbox.addModule("Olvasó", "2.0", "lexikon", "1.0");

				sandbox.run(form =>
				{
					// All four modules get ticked. DeselectAll is then pressed with Space through
					// OnKeyDown rather than clicked.
					Sandbox.control<Button>(form, "SelectAllButton").PerformClick();
					Assert.Equal(4, modules(form).CheckedItems.Count);

					Sandbox.press(Sandbox.control<Button>(form, "DeselectAllButton"), Keys.Space);
					Assert.Empty(modules(form).CheckedItems);
				});
			}
		}

		[Fact]
		public void applyInstallsAndRemovesAndReports()
		{
			using (Sandbox sandbox = new Sandbox())
			{
				string ruleSets = sandbox.ruleSets("Olvasó", "2.0");
				sandbox.addModule("Olvasó", "2.0", "lexikon", "1.0");

				sandbox.run(
					form =>
					{
						// Index 1 is Időjárás and index 2 is Lexikon. The second step runs only
						// once the apply dialog is answered and the panel is enabled again, so it
						// sees the refreshed list.
						modules(form).SetItemChecked(1, true);
						modules(form).SetItemChecked(2, false);
						Sandbox.control<Button>(form, "ApplyButton").PerformClick();
					},
					form =>
					{
						Assert.Equal(new[] { "Időjárás" }, modules(form).CheckedItems.Cast<string>());
						Assert.Equal("Telepítve: 1", Sandbox.status(form, "InstalledToolstripStatusLabel"));
					});
				Assert.True(File.Exists(Path.Combine(ruleSets, "idojaras.rul")));
				Assert.True(File.Exists(Path.Combine(ruleSets, "idojaras.qry")));
				// Időjárás has a third file besides its .rul and .qry, and the removal deletes
				// both Lexikon files.
				Assert.True(File.Exists(Path.Combine(ruleSets, "idojaras_telepulesek.txt")));
				Assert.False(File.Exists(Path.Combine(ruleSets, "lexikon.rul")));
				Assert.False(File.Exists(Path.Combine(ruleSets, "lexikon.qry")));
				// A single information dialog reports both counts, each part ending in two
				// newlines.
				Assert.Equal(new[] { "Információ: 1 modul sikeresen telepítve.\n\n1 modul sikeresen eltávolítva.\n\n" }, sandbox.dialogs);
			}
		}

		[Fact]
		public void okAppliesAndKilepesClosesBothDeletingIndexFiles()
		{
			using (Sandbox sandbox = new Sandbox())
			{
				string frules = Path.Combine(sandbox.programDir, "frules.xml");
				sandbox.addProduct("Olvasó", "2.0");

				// OK applies the pending install and closes the window, which deletes the
				// catalogs. A second run in the same folder downloads them again, and Kilépés also
				// closes the window and deletes them.
				MainForm first = sandbox.run(form =>
				{
					modules(form).SetItemChecked(0, true);
					Sandbox.control<Button>(form, "OkButton").PerformClick();
				});
				Assert.True(first.IsDisposed);
				Assert.True(File.Exists(Path.Combine(sandbox.ruleSets("Olvasó", "2.0"), "hirek.rul")));
				Assert.Equal(new[] { "Információ: 1 modul sikeresen telepítve.\n\n" }, sandbox.dialogs);
				Assert.False(File.Exists(frules));

				MainForm second = sandbox.run(form =>
				{
					Assert.True(File.Exists(frules));
					Sandbox.control<Button>(form, "CancelButton").PerformClick();
				});
				Assert.True(second.IsDisposed);
				Assert.False(File.Exists(frules));
			}
		}

		[Fact]
		public void f1AndSugoOpenHelp()
		{
			using (Sandbox sandbox = new Sandbox())
			{
				sandbox.addProduct("Olvasó", "2.0");

				// Each step opens the help once, first by F1 on the form and then by the Súgó
				// button. answerDialog records HelpForm by its title and closes it.
				sandbox.run(
					form => Sandbox.press(form, Keys.F1),
					form => Sandbox.control<Button>(form, "HelpButton").PerformClick());
				Assert.Equal(new[] { "Súgó", "Súgó" }, sandbox.dialogs);
			}
		}

		[Fact]
		public void summaryChoiceGrowsWindowAndIsRestored()
		{
			using (Sandbox sandbox = new Sandbox())
			{
				sandbox.addProduct("Olvasó", "2.0");

				sandbox.run(form =>
				{
					int height = form.Height;
					// Ticking MoreInfo shows the summary list and makes the window taller. The
					// second run in the same sandbox finds the box still ticked, so the choice
					// survives the close.
					Sandbox.control<CheckBox>(form, "MoreInfocheckBox").Checked = true;
					Assert.True(summary(form).Visible);
					Assert.True(form.Height > height);
				});
				sandbox.run(form =>
				{
					Assert.True(Sandbox.control<CheckBox>(form, "MoreInfocheckBox").Checked);
					Assert.True(summary(form).Visible);
				});
			}
		}
	}
}
