/*
 * Formats dates, and parses them strictly, with a caller-supplied format string under the current
 * culture; parseDateTime throws FormatException when the input does not match exactly.
 */
using System;

namespace de.selvovio.aurelio.core.util {
	public class DateFormatter {
		public static String formatDateTime(DateTime dateTime, string format) {
			return dateTime.ToString(format);
		}

		public static System.DateTime parseDateTime(String dateTime, string format) {
			return DateTime.ParseExact(dateTime, format, null);
		}
	}
}
