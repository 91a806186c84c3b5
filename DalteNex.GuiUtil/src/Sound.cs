/*
 * Wraps native Windows sound calls: a default system beep through user32 and asynchronous playback
 * of a sound file through winmm.
 */
using System;
using System.Runtime.InteropServices;

namespace DalteNex.GuiUtil
{
	public class Sound
	{
		const int SND_SYNC = 0x0;
		const int SND_ASYNC = 0x1;
		/// <summary>
		/// SND_FILENAME makes PlaySound read its first argument as a file path.
		/// </summary>
		const int SND_FILENAME = 0x20000;

		[DllImport("user32.dll", EntryPoint="MessageBeep")]
		static extern int MessageBeep(uint n);

		[DllImport("winmm", EntryPoint="PlaySound")]
		static extern bool PlaySound(string pszSound, int hFile, uint fdwSound);

		[DllImport("winmm", EntryPoint="PlaySound")]
		static extern bool PlaySound(string pszSound, string hFile, uint fdwSound);

		[DllImport("winmm", EntryPoint="PlaySound")]
		static extern bool PlaySound(string pszSound, IntPtr hmod, uint fdwSound);

		public static void Beep()
		{
			MessageBeep(0);
		}

		public static void Play(string filename)
		{
			// Null or empty names play nothing, and SND_ASYNC returns without waiting for playback
			// to end.
			if (filename != null && filename.Length > 0)
				PlaySound(filename, IntPtr.Zero, SND_FILENAME | SND_ASYNC);
		}
	}
}
