using System;
using System.Collections.Generic;
using System.Text;

namespace de.selvovio.aurelio.core.util {
	/// <summary>
	/// ASCII control characters used by the low-level protocols, and helpers that turn them into
	/// readable text ("&lt;STX&gt;") and back.
	/// </summary>
	public class Chars {
		public const char NUL = (char) 0x00;
		public const char SOH = (char) 0x01;
		public const char STX = (char) 0x02;
		public const char ETX = (char) 0x03;
		public const char EOT = (char) 0x04;
		public const char ENQ = (char) 0x05;
		public const char ACK = (char) 0x06;
		public const char LF = (char) 0x0A;
		public const char FF = (char) 0x0C;
		public const char CR = (char) 0x0D;
		public const char NAK = (char) 0x15;
		public const char ETB = (char) 0x17;
		/// <summary>The digit '0'; ASTM frame numbers are sent as ZERO + n.</summary>
		public const char ZERO = '0';

		private const int DEL = 0x7F;

		/// <summary>Names of the codes 0 to 31, indexed by code.</summary>
		private static readonly string[] names = {
			"NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL",
			"BS", "HT", "LF", "VT", "FF", "CR", "SO", "SI",
			"DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB",
			"CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US"
		};

		private Chars() {
		}

		/// <summary>
		/// Returns the escaped form "&lt;NAME&gt;" for the codes 0 to 31 and 127, else null.
		/// </summary>
		private static string getEscape(int c) {
			if (c >= 0 && c < names.Length) {
				return "<" + names[c] + ">";
			}
			if (c == DEL) {
				return "<DEL>";
			}
			return null;
		}

		/// <summary>
		/// Renders one character code readably: control codes as "&lt;NAME&gt;" (0x02 gives
		/// "&lt;STX&gt;"), other codes as the character itself. A negative code, such as the -1 of
		/// an ended stream, gives "&lt;-1&gt;".
		/// </summary>
		public static string ToString(int c) {
			string escape = getEscape(c);
			if (escape != null) {
				return escape;
			}
			if (c < 0 || c > char.MaxValue) {
				return "<" + c + ">";
			}
			return ((char) c).ToString();
		}

		/// <summary>
		/// Renders all bytes as in ToString(int); null gives "".
		/// </summary>
		public static string ToString(byte[] bytes) {
			if (bytes == null) {
				return "";
			}
			return ToString(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Renders the bytes from index from (inclusive) to index to (exclusive) as in
		/// ToString(int). The range is clipped to the array, so an empty or inverted range gives "".
		/// </summary>
		public static string ToString(byte[] bytes, int from, int to) {
			if (bytes == null) {
				return "";
			}
			if (from < 0) {
				from = 0;
			}
			if (to > bytes.Length) {
				to = bytes.Length;
			}
			StringBuilder sb = new StringBuilder();
			for (int i = from; i < to; i++) {
				sb.Append(ToString(bytes[i]));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Makes a string whose characters stand for bytes readable: each control character becomes
		/// "&lt;NAME&gt;", everything else is kept. "\u0002AB\u0003" gives "&lt;STX&gt;AB&lt;ETX&gt;".
		/// Null gives "".
		/// </summary>
		public static string escapeByteString(string s) {
			if (s == null) {
				return "";
			}
			StringBuilder sb = new StringBuilder(s.Length);
			foreach (char c in s) {
				string escape = getEscape(c);
				if (escape != null) {
					sb.Append(escape);
				} else {
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The reverse of escapeByteString: every "&lt;NAME&gt;" of a known control character
		/// (upper case, as returned by getCodes) is replaced by that character, so "&lt;STX&gt;"
		/// gives "\u0002". Unknown names and any other text stay as they are. Null gives "".
		/// </summary>
		public static string unescapeString(string s) {
			if (s == null) {
				return "";
			}
			StringBuilder sb = new StringBuilder(s.Length);
			int pos = 0;
			while (pos < s.Length) {
				char c = s[pos];
				if (c == '<') {
					int close = s.IndexOf('>', pos + 1);
					if (close > pos) {
						int code = getCodeOf(s.Substring(pos + 1, close - pos - 1));
						if (code >= 0) {
							sb.Append((char) code);
							pos = close + 1;
							continue;
						}
					}
				}
				sb.Append(c);
				pos++;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Returns the code for a control character name such as "STX", or -1 if unknown.
		/// </summary>
		private static int getCodeOf(string name) {
			for (int i = 0; i < names.Length; i++) {
				if (names[i].Equals(name, StringComparison.Ordinal)) {
					return i;
				}
			}
			if (name.Equals("DEL", StringComparison.Ordinal)) {
				return DEL;
			}
			return -1;
		}

		/// <summary>
		/// Returns the escaped forms of all known control characters, "&lt;NUL&gt;" to
		/// "&lt;US&gt;" in code order followed by "&lt;DEL&gt;". Each one passes through
		/// unescapeString to its character.
		/// </summary>
		public static IList<string> getCodes() {
			List<string> codes = new List<string>(names.Length + 1);
			for (int i = 0; i < names.Length; i++) {
				codes.Add(getEscape(i));
			}
			codes.Add(getEscape(DEL));
			return codes;
		}
	}
}
