using System;
using System.Security.Cryptography;

namespace VaultLib
{
	/// <summary>
	/// A simple Factory that contains methods that create RSACryptoServiceProvider instances with possibly strong contianer
	/// names.  Vault calls these methods when creating RSACryptoServiceProviders in order to ensure that the 
	/// containerName gets set.
	/// </summary>
	public class VaultRSACryptoFactory
	{
		public VaultRSACryptoFactory() { }

		/// <summary>
		/// Factory method that allows a client to create a RSACryptoServiceProvider, which makes up half of a public/private
		/// key pair that Vault will later use to encrypt files stored in a Vault.  RSA key encryption is required for each
		/// Vault file, since our scheme used AES symmetric key encryption for each file that it encrypts.
		/// </summary>
		/// <param name="bCreateFullRSA">Set to true if the returned RSACryptoServiceProvider should have a keycontainer set, for stronger
		/// encryption needs.  A false value will cause the returned RSACryptoServiceProvider to be created with the default constructor,
		/// and a false value should be used wehn reading or writing Vault files.  The true value is used when creating the original key
		/// for a repository.
		/// </param>
		/// <param name="nKeySize">
		/// nKeySize specifies the size of the RSA public/private key.  A value of -1 creates an RSACryptoServiceProvider
		/// using the BCL default key size of 1024.
		/// </param>
		public static RSACryptoServiceProvider CreateRSACryptoServiceProvider(bool bCreateFullRSA, int nKeySize)
		{
			// Stays null only if neither branch runs, which cannot happen, so a non-null provider
			// is always returned.
			RSACryptoServiceProvider rsa = null;
			if (!bCreateFullRSA)
			{
				// A value of -1 means the platform default key size, and any other value is passed
				// through as given.
				if (nKeySize != -1)
					rsa = new RSACryptoServiceProvider(nKeySize);
				else
					rsa = new RSACryptoServiceProvider();
			}
			else
			{
				// Provider type 1 with a named key container in the machine store, so every
				// account on the host shares the same persisted key.
				CspParameters csp = new CspParameters(1);
				csp.KeyContainerName = "VaultContainerName";
				// Without this flag the key would go to the current user's profile, and other
				// accounts could not open it.
				csp.Flags = CspProviderFlags.UseMachineKeyStore;
				if (nKeySize != -1)
					rsa = new RSACryptoServiceProvider(nKeySize, csp);
				else
					rsa = new RSACryptoServiceProvider(csp);
			}
			return rsa;
		}
	}
}
