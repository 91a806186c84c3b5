using System;
using System.IO;
using System.Drawing;

using DalteNex.Resources;

namespace DalteNex.GuiUtil
{

/// <summary>
/// Icons and bitmaps embedded in DalteNexResources, looked up by their file name.
/// </summary>
public sealed class ImageFiles
{
	private static Stream Open(string name)
	{
		return typeof(CursorWrapper).Assembly.GetManifestResourceStream(name);
	}

	/// <summary>
	/// Returns null when no image of that name is embedded.
	/// </summary>
	public static Icon GetIcon(string name)
	{
		Stream stream = Open(name);
		if (stream == null)
			return null;
		using (stream)
			return new Icon(stream);
	}

	/// <summary>
	/// Returns null when no image of that name is embedded.
	/// </summary>
	public static Image GetBitmap(string name)
	{
		Stream stream = Open(name);
		if (stream == null)
			return null;
		// A bitmap needs its stream for as long as it lives, so a copy is returned.
		using (stream)
		using (Bitmap bitmap = new Bitmap(stream))
			return new Bitmap(bitmap);
	}
}

}
