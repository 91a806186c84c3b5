/*
 * Holds shared ResourceManager instances for the library's localized string tables, each bound to
 * an embedded resource base name in this assembly. The static initializer creates the managers,
 * and each culture's resources load on the first lookup. A base name that does not match an
 * embedded .resources name makes lookups throw MissingManifestResourceException. The progress
 * message classes pass their keys to the ProgressMessages manager.
 */
using System.Resources;
using System.Reflection;

namespace VaultClientOperationsLib
{
	public class Resources
	{
		public static System.Resources.ResourceManager ExceptionStrings
				= new System.Resources.ResourceManager("VaultClientOperationsLib.Resources.ExceptionStrings", Assembly.GetExecutingAssembly());
		public static System.Resources.ResourceManager StatusBarMessages
				= new System.Resources.ResourceManager("VaultClientOperationsLib.Resources.StatusBarMessages", Assembly.GetExecutingAssembly());
		public static System.Resources.ResourceManager ChangeSetItems
				= new System.Resources.ResourceManager("VaultClientOperationsLib.Resources.ChangeSetItems", Assembly.GetExecutingAssembly());
		public static System.Resources.ResourceManager ProgressMessages
				= new System.Resources.ResourceManager("VaultClientOperationsLib.Resources.ProgressMessages", Assembly.GetExecutingAssembly());
		public static System.Resources.ResourceManager PropertiesFormatStrings
				= new System.Resources.ResourceManager("VaultClientOperationsLib.Resources.PropertiesFormatStrings", Assembly.GetExecutingAssembly());
	}
}
