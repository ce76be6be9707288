/*
 * Rewrites an integer in a StringBuilder from one IntegerFormat into another. Both directions
 * share convert: the text is parsed into a long and then printed in the target format, and the
 * reverse direction just swaps the two stored formats. Without arguments, both formats are
 * DECIMAL, so text such as " 042 " is only normalised to "42".
 */
using System;
using System.Text;
using log4net;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.connectivity.highlevel.translation {
	public class TranslationInteger : BaseTranslation {

		private IntegerFormat intern;
		private IntegerFormat _extern_;

		public TranslationInteger(IntegerFormat intern, IntegerFormat _extern_, TranslationContext context)
			: base(context) {
			this.intern = intern;
			this._extern_ = _extern_;
		}

		public TranslationInteger()
			: this(IntegerFormat.DECIMAL, IntegerFormat.DECIMAL, TranslationContext.DEFAULT) {
		}

		public TranslationInteger(TranslationContext translationContext) :
			this(IntegerFormat.DECIMAL, IntegerFormat.DECIMAL, translationContext) {
		}

		public TranslationInteger(IntegerFormat intern, IntegerFormat _extern_) :
			this(intern, _extern_, TranslationContext.DEFAULT) {
		}

		public override int translateExternToIntern(StringBuilder s, Scope scope) {
			return convert(_extern_, intern, s);
		}

		public override int translateInternToExtern(StringBuilder s, Scope scope) {
			return convert(intern, _extern_, s);
		}

	    public IntegerFormat getIntern() {
		    return intern;
	    }

	    public void setIntern(IntegerFormat intern) {
		    this.intern = intern;
	    }

	    public IntegerFormat getExtern() {
		    return _extern_;
	    }

	    public void setExtern(IntegerFormat _extern_) {
		    this._extern_ = _extern_;
	    }

	    /**
		 * converts stringBuilder filled with a number in convertFrom format to the integer-format convertTo.
		 * 
		 * @param convertFrom
		 * @param convertTo
		 * @param stringBuilder
		 * @return 0 if not successful
		 */
		private int convert(IntegerFormat convertFrom, IntegerFormat convertTo, StringBuilder stringBuilder) {
			// The trimmed text is parsed in the source format. An empty string counts as 0, hex
			// accepts either letter case, and BINARY_REVERSED reverses the digits first, so "011"
			// is read as binary 110, which is 6. Example: HEX_UPPERCASE "ff" gives 255, which
			// DECIMAL writes as "255" and BINARY writes as "11111111".
			string stringToConvert = stringBuilder.ToString().Trim();
			long i = 0;
			//conversion to decimal (intermediate result)
			try {
			if (stringToConvert.Length == 0) {
				i = 0;
			} else if (convertFrom == IntegerFormat.DECIMAL) {
				i = Convert.ToInt64(stringToConvert);
			} else if (convertFrom == IntegerFormat.BINARY) {
				i = Convert.ToInt64(stringToConvert, 2);
			} else if (convertFrom == IntegerFormat.BINARY_REVERSED) {
				i = Convert.ToInt64(StringUtil.reverse(stringBuilder.ToString().Trim()), 2);
			} else if ((convertFrom == IntegerFormat.HEX_UPPERCASE) || (convertFrom == IntegerFormat.HEX_LOWERCASE)) {
				i = Convert.ToInt64(stringToConvert, 16);
			}
			} catch (FormatException) {
				return 0;
			} catch (OverflowException) {
				return 0;
			} catch (ArgumentException) {
				return 0;
			}

			//from decimal to target format
			if (convertTo == IntegerFormat.DECIMAL) {
				StringUtil.replace(stringBuilder, Convert.ToString(i));
				return 1;
			} else if (convertTo == IntegerFormat.BINARY) {
				StringUtil.replace(stringBuilder, Convert.ToString(i, 2));
				return 1;
			} else if (convertTo == IntegerFormat.BINARY_REVERSED) {
				StringUtil.replace(stringBuilder, StringUtil.reverse(Convert.ToString(i, 2)));
				return 1;
			} else if (convertTo == IntegerFormat.HEX_UPPERCASE) {
				StringUtil.replace(stringBuilder, Convert.ToString(i, 16).ToUpperInvariant());
				return 1;
			} else if (convertTo == IntegerFormat.HEX_LOWERCASE) {
				StringUtil.replace(stringBuilder, Convert.ToString(i, 16));
				return 1;
			}
			// A target format not handled above returns 0 and leaves the builder unchanged.
			return 0;
		}


		public IntegerFormat Extern {
			get {
				return getExtern();
			}
			set {
				setExtern(value);
			}
		}

		public IntegerFormat Intern {
			get {
				return getIntern();
			}
			set {
				setIntern(value);
			}
		}
	}
}
