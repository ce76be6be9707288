using System;
using System.Globalization;

namespace de.selvovio.aurelio.core.util {
	/// <summary>
	/// Culture independent number formatting for script values and protocol fields; the decimal
	/// point is always '.'.
	/// </summary>
	public class NumberFormatter {

		/// <summary>Significant digits used for doubles; hides binary noise like 0.1 + 0.2.</summary>
		private const string DOUBLE_FORMAT = "G15";

		private NumberFormatter() {
		}

		/// <summary>
		/// Formats an int with a .NET numeric pattern using invariant culture. A pattern of zeros
		/// pads to that many digits: (5, "00") gives "05", (7, "000") gives "007", (2024, "00")
		/// gives "2024", and a negative value keeps its sign, (-5, "00") gives "-05". Standard
		/// patterns such as "X2" or "D3" work as well. The name "integer" gives plain decimal and
		/// "hexadecimal" gives upper-case hex of at least two digits. A null or
		/// empty pattern gives plain decimal.
		/// </summary>
		public static string formatInt(int value, string pattern) {
			if (pattern == null || pattern.Length == 0) {
				return value.ToString(CultureInfo.InvariantCulture);
			}
			string named = pattern.Trim().ToLowerInvariant();
			if (named.Equals("integer")) {
				return value.ToString(CultureInfo.InvariantCulture);
			}
			if (named.Equals("hexadecimal")) {
				return value.ToString("X2", CultureInfo.InvariantCulture);
			}
			return value.ToString(pattern, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Formats a double with up to 15 significant digits, invariant culture and no trailing
		/// zeros: 3.0 gives "3", 2.5 gives "2.5", 0.1 + 0.2 gives "0.3". Very large or very small
		/// magnitudes use exponent notation, e.g. 1e20 gives "1E+20" and 0.000001 gives "1E-06".
		/// Negative zero gives "0"; NaN and infinities give "NaN", "Infinity" and "-Infinity".
		/// </summary>
		public static string formatDouble(double value) {
			if (value == 0) {
				return "0";
			}
			if (double.IsNaN(value)) {
				return "NaN";
			}
			if (double.IsPositiveInfinity(value)) {
				return "Infinity";
			}
			if (double.IsNegativeInfinity(value)) {
				return "-Infinity";
			}
			return value.ToString(DOUBLE_FORMAT, CultureInfo.InvariantCulture);
		}
	}
}
