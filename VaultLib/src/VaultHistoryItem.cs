using System;

namespace VaultLib
{
	/// <summary>
	/// One row of a history query (HistoryFetch).
	/// </summary>
	[Serializable]
	public class VaultHistoryItem : VaultHistoryItemBase
	{
		public VaultHistoryItem()
		{
		}
	}
}
