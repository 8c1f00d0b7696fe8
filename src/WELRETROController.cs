/*
 * Keeps the per-user program folder, with its key=value settings file and two downloaded catalogs,
 * and builds one module manager per installed product. The constructor only reads the settings and
 * the server address. performStartupActions fetches the catalogs and then fills
 * moduleManagerCollection, and deleteIndexFiles removes the catalogs again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Welretro
{
	/// <summary>
	/// Holds the module managers of the installed products and the program settings, and talks
	/// to the module server whose address App.config gives.
	/// </summary>
	internal class WELRETROController
	{
		public static readonly string companyDir = "Welretro";

		public static readonly string programDir = "KutatasiModulKezelo";

		private string serverUrl;

		public Dictionary<string, string> programSettings;

		/// <summary>
		/// Keys run 0, 1, 2 … in the order GetInstalledFsProducts returns, which is product folder
		/// name, then version folder name.
		/// </summary>
		public Dictionary<int, ResearchModuleManager> moduleManagerCollection;

		public ResearchModuleManager selectedModuleContainer;

		public static string privateAppDataPath
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
		}

		private static string programPath
		{
			get { return privateAppDataPath + "\\" + companyDir + "\\" + programDir; }
		}

		private static string settingsPath
		{
			get { return programPath + "\\settings.txt"; }
		}

		public WELRETROController()
		{
			this.serverUrl = ConfigurationManager.AppSettings["serverUrl"];
			this.moduleManagerCollection = new Dictionary<int, ResearchModuleManager>();
			this.programSettings = new Dictionary<string, string>();

			// The settings file holds one key=value pair a line.
			if (File.Exists(settingsPath))
			{
				foreach (string line in File.ReadAllLines(settingsPath))
				{
					// The limit of two keeps any further '=' in the value, so "a=b=c" gives key
					// "a" and value "b=c". Lines without '=' are skipped, and a repeated key keeps
					// its last value.
					string[] pair = line.Split(new char[] { '=' }, 2);

					if (pair.Length == 2)
					{
						this.programSettings[pair[0]] = pair[1];
					}
				}
			}
		}

		public void saveProgramSettings()
		{
			List<string> lines = new List<string>();

			foreach (KeyValuePair<string, string> setting in this.programSettings)
			{
				lines.Add(setting.Key + "=" + setting.Value);
			}

			// The folder may not exist yet on the first save, and WriteAllLines fails without it.
			Directory.CreateDirectory(programPath);
			File.WriteAllLines(settingsPath, lines);
		}

		public bool canConnectToServer()
		{
			try
			{
				// Only a response without error counts as reachable. A WebException, which is also
				// thrown for HTTP error statuses, gives false.
				WebRequest.Create(this.serverUrl).GetResponse().Close();
				return true;
			}
			catch (WebException)
			{
				return false;
			}
		}

		public void deleteIndexFiles()
		{
			foreach (string fileName in new string[] { "frules.xml", "rules.xml" })
			{
				if (File.Exists(programPath + "\\" + fileName))
				{
					File.Delete(programPath + "\\" + fileName);
				}
			}
		}

		/// <summary>
		/// Downloads the catalogs, makes a manager for each installed product, installs the
		/// missing factory modules and updates the outdated ones. Failures are named in one
		/// dialog.
		/// </summary>
		public void performStartupActions()
		{
			WebClient webClient = new WebClient();
			string message = "";

			Directory.CreateDirectory(programPath);
			// A failed download throws out of this method before any manager is made.
			webClient.DownloadFile(this.serverUrl + "/frules.xml", programPath + "\\frules.xml");
			webClient.DownloadFile(this.serverUrl + "/rules.xml", programPath + "\\rules.xml");

			foreach (FSProduct product in FSProductInfo.GetInstalledFsProducts())
			{
				// Managers are built only after both catalogs are on disk, because a manager reads
				// them when constructed.
				this.moduleManagerCollection.Add(this.moduleManagerCollection.Count, new ResearchModuleManager(product, this.serverUrl));
			}

			foreach (ResearchModuleManager manager in this.moduleManagerCollection.Values)
			{
				ArrayList failedModules = new ArrayList();
				// Element [1] of each result holds the modules that failed. The factory result may
				// be null there, so it is checked, while the updateModules results are added
				// directly.
				ArrayList failedFactoryModules = manager.retrieveFactoryModules()[1];

				if (failedFactoryModules != null)
				{
					failedModules.AddRange(failedFactoryModules);
				}

				failedModules.AddRange(manager.updateModules(manager.mainResearchModules)[1]);
				failedModules.AddRange(manager.updateModules(manager.additionalResearchModules)[1]);

				foreach (ResearchModuleInfo module in failedModules)
				{
					// Every failure appends "name (product version); ", so a failed Szótár module
					// of Olvasó 2.0 yields "Szótár (Olvasó 2.0); ".
					message += module.name + " (" + manager.productInfo.ToString() + "); ";
				}
			}

			if (message.Length != 0)
			{
				showMessageDialog("Az alábbi modulok telepítése vagy frissítése sikertelen:\n" + message, "Hiba");
			}
		}

		public static void showMessageDialog(string message, string caption)
		{
			MessageBox.Show(message, caption);
		}
	}
}
