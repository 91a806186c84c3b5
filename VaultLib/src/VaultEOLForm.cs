/*
 * Integer end-of-line form constants, numbered 1 to 5, with a lookup that turns a value into its
 * name.
 */
namespace VaultLib
{
	/// <remarks>
	/// VaultEOLForm provides constants for end-of-line form.
	/// </remarks>
	public class VaultEOLForm
	{
		public const int None = 1;
		public const int Native = 2;
		public const int CR = 3;
		public const int LF = 4;
		public const int CRLF = 5;
		
		/// <summary>
		/// Maps a form constant to its name; any value outside 1 to 5, including 0, gives
		/// "Unknown".
		/// </summary>
		public static string GetEOLName(int form)
		{
			string strName = "";
			switch(form)
			{
				case None:
					strName = "None";
					break;
				case Native:
					strName = "Native";
					break;
				case CR:
					strName = "CR";
					break;
				case LF:
					strName = "LF";
					break;
				case CRLF:
					strName = "CRLF";
					break;
				default:
					strName = "Unknown";
					break;
			}
			return strName;
		}
	}
}
