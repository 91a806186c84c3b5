#region Using directives


#endregion

namespace DalteNex.VersionControl
{
	/// <summary>
	/// Contains info about a text line in a file
	/// </summary>
	public sealed class LinkedLine
	{
		/// <summary>
		/// Create a line with the text "line_text" pulled from the original file line number "exact" as mapped by any difference calculations to "mapped"
		/// </summary>
		/// <param name="line_text"></param>
		/// <param name="exact"></param>
		/// <param name="mapped"></param>
		public LinkedLine(string line_text, int exact, int mapped)
		{
			// exact is the source line the text came from; mapped is where that line would sit
			// after later modifications.
			this._text = line_text;
			this._exactOriginal = exact;
			this._mappedOriginal = mapped;
		}

		/// <summary>
		/// Create a line exactly like the supplied line
		/// </summary>
		/// <param name="x"></param>
		public LinkedLine(LinkedLine x)
		{
			this._text = x._text;
			this._exactOriginal = x._exactOriginal;
			this._mappedOriginal = x._mappedOriginal;
		}

		/// <summary>
		/// The actual content of the line
		/// </summary>
		public string Text
		{
			get { return this._text; }
		}

		/// <summary>
		/// The line number in the original file this line's text came from
		/// </summary>
		public int OriginalLineNumber
		{
			get { return this._exactOriginal; }
		}

		/// <summary>
		/// The line number in the original file this line's text would have come from if not for modification since
		/// </summary>
		public int OriginalLineNumberMapped
		{
			get { return this._mappedOriginal; }
		}

		/// <summary>
		/// Returns Text
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return this.Text;
		}

		string _text;
		internal int _exactOriginal;
		internal int _mappedOriginal;
	}
}
