/*
 * Tiny Encryption Algorithm with 32 rounds over 64-bit blocks and a 128-bit key given as four
 * uints. The byte-array overloads split data into 8-byte blocks and process each one on its own.
 * The envelope methods add an MD5 of the plaintext, zero-pad to a multiple of 8 bytes and encrypt
 * the result. When opening, they decrypt and check that digest. EnvelopeOpen without a size
 * searches the possible padding lengths until the digest matches.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DalteNex.Util
{
    /// <summary>
    /// Tiny Encryption Algorithm implemented in C#.
    /// </summary>
    public class TEA
    {
        // 32 rounds (total)
        const int numRounds = 32;
        // a key schedule constant
        const uint delta = 0x9e3779b9;
        // decipher = (delta << 5) & 0xFFFFFFFF;
        const uint decipherSum = 0xC6EF3720;

        /// <summary>
        /// Encipher, 8 bytes into data, 4 bytes into key. See http://en.wikipedia.org/wiki/Tiny_Encryption_Algorithm
        /// </summary>
        /// <param name="data">Data to Encipher.</param>
        /// <param name="key">Key for Encipherment.</param>
        /// <returns>Enciphered Data.</returns>
        public static ulong Encipher(ulong data, uint[] key)
        {
            // set up
            uint v0 = (uint)data;
            // The low 32 bits become v0 and the high 32 bits become v1; the result is rebuilt the
            // same way.
            uint v1 = (uint)(data >> 32);
            // sum grows by delta each round, so after 32 rounds it equals decipherSum, the value
            // Decipher starts from.
            uint sum = 0;

            // basic cycle start
            for (int i = numRounds; i-- > 0;)
            {
                // The key word is chosen from the low two bits of sum.
                v0 += ((v1 << 4 ^ v1 >> 5) + v1) ^ (sum + key[sum & 3]);
                sum += delta;
                // The key word is chosen from bits 11 and 12 of sum.
                v1 += ((v0 << 4 ^ v0 >> 5) + v0) ^ (sum + key[sum >> 11 & 3]);
            }

            // basic cycle end
            return v0 | (ulong)(v1) << 32;  // return cipher text
        }

        /// <summary>
        /// Decipher, 8 bytes into data, 4 bytes into key. See http://en.wikipedia.org/wiki/Tiny_Encryption_Algorithm
        /// </summary>
        /// <param name="data">Data to Decipher.</param>
        /// <param name="key">Key for Encipherment.</param>
        /// <returns>Deciphered Data.</returns>
        public static ulong Decipher(ulong data, uint[] key)
        {
            /* set up */
            uint v0 = (uint)data;
            uint v1 = (uint)(data >> 32);
            // The rounds run backwards from the sum that Encipher ends with.
            uint sum = decipherSum;

            /* basic cycle start */
            for (int i = numRounds; i-- > 0;)
            {
                // Each round undoes Encipher's steps in reverse order: v1 first, then sum, then
                // v0.
                v1 -= ((v0 << 4 ^ v0 >> 5) + v0) ^ (sum + key[sum >> 11 & 3]);
                sum -= delta;
                v0 -= ((v1 << 4 ^ v1 >> 5) + v1) ^ (sum + key[sum & 3]);
            }
            /* basic cycle end */
            return v0 | (ulong)(v1) << 32;  // return plain text
        }

        /// <summary>
        /// Encipher, through Tiny-Encryption-Algorithm, a byte array.  Works with LONGs, so anything over 8 bytes will be broken into 8-byte chunks.
        /// </summary>
        /// <param name="data">Data to Encipher.</param>
        /// <param name="key">Key for Encipherment.</param>
        /// <returns>Enciphered Data.</returns>
        public static byte[] Encipher(byte[] data, uint[] key)
        {
            // Each 8-byte block is enciphered with the same key, independently of its neighbours.
            ulong[] longs = BitUtils.BytesToLongs(data);
            ulong[] result = new ulong[longs.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = Encipher(longs[i], key);
            return BitUtils.LongsToBytes(result);
        }

        /// <summary>
        /// Decipher, through Tiny-Encryption-Algorithm, a byte array.  Works with LONGs, so anything over 8 bytes will be broken into 8-byte chunks.
        /// </summary>
        /// <param name="data">Data to Decipher.</param>
        /// <param name="key">Key for Encipherment.</param>
        /// <returns>Deciphered Data.</returns>
        public static byte[] Decipher(byte[] data, uint[] key)
        {
            ulong[] longs = BitUtils.BytesToLongs(data);
            ulong[] result = new ulong[longs.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = Decipher(longs[i], key);
            return BitUtils.LongsToBytes(result);
        }

        /// <summary>
        /// Creaets a key of four INTs (128-bits / 16 bytes) from a data vector.
        /// </summary>
        /// <param name="data">Data to determine key from.</param>
        /// <returns>Key, shorn of excess (128+ bits).</returns>
        public static uint[] CreateKey(byte[] data)
        {
            // The 16-byte MD5 of the data is split into four uints, which is exactly the key size.
            return BitUtils.BytesToInts(MD5.Create().ComputeHash(data));
        }

        /// <summary>
        /// Wraps source data into an 'envelope' which has a verification footer.
        /// </summary>
        /// <param name="src">Source data.</param>
        /// <param name="key">Encipherment key.</param>
        /// <returns>Encrypted data.</returns>
        public static byte[] EnvelopeSeal(byte[] src, uint[] key)
        {
            // This 16-byte digest goes after the data and is checked again when the envelope is
            // opened.
            byte[] hash = Hashing.MD5(src);

            // encrypt the envelope, padding the source data with zeroes to the nearest 8-byte boundry
            int sizeUsed = src.Length + hash.Length;
            // The size is rounded up to a multiple of 8: 10 data bytes plus 16 gives 26, and (25 |
            // 7) + 1 = 32.
            int sizeToEncipher = (sizeUsed - 1 | 7) + 1;
            byte[] tmp = new byte[sizeToEncipher];
            src.CopyTo(tmp, 0);
            hash.CopyTo(tmp, src.Length);
            // The bytes past the data and digest are the zeros of the new array.
            return Encipher(tmp, key);
        }

        /// <summary>
        /// Unwraps data from a TEA 'envelope'.
        /// </summary>
        /// <param name="src">Encrypted datafile.</param>
        /// <param name="key">Encipherment key.</param>
        /// <returns>Source data.</returns>
        public static byte[] EnvelopeOpen(byte[] src, uint[] key, int rawSize)
        {
            // decrypt the envelope, then separate out source data from hash
            byte[] dcp = Decipher(src, key);
            // rawSize must be the exact original length, because the digest is read from the bytes
            // right after it.
            byte[] raw = BitUtils.Subset(dcp, 0, rawSize);
            byte[] hash = BitUtils.Subset(dcp, rawSize, 16);
            // A wrong key or a wrong rawSize makes the digest mismatch and throws.
            if (!BitUtils.ArraysEqual(hash, Hashing.MD5(raw)))
                throw new Exception("invalid envelope");

            // return the verified source data
            return raw;
        }
        /// <summary>
        /// Unwraps data from a TEA 'envelope'.
        /// </summary>
        /// <param name="src">Encrypted datafile.</param>
        /// <param name="key">Encipherment key.</param>
        /// <returns>Source data.</returns>
        public static byte[] EnvelopeOpen(byte[] src, uint[] key)
        {
            // Padding is 0 to 7 bytes, so the data length lies between src.Length - 23 and
            // src.Length - 16; a 32-byte envelope tries 9 to 16.
            int hi = src.Length - 16;
            int lo = hi - 7;

            // slow search to find envelope size
            byte[] loader;
            for (int j = lo; j <= hi; j++)
            {
                try
                {
                    // Any failure for this size is caught and the next size is tried; the first
                    // size whose digest matches wins.
                    loader = EnvelopeOpen(src, key, j);
                    return loader;
                }
                catch (Exception)
                {
                }
            }
            // Reached only when no candidate size produced a matching digest.
            throw new Exception("invalid envelope");
        }
    }
}
