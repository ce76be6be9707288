using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace de.selvovio.aurelio.labM.client.UI.components
{
	/// <summary>
	/// Applies the client's stylesheet to the controls of a form or control. The designer code
	/// calls SetStyle between BeginInit and EndInit; the styles are applied at EndInit, after the
	/// designer has set its own values, so a style wins over them.
	/// </summary>
	public class StyleSheetManager : Component, ISupportInitialize
	{
		/// <summary>
		/// The stylesheet the client loaded at start; while it is null no style is applied.
		/// </summary>
		public static StyleSheet CurrentStyleSheet;

		private readonly List<KeyValuePair<Control, string>> pending = new List<KeyValuePair<Control, string>>();
		private bool initializing;

		public StyleSheetManager()
		{
		}

		public StyleSheetManager(IContainer container)
		{
			container.Add(this);
		}

		/// <summary>
		/// Gives the control the style of that name; "" means no style. Outside BeginInit/EndInit
		/// the style is applied at once.
		/// </summary>
		public void SetStyle(Control control, string styleName)
		{
			if (initializing)
			{
				pending.Add(new KeyValuePair<Control, string>(control, styleName));
			}
			else
			{
				apply(control, styleName);
			}
		}

		public void BeginInit()
		{
			initializing = true;
		}

		public void EndInit()
		{
			initializing = false;
			foreach (KeyValuePair<Control, string> entry in pending)
			{
				apply(entry.Key, entry.Value);
			}
			pending.Clear();
		}

		private static void apply(Control control, string styleName)
		{
			if (CurrentStyleSheet != null)
			{
				CurrentStyleSheet.ApplyStyle(control, styleName);
			}
		}
	}
}
