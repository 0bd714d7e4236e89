/*
 * Holds a byte table decoded from a manifest resource whose name is the executing assembly's name
 * written twice, and reads length-prefixed UTF-16 strings from it by byte offset. The static
 * constructor fills the table before the first ReadString call uses it.
 */
using System.IO;
using System.Reflection;
using System.Text;
namespace DataCodec {
    internal class StringTable {
        internal static readonly byte[] stringData; static StringTable() { if (stringData is null) { Assembly executingAssembly = Assembly.GetExecutingAssembly(); var resourceName = executingAssembly.GetName().Name + executingAssembly.GetName().Name; Stream resourceStream = executingAssembly.GetManifestResourceStream(resourceName); stringData = PayloadDecoder.DecodePayload(resourceStream); } }
        public StringTable() { }

        /// <summary>
        /// The top bits of the first byte pick the prefix size. A clear bit 7 gives a one-byte
        /// length of 0 to 127. A pattern of 10 gives a two-byte, 14-bit length, and 11 gives a
        /// four-byte, 30-bit length. The length counts bytes, not characters, so prefix bytes 0x81
        /// 0x02 give (1 &lt;&lt; 8) | 2 = 258 bytes, or 129 UTF-16 characters. A zero length
        /// returns string.Empty, and other results are interned.
        /// </summary>
        internal static string ReadString(int offset) { int length = 0; if ((stringData[offset] & 128) == 0) { length = stringData[offset]; offset++; } else if ((stringData[offset] & 64) == 0) { length = (stringData[offset] & -129) << 8; length |= stringData[offset + 1]; offset += 2; } else { length = (stringData[offset] & -193) << 24; length |= stringData[offset + 1] << 16; length |= stringData[offset + 2] << 8; length |= stringData[offset + 3]; offset += 4; } if (length < 1) return string.Empty; var text = Encoding.Unicode.GetString(stringData, offset, length); return string.Intern(text); }
    }
}
