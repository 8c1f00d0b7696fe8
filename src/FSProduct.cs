using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Welretro
{
	/// <summary>
	/// One installed version of a fenverix product.
	/// </summary>
	internal class FSProduct
	{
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

		public FSProduct(string name, Version version)
		{
			this.name = name;
			this.version = version;
		}

		/// <summary>
		/// The product's per-user folder, relative to WELRETROController.privateAppDataPath.
		/// </summary>
		public string getProductPath()
		{
			return FSProductInfo.productsDir + "\\" + this.name + "\\" + this.version.ToString();
		}

		public override string ToString()
		{
			return this.name + " " + this.version.ToString();
		}
	}

	internal static class FSProductInfo
	{
		public static readonly string productsDir = "Fenverix";

		/// <summary>
		/// The lower-case product words that MainForm_Shown looks for.
		/// </summary>
		public static readonly string[] productWords = { "jaws", "magic" };

		/// <summary>
		/// Every product keeps its per-user folder at privateAppDataPath\Fenverix\name\version;
		/// each version folder whose name is a version is one installed product.
		/// </summary>
		public static List<FSProduct> GetInstalledFsProducts()
		{
			List<FSProduct> products = new List<FSProduct>();
			DirectoryInfo productsFolder = new DirectoryInfo(WELRETROController.privateAppDataPath + "\\" + productsDir);

			if (!productsFolder.Exists)
			{
				return products;
			}

			foreach (DirectoryInfo productFolder in productsFolder.GetDirectories().OrderBy(folder => folder.Name))
			{
				foreach (DirectoryInfo versionFolder in productFolder.GetDirectories().OrderBy(folder => folder.Name))
				{
					Version version;

					if (Version.TryParse(versionFolder.Name, out version))
					{
						products.Add(new FSProduct(productFolder.Name, version));
					}
				}
			}
			return products;
		}

		/// <summary>
		/// The product word of the product whose process runs now, or "" when none does.
		/// </summary>
		public static string runningFsProduct
		{
			get
			{
				foreach (Process process in Process.GetProcesses())
				{
					string processName = process.ProcessName.ToLower();

					foreach (string productWord in productWords)
					{
						if (processName.Contains(productWord))
						{
							return productWord;
						}
					}
				}
				return "";
			}
		}
	}
}
