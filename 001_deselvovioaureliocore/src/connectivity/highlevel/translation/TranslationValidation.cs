using System;

using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.script.datatypes;
using log4net;

namespace de.selvovio.aurelio.core.connectivity.highlevel.translation
{
	/// <summary> Translation to validate a value before it gets assigned. The main purpose is to pre
	/// validate data.
	/// 
	/// <p>Format of valuetranslation.translationdata:
	/// /$condition@$default/
	/// `-$condition: Script expression to be evaluated; if it evaluates to boolean false, $default 
	/// is assigned as designated value
	/// `-$default Script expression returning the default value
	/// 
	/// In the $condition and $default expressions the special identifier "value" identifies the 
	///value being currently validated.
	/// 
	/// </p>
	/// </summary>
	public class TranslationValidation:BaseTranslation
	{

        public TranslationValidation(Value condition, Value defaultValue, TranslationContext translationContext):base(translationContext)
        {
            this.condition = condition;
            this.defaultValue = defaultValue;
        }
        public TranslationValidation()
        {
        }
        public TranslationValidation(Value condition2, Value defaultValue2):this(condition2, defaultValue2, TranslationContext.DEFAULT)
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
			// A child scope holds the "value" variable so the condition and default can read it
			// without changing the caller's scope.
			VariableScope condScope = new VariableScope(scope);
			
			condScope.setValue("value", new ValueString(s.ToString()), null);
			
			Value val = condition.evaluate(condScope, null, typeof(de.selvovio.aurelio.core.script.datatypes.ValueBoolean));
			// Only an explicit boolean false triggers the default; any other result type leaves
			// the value unchanged.
			if (val is ValueBoolean && !((ValueBoolean) val).isTrue())
			{
				// It failed
				// Evaluate default value, assign output
				Value defaultVal = defaultValue.evaluate(condScope, null);
				
				logger.Error(
                    new LocalizedErrorMessage(
                        "AU-TV-E001",
                        "WARNING: validation failed for expression {0}. Assuming {1} as default",
                        new Object[] {condition, defaultVal.ToString()}));

                // A null default empties the buffer; a string default is written as its text,
                // other value types via ToString.
                if (defaultVal is ValueNull)
                {
                    s.Length = 0;
                }
                else if (defaultVal is ValueString)
                {
                    StringUtil.replace(s, ((ValueString) defaultVal).getVal());
                }
                else
                {
                    StringUtil.replace(s, defaultVal.ToString());
                }
				return 1;
			}
			// 0 signals the input passed validation and was not changed.
			return 0;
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
			//Do nothing
			return 0;
		}

        public Value getCondition()
        {
            return condition;
        }

        public void setCondition(Value condition)
        {
            this.condition = condition;
        }

        public Value getDefaultValue()
        {
            return defaultValue;
        }

        public void setDefaultValue(Value defaultValue)
        {
            this.defaultValue = defaultValue;
        }

        public Value Condition
        {
            get { return getCondition(); }
            set { setCondition(value); }
        }

        public Value DefaultValue
        {
            get { return getDefaultValue(); }
            set { setDefaultValue(value); }
        }

        private static readonly ILog logger = LogManager.GetLogger(typeof(TranslationValidation));
        /// <summary>
        /// Defaults accept every value, so an unconfigured instance never alters input.
        /// </summary>
        private Value condition = new ValueBoolean(true);
        private Value defaultValue = new ValueString("");
	}
}
