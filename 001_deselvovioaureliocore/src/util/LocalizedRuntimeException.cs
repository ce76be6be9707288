/*
 * Exception carrying a LocalizedErrorMessage, whose rendered text serves as both ToString and
 * Message.
 */
using System;

namespace de.selvovio.aurelio.core.util {
	public class LocalizedRuntimeException : Exception {
		private const long serialVersionUID = 1L;
		private LocalizedErrorMessage localizedErrorMessage;

		public LocalizedRuntimeException(String ID, String message, params Object[] parameters) {
			localizedErrorMessage = new LocalizedErrorMessage(ID, message, parameters);
		}

		public LocalizedRuntimeException(LocalizedErrorMessage localizedMessage) {
			localizedErrorMessage = localizedMessage;
		}

		public override String ToString() {
			// Message returns this same text, so both include the ERROR prefix and any stack
			// traces of parameters; the base Exception message is never set.
			return (localizedErrorMessage.ToString());
		}

		public LocalizedErrorMessage getLocalizedErrorMessage() {
			return localizedErrorMessage;
		}

		public LocalizedErrorMessage LocalizedErrorMessage {
			get {
				return this.getLocalizedErrorMessage();
			}
		}

		public override string Message {
			get {
				return ToString();
			}
		}
	}
}
