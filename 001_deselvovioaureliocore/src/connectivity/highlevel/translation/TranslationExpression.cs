/*
 * Translation whose two directions are script expressions parsed with ValueParser. For each
 * direction, the current text of the StringBuilder is bound to a variable in a new VariableScope,
 * the matching expression is evaluated there, and a string result is written back into the
 * builder.
 */
using System.Text;
using log4net;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.parser;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.connectivity.highlevel.translation {
	public class TranslationExpression : BaseTranslation {
		private static readonly ILog logger = LogManager.GetLogger(typeof(TranslationExpression));
		private Value internToExtern;
		private Value externToIntern;

		public TranslationExpression(string intern, string _extern_, TranslationContext translationContext)
			: base(translationContext) {
			setIntern(intern);
			setExtern(_extern_);
		}

		/// <summary>
		/// The intern expression produces the intern form, so it is stored in externToIntern and
		/// reads the variable "extern". A parse error is only logged, and the ValueInvalid is kept
		/// as the expression.
		/// </summary>
		public void setIntern(string intern) {
			ValueParser vp = new ValueParser();
			externToIntern = vp.parse(intern);
			if (externToIntern is ValueInvalid) {
				logger.Error("Error parsing Translation of type expression (intern) : " + externToIntern);
			}
		}

		/// <summary>
		/// In the same way, the extern expression is stored in internToExtern and reads the
		/// variable "intern".
		/// </summary>
		public void setExtern(string _extern_) {
			ValueParser vp = new ValueParser();
			internToExtern = vp.parse(_extern_);
			if (internToExtern is ValueInvalid) {
				logger.Error("Error parsing Translation of type expression (extern) : " + internToExtern);
			}
		}

		/// <summary>
		/// The intern expression "extern" and the extern expression "intern" simply return the
		/// bound input, so the default is an identity translation in both directions.
		/// </summary>
		public TranslationExpression()
			: this("extern", "intern", TranslationContext.DEFAULT) {
		}

		public TranslationExpression(string intern, string _extern_) :
			this(intern, _extern_, TranslationContext.DEFAULT) {
		}

		public TranslationExpression(Value valueIntern, Value valueExtern,
			TranslationContext translationContext)
			: base(translationContext) {
			this.internToExtern = valueExtern;
			this.externToIntern = valueIntern;
		}

		public override int translateInternToExtern(StringBuilder s, Scope scope) {
			return evaluate(s, "intern", internToExtern, scope);
		}

		public override int translateExternToIntern(StringBuilder s, Scope scope) {
			return evaluate(s, "extern", externToIntern, scope);
		}

		/// <summary>
		/// The input is bound in a new VariableScope over scope. A ValueNull result empties s,
		/// while any other non-string result is logged and s keeps its input. The return value is
		/// -1 in every case.
		/// </summary>
		private int evaluate(StringBuilder s, string nameInScope, Value expressionToUse, Scope scope) {
			Scope lcscope = new VariableScope(scope);
			lcscope.setValue(nameInScope, new ValueString(s.ToString()), null);
			Value r1 = expressionToUse.evaluate(lcscope, null, typeof(ValueString));
			if (r1 is ValueString) {
				StringUtil.replace(s, ((ValueString)r1).getVal());
			} else if (r1 is ValueNull) {
				StringUtil.replace(s, "");
			} else {
				logger.Error("Error translating " + s + ": " + r1);
			}
			return -1;
		}

		public string Extern {
			set {
				setExtern(value);
			}
		}

		public string Intern {
			set {
				setIntern(value);
			}
		}

	}
}
