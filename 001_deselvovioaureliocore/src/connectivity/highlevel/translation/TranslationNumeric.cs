using System;
using System.Text;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.util;
using log4net;

namespace de.selvovio.aurelio.core.connectivity.highlevel.translation
{
	/// <summary> Translation aware of numeric values. Supports the following data formats:
	/// <p> [+/-]valueStr [.] [valueDecimal] [exp] 
	/// -valueStr: sequence of decimal digits with optional preceding + or -
	/// -valueDecimal: sequence of decimal digits (without leading + or -
	/// -exp: Exponent, exp can have the following formats
	/// [E] [+/-] [valueExp] [.] [valueDecimal]
	/// â€¢	E: Exponent character
	/// â€¢	[+/-]: Exponent sign
	/// â€¢	[valueExp]: Exponent decimal digits
	/// â€¢	[valueDecimal]: Exponent decimal digits
	/// Format restrictions for this translation:
	/// â€¢	Exponent has integer value
	/// The peculiarity of this numeric format translation is, that you can optionaly 
	/// decide whether to convert numbers into POWER (exponential) notation or to do an 
	/// INTEGER translation. This translation considers the shortest way to show data in 
	/// the interface, so only if digitsbefore is not big enough, the numeric will be shown 
	/// in power notation. To disallow power notation, set exponneddigits to 0. 
	/// 
	/// Information: 
	/// Because of C# limitations, the solution will only work for comparisons, if the 
	/// exponent is the same on both sides. If you omit the sign and/or the decimal point 
	/// in the param/compare/resultdatatype-element, a '+' and/or '.' will be added automatically.
	/// 
	/// </p>
	/// </summary>
	public class TranslationNumeric:BaseTranslation
	{
		/// <summary> Number of digits before|after the decimal point. If number format in 
		/// interface is  exponential (e. g. 777.89 E+99), exp is ignored, except exponentdigits 
		/// = 0, in this case the translated value with all it's zeroes is returned. If number 
		/// format is integer (e. g. -99 or 200000 or 0.3) and is bigger than the number of 
		/// digits is returned, an error message is given.
		/// 
		/// </summary>
		private int digitsBeforePoint = 10;
		private int digitsAfterPoint = 10;

		/// <summary>	Number of exponential digits. Exponential digits will only be considered if 
		/// they are > 0, this is default. If exponentialdigits = 0, the translated value 
		/// with all it's leading and ending zeroes are returned   
		/// </summary>
		private int exponentDigits = 3;
		private bool skipPrefix = true;
		
		public TranslationNumeric(int digitsBeforePoint, int digitsAfterPoint, int exponentDigits, bool skipPrefix, TranslationContext translationContext):base(translationContext)
		{
			this.digitsBeforePoint = digitsBeforePoint;
			this.digitsAfterPoint = digitsAfterPoint;
			this.exponentDigits = exponentDigits;
			this.skipPrefix = skipPrefix;
		}
		public TranslationNumeric()
		{
		}
		public TranslationNumeric(int i, int j, int k, bool b):this(i, j, k, b, TranslationContext.DEFAULT)
		{
		}
		
		/// <summary> Modifies a StringBuilder according to rules of class
		/// 
		/// </summary>
		/// <param name="s">The string to modify
		/// </param>
		/// <returns> If the StringBuilder gets modified, 1, else 0
		/// 
		/// </returns>
		public override int translateExternToIntern(System.Text.StringBuilder s, Scope scope)
		{
			return 0;
			// No changes
		}
		
		/// <summary> Modifies a StringBuilder according to rules of class
		/// 
		/// </summary>
		/// <param name="s">The string to modify
		/// </param>
		/// <returns> If the StringBuilder gets modified, 1, else 0
		/// 
		/// </returns>
		public override int translateInternToExtern(System.Text.StringBuilder s, Scope scope)
		{
			// The result is written back only when formatNumber built a new buffer; an empty or
			// unparsable value is returned as the same instance and left untouched, yet 1 is still
			// reported.
			StringBuilder tmp = formatNumber(s, digitsBeforePoint, digitsAfterPoint, exponentDigits, skipPrefix);
			
			if (!ReferenceEquals(tmp, s))
			{
				s.Length = 0;
				s.Append(tmp);
			}
			
			return 1;
		}
		
		private System.Text.StringBuilder formatNumber(System.Text.StringBuilder val, int digitsBeforePoint, int digitsAfterPoint, int exponentDigits, bool skipPrefix)
		{
			// Null or empty input is returned unchanged, so callers see no modification.
			if (val == null || val.Length == 0)
			{
				return val;
			}
			
			int decPoint = - 1; // Decimal point index in buffer
			int signPos = - 1; // Index of sign in buffer
			int prefix1 = - 1;
			int prefix2 = - 1;
			int valuePos = - 1; // Index of first digit in buffer
			int exponent = - 1; // Index of first exponent digit in buffer

			// Scan value
			int pos = 0;
			int len = val.Length;

            // Skip leading blanks
            while (pos < len && Char.IsWhiteSpace(val[pos]))
            {
                pos++;
            }

            // Skip prefix "<", "<=", ">", or ">="
            // Even "<1", ">1" or <== get formatted this way
            if (pos < len)
            {
                // A comparison prefix is recorded as the index range prefix1..prefix2, e.g. ">="
                // in "  >=5" gives 2..3.
                if ((val[pos] == '<') || (val[pos] == '>'))
                {
                    prefix1 = pos;
                    prefix2 = pos;
                    pos++;
                    if (pos < len)
                    {
                        if (val[pos] == '=')
                        {
                            prefix2 = pos;
                            pos++;
                        }
                    }
                }
            }

            // Skip leading blanks
            while (pos < len && Char.IsWhiteSpace(val[pos]))
            {
                pos++;
            }

			if(pos < len && (val[pos] == '+' || val[pos] == '-'))
			{
				signPos = pos;
				pos++;
			}
			
			// Skip blanks
			while (pos < len && Char.IsWhiteSpace(val[pos]))
			{
				pos++;
			}
			if(pos < len && Char.IsDigit(val[pos]))
			{
				// First digit of value found
				valuePos = pos;
                while (pos < len && Char.IsDigit(val[pos]))
				{
					pos++;
				}
			}
			
			if(pos < len && val[pos] == '.')
			{
				// Decimal point found
				decPoint = pos;
				
				pos++;

            }

            while (pos < len && Char.IsDigit(val[pos]))
			{
				pos++;
			}

			// Skip blanks
			while (pos < len && Char.IsWhiteSpace(val[pos]))
			{
				pos++;
			}
			
			// Search exponent character
			if (pos < len)
			{
				if (val[pos] == 'e' || val[pos] == 'E')
				{
					// exponent points just past the 'E', at the sign or first exponent digit.
					exponent = pos + 1;
					pos++;
				}
			}
			
			if(pos < len && (val[pos] == '+' || val[pos] == '-'))
			{
				pos++;
			}
            while (pos < len && Char.IsDigit(val[pos]))
			{
				pos++;
			}
			
			// Trailing characters, no digits before and none after a point, or an exponent without
			// digits ("1E", "1E+") mean the input is not a number and is returned unchanged.
			if (pos < len || (valuePos < 0 && (decPoint < 0 || decPoint + 1 == len)) || (exponent >= 0 && !Char.IsDigit(val[len - 1])))
			{
				// It is not a valid decimal number
				return val;
			}
			
			string valInt = ""; // Integer part
			string valDec = ""; // Decimal part
			string prefix = "";
			string expStr = ""; // Exponent string
			int exp = 0;
			
			if (prefix1 >= 0)
			{
				prefix = val.ToString().Substring(prefix1, prefix2 - prefix1 + 1);
			}
			// Get integer part
			if (valuePos >= 0)
			{
				pos = valuePos;
				while (pos != decPoint && pos < len && Char.IsDigit(val[pos]))
				{
					valInt += val[pos++];
				}
			}
			else
			{
				// A value such as ".5" has no integer digits, so "0" is used as the integer part.
				valInt = "0";
			}
			
			// Get decimal part
			if (decPoint >= 0)
			{
				pos = decPoint + 1;
				while (pos < len && Char.IsDigit(val[pos]))
				{
					valDec += val[pos++];
				}
			}
			
			// Get exponent
			if (exponent >= 0)
			{
				pos = exponent;
				
				// Only '+' is dropped; a '-' stays in expStr so Convert.ToInt32 yields a negative
				// exponent.
				if (val[pos] == '+')
				{
					pos++;
				}
				
				while (pos < len)
				{
					expStr += val[pos++];
				}
				exp = Convert.ToInt32(expStr);
			}

            // Runs only when exponent output is disabled and an exponent was given: the point is
            // shifted into plain notation, e.g. "1.5E-2" becomes valInt "0", valDec "015".
            if (!((exponentDigits > 0) || (exp == 0)))
			{
                while (exp < 0)
                {
                    exp++;
                    if (!valInt.Equals(""))
                    {
                        valDec = valInt[valInt.Length - 1] + valDec;
                        valInt = valInt.Substring(0, valInt.Length - 1);
                    }
                    else
                    {
                        valDec = "0" + valDec;
                    }
                    if (valInt.Equals(""))
                    {
                        valInt = "0";
                    }
                }
                while (exp > 0)
                {
                    exp--;
                    if (!valDec.Equals(""))
                    {
                        valInt += valDec[0];
                        valDec = valDec.Substring(1);
                    }
                    else
                    {
                        valInt += "0";
                    }
                }
            }
            // Skip leading zeros
            while (valInt.Length > 1 && valInt[0] == '0')
            {
                valInt = valInt.Substring(1);
            }
			
			// The loop repeats only when rounding carried into the integer part, so the new
			// integer length is checked again against digitsBeforePoint.
			bool addInt;
			do
			{
				addInt = false;
				
				// Do rounding
				if (valInt.Length > digitsBeforePoint && (exponentDigits > 0))
				{
					// Excess integer digits move into the fraction and raise the exponent, e.g.
					// 12345 with 3 digits before the point gives 123.45 and exp +2.
					exp += valInt.Length - digitsBeforePoint;
					valDec = valInt.Substring(digitsBeforePoint) + valDec;
					valInt = valInt.Substring(0, digitsBeforePoint);
				}
				// Reached only with exponent output disabled; the value is still emitted with all
				// its integer digits after logging.
				if (valInt.Length > digitsBeforePoint)
				{
                   log.Error(
                        new LocalizedErrorMessage(
                            "AU-TN-E001",
                            "intdigits={0} cannot be honored as exponentdigits is not allowed for {1}",
                            new object[] { digitsBeforePoint, val }));
                }
				
				// Remove leading zeros if exponential (opposite from above), except only zeros written (=> exp=0)
				if (exponentDigits > 0 && valInt.Equals("0"))
				{
					int valExp = 0;
					while (valDec.Length > 0 && valDec[0] == '0')
					{
						valDec = valDec.Substring(1);
						valExp--;
					}
					if (!valDec.Equals(""))
					{
						exp += valExp;
					}
				}
				
				// digitsAfterPoint is used as its absolute value for rounding and cutting, but
				// zero padding below only happens when it is positive.
				if (valDec.Length > System.Math.Abs(digitsAfterPoint))
				{
					int index = System.Math.Abs(digitsAfterPoint);
                    
					// Rounds half up on the first dropped digit; a run of 9s carries left, e.g.
					// 0.996 to two places becomes 1.00.
					if (valDec[index] >= '5')
					{
						// Round up
						bool done = false;
						index--;

						while (!done)
						{
							done = true;
							
							if (index >= 0)
							{
                                if (valDec[index] == '9')
                                {
                                    valDec = valDec.Substring(0, index) + "0" + valDec.Substring(index + 1);
                                    index--;
                                    done = false;
                                }
                                else
                                {
                                    valDec = valDec.Substring(0, index)
                                        + Convert.ToChar(valDec[index] + 1)
                                        + valDec.Substring(index + 1);
                                }
							}
							else
							{
								addInt = true;
							}
						}
					}
					
					// Cut off digits
					valDec = valDec.Substring(0, (System.Math.Abs(digitsAfterPoint)) - (0));
				}
				
				if (addInt)
				{
					// The carry is added to the integer part at any length.
					valInt = (System.Numerics.BigInteger.Parse(valInt) + 1).ToString();
				}

                while (valDec.Length < digitsAfterPoint)
                {
                    valDec += "0";
                }
			}
			while (addInt);
			
			StringBuilder numBuf = new StringBuilder();

            if (!skipPrefix)
            {
                numBuf.Append(prefix);
            }
			
			if (signPos >= 0)
			{
				// The original sign character, '+' or '-', is copied as written; no sign is added
				// when none was given.
				numBuf.Append(val[signPos]);
			}
			
			numBuf.Append(valInt);
			if (!valDec.Equals(""))
			{
				numBuf.Append('.').Append(valDec);
			}
			
			// The exponent is zero-padded to exponentDigits via the pattern of zeros, e.g. exp 2
			// with 3 digits gives "E+002".
			if (exponentDigits > 0)
			{
				string expDigits = "";
				for (int i = 0; i < exponentDigits; i++)
				{
					expDigits += '0';
				}
				
				numBuf.Append('E');
				if (exp >= 0)
				{
					numBuf.Append('+').Append(NumberFormatter.formatInt(exp, expDigits));
				}
				else
				{
					numBuf.Append('-').Append(NumberFormatter.formatInt(- exp, expDigits));
				}
			}
			
			log.Debug("Translated '" + val + "' into '" + numBuf + "'");
			
			return numBuf;
		}

        public int getDigitsBeforePoint()
        {
            return digitsBeforePoint;
        }

        public void setDigitsBeforePoint(int digitsBeforePoint)
        {
            this.digitsBeforePoint = digitsBeforePoint;
        }

        public int getDigitsAfterPoint()
        {
            return digitsAfterPoint;
        }

        public void setDigitsAfterPoint(int digitsAfterPoint)
        {
            this.digitsAfterPoint = digitsAfterPoint;
        }

        public int getExponentDigits()
        {
            return exponentDigits;
        }

        public void setExponentDigits(int exponentDigits)
        {
            this.exponentDigits = exponentDigits;
        }

        public bool isSkipPrefix()
        {
            return skipPrefix;
        }

        public void setSkipPrefix(bool skipPrefix)
        {
            this.skipPrefix = skipPrefix;
        }

        public int DigitsAfterPoint
        {
            get { return getDigitsAfterPoint(); }
            set { setDigitsAfterPoint(value); }
        }


        public int DigitsBeforePoint
        {
            get { return getDigitsBeforePoint(); }
            set { setDigitsBeforePoint(value); }
        }

        public int ExponentDigits
        {
            get { return getExponentDigits(); }
            set { setExponentDigits(value); }
        }
        
        public bool IsSkipPrefix
        {
            get { return isSkipPrefix(); }
            set { setSkipPrefix(value); }
        }
	}
}
