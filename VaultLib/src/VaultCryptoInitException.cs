using System;

namespace VaultLib
{
	/// <remarks>
	/// VaultCryptoInitExceptions are thrown by the VaultLib crypto classes.  When a crypto object 
	/// has not been initialized with an Initial Vector (IV) and a Key (Key), then any method
	/// that requires the IV or Key will throw a VaultCryptoInitException.  There are methods to
	/// Initialize these objects.  Normally an object will be initialized with 
	/// INIT_VEC and INIT_KEY.
	///</remarks>
	public class VaultCryptoInitException:Exception
	{
		/// <summary>
		/// Shared text for callers that throw this exception when the IV or key has not been set,
		/// so every such throw reports the same message.
		/// </summary>
		public const string ErrNoInitMsg = "The encryption/decryption object has not been initialized with a initial vector and key.";

		/// <summary>
		/// Constructor for VaultCryptoInitExceptions.
		/// </summary>
		public VaultCryptoInitException()
			: base()
		{
		}

		/// <summary>
		/// Constructs VaultCryptoInitException with a message.
		/// </summary>
		public VaultCryptoInitException(string strMsg):base(strMsg)
		{
		}

		/// <summary>
		/// Constructs VaultCryptoInitException with a message and a inner InnerException.
		/// </summary>
		public VaultCryptoInitException(string strMsg, Exception exInner) : base(strMsg, exInner)
		{
		}
	}
}
