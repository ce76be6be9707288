/*
 * Wraps a double as the script's number type, with parsing, comparison and arithmetic. Each
 * arithmetic operation copies the left operand through duplicate and then overwrites the copy's
 * value. xOR and modulo truncate both operands to long first. Division or modulo by zero gives a
 * ValueInvalid instead of throwing.
 */
namespace de.selvovio.aurelio.core.script.datatypes {
	using NumberFormatter = de.selvovio.aurelio.core.util.NumberFormatter;

	public class ValueNumeric : ValueScalar {
		private double nVal = 0;

		/// <summary>
		/// One pair of matching surrounding quotes is stripped first, so "'42'" parses as 42. A 0x
		/// or -0x prefix is read as unsigned 32-bit hex and then signed, so "-0xFF" gives -255.
		/// Everything else is parsed with the invariant culture, so the decimal separator is '.'.
		/// </summary>
		protected static double parseValueFrom(string s) {
			if (s.Length > 1) {
				// "..." or '...'
				if (s[0] == '"' && s[s.Length - 1] == '"') {
					s = s.Substring(1, s.Length - 2);
				} else if (s[0] == '\'' && s[s.Length - 1] == '\'') {
					s = s.Substring(1, s.Length - 2);
				}
			}
			if (s.StartsWith("0x") || s.StartsWith("-0x")) {
				int mult = 1;
				if (s.StartsWith("0x")) {
					s = s.Substring(2);
				} else {
					mult = -1;
					s = s.Substring(3);
				}
				// Hex must fit a 32-bit unsigned int, otherwise an exception is thrown.
				uint i = System.Convert.ToUInt32(s, 16);
				return mult * i;
			}
			return double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A parse failure becomes an error value at the given location, with the original text in
		/// the message.
		/// </summary>
		public static Value create(string s, Location location) {
			try {
				double val = parseValueFrom(s);
				return new ValueNumeric(val, location);
			} catch (System.Exception) {
				return new ValueInvalid(location, ValueInvalid.SEV_ERROR, "Cannot convert {1} into a number", s);
			}
		}

		public ValueNumeric(double res) : base() {
			nVal = res;
		}

		public ValueNumeric(double nVal, Location location) : base(location) {
			this.nVal = nVal;
		}

		public ValueNumeric(int nVal) : base() {
			this.nVal = nVal;
		}

		public ValueNumeric(int nVal, Location location) : base(location) {
			this.nVal = nVal;
		}

		/// <summary>
		/// Any non-zero value, NaN included, counts as true.
		/// </summary>
		public override bool isTrue() {
			return nVal != 0;
		}

		public int intValue() {
			return (int) nVal;
		}

		public override string ToString() {
			return NumberFormatter.formatDouble(nVal);
		}

		public virtual ValueScalar duplicate() {
			return new ValueNumeric(nVal, location);
		}

		// Getter / Setter

		public double getVal() {
			return nVal;
		}

		public void setVal(double d) {
			this.nVal = d;
		}

		// comparison
		public override int compare(Value v1, int relationType, Value v2) {
			// Same relation codes and results as ValueDateTime.compare: 1 when the relation holds,
			// -1 when it does not or the code is unknown, and -99 when either operand is not
			// numeric.
			if (!(v1 is ValueNumeric)) {
				return -99;
			}
			if (!(v2 is ValueNumeric)) {
				return -99;
			}
			ValueNumeric n1 = (ValueNumeric) v1;
			ValueNumeric n2 = (ValueNumeric) v2;

			bool f = false;
			switch (relationType) {
			case 1:
				f = n1.getVal() == n2.getVal();
				break;
			case 2:
				f = n1.getVal() != n2.getVal();
				break;
			case 3:
				f = n1.getVal() >= n2.getVal();
				break;
			case 4:
				f = n1.getVal() <= n2.getVal();
				break;
			case 6:
				f = n1.getVal() > n2.getVal();
				break;
			case 5:
				f = n1.getVal() < n2.getVal();
				break;
			}

			if (!f) {
				return -1;
			} else {
				return 1;
			}
		}

		public virtual Value add(ValueNumeric v1, ValueNumeric v2) {
			// Copying v1 through duplicate gives the result v1's location; v2's location is not
			// used.
			Value res = v1.duplicate();
			ValueNumeric vr = (ValueNumeric) res;
			vr.setVal(v1.getVal() + v2.getVal());
			return res;
		}

		public virtual Value subtract(ValueNumeric v1, ValueNumeric v2) {
			Value res = v1.duplicate();
			ValueNumeric vr = (ValueNumeric) res;
			vr.setVal(v1.getVal() - v2.getVal());
			return res;
		}

		public virtual Value multiply(ValueNumeric v1, ValueNumeric v2) {
			Value res = v1.duplicate();
			ValueNumeric vr = (ValueNumeric) res;
			vr.setVal(v1.getVal() * v2.getVal());
			return res;
		}

		public virtual Value divide(ValueNumeric v1, ValueNumeric v2) {
			if (v2.getVal() != 0) {
				Value res = v1.duplicate();
				ValueNumeric vr = (ValueNumeric) res;
				vr.setVal(v1.getVal() / v2.getVal());
				return res;
			} else {
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Division by zero");
			}
		}

		public Value exp(ValueNumeric v1, ValueNumeric v2) {
			Value res = v1.duplicate();
			ValueNumeric vr = (ValueNumeric) res;
			vr.setVal(System.Math.Pow(v1.getVal(), v2.getVal()));
			return res;
		}

		public Value xOR(ValueNumeric v1, ValueNumeric v2) {
			Value res = v1.duplicate();
			ValueNumeric vr = (ValueNumeric) res;
			// Both operands are truncated to long, so 5.9 xor 3 is 5 ^ 3 = 6.
			vr.setVal((long)v1.getVal() ^ (long)v2.getVal());
			return res;
		}

		public Value modulo(ValueNumeric v1, ValueNumeric v2) {
			Value res = v1.duplicate();
			ValueNumeric vr = (ValueNumeric) res;
			// The divisor is truncated before the zero check, so 0.5 counts as zero. 7.9 modulo
			// 2.5 becomes 7 % 2 = 1.
			long divisor = (long)v2.getVal();
			if (divisor == 0) {
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "modulo: result is undefined");
			}
			vr.setVal((long)v1.getVal() % divisor);
			return res;
		}

		public override int GetHashCode() {
			const int prime = 31;
			int result = 1;
			long temp;
			temp = nVal.GetHashCode();
			result = prime * result + (int)(temp ^ (temp >> 32));
			return result;
		}

		/// <summary>
		/// double.Equals treats NaN as equal to NaN, unlike ==. A subclass instance never equals a
		/// plain ValueNumeric, because the runtime types must match exactly.
		/// </summary>
		public override bool Equals(object obj) {
			if (this == obj) {
				return true;
			}
			if (obj == null) {
				return false;
			}
			if (GetType() != obj.GetType()) {
				return false;
			}
			ValueNumeric other = (ValueNumeric) obj;
			if (!nVal.Equals(other.nVal)) {
				return false;
			}
			return true;
		}

		public override bool IsTrue {
			get {
				return isTrue();
			}
		}

		public double Val {
			get {
				return getVal();
			}
			set {
				setVal(value);
			}
		}
	}
}
