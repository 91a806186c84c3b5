using System;

namespace DalteNex.VersionControl.Perforce
{
	/// <summary>
	/// Summary description for PerforceAction.
	/// </summary>
	[Flags]
	enum PerforceAction
	{
		/// <summary>
		/// Flag values, so one value can combine several actions.
		/// </summary>
		Add = 0x1,
		Edit = 0x2,
		Delete = 0x4,
		Branch = 0x8,
		Integrate = 0x10,

		None = 0,
	}
}
