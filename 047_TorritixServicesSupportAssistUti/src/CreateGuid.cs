/*
 * Builds text ids: session ids that join who opened the session to a fresh random GUID, and a
 * repeatable install id hashed from a service tag. GenerateSipHashGuidForServiceTag normalizes the
 * tag, SipHash128 absorbs it in 8-byte blocks through Rounds and Rotl, and the 16-byte digest
 * becomes a Guid.
 */
using System;
using System.Text;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Session ids and the install id.
    /// </summary>
    public static class CreateGuid
    {
        /// <summary>
        /// Who opened the session; it prefixes the session id.
        /// </summary>
        public enum SessionIdKey
        {
            Manual,
            Scheduled,
            AlertSession,
            TaskClient,
            AutoLaunch,
            NotificationQueueSessionId
        }

        public static string GenerateSessionId(SessionIdKey key)
        {
            // The enum name formats as text, so Scheduled gives "Scheduled_" and then the
            // hyphenated GUID; each call differs.
            return string.Format("{0}_{1}", key, Guid.NewGuid());
        }

        /// <summary>
        /// Install id: a GUID made of the 128-bit SipHash-2-4 of the upper-case service tag, so the same
        /// machine gets the same id again.
        /// </summary>
        public static string GenerateSipHashGuidForServiceTag(string serviceTag)
        {
            // Trimming and upper-casing make " abc123 " and "ABC123" hash alike; a null tag hashes
            // as empty.
            byte[] data = Encoding.UTF8.GetBytes((serviceTag ?? string.Empty).Trim().ToUpperInvariant());
            return new Guid(SipHash128(data, 0, 0)).ToString();
        }

        private static byte[] SipHash128(byte[] data, ulong k0, ulong k1)
        {
            ulong v0 = 0x736f6d6570736575UL ^ k0, v1 = 0x646f72616e646f6dUL ^ k1 ^ 0xee;
            ulong v2 = 0x6c7967656e657261UL ^ k0, v3 = 0x7465646279746573UL ^ k1;
            // Length rounded down to whole 8-byte blocks: 11 bytes gives end 8, one block
            // absorbed, three bytes left for the tail.
            int end = data.Length - data.Length % 8;
            for (int i = 0; i < end; i += 8)
            {
                ulong m = BitConverter.ToUInt64(data, i);
                v3 ^= m;
                Rounds(2, ref v0, ref v1, ref v2, ref v3);
                v0 ^= m;
            }
            // The final word carries the length's low byte at the top and the leftover bytes below
            // it; 11 bytes puts 0x0B in the top byte and bytes 8-10 in the low three.
            ulong last = (ulong)data.Length << 56;
            for (int i = 0; i < data.Length % 8; i++)
            {
                last |= (ulong)data[end + i] << (8 * i);
            }
            v3 ^= last;
            Rounds(2, ref v0, ref v1, ref v2, ref v3);
            v0 ^= last;
            // The 0xee here and the 0xdd before the second squeeze follow 128-bit SipHash and make
            // the two 64-bit halves differ.
            v2 ^= 0xee;
            Rounds(4, ref v0, ref v1, ref v2, ref v3);
            ulong h0 = v0 ^ v1 ^ v2 ^ v3;
            v1 ^= 0xdd;
            Rounds(4, ref v0, ref v1, ref v2, ref v3);
            ulong h1 = v0 ^ v1 ^ v2 ^ v3;
            byte[] result = new byte[16];
            Array.Copy(BitConverter.GetBytes(h0), 0, result, 0, 8);
            Array.Copy(BitConverter.GetBytes(h1), 0, result, 8, 8);
            return result;
        }

        private static void Rounds(int count, ref ulong v0, ref ulong v1, ref ulong v2, ref ulong v3)
        {
            for (int i = 0; i < count; i++)
            {
                v0 += v1; v1 = Rotl(v1, 13); v1 ^= v0; v0 = Rotl(v0, 32);
                v2 += v3; v3 = Rotl(v3, 16); v3 ^= v2;
                v0 += v3; v3 = Rotl(v3, 21); v3 ^= v0;
                v2 += v1; v1 = Rotl(v1, 17); v1 ^= v2; v2 = Rotl(v2, 32);
            }
        }

        private static ulong Rotl(ulong x, int b)
        {
            return (x << b) | (x >> (64 - b));
        }
    }
}
