//csharp
using System;
using DalteNex.Forms;
using DalteNex.Util;

namespace DalteNex.VersionControl.SourceSafe
{
	///<summary>Simple struct. Timestamp is converted to UTC when stored.</summary>
	internal class VssCheckOut
	{
		public VssItem Item;
		public string Author;
		public DateTime Date;
		public string Comment;
		public string Machine;
		public int VersionNumber;

		public VssCheckOut(VssItem item, Interop.SourceSafe.Cls783CD4E4.IVSSCheckout checkout)
		{
			Item = item;
			// Names are interned so that repeated user and machine names share one string
			// instance.
			Author = String.Intern(checkout.Username);
			// Stored in UTC whatever the time kind reported by the checkout.
			Date = checkout.Date.ToUniversalTime();
			Comment = checkout.Comment.Trim();
			Machine = String.Intern(checkout.Machine);
			VersionNumber = checkout.VersionNumber;
		}

		/// <summary>
		/// True only when the user name matches the database user and the machine matches this
		/// machine, both compared after ToLower, and the checked-out version equals the item's
		/// current version.
		/// </summary>
		public bool IsLocal
		{
			// Case insensitivity makes character runs and such hinge on
			// non-linear functions. :-(
			get { return ((Author.ToLower() == Item.Database.Username.ToLower())
					&& (Machine.ToLower() == SmartEnvironment.MachineName.ToLower())
					&& (VersionNumber == Item.VersionNumber)); }
		}

		public override string ToString()
		{
			return String.Format("Author: {0}; Machine: {1}; Date: {2}; Comment: {3}", Author,
				Machine, Date, Comment);
		}
	}
}
