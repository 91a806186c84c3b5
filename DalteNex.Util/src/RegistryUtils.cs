using System;
using Microsoft.Win32;

namespace DalteNex.Util
{
	/// <summary>
	/// Registry access by root and key path.
	/// </summary>
	public static class RegistryUtils
	{
		static RegistryKey GetRootKey(RegistryRoot root)
		{
			switch (root)
			{
				case RegistryRoot.Root:			return Registry.ClassesRoot;
				case RegistryRoot.LocalMachine:	return Registry.LocalMachine;
				default:						return Registry.CurrentUser;
			}
		}

		/// <summary>
		/// The value as text, or null when the key or value is missing or unreadable.
		/// </summary>
		public static string GetValue(RegistryRoot root, string key, string name)
		{
			try
			{
				using (RegistryKey k = GetRootKey(root).OpenSubKey(key))
				{
					if (k == null)
						return null;
					object value = k.GetValue(name);
					return value == null ? null : value.ToString();
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Creates the key if needed and sets the value; false when that fails.
		/// </summary>
		public static bool SetValue(RegistryRoot root, string key, string name, string value)
		{
			try
			{
				using (RegistryKey k = GetRootKey(root).CreateSubKey(key))
				{
					if (k == null)
						return false;
					k.SetValue(name, value);
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Names of the subkeys, or null when the key is missing or unreadable.
		/// </summary>
		public static string[] GetKeys(RegistryRoot root, string key)
		{
			try
			{
				using (RegistryKey k = GetRootKey(root).OpenSubKey(key))
					return k == null ? null : k.GetSubKeyNames();
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static void DeleteValue(RegistryRoot root, string key, string name)
		{
			using (RegistryKey k = GetRootKey(root).OpenSubKey(key, true))
				if (k != null)
					k.DeleteValue(name, false);
		}
	}
}
