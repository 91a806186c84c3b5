/*
 * Represents an empty date by the fixed date 1 July 1850, in both VaultDateTime and DateTime
 * forms.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace VaultLib
{
	public class VaultDate
	{
		public static VaultDateTime EmptyDate()
		{
			return new VaultDateTime(1850, 7, 1);
		}

		public static DateTime EmptyDateTime()
		{
			return new DateTime(1850, 7, 1);
		}

		/// <summary>
		/// Checks only the year, so any date in 1850 counts as empty.
		/// </summary>
		public static bool IsEmptyDate(DateTime dt)
		{
			return (dt.Year == 1850);
		}

		public static bool IsEmptyDate(VaultDateTime dt)
		{
			return (dt.Year == 1850);
		}

		public VaultDate()
		{
		}

	}
}
