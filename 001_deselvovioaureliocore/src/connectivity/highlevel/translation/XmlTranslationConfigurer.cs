/*
 * Configures a Translation from the attributes of its XML element: configure tests the runtime
 * type against seven Translation types in a fixed order and hands the element to the matching
 * private method, which reads attributes with XmlTools.safeGetAttrib and passes the results to the
 * translation's setters. Numeric and format attributes that cannot be used are logged with an AU-
 * error code and replaced by a default, while parsed expressions are logged but still set. No
 * state is kept between calls, so one instance can configure any number of translations.
 */
namespace de.selvovio.aurelio.core.connectivity.highlevel.translation{
    using System;
    using System.Xml;
    using log4net;
    using de.selvovio.aurelio.core.util;

    using de.selvovio.aurelio.core.script.datatypes;
    using de.selvovio.aurelio.core.script.parser;
    using de.selvovio.aurelio.core.util.xml;
    using de.selvovio.aurelio.core.script;

    public class XmlTranslationConfigurer{
        /// <summary>
        /// A null translation or element means nothing is configured. Each branch returns, so an
        /// object matching several of the type checks is configured only by the first one in this
        /// order; a type matching none is left as it is.
        /// </summary>
        public void configure(Translation translation, XmlElement translationElement){
            if (translation == null || translationElement == null) {
                return;
            }

            if (translation is TranslationASTM){
                configureTranslationASTM((TranslationASTM)translation, translationElement);
                return;
            }

            if (translation is TranslationFull){
                configureTranslationFull((TranslationFull)translation, translationElement);
                return;
            }

            if (translation is TranslationPartial){
                configureTranslationPartial((TranslationPartial)translation, translationElement);
                return;
            }

            if (translation is TranslationNumeric){
                configureTranslationNumeric((TranslationNumeric)translation, translationElement);
                return;
            }

            if (translation is TranslationValidation){
                configureTranslationValidation((TranslationValidation)translation, translationElement);
                return;
            }

            if (translation is TranslationExpression){
                configureTranslationExpression((TranslationExpression)translation, translationElement);
                return;
            }

            if (translation is TranslationInteger){
                configureTranslationInteger((TranslationInteger)translation, translationElement);
                return;
            }
        }

        /// <summary>
        /// Both sides go through toNumberFormat independently, so intern='hex' with no extern
        /// attribute gives a HEX_UPPERCASE intern and, if the missing attribute comes back null or
        /// empty, a DECIMAL extern.
        /// </summary>
        private void configureTranslationInteger(TranslationInteger translation, XmlElement translationElement){
            string interns = XmlTools.safeGetAttrib(translationElement, "intern", false);
            String externs = XmlTools.safeGetAttrib(translationElement, "extern", false);
            IntegerFormat internFormat = toNumberFormat(interns);
            IntegerFormat externFormat = toNumberFormat(externs);

            translation.setIntern(internFormat);
            translation.setExtern(externFormat);
        }

        /// <summary>
        /// Comparisons are ordinal and ignore case, so 'HEX', 'Hex' and 'hex' all give
        /// HEX_UPPERCASE and 'Binary_Reversed' gives BINARY_REVERSED. Null or empty text returns
        /// DECIMAL without logging; any other unknown text, such as 'octal', logs AU-HC-E030 and
        /// then also returns DECIMAL.
        /// </summary>
        private static IntegerFormat toNumberFormat(String numberFormatString){
            if (numberFormatString == null || numberFormatString.Length == 0 || numberFormatString.Equals("decimal", StringComparison.OrdinalIgnoreCase)){
                return IntegerFormat.DECIMAL;
            }

            if (numberFormatString.Equals("binary", StringComparison.OrdinalIgnoreCase)){
                return IntegerFormat.BINARY;
            }

            if (numberFormatString.Equals("binary_reversed", StringComparison.OrdinalIgnoreCase)){
                return IntegerFormat.BINARY_REVERSED;
            }

            if (numberFormatString.Equals("hex", StringComparison.OrdinalIgnoreCase)){
                return IntegerFormat.HEX_UPPERCASE;
            }

            if (numberFormatString.Equals("hex_lowercase", StringComparison.OrdinalIgnoreCase)){
                return IntegerFormat.HEX_LOWERCASE;
            }

            //default is decimal
            logger.Error(
                new LocalizedErrorMessage(
                    "AU-HC-E030",
                    "Invalid setting {0} for numberformat  in translationInteger ignored.ö  Assuming decimal",
                    new Object[]{numberFormatString})
            );
            return IntegerFormat.DECIMAL;
        }

        /// <summary>
        /// The intern and extern strings are stored exactly as read, with no parsing or checking
        /// here.
        /// </summary>
        private void configureTranslationExpression(TranslationExpression translation, XmlElement element){
            string interns = XmlTools.safeGetAttrib(element, "intern", false);
            translation.setIntern(interns);
            string externs = XmlTools.safeGetAttrib(element, "extern", false);
            translation.setExtern(externs);
        }

        /// <summary>
        /// Each attribute is parsed by the same ValueParser through its own Scanner over a
        /// StringReader. A ValueInvalid result is logged as AU-XT-E001 for the condition or
        /// AU-XT-E002 for the default, and is then passed to the setter like any other parse
        /// result, so no default value takes its place.
        /// </summary>
        private void configureTranslationValidation(TranslationValidation translation, XmlElement element){
            ValueParser parser = new ValueParser();

            string conditions = XmlTools.safeGetAttrib(element, "condition", false);
            Scanner scanner = new Scanner(new System.IO.StringReader(conditions));
            Value condition = parser.parse(scanner, "");

            if ((condition is ValueInvalid)){
                logger.Error(
                    new LocalizedErrorMessage(
                        "AU-XT-E001",
                        "Error in attribute 'condition': iCalc returned: {0}",
                        new Object[]{condition}
                    )
                );
            }

            translation.setCondition(condition);

            string @default = XmlTools.safeGetAttrib(element, "default", false);
            // A new Scanner is built for the default text, since the first one reads only the
            // condition string.
            scanner = new Scanner(new System.IO.StringReader(@default));
            Value _default = parser.parse(scanner, "");
            if ((_default is ValueInvalid)){
                logger.Error(
                    new LocalizedErrorMessage(
                        "AU-XT-E002",
                        "Error in attribute 'default': iCalc returned: {0}",
                        new Object[]{_default}   
                    )
                );
            }

            translation.setDefaultValue(_default);
        }

        /// <summary>
        /// Each of the four settings starts from its own default and falls back to it on bad input:
        /// intdigits 99, floatdigits -99, exponentdigits 0, and skipPrefix false. An empty
        /// attribute keeps the default without logging, and every setter is called, so each setting
        /// is always written.
        /// </summary>
        private void configureTranslationNumeric(TranslationNumeric translation, XmlElement element){
            int exponentDigits = 0;
            int digitsBeforePoint = 99;
            int digitsAfterPoint = -99;
            bool skipPrefix = false;
            string digits = XmlTools.safeGetAttrib(element, "intdigits", false);
            if (!digits.Equals(""))
            {
                // Convert.ToInt32 throws on text like '3.5' or 'abc' and on values beyond the
                // Int32 range; those and the negative check below all reach the catch, which logs
                // AU-XT-E003 and restores 99. Example: intdigits='4' gives 4, intdigits='-2' gives
                // 99.
                try{
                    digitsBeforePoint = Convert.ToInt32(digits);
                    if (digitsBeforePoint < 0){
                        throw new Exception("intdigits mut not be negative");
                    }
                }
                catch (Exception ex){
                    logger.Error(
                        new LocalizedErrorMessage(
                            "AU-XT-E003",
                            "Invalid setting {0} for intdigits in translation ignored: {1}",
                            new Object[]{digits, ex}
                        )
                    );
                    digitsBeforePoint = 99;
                }
            }

            translation.setDigitsBeforePoint(digitsBeforePoint);


            digits = XmlTools.safeGetAttrib(element, "floatdigits", false);
            if (!digits.Equals("")){
                // floatdigits has no sign check, so '-3' is stored as -3; only unparsable or
                // out-of-range text is logged as AU-XT-E004 and reset to -99.
                try{
                    digitsAfterPoint = Convert.ToInt32(digits);
                }
                catch (Exception ex){
                    logger.Error(
                        new LocalizedErrorMessage(
                            "AU-XT-E004",
                            "Invalid setting {0} for floatdigits in translation ignored: {1} ",
                            new Object[]{digits, ex}
                        )
                    );
                    digitsAfterPoint = -99;
                }
            }
            translation.setDigitsAfterPoint(digitsAfterPoint);


            digits = XmlTools.safeGetAttrib(element, "exponentdigits", false);
            if (!digits.Equals("")){
                try{
                    // Same pattern with fallback 0 and code AU-XT-E005; negative values are
                    // accepted here as well.
                    exponentDigits = Convert.ToInt32(digits);
                }
                catch (Exception ex){
                    logger.Error(
                        new LocalizedErrorMessage(
                            "AU-XT-E005",
                            "Invalid setting {0} for exponentdigits in translation ignored: {1}",
                            new Object[]{digits, ex}
                        )
                    );
                    exponentDigits = 0;
                }
            }
            translation.setExponentDigits(exponentDigits);


            // prefix is read with true as the third safeGetAttrib argument, unlike the other
            // attributes. Matching is exact and case-sensitive and inverts the meaning: 'false'
            // sets skipPrefix true, 'true' or empty leaves it false, and any other text such as
            // 'False' logs AU-XT-E006 and leaves it false.
            digits = XmlTools.safeGetAttrib(element, "prefix", true);
            if (digits.Equals("false")){
                skipPrefix = true;
            }
            else if (digits.Equals("true")){
                skipPrefix = false;
            }
            else if (!digits.Equals("")) {
                logger.Error(
                    new LocalizedErrorMessage(
                        "AU-XT-E006",
                        "Invalid setting {0} for 'prefix' in translation ignored",
                        new Object[]{digits}
                    )
                );
            }

            translation.setSkipPrefix(skipPrefix);
        }

        /// <summary>
        /// Partial translations read 'intern' and 'extern' the same way as the full and expression
        /// variants, storing the raw strings.
        /// </summary>
        private void configureTranslationPartial(TranslationPartial translation, XmlElement element){
            string interns = XmlTools.safeGetAttrib(element, "intern", false);
            translation.setIntern(interns);
            string externs = XmlTools.safeGetAttrib(element, "extern", false);
            translation.setExtern(externs);
        }

        private void configureTranslationFull(TranslationFull translation, XmlElement element){
            string interns = XmlTools.safeGetAttrib(element, "intern", false);
            translation.setIntern(interns);
            string externs = XmlTools.safeGetAttrib(element, "extern", false);
            translation.setExtern(externs);
        }

        private void configureTranslationASTM(TranslationASTM translation, XmlElement e){
            // There is nothing to be done for ASTM translations
        }

        /// <summary>
        /// Static so that the static toNumberFormat can log through it; one logger is shared by all
        /// instances.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(XmlTranslationConfigurer));
    }

}
