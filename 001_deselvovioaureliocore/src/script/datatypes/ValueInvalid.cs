/*
 * Represents a failed evaluation as a value that carries a message template, a severity and
 * optional arguments, so errors travel through the script engine like ordinary values; evaluating
 * it returns itself.
 */
namespace de.selvovio.aurelio.core.script.datatypes {
	using Scope = de.selvovio.aurelio.core.script.Scope;
	using Context = de.selvovio.aurelio.core.script.Context;

	public class ValueInvalid : Value {
		private string errorMessage = "";
		private int severity = SEV_ERROR;
		private System.Collections.Generic.IList<object> arguments = new System.Collections.Generic.List<object>();

		public ValueInvalid(string errorMessage) {
			this.errorMessage = errorMessage;
		}

		public ValueInvalid(Location location, int severity, string errorMessage) : base(location) {
			this.severity = severity;
			this.errorMessage = errorMessage;
		}

		public ValueInvalid(Location location, int severity, string errorMessage, params object[] arguments) : base(location) {
			this.severity = severity;
			this.errorMessage = errorMessage;
			for (int n = 0; n < arguments.Length; n++) {
				this.arguments.Add(arguments[n]);
			}
		}

		public const int SEV_ERROR = 1;

		/// <summary>
		/// Starts with "ERROR:" for SEV_ERROR and "WARNING:" for any other severity. The 1-based
		/// placeholders {1}, {2}, ... are then replaced with each argument's ToString. If that
		/// throws, the exception text is appended instead. The location comes last when present.
		/// </summary>
		public override string ToString() {
			string s = "";
			if (severity == SEV_ERROR) {
				s = s + "ERROR:";
			} else {
				s = s + "WARNING:";
			}
			s = s + " ";

			string resultErrorMessage = errorMessage;
			int n = 1;
			foreach (object argument in arguments) {
				try {
					resultErrorMessage = resultErrorMessage.Replace("{" + n + "}", argument.ToString());
				} catch (System.Exception e) {
					resultErrorMessage = resultErrorMessage + e.ToString();
				}
				n++;
			}

			s += resultErrorMessage;
			s += " ";

			if (location != null) {
				s += location.ToString();
			}
			return s;
		}

		public override Value evaluate(Scope scope, Context context, System.Type preferredReturnType) {
			return this;
		}

		/// <summary>
		/// Hashing and equality use only the message and severity. Arguments and location play no
		/// part, so two errors with the same template but different arguments are equal.
		/// </summary>
		public override int GetHashCode() {
			const int prime = 31;
			int result = 1;
			result = prime * result + ((errorMessage == null) ? 0 : errorMessage.GetHashCode());
			result = prime * result + severity;
			return result;
		}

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
			ValueInvalid other = (ValueInvalid) obj;
			if (errorMessage == null) {
				if (other.errorMessage != null) {
					return false;
				}
			} else if (!errorMessage.Equals(other.errorMessage)) {
				return false;
			}
			if (severity != other.severity) {
				return false;
			}
			return true;
		}
	}

}
