using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;

namespace PrileBex
{
    /// <summary>
    /// z-base-32: five bits a character, most significant bit first; 8 bytes give 13 characters.
    /// </summary>
    internal class ZBase32Encoder
    {
        private const string Alphabet = "ybndrfg8ejkmcpqxot1uwisza345h769";
        private static readonly Dictionary<char, int> Values = new Dictionary<char, int>();

        static ZBase32Encoder()
        {
            for (int i = 0; i < Alphabet.Length; i++)
                Values.Add(Alphabet[i], i);
        }

        [NotNull]
        public string Encode([NotNull] byte[] data)
        {
            var result = new StringBuilder((data.Length * 8 + 4) / 5);
            int buffer = 0, bits = 0;
            foreach (byte b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    result.Append(Alphabet[(buffer >> bits) & 31]);
                }
            }
            // The last bits are padded with zeros on the right.
            if (bits > 0)
                result.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            return result.ToString();
        }

        /// <summary>
        /// Throws KeyNotFoundException for a character outside the alphabet. Bits that do not
        /// fill a whole byte are dropped.
        /// </summary>
        [NotNull]
        public byte[] Decode([NotNull] string data)
        {
            var result = new List<byte>(data.Length * 5 / 8);
            int buffer = 0, bits = 0;
            foreach (char c in data)
            {
                buffer = (buffer << 5) | Values[c];
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    result.Add((byte)(buffer >> bits));
                }
            }
            return result.ToArray();
        }
    }
}
