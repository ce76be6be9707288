using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using de.selvovio.aurelio.labM.client.config.model;
using de.selvovio.aurelio.labM.client.config.util;
using de.selvovio.aurelio.labM.client.settings;
using de.selvovio.aurelio.labM.client.UI.components;
using de.selvovio.aurelio.labM.client.UI.pages.config;
using de.selvovio.aurelio.labM.client.util;

namespace de.selvovio.aurelio.labM.client
{
	/// <summary>
	/// Starts the client: translations, style sheet, protocol definitions and the startup file
	/// named by the settings, shown in a main window whose first page lists the connection groups.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			ISettingsProvider settings = AppConfigSettingsProvider.GetInstance();
			Application.EnableVisualStyles();
			Application.Run(CreateMainForm(path(settings, "StartupFile"), path(settings, "ProtocolDirectory"),
				path(settings, "I18NFile"), path(settings, "StyleSheetFile")));
		}

		/// <summary>
		/// A relative path in the settings is taken from the client's folder.
		/// </summary>
		private static string path(ISettingsProvider settings, string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings.GetSetting<string>(name));
		}

		/// <summary>
		/// Loads the translations and the style sheet (every control reads them in its constructor),
		/// the protocols and the startup file, and builds the main window on the first page.
		/// </summary>
		public static Form CreateMainForm(string startupFile, string protocolDirectory, string i18nFile, string styleSheetFile)
		{
			using (StreamReader reader = new StreamReader(i18nFile))
			{
				I18NDictionary.CurrentI18NDictionary = I18NDictionary.Load(reader);
			}
			StyleSheetManager.CurrentStyleSheet = StyleSheet.Load(styleSheetFile);
			ProtocolDictionary protocolDictionary = LoadProtocols(protocolDirectory);
			Configuration configuration = StartupXmlImporterExporter.import(startupFile, protocolDictionary);

			Form form = new Form();
			form.Text = I18NDictionary.CurrentI18NDictionary.getI18N("mainWindow");
			form.ClientSize = new Size(760, 700);
			PageNavigationView pageNavigationView = new PageNavigationView();
			pageNavigationView.Dock = DockStyle.Fill;
			form.Controls.Add(pageNavigationView);
			form.FormClosing += delegate(object sender, FormClosingEventArgs e)
			{
				e.Cancel = !pageNavigationView.CanClose;
			};
			pageNavigationView.NavigateTo(new ConnectionGroupsPage(), configuration, protocolDictionary, startupFile);
			return form;
		}

		/// <summary>
		/// Every protocol file (*.xml) and protocol assembly (*.dll) of the folder, in name order.
		/// </summary>
		public static ProtocolDictionary LoadProtocols(string protocolDirectory)
		{
			ProtocolDictionary protocolDictionary = new ProtocolDictionary();
			string[] files = Directory.GetFiles(protocolDirectory, "*.xml");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				protocolDictionary.Add(XMLProtocolImporter.import(file));
			}
			files = Directory.GetFiles(protocolDirectory, "*.dll");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				foreach (Protocol protocol in AssemblyProtocolImporter.import(file))
				{
					protocolDictionary.Add(protocol);
				}
			}
			return protocolDictionary;
		}
	}
}
