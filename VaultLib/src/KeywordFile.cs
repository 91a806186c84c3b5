/*
 * Holds one keyword-expansion rule: a file extension plus the text that opens and closes a
 * comment. Both constructors leave every field as a non-null string.
 */
using System;

namespace VaultLib
{
	/// <summary>
	/// Summary description for KeywordFile.
	/// </summary>
	[Serializable()]
	public class KeywordFile
	{
		public String Extension = "";
		public String CommentStart = "";
		public String CommentEnd = "";

		public KeywordFile()
		{
			Extension = "";
			CommentStart = "";
			CommentEnd = "";
		}

		public KeywordFile(String ext, String start, String end)
		{
			// A null ext keeps the field initializer's empty string, the same as null start and
			// end.
			if (ext != null)
			{
				Extension = ext;
			}
			if (start != null)
			{
				CommentStart = start;
			}
			else
			{
				CommentStart = "";
			}
			if (end != null)
			{
				CommentEnd = end;
			}
			else
			{
				CommentEnd = "";
			}
		}
	}
}
