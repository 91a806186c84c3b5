/*
 * Checks the VCDiff codec used for downloads: deltas made by the external xdelta3 tool, which must
 * be on the PATH, and by VCDiff.Create itself must both apply back to the exact target, with and
 * without a source file. A further test checks that the running CRC matches standard CRC-32. Each
 * test instance works in its own temporary folder, created in the constructor and deleted with its
 * contents in Dispose, so the fixed file names inside it never collide between tests. The inputs
 * are seeded pseudo-random text, so every run sees the same bytes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace DalteNex.Tests.Vault
{
	public class VCDiffTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "vcdiff" + Guid.NewGuid().ToString("N"));

		public VCDiffTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		// Text with many repeats near and far, so copies use every address mode.
		private static byte[] MakeText(int seed, int words)
		{
			// The line-break and tab entries put control bytes into the text, and every seventh
			// word is followed directly by a number instead of a space.
			string[] vocabulary = { "alpha", "beta", "gamma", "delta", "epsilon", "zeta", "eta", "theta", "\r\n", "\t" };
			Random random = new Random(seed);
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < words; i++)
				sb.Append(vocabulary[random.Next(vocabulary.Length)]).Append(i % 7 == 0 ? random.Next(1000).ToString() : " ");
			return Encoding.ASCII.GetBytes(sb.ToString());
		}

		private static byte[] Edited(byte[] source)
		{
			MemoryStream ms = new MemoryStream();
			// Keeps bytes 0 to 4999, inserts 55 new bytes, skips 200, copies 5200 to 20199,
			// repeats the earlier span 100 to 3099 and ends with everything from 25000 on; the
			// source must be longer than 25000 bytes, which 8000 words easily are.
			ms.Write(source, 0, 5000);
			byte[] insert = Encoding.ASCII.GetBytes("inserted line\r\n" + new string('z', 40));
			ms.Write(insert, 0, insert.Length);
			ms.Write(source, 5200, 15000);
			ms.Write(source, 100, 3000);
			ms.Write(source, 25000, source.Length - 25000);
			return ms.ToArray();
		}

		// Rebuilds the file the way VaultClientOperationsLib ClientInstance.ProcessFile_NonWorkingFolder does.
		private static byte[] Apply(string deltaFile, string sourceFile, string targetFile)
		{
			using (FileStream target = new FileStream(targetFile, FileMode.Create, FileAccess.ReadWrite))
			using (FileStream delta = new FileStream(deltaFile, FileMode.Open, FileAccess.Read))
			using (FileStream source = sourceFile == null ? null : new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
			{
				global::VCDiff.VCDiff differ = new global::VCDiff.VCDiff();
				differ.SetTarget(target);
				if (source == null)
					differ.SetSource();
				else
					differ.SetSource(source);
				differ.SetDelta(delta);
				Assert.True(differ.Apply(), differ.ErrorMessage);
			}
			return File.ReadAllBytes(targetFile);
		}

		// Standard deltas from another encoder, in several windows (-W), without extensions.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ApplyRebuildsFileFromXdelta3Delta(bool withSource)
		{
			byte[] source = MakeText(1, 8000);
			byte[] expected = Edited(source);
			string sourceFile = Path.Combine(_dir, "source");
			string inputFile = Path.Combine(_dir, "input");
			string deltaFile = Path.Combine(_dir, "delta");
			File.WriteAllBytes(sourceFile, source);
			File.WriteAllBytes(inputFile, expected);

			// -S none turns off secondary compression, -A drops the application header, -n drops
			// the checksum, and -f lets the delta file be overwritten.
			string args = "-e -S none -A -n -W 16384 -f " + (withSource ? "-s \"" + sourceFile + "\" " : "") + "\"" + inputFile + "\" \"" + deltaFile + "\"";
			ProcessStartInfo psi = new ProcessStartInfo("xdelta3", args);
			psi.UseShellExecute = false;
			using (Process p = Process.Start(psi))
			{
				p.WaitForExit();
				Assert.Equal(0, p.ExitCode);
			}

			Assert.Equal(expected, Apply(deltaFile, withSource ? sourceFile : null, Path.Combine(_dir, "output")));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void CreateThenApplyGivesTheInputBack(bool withSource)
		{
			byte[] source = MakeText(2, 8000);
			byte[] input = Edited(source);
			string sourceFile = Path.Combine(_dir, "source");
			string deltaFile = Path.Combine(_dir, "delta");
			File.WriteAllBytes(sourceFile, source);

			using (MemoryStream target = new MemoryStream(input))
			using (FileStream delta = new FileStream(deltaFile, FileMode.Create, FileAccess.ReadWrite))
			using (FileStream sourceStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
			{
				global::VCDiff.VCDiff differ = new global::VCDiff.VCDiff();
				differ.SetTarget(target);
				if (withSource)
					differ.SetSource(sourceStream);
				else
					differ.SetSource();
				differ.SetDelta(delta);
				Assert.True(differ.Create(), differ.ErrorMessage);
				// Without a source, the delta can be smaller than the input only by copying the
				// repeats that MakeText builds in.
				Assert.True(delta.Length < input.Length);
			}

			Assert.Equal(input, Apply(deltaFile, withSource ? sourceFile : null, Path.Combine(_dir, "output")));
		}

		[Fact]
		public void RunningCrcIsStandardCrc32()
		{
			byte[] data = Encoding.ASCII.GetBytes("123456789");
			uint crc = 0;
			global::VCDiff.VCDiff.CRCEngine.Begin(ref crc);
			global::VCDiff.VCDiff.CRCEngine.Compute(data, 0, 4, ref crc);
			global::VCDiff.VCDiff.CRCEngine.Compute(data, 4, 5, ref crc);
			global::VCDiff.VCDiff.CRCEngine.End(ref crc);
			// Feeding the digits in two pieces checks that the state carries across Compute calls;
			// 0xCBF43926 is the standard CRC-32 check value for the ASCII digits 1 to 9.
			Assert.Equal(0xCBF43926u, crc);
		}
	}
}
