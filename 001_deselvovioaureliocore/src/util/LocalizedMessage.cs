/*
 * Holds a message ID, a composite format string and its arguments, and renders them with
 * string.Format when converted to text. The error subclass adds an "ERROR id: " prefix and appends
 * the stack trace of each exception argument other than a WorkflowAbortedException.
 */
using System;
using System.Text;
using log4net;
using de.selvovio.aurelio.core.util.reflection;

namespace de.selvovio.aurelio.core.util {
	/// <summary>
	/// Represents a localized and optionally parameterized message.
	/// </summary> 
	public class LocalizedMessage {
		private String id;
		private String message;
		private object[] parameters;

		public LocalizedMessage(String ID, String message, params object[] parameters) {
			id = ID;
			this.message = message;
			// The params array is cloned, so later changes to the caller's array don't alter the
			// message; an explicitly passed null array makes this line throw.
			this.parameters = (object[])parameters.Clone();
		}
		public String getID() {
			return id;
		}
		public String getMessage() {
			return message;
		}
		public object[] getParameters() {
			return parameters;
		}
		public override string ToString() {
			try {
				// E.g. message "File {0} missing" with parameter "a.txt" gives "File a.txt
				// missing"; a placeholder such as {1} with only one parameter is caught and
				// reported in the returned text rather than thrown.
				return string.Format(message, parameters);
			} catch (Exception e1) {
				return "LocalizedMessage: Could not format message '" + message + "': " + e1.Message;
			}
		}
		public string ID {
			get {
				return this.getID();
			}
		}
		public string Message {
			get {
				return this.getMessage();
			}
		}
		public object[] Parameters {
			get {
				return this.getParameters();
			}
		}
	}

	public class LocalizedErrorMessage : LocalizedMessage {
		public LocalizedErrorMessage(String ID, String message, params object[] parameters) : base(ID, message, parameters) {
		}
		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			sb.Append("ERROR " + getID() + ": ");
			sb.Append(base.ToString());
			if (getParameters() != null) {
				foreach (object o in getParameters()) {
					// Each remaining exception's stack trace goes on its own line after the
					// formatted message; aborted workflows are left out.
					if (o is Exception && !(o is WorkflowAbortedException)) {
						sb.Append("\n").Append(((Exception)o).StackTrace);
					}
				}
			}
			return sb.ToString();
		}
	}
}
