namespace Flags
{
   using System;
   using System.Text;

    /// <summary>
    /// A block flag value lies between these two bounds.
    /// </summary>
    internal class FlagSet
    {
        public const uint MaxBlockFlag = 0x200;
        public const uint MinBlockFlag = 0x40;

        public bool Enabled;

        /// <summary>
        /// A key number has 64 words of 32 bits (2048 bits), the size Protection allocates for it.
        /// </summary>
        private const int keyWords = 64;

        /// <summary>
        /// Reads a key number written in hexadecimal, most significant digit first, into 64 words
        /// with the least significant word first. A character that is not a hex digit throws
        /// FormatException, and a number longer than 2048 bits throws OverflowException.
        /// </summary>
        public uint[] cho(string hex)
        {
            if (hex == null)
                throw new ArgumentNullException("hex");
            uint[] res = new uint[keyWords];
            int pos = 0;
            for (int i = hex.Length - 1; i >= 0; i--, pos++)
            {
                uint d = HexDigit(hex[i]);
                if (pos >= keyWords * 8)
                {
                    if (d != 0)
                        throw new OverflowException("The key number is longer than 2048 bits.");
                    continue;
                }
                res[pos / 8] |= d << (4 * (pos % 8));
            }
            return res;
        }

        /// <summary>
        /// Decrypts a registration key. It is the same arithmetic as chp.
        /// </summary>
        public string cho(string text, uint[] modulus, uint[] exponent, bool hexText)
        {
            return chp(text, modulus, exponent, hexText);
        }

        /// <summary>
        /// Cuts the cipher into blocks of as many bytes as the modulus has, most significant byte
        /// first, and turns each block c into c^exponent mod modulus, written in the same number of
        /// bytes. The zero bytes in front of each result block are padding and are dropped, and the
        /// bytes left are read as UTF-8 text. With hexText the cipher is written in hexadecimal
        /// digits, two to a byte; otherwise each character is one byte. A cipher that is not a whole
        /// number of blocks, or a block not below the modulus, throws FormatException, and a zero
        /// modulus ArgumentException.
        /// </summary>
        public string chp(string text, uint[] modulus, uint[] exponent, bool hexText)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            int n = Length(modulus);
            if (n == 0)
                throw new ArgumentException("The modulus is zero.", "modulus");
            byte[] cipher = hexText ? HexBytes(text) : CharBytes(text);
            int blockSize = (BitLength(modulus) + 7) / 8;
            if (cipher.Length % blockSize != 0)
                throw new FormatException("The cipher is not a whole number of blocks.");

            System.IO.MemoryStream plain = new System.IO.MemoryStream();
            for (int start = 0; start < cipher.Length; start += blockSize)
            {
                uint[] c = new uint[(blockSize + 3) / 4];
                for (int i = 0; i < blockSize; i++)
                {
                    int b = blockSize - 1 - i; // byte index from the least significant end
                    c[b / 4] |= (uint)cipher[start + i] << (8 * (b % 4));
                }
                if (Compare(c, modulus) >= 0)
                    throw new FormatException("A cipher block is not below the modulus.");
                uint[] m = ModPow(c, exponent, modulus);
                bool lead = true;
                for (int b = blockSize - 1; b >= 0; b--)
                {
                    byte v = b / 4 < m.Length ? (byte)(m[b / 4] >> (8 * (b % 4))) : (byte)0;
                    if (lead && v == 0)
                        continue;
                    lead = false;
                    plain.WriteByte(v);
                }
            }
            return Encoding.UTF8.GetString(plain.ToArray());
        }

        #region Arithmetic on numbers stored as words, least significant first

        private static uint HexDigit(char ch)
        {
            if (ch >= '0' && ch <= '9')
                return (uint)(ch - '0');
            if (ch >= 'A' && ch <= 'F')
                return (uint)(ch - 'A' + 10);
            if (ch >= 'a' && ch <= 'f')
                return (uint)(ch - 'a' + 10);
            throw new FormatException("'" + ch + "' is not a hexadecimal digit.");
        }

        private static byte[] HexBytes(string text)
        {
            if (text.Length % 2 != 0)
                throw new FormatException("The hexadecimal cipher has an odd number of digits.");
            byte[] res = new byte[text.Length / 2];
            for (int i = 0; i < res.Length; i++)
                res[i] = (byte)((HexDigit(text[2 * i]) << 4) | HexDigit(text[2 * i + 1]));
            return res;
        }

        private static byte[] CharBytes(string text)
        {
            byte[] res = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] > 0xFF)
                    throw new FormatException("The cipher holds a character that is not a byte.");
                res[i] = (byte)text[i];
            }
            return res;
        }

        /// <summary>
        /// Number of words up to the most significant non-zero one.
        /// </summary>
        private static int Length(uint[] a)
        {
            int n = a.Length;
            while (n > 0 && a[n - 1] == 0)
                n--;
            return n;
        }

        private static int BitLength(uint[] a)
        {
            int n = Length(a);
            if (n == 0)
                return 0;
            return 32 * n - LeadingZeros(a[n - 1]);
        }

        private static int LeadingZeros(uint x)
        {
            int s = 0;
            while (s < 32 && (x & 0x80000000u) == 0)
            {
                x <<= 1;
                s++;
            }
            return s;
        }

        private static int Compare(uint[] a, uint[] b)
        {
            int na = Length(a), nb = Length(b);
            if (na != nb)
                return na < nb ? -1 : 1;
            for (int i = na - 1; i >= 0; i--)
            {
                if (a[i] != b[i])
                    return a[i] < b[i] ? -1 : 1;
            }
            return 0;
        }

        private static uint[] Multiply(uint[] a, uint[] b)
        {
            int na = Length(a), nb = Length(b);
            uint[] res = new uint[na + nb];
            for (int i = 0; i < na; i++)
            {
                ulong carry = 0;
                for (int j = 0; j < nb; j++)
                {
                    ulong t = (ulong)a[i] * b[j] + res[i + j] + carry;
                    res[i + j] = (uint)t;
                    carry = t >> 32;
                }
                res[i + nb] = (uint)carry;
            }
            return res;
        }

        /// <summary>
        /// Remainder of u divided by v, by long division on words (Knuth's algorithm D).
        /// </summary>
        private static uint[] Remainder(uint[] u, uint[] v)
        {
            int m = Length(u), n = Length(v);
            if (n == 0)
                throw new DivideByZeroException();
            if (Compare(u, v) < 0)
            {
                uint[] copy = new uint[Math.Max(m, 1)];
                Array.Copy(u, copy, m);
                return copy;
            }
            if (n == 1)
            {
                ulong r = 0;
                for (int i = m - 1; i >= 0; i--)
                    r = ((r << 32) | u[i]) % v[0];
                return new uint[] { (uint)r };
            }

            // Both numbers are shifted left until the top bit of v is set, so each quotient
            // estimate is off by at most two.
            int s = LeadingZeros(v[n - 1]);
            uint[] vn = new uint[n];
            for (int i = n - 1; i > 0; i--)
                vn[i] = (uint)((((ulong)v[i] << 32) | v[i - 1]) >> (32 - s));
            vn[0] = v[0] << s;
            uint[] un = new uint[m + 1];
            un[m] = (uint)((ulong)u[m - 1] >> (32 - s));
            for (int i = m - 1; i > 0; i--)
                un[i] = (uint)((((ulong)u[i] << 32) | u[i - 1]) >> (32 - s));
            un[0] = u[0] << s;

            const ulong wordBase = 0x100000000UL;
            for (int j = m - n; j >= 0; j--)
            {
                ulong num = ((ulong)un[j + n] << 32) | un[j + n - 1];
                ulong qhat = num / vn[n - 1];
                ulong rhat = num - qhat * vn[n - 1];
                while (qhat >= wordBase || qhat * vn[n - 2] > ((rhat << 32) | un[j + n - 2]))
                {
                    qhat--;
                    rhat += vn[n - 1];
                    if (rhat >= wordBase)
                        break;
                }

                long k = 0, t;
                for (int i = 0; i < n; i++)
                {
                    ulong p = qhat * vn[i];
                    t = (long)un[i + j] - k - (long)(p & 0xFFFFFFFFUL);
                    un[i + j] = (uint)t;
                    k = (long)(p >> 32) - (t >> 32);
                }
                t = (long)un[j + n] - k;
                un[j + n] = (uint)t;
                if (t < 0)
                {
                    // The estimate was one too large: add v back once.
                    k = 0;
                    for (int i = 0; i < n; i++)
                    {
                        t = (long)un[i + j] + vn[i] + k;
                        un[i + j] = (uint)t;
                        k = t >> 32;
                    }
                    un[j + n] = (uint)(un[j + n] + k);
                }
            }

            uint[] rem = new uint[n];
            for (int i = 0; i < n; i++)
                rem[i] = (uint)((((ulong)un[i + 1] << 32) | un[i]) >> s);
            return rem;
        }

        /// <summary>
        /// b^e mod n by squaring and multiplying, from the top bit of e down.
        /// </summary>
        private static uint[] ModPow(uint[] b, uint[] e, uint[] n)
        {
            uint[] bm = Remainder(b, n);
            uint[] res = Remainder(new uint[] { 1 }, n);
            for (int w = Length(e) - 1; w >= 0; w--)
            {
                for (int bit = 31; bit >= 0; bit--)
                {
                    res = Remainder(Multiply(res, res), n);
                    if (((e[w] >> bit) & 1) != 0)
                        res = Remainder(Multiply(res, bm), n);
                }
            }
            return res;
        }

        #endregion // Arithmetic

    }
	
}
