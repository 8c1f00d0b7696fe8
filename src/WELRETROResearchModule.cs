/*
 * Keeps a catalog of downloadable rule-set modules for one product and matches it against the
 * files in that product's RuleSets folder, then downloads or deletes those files. The
 * ResearchModuleManager constructor reads frules.xml into the main set and rules.xml into the
 * additional set. It then gives each module a state based on which files exist and on the Version
 * line in its .rul file. installModule, uninstallModule, updateModules and retrieveFactoryModules
 * act on those states, and the last two return a pair of lists: modules that succeeded and modules
 * that failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Welretro
{
	/// <summary>
	/// A catalog entry: a module owns mainFilesId + ".rul", mainFilesId + ".qry" and every name in
	/// moduleFileNames, all kept in the manager's modules folder.
	/// </summary>
	internal class ResearchModuleInfo
	{
		public enum moduleStates
		{
			INSTALLED,
			UPDATE_AVAILABLE,
			CAN_BE_INSTALLED
		}

		public string name
		{
			get;
			set;
		}

		public Version version
		{
			get;
			set;
		}

		public string description
		{
			get;
			set;
		}

		public string mainFilesId
		{
			get;
			set;
		}

		/// <summary>
		/// Holds a moduleStates value cast to int, so every comparison casts the enum in the same
		/// way.
		/// </summary>
		public int state
		{
			get;
			set;
		}

		public List<string> moduleFileNames
		{
			get;
			set;
		}

		public ResearchModuleInfo(string name, Version version, string description, string mainFilesId)
		{
			this.name = name;
			this.version = version;
			this.description = description;
			this.mainFilesId = mainFilesId;
			// Both constructors create the list, so the XML reader and the state checks can use it
			// without a null check.
			moduleFileNames = new List<string>();
		}

		public ResearchModuleInfo()
		{
			moduleFileNames = new List<string>();
		}

		public override string ToString()
		{
			// The parameterless constructor leaves version null, so it must be assigned before
			// this is called or the call throws.
			return name + " " + version.ToString() + ":" + description;
		}
	}

	internal class ResearchModuleManager
	{
		/// <summary>
		/// installModule and uninstallModule return these codes, and callers compare the result
		/// with SUCCESS and FAIL.
		/// </summary>
		public static readonly int SUCCESS = 0;

		public static readonly int FAIL = 1;

		public static readonly int NO_CHANGE = -1;

		public static readonly int PARTIALLY_FAIL = 2;

		/// <summary>
		/// Built from privateAppDataPath, the product path and "RuleSets". All module files are
		/// checked, written and deleted here.
		/// </summary>
		private string modulesPath;

		private string moduleUrl;

		public Dictionary<string, ResearchModuleInfo> mainResearchModules { get; }

		public Dictionary<string, ResearchModuleInfo> additionalResearchModules { get; }

		public FSProduct productInfo { get; }

		/// <summary>
		/// The order matters: the dictionaries must exist before the XML reads fill them, and
		/// modulesPath must be set before setModulesState checks files.
		/// </summary>
		public ResearchModuleManager(FSProduct prodInfo, string url)
		{
			additionalResearchModules = new Dictionary<string, ResearchModuleInfo>();
			mainResearchModules = new Dictionary<string, ResearchModuleInfo>();
			productInfo = prodInfo;
			modulesPath = WELRETROController.privateAppDataPath + "\\" + productInfo.getProductPath() + "\\RuleSets";
			moduleUrl = url;
			readModuleDataFromXml(WELRETROController.privateAppDataPath + "\\" + WELRETROController.companyDir + "\\" + WELRETROController.programDir + "\\frules.xml", mainResearchModules);
			readModuleDataFromXml(WELRETROController.privateAppDataPath + "\\" + WELRETROController.companyDir + "\\" + WELRETROController.programDir + "\\rules.xml", additionalResearchModules);
			setModulesState(mainResearchModules);
			setModulesState(additionalResearchModules);
		}

		/// <summary>
		/// Returns the text after the first '=' on the first line whose key is exactly "Version".
		/// For example, "Version=1.2.3" gives 1.2.3. It returns null if the file cannot be opened
		/// or has no such line.
		/// </summary>
		private Version getVersionFromRulFile(string rulFilePath)
		{
			StreamReader streamReader = null;
			try
			{
				streamReader = new StreamReader(rulFilePath, Encoding.GetEncoding(0));
			}
			catch (Exception)
			{
				return null;
			}
			string line;
			while ((line = streamReader.ReadLine()) != null)
			{
				if (line != "[Details]")
				{
					string[] parts = line.Split('=');
					if (parts.Length >= 2)
					{
						if (parts[0] == "Version")
						{
							streamReader.Close();
							// A value with a single component, such as "2", makes the Version
							// constructor throw, and that exception reaches the caller.
							return new Version(parts[1]);
						}
					}
				}
			}
			streamReader.Close();
			return null;
		}

		/// <summary>
		/// Each rule element must have title, version, description, file, available and otherfiles
		/// children, or reading .Value throws. Only IOException is caught: it shows a dialog and
		/// leaves destination empty. A duplicate title makes Add throw.
		/// </summary>
		private void readModuleDataFromXml(string fileName, Dictionary<string, ResearchModuleInfo> destination)
		{
			XDocument xDocument = null;
			try
			{
				xDocument = XDocument.Load(fileName);
			}
			catch (IOException)
			{
				WELRETROController.showMessageDialog("a(z)" + fileName + " fájl olvasása sikertelen", "Hiba");
				return;
			}
			// The query is lazy, so a missing element throws only when the foreach below
			// enumerates it.
			var rules = from moduleItem in xDocument.Descendants("rule")
			                 select new
			                 {
				                 name = moduleItem.Element("title").Value,
				                 version = moduleItem.Element("version").Value,
				                 description = moduleItem.Element("description").Value,
				                 fileName = moduleItem.Element("file").Value,
				                 available = moduleItem.Element("available").Value,
				                 additionalFileNames = moduleItem.Element("otherfiles")
			                 };
			foreach (var rule in rules)
			{
				ResearchModuleInfo researchModuleInfo = new ResearchModuleInfo(rule.name, new Version(rule.version), rule.description, rule.fileName);
				var otherFiles = from fileItem in rule.additionalFileNames.Descendants("file")
				                  select new
				                  {
					                  name = fileItem.Element("name").Value
				                  };
				foreach (var otherFile in otherFiles)
				{
					// Empty name elements are skipped, so they never count as required files.
					if (otherFile.name != null && otherFile.name != "")
					{
						researchModuleInfo.moduleFileNames.Add(otherFile.name);
					}
				}
				destination.Add(researchModuleInfo.name, researchModuleInfo);
			}
		}

		/// <summary>
		/// Resolves a name relative to modulesPath. For example, "a.qry" becomes the full path of
		/// RuleSets\a.qry.
		/// </summary>
		private string getModuleFilePath(string fileName)
		{
			// The trailing separator keeps a sibling folder such as "RuleSets2" from passing the
			// prefix test. A file name containing ".." or an absolute path that resolves outside
			// the modules folder throws instead of being read or written.
			string basePath = Path.GetFullPath(modulesPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(modulesPath + "\\" + fileName);
			if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
			{
				throw new IOException("The module file path is outside of the modules folder: " + fileName);
			}
			return fullPath;
		}

		public static bool checkFileExists(string fullPath)
		{
			if (File.Exists(fullPath))
			{
				return true;
			}
			return false;
		}

		public static bool checkFolderExists(string folderPath)
		{
			if (Directory.Exists(folderPath))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Uses two passes. The first marks each module INSTALLED or CAN_BE_INSTALLED from file
		/// presence. The second compares versions only for modules that are still INSTALLED.
		/// </summary>
		public void setModulesState(Dictionary<string, ResearchModuleInfo> moduleContainer)
		{
			foreach (ResearchModuleInfo module in moduleContainer.Values)
			{
				// State is recomputed from scratch. Any missing .rul, .qry or extra file makes the
				// module installable (CAN_BE_INSTALLED).
				if (!checkFileExists(modulesPath + "\\" + module.mainFilesId + ".rul"))
				{
					module.state = (int)ResearchModuleInfo.moduleStates.CAN_BE_INSTALLED;
					continue;
				}
				module.state = (int)ResearchModuleInfo.moduleStates.INSTALLED;
				if (!checkFileExists(modulesPath + "\\" + module.mainFilesId + ".qry"))
				{
					module.state = (int)ResearchModuleInfo.moduleStates.CAN_BE_INSTALLED;
					continue;
				}
				module.state = (int)ResearchModuleInfo.moduleStates.INSTALLED;
				foreach (string moduleFileName in module.moduleFileNames)
				{
					if (!checkFileExists(modulesPath + "\\" + moduleFileName))
					{
						module.state = (int)ResearchModuleInfo.moduleStates.CAN_BE_INSTALLED;
						break;
					}
					module.state = (int)ResearchModuleInfo.moduleStates.INSTALLED;
				}
			}
			// If the catalog says 1.3 and the .rul file says Version=1.2, the module becomes
			// UPDATE_AVAILABLE. If the version cannot be read, it stays INSTALLED.
			foreach (ResearchModuleInfo module in moduleContainer.Values)
			{
				if (module.state == (int)ResearchModuleInfo.moduleStates.INSTALLED)
				{
					Version installedVersion = getVersionFromRulFile(modulesPath + "\\" + module.mainFilesId + ".rul");
					if (installedVersion != null && installedVersion < module.version)
					{
						module.state = (int)ResearchModuleInfo.moduleStates.UPDATE_AVAILABLE;
					}
				}
			}
		}

		/// <summary>
		/// For an update, the old files are deleted first, and any failed delete aborts with FAIL.
		/// The .rul and .qry files come from url/id/RuleSets/ and extra files from url/id/name. The
		/// first failed download returns FAIL and leaves files already downloaded in place.
		/// module.state is not changed here.
		/// </summary>
		public int installModule(ResearchModuleInfo module)
		{
			if (module.state == (int)ResearchModuleInfo.moduleStates.UPDATE_AVAILABLE && uninstallModule(module) == FAIL)
			{
				return FAIL;
			}
			WebClient webClient = new WebClient();
			try
			{
				webClient.DownloadFile(moduleUrl + "/" + module.mainFilesId + "/RuleSets/" + module.mainFilesId + ".rul", getModuleFilePath(module.mainFilesId + ".rul"));
				webClient.DownloadFile(moduleUrl + "/" + module.mainFilesId + "/RuleSets/" + module.mainFilesId + ".qry", getModuleFilePath(module.mainFilesId + ".qry"));
			}
			catch (Exception)
			{
				return FAIL;
			}
			foreach (string moduleFileName in module.moduleFileNames)
			{
				try
				{
					webClient.DownloadFile(moduleUrl + "/" + module.mainFilesId + "/" + moduleFileName, getModuleFilePath(moduleFileName));
				}
				catch (Exception)
				{
					return FAIL;
				}
			}
			return SUCCESS;
		}

		/// <summary>
		/// Every delete is attempted even after one fails, and the result is FAIL if any of them
		/// threw. File.Delete does not treat a missing file in an existing folder as an error.
		/// </summary>
		public int uninstallModule(ResearchModuleInfo module)
		{
			int result = SUCCESS;
			try
			{
				File.Delete(getModuleFilePath(module.mainFilesId + ".qry"));
			}
			catch (Exception)
			{
				result = FAIL;
			}
			try
			{
				File.Delete(getModuleFilePath(module.mainFilesId + ".rul"));
			}
			catch (Exception)
			{
				result = FAIL;
			}
			foreach (string moduleFileName in module.moduleFileNames)
			{
				try
				{
					File.Delete(getModuleFilePath(moduleFileName));
				}
				catch (Exception)
				{
					result = FAIL;
				}
			}
			return result;
		}

		/// <summary>
		/// Only a successful update sets state to INSTALLED. A failed module keeps UPDATE_AVAILABLE
		/// even if its old files were already deleted.
		/// </summary>
		public ArrayList[] updateModules(Dictionary<string, ResearchModuleInfo> moduleContainer)
		{
			ArrayList failedModules = new ArrayList();
			ArrayList updatedModules = new ArrayList();
			// Index 0 holds modules that updated successfully and index 1 holds those that failed.
			// Modules not in state UPDATE_AVAILABLE appear in neither list.
			ArrayList[] result = new ArrayList[2] { updatedModules, failedModules };
			foreach (ResearchModuleInfo module in moduleContainer.Values)
			{
				if (module.state == (int)ResearchModuleInfo.moduleStates.UPDATE_AVAILABLE)
				{
					int installResult = installModule(module);
					if (installResult == SUCCESS)
					{
						module.state = (int)ResearchModuleInfo.moduleStates.INSTALLED;
						updatedModules.Add(module);
					}
					else if (installResult == FAIL)
					{
						failedModules.Add(module);
					}
				}
			}
			return result;
		}

		public ArrayList[] retrieveFactoryModules()
		{
			ArrayList[] result = new ArrayList[2];
			ArrayList installedModules = new ArrayList();
			ArrayList failedModules = new ArrayList();
			// The folder must exist before any download can write into it.
			if (!checkFolderExists(modulesPath))
			{
				try
				{
					Directory.CreateDirectory(modulesPath);
				}
				catch (Exception)
				{
					// The folder could not be created, so the returned array's two entries are
					// both null rather than empty lists.
					return result;
				}
			}
			// Only main modules in CAN_BE_INSTALLED are fetched. Modules that are outdated or
			// already installed are left alone.
			foreach (ResearchModuleInfo module in mainResearchModules.Values)
			{
				if (module.state == (int)ResearchModuleInfo.moduleStates.CAN_BE_INSTALLED)
				{
					int installResult = installModule(module);
					if (installResult == SUCCESS)
					{
						installedModules.Add(module);
					}
					else if (installResult == FAIL)
					{
						failedModules.Add(module);
					}
				}
			}
			// States are read back from disk rather than set from each result, so a partly
			// installed module shows as CAN_BE_INSTALLED again.
			setModulesState(mainResearchModules);
			return new ArrayList[2] { installedModules, failedModules };
		}
	}
}
