using System;

namespace DalteNex.VersionControl
{
	/// <summary>
	/// Type of differencing used by a particular display chunk
	/// </summary>
	public enum SideBySideChunkType
	{
		/// <summary>
		/// No differences at this location
		/// </summary>
		Normal,

		/// <summary>
		/// This chunk has been lost from one side => something has been ADDED there
		/// </summary>
		Removed, 

		/// <summary>
		/// This chunk has no corresponding original => something was REMOVED there
		/// </summary>
		Added, 

		/// <summary>
		/// This chunk is differently worded, use textual difference display
		/// </summary>
		Changed, 

		/// <summary>
		/// This chunk is a note that doesn't represent differences
		/// </summary>
		Note,

		/// <summary>
		/// This chunk should be displayed, but isn't a serious issue
		/// </summary>
		NoteNonBlocking
	}
}
