using System.Drawing;
using System.Windows.Forms;

namespace de.selvovio.aurelio.labM.client.cs.de.selvovio.aurelio.labM.client.UI.components
{
    /// <summary>
    /// Tab control whose tab headers don't show: the selected page covers the whole control, so
    /// the program switches pages through SelectedTab and the user cannot.
    /// </summary>
    public class HiddenTabsControl : TabControl
    {
        /// <summary>
        /// The pages are laid out in this rectangle; the whole client area leaves no room for the
        /// header row.
        /// </summary>
        public override Rectangle DisplayRectangle
        {
            get { return ClientRectangle; }
        }
    }
}
