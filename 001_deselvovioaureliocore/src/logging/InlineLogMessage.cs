/*
 * Serializable log entry pairing a category with message text that grows in a StringBuilder.
 */
namespace de.selvovio.aurelio.core.logging {
	using System;
	using System.Text;

	[Serializable]
	public class InlineLogMessage {
		private string category;
		private StringBuilder message = new StringBuilder(100);

		public static InlineLogMessage create(string category, string message) {
			InlineLogMessage ret = new InlineLogMessage();
			ret.setCategory(category);
			ret.appendMessage(message);
			return ret;
		}

		/// <summary>
		/// Copies the category and current text into a new builder, so appending to the copy leaves
		/// the source unchanged.
		/// </summary>
		public static InlineLogMessage duplicate(InlineLogMessage i) {
			InlineLogMessage ret = new InlineLogMessage();
			ret.setCategory(i.getCategory());
			ret.appendMessage(i.getMessage());
			return ret;
		}

		/// <summary>
		/// Category, then a space, then the text; a null category yields a leading space.
		/// </summary>
		public override string ToString() {
			return category + " " + message;
		}

		public string getCategory() {
			return category;
		}

		public string Category {
			get {
				return getCategory();
			}
			set{
				setCategory(value);
			}
		}

		public void setCategory(string category) {
			this.category = category;
		}

		public string getMessage() {
			return message.ToString();
		}

		/// <summary>
		/// Read-only: the text can only grow through appendMessage.
		/// </summary>
		public string Message {
			get {
				return getMessage();
			}
		}

		public void appendMessage(string message) {
			this.message.Append(message);
		}
	}
}
