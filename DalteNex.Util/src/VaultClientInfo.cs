using System;
using System.Collections.Specialized;
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Diagnostics;

namespace DalteNex.Util
{
	/// <summary>
	/// Provides info about the products installed on this machine.
	/// </summary>
	public sealed class VaultClientInfo
	{
		/// <summary>
		/// Major versions of vault client that are installed on this machine.  Empty means no Vault client is installed.
		/// </summary>
		public StringCollection InstalledVersions { get { return installedVersions; } }

		/// <summary>
		/// Is specified product installed?
		/// </summary>
		/// <param name="version">The version of the product to test for</param>
		/// <returns></returns>
		public bool IsInstalled( string version )
		{
			if (version != null)
				foreach (string v in InstalledVersions)
					if (v == version)
						return true;
			
			return false;
		}

		public VaultClientInfo()
		{
			string keyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

			// Scans the machine-wide uninstall entries for ones whose DisplayName exactly matches
			// ProductName.
			string[] subkeyNames = RegistryUtils.GetKeys(RegistryRoot.LocalMachine, keyName);
			if( subkeyNames != null )
            {
				foreach (string subkeyName in subkeyNames)
                {
					string subKey = String.Format(@"{0}\{1}", keyName, subkeyName);

					try
                    {
						string productName = RegistryUtils.GetValue(RegistryRoot.LocalMachine, subKey, "DisplayName");
						if (productName == ProductName)
						{
							string productVersion = RegistryUtils.GetValue(RegistryRoot.LocalMachine, subKey, "DisplayVersion");

							if (productVersion != null)
							{
								Log.Trace("{0} v{1} installed", productName, productVersion);
								// The major version is the first two dot-separated numbers, and at
								// least one more character must follow. For example, 4.1.2 gives
								// 4.1, while a bare 4.1 does not match.
								Match vaultMatch = showVaultVersionRegex.Match(productVersion);
								if (vaultMatch.Success)
								{
									string major = vaultMatch.Result("${ver}");
                                    if (major != null)
									    installedVersions.Add(major);
								}
							}
						}
					}
					catch
					{ }
				}
			}
		}

		/// <summary>
		/// The unescaped final dot matches any character.
		/// </summary>
		private static Regex showVaultVersionRegex = new Regex(@"(?<ver>[0-9]+\.[0-9]+).");

		private StringCollection installedVersions = new StringCollection();

		/// <summary>
		/// This field is read during construction, so changing it afterwards has no effect on
		/// InstalledVersions.
		/// </summary>
		public string ProductName = "SourceGear Vault Client";
	}
}
