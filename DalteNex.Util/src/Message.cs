namespace DalteNex.Util
{
	/// <summary>
	/// Description: Show a message to a user via a user interface
	/// </summary>
	public sealed class Message
	{
		/// <summary>
		/// Static, so handlers stay subscribed for the life of the process.
		/// </summary>
		public static event Shower ShowMessageEvent;

		public static void Show(string title, string message)
		{
			// Always logged, whether or not any handler is attached.
			Log.Write (LogLevel.Always, "User Message: {0}: {1}", title, message);
			if (ShowMessageEvent != null)
				ShowMessageEvent (title, message);
		}

		public delegate void Shower(string title, string message);
	}
}
