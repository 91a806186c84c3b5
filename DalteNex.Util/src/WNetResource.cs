/*
 * Declares the enums and the NETRESOURCE class used to receive network resources from
 * WNetEnumResource in mpr.dll. Scope and display values are plain numbers, while type and usage
 * are bit flags.
 */
namespace DalteNex.Util
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Display type of a network resource.
	/// </summary>
	public enum WNetRscDisplay
	{
		Generic = 0,
		Domain = 1,
		Server = 2,
		Share = 3,
		File = 4,
		Group = 5,
		Network = 6,
		Root = 7,
		ShareAdmin = 8,
		Directory = 9,
		Tree = 10,
		NdsContainer = 11
	}

	/// <summary>
	/// Scope of a network resource enumeration.
	/// </summary>
	public enum WNetRscScope
	{
		Connected = 1,
		GlobalNet = 2,
		Remembered = 3,
		Recent = 4,
		Context = 5
	}

	/// <summary>
	/// Type of a network resource.
	/// </summary>
	[Flags]
	public enum WNetRscType
	{
		/// <summary>
		/// Any is 0, so no flag bits are set. Unknown is -1, which has every bit set.
		/// </summary>
		Any = 0,
		Disk = 1,
		Print = 2,
		Reserved = 8,
		Unknown = -1
	}

	/// <summary>
	/// Usage of a network resource.
	/// </summary>
	[Flags]
	public enum WNetRscUsage
	{
		Any = 0,
		Connectable = 1,
		Container = 2,
		NoLocalDevice = 4,
		Sibling = 8,
		Attached = 16,
		/// <summary>
		/// All combines 1, 2 and 16, giving 19.
		/// </summary>
		All = Connectable | Container | Attached,
		/// <summary>
		/// int.MinValue sets only the top bit, 0x80000000.
		/// </summary>
		Reserved = int.MinValue
	}

	/// <summary>
	/// Network resource as returned by WNetEnumResource (mpr.dll).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public class NETRESOURCE
	{
		public WNetRscScope Scope;
		public WNetRscType Type;
		public WNetRscDisplay DisplayType;
		public WNetRscUsage Usage;
		public string LocalName;
		public string RemoteName;
		public string Comment;
		public string Provider;
	}
}
