/*
 * Holds a calendar date, a time of day, or both, as seven separate integer parts, each of which
 * may be UNDEFINED. Text is read in through create and setFromString. These split a format string
 * into field tokens, literal characters and optional brace groups, then match the input against
 * them. Text goes out through the two ToString overloads. Script field access runs through
 * getValue and setValue. compare relies on diff and a millisecond scale, and getVal builds a
 * System.DateTime by clamping unset or out-of-range date parts.
 */
namespace de.selvovio.aurelio.core.script.datatypes {
	using Context = de.selvovio.aurelio.core.script.Context;
	using Scope = de.selvovio.aurelio.core.script.Scope;
	using NumberFormatter = de.selvovio.aurelio.core.util.NumberFormatter;
	using ValueParser = de.selvovio.aurelio.core.script.parser.ValueParser;

	public class ValueDateTime : ValueScalar {
		public ValueDateTime() : base() {
		}

		public ValueDateTime(System.DateTime cal) : this(cal, default(Location)) {
		}

		public ValueDateTime(System.DateTime cal, Location location) : base(location) {
			setVal(cal);
		}

		public ValueDateTime(int hour, int min, int sec, int millis, int day, int month, int year) : this(hour, min, sec, millis, day, month, year, default(Location)) {
		}

		/// <summary>
		/// Arguments are stored as given with no range check, so passing UNDEFINED for a part
		/// leaves it unset; getValue builds its date-only and time-only copies this way.
		/// </summary>
		public ValueDateTime(int hour, int min, int sec, int millis, int day, int month, int year, Location location) : base(location) {
			setHour(hour);
			setMinute(min);
			setSecond(sec);
			setMilliSecond(millis);
			setYear(year);
			setMonth(month);
			setDay(day);
		}

		/// <summary>
		/// Marks an unset part; isDateSet and isTimeSet test against it, and getPropertyOrZero
		/// turns it, like any other negative, into 0 for output and arithmetic.
		/// </summary>
		public static readonly int UNDEFINED = -1;

		/// <summary>
		/// Unit selectors for diff; compare always asks for UNIT_MILLISECONDS.
		/// </summary>
		private const int UNIT_YEARS = 0;
		private const int UNIT_MONTHS = 1;
		private const int UNIT_DAYS = 2;
		private const int UNIT_HOURS = 3;
		private const int UNIT_MINUTES = 4;
		private const int UNIT_SECONDS = 5;
		private const int UNIT_MILLISECONDS = 6;

		private bool defined(int val) {
			return val != UNDEFINED;
		}

		/// <summary>
		/// Used by create when no format is given: literal '#' delimiters around optional brace
		/// groups for the date, a separating space, hours and minutes, and seconds, so input
		/// holding any subset of these parts can still parse.
		/// </summary>
		private const string DEFAULT_FORMAT = "#{YYYY-MM-DD}{ }{hh:mm}{:ss}#";

		private int hour = UNDEFINED;
		private int minute = UNDEFINED;
		private int second = UNDEFINED;
		private int milliSecond = UNDEFINED;
		private int day = UNDEFINED;
		private int month = UNDEFINED;
		private int year = UNDEFINED;

		/// <summary>
		/// Unset parts print as zeros, and the space appears only when both halves are present.
		/// Milliseconds are never printed. A time-only value of 14:30 gives "#14:30:00#", and a
		/// value with nothing set gives "##".
		/// </summary>
		public override string ToString() {
			string sVal = "#";

			if (isDateSet()) {
				int d = getPropertyOrZero(getDay());
				int m = getPropertyOrZero(getMonth());
				int y = getPropertyOrZero(getYear());

				sVal = sVal + NumberFormatter.formatInt(y, "0000") + "-" + NumberFormatter.formatInt(m, "00") + "-" + NumberFormatter.formatInt(d, "00");
			}

			if (isTimeSet()) {
				int h = getPropertyOrZero(getHour());
				int min = getPropertyOrZero(getMinute());
				int s = getPropertyOrZero(getSecond());

				if (!sVal.Equals("#")) {
					sVal += " ";
				}
				sVal = sVal + NumberFormatter.formatInt(h, "00") + ":" + NumberFormatter.formatInt(min, "00") + ":" + NumberFormatter.formatInt(s, "00");
			}

			sVal += "#";
			return sVal;
		}

		// return position of delimiter or -1
		private static int getDelimiterPos(string formatString) {
			return formatString.IndexOf(';');
		}

		/// <summary>
		/// Anything after ';' belongs to setFromString and is dropped here. Longer tokens are
		/// replaced first, so "DD" is used up before "D" and "YYYY" before "YY" and "Y". X prints
		/// the month in upper-case hex (month 12 gives "C"), CC prints year/100 and Y the last
		/// digit of the year.
		/// </summary>
		public string ToString(string sFormat) {
			int nDelim = getDelimiterPos(sFormat);
			string sFmt;

			if (nDelim >= 0) {
				sFmt = sFormat.Substring(0, nDelim);
			} else {
				sFmt = sFormat;
			}

			int year = getPropertyOrZero(getYear());
			int month = getPropertyOrZero(getMonth());
			int day = getPropertyOrZero(getDay());

			int hour = getPropertyOrZero(getHour());
			int minute = getPropertyOrZero(getMinute());
			int second = getPropertyOrZero(getSecond());
			int msec = getPropertyOrZero(getMilliSecond());

			sFmt = sFmt.Replace("DD", NumberFormatter.formatInt(day, "00"));
			sFmt = sFmt.Replace("D", System.Convert.ToInt32(day).ToString());
			sFmt = sFmt.Replace("MM", NumberFormatter.formatInt(month, "00"));
			sFmt = sFmt.Replace("M", System.Convert.ToInt32(month).ToString());
			sFmt = sFmt.Replace("X", System.Convert.ToString(System.Convert.ToInt32(month), 16).ToUpperInvariant());
			sFmt = sFmt.Replace("CC", NumberFormatter.formatInt(year / 100, "00"));
			sFmt = sFmt.Replace("YYYY", NumberFormatter.formatInt(year, "0000"));
			sFmt = sFmt.Replace("YY", NumberFormatter.formatInt(year % 100, "00"));
			sFmt = sFmt.Replace("Y", NumberFormatter.formatInt((year % 10), "0"));

			sFmt = sFmt.Replace("hh", NumberFormatter.formatInt(hour, "00"));
			sFmt = sFmt.Replace("mm", NumberFormatter.formatInt(minute, "00"));
			sFmt = sFmt.Replace("ss", NumberFormatter.formatInt(second, "00"));
			sFmt = sFmt.Replace("SSS", NumberFormatter.formatInt((msec), "000"));

			return sFmt;
		}

		private static int getPropertyOrZero(int n) {
			if (n < 0) {
				return 0;
			}
			return n;
		}

		/// <summary>
		/// Numeric fields report unset parts as 0, and century is the year divided by 100 in
		/// integer division.
		/// </summary>
		public override Value getValue(string name, Context context) {
			if (name.Equals("day")) {
				return new ValueNumeric(getPropertyOrZero(getDay()));
			} else if (name.Equals("month")) {
				return new ValueNumeric(getPropertyOrZero(getMonth()));
			} else if (name.Equals("year")) {
				return new ValueNumeric(getPropertyOrZero(getYear()));
			} else if (name.Equals("century")) {
				return new ValueNumeric(getPropertyOrZero(getYear()) / 100);
			} else if (name.Equals("hour")) {
				return new ValueNumeric(getPropertyOrZero(getHour()));
			} else if (name.Equals("minute")) {
				return new ValueNumeric(getPropertyOrZero(getMinute()));
			} else if (name.Equals("second")) {
				return new ValueNumeric(getPropertyOrZero(getSecond()));
			} else if (name.Equals("millisecond")) {
				return new ValueNumeric(getPropertyOrZero(getMilliSecond()));
			} else if (name.Equals("date")) {
				if (!isTimeSet()) {
					return this;
				}
				return new ValueDateTime(UNDEFINED, UNDEFINED, UNDEFINED, UNDEFINED, getDay(), getMonth(), getYear());
			} else if (name.Equals("time")) {
				if (!isDateSet()) {
					return this;
				}
				return new ValueDateTime(getHour(), getMinute(), getSecond(), getMilliSecond(), UNDEFINED, UNDEFINED, UNDEFINED);
			} else {
				// An unknown name gives an error value instead of an exception; {1} becomes the
				// name when the error is printed.
				return new ValueInvalid(new Location(getLocation(), getLocation()), ValueInvalid.SEV_ERROR, "Unknown field {1}", name);
			}
		}

		/// <summary>
		/// Relation codes: 1 equal, 2 not equal, 3 greater or equal, 4 less or equal, 5 less, 6
		/// greater, all judged on v1 minus v2 in milliseconds. The method returns 1 when the
		/// relation holds, -1 when it does not or the code is unknown, and -99 when either side is
		/// not a ValueDateTime.
		/// </summary>
		public override int compare(Value v1, int rt, Value v2) {
			if (!(v1 is ValueDateTime)) {
				return -99;
			}
			if (!(v2 is ValueDateTime)) {
				return -99;
			}
			ValueDateTime dtVal1 = (ValueDateTime) v1;
			ValueDateTime dtVal2 = (ValueDateTime) v2;

			long diffMillis = dtVal1.diff(dtVal2, UNIT_MILLISECONDS);

			bool f = false;
			switch (rt) {
			case 1:
				f = diffMillis == 0;
				break;
			case 2:
				f = diffMillis != 0;
				break;
			case 3:
				f = diffMillis >= 0;
				break;
			case 4:
				f = diffMillis <= 0;
				break;
			case 6:
				f = diffMillis > 0;
				break;
			case 5:
				f = diffMillis < 0;
				break;
			}

			if (!f) {
				return -1;
			}
			return 1;
		}

		/// <summary>
		/// Assigning date or time copies that whole half from another ValueDateTime, including
		/// parts that are UNDEFINED there. Every other field needs a number. The assigned value
		/// itself is returned on success.
		/// </summary>
		public override Value setValue(string name, Value val, Context context) {
			if (name.Equals("date")) {
				if (!(val is ValueDateTime)) {
					return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "DateTime: Type Mismatch");
				}
				ValueDateTime dt = (ValueDateTime) val;
				setYear(dt.getYear());
				setMonth(dt.getMonth());
				setDay(dt.getDay());
				return val;
			} else if (name.Equals("time")) {
				if (!(val is ValueDateTime)) {
					return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "DateTime: Type Mismatch");
				}
				ValueDateTime dt = (ValueDateTime) val;
				setHour(dt.getHour());
				setMinute(dt.getMinute());
				setSecond(dt.getSecond());
				setMilliSecond(dt.getMilliSecond());
				return val;
			} else {
				if (!(val is ValueNumeric)) {
					return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "DateTime: Type Mismatch");
				}
				ValueNumeric n = (ValueNumeric) val;
				// The cast truncates toward zero, so 12.9 is stored as 12.
				int newVal = (int) n.getVal();
				if (name.Equals("day")) {
					setDay(newVal);
				} else if (name.Equals("month")) {
					setMonth(newVal);
				} else if (name.Equals("year")) {
					setYear(newVal);
				} else if (name.Equals("century")) {
					setCentury(newVal);
				} else if (name.Equals("hour")) {
					setHour(newVal);
				} else if (name.Equals("minute")) {
					setMinute(newVal);
				} else if (name.Equals("second")) {
					setSecond(newVal);
				} else if (name.Equals("millisecond")) {
					setMilliSecond(newVal);
				} else {
					return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Unknown field {1}", name);
				}
				return val;
			}
		}

		/// <summary>
		/// An unset year is raised to DateTime.MinValue.Year, the month is forced into 1..12, and
		/// the day is clamped to that month's length, so day 31 of month 2 in a non-leap year
		/// becomes 28. Time parts only have negatives mapped to 0; larger values go unchanged to
		/// the DateTime constructor, which throws ArgumentOutOfRangeException for them.
		/// </summary>
		public System.DateTime getVal() {
			System.DateTime d = System.DateTime.MinValue;
			int y = System.Math.Max(d.Year, getPropertyOrZero(getYear()));
			int m = System.Math.Max(1, getPropertyOrZero(getMonth()));
			int dy = System.Math.Max(1, getPropertyOrZero(getDay()));
			if (m > 12) {
				m = 12;
			}
			dy = System.Math.Min(dy, System.DateTime.DaysInMonth(y, m));

			System.DateTime pit = new System.DateTime(y, m, dy, getPropertyOrZero(getHour()), getPropertyOrZero(getMinute()), getPropertyOrZero(getSecond()), getPropertyOrZero(getMilliSecond()));
			return pit;
		}

		/// <summary>
		/// Overwrites all seven parts, so afterwards both isDateSet and isTimeSet are true.
		/// </summary>
		public void setVal(System.DateTime dateTime) {
			hour = dateTime.Hour;
			minute = dateTime.Minute;
			second = dateTime.Second;
			milliSecond = dateTime.Millisecond;
			day = dateTime.Day;
			month = dateTime.Month;
			year = dateTime.Year;
		}

		/// <summary>
		/// Returns this minus pDT in milliseconds, divided by the unit and truncated toward zero; a
		/// month counts as 30 days and a year as 365. A 90-minute gap in UNIT_HOURS gives 5,400,000
		/// / 3,600,000 = 1. Unit numbers below 0 fall through to seconds, and any number from 6 up
		/// means milliseconds.
		/// </summary>
		public long diff(ValueDateTime pDT, int nUnit) {
			long unit = 1000;
			if (nUnit == UNIT_YEARS) {
				unit = 1000L * 60 * 60 * 24 * 365;
			} else if (nUnit == UNIT_MONTHS) {
				unit = 1000L * 60 * 60 * 24 * 30;
			} else if (nUnit == UNIT_DAYS) {
				unit = 1000L * 60 * 60 * 24;
			} else if (nUnit == UNIT_HOURS) {
				unit = 1000 * 60 * 60;
			} else if (nUnit == UNIT_MINUTES) {
				unit = 1000 * 60;
			} else if (nUnit == UNIT_SECONDS) {
				unit = 1000;
			} else if (nUnit >= UNIT_MILLISECONDS) {
				unit = 1;
			}

			long v1 = getTimeInMilliSeconds(this);
			long v2 = getTimeInMilliSeconds(pDT);

			long div = v1 - v2;

			div /= unit;
			return div;
		}

		/// <summary>
		/// A value with no date part maps to milliseconds since midnight, built from the raw parts.
		/// Once any date part is set, the value goes through getVal instead, and its ticks of 100
		/// ns divided by 10,000 give milliseconds.
		/// </summary>
		private static long getTimeInMilliSeconds(ValueDateTime dateTime) {
			if (!dateTime.isDateSet()) {
				long tm = 1000 * ((getPropertyOrZero(dateTime.getHour()) * 60 * 60) + (getPropertyOrZero(dateTime.getMinute()) * 60) + getPropertyOrZero(dateTime.getSecond())) + getPropertyOrZero(dateTime.getMilliSecond());
				return tm;
			}
			return (dateTime.getVal().Ticks / 10000);
		}

		/// <summary>
		/// Y, M and X are single letters that stand for fields, not literal characters; this
		/// decides whether a one-character part is matched literally or read as a number.
		/// </summary>
		private static bool isOneLetterField(string part) {
			return part.Equals("Y") || part.Equals("M") || part.Equals("X");
		}

		// Return new position in buffer after parsing
		public int setFromString(string val, string format, int beginIndex) {
			// Parses val from beginIndex against format and returns the index just past the text
			// it used. The work runs in three passes: split the format into parts, match the parts
			// into local current* variables, then copy the parts that were found into the fields.
			// This call's own parts are written only after all of them matched, while a brace
			// group that completes writes its parts at once. Text after ';' in the format is
			// script code, run afterwards with this object as scope.
			int p = 0;
			System.Collections.Generic.IList<string> parts = new System.Collections.Generic.List<string>();

			string remainder;

			int nDelim = getDelimiterPos(format);
			if (nDelim >= 0) {
				remainder = format.Substring(nDelim + 1);
				format = format.Substring(0, nDelim);
			} else {
				remainder = null;
			}

			while (p < format.Length) {
				string s = null;
				// Each pass produces one part: a brace group kept with its leading '{' but without
				// its '}', else the first matching known token, else a single literal character.
				// Within each letter the tokens are listed longest first, so YYYY wins over YY and
				// Y.
				string[] knownFormats = new string[] {"YYYY", "YY", "Y", "CC", "MM", "M", "X", "DD", "hh", "mm", "ss", "SSS"};

				// either read everything between {} or one known format
				if (format.Substring(p).StartsWith("{")) {
					// Groups cannot nest; the first '}' after p closes the group.
					int nCurly = format.IndexOf('}', p);
					s = format.Substring(p, nCurly - p);
					p = nCurly + 1;
				} else {
					for (int i = 0; s == null && i < knownFormats.Length; i++) {
						if (format.Substring(p).StartsWith(knownFormats[i])) {
							p += knownFormats[i].Length;
							s = knownFormats[i];
						}
					}
				}

				// else read one token
				if (s == null) {
					s = format.Substring(p, 1);
					p++;
				}

				parts.Add(s);
			}

			int n = beginIndex; // index in buffer for reading

			int currentYear = -1;
			int currentMonth = -1;
			int currentDay = -1;
			int currentHour = -1;
			int currentMin = -1;
			int currentSec = -1;
			int currentMillis = -1;
			p = 0;
			while (p < parts.Count) {
				string part = parts[p];
				string nextPart;
				if (p + 1 < parts.Count) {
					nextPart = parts[p + 1];
				} else {
					nextPart = null;
				}

				// A brace group is an optional sub-format, parsed recursively from the current
				// position. If it throws, the exception is swallowed and n stays where it was.
				// With the default format and "#14:30#", the date group reads 14 as a year and
				// then fails at ':'. The space group fails, hh:mm sets 14 and 30, :ss fails at
				// '#', and the last '#' matches.
				if (part.StartsWith("{")) {
					// pass subformat back to this method
					try {
						int newPos = setFromString(val, part.Substring(1), n);
						n = newPos;
					} catch (System.Exception) {
					}
				} else if (part.Length == 1 && !isOneLetterField(part)) {
					// this token must be present in buffer
					if (part.Equals(val.Substring(n, 1))) {
						n++;
					} else {
						// A literal that does not match aborts the whole call; inside a brace
						// group this is what makes the group get skipped.
						throw new System.Exception("'" + part + "' expected in " + val.Substring(beginIndex));
					}
				} else {
					string sVal;
					// Digits are read greedily when the next part is a literal or there is no next
					// part. When another field follows directly, exactly the token's width is
					// taken, so "YYYYMM" reads four characters and then two. X also accepts hex
					// letters.
					if (nextPart == null || (nextPart.Length == 1 && !isOneLetterField(nextPart))) {
						// nextPart is not format: read digits
						System.Text.StringBuilder b = new System.Text.StringBuilder();
						while (n < val.Length && (char.IsDigit(val[n]) || (part.Equals("X") && System.Uri.IsHexDigit(val[n])))) {
							b.Append(val[n]);
							n++;
						}
						sVal = b.ToString();
					} else {
						sVal = val.Substring(n, part.Length);
						n += part.Length;
					}

					if (part.Equals("YYYY")) {
						currentYear = System.Convert.ToInt32(sVal);
					} else if (part.Equals("YY")) {
						// YY and Y keep the century of the year parsed so far, or else of this
						// object's year. An UNDEFINED year gives (-1/100)*100 = 0, so only the
						// digits remain; with a year of 1950, YY 07 gives 1907.
						if (currentYear < 0) {
							currentYear = getYear();
						}
						currentYear = (int)((currentYear / 100) * 100 + System.Convert.ToInt32(sVal));
					} else if (part.Equals("Y")) {
						if (currentYear < 0) {
							currentYear = getYear();
						}
						currentYear = (int)((currentYear / 100) * 100 + System.Convert.ToInt32(sVal));
					} else if (part.Equals("CC")) {
						if (currentYear < 0) {
							currentYear = getPropertyOrZero(getYear());
						}
						// CC replaces the century and keeps the last two digits, so CC and YY
						// combine in either order: CC 19 together with YY 85 gives 1985.
						currentYear = (currentYear % 100) + System.Convert.ToInt32(sVal) * 100;
					} else if (part.Equals("MM")) {
						currentMonth = System.Convert.ToInt32(sVal);
					} else if (part.Equals("M")) {
						currentMonth = System.Convert.ToInt32(sVal);
					} else if (part.Equals("X")) {
						currentMonth = System.Convert.ToInt32(sVal, 16);
					} else if (part.Equals("DD")) {
						currentDay = System.Convert.ToInt32(sVal);
					} else if (part.Equals("hh")) {
						currentHour = System.Convert.ToInt32(sVal);
					} else if (part.Equals("mm")) {
						currentMin = System.Convert.ToInt32(sVal);
					} else if (part.Equals("ss")) {
						currentSec = System.Convert.ToInt32(sVal);
					} else if (part.Equals("SSS")) {
						currentMillis = System.Convert.ToInt32(sVal);
					}
				}
				p++;
			}

			// Months and days are written only when positive, and time parts only when zero or
			// above, so parts missing from the format keep their old values. A parsed year of 0 is
			// still written whenever month or day is not exactly 0, and that includes leaving them
			// unparsed at -1.
			if (currentYear > 0 || (currentYear == 0 && (currentMonth != 0 || currentDay != 0))) {
				//workaround if format doesn't contain year but date has been entered ( --MM-DD )
				setYear(currentYear);
			}
			if (currentMonth > 0) {
				setMonth(currentMonth);
			}
			if (currentDay > 0) {
				setDay(currentDay);
			}

			if (currentHour >= 0) {
				setHour(currentHour);
			}
			if (currentMin >= 0) {
				setMinute(currentMin);
			}
			if (currentSec >= 0) {
				setSecond(currentSec);
			}
			if (currentMillis >= 0) {
				setMilliSecond(currentMillis);
			}

			// The script after ';' runs only after the parsed parts are stored, so it can read and
			// change them.
			if (remainder != null) {
				ValueParser vp = new ValueParser();
				Value format2 = vp.parse(remainder);
				format2.evaluate(this, null);
			}
			return n;
		}

		// in: sVal most likely will be #<date>#
		public static Value create(string sVal, string sFormat) {
			ValueDateTime vDate = new ValueDateTime();

			// A null or empty format falls back to DEFAULT_FORMAT. Any exception from parsing,
			// including one from the trailing script, turns the result into ValueNull rather than
			// an error value.
			if (sFormat == null || sFormat.Equals("")) {
				sFormat = DEFAULT_FORMAT;
			}
			try {
				vDate.setFromString(sVal, sFormat, 0);
				return vDate;
			} catch (System.Exception) {
				return new ValueNull();
			}
		}

		/// <summary>
		/// Compares the raw parts, so an UNDEFINED part differs from 0 even though both print as 0;
		/// location is ignored.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj == null || obj.GetType() != GetType()) {
				return false;
			}
			ValueDateTime that = (ValueDateTime)obj;
			return day == that.day && month == that.month && year == that.year && hour == that.hour && minute == that.minute && second == that.second && milliSecond == that.milliSecond;
		}

		// Getter / Setter

		public int getYear() {
			return this.year;
		}

		public void setYear(int year) {
			this.year = year;
		}

		public void setCentury(int century) {
			// Keeps the last two digits of the current year, with an unset year taken as 0: year
			// 1987 with century 20 becomes 2087, and an unset year with century 19 becomes 1900.
			this.year = (int)((century * 100) + (getPropertyOrZero(getYear()) % 100));
		}

		public int getCentury() {
			// Integer division truncates toward zero, so an UNDEFINED year (-1) reports century 0.
			return (int)(year / 100);
		}

		public int getMonth() {
			return this.month;
		}

		public void setMonth(int month) {
			this.month = month;
		}

		public int getDay() {
			return this.day;
		}

		public void setDay(int day) {
			this.day = day;
		}

		public int getHour() {
			return this.hour;
		}

		public void setHour(int hour) {
			this.hour = hour;
		}

		public int getMinute() {
			return this.minute;
		}

		public void setMinute(int min) {
			this.minute = min;
		}

		public int getSecond() {
			return this.second;
		}

		public void setSecond(int sec) {
			this.second = sec;
		}

		public int getMilliSecond() {
			return this.milliSecond;
		}

		public void setMilliSecond(int millis) {
			this.milliSecond = millis;
		}

		public bool isDateSet() {
			// True when any one of the three date parts is set; a value with only a month still
			// counts as dated, and diff sends it through getVal.
			return defined(day) | defined(month) | defined(year);
		}

		public bool isTimeSet() {
			return defined(hour) | defined(minute) | defined(second) | defined(milliSecond);
		}

		public void setTimeFrom(ValueDateTime t) {
			// Copies all four time parts, UNDEFINED ones included, but only when t has at least
			// one of them; a null or time-less t leaves this object unchanged.
			if (t != null && t.isTimeSet()) {
				setHour(t.getHour());
				setMinute(t.getMinute());
				setSecond(t.getSecond());
				setMilliSecond(t.getMilliSecond());
			}
		}

		public void setDateFrom(ValueDateTime t) {
			// Same rule for the date half: all three parts are copied only when t has at least one
			// date part set.
			if (t != null && t.isDateSet()) {
				setDay(t.getDay());
				setMonth(t.getMonth());
				setYear(t.getYear());
			}
		}

		// properties
		public int Century {
			get {
				return getCentury();
			}
			set {
				setCentury(value);
			}
		}

		public ValueDateTime DateFrom {
			set {
				setDateFrom(value);
			}
		}

		public int Day {
			get {
				return getDay();
			}
			set {
				setDay(value);
			}
		}

		public int Hour {
			get {
				return getHour();
			}
			set {
				setHour(value);
			}
		}

		public bool IsDateSet {
			get {
				return isDateSet();
			}
		}

		public bool IsTimeSet {
			get {
				return isTimeSet();
			}
		}

		public int MilliSecond {
			get {
				return getMilliSecond();
			}
			set {
				setMilliSecond(value);
			}
		}

		public int Minute {
			get {
				return getMinute();
			}
			set {
				setMinute(value);
			}
		}

		public int Month {
			get {
				return getMonth();
			}
			set {
				setMonth(value);
			}
		}

		public int Second {
			get {
				return getSecond();
			}
			set {
				setSecond(value);
			}
		}

		public ValueDateTime TimeFrom {
			set {
				setTimeFrom(value);
			}
		}

		public System.DateTime Val {
			get {
				return getVal();
			}
			set {
				setVal(value);
			}
		}

		public int Year {
			get {
				return getYear();
			}
			set {
				setYear(value);
			}
		}
	}
}
