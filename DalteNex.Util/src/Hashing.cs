/*
 * Helpers that hash strings, numbers and byte arrays with MD5 or with a seeded Adler-style
 * checksum, and that format GUIDs as bare hex. The string, ulong and multi-array MD5 overloads all
 * turn their input into bytes and then use the single-array overload or the same provider. The
 * Adler32 overloads all share one rule: the seed's low 16 bits start one running sum and its high
 * 16 bits start the other. Passing a previous result back in as the seed therefore continues the
 * checksum across several calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace DalteNex.Util
{
    /// <summary>
    /// Hashing helpers.
    /// </summary>
    public sealed class Hashing
    {
        /// <summary>
        /// 128-bit hash of a string.
        /// </summary>
        /// <param name="str">String for which the key is computed.</param>
        /// <returns>Hash value (up to 16 bytes).</returns>
        public static byte[] MD5(string str)
        {
            // The string is encoded as UTF-16, so its digest differs from the digest of the same
            // text encoded as UTF-8.
            return MD5(Encoding.Unicode.GetBytes(str));
        }

        public static byte[] MD5(ulong data) {
            return MD5(BitUtils.ConvertFromUInt64(data));
        }

        /// <summary>
        /// 128-bit hash of data.
        /// </summary>
        public static byte[] MD5(byte[] data)
        {
            MD5 hash = new MD5CryptoServiceProvider();
            return hash.ComputeHash(data);
        }

        /// <summary>
        /// 128-bit hash of multiple arrays of data.
        /// </summary>
        public static byte[] MD5(params byte[][] datas)
        {
            using (MD5 hash = new MD5CryptoServiceProvider())
            {
                // The buffer holds one digest per input array, in argument order: HashSize is 128
                // bits, so three arrays give a 48-byte buffer with array i at offset i * 16.
                byte[] hashes = new byte[datas.Length * hash.HashSize / 8];
                // The loop runs from the last array to the first, but each digest is written at
                // its own index, so the order in the buffer still matches the argument order.
                for (int i = datas.Length; i-- > 0; )
                {
                    hash.Initialize();
                    byte[] sub = hash.ComputeHash(datas[i]);
                    sub.CopyTo(hashes, i * hash.HashSize / 8);
                }
                // The result is the digest of the concatenated per-array digests, so the same
                // arrays in a different order give a different result.
                hash.Initialize();
                return hash.ComputeHash(hashes);
            }
        }

        /// <summary>
        /// 32-bit hash of a data sample (Note that we're not using the full Alder 32 spec - the sum functions are reversed).
        /// </summary>
        public static uint Adler32(uint seed, byte[] data, int offset, int length)
        {
            // Example with seed 1 and data {1}: s1 = 1 + 1 = 2, s2 = 0 + 2 = 2, so the result is
            // 0x00020002.
            uint s1 = seed & 0xFFFFu;
            uint s2 = seed >> 16;
            for (int i = offset; i < offset + length; i++)
            {
                s1 += data[i];
                s2 += s1;
            }
            // The reduction modulo 65521 is applied only once, after the whole loop.
            return (s2 % 65521) << 16 | s1 % 65521;
        }

        /// <summary>
        /// 32-bit hash of a byte array.
        /// </summary>
        public static uint Adler32(uint seed, byte[] data)
        {
            return Adler32(seed, data, 0, data.Length);
        }

        /// <summary>
        /// This gives the same result as the byte-array overload fed the four bytes of data, lowest
        /// byte first.
        /// </summary>
        public static uint Adler32(uint seed, uint data) {
            uint s1 = seed & 0xFFFFu;
            uint s2 = seed >> 16;
            s1 += data & 0xFF;
            s2 += s1;
            s1 += (data >> 8) & 0xFF;
            s2 += s1;
            s1 += (data >> 16) & 0xFF;
            s2 += s1;
            s1 += (data >> 24) & 0xFF;
            s2 += s1;
            return (s2 % 65521) << 16 | s1 % 65521;
        }
        public static uint Adler32(uint seed, int data) {
            return Adler32(seed, (uint)data);
        }
        /// <summary>
        /// 32-bit hash of a string object.
        /// </summary>
        public static uint Adler32(uint seed, string data)
        {
            return Adler32(seed, System.Text.Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// 32-bit hash of any object.
        /// </summary>
        public static uint Adler32(uint seed, object data)
        {
            // The result depends only on the object's GetHashCode.
            return Adler32(seed, data.GetHashCode());
        }

        /// <summary>
        /// Converts GUID into 32-character hexadecimal string by removing the dashes
        /// from the regular GUID format.
        /// </summary>
        /// <param name="guid">GUID to convert.</param>
        /// <returns>See above.</returns>
        public static string GuidInHex(Guid guid)
        {
            // Guid.ToString() gives the 36-character dashed form, and removing the four dashes
            // leaves 32 hex digits.
            return Transform.Remove(guid.ToString(), "-");
        }
        /// <summary>
        /// Unique GUID in hexadecimal form.
        /// </summary>
        public static string UniqueGuidInHex
        {
            get { return GuidInHex(System.Guid.NewGuid()); }
        }
	}
}
