/*
 * Defines three exception types for the client operations library: failed check-outs, failed
 * get-latest-version operations and permanent upload failures. Each derives directly from
 * Exception and adds only constructors.
 */
using System;

namespace VaultClientOperationsLib
{
    #region CheckOutFailedException
	public class CheckOutFailedException : Exception
	{
	    //------------------------------------------------------
		public CheckOutFailedException(string message) : base(message)
		{
		}

	    //------------------------------------------------------
		public CheckOutFailedException()
		{
		}
    }
    #endregion CheckOutFailedException

    #region GetLatestVersionFailedException
    /// <summary>
    /// Has only a parameterless constructor, so it carries no custom message.
    /// </summary>
    public class GetLatestVersionFailedException : Exception
	{
	    //------------------------------------------------------
		public GetLatestVersionFailedException()
		{
		}

	}
    #endregion

    #region UploadFailedPermanentException
    public class UploadFailedPermanentException : Exception
    {
        //------------------------------------------------------
        public UploadFailedPermanentException(string message)
            : base(message)
        {
        }
    }
    #endregion UploadFailedPermanentException

}
