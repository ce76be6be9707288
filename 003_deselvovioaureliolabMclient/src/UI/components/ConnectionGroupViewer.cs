/*
 * Shows one connection group as a header, holding the group's translated name and an add button,
 * above a stack of ConnectionViewer children, one per connection. Assigning ConnectionGroup
 * rebuilds the child list and resizes the control to fit it. Minimum and maximum connection counts
 * come from the settings provider returned by AppConfigSettingsProvider.GetInstance, and they
 * decide whether delete, the add button and the add hint appear. Edit and delete requests from the
 * children, and clicks on the add button, are passed on through this control's own events, so the
 * hosting code does the actual work.
 */
using System;
using System.Windows.Forms;
using de.selvovio.aurelio.labM.client.config.model;
using de.selvovio.aurelio.labM.client.settings;

namespace de.selvovio.aurelio.labM.client.UI.components
{
    /// <summary>
    /// Zeigt eine Gruppe von Verbindungen an
    /// </summary>
    public partial class ConnectionGroupViewer : UserControl
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public ConnectionGroupViewer()
        {
            InitializeComponent();

            // These calls run after InitializeComponent, so the translated texts replace the fixed
            // texts set in the designer.
            labelAddConnection.Text = util.I18NDictionary.CurrentI18NDictionary.getI18N("labelAddConnection");
            buttonAddConnection.Text = util.I18NDictionary.CurrentI18NDictionary.getI18N("buttonAddConnection");
        }

        private ConnectionGroup connectionGroup;
        /// <summary>
        /// Setzt und liefert die anzuzeigende Verbindungsgruppe
        /// </summary>
        public ConnectionGroup ConnectionGroup
        {
            get
            {
                return connectionGroup;
            }
            set
            {
                connectionGroup = value;
                // Every assignment rebuilds the view, so the value must not be null, because
                // update reads its Name and Connections at once.
                update();
            }
        }

        private readonly ISettingsProvider _settingsProvider = AppConfigSettingsProvider.GetInstance();

        /// <summary>
        /// Update des Controls in Abhängigkeit von der ausgewählten ConnectionGroup
        /// </summary>
        private void update()
        {          
            // The group's Name is used as a translation key rather than shown directly.
            labelConnectionGroupName.Text = util.I18NDictionary.CurrentI18NDictionary.getI18N(connectionGroup.Name);
            // Clearing first keeps repeated assignments from stacking old viewers next to new
            // ones.
            panelConnections.Controls.Clear();

            /**
             * Die Höhe der Panels (nach unten gelegte) muss auf der Basis der noch zu ziehenden Panels gemacht werden.
             */            
            int controlPanelHeight = 0;
            // ein Verbindung muss mindestens vorhanden sein damit ein löschen möglich ist
            bool useDelete = connectionGroup.Connections.Count > GetMinConnectionsForGroup(ConnectionGroup, _settingsProvider);
            // Delete is offered only when the count exceeds MinConnections. With a minimum of 1
            // and two connections every viewer allows delete; with one connection none does.
            foreach (Connection connection in ConnectionGroup.Connections)
            {
                var cv = new ConnectionViewer()
                             {
                                 AllowEdit = true,
                                 AllowDelete = useDelete,
                                 Connection = connection,
                                 Dock = DockStyle.Top
                             };
                cv.EditConnection += connectionViewer_EditConnection;
                cv.DeleteConnection += connectionViewer_DeleteConnection;
                panelConnections.Controls.Add(cv);
                // panelConnections only fills the content area, so the heights are summed here to
                // size the whole control.
                controlPanelHeight += cv.Height;
            }

            // The footer with the add button shows only while the count is below the maximum. With
            // a maximum of 3 and three connections it is hidden and its height is left out of the
            // sum.
            if(GetMaxConnectionsForGroup(ConnectionGroup,_settingsProvider) > ConnectionGroup.Connections.Count)
            {
                footerPanel.Visible = true;
                controlPanelHeight += footerPanel.Height;
            }
            else
            {
                footerPanel.Visible = false;
            }

            // The hint sits inside the footer, so it appears only while the count is below both
            // the minimum and the maximum.
            if (GetMinConnectionsForGroup(ConnectionGroup,_settingsProvider) > ConnectionGroup.Connections.Count)
            {
                panelAddConnectionRecommended.Visible = true;
            }
            else
            {
                panelAddConnectionRecommended.Visible = false;
            }


            // If each viewer is 40 pixels high, two viewers plus a 39-pixel footer, a 41-pixel
            // header and padding of 0 and 15 give 80+39+41+0+15 = 175.
            this.Height = controlPanelHeight + headerPanel.Height + Padding.Top + Padding.Bottom;
        }

        private static int GetMaxConnectionsForGroup(ConnectionGroup connectionGroup, ISettingsProvider settingsProvider)
        {
            // Only Kind "host" uses MaxConnectionsHost, and every other kind falls back to
            // MaxConnectionsDefault.
            if(connectionGroup.Kind.Equals("host"))
            {
                return settingsProvider.GetSetting<int>("MaxConnectionsHost");
            }

            return settingsProvider.GetSetting<int>("MaxConnectionsDefault");
        }

        private static int GetMinConnectionsForGroup(ConnectionGroup connectionGroup, ISettingsProvider settingsProvider)
        {
            // The group argument is not consulted, so one MinConnections value applies to every
            // group.
            return settingsProvider.GetSetting<int>("MinConnections");
        }

        #region class event EditConnection
        /// <summary>
        /// Event, sobald eine Verbidung editiert werden soll
        /// </summary>
        public delegate void EditConnectionHandler(object sender, Connection connection);
        public event EditConnectionHandler EditConnection;

        private void connectionViewer_EditConnection(object sender, Connection connection)
        {
            // The event is raised without a null check, so a handler must be attached before any
            // viewer requests an edit. The child viewer is passed on as sender.
            EditConnection(sender, connection);
        }
        #endregion

        #region class event AddConnection
        /// <summary>
        /// Event, sobald eine Verbindung angelegt werden soll
        /// </summary>
        public delegate void AddConnectionHandler(object sender, ConnectionGroup connectionGroup);
        public event AddConnectionHandler AddConnection;

        private void buttonAddConnection_Click(object sender, EventArgs e)
        {
            // The whole group is passed rather than a connection, so the handler knows where to
            // add. Here the sender is the button.
            AddConnection(sender, ConnectionGroup);
        }
        #endregion

        #region class event DeleteConnection
        /// <summary>
        /// Event, sobald eine Verbindung gelöscht werden soll
        /// </summary>
        public delegate void DeleteConnectionHandler(object sender, Connection connection);
        public event DeleteConnectionHandler DeleteConnection;

        private void connectionViewer_DeleteConnection(object sender, Connection connection)
        {
            // This is forwarded the same way as an edit, so a handler must be attached here too.
            DeleteConnection(sender, connection);
        }
        #endregion
    }
}
