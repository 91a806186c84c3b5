/*
 * Tests VaultConnection.ReadDownloadFileFromStream on a stream of files, each framed into parts by
 * VaultStreamHeader. Each call joins all parts of one file into the target stream, reports its
 * token and adds its byte count to the running total; it returns false once the stream is spent
 * and throws on a damaged header.
 */
using System;
using System.IO;
using System.Text;
using VaultClientNetLib;
using VaultLib;
using Xunit;

namespace DalteNex.Tests.Vault
{
	public class ClientDownloadStreamTests
	{
		/// <summary>
		/// Frames one part: a header with the data's length, token, part number and part count,
		/// followed by the ASCII bytes.
		/// </summary>
		private static void WritePart(Stream s, string token, int part, int parts, string data)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(data);
			new VaultStreamHeader(bytes.Length, token, part, parts).WriteToStream(s);
			s.Write(bytes, 0, bytes.Length);
		}

		// A download stream holds file after file, each in parts framed by VaultStreamHeader.
		[Fact]
		public void ReadsFramedFilesUntilTheStreamEnds()
		{
			MemoryStream stream = new MemoryStream();
			WritePart(stream, "token-a", 1, 2, "first ");
			WritePart(stream, "token-a", 2, 2, "file");
			WritePart(stream, "token-b", 1, 1, "second");
			stream.Position = 0;
			VaultConnection connection = new VaultConnection(VaultConnection.AccessLevelType.Client);
			long running = 0;
			string token;

			MemoryStream file = new MemoryStream();
			Assert.True(connection.ReadDownloadFileFromStream(stream, file, out token, 16, ref running, null));
			Assert.Equal("token-a", token);
			Assert.Equal("first file", Encoding.ASCII.GetString(file.ToArray()));

			file = new MemoryStream();
			Assert.True(connection.ReadDownloadFileFromStream(stream, file, out token, 16, ref running, null));
			Assert.Equal("token-b", token);
			Assert.Equal("second", Encoding.ASCII.GetString(file.ToArray()));
			// The running total spans both calls: "first file" is 10 bytes and "second" 6, making
			// 16.
			Assert.Equal(16, running);

			Assert.False(connection.ReadDownloadFileFromStream(stream, new MemoryStream(), out token, 16, ref running, null));
		}

		// A damaged header is an error (the get retries), not the end of the stream.
		[Fact]
		public void DamagedHeaderThrows()
		{
			MemoryStream stream = new MemoryStream();
			WritePart(stream, "token-a", 1, 1, "contents");
			byte[] bytes = stream.ToArray();
			// Flips one bit in the bytes WritePart wrote, which the test expects to throw instead
			// of ending the read with false.
			bytes[20] ^= 0x01;
			long running = 0;
			string token;
			Assert.ThrowsAny<Exception>(() => new VaultConnection(VaultConnection.AccessLevelType.Client).ReadDownloadFileFromStream(new MemoryStream(bytes), new MemoryStream(), out token, 8, ref running, null));
		}
	}
}
