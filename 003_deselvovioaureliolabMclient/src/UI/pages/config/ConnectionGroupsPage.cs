using System.Windows.Forms;
using de.selvovio.aurelio.labM.client.config.model;
using de.selvovio.aurelio.labM.client.config.util;
using de.selvovio.aurelio.labM.client.UI.components;

namespace de.selvovio.aurelio.labM.client.UI.pages.config
{
	/// <summary>
	/// The client's first page: one ConnectionGroupViewer per connection group of the
	/// configuration. Adding and editing open the ConnectionConfigurationPage; each change is
	/// saved to the startup file. Parameters[0] is the configuration, [1] the protocol dictionary
	/// and [2] the startup file's name.
	/// </summary>
	public class ConnectionGroupsPage : Page
	{
		private Configuration configuration;
		private ProtocolDictionary protocolDictionary;
		private string startupFile;

		public ConnectionGroupsPage()
		{
			AutoScroll = true;
		}

		/// <summary>
		/// Runs on the first navigation and again on the way back from the connection page, so
		/// the viewers show the connections as they are now.
		/// </summary>
		public override bool OnActivatePage()
		{
			configuration = (Configuration)Parameters[0];
			protocolDictionary = (ProtocolDictionary)Parameters[1];
			startupFile = (string)Parameters[2];

			Controls.Clear();
			// Docked to the top, the control added last sits topmost, so the groups are added
			// from the last one on.
			for (int i = configuration.ConnectionGroups.Count - 1; i >= 0; i--)
			{
				ConnectionGroupViewer viewer = new ConnectionGroupViewer();
				viewer.Dock = DockStyle.Top;
				viewer.ConnectionGroup = configuration.ConnectionGroups[i];
				viewer.AddConnection += addConnection;
				viewer.EditConnection += editConnection;
				viewer.DeleteConnection += deleteConnection;
				Controls.Add(viewer);
			}
			return true;
		}

		/// <summary>
		/// The new connection joins its group only when the page is left with OK.
		/// </summary>
		private void addConnection(object sender, ConnectionGroup connectionGroup)
		{
			Connection connection = new Connection();
			connection.TalkingTo = connectionGroup.Kind.Equals("host") ? Connection.ConnectionMode.Host : Connection.ConnectionMode.Instrument;
			openConnectionPage(connection, connectionGroup, true);
		}

		private void editConnection(object sender, Connection connection)
		{
			openConnectionPage(connection, connection.ConnectionGroup, false);
		}

		private void deleteConnection(object sender, Connection connection)
		{
			connection.ConnectionGroup.Connections.Remove(connection);
			save();
			OnActivatePage();
		}

		private void openConnectionPage(Connection connection, ConnectionGroup connectionGroup, bool isNew)
		{
			PageFunction pageFunction = new PageFunction(typeof(ConnectionConfigurationPage));
			pageFunction.OnAfterDeactivatePage += delegate(Page page, bool isCancelled)
			{
				if (isCancelled)
				{
					return;
				}
				if (isNew)
				{
					connectionGroup.Connections.Add(connection);
					connection.ConnectionGroup = connectionGroup;
				}
				save();
			};
			PageNavigationView.NavigateTo(pageFunction, connection, protocolDictionary, connectionGroup.Kind);
		}

		private void save()
		{
			StartupXmlImporterExporter.export(configuration, startupFile);
		}
	}
}
