/*
 * Named error message that hands its ID, text and parameters straight to LocalizedErrorMessage.
 */
namespace de.selvovio.aurelio.core.logging {
	using de.selvovio.aurelio.core.util;
	

	public class ErrorMessage : LocalizedErrorMessage {
		public ErrorMessage(string ID, string message, params object[] parameters) : base(ID,message,parameters) {}
	}
}
