/*
 * Single-bit local-state flags that combine, plus two named masks.
 */
using System;

namespace DalteNex.VersionControl.Subversion
{
	[Flags]
	internal enum SvnStatusLocalState
	{
		/// <summary>
		/// Unknown is a bit, not zero, so 0 means no flag set.
		/// </summary>
		Unknown					= 0x1,
		Normal					= 0x2,
		Adding					= 0x4,
		Deleting				= 0x8,
		Modified				= 0x10,
		Conflict				= 0x20,
		Ignored					= 0x40,
		Uncontrolled			= 0x80,
		Missing					= 0x100,
		DirectoryFileMismatch	= 0x200,
		NoFilter				= 0x400,

		/// <summary>
		/// Adding also appears in NotLoggableMask, so one value can hit both masks.
		/// </summary>
		LocallyChangedMask	=	Adding | Deleting | Modified | Conflict,
		NotLoggableMask	=	Ignored | Uncontrolled | Adding
	}
}
