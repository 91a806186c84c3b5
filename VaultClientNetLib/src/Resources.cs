/*
 * Creates two static ResourceManagers that look up exception message strings in resources embedded
 * in this assembly.
 */
using System.Resources;
using System.Reflection;

namespace VaultClientNetLib {
	/// <summary>
	/// Summary description for Resources.
	/// </summary>
	public class Resources {
		public static ResourceManager ExceptionStrings = new ResourceManager("VaultClientNetLib.Resources.ExceptionStrings", Assembly.GetExecutingAssembly());
		public static ResourceManager SoapExceptionStrings = new ResourceManager("VaultClientNetLib.Resources.SoapExceptionStrings", Assembly.GetExecutingAssembly());
	}
}
