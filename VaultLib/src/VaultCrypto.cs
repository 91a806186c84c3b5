using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace VaultLib
{
	/// <summary>
	/// Summary description for VaultCrypto.
	/// </summary>
	// 
	// Encryptor/decryptor using 3DES.
	//
	public class VaultCrypto
	{
		/// <summary>
		/// Encrypt and Decrypt use this object's default mode and padding (CBC with PKCS7).
		/// </summary>
		private TripleDESCryptoServiceProvider	_TDES	=null;	// triple DES class object
		private bool							_bKeyInit=false;// is key initialized?
		private bool							_bIVInit =false;// is initial vector initialized?

		#region -- owned methods --

		// constructs a vault crypto object
		// vault crypto object is uninitialized w/r/t keys unless another constructor is used
		public VaultCrypto()
		{
			_TDES = new TripleDESCryptoServiceProvider();
		}

		// constructs a vault crypto object which is initialized with an initial vector and key
		public VaultCrypto( string strBase64InitVector, string strBase64Key )
		{
			_TDES		= new TripleDESCryptoServiceProvider();
			// The IV must decode to 8 bytes and the key to 16 or 24 bytes, or the provider throws.
			// Both flags are set only if both assignments succeed.
			IV			=  strBase64InitVector;
			Key			=  strBase64Key;
			_bKeyInit	= _bIVInit = true;
		}


		// Key property
		// set - sets the encryption key
		// get - gets the encryption key
		// both get/set are base64 strings
		public string Key
		{
			get
			{
				return Convert.ToBase64String( _TDES.Key );
			}
			set
			{
				_TDES.Key	= Convert.FromBase64String( value );
				_bKeyInit	= true;
			}
		}

		// IV property
		// set - sets the 3DES initialization vector
		// get - gets the 3DES initialization vector
		// both get/set are base64 strings
		// INITIALIZATION VECTOR is represented in 64 bits
		public string IV
		{
			get
			{
				return Convert.ToBase64String( _TDES.IV );
			}
			set
			{
				_TDES.IV	= Convert.FromBase64String( value );
				_bIVInit	= true;
			}
		}

		// Encrypt
		// Encrypt will take a string to encrypt, convert it to a Unicode string (for multi-language support)
		// and return a base64 encrypted string.
		// buffer is limited to 3072 characters
		// caller must handle exceptions
		public string Encrypt( string strBuf )
		{
			if( _bIVInit && _bKeyInit )
			{
				string	strRet = null;
				// Longer input is not encrypted and gives null, with no exception.
				if( strBuf.Length <= 3072 )
				{
					try
					{
						// convert clear buffer into a Unicode string (for multi-language support)
						byte[] clearBuf = Encoding.Unicode.GetBytes( strBuf );

						MemoryStream		memstrm		= new MemoryStream();
						CryptoStream		crptstrm	= new CryptoStream( memstrm, _TDES.CreateEncryptor( _TDES.Key, _TDES.IV ), CryptoStreamMode.Write );
						byte[]				encrBuf		= null;
						crptstrm.Write( clearBuf, 0, clearBuf.Length );
						crptstrm.FlushFinalBlock();

						encrBuf = memstrm.ToArray();
						strRet = Convert.ToBase64String( encrBuf, 0, encrBuf.Length );

						memstrm.Close();
					}
					catch( System.Exception ex )
					{
						strRet = null;
						// Only the message of the original exception is kept.
						throw new VaultCryptoException( ex.Message );
					}
				}

				return strRet;
			}
			else
			{
				throw new VaultCryptoInitException( "The encryption/decryption object has not been initialized with a initial vector and key." );
			}
		}

		// Decrypt
		// Decrypt will take a base64-encoded buffer and decode it into a Unicode string and return the clear string.
		// NOTE: Decrypt is limited to 12288 characters of input
		// NOTE: Decrypted string length is limited to 3072 characters
		// Caller must catch exceptions
		public string Decrypt( string strBase64Buf )
		{
			if( _bKeyInit && _bIVInit )
			{
				string strRet = null;
				// Longer input gives null, with no exception.
				int		maxRead = 12288;
				if( strBase64Buf.Length <= maxRead )
				{
					try
					{
						// convert string into buffer bytestream
						byte[]			decrBuf		= Convert.FromBase64String( strBase64Buf );
						MemoryStream	memstrm		= new MemoryStream( decrBuf );
						CryptoStream	crptstrm	= new CryptoStream( memstrm, _TDES.CreateDecryptor( _TDES.Key, _TDES.IV ), CryptoStreamMode.Read );
				
						// This buffer is filled by a single Read call.
						byte[] unencryptedBuf = new byte[6144]; // enough for 3072 characters
						int iread = crptstrm.Read( unencryptedBuf, 0, unencryptedBuf.Length );
						memstrm.Close();

						// Decode bytes into Unicode string
						Decoder dc = Encoding.Unicode.GetDecoder();
						int chrCnt = dc.GetCharCount( unencryptedBuf, 0, iread );
						char[] chars = new char[chrCnt];
						dc.GetChars( unencryptedBuf, 0, iread, chars, 0 );
						strRet = new string( chars );
					}
					catch( System.Exception ex )
					{
						strRet = null;
						throw new VaultCryptoException( ex.Message );
					}
				}
				return strRet;
			}
			else
			{
				throw new VaultCryptoInitException( "The encryption/decryption object has not been initialized with a initial vector and key." );
			}
		}
		#endregion

		#region -- static methods --

		// GenerateInitialVector
		// Generates a 64-bit initialization vector as required by 3DES
		// caller must catch exceptions
		static public string GenerateInitialVector()
		{
			TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
			// The IV is 8 bytes, which is 12 base64 chars.
			tdes.GenerateIV();
			return Convert.ToBase64String( tdes.IV );
		}

		// GenerateKey (STATIC)
		// Generates a 3DES key 
		// caller must catch exceptions
		static public string GenerateKey()
		{
			TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
			// The default key size is 192 bits, which is 24 bytes or 32 base64 chars.
			tdes.GenerateKey();
			return Convert.ToBase64String( tdes.Key );
		}

		/// <summary>
		/// The second half of str goes to the even positions and the first half to the odd
		/// positions. For example, "abcd" gives "cadb" and "abc" gives "bac". Odd lengths put the
		/// extra char in the second half.
		/// </summary>
		static public string GetStr( string str )
		{
			int i, j;
			int slen = str.Length;
			int k = slen / 2;
			char[] new_str = new char[slen];

			for ( i = k, j = 0; i < slen; i++ )
			{
				new_str[j] = str[i];
				j += 2;
			}

			for ( i = 0, j = 1; i < k; i++ )
			{
				new_str[j] = str[i];
				j += 2;
			}

			return new string( new_str );
		}

		#endregion
	}
}
