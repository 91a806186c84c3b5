namespace DalteNex.VersionControl.SourceSafe
{
	enum VssItemCheckoutStatus
	{
		NotCheckedOut = 0,
		/// <summary>
		/// Values are explicit, so declaration order differs from numeric order.
		/// </summary>
		CheckedOutLocally = 2,
		CheckedOutByOther = 1,
	}
}
