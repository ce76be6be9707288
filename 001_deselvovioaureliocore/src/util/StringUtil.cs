using System;
using System.Text;

namespace de.selvovio.aurelio.core.util {
	/// <summary>
	/// Static string helpers: in-place replacing on StringBuilders, padding, trimming, byte
	/// decoding and a natural ("human") sort order.
	/// </summary>
	public class StringUtil {

		/// <summary>
		/// Which ends of a string trim works on.
		/// </summary>
		[Flags]
		public enum TrimOptions {
			TrimLeft = 1,
			TrimRight = 2,
			TrimLeftAndRight = TrimLeft | TrimRight
		}

		private StringUtil() {
		}

		/// <summary>
		/// Replaces every occurrence of search in s with replacement, scanning left to right;
		/// inserted text is not searched again. A null or empty search changes nothing and a null
		/// replacement counts as "". Returns the number of replacements made.
		/// Example: "a|b|c" with "|" -> "&amp;F&amp;" gives "a&amp;F&amp;b&amp;F&amp;c" and 2.
		/// </summary>
		public static int replace(StringBuilder s, string search, string replacement) {
			if (s == null || search == null || search.Length == 0) {
				return 0;
			}
			if (replacement == null) {
				replacement = "";
			}
			string text = s.ToString();
			int pos = text.IndexOf(search, StringComparison.Ordinal);
			if (pos < 0) {
				return 0;
			}
			StringBuilder result = new StringBuilder(text.Length);
			int count = 0;
			int start = 0;
			while (pos >= 0) {
				result.Append(text, start, pos - start);
				result.Append(replacement);
				count++;
				start = pos + search.Length;
				pos = text.IndexOf(search, start, StringComparison.Ordinal);
			}
			result.Append(text, start, text.Length - start);
			s.Length = 0;
			s.Append(result.ToString());
			return count;
		}

		/// <summary>
		/// Replaces the whole content of s with newContent (null empties it).
		/// </summary>
		public static void replace(StringBuilder s, string newContent) {
			if (s == null) {
				return;
			}
			s.Length = 0;
			if (newContent != null) {
				s.Append(newContent);
			}
		}

		/// <summary>
		/// Replaces the characters from start (inclusive) to end (exclusive) with str. The range is
		/// clipped to the content; an end before start inserts str at start.
		/// Example: "ab&amp;X41&amp;cd" with start 2, end 7 and "A" gives "abAcd".
		/// </summary>
		public static void replace(StringBuilder s, int start, int end, string str) {
			if (s == null) {
				return;
			}
			if (start < 0) {
				start = 0;
			}
			if (start > s.Length) {
				start = s.Length;
			}
			if (end > s.Length) {
				end = s.Length;
			}
			if (end < start) {
				end = start;
			}
			s.Remove(start, end - start);
			if (str != null) {
				s.Insert(start, str);
			}
		}

		/// <summary>
		/// Returns the characters of s in reverse order, e.g. "011" gives "110". Null stays null.
		/// </summary>
		public static string reverse(string s) {
			if (s == null) {
				return null;
			}
			char[] chars = s.ToCharArray();
			Array.Reverse(chars);
			return new string(chars);
		}

		/// <summary>
		/// Decodes bytes with the given encoding; a null encoding means the platform default. Null
		/// bytes give "".
		/// </summary>
		public static string getString(byte[] bytes, Encoding encoding) {
			if (bytes == null) {
				return "";
			}
			if (encoding == null) {
				encoding = Encoding.Default;
			}
			return encoding.GetString(bytes);
		}

		/// <summary>
		/// Returns a string made of count copies of fillChar, e.g. ('0', 3) gives "000". A count of
		/// zero or less gives "".
		/// </summary>
		public static string getPaddedString(char fillChar, int count) {
			if (count <= 0) {
				return "";
			}
			return new string(fillChar, count);
		}

		/// <summary>
		/// Compares two strings in natural order: runs of digits are compared by their numeric
		/// value, everything else character by character ignoring case. So "1.9" &lt; "1.10" and
		/// "file2" &lt; "file10". Strings that are equal in this sense (e.g. "a01" and "a1", or
		/// "A" and "a") are ordered ordinally so the result is consistent. Null sorts before any
		/// string. Returns a negative number, 0 or a positive number.
		/// </summary>
		public static int compareNatural(string s1, string s2) {
			if (s1 == null || s2 == null) {
				if (s1 == s2) {
					return 0;
				}
				return s1 == null ? -1 : 1;
			}
			int i1 = 0;
			int i2 = 0;
			while (i1 < s1.Length && i2 < s2.Length) {
				char c1 = s1[i1];
				char c2 = s2[i2];
				if (isAsciiDigit(c1) && isAsciiDigit(c2)) {
					int end1 = skipDigits(s1, i1);
					int end2 = skipDigits(s2, i2);
					int cmp = compareDigitRuns(s1, i1, end1, s2, i2, end2);
					if (cmp != 0) {
						return cmp;
					}
					i1 = end1;
					i2 = end2;
				} else {
					char l1 = char.ToLowerInvariant(c1);
					char l2 = char.ToLowerInvariant(c2);
					if (l1 != l2) {
						return l1 < l2 ? -1 : 1;
					}
					i1++;
					i2++;
				}
			}
			int rest1 = s1.Length - i1;
			int rest2 = s2.Length - i2;
			if (rest1 != rest2) {
				return rest1 < rest2 ? -1 : 1;
			}
			int ordinal = string.CompareOrdinal(s1, s2);
			return ordinal < 0 ? -1 : (ordinal > 0 ? 1 : 0);
		}

		private static bool isAsciiDigit(char c) {
			return c >= '0' && c <= '9';
		}

		private static int skipDigits(string s, int pos) {
			while (pos < s.Length && isAsciiDigit(s[pos])) {
				pos++;
			}
			return pos;
		}

		/// <summary>
		/// Compares two digit runs by value without parsing, so runs of any length work: leading
		/// zeros are skipped, then the longer run is bigger, else the first differing digit decides.
		/// </summary>
		private static int compareDigitRuns(string s1, int start1, int end1, string s2, int start2, int end2) {
			while (start1 < end1 - 1 && s1[start1] == '0') {
				start1++;
			}
			while (start2 < end2 - 1 && s2[start2] == '0') {
				start2++;
			}
			int len1 = end1 - start1;
			int len2 = end2 - start2;
			if (len1 != len2) {
				return len1 < len2 ? -1 : 1;
			}
			for (int i = 0; i < len1; i++) {
				char c1 = s1[start1 + i];
				char c2 = s2[start2 + i];
				if (c1 != c2) {
					return c1 < c2 ? -1 : 1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Removes blanks from the ends chosen by options. A blank is any whitespace or control
		/// character (code 32 and below, e.g. space, tab, CR, LF, NUL). Null stays null.
		/// Example: trim(" hello ", TrimLeft) gives "hello ".
		/// </summary>
		public static string trim(string s, TrimOptions options) {
			if (s == null) {
				return null;
			}
			int start = 0;
			int end = s.Length;
			if ((options & TrimOptions.TrimLeft) != 0) {
				while (start < end && isBlank(s[start])) {
					start++;
				}
			}
			if ((options & TrimOptions.TrimRight) != 0) {
				while (end > start && isBlank(s[end - 1])) {
					end--;
				}
			}
			return s.Substring(start, end - start);
		}

		private static bool isBlank(char c) {
			return c <= ' ' || char.IsWhiteSpace(c);
		}
	}
}
