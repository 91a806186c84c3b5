using System;
using System.Collections.Specialized;

namespace DalteNex.VersionControl {
/// <summary>
/// A mutable collection of line diffs.
/// </summary>
[Serializable]
public sealed class LineDiffCollection : LineDiffCollectionReadOnly {

	//
	//-------------------
	#region Constructors
	//-------------------
	//

	public LineDiffCollection() : base()
	{
	}

	/// <summary>
	/// Initializes a new instance of the LineDiffCollection class.
	/// </summary>
	/// <param name="oldLines">The lines in the old document.</param>
	/// <param name="newLines">The lines in the new document.</param>
    public LineDiffCollection(StringCollection oldLines, StringCollection newLines, SideBySideChunkOptions options)
	: base(oldLines, newLines, options)
	{
	}
	#endregion





	//
	////---------------------------------
	#region Public methods -- miscellany
	////---------------------------------
	public void Add(LineDiff x)
	{
		// Order is not checked. The Apply methods walk the list backwards, so diffs should be
		// added in ascending line order.
		InnerList.Add(x);
	}
	#endregion
}
}
