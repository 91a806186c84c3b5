using System;

namespace VaultLib
{
    /// <summary>
    /// Options for sending email messages from the Revision Control Server
    /// </summary>
	[Serializable()]
	public class VaultServerEmailOptions
	{
		public String SMTPServer;
		public String SMTPAuthUserName;
		public String SMTPAuthPassWord;
		public String SMTPFromAddress;
		/// <summary>
		/// Starts as an empty array rather than null, so callers can enumerate it without a null
		/// check.
		/// </summary>
		public string[] EmailAllowedEndings = new string[0];
		public bool EmailAllowVersionDiffs = false;
		public string ServerURL = "";
		/// <summary>
		/// Defaults give port 25, a timeout of 30 and no SSL when the caller sets nothing.
		/// </summary>
		public Int32 SMTPPort = 25;
		public Int32 SMTPConnectionTimeout = 30;
		public Int32 SMTPAuthType = 1;
		public bool SMTPUseSSL = false;

		public VaultServerEmailOptions()
		{}
	}
}
