/*
 * Script string value. Both constructors strip one pair of matching outer quotes, isTrue treats
 * any non-empty text as true, and the subscripts for reading and writing single characters are
 * 1-based. compare maps numeric relation codes to string comparisons and returns 1 or -1, or -99
 * when an operand is not a ValueString.
 */
using System;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.script.datatypes {
	public class ValueString : ValueScalar {

		private string sVal;

		public override bool isTrue() {
			return !(sVal.Equals(""));
		}

		/// <summary>
		/// Null becomes the empty string. When the text has at least two characters and starts and
		/// ends with the same quote mark, double or single, one pair is removed: "abc" in double
		/// quotes becomes abc and 'x' becomes x, while "a' and a lone quote stay as they are.
		/// </summary>
		public ValueString(string s) {
			if (s == null) {
				s = "";
			} else if (s.Length > 1) {
				char firstChar = s[0];
				char lastChar = s[s.Length - 1];
				if (firstChar == '"' && lastChar == '"') {
					s = s.Substring(1, s.Length - 2);
				} else if (firstChar == '\'' && lastChar == '\'') {
					s = s.Substring(1, s.Length - 2);
				}
			}
			sVal = s;
		}

		/// <summary>
		/// Same quote stripping as the constructor above, with a source location added.
		/// </summary>
		public ValueString(string s, Location location) :
			base(location) {
			if (s.Length > 1) {
				char firstChar = s[0];
				char lastChar = s[s.Length - 1];
				if (firstChar == '"' && lastChar == '"') {
					s = s.Substring(1, s.Length - 2);
				} else if (firstChar == '\'' && lastChar == '\'') {
					s = s.Substring(1, s.Length - 2);
				}
			}
			sVal = s;
		}

		public string getVal() {
			return sVal;
		}

		public void setVal(string s) {
			sVal = s;
		}

		/// <summary>
		/// Wraps the text in double quotes without escaping any inner quotes, so this output
		/// differs from getVal.
		/// </summary>
		public override string ToString() {
			return '\"' + sVal + '\"';
		}

		/// <summary>
		/// Relation codes are 1 equal, 2 not equal, 3 greater or equal, 4 less or equal, 5 less and
		/// 6 greater, all through the culture-sensitive string.CompareTo. An unknown code counts as
		/// false and gives -1.
		/// </summary>
		public override int compare(Value v1, int relationType, Value v2) {
			if (!(v1 is ValueString)) {
				return -99;
			}
			if (!(v2 is ValueString)) {
				return -99;
			}
			
			ValueString seq1 = (ValueString)v1;
			ValueString seq2 = (ValueString)v2;

			string sval1 = seq1.getVal();
			string sval2 = seq2.getVal();
			bool result = false;

			switch (relationType) {
			case 1:
				result = (sval1.CompareTo(sval2) == 0);
				break;
			case 2:
				result = (sval1.CompareTo(sval2) != 0);
				break;
			case 3:
				result = (sval1.CompareTo(sval2) >= 0);
				break;
			case 4:
				result = (sval1.CompareTo(sval2) <= 0);
				break;
			case 6:
				result = (sval1.CompareTo(sval2) > 0);
				break;
			case 5:
				result = (sval1.CompareTo(sval2) < 0);
				break;
			default:
				break;
			}

			if (!result) {
				return -1;
			}
			return 1;

		}

		/// <summary>
		/// Replaces the character at the 1-based position index with the whole assigned string and
		/// returns that string. Example: "abc" with index 2 and "XY" becomes "aXYc". A non-numeric
		/// index, an index of 0 or past the length, or a non-string value returns a ValueInvalid
		/// and leaves the text unchanged.
		/// </summary>
		public override Value setValue(Value index, Value val, Context context) {
			string t;

			if (!(index is ValueNumeric)) {
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Subscript {1} has to be a number", index);
			}

			t = sVal;
	
			int subscr = (int)((ValueNumeric)index).getVal();

			if ((subscr <= 0) || (subscr > t.Length)) {
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Invalid Subscript {1}", index);
			}

			if (!(val is ValueString)) {
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Assign to String: string expected, but found {1}", val);
			}

			ValueString vs;
			vs = (ValueString)val;

			sVal = sVal.Substring(0, subscr - 1) + vs.getVal() + sVal.Substring(subscr);

			return vs;
		}

		/// <summary>
		/// Returns the character at the 1-based position as a new ValueString, so index 1 of "abc"
		/// gives "a"; a single character is never quote-stripped by the constructor.
		/// </summary>
		public override Value getValue(Value index, Context context) {
			if (!(index is ValueNumeric)) {
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Subscript {1} has to be a number", index);
			}

			string t = sVal;

			int subscr = (int)((ValueNumeric)index).getVal();

			if ((subscr <= 0) || (subscr > t.Length)) {
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Invalid Subscript {1}", index);
			}
			t = t.Substring(subscr - 1, 1);
			return new ValueString(t, null);
		}

		/// <summary>
		/// The runtime types must match exactly, so a ValueString never equals a subclass instance
		/// such as ValueChecksum, even when the text is the same.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj == null || obj.GetType() != GetType()) {
				return false;
			}
			return sVal.Equals(((ValueString)obj).sVal);
		}

		public override int GetHashCode() {
			if (sVal == null) {
				return base.GetHashCode();
			}
			return sVal.GetHashCode();
		}

		public override bool IsTrue {
			get {
				return isTrue();
			}
		}

	    public string Val {
		    get {
			    return getVal();
		    }
		    set {
			    setVal(value);
		    }
	    }
	}
}
