/*
 * Checks, without the main window, how products are found in the application data folder and how a
 * manager installs a module's files. It also checks how module states follow the Version in each
 * .rul file.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Welretro.Tests
{
	/// <summary>
	/// The rules beneath the jobs: product detection, module states and module file paths.
	/// </summary>
	public class ModuleTests
	{
		[Fact]
		public void versionFoldersAreProducts()
		{
			using (Sandbox sandbox = new Sandbox(withServer: false))
			{
				sandbox.addProduct("Olvasó", "2.0");
				sandbox.addProduct("Olvasó", "1.0");
				sandbox.addProduct("Nagyító", "3.1");
				// A version folder whose name is not a version, here Beállítások, yields no
				// product. The rest sort by product, then version.
				sandbox.addProduct("Olvasó", "Beállítások");

				var found = FSProductInfo.GetInstalledFsProducts();
				Assert.Equal(new[] { "Nagyító 3.1", "Olvasó 1.0", "Olvasó 2.0" }, found.Select(product => product.ToString()));
				Assert.Equal("Olvasó", found[2].name);
				Assert.Equal(new System.Version(2, 0), found[2].version);
				Assert.Equal("Fenverix\\Olvasó\\2.0", found[2].getProductPath());

				// Before any catalog is downloaded, the program folder is missing: each catalog
				// read failure is shown, not thrown.
				sandbox.onUiThread(() => new ResearchModuleManager(found[2], "http://localhost"));
				// Two such dialogs mean that both catalogs were tried.
				Assert.Equal(2, sandbox.dialogs.Count(dialog => dialog.StartsWith("Hiba: a(z)")));
			}
		}

		[Fact]
		public void installModuleFetchesAllFilesAndKeepsThemInRuleSets()
		{
			using (Sandbox sandbox = new Sandbox())
			{
				string ruleSets = sandbox.ruleSets("Olvasó", "2.0");
				sandbox.addProduct("Olvasó", "2.0");
				WELRETROController controller = new WELRETROController();
				// performStartupActions downloads the catalogs and builds the single manager, at
				// key 0.
				sandbox.onUiThread(controller.performStartupActions);
				Assert.Empty(sandbox.dialogs);
				ResearchModuleManager manager = controller.moduleManagerCollection[0];
				ResearchModuleInfo weather = manager.additionalResearchModules["Időjárás"];

				Assert.Equal(ResearchModuleManager.SUCCESS, manager.installModule(weather));
				Assert.True(File.Exists(Path.Combine(ruleSets, "idojaras.rul")));
				Assert.True(File.Exists(Path.Combine(ruleSets, "idojaras.qry")));
				Assert.True(File.Exists(Path.Combine(ruleSets, "idojaras_telepulesek.txt")));

				// A file name leading out of RuleSets makes installModule return FAIL, and nothing
				// is written in the parent folder.
				weather.moduleFileNames[0] = "..\\idojaras_telepulesek.txt";
				Assert.Equal(ResearchModuleManager.FAIL, manager.installModule(weather));
				Assert.False(File.Exists(Path.Combine(ruleSets, "..", "idojaras_telepulesek.txt")));
			}
		}

		[Fact]
		public void moduleStatesFollowFilesAndVersions()
		{
			using (Sandbox sandbox = new Sandbox())
			{
				sandbox.addProduct("Olvasó", "2.0");
				WELRETROController controller = new WELRETROController();
				sandbox.onUiThread(controller.performStartupActions);
				Assert.Empty(sandbox.dialogs);
				ResearchModuleManager manager = controller.moduleManagerCollection[0];
				// The module files are added after startup, so its updates leave them as written.
				// setModulesState then reads them: Hírek at 0.5 gets 1 and Időjárás at 1.1 gets 2.
				// Lexikon at 1.0 and Menetrend, whose .rul has no Version line, both get 0.
				sandbox.addModule("Olvasó", "2.0", "hirek", "0.5");
				sandbox.addModule("Olvasó", "2.0", "idojaras", "1.1");
				sandbox.addModule("Olvasó", "2.0", "lexikon", "1.0");
				File.WriteAllText(Path.Combine(sandbox.ruleSets("Olvasó", "2.0"), "menetrend.rul"), "[Details]\n");
				File.WriteAllText(Path.Combine(sandbox.ruleSets("Olvasó", "2.0"), "menetrend.qry"), "");

				manager.setModulesState(manager.additionalResearchModules);
				Assert.Equal(1, manager.additionalResearchModules["Hírek"].state);
				Assert.Equal(2, manager.additionalResearchModules["Időjárás"].state);
				Assert.Equal(0, manager.additionalResearchModules["Lexikon"].state);
				Assert.Equal(0, manager.additionalResearchModules["Menetrend"].state);

				// updateModules returns the updated modules in element [0]. Only Hírek, at state
				// 1, is updated, and its state becomes 0.
				Assert.Equal(new[] { "Hírek" }, manager.updateModules(manager.additionalResearchModules)[0].Cast<ResearchModuleInfo>().Select(module => module.name));
				Assert.Equal(0, manager.additionalResearchModules["Hírek"].state);
			}
		}
	}
}
