/*
 * Writes and reads a fixed-size header for one part of a multi-part stream transfer. The header
 * holds the data size, part number, total part count and a file token padded to 64 ASCII bytes,
 * followed by a checksum of those bytes from a shared FileCRC32 instance. WriteToStream and
 * ReadFromStream must agree on this layout. The reader pulls exactly HeaderSize bytes through
 * ReadBytes, which loops over short reads, and throws when the stored checksum differs from the
 * recomputed one.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Resources;

namespace VaultLib
{
	public class VaultStreamHeader
	{
		private long _dataSizeBytes	= 0;
		private int _partNumber		= 0;
		private int _totalParts		= 0;
		private string _fileToken	= string.Empty;
		/// <summary>
		/// Static, so every header shares one checksum instance.
		/// </summary>
		private static FileCRC32 _crc = new FileCRC32();

		private int _size_dataSizeBytes = System.Runtime.InteropServices.Marshal.SizeOf(typeof(long));
		private int _size_partNumber	= System.Runtime.InteropServices.Marshal.SizeOf(typeof(int));
		private int _size_totalParts	= System.Runtime.InteropServices.Marshal.SizeOf(typeof(int));
		private int _size_fileToken		= 64;
		private int _size_crc			= System.Runtime.InteropServices.Marshal.SizeOf(typeof(uint));

		private int _headerSize = -1;

		public VaultStreamHeader()
		{
		}

		private int HeaderSize
		{
			get
			{
				if (_headerSize == -1)
				{
					// Computed once and cached: 8 + 4 + 4 + 64 + 4 = 84 bytes, of which the last 4
					// hold the checksum.
					_headerSize = _size_dataSizeBytes + 
						_size_partNumber + 
						_size_totalParts +
						_size_fileToken +
						_size_crc;
				}
				return _headerSize;
			}
		}

		public VaultStreamHeader(long dataSizeBytes, 
								string fileToken, 
								int nPartNumber, 
								int nTotalParts)
		{
			_dataSizeBytes	= dataSizeBytes;
			_fileToken				= fileToken;
			_partNumber		= nPartNumber;
			_totalParts		= nTotalParts;
		}

		public long DataSizeBytes
		{
			get { return _dataSizeBytes; }
			set { _dataSizeBytes = value; }
		}

		public int PartNumber
		{
			get { return _partNumber; }
			set { _partNumber = value; }
		}
		public int TotalParts
		{
			get { return _totalParts; }
			set { _totalParts = value; }
		}
		public string FileToken
		{
			get { return _fileToken; }
			set { _fileToken = value; }
		}

		/// <summary>
		/// Stream.Read may return fewer bytes than asked, so this loops until count bytes arrive. A
		/// return of zero or less means the stream ended early and raises EndOfStreamException.
		/// </summary>
		private int ReadBytes(Stream s, byte[] buffer, int offset, int count)
		{
			int readCount = 0;
			int localReadCount = 0;
			// keep reading until we read the number of bytes we expect, or
			// until streaming is complete.  
			do
			{
				localReadCount = s.Read(buffer, offset + readCount, count - readCount);
				if(localReadCount <= 0)
				{
					throw new EndOfStreamException();
				}
				readCount += localReadCount;
			}while(readCount < count);
			return readCount;
		}
		public void WriteToStream(Stream s)
		{
			byte[] byte_array = null;
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			bw.Write((long)_dataSizeBytes);
			bw.Write((int)_partNumber);
			bw.Write((int)_totalParts);

			// Write a string w/Some trailing spaces if needed
			byte_array = new byte[_size_fileToken];
			// The field is prefilled with spaces so a short token is padded. ReadFromStream trims
			// them, so a token's own leading or trailing spaces are lost. A token longer than 64
			// characters does not fit and makes GetBytes throw.
			for (int i = 0; i < byte_array.Length; i++)
			{
				byte_array[i] = (byte)' ';
			}
			System.Text.Encoding.ASCII.GetBytes(_fileToken, 0, _fileToken.Length, byte_array, 0);
			bw.Write(byte_array);

			ms.Seek(0, SeekOrigin.Begin);

			bw.Flush();

			// The first 80 bytes go to the stream in one write, and the checksum is computed over
			// exactly those bytes.
			byte_array = new byte[ms.Length];
			ms.Read(byte_array, 0, (int)ms.Length);
			s.Write(byte_array, 0, byte_array.Length);

			uint crc_value = _crc.GetCRC(byte_array);

			byte[] crc = new byte[_size_crc];
			MemoryStream ms2 = new MemoryStream();
			BinaryWriter bw2 = new BinaryWriter(ms2);

			// The checksum follows as 4 bytes in BinaryWriter's little-endian order, which matches
			// ReadUInt32 on the reading side.
			bw2.Write((uint)crc_value);
			bw2.Flush();
			ms2.Seek(0, SeekOrigin.Begin);
			ms2.Read(crc, 0, _size_crc);
			s.Write(crc, 0, _size_crc);
		}

		public void ReadFromStream(Stream s)
		{
			byte[] byte_array;
			int offset = 0;
			// Reads the 80 bytes before the checksum first, then decodes the fields in the order
			// WriteToStream wrote them.
			byte_array = new byte[HeaderSize - _size_crc];
			ReadBytes(s, byte_array, offset, HeaderSize - _size_crc);
			MemoryStream ms = new MemoryStream(byte_array);
			BinaryReader br = new BinaryReader(ms);
			_dataSizeBytes = br.ReadInt64();
			_partNumber = br.ReadInt32();
			_totalParts = br.ReadInt32();
			byte [] file_token = br.ReadBytes(_size_fileToken);
			// Trim removes the space padding added on write.
			_fileToken = System.Text.Encoding.ASCII.GetString(file_token, 0, _size_fileToken).Trim();

			// Get CRC and check integrity
			uint readInCRCValue = 0;
			byte[] crc = new byte[_size_crc];
			ReadBytes(s, crc, 0, _size_crc);
			MemoryStream ms2 = new MemoryStream(crc);
			BinaryReader br2 = new BinaryReader(ms2);
			readInCRCValue = br2.ReadUInt32();

			// The checksum is recomputed over the same 80 raw bytes, so any change to size, part
			// numbers or token makes this throw. The fields have already been overwritten by then.
			uint calculatedCrcValue = _crc.GetCRC(byte_array);
			if (readInCRCValue != calculatedCrcValue)
				throw new Exception(string.Format("CRC value in header {0} does not match computed CRC value {1}!",readInCRCValue,calculatedCrcValue));
		}
	}
}
