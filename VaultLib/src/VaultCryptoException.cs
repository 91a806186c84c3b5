using System;

namespace VaultLib
{
	/// <summary>
	/// VaultCryptoExceptions are thrown by the VaultLib crypto classes during encryption
	/// or decryption functions.  If you attempt to decrypt data that is not encrypted, 
	/// the decryption method will normally throw a VaultCryptoException.
	/// </summary>
	public class VaultCryptoException:Exception
	{
		/// <summary>
		/// Constructor for VaultCryptoExceptions.
		/// </summary>

		public VaultCryptoException()
			: base()
		{
		}
		/// <summary>
		/// Constructs a VaultCryptoException with a message.
		/// </summary>

		public VaultCryptoException(string strMsg)
			:base(strMsg)
		{
		}
		/// <summary>
		/// Constructs a VaultCryptoException with a message and a Inner Exception.
		/// </summary>

		public VaultCryptoException(string strMsg, Exception exInner)
			: base(strMsg, exInner)
		{
		}
	}
}
