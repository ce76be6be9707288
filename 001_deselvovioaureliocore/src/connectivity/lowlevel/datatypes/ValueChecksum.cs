/*
 * String value whose text is computed when it is evaluated: the formula is evaluated as a number
 * in the given scope and formatted with NumberFormatter.formatInt using sFormat. The text stored
 * by the constructor stays empty.
 */
using System;
using log4net;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.datatypes {
	public class ValueChecksum : ValueString {
		private static readonly ILog logger = LogManager.GetLogger(typeof(ValueChecksum));

		private LowLevelProtocolStateMachine lowLevelProtocolStateMachine;
		private Value formula;
		private string sFormat;

		public ValueChecksum(LowLevelProtocolStateMachine lowLevelProtocolStateMachine, Value formula, string sFormat)
			: base("") {
			this.lowLevelProtocolStateMachine = lowLevelProtocolStateMachine;
			this.formula = formula;
			this.sFormat = sFormat;
		}

		/// <summary>
		/// A missing formula gives an empty string. A result that is null or not numeric is logged
		/// and formatted as checksum 0; a numeric result is cast to int first.
		/// </summary>
		public override Value evaluate(Scope scope, Context context, Type preferredReturnType) {
			if (formula == null) {
				return new ValueString("");
			}
			Value result = formula.evaluate(scope, context, typeof(ValueNumeric));
			int checksum;
			if (result == null || !typeof(ValueNumeric).IsAssignableFrom(result.GetType())) {
				logger.Error(new LocalizedErrorMessage("IC-CH-E002", "Could not calculate checksum"));
				checksum = 0;
			} else {
				checksum = (int)((ValueNumeric)result).getVal();
			}
			return new ValueString(NumberFormatter.formatInt(checksum, sFormat));
		}

		/// <summary>
		/// Defers to ValueString.Equals, which compares runtime type and stored text, not the
		/// formula.
		/// </summary>
		public override bool Equals(object obj) {
			return base.Equals(obj);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}
}
