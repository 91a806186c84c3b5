using System;
using System.IO;

namespace DalteNex.Util
{
	/// <summary>
	/// Plain StreamWrapper: the inner stream with only the given capabilities.
	/// </summary>
	public class SolidStream : StreamWrapper
	{
		public SolidStream(Stream inner, bool canRead, bool canWrite, bool canSeek)
			: base(inner, canRead, canWrite, canSeek)
		{
		}
	}
}
