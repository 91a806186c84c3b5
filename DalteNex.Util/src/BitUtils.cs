/*
 * Converts between byte arrays and unsigned integers, and copies or compares byte arrays. The
 * array converters pack bytes big-endian, most significant byte first. The single-value
 * ConvertTo/ConvertFrom methods work little-endian, so the two families do not round-trip with
 * each other: bytes 01 02 03 04 give 0x01020304 through BytesToInts but 0x04030201 through
 * ConvertToUInt32.
 */
#region Using directives

using System;

#endregion


namespace DalteNex.Util
{
    /// <summary>
    /// What it says.
    /// </summary>
    public sealed class BitUtils
    {

        /// <summary>
        /// Returns a new array holding length bytes starting at offset; Array.Copy throws if that
        /// range runs past the end of array.
        /// </summary>
        public static byte[] Subset(byte[] array, int offset, int length)
        {
            byte[] buf = new byte[length];
            Array.Copy(array, offset, buf, 0, length);
            return buf;
        }

        public static bool ArraysEqual(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return false;
            return true;
        }

        public static uint[] BytesToInts(byte[] src)
        {
            // Each group of four bytes builds one value by shifting the bytes already read to the
            // left. The first byte of a group (i&3 == 0) overwrites the slot instead of shifting
            // it, so bytes 12 34 56 78 become 0x12345678.
            uint[] d = new uint[src.Length/4];
            for (int i = 0; i < src.Length; i++)
            {
                if ((i & 3)==0) {
                    d[i>>2] = src[i];
                } else {
                    d[i>>2] = (d[i>>2]<<8)|src[i];
                }
            }
            return d;
        }

        public static byte[] IntsToBytes(uint[] src)
        {
            // Writes each value most significant byte first, the inverse of BytesToInts:
            // 0x12345678 yields 12 34 56 78.
            byte[] dst = new byte[src.Length*4];
            for (int i = 0; i < src.Length; i++)
                for (int j = 0; j < 4; j++)
                    dst[i*4+j] = (byte)((src[i]>>((3-j)*8))&0xff);
            return dst;
        }

        public static ulong[] BytesToLongs(byte[] src)
        {
            // Same scheme as BytesToInts with groups of eight bytes; the slot is overwritten when
            // i&7 is 0.
            ulong[] d = new ulong[src.Length/8];
            for (int i = 0; i < src.Length; i++)
            {
                if ((i & 7) == 0)
                    d[i>>3] = src[i];
                else
                    d[i>>3] = ((d[i>>3]<<8)|src[i]);
            }
            return d;
        }

        public static byte[] LongsToBytes(ulong[] src)
        {
            byte[] dst = new byte[src.Length*8];
            for (int i = 0; i < src.Length; i++)
                for (int j = 0; j < 8; j++)
                    dst[i*8+j] = (byte)((src[i]>>((7-j)*8))&0xff);
            return dst;
        }

        public static uint ConvertToUInt32(byte[] data)
        {
           // Byte i lands at bits 8*i, so only the first four bytes of data are read and data must
           // hold at least four.
           uint ret = 0;
           for (int i=0; i<4; i++)
               ret |= (((uint)data[i])<<(8*i));
           return ret;
        }

        public static ulong ConvertToUInt64(byte[] data)
        {
           ulong ret = 0;
           for (int i=0; i<8; i++)
               ret |= (((ulong)data[i])<<(8*i));
           return ret;
        }

        public static byte[] ConvertFromUInt32(uint data)
        {
           byte[] ret = new byte[4];
           for (int i=0; i<4; i++)
                ret[i]=(byte)((data>>(8*i))&0xff);
           return ret;
        }
        
        public static byte[] ConvertFromUInt64(ulong data)
        {
           byte[] ret = new byte[8];
           for (int i=0; i<8; i++)
                ret[i]=(byte)((data>>(8*i))&0xff);
           return ret;
        }
    }
}
