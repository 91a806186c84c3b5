using System;
using VaultLib;


namespace VaultLib
{
	/// <summary>
	/// Abstract class for all vault client exceptions.  Ensures that all derived exceptions
	/// return a valid StatusCode.
	/// </summary>
	public abstract class VaultClientException: ApplicationException
	{
		/// <summary>
		/// Protected so that derived exceptions can read the code or set it directly.
		/// </summary>
		protected int _nStatusCode;

		/// <summary>
		/// Indicates a client status code, derived from VaultStatusCode.
		/// </summary>
		public int StatusCode
		{
			set { _nStatusCode = value; }
			get { return _nStatusCode; }
		}

		/// <summary>
		/// No message is given, so Message holds the framework's default text, and the status code
		/// is the only detail carried.
		/// </summary>
		public VaultClientException(int nStatusCode)
		{
			_nStatusCode = nStatusCode;
		}
		/// <summary>
		/// The message is passed as empty, so Message is empty rather than the default text.
		/// </summary>
		public VaultClientException(int nStatusCode, Exception e):base(string.Empty, e)
		{
			_nStatusCode = nStatusCode;
		}

		public VaultClientException(string strMessage, int nStatusCode):base(strMessage)
		{
			_nStatusCode = nStatusCode;
		}
		public VaultClientException(string strMessage, int nStatusCode, Exception e):base(strMessage, e)
		{
			_nStatusCode = nStatusCode;
		}
	}

	/// <summary>
	/// Thrown when adding a SCC item.
	/// </summary>
	public class VaultAddSCCItemException: VaultClientException
	{
		public VaultAddSCCItemException(int nStatusCode):base(nStatusCode) {}
	}

	/// <summary>
	/// Thrown when applying changes rolling back a transaction.
	/// </summary>
	public class VaultRollbackSCCItemException: VaultClientException
	{
		public VaultRollbackSCCItemException(int nStatusCode):base(nStatusCode) {}
	}
	
	/// <summary>
	/// Thrown when retrieving an SCC item.
	/// </summary>
	public class VaultInvalidSCCItem: VaultClientException
	{
		public VaultInvalidSCCItem(int nStatusCode):base(nStatusCode) {}
	}
	
	
	public class VaultDbException:VaultClientException
	{
		public VaultDbException(int nStatusCode):base(nStatusCode) {}
		public VaultDbException(int nStatusCode, Exception e):base(nStatusCode, e) {}
	}

	/// <summary>
	/// Thrown when authenticating a user.
	/// </summary>
	public class VaultAuthException : VaultClientException
	{
		public VaultAuthException(int nStatusCode):base(nStatusCode)
		{}
	}

	/// <summary>
	/// Thrown by Xml Client functions that perform Administration tasks.
	/// </summary>
	public class VaultAdminException: VaultClientException
	{
		public VaultAdminException(int nStatusCode):base(nStatusCode) {}
	}

	/// <summary>
	/// Thrown by Xml Client functions that perform security checks on actions.
	/// </summary>
	public class VaultSecurityException: VaultClientException
	{
		public VaultSecurityException(int nStatusCode):base(nStatusCode) {}
	}
	
	/// <summary>
	/// Thrown by client functions that perform downloading files.
	/// </summary>
	public class VaultDownLoadException: VaultClientException
	{
		public VaultDownLoadException(int nStatusCode):base(nStatusCode) {}
	}
	
	/// <summary>
	/// Thrown by client functions that parse server responses.
	/// </summary>
	public class VaultParseException: VaultClientException
	{
		protected string _strPath;
		public string Path 
		{
			set { _strPath = value; }
			get { return _strPath; }
		}
		/// <summary>
		/// Path may be null, and nothing here checks it.
		/// </summary>
		public VaultParseException(int nStatusCode, string strPath):base(nStatusCode) 
		{
			_strPath = strPath;
		}
	}

	/// <summary>
	/// Thrown by client functions that upload files.
	/// </summary>
	public class VaultUpLoadException: VaultClientException
	{
		public VaultUpLoadException(int nStatusCode):base(nStatusCode) {}
	}

	/// <summary>
	/// Thrown by client functions that interact with the multi-operation transaction state.
	/// </summary>
	public class VaultTxException: VaultClientException
	{
		public VaultTxException(int nStatusCode):base(nStatusCode) {}
	}

	/// <summary>
	/// Thrown by client functions that query the metadata and build XML client objects.
	/// </summary>
	public class VaultBuildTreeException: VaultClientException
	{
		public VaultBuildTreeException(int nStatusCode):base(nStatusCode) {}
	}

	/// <summary>
	/// Thrown by client functions that check the server RSA key.
	/// </summary>
	public class VaultRSAKeyException: VaultClientException
	{
		public VaultRSAKeyException(int nStatusCode):base(nStatusCode) {}
	}

	/// <summary>
	/// Thrown by client functions that check if functionality has yet been incorporated to vault.
	/// </summary>
	public class VaultNotImplementedException: VaultClientException
	{
		/// <summary>
		/// Always carries status code 2, and callers cannot supply a different code.
		/// </summary>
		public VaultNotImplementedException():base(2) {}
	}

	/// <summary>
	/// Thrown by client functions that manage repository data.
	/// </summary>
	public class VaultRepositoryException: VaultClientException
	{
		public VaultRepositoryException(int nStatusCode):base(nStatusCode) {}
	}

	/// <summary>
	/// Thrown by refCpy functions that copy files using refCpy.exe. RefCpy error codes
	/// are different than Vault Error codes, so we subclass this exception -only- for 
	/// functions that return refCpy return codes.
	/// </summary>
	public class VaultRefCopyException: VaultClientException
	{
		/// <summary>
		/// 1222 is the default code when no refCpy return code is passed, and these codes do not
		/// share the Vault numbering.
		/// </summary>
		public VaultRefCopyException():base(1222) {}
		public VaultRefCopyException(int nStatusCode):base(nStatusCode) {}
	}
	
	/// <summary>
	/// This is the only subclass that is built with a message.
	/// </summary>
	public class VaultServerFileCacheException: VaultClientException
	{
		public VaultServerFileCacheException(string strMessage, int nStatusCode): base(strMessage, nStatusCode) {}
	}
}
