/*
 * Formats a byte array as a text dump of 16 bytes per line. Each line shows the hex values with a
 * dash between the eighth and ninth byte, three spaces, then the same bytes as characters.
 */
using System.Text;

namespace Quanonor.PocketPC.TheLibrary
{
    /// <summary>
    /// Provides helper methods for strings.
    /// </summary>
    public sealed class StringHelper
    {
        private StringHelper()
        {
        }

        /// <summary>
        /// Creates a hex and ascii dump of a buffer.
        /// </summary>
        /// <param name="buffer">Raw buffer to dump.</param>
        /// <returns>Hex and ascii dump of <paramref name="buffer"/>.</returns>
        public static string ToString(byte[] buffer)
        {
            var dump = new StringBuilder();

            // Each pass writes one line, and an empty array gives an empty string. A short last
            // line is padded with two spaces per missing byte so the character column lines up;
            // for example, 20 bytes give one full line plus a line of 4 bytes and 12 blanks.
            for (int i = 0; i < buffer.Length; i += 16)
            {
                for (int j = i; j < i + 16; j++)
                {
                    if (j < buffer.Length)
                    {
                        dump.Append(buffer[j].ToString("X2"));
                    }
                    else
                    {
                        dump.Append("  ");
                    }

                    if (j == i + 7)
                    {
                        dump.Append("-");
                    }
                    else
                    {
                        dump.Append(" ");
                    }
                }
                dump.Append("   ");

                for (int j = i; j < i + 16 && j < buffer.Length; j++)
                {
                    // Each byte is cast straight to a char, and only letters and digits are
                    // printed; every other byte, including spaces and punctuation, becomes a dot.
                    char c = (char) buffer[j];
                    if (char.IsLetterOrDigit(c))
                    {
                        dump.Append(c);
                    }
                    else
                    {
                        dump.Append(".");
                    }
                }
                dump.Append("\r\n");
            }

            return dump.ToString();
        }
    }
}
