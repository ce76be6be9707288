/*
 * Subtype of LocalizedRuntimeException for aborted workflows, which LocalizedErrorMessage
 * recognises in order to omit its stack trace from message text.
 */
using System;

namespace de.selvovio.aurelio.core.util {
	public class WorkflowAbortedException : LocalizedRuntimeException {
		private const long serialVersionUID = 1L;

		public WorkflowAbortedException(String ID, String message, params Object[] parameters)
			: base(ID, message, parameters) {
		}

		public WorkflowAbortedException(LocalizedErrorMessage localizedMessage)
			: base(localizedMessage) {
		}
	}
}
