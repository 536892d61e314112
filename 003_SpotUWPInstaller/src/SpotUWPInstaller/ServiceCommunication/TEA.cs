using System;
using System.Text;

namespace SpotUWPInstaller.ServiceCommunication
{
    /// <summary>
    /// Encrypted layout: int 0 holds the clear length, then 8-byte blocks; e.g. 10 clear bytes give
    /// 2 blocks, 5 ints, 20 output bytes.
    /// </summary>
    class TEA
    {

        /* TEA knows two functions: encrypt() and decrypt():
         *
         * encrypt (clear[]) -> cyphered[]
         *
         * clear:    A [] (byte array)  of clear text to be encrypted
         * cyphered: The [] of encrypted text
         *
         *
         * decrypt (cyphered[]) -> clear[]
         *
         * cyphered: A [] (byte array) containing text to be decrypted
         * clear:    The [] of decrypted text
         */

        private const int SUGAR = -0x61c88647;
        private const int CUPS = 32;
        /// <summary>
        /// Unbrew starts here and subtracts SUGAR CUPS times, so this must equal CUPS times SUGAR
        /// in wrapping 32-bit arithmetic.
        /// </summary>
        private const int UNSUGAR = -0x3910c8e0;

        /// <summary>
        /// Four key words read little-endian from the first 16 key bytes; extra bytes are ignored.
        /// </summary>
        private int[] S = new int[4];

        /// <summary>Constructs a new object for encrypting/decrypting with tea.</summary>
        /// <param name="key">The key as an ASCII encoded String.</param>
        public TEA(string key) : this(Encoding.ASCII.GetBytes(key))
        { }

        /**
         * Constructs a new object for encrypting/decrypting with TEA.
         * key, the key.
         */
        /// <summary>Constructs a new object for encrypting/decrypting with TEA.</summary>
        /// <param name="key">The key to use</param>
        public TEA(byte[] key)
        {
            // Null or under 16 bytes throws a plain Exception.
            if (key == null)
            {
                throw new Exception("Invalid key: Key was null");
            }
            if (key.Length < 16)
            {
                throw new Exception("Invalid key: Length was less than 16 bytes");
            }

            var off = 0;
            for (var i = 0; i < 4; i++)
            {
                S[i] = (key[off++] & 0xff) |
                       ((key[off++] & 0xff) << 8) |
                       ((key[off++] & 0xff) << 16) |
                       ((key[off++] & 0xff) << 24);
            }
        }
        /// <summary>Encrypts an array of bytes using the tea routine.</summary>
        /// <returns>The encrypted text</returns>
        /// <param name="clear">The text to encrypt.</param>
        public byte[] Encrypt(byte[] clear)
        {
            // Null or empty input gives an empty array, not a header-only block.
            if (clear == null || clear.Length == 0)
            {
                return new byte[] { };
            }
            // Rounded up to whole 8-byte blocks plus one header int; padding ints stay zero.
            var buf = new int[(clear.Length / 8 + (clear.Length % 8 != 0 ? 1 : 0)) * 2 + 1];
            buf[0] = clear.Length;
            Pack(clear, buf, 1);
            // Brew starts at index 1, so the length header is written unencrypted.
            Brew(buf);
            return Unpack(buf, 0, buf.Length * 4);
        }
        /// <summary>Encrypts the text with tea algorithm.</summary>
        /// <param name="clear">The clear text to encrypt.</param>
        /// <returns>The encrypted text.</returns>
        public byte[] Encrypt(string clear)
        {
            return Encrypt(Encoding.UTF8.GetBytes(clear));
        }

        /// <summary>Decrypts an array of bytes and returns the clear result</summary>
        /// <returns>The decrypted text</returns>
        /// <param name="crypt">The text to decrypt</param>
        public byte[] Decrypt(byte[] crypt)
        {
            if (crypt == null || crypt.Length == 0)
            {
                return new byte[] { };
            }
            // Input must be a whole number of ints and an odd count (header plus pairs), else
            // Assert throws.
            Assert(crypt.Length % 4 == 0);
            Assert((crypt.Length / 4) % 2 == 1);

            var buf = new int[crypt.Length / 4];
            Pack(crypt, buf, 0);
            Unbrew(buf);

            // The header gives the output length; a value larger than the data makes Unpack's
            // Assert throw.
            return Unpack(buf, 1, buf[0]);
        }

        /// <summary>
        /// Encrypts each pair after the header in place, with 32 rounds of 32-bit wrapping
        /// arithmetic.
        /// </summary>
        private void Brew(int[] buf)
        {
            Assert(buf.Length % 2 == 1);

            for (var i = 1; i < buf.Length; i += 2)
            {
                int y, z, sum;
                var n = CUPS;
                y = buf[i];
                z = buf[i + 1];
                sum = 0;

                while (n-- > 0)
                {
                    sum += SUGAR;
                    // The unsigned casts make the shift logical; a signed shift would drag in sign
                    // bits and break Unbrew.
                    y += ((z << 4) + S[0] ^ z) + (sum ^ (int)((uint)z >> 5)) + S[1];
                    z += ((y << 4) + S[2] ^ y) + (sum ^ (int)((uint)y >> 5)) + S[3];
                }
                buf[i] = y;
                buf[i + 1] = z;
            }
        }

        /// <summary>
        /// Exact reverse of Brew: same rounds in reverse order, z before y, sum counting down.
        /// </summary>
        private void Unbrew(int[] buf)
        {
            Assert(buf.Length % 2 == 1);

            for (var i = 1; i < buf.Length; i += 2)
            {
                int y, z, sum;
                var n = CUPS;
                y = buf[i];
                z = buf[i + 1];
                sum = UNSUGAR;

                while (n-- > 0)
                {
                    z -= ((y << 4) + S[2] ^ y) + (sum ^ (int)((uint)y >> 5)) + S[3];
                    y -= ((z << 4) + S[0] ^ z) + (sum ^ (int)((uint)z >> 5)) + S[1];
                    sum -= SUGAR;
                }
                buf[i] = y;
                buf[i + 1] = z;
            }
        }

        /// <summary>
        /// Packs big-endian: the first byte goes into the top 8 bits of each int.
        /// </summary>
        private void Pack(byte[] src, int[] dest, int destOffset)
        {
            Assert(destOffset + (src.Length / 4) <= dest.Length);

            var j = 0;
            var k = 24;
            var cur = destOffset; //&index into the int buffer
            dest[cur] = 0;
            for (; j < src.Length; j++)
            {
                dest[cur] |= (src[j] & 0xff) << k;
                if (k == 0)
                {
                    k = 24;
                    cur++;
                    // Guards the last int when the source exactly fills the destination.
                    if (cur < dest.Length)
                    {
                        dest[cur] = 0;
                    }
                }
                else
                {
                    k -= 8;
                }

            }
        }
        /// <summary>
        /// Big-endian, matching Pack; the mask strips sign bits from the arithmetic shift.
        /// </summary>
        private byte[] Unpack(int[] src, int srcOffset, int destLength)
        {
            Assert(destLength <= (src.Length - srcOffset) * 4);

            var dest = new byte[destLength];
            var cur = srcOffset;
            var mod = 0;
            for (var i = 0; i < destLength; i++)
            {
                dest[i] = (byte)((src[cur] >> (24 - 8 * mod)) & 0xff);
                mod++;
                if (mod == 4)
                {
                    mod = 0;
                    cur++;
                }
            }

            return dest;
        }

        /// <summary>Produces a hex string fromarray of bytes.</summary>
        /// <returns>String in the format xx xx ... of ba</returns>
        /// <param name="ba">The byte array to convert.</param>
        public static string ByteArrayToString(byte[] ba)
        {
            // Two lowercase hex digits per byte with no separator, e.g. {0x0A, 0xFF} gives "0aff".
            var hex = new StringBuilder(ba.Length * 2);
            foreach (var byte_ in ba)
            {
                hex.AppendFormat("{0:x2}", byte_);
            }
            return hex.ToString();
        }


        /// <summary>
        /// Every failed check throws the same message, so callers cannot tell which check failed.
        /// </summary>
        private void Assert(bool toAssertOrThrow)
        {
            if (!toAssertOrThrow)
            {
                throw new Exception("Error!");
            }
        }
    }
}
