namespace VaultClientNetLib {
	/// <summary>
	/// Status codes the server raises as SOAP faults (see VaultConnection.GetSoapExceptionStatusCodeInt).
	/// </summary>
	public class VaultRC {
		public enum RC {
			/// <summary>
			/// The service refused the client's version (VaultStatusCode.FailServiceVersionNotSupported).
			/// </summary>
			kExceptionWrongDotNetVersion = VaultLib.VaultStatusCode.FailServiceVersionNotSupported
		}
	}
}
