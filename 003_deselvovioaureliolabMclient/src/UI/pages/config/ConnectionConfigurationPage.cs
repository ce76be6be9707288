/*
 * Lets the user edit one Connection on a WinForms page: pick a protocol model, then a device kind
 * from those the protocol supports, then the settings for that device and the protocol's public
 * parameters. OnActivatePage sets Connection, then ConnectionKind, then ProtocolDictionary. Only
 * the dictionary setter sees all three, fills the protocol list and starts the refresh chain.
 * selectProtocol_SelectionChangeCommitted rebuilds the parameter editors and the device list, then
 * calls selectDevice_SelectionChangeCommitted, which shows the matching settings tab and fills its
 * controls. The edit handlers write straight into Connection.Device. The OK command validates,
 * stores the handshake choice, flushes the parameter editors and navigates back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using de.selvovio.aurelio.labM.client.config.model;
using de.selvovio.aurelio.labM.client.util;
using de.selvovio.aurelio.labM.client.UI.components;
using de.selvovio.aurelio.labM.client.config.util;
using System.Collections.Generic;
using de.selvovio.aurelio.labM.client.cs.de.selvovio.aurelio.labM.client.UI.components;

namespace de.selvovio.aurelio.labM.client.UI.pages.config
{
	/// <summary>
	/// Page whose controls are laid out by InitializeComponent and kept in step with the Connection
	/// object by the event handlers below.
	/// </summary>
	public class ConnectionConfigurationPage : Page
	{
		/// <summary>
		/// Filter passed to GetModelsByKind when the protocol list is built. It is set only when a
		/// third activation parameter is given; otherwise it stays null.
		/// </summary>
		public string ConnectionKind
		{
			get; set;
		}

		

		/// <summary>
		/// Every read of this property shows a message box and returns false, so the page can only
		/// be left through the OK or Cancel commands added in the Connection setter.
		/// </summary>
		public override Boolean CanClose {
			get {
				MessageBox.Show(I18NDictionary.CurrentI18NDictionary.getI18N("complete page"),"", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
		}//dont allow to leave via back button


		/// <summary>
		/// Expects Parameters[0] to be the Connection and Parameters[1] the ProtocolDictionary,
		/// with an optional string kind in Parameters[2]. The dictionary is assigned last so its
		/// setter can use both the connection and the kind.
		/// </summary>
		public override bool OnActivatePage ()
		{
			Connection = (Connection)Parameters[0];
			if (Parameters.Length > 2) {
				ConnectionKind = (string)Parameters[2];
			}
			ProtocolDictionary = (ProtocolDictionary)Parameters[1];
			return true;
		}


		private Connection connection;

		/// <summary>
		/// Assigning a connection refreshes the UI only when a dictionary is already present. Each
		/// assignment also adds an OK command to the navigation view.
		/// </summary>
		public Connection Connection {
			get { return connection; }

			set {
				connection = value;

				// UI aus Daten aktualisieren
				if (connection != null && protocolDictionary != null)
				{
					updateComboboxSelection(selectProtocol, Connection.Model);
					selectProtocol_SelectionChangeCommitted(null, null);
				}

				// A Cancel command is offered only while the connection has no protocol yet.
				if (connection == null || connection.Protocol == null) {
					this.PageNavigationView.AddCommand (I18NDictionary.CurrentI18NDictionary.getI18N ("cancel"), this.buttonCancel_Click);
				}
				this.PageNavigationView.AddCommand (I18NDictionary.CurrentI18NDictionary.getI18N ("ok"), this.buttonOK_Click);
			}
		}

		private ProtocolDictionary protocolDictionary;

		/// <summary>
		/// Assigning the dictionary rebuilds the protocol list, then restores the connection's
		/// model if a connection is present.
		/// </summary>
		public ProtocolDictionary ProtocolDictionary {
			get { return protocolDictionary; }

			set {
				protocolDictionary = value;

				// UI aus Daten aktualisieren
				if (protocolDictionary != null) {
					// The list shows the models for ConnectionKind by their "FullDescription". The
					// flag passed is true when the connection or its protocol is missing.
					selectProtocol.DataSource = new TranslatedList<Model> (protocolDictionary.GetModelsByKind (this.ConnectionKind),
						"FullDescription", Connection == null || Connection.Protocol == null);
					// Starts on the first entry; updateComboboxSelection below may move the
					// selection to the connection's own model.
					selectProtocol.SelectedIndex = 0;
				} 

				if (connection != null && protocolDictionary != null)
				{
					updateComboboxSelection(selectProtocol, Connection.Model);
					// Called directly with null arguments because setting the selection in code
					// does not raise SelectionChangeCommitted.
					selectProtocol_SelectionChangeCommitted(null, null);
				}
			}
		}

		#region Von WinForms-Designer generierter Code
		/// <summary>
		/// After the designer layout is built, the German designer texts on headings, field labels
		/// and choose buttons are replaced with I18N lookups. The sub labels of the single fields
		/// keep their designer values.
		/// </summary>
		public ConnectionConfigurationPage()
		{
			// Initialisierungskommandos und Zuweisungen nach InitializeComponent.

			InitializeComponent();
            mainLabelProtocol.Text = I18NDictionary.CurrentI18NDictionary.getI18N("mainLabelProtocol");
            subLabelProtocol.Text = I18NDictionary.CurrentI18NDictionary.getI18N("subLabelProtocol");

            mainLabelDevice.Text = I18NDictionary.CurrentI18NDictionary.getI18N("mainLabelDevice");
            subLabelDevice.Text = I18NDictionary.CurrentI18NDictionary.getI18N("subLabelDevice");

            mainLabelAdvanced.Text = I18NDictionary.CurrentI18NDictionary.getI18N("mainLabelAdvanced");
            subLabelAdvanced.Text = I18NDictionary.CurrentI18NDictionary.getI18N("subLabelAdvanced");

            labelInterface.Text = I18NDictionary.CurrentI18NDictionary.getI18N("labelInterface");
            labelBaudRate.Text = I18NDictionary.CurrentI18NDictionary.getI18N("labelBaudRate");
            labelDatabits.Text = I18NDictionary.CurrentI18NDictionary.getI18N("labelDatabits");
            labelParity.Text = I18NDictionary.CurrentI18NDictionary.getI18N("labelParity");
            labelStopbits.Text = I18NDictionary.CurrentI18NDictionary.getI18N("labelStopbits");
            labelHanshake.Text = I18NDictionary.CurrentI18NDictionary.getI18N("labelHanshake");

            labelExportFolder.Text = I18NDictionary.CurrentI18NDictionary.getI18N("labelExportFolder");
            labelExportFile.Text = I18NDictionary.CurrentI18NDictionary.getI18N("labelExportFile");
            labelImportFolder.Text = I18NDictionary.CurrentI18NDictionary.getI18N("labelImportFolder");
            labelImportFile.Text = I18NDictionary.CurrentI18NDictionary.getI18N("labelImportFile");

            labelSocketPort.Text = I18NDictionary.CurrentI18NDictionary.getI18N("labelSocketPort");
            labelSocketMode.Text = I18NDictionary.CurrentI18NDictionary.getI18N("labelSocketMode");
            labelNameIP.Text = I18NDictionary.CurrentI18NDictionary.getI18N("labelNameIP");

            chooseWriteFilePath.Text = I18NDictionary.CurrentI18NDictionary.getI18N("choose");
            chooseWriteFileName.Text = I18NDictionary.CurrentI18NDictionary.getI18N("choose");
            chooseReadFilePath.Text = I18NDictionary.CurrentI18NDictionary.getI18N("choose");
            chooseReadFileName.Text = I18NDictionary.CurrentI18NDictionary.getI18N("choose");

        }

        /// <summary>
        /// Disposes the designer container, which owns styleSheetManager and errorProvider, before
        /// the base control is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds three sections stacked from the top: protocol, device and advanced. Each uses the
        /// same outer, inner, label and content panel pattern, styled through styleSheetManager.
        /// The device section holds a HiddenTabsControl with serial, file, socket and none pages,
        /// which the code switches between. Rows inside a page are added bottom-first, because
        /// later-added docked controls are laid out first and end up on top.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.outerPanelProtocol = new Panel();
            this.innerPanel = new Panel();
            this.contentPanel = new Panel();
            this.selectProtocol = new ComboBox();
            this.labelPanel = new Panel();
            this.subLabelProtocol = new Label();
            this.mainLabelProtocol = new Label();
            this.outerPanelDevice = new Panel();
            this.panelConnection = new Panel();
            this.panel3 = new Panel();
            this.tabControlDevices = new HiddenTabsControl();
            this.tabPageSerial = new TabPage();
            this.panel35 = new Panel();
            this.panel36 = new Panel();
            this.panel37 = new Panel();
            this.multiselectSerialHandshake = new CheckedListBox();
            this.panel38 = new Panel();
            this.label15 = new Label();
            this.labelHanshake = new Label();
            this.panel31 = new Panel();
            this.panel32 = new Panel();
            this.panel33 = new Panel();
            this.selectSerialStopBits = new ComboBox();
            this.panel34 = new Panel();
            this.label13 = new Label();
            this.labelStopbits = new Label();
            this.panel27 = new Panel();
            this.panel28 = new Panel();
            this.panel29 = new Panel();
            this.selectSerialParity = new ComboBox();
            this.panel30 = new Panel();
            this.label11 = new Label();
            this.labelParity = new Label();
            this.panel23 = new Panel();
            this.panel24 = new Panel();
            this.panel25 = new Panel();
            this.selectSerialDataBits = new ComboBox();
            this.panel26 = new Panel();
            this.label9 = new Label();
            this.labelDatabits = new Label();
            this.panel19 = new Panel();
            this.panel20 = new Panel();
            this.panel21 = new Panel();
            this.selectSerialBaudRate = new ComboBox();
            this.panel22 = new Panel();
            this.label7 = new Label();
            this.labelBaudRate = new Label();
            this.panel15 = new Panel();
            this.panel16 = new Panel();
            this.panel17 = new Panel();
            this.selectSerialPort = new ComboBox();
            this.panel18 = new Panel();
            this.label5 = new Label();
            this.labelInterface = new Label();
            this.tabPageFile = new TabPage();
            this.outerPanelReadFileName = new Panel();
            this.panel39 = new Panel();
            this.panel43 = new Panel();
            this.chooseReadFileName = new Button();
            this.editReadFileName = new TextBox();
            this.panel44 = new Panel();
            this.label19 = new Label();
            this.labelImportFile = new Label();
            this.outerPanelReadFilePath = new Panel();
            this.panel12 = new Panel();
            this.panel13 = new Panel();
            this.chooseReadFilePath = new Button();
            this.editReadFilePath = new TextBox();
            this.panel14 = new Panel();
            this.label3 = new Label();
            this.labelImportFolder = new Label();
            this.outerPanelWriteFileName = new Panel();
            this.panel40 = new Panel();
            this.panel41 = new Panel();
            this.chooseWriteFileName = new Button();
            this.editWriteFileName = new TextBox();
            this.panel42 = new Panel();
            this.label17 = new Label();
            this.labelExportFile = new Label();
            this.outerPanelWriteFilePath = new Panel();
            this.panel9 = new Panel();
            this.panel10 = new Panel();
            this.chooseWriteFilePath = new Button();
            this.editWriteFilePath = new TextBox();
            this.panel11 = new Panel();
            this.label1 = new Label();
            this.labelExportFolder = new Label();
            this.tabPageSocket = new TabPage();
            this.outerPanelSocketIP = new Panel();
            this.panel53 = new Panel();
            this.panel54 = new Panel();
            this.editSocketIP = new TextBox();
            this.panel55 = new Panel();
            this.label25 = new Label();
            this.labelNameIP = new Label();
            this.outerPanelSocketMode = new Panel();
            this.panel49 = new Panel();
            this.panel50 = new Panel();
            this.selectSocketMode = new ComboBox();
            this.panel51 = new Panel();
            this.label23 = new Label();
            this.labelSocketMode = new Label();
            this.outerPanelSocketPort = new Panel();
            this.panel45 = new Panel();
            this.panel46 = new Panel();
            this.editSocketPort = new ComboBox();
            this.panel47 = new Panel();
            this.label21 = new Label();
            this.labelSocketPort = new Label();
            this.tabPageDeviceNone = new TabPage();
            this.panel1 = new Panel();
            this.selectDevice = new ComboBox();
            this.panel4 = new Panel();
            this.subLabelDevice = new Label();
            this.mainLabelDevice = new Label();
            this.outerPanelAdvanced = new Panel();
            this.panelExtendedSettings = new Panel();
            this.panel7 = new Panel();
            this.panel8 = new Panel();
            this.subLabelAdvanced = new Label();
            this.mainLabelAdvanced = new Label();
            this.styleSheetManager = new StyleSheetManager(this.components);
            this.errorProvider = new ErrorProvider(this.components);
            this.outerPanelProtocol.SuspendLayout();
            this.innerPanel.SuspendLayout();
            this.contentPanel.SuspendLayout();
            this.labelPanel.SuspendLayout();
            this.outerPanelDevice.SuspendLayout();
            this.panelConnection.SuspendLayout();
            this.panel3.SuspendLayout();
            this.tabControlDevices.SuspendLayout();
            this.tabPageSerial.SuspendLayout();
            this.panel35.SuspendLayout();
            this.panel36.SuspendLayout();
            this.panel37.SuspendLayout();
            this.panel38.SuspendLayout();
            this.panel31.SuspendLayout();
            this.panel32.SuspendLayout();
            this.panel33.SuspendLayout();
            this.panel34.SuspendLayout();
            this.panel27.SuspendLayout();
            this.panel28.SuspendLayout();
            this.panel29.SuspendLayout();
            this.panel30.SuspendLayout();
            this.panel23.SuspendLayout();
            this.panel24.SuspendLayout();
            this.panel25.SuspendLayout();
            this.panel26.SuspendLayout();
            this.panel19.SuspendLayout();
            this.panel20.SuspendLayout();
            this.panel21.SuspendLayout();
            this.panel22.SuspendLayout();
            this.panel15.SuspendLayout();
            this.panel16.SuspendLayout();
            this.panel17.SuspendLayout();
            this.panel18.SuspendLayout();
            this.tabPageFile.SuspendLayout();
            this.outerPanelReadFileName.SuspendLayout();
            this.panel39.SuspendLayout();
            this.panel43.SuspendLayout();
            this.panel44.SuspendLayout();
            this.outerPanelReadFilePath.SuspendLayout();
            this.panel12.SuspendLayout();
            this.panel13.SuspendLayout();
            this.panel14.SuspendLayout();
            this.outerPanelWriteFileName.SuspendLayout();
            this.panel40.SuspendLayout();
            this.panel41.SuspendLayout();
            this.panel42.SuspendLayout();
            this.outerPanelWriteFilePath.SuspendLayout();
            this.panel9.SuspendLayout();
            this.panel10.SuspendLayout();
            this.panel11.SuspendLayout();
            this.tabPageSocket.SuspendLayout();
            this.outerPanelSocketIP.SuspendLayout();
            this.panel53.SuspendLayout();
            this.panel54.SuspendLayout();
            this.panel55.SuspendLayout();
            this.outerPanelSocketMode.SuspendLayout();
            this.panel49.SuspendLayout();
            this.panel50.SuspendLayout();
            this.panel51.SuspendLayout();
            this.outerPanelSocketPort.SuspendLayout();
            this.panel45.SuspendLayout();
            this.panel46.SuspendLayout();
            this.panel47.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.outerPanelAdvanced.SuspendLayout();
            this.panelExtendedSettings.SuspendLayout();
            this.panel8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.styleSheetManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // outerPanelProtocol
            // 
            this.outerPanelProtocol.Controls.Add(this.innerPanel);
            this.outerPanelProtocol.Dock = DockStyle.Top;
            this.outerPanelProtocol.Location = new Point(0, 0);
            this.outerPanelProtocol.Name = "outerPanelProtocol";
            this.outerPanelProtocol.Padding = new Padding(2);
            this.outerPanelProtocol.Size = new Size(699, 65);
            this.styleSheetManager.SetStyle(this.outerPanelProtocol, "outerPanel");
            this.outerPanelProtocol.TabIndex = 1;
            // 
            // innerPanel
            // 
            this.innerPanel.AutoSize = true;
            this.innerPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.innerPanel.BackColor = Color.WhiteSmoke;
            this.innerPanel.Controls.Add(this.contentPanel);
            this.innerPanel.Controls.Add(this.labelPanel);
            this.innerPanel.Dock = DockStyle.Fill;
            this.innerPanel.Location = new Point(2, 2);
            this.innerPanel.Name = "innerPanel";
            this.innerPanel.Padding = new Padding(2);
            this.innerPanel.Size = new Size(695, 61);
            this.styleSheetManager.SetStyle(this.innerPanel, "innerPanel");
            this.innerPanel.TabIndex = 0;
            // 
            // contentPanel
            // 
            this.contentPanel.BackColor = Color.White;
            this.contentPanel.Controls.Add(this.selectProtocol);
            this.contentPanel.Dock = DockStyle.Fill;
            this.contentPanel.Location = new Point(179, 2);
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.Padding = new Padding(5);
            this.contentPanel.Size = new Size(514, 57);
            this.styleSheetManager.SetStyle(this.contentPanel, "contentPanel");
            this.contentPanel.TabIndex = 1;
            // 
            // selectProtocol
            // 
            this.selectProtocol.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.selectProtocol.DisplayMember = "Label";
            this.selectProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
            this.selectProtocol.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.selectProtocol.FormattingEnabled = true;
            this.selectProtocol.Location = new Point(10, 15);
            this.selectProtocol.Name = "selectProtocol";
            this.selectProtocol.Size = new Size(480, 28);
            this.styleSheetManager.SetStyle(this.selectProtocol, "");
            this.selectProtocol.TabIndex = 0;
            this.selectProtocol.ValueMember = "Item";
            this.selectProtocol.SelectionChangeCommitted += new EventHandler(this.selectProtocol_SelectionChangeCommitted);
            // 
            // labelPanel
            // 
            this.labelPanel.BackColor = Color.Transparent;
            this.labelPanel.Controls.Add(this.subLabelProtocol);
            this.labelPanel.Controls.Add(this.mainLabelProtocol);
            this.labelPanel.Dock = DockStyle.Left;
            this.labelPanel.Location = new Point(2, 2);
            this.labelPanel.Name = "labelPanel";
            this.labelPanel.Padding = new Padding(5);
            this.labelPanel.Size = new Size(177, 57);
            this.styleSheetManager.SetStyle(this.labelPanel, "labelPanel");
            this.labelPanel.TabIndex = 0;
            // 
            // subLabelProtocol
            // 
            this.subLabelProtocol.Dock = DockStyle.Fill;
            this.subLabelProtocol.Location = new Point(5, 25);
            this.subLabelProtocol.Name = "subLabelProtocol";
            this.subLabelProtocol.Size = new Size(167, 27);
            this.styleSheetManager.SetStyle(this.subLabelProtocol, "subLabel");
            this.subLabelProtocol.TabIndex = 1;
            this.subLabelProtocol.Text = "Wählen Sie eines der unterstützen Protokolle aus";
            // 
            // mainLabelProtocol
            // 
            this.mainLabelProtocol.Dock = DockStyle.Top;
            this.mainLabelProtocol.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mainLabelProtocol.Location = new Point(5, 5);
            this.mainLabelProtocol.Name = "mainLabelProtocol";
            this.mainLabelProtocol.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.mainLabelProtocol, "mainLabel");
            this.mainLabelProtocol.TabIndex = 0;
            this.mainLabelProtocol.Text = "Protokoll";
            // 
            // outerPanelDevice
            // 
            this.outerPanelDevice.Controls.Add(this.panelConnection);
            this.outerPanelDevice.Dock = DockStyle.Top;
            this.outerPanelDevice.Location = new Point(0, 65);
            this.outerPanelDevice.Name = "outerPanelDevice";
            this.outerPanelDevice.Padding = new Padding(2);
            this.outerPanelDevice.Size = new Size(699, 383);
            this.styleSheetManager.SetStyle(this.outerPanelDevice, "outerPanel");
            this.outerPanelDevice.TabIndex = 2;
            // 
            // panelConnection
            // 
            this.panelConnection.AutoSize = true;
            this.panelConnection.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panelConnection.BackColor = Color.WhiteSmoke;
            this.panelConnection.Controls.Add(this.panel3);
            this.panelConnection.Controls.Add(this.panel4);
            this.panelConnection.Dock = DockStyle.Fill;
            this.panelConnection.Location = new Point(2, 2);
            this.panelConnection.Name = "panelConnection";
            this.panelConnection.Padding = new Padding(2);
            this.panelConnection.Size = new Size(695, 379);
            this.styleSheetManager.SetStyle(this.panelConnection, "innerPanel");
            this.panelConnection.TabIndex = 0;
            // 
            // panel3
            // 
            this.panel3.BackColor = Color.White;
            this.panel3.Controls.Add(this.tabControlDevices);
            this.panel3.Controls.Add(this.panel1);
            this.panel3.Dock = DockStyle.Fill;
            this.panel3.Location = new Point(179, 2);
            this.panel3.Name = "panel3";
            this.panel3.Padding = new Padding(5);
            this.panel3.Size = new Size(514, 375);
            this.styleSheetManager.SetStyle(this.panel3, "contentPanel");
            this.panel3.TabIndex = 1;
            // 
            // tabControlDevices
            // 
            this.tabControlDevices.Controls.Add(this.tabPageSerial);
            this.tabControlDevices.Controls.Add(this.tabPageFile);
            this.tabControlDevices.Controls.Add(this.tabPageSocket);
            this.tabControlDevices.Controls.Add(this.tabPageDeviceNone);
            this.tabControlDevices.Dock = DockStyle.Fill;
            this.tabControlDevices.Location = new Point(5, 45);
            this.tabControlDevices.Name = "tabControlDevices";
            this.tabControlDevices.SelectedIndex = 0;
            this.tabControlDevices.Size = new Size(504, 325);
            this.styleSheetManager.SetStyle(this.tabControlDevices, "");
            this.tabControlDevices.TabIndex = 2;
            // 
            // tabPageSerial
            // 
            this.tabPageSerial.Controls.Add(this.panel35);
            this.tabPageSerial.Controls.Add(this.panel31);
            this.tabPageSerial.Controls.Add(this.panel27);
            this.tabPageSerial.Controls.Add(this.panel23);
            this.tabPageSerial.Controls.Add(this.panel19);
            this.tabPageSerial.Controls.Add(this.panel15);
            this.tabPageSerial.Location = new Point(4, 22);
            this.tabPageSerial.Name = "tabPageSerial";
            this.tabPageSerial.Padding = new Padding(10);
            this.tabPageSerial.Size = new Size(496, 299);
            this.styleSheetManager.SetStyle(this.tabPageSerial, "contentPanel");
            this.tabPageSerial.TabIndex = 0;
            this.tabPageSerial.Text = "serial";
            this.tabPageSerial.UseVisualStyleBackColor = true;
            // 
            // panel35
            // 
            this.panel35.Controls.Add(this.panel36);
            this.panel35.Dock = DockStyle.Top;
            this.panel35.Location = new Point(10, 215);
            this.panel35.Name = "panel35";
            this.panel35.Padding = new Padding(2);
            this.panel35.Size = new Size(476, 81);
            this.styleSheetManager.SetStyle(this.panel35, "outerPanel");
            this.panel35.TabIndex = 11;
            // 
            // panel36
            // 
            this.panel36.BackColor = Color.WhiteSmoke;
            this.panel36.Controls.Add(this.panel37);
            this.panel36.Controls.Add(this.panel38);
            this.panel36.Dock = DockStyle.Fill;
            this.panel36.Location = new Point(2, 2);
            this.panel36.Name = "panel36";
            this.panel36.Padding = new Padding(2);
            this.panel36.Size = new Size(472, 77);
            this.styleSheetManager.SetStyle(this.panel36, "innerPanel");
            this.panel36.TabIndex = 0;
            // 
            // panel37
            // 
            this.panel37.BackColor = Color.White;
            this.panel37.Controls.Add(this.multiselectSerialHandshake);
            this.panel37.Dock = DockStyle.Fill;
            this.panel37.Location = new Point(179, 2);
            this.panel37.Name = "panel37";
            this.panel37.Padding = new Padding(5);
            this.panel37.Size = new Size(291, 73);
            this.styleSheetManager.SetStyle(this.panel37, "contentPanel");
            this.panel37.TabIndex = 1;
            // 
            // multiselectSerialHandshake
            // 
            this.multiselectSerialHandshake.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.multiselectSerialHandshake.BorderStyle = BorderStyle.None;
            this.multiselectSerialHandshake.CheckOnClick = true;
            this.multiselectSerialHandshake.FormattingEnabled = true;
            this.multiselectSerialHandshake.Location = new Point(10, 5);
            this.multiselectSerialHandshake.Name = "multiselectSerialHandshake";
            this.multiselectSerialHandshake.Size = new Size(262, 60);
            this.styleSheetManager.SetStyle(this.multiselectSerialHandshake, "");
            this.multiselectSerialHandshake.TabIndex = 0;
            this.multiselectSerialHandshake.ItemCheck += new ItemCheckEventHandler(this.multiselectSerialHandshake_ItemCheck);
            // 
            // panel38
            // 
            this.panel38.BackColor = Color.Transparent;
            this.panel38.Controls.Add(this.label15);
            this.panel38.Controls.Add(this.labelHanshake);
            this.panel38.Dock = DockStyle.Left;
            this.panel38.Location = new Point(2, 2);
            this.panel38.Name = "panel38";
            this.panel38.Padding = new Padding(5);
            this.panel38.Size = new Size(177, 73);
            this.styleSheetManager.SetStyle(this.panel38, "labelPanel");
            this.panel38.TabIndex = 0;
            // 
            // label15
            // 
            this.label15.Dock = DockStyle.Fill;
            this.label15.Location = new Point(5, 25);
            this.label15.Name = "label15";
            this.label15.Size = new Size(167, 43);
            this.styleSheetManager.SetStyle(this.label15, "subLabel");
            this.label15.TabIndex = 1;
            // 
            // labelHanshake
            // 
            this.labelHanshake.Dock = DockStyle.Top;
            this.labelHanshake.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelHanshake.Location = new Point(5, 5);
            this.labelHanshake.Name = "labelHanshake";
            this.labelHanshake.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.labelHanshake, "mainLabel");
            this.labelHanshake.TabIndex = 0;
            this.labelHanshake.Text = "Handshake";
            this.labelHanshake.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panel31
            // 
            this.panel31.Controls.Add(this.panel32);
            this.panel31.Dock = DockStyle.Top;
            this.panel31.Location = new Point(10, 174);
            this.panel31.Name = "panel31";
            this.panel31.Padding = new Padding(2);
            this.panel31.Size = new Size(476, 41);
            this.styleSheetManager.SetStyle(this.panel31, "outerPanel");
            this.panel31.TabIndex = 10;
            // 
            // panel32
            // 
            this.panel32.BackColor = Color.WhiteSmoke;
            this.panel32.Controls.Add(this.panel33);
            this.panel32.Controls.Add(this.panel34);
            this.panel32.Dock = DockStyle.Fill;
            this.panel32.Location = new Point(2, 2);
            this.panel32.Name = "panel32";
            this.panel32.Padding = new Padding(2);
            this.panel32.Size = new Size(472, 37);
            this.styleSheetManager.SetStyle(this.panel32, "innerPanel");
            this.panel32.TabIndex = 0;
            // 
            // panel33
            // 
            this.panel33.BackColor = Color.White;
            this.panel33.Controls.Add(this.selectSerialStopBits);
            this.panel33.Dock = DockStyle.Fill;
            this.panel33.Location = new Point(179, 2);
            this.panel33.Name = "panel33";
            this.panel33.Padding = new Padding(5);
            this.panel33.Size = new Size(291, 33);
            this.styleSheetManager.SetStyle(this.panel33, "contentPanel");
            this.panel33.TabIndex = 1;
            // 
            // selectSerialStopBits
            // 
            this.selectSerialStopBits.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.selectSerialStopBits.DisplayMember = "Label";
            this.selectSerialStopBits.DropDownStyle = ComboBoxStyle.DropDownList;
            this.selectSerialStopBits.FormattingEnabled = true;
            this.selectSerialStopBits.Location = new Point(10, 5);
            this.selectSerialStopBits.Name = "selectSerialStopBits";
            this.selectSerialStopBits.Size = new Size(262, 21);
            this.styleSheetManager.SetStyle(this.selectSerialStopBits, "");
            this.selectSerialStopBits.TabIndex = 0;
            this.selectSerialStopBits.ValueMember = "Item";
            this.selectSerialStopBits.SelectionChangeCommitted += new EventHandler(this.selectSerialStopBits_SelectionChangeCommitted);
            // 
            // panel34
            // 
            this.panel34.BackColor = Color.Transparent;
            this.panel34.Controls.Add(this.label13);
            this.panel34.Controls.Add(this.labelStopbits);
            this.panel34.Dock = DockStyle.Left;
            this.panel34.Location = new Point(2, 2);
            this.panel34.Name = "panel34";
            this.panel34.Padding = new Padding(5);
            this.panel34.Size = new Size(177, 33);
            this.styleSheetManager.SetStyle(this.panel34, "labelPanel");
            this.panel34.TabIndex = 0;
            // 
            // label13
            // 
            this.label13.Dock = DockStyle.Fill;
            this.label13.Location = new Point(5, 25);
            this.label13.Name = "label13";
            this.label13.Size = new Size(167, 3);
            this.styleSheetManager.SetStyle(this.label13, "subLabel");
            this.label13.TabIndex = 1;
            // 
            // labelStopbits
            // 
            this.labelStopbits.Dock = DockStyle.Top;
            this.labelStopbits.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelStopbits.Location = new Point(5, 5);
            this.labelStopbits.Name = "labelStopbits";
            this.labelStopbits.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.labelStopbits, "mainLabel");
            this.labelStopbits.TabIndex = 0;
            this.labelStopbits.Text = "Stopbits";
            this.labelStopbits.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panel27
            // 
            this.panel27.Controls.Add(this.panel28);
            this.panel27.Dock = DockStyle.Top;
            this.panel27.Location = new Point(10, 133);
            this.panel27.Name = "panel27";
            this.panel27.Padding = new Padding(2);
            this.panel27.Size = new Size(476, 41);
            this.styleSheetManager.SetStyle(this.panel27, "outerPanel");
            this.panel27.TabIndex = 9;
            // 
            // panel28
            // 
            this.panel28.BackColor = Color.WhiteSmoke;
            this.panel28.Controls.Add(this.panel29);
            this.panel28.Controls.Add(this.panel30);
            this.panel28.Dock = DockStyle.Fill;
            this.panel28.Location = new Point(2, 2);
            this.panel28.Name = "panel28";
            this.panel28.Padding = new Padding(2);
            this.panel28.Size = new Size(472, 37);
            this.styleSheetManager.SetStyle(this.panel28, "innerPanel");
            this.panel28.TabIndex = 0;
            // 
            // panel29
            // 
            this.panel29.BackColor = Color.White;
            this.panel29.Controls.Add(this.selectSerialParity);
            this.panel29.Dock = DockStyle.Fill;
            this.panel29.Location = new Point(179, 2);
            this.panel29.Name = "panel29";
            this.panel29.Padding = new Padding(5);
            this.panel29.Size = new Size(291, 33);
            this.styleSheetManager.SetStyle(this.panel29, "contentPanel");
            this.panel29.TabIndex = 1;
            // 
            // selectSerialParity
            // 
            this.selectSerialParity.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.selectSerialParity.DisplayMember = "Label";
            this.selectSerialParity.DropDownStyle = ComboBoxStyle.DropDownList;
            this.selectSerialParity.FormattingEnabled = true;
            this.selectSerialParity.Location = new Point(10, 5);
            this.selectSerialParity.Name = "selectSerialParity";
            this.selectSerialParity.Size = new Size(262, 21);
            this.styleSheetManager.SetStyle(this.selectSerialParity, "");
            this.selectSerialParity.TabIndex = 0;
            this.selectSerialParity.ValueMember = "Item";
            this.selectSerialParity.SelectionChangeCommitted += new EventHandler(this.selectSerialParity_SelectionChangeCommitted);
            // 
            // panel30
            // 
            this.panel30.BackColor = Color.Transparent;
            this.panel30.Controls.Add(this.label11);
            this.panel30.Controls.Add(this.labelParity);
            this.panel30.Dock = DockStyle.Left;
            this.panel30.Location = new Point(2, 2);
            this.panel30.Name = "panel30";
            this.panel30.Padding = new Padding(5);
            this.panel30.Size = new Size(177, 33);
            this.styleSheetManager.SetStyle(this.panel30, "labelPanel");
            this.panel30.TabIndex = 0;
            // 
            // label11
            // 
            this.label11.Dock = DockStyle.Fill;
            this.label11.Location = new Point(5, 25);
            this.label11.Name = "label11";
            this.label11.Size = new Size(167, 3);
            this.styleSheetManager.SetStyle(this.label11, "subLabel");
            this.label11.TabIndex = 1;
            // 
            // labelParity
            // 
            this.labelParity.Dock = DockStyle.Top;
            this.labelParity.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelParity.Location = new Point(5, 5);
            this.labelParity.Name = "labelParity";
            this.labelParity.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.labelParity, "mainLabel");
            this.labelParity.TabIndex = 0;
            this.labelParity.Text = "Parity";
            this.labelParity.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panel23
            // 
            this.panel23.Controls.Add(this.panel24);
            this.panel23.Dock = DockStyle.Top;
            this.panel23.Location = new Point(10, 92);
            this.panel23.Name = "panel23";
            this.panel23.Padding = new Padding(2);
            this.panel23.Size = new Size(476, 41);
            this.styleSheetManager.SetStyle(this.panel23, "outerPanel");
            this.panel23.TabIndex = 8;
            // 
            // panel24
            // 
            this.panel24.BackColor = Color.WhiteSmoke;
            this.panel24.Controls.Add(this.panel25);
            this.panel24.Controls.Add(this.panel26);
            this.panel24.Dock = DockStyle.Fill;
            this.panel24.Location = new Point(2, 2);
            this.panel24.Name = "panel24";
            this.panel24.Padding = new Padding(2);
            this.panel24.Size = new Size(472, 37);
            this.styleSheetManager.SetStyle(this.panel24, "innerPanel");
            this.panel24.TabIndex = 0;
            // 
            // panel25
            // 
            this.panel25.BackColor = Color.White;
            this.panel25.Controls.Add(this.selectSerialDataBits);
            this.panel25.Dock = DockStyle.Fill;
            this.panel25.Location = new Point(179, 2);
            this.panel25.Name = "panel25";
            this.panel25.Padding = new Padding(5);
            this.panel25.Size = new Size(291, 33);
            this.styleSheetManager.SetStyle(this.panel25, "contentPanel");
            this.panel25.TabIndex = 1;
            // 
            // selectSerialDataBits
            // 
            this.selectSerialDataBits.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.selectSerialDataBits.DisplayMember = "Label";
            this.selectSerialDataBits.DropDownStyle = ComboBoxStyle.DropDownList;
            this.selectSerialDataBits.FormattingEnabled = true;
            this.selectSerialDataBits.Location = new Point(10, 5);
            this.selectSerialDataBits.Name = "selectSerialDataBits";
            this.selectSerialDataBits.Size = new Size(262, 21);
            this.styleSheetManager.SetStyle(this.selectSerialDataBits, "");
            this.selectSerialDataBits.TabIndex = 0;
            this.selectSerialDataBits.ValueMember = "Item";
            this.selectSerialDataBits.SelectionChangeCommitted += new EventHandler(this.selectSerialDataBits_SelectionChangeCommitted);
            // 
            // panel26
            // 
            this.panel26.BackColor = Color.Transparent;
            this.panel26.Controls.Add(this.label9);
            this.panel26.Controls.Add(this.labelDatabits);
            this.panel26.Dock = DockStyle.Left;
            this.panel26.Location = new Point(2, 2);
            this.panel26.Name = "panel26";
            this.panel26.Padding = new Padding(5);
            this.panel26.Size = new Size(177, 33);
            this.styleSheetManager.SetStyle(this.panel26, "labelPanel");
            this.panel26.TabIndex = 0;
            // 
            // label9
            // 
            this.label9.Dock = DockStyle.Fill;
            this.label9.Location = new Point(5, 25);
            this.label9.Name = "label9";
            this.label9.Size = new Size(167, 3);
            this.styleSheetManager.SetStyle(this.label9, "subLabel");
            this.label9.TabIndex = 1;
            // 
            // labelDatabits
            // 
            this.labelDatabits.Dock = DockStyle.Top;
            this.labelDatabits.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelDatabits.Location = new Point(5, 5);
            this.labelDatabits.Name = "labelDatabits";
            this.labelDatabits.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.labelDatabits, "mainLabel");
            this.labelDatabits.TabIndex = 0;
            this.labelDatabits.Text = "Databits";
            this.labelDatabits.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panel19
            // 
            this.panel19.Controls.Add(this.panel20);
            this.panel19.Dock = DockStyle.Top;
            this.panel19.Location = new Point(10, 51);
            this.panel19.Name = "panel19";
            this.panel19.Padding = new Padding(2);
            this.panel19.Size = new Size(476, 41);
            this.styleSheetManager.SetStyle(this.panel19, "outerPanel");
            this.panel19.TabIndex = 7;
            // 
            // panel20
            // 
            this.panel20.BackColor = Color.WhiteSmoke;
            this.panel20.Controls.Add(this.panel21);
            this.panel20.Controls.Add(this.panel22);
            this.panel20.Dock = DockStyle.Fill;
            this.panel20.Location = new Point(2, 2);
            this.panel20.Name = "panel20";
            this.panel20.Padding = new Padding(2);
            this.panel20.Size = new Size(472, 37);
            this.styleSheetManager.SetStyle(this.panel20, "innerPanel");
            this.panel20.TabIndex = 0;
            // 
            // panel21
            // 
            this.panel21.BackColor = Color.White;
            this.panel21.Controls.Add(this.selectSerialBaudRate);
            this.panel21.Dock = DockStyle.Fill;
            this.panel21.Location = new Point(179, 2);
            this.panel21.Name = "panel21";
            this.panel21.Padding = new Padding(5);
            this.panel21.Size = new Size(291, 33);
            this.styleSheetManager.SetStyle(this.panel21, "contentPanel");
            this.panel21.TabIndex = 1;
            // 
            // selectSerialBaudRate
            // 
            this.selectSerialBaudRate.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.selectSerialBaudRate.DisplayMember = "Label";
            this.selectSerialBaudRate.DropDownStyle = ComboBoxStyle.DropDownList;
            this.selectSerialBaudRate.FormattingEnabled = true;
            this.selectSerialBaudRate.Location = new Point(10, 5);
            this.selectSerialBaudRate.Name = "selectSerialBaudRate";
            this.selectSerialBaudRate.Size = new Size(262, 21);
            this.styleSheetManager.SetStyle(this.selectSerialBaudRate, "");
            this.selectSerialBaudRate.TabIndex = 0;
            this.selectSerialBaudRate.ValueMember = "Item";
            this.selectSerialBaudRate.SelectionChangeCommitted += new EventHandler(this.selectSerialBaudRate_SelectionChangeCommitted);
            // 
            // panel22
            // 
            this.panel22.BackColor = Color.Transparent;
            this.panel22.Controls.Add(this.label7);
            this.panel22.Controls.Add(this.labelBaudRate);
            this.panel22.Dock = DockStyle.Left;
            this.panel22.Location = new Point(2, 2);
            this.panel22.Name = "panel22";
            this.panel22.Padding = new Padding(5);
            this.panel22.Size = new Size(177, 33);
            this.styleSheetManager.SetStyle(this.panel22, "labelPanel");
            this.panel22.TabIndex = 0;
            // 
            // label7
            // 
            this.label7.Dock = DockStyle.Fill;
            this.label7.Location = new Point(5, 25);
            this.label7.Name = "label7";
            this.label7.Size = new Size(167, 3);
            this.styleSheetManager.SetStyle(this.label7, "subLabel");
            this.label7.TabIndex = 1;
            // 
            // labelBaudRate
            // 
            this.labelBaudRate.Dock = DockStyle.Top;
            this.labelBaudRate.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelBaudRate.Location = new Point(5, 5);
            this.labelBaudRate.Name = "labelBaudRate";
            this.labelBaudRate.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.labelBaudRate, "mainLabel");
            this.labelBaudRate.TabIndex = 0;
            this.labelBaudRate.Text = "Baud-Rate";
            this.labelBaudRate.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panel15
            // 
            this.panel15.Controls.Add(this.panel16);
            this.panel15.Dock = DockStyle.Top;
            this.panel15.Location = new Point(10, 10);
            this.panel15.Name = "panel15";
            this.panel15.Padding = new Padding(2);
            this.panel15.Size = new Size(476, 41);
            this.styleSheetManager.SetStyle(this.panel15, "outerPanel");
            this.panel15.TabIndex = 6;
            // 
            // panel16
            // 
            this.panel16.BackColor = Color.WhiteSmoke;
            this.panel16.Controls.Add(this.panel17);
            this.panel16.Controls.Add(this.panel18);
            this.panel16.Dock = DockStyle.Fill;
            this.panel16.Location = new Point(2, 2);
            this.panel16.Name = "panel16";
            this.panel16.Padding = new Padding(2);
            this.panel16.Size = new Size(472, 37);
            this.styleSheetManager.SetStyle(this.panel16, "innerPanel");
            this.panel16.TabIndex = 0;
            // 
            // panel17
            // 
            this.panel17.BackColor = Color.White;
            this.panel17.Controls.Add(this.selectSerialPort);
            this.panel17.Dock = DockStyle.Fill;
            this.panel17.Location = new Point(179, 2);
            this.panel17.Name = "panel17";
            this.panel17.Padding = new Padding(5);
            this.panel17.Size = new Size(291, 33);
            this.styleSheetManager.SetStyle(this.panel17, "contentPanel");
            this.panel17.TabIndex = 1;
            // 
            // selectSerialPort
            // 
            this.selectSerialPort.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.selectSerialPort.DisplayMember = "Label";
            this.selectSerialPort.DropDownStyle = ComboBoxStyle.DropDownList;
            this.selectSerialPort.FormattingEnabled = true;
            this.selectSerialPort.Location = new Point(10, 5);
            this.selectSerialPort.Name = "selectSerialPort";
            this.selectSerialPort.Size = new Size(262, 21);
            this.styleSheetManager.SetStyle(this.selectSerialPort, "");
            this.selectSerialPort.TabIndex = 0;
            this.selectSerialPort.ValueMember = "Item";
            this.selectSerialPort.SelectionChangeCommitted += new EventHandler(this.selectSerialPort_SelectionChangeCommitted);
            // 
            // panel18
            // 
            this.panel18.BackColor = Color.Transparent;
            this.panel18.Controls.Add(this.label5);
            this.panel18.Controls.Add(this.labelInterface);
            this.panel18.Dock = DockStyle.Left;
            this.panel18.Location = new Point(2, 2);
            this.panel18.Name = "panel18";
            this.panel18.Padding = new Padding(5);
            this.panel18.Size = new Size(177, 33);
            this.styleSheetManager.SetStyle(this.panel18, "labelPanel");
            this.panel18.TabIndex = 0;
            // 
            // label5
            // 
            this.label5.Dock = DockStyle.Fill;
            this.label5.Location = new Point(5, 25);
            this.label5.Name = "label5";
            this.label5.Size = new Size(167, 3);
            this.styleSheetManager.SetStyle(this.label5, "subLabel");
            this.label5.TabIndex = 1;
            // 
            // labelInterface
            // 
            this.labelInterface.Dock = DockStyle.Top;
            this.labelInterface.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelInterface.Location = new Point(5, 5);
            this.labelInterface.Name = "labelInterface";
            this.labelInterface.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.labelInterface, "mainLabel");
            this.labelInterface.TabIndex = 0;
            this.labelInterface.Text = "Schnittstelle";
            this.labelInterface.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // tabPageFile
            // 
            this.tabPageFile.Controls.Add(this.outerPanelReadFileName);
            this.tabPageFile.Controls.Add(this.outerPanelReadFilePath);
            this.tabPageFile.Controls.Add(this.outerPanelWriteFileName);
            this.tabPageFile.Controls.Add(this.outerPanelWriteFilePath);
            this.tabPageFile.Location = new Point(4, 22);
            this.tabPageFile.Name = "tabPageFile";
            this.tabPageFile.Padding = new Padding(10);
            this.tabPageFile.Size = new Size(496, 299);
            this.styleSheetManager.SetStyle(this.tabPageFile, "contentPanel");
            this.tabPageFile.TabIndex = 1;
            this.tabPageFile.Text = "file";
            this.tabPageFile.UseVisualStyleBackColor = true;
            // 
            // outerPanelReadFileName
            // 
            this.outerPanelReadFileName.Controls.Add(this.panel39);
            this.outerPanelReadFileName.Dock = DockStyle.Top;
            this.outerPanelReadFileName.Location = new Point(10, 130);
            this.outerPanelReadFileName.Name = "outerPanelReadFileName";
            this.outerPanelReadFileName.Padding = new Padding(2);
            this.outerPanelReadFileName.Size = new Size(476, 40);
            this.styleSheetManager.SetStyle(this.outerPanelReadFileName, "outerPanel");
            this.outerPanelReadFileName.TabIndex = 7;
            // 
            // panel39
            // 
            this.panel39.BackColor = Color.WhiteSmoke;
            this.panel39.Controls.Add(this.panel43);
            this.panel39.Controls.Add(this.panel44);
            this.panel39.Dock = DockStyle.Fill;
            this.panel39.Location = new Point(2, 2);
            this.panel39.Name = "panel39";
            this.panel39.Padding = new Padding(2);
            this.panel39.Size = new Size(472, 36);
            this.styleSheetManager.SetStyle(this.panel39, "innerPanel");
            this.panel39.TabIndex = 0;
            // 
            // panel43
            // 
            this.panel43.BackColor = Color.White;
            this.panel43.Controls.Add(this.chooseReadFileName);
            this.panel43.Controls.Add(this.editReadFileName);
            this.panel43.Dock = DockStyle.Fill;
            this.panel43.Location = new Point(179, 2);
            this.panel43.Name = "panel43";
            this.panel43.Padding = new Padding(5);
            this.panel43.Size = new Size(291, 32);
            this.styleSheetManager.SetStyle(this.panel43, "contentPanel");
            this.panel43.TabIndex = 1;
            // 
            // chooseReadFileName
            // 
            this.chooseReadFileName.Anchor = AnchorStyles.Right;
            this.chooseReadFileName.Location = new Point(226, 5);
            this.chooseReadFileName.Name = "chooseReadFileName";
            this.chooseReadFileName.Size = new Size(60, 20);
            this.styleSheetManager.SetStyle(this.chooseReadFileName, "");
            this.chooseReadFileName.TabIndex = 1;
            this.chooseReadFileName.Text = "wählen...";
            this.chooseReadFileName.UseVisualStyleBackColor = true;
            this.chooseReadFileName.Click += new EventHandler(this.chooseReadFileName_Click);
            // 
            // editReadFileName
            // 
            this.editReadFileName.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.editReadFileName.Location = new Point(5, 5);
            this.editReadFileName.Name = "editReadFileName";
            this.editReadFileName.Size = new Size(200, 20);
            this.styleSheetManager.SetStyle(this.editReadFileName, "");
            this.editReadFileName.TabIndex = 0;
            this.editReadFileName.TextChanged += new EventHandler(this.editReadFileName_TextChanged);
            // 
            // panel44
            // 
            this.panel44.BackColor = Color.Transparent;
            this.panel44.Controls.Add(this.label19);
            this.panel44.Controls.Add(this.labelImportFile);
            this.panel44.Dock = DockStyle.Left;
            this.panel44.Location = new Point(2, 2);
            this.panel44.Name = "panel44";
            this.panel44.Padding = new Padding(5);
            this.panel44.Size = new Size(177, 32);
            this.styleSheetManager.SetStyle(this.panel44, "labelPanel");
            this.panel44.TabIndex = 0;
            // 
            // label19
            // 
            this.label19.Dock = DockStyle.Fill;
            this.label19.Location = new Point(5, 25);
            this.label19.Name = "label19";
            this.label19.Size = new Size(167, 2);
            this.styleSheetManager.SetStyle(this.label19, "subLabel");
            this.label19.TabIndex = 1;
            // 
            // labelImportFile
            // 
            this.labelImportFile.Dock = DockStyle.Top;
            this.labelImportFile.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelImportFile.Location = new Point(5, 5);
            this.labelImportFile.Name = "labelImportFile";
            this.labelImportFile.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.labelImportFile, "mainLabel");
            this.labelImportFile.TabIndex = 0;
            this.labelImportFile.Text = "Import-Datei";
            this.labelImportFile.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // outerPanelReadFilePath
            // 
            this.outerPanelReadFilePath.Controls.Add(this.panel12);
            this.outerPanelReadFilePath.Dock = DockStyle.Top;
            this.outerPanelReadFilePath.Location = new Point(10, 90);
            this.outerPanelReadFilePath.Name = "outerPanelReadFilePath";
            this.outerPanelReadFilePath.Padding = new Padding(2);
            this.outerPanelReadFilePath.Size = new Size(476, 40);
            this.styleSheetManager.SetStyle(this.outerPanelReadFilePath, "outerPanel");
            this.outerPanelReadFilePath.TabIndex = 5;
            // 
            // panel12
            // 
            this.panel12.BackColor = Color.WhiteSmoke;
            this.panel12.Controls.Add(this.panel13);
            this.panel12.Controls.Add(this.panel14);
            this.panel12.Dock = DockStyle.Fill;
            this.panel12.Location = new Point(2, 2);
            this.panel12.Name = "panel12";
            this.panel12.Padding = new Padding(2);
            this.panel12.Size = new Size(472, 36);
            this.styleSheetManager.SetStyle(this.panel12, "innerPanel");
            this.panel12.TabIndex = 0;
            // 
            // panel13
            // 
            this.panel13.BackColor = Color.White;
            this.panel13.Controls.Add(this.chooseReadFilePath);
            this.panel13.Controls.Add(this.editReadFilePath);
            this.panel13.Dock = DockStyle.Fill;
            this.panel13.Location = new Point(179, 2);
            this.panel13.Name = "panel13";
            this.panel13.Padding = new Padding(5);
            this.panel13.Size = new Size(291, 32);
            this.styleSheetManager.SetStyle(this.panel13, "contentPanel");
            this.panel13.TabIndex = 1;
            // 
            // chooseReadFilePath
            // 
            this.chooseReadFilePath.Anchor = AnchorStyles.Right;
            this.chooseReadFilePath.Location = new Point(226, 5);
            this.chooseReadFilePath.Name = "chooseReadFilePath";
            this.chooseReadFilePath.Size = new Size(60, 20);
            this.styleSheetManager.SetStyle(this.chooseReadFilePath, "");
            this.chooseReadFilePath.TabIndex = 1;
            this.chooseReadFilePath.Text = "wählen...";
            this.chooseReadFilePath.UseVisualStyleBackColor = true;
            this.chooseReadFilePath.Click += new EventHandler(this.chooseReadFilePath_Click);
            // 
            // editReadFilePath
            // 
            this.editReadFilePath.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.editReadFilePath.Location = new Point(5, 5);
            this.editReadFilePath.Name = "editReadFilePath";
            this.editReadFilePath.Size = new Size(200, 20);
            this.styleSheetManager.SetStyle(this.editReadFilePath, "");
            this.editReadFilePath.TabIndex = 0;
            this.editReadFilePath.TextChanged += new EventHandler(this.editReadFilePath_TextChanged);
            // 
            // panel14
            // 
            this.panel14.BackColor = Color.Transparent;
            this.panel14.Controls.Add(this.label3);
            this.panel14.Controls.Add(this.labelImportFolder);
            this.panel14.Dock = DockStyle.Left;
            this.panel14.Location = new Point(2, 2);
            this.panel14.Name = "panel14";
            this.panel14.Padding = new Padding(5);
            this.panel14.Size = new Size(177, 32);
            this.styleSheetManager.SetStyle(this.panel14, "labelPanel");
            this.panel14.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.Dock = DockStyle.Fill;
            this.label3.Location = new Point(5, 25);
            this.label3.Name = "label3";
            this.label3.Size = new Size(167, 2);
            this.styleSheetManager.SetStyle(this.label3, "subLabel");
            this.label3.TabIndex = 1;
            // 
            // labelImportFolder
            // 
            this.labelImportFolder.Dock = DockStyle.Top;
            this.labelImportFolder.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelImportFolder.Location = new Point(5, 5);
            this.labelImportFolder.Name = "labelImportFolder";
            this.labelImportFolder.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.labelImportFolder, "mainLabel");
            this.labelImportFolder.TabIndex = 0;
            this.labelImportFolder.Text = "Import-Verzeichnis";
            this.labelImportFolder.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // outerPanelWriteFileName
            // 
            this.outerPanelWriteFileName.Controls.Add(this.panel40);
            this.outerPanelWriteFileName.Dock = DockStyle.Top;
            this.outerPanelWriteFileName.Location = new Point(10, 50);
            this.outerPanelWriteFileName.Name = "outerPanelWriteFileName";
            this.outerPanelWriteFileName.Padding = new Padding(2);
            this.outerPanelWriteFileName.Size = new Size(476, 40);
            this.styleSheetManager.SetStyle(this.outerPanelWriteFileName, "outerPanel");
            this.outerPanelWriteFileName.TabIndex = 6;
            // 
            // panel40
            // 
            this.panel40.BackColor = Color.WhiteSmoke;
            this.panel40.Controls.Add(this.panel41);
            this.panel40.Controls.Add(this.panel42);
            this.panel40.Dock = DockStyle.Fill;
            this.panel40.Location = new Point(2, 2);
            this.panel40.Name = "panel40";
            this.panel40.Padding = new Padding(2);
            this.panel40.Size = new Size(472, 36);
            this.styleSheetManager.SetStyle(this.panel40, "innerPanel");
            this.panel40.TabIndex = 0;
            // 
            // panel41
            // 
            this.panel41.BackColor = Color.White;
            this.panel41.Controls.Add(this.chooseWriteFileName);
            this.panel41.Controls.Add(this.editWriteFileName);
            this.panel41.Dock = DockStyle.Fill;
            this.panel41.Location = new Point(179, 2);
            this.panel41.Name = "panel41";
            this.panel41.Padding = new Padding(5);
            this.panel41.Size = new Size(291, 32);
            this.styleSheetManager.SetStyle(this.panel41, "contentPanel");
            this.panel41.TabIndex = 1;
            // 
            // chooseWriteFileName
            // 
            this.chooseWriteFileName.Anchor = AnchorStyles.Right;
            this.chooseWriteFileName.Location = new Point(226, 5);
            this.chooseWriteFileName.Name = "chooseWriteFileName";
            this.chooseWriteFileName.Size = new Size(60, 20);
            this.styleSheetManager.SetStyle(this.chooseWriteFileName, "");
            this.chooseWriteFileName.TabIndex = 1;
            this.chooseWriteFileName.Text = "wählen...";
            this.chooseWriteFileName.UseVisualStyleBackColor = true;
            this.chooseWriteFileName.Click += new EventHandler(this.chooseWriteFileName_Click);
            // 
            // editWriteFileName
            // 
            this.editWriteFileName.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.editWriteFileName.Location = new Point(5, 5);
            this.editWriteFileName.Name = "editWriteFileName";
            this.editWriteFileName.Size = new Size(200, 20);
            this.styleSheetManager.SetStyle(this.editWriteFileName, "");
            this.editWriteFileName.TabIndex = 0;
            this.editWriteFileName.TextChanged += new EventHandler(this.editWriteFileName_TextChanged);
            // 
            // panel42
            // 
            this.panel42.BackColor = Color.Transparent;
            this.panel42.Controls.Add(this.label17);
            this.panel42.Controls.Add(this.labelExportFile);
            this.panel42.Dock = DockStyle.Left;
            this.panel42.Location = new Point(2, 2);
            this.panel42.Name = "panel42";
            this.panel42.Padding = new Padding(5);
            this.panel42.Size = new Size(177, 32);
            this.styleSheetManager.SetStyle(this.panel42, "labelPanel");
            this.panel42.TabIndex = 0;
            // 
            // label17
            // 
            this.label17.Dock = DockStyle.Fill;
            this.label17.Location = new Point(5, 25);
            this.label17.Name = "label17";
            this.label17.Size = new Size(167, 2);
            this.styleSheetManager.SetStyle(this.label17, "subLabel");
            this.label17.TabIndex = 1;
            // 
            // labelExportFile
            // 
            this.labelExportFile.Dock = DockStyle.Top;
            this.labelExportFile.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelExportFile.Location = new Point(5, 5);
            this.labelExportFile.Name = "labelExportFile";
            this.labelExportFile.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.labelExportFile, "mainLabel");
            this.labelExportFile.TabIndex = 0;
            this.labelExportFile.Text = "Export-Datei";
            this.labelExportFile.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // outerPanelWriteFilePath
            // 
            this.outerPanelWriteFilePath.Controls.Add(this.panel9);
            this.outerPanelWriteFilePath.Dock = DockStyle.Top;
            this.outerPanelWriteFilePath.Location = new Point(10, 10);
            this.outerPanelWriteFilePath.Name = "outerPanelWriteFilePath";
            this.outerPanelWriteFilePath.Padding = new Padding(2);
            this.outerPanelWriteFilePath.Size = new Size(476, 40);
            this.styleSheetManager.SetStyle(this.outerPanelWriteFilePath, "outerPanel");
            this.outerPanelWriteFilePath.TabIndex = 4;
            // 
            // panel9
            // 
            this.panel9.BackColor = Color.WhiteSmoke;
            this.panel9.Controls.Add(this.panel10);
            this.panel9.Controls.Add(this.panel11);
            this.panel9.Dock = DockStyle.Fill;
            this.panel9.Location = new Point(2, 2);
            this.panel9.Name = "panel9";
            this.panel9.Padding = new Padding(2);
            this.panel9.Size = new Size(472, 36);
            this.styleSheetManager.SetStyle(this.panel9, "innerPanel");
            this.panel9.TabIndex = 0;
            // 
            // panel10
            // 
            this.panel10.BackColor = Color.White;
            this.panel10.Controls.Add(this.chooseWriteFilePath);
            this.panel10.Controls.Add(this.editWriteFilePath);
            this.panel10.Dock = DockStyle.Fill;
            this.panel10.Location = new Point(179, 2);
            this.panel10.Name = "panel10";
            this.panel10.Padding = new Padding(5);
            this.panel10.Size = new Size(291, 32);
            this.styleSheetManager.SetStyle(this.panel10, "contentPanel");
            this.panel10.TabIndex = 1;
            // 
            // chooseWriteFilePath
            // 
            this.chooseWriteFilePath.Anchor = AnchorStyles.Right;
            this.chooseWriteFilePath.Location = new Point(226, 5);
            this.chooseWriteFilePath.Name = "chooseWriteFilePath";
            this.chooseWriteFilePath.Size = new Size(60, 20);
            this.styleSheetManager.SetStyle(this.chooseWriteFilePath, "");
            this.chooseWriteFilePath.TabIndex = 1;
            this.chooseWriteFilePath.Text = "wählen...";
            this.chooseWriteFilePath.UseVisualStyleBackColor = true;
            this.chooseWriteFilePath.Click += new EventHandler(this.chooseWriteFilePath_Click);
            // 
            // editWriteFilePath
            // 
            this.editWriteFilePath.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.editWriteFilePath.Location = new Point(5, 5);
            this.editWriteFilePath.Name = "editWriteFilePath";
            this.editWriteFilePath.Size = new Size(200, 20);
            this.styleSheetManager.SetStyle(this.editWriteFilePath, "");
            this.editWriteFilePath.TabIndex = 0;
            this.editWriteFilePath.TextChanged += new EventHandler(this.editWriteFilePath_TextChanged);
            // 
            // panel11
            // 
            this.panel11.BackColor = Color.Transparent;
            this.panel11.Controls.Add(this.label1);
            this.panel11.Controls.Add(this.labelExportFolder);
            this.panel11.Dock = DockStyle.Left;
            this.panel11.Location = new Point(2, 2);
            this.panel11.Name = "panel11";
            this.panel11.Padding = new Padding(5);
            this.panel11.Size = new Size(177, 32);
            this.styleSheetManager.SetStyle(this.panel11, "labelPanel");
            this.panel11.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Dock = DockStyle.Fill;
            this.label1.Location = new Point(5, 25);
            this.label1.Name = "label1";
            this.label1.Size = new Size(167, 2);
            this.styleSheetManager.SetStyle(this.label1, "subLabel");
            this.label1.TabIndex = 1;
            // 
            // labelExportFolder
            // 
            this.labelExportFolder.Dock = DockStyle.Top;
            this.labelExportFolder.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelExportFolder.Location = new Point(5, 5);
            this.labelExportFolder.Name = "labelExportFolder";
            this.labelExportFolder.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.labelExportFolder, "mainLabel");
            this.labelExportFolder.TabIndex = 0;
            this.labelExportFolder.Text = "Export-Verzeichnis";
            this.labelExportFolder.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // tabPageSocket
            // 
            this.tabPageSocket.Controls.Add(this.outerPanelSocketIP);
            this.tabPageSocket.Controls.Add(this.outerPanelSocketMode);
            this.tabPageSocket.Controls.Add(this.outerPanelSocketPort);
            this.tabPageSocket.Location = new Point(4, 22);
            this.tabPageSocket.Name = "tabPageSocket";
            this.tabPageSocket.Padding = new Padding(10);
            this.tabPageSocket.Size = new Size(496, 299);
            this.styleSheetManager.SetStyle(this.tabPageSocket, "contentPanel");
            this.tabPageSocket.TabIndex = 2;
            this.tabPageSocket.Text = "socket";
            this.tabPageSocket.UseVisualStyleBackColor = true;
            // 
            // outerPanelSocketIP
            // 
            this.outerPanelSocketIP.Controls.Add(this.panel53);
            this.outerPanelSocketIP.Dock = DockStyle.Top;
            this.outerPanelSocketIP.Location = new Point(10, 90);
            this.outerPanelSocketIP.Name = "outerPanelSocketIP";
            this.outerPanelSocketIP.Padding = new Padding(2);
            this.outerPanelSocketIP.Size = new Size(476, 40);
            this.styleSheetManager.SetStyle(this.outerPanelSocketIP, "outerPanel");
            this.outerPanelSocketIP.TabIndex = 10;
            // 
            // panel53
            // 
            this.panel53.BackColor = Color.WhiteSmoke;
            this.panel53.Controls.Add(this.panel54);
            this.panel53.Controls.Add(this.panel55);
            this.panel53.Dock = DockStyle.Fill;
            this.panel53.Location = new Point(2, 2);
            this.panel53.Name = "panel53";
            this.panel53.Padding = new Padding(2);
            this.panel53.Size = new Size(472, 36);
            this.styleSheetManager.SetStyle(this.panel53, "innerPanel");
            this.panel53.TabIndex = 0;
            // 
            // panel54
            // 
            this.panel54.BackColor = Color.White;
            this.panel54.Controls.Add(this.editSocketIP);
            this.panel54.Dock = DockStyle.Fill;
            this.panel54.Location = new Point(179, 2);
            this.panel54.Name = "panel54";
            this.panel54.Padding = new Padding(5);
            this.panel54.Size = new Size(291, 32);
            this.styleSheetManager.SetStyle(this.panel54, "contentPanel");
            this.panel54.TabIndex = 1;
            // 
            // editSocketIP
            // 
            this.editSocketIP.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.editSocketIP.Location = new Point(5, 5);
            this.editSocketIP.Name = "editSocketIP";
            this.editSocketIP.Size = new Size(262, 20);
            this.styleSheetManager.SetStyle(this.editSocketIP, "");
            this.editSocketIP.TabIndex = 0;
            this.editSocketIP.TextChanged += new EventHandler(this.editSocketIP_TextChanged);
            // 
            // panel55
            // 
            this.panel55.BackColor = Color.Transparent;
            this.panel55.Controls.Add(this.label25);
            this.panel55.Controls.Add(this.labelNameIP);
            this.panel55.Dock = DockStyle.Left;
            this.panel55.Location = new Point(2, 2);
            this.panel55.Name = "panel55";
            this.panel55.Padding = new Padding(5);
            this.panel55.Size = new Size(177, 32);
            this.styleSheetManager.SetStyle(this.panel55, "labelPanel");
            this.panel55.TabIndex = 0;
            // 
            // label25
            // 
            this.label25.Dock = DockStyle.Fill;
            this.label25.Location = new Point(5, 25);
            this.label25.Name = "label25";
            this.label25.Size = new Size(167, 2);
            this.styleSheetManager.SetStyle(this.label25, "subLabel");
            this.label25.TabIndex = 1;
            // 
            // labelNameIP
            // 
            this.labelNameIP.Dock = DockStyle.Top;
            this.labelNameIP.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelNameIP.Location = new Point(5, 5);
            this.labelNameIP.Name = "labelNameIP";
            this.labelNameIP.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.labelNameIP, "mainLabel");
            this.labelNameIP.TabIndex = 0;
            this.labelNameIP.Text = "Name / IP Addresse";
            this.labelNameIP.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // outerPanelSocketMode
            // 
            this.outerPanelSocketMode.Controls.Add(this.panel49);
            this.outerPanelSocketMode.Dock = DockStyle.Top;
            this.outerPanelSocketMode.Location = new Point(10, 50);
            this.outerPanelSocketMode.Name = "outerPanelSocketMode";
            this.outerPanelSocketMode.Padding = new Padding(2);
            this.outerPanelSocketMode.Size = new Size(476, 40);
            this.styleSheetManager.SetStyle(this.outerPanelSocketMode, "outerPanel");
            this.outerPanelSocketMode.TabIndex = 9;
            // 
            // panel49
            // 
            this.panel49.BackColor = Color.WhiteSmoke;
            this.panel49.Controls.Add(this.panel50);
            this.panel49.Controls.Add(this.panel51);
            this.panel49.Dock = DockStyle.Fill;
            this.panel49.Location = new Point(2, 2);
            this.panel49.Name = "panel49";
            this.panel49.Padding = new Padding(2);
            this.panel49.Size = new Size(472, 36);
            this.styleSheetManager.SetStyle(this.panel49, "innerPanel");
            this.panel49.TabIndex = 0;
            // 
            // panel50
            // 
            this.panel50.BackColor = Color.White;
            this.panel50.Controls.Add(this.selectSocketMode);
            this.panel50.Dock = DockStyle.Fill;
            this.panel50.Location = new Point(179, 2);
            this.panel50.Name = "panel50";
            this.panel50.Padding = new Padding(5);
            this.panel50.Size = new Size(291, 32);
            this.styleSheetManager.SetStyle(this.panel50, "contentPanel");
            this.panel50.TabIndex = 1;
            // 
            // selectSocketMode
            // 
            this.selectSocketMode.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.selectSocketMode.DisplayMember = "Label";
            this.selectSocketMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.selectSocketMode.FormattingEnabled = true;
            this.selectSocketMode.Location = new Point(5, 5);
            this.selectSocketMode.Name = "selectSocketMode";
            this.selectSocketMode.Size = new Size(262, 21);
            this.styleSheetManager.SetStyle(this.selectSocketMode, "");
            this.selectSocketMode.TabIndex = 0;
            this.selectSocketMode.ValueMember = "Item";
            this.selectSocketMode.SelectionChangeCommitted += new EventHandler(this.selectSocketMode_SelectionChangeCommitted);
            // 
            // panel51
            // 
            this.panel51.BackColor = Color.Transparent;
            this.panel51.Controls.Add(this.label23);
            this.panel51.Controls.Add(this.labelSocketMode);
            this.panel51.Dock = DockStyle.Left;
            this.panel51.Location = new Point(2, 2);
            this.panel51.Name = "panel51";
            this.panel51.Padding = new Padding(5);
            this.panel51.Size = new Size(177, 32);
            this.styleSheetManager.SetStyle(this.panel51, "labelPanel");
            this.panel51.TabIndex = 0;
            // 
            // label23
            // 
            this.label23.Dock = DockStyle.Fill;
            this.label23.Location = new Point(5, 25);
            this.label23.Name = "label23";
            this.label23.Size = new Size(167, 2);
            this.styleSheetManager.SetStyle(this.label23, "subLabel");
            this.label23.TabIndex = 1;
            // 
            // labelSocketMode
            // 
            this.labelSocketMode.Dock = DockStyle.Top;
            this.labelSocketMode.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelSocketMode.Location = new Point(5, 5);
            this.labelSocketMode.Name = "labelSocketMode";
            this.labelSocketMode.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.labelSocketMode, "mainLabel");
            this.labelSocketMode.TabIndex = 0;
            this.labelSocketMode.Text = "Socket Modus";
            this.labelSocketMode.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // outerPanelSocketPort
            // 
            this.outerPanelSocketPort.Controls.Add(this.panel45);
            this.outerPanelSocketPort.Dock = DockStyle.Top;
            this.outerPanelSocketPort.Location = new Point(10, 10);
            this.outerPanelSocketPort.Name = "outerPanelSocketPort";
            this.outerPanelSocketPort.Padding = new Padding(2);
            this.outerPanelSocketPort.Size = new Size(476, 40);
            this.styleSheetManager.SetStyle(this.outerPanelSocketPort, "outerPanel");
            this.outerPanelSocketPort.TabIndex = 8;
            // 
            // panel45
            // 
            this.panel45.BackColor = Color.WhiteSmoke;
            this.panel45.Controls.Add(this.panel46);
            this.panel45.Controls.Add(this.panel47);
            this.panel45.Dock = DockStyle.Fill;
            this.panel45.Location = new Point(2, 2);
            this.panel45.Name = "panel45";
            this.panel45.Padding = new Padding(2);
            this.panel45.Size = new Size(472, 36);
            this.styleSheetManager.SetStyle(this.panel45, "innerPanel");
            this.panel45.TabIndex = 0;
            // 
            // panel46
            // 
            this.panel46.BackColor = Color.White;
            this.panel46.Controls.Add(this.editSocketPort);
            this.panel46.Dock = DockStyle.Fill;
            this.panel46.Location = new Point(179, 2);
            this.panel46.Name = "panel46";
            this.panel46.Padding = new Padding(5);
            this.panel46.Size = new Size(291, 32);
            this.styleSheetManager.SetStyle(this.panel46, "contentPanel");
            this.panel46.TabIndex = 1;
            // 
            // editSocketPort
            // 
            this.editSocketPort.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.editSocketPort.FormattingEnabled = true;
            this.editSocketPort.Items.AddRange(new object[] {
            "18000",
            "18001",
            "18002"});
            this.editSocketPort.Location = new Point(5, 5);
            this.editSocketPort.Name = "editSocketPort";
            this.editSocketPort.Size = new Size(262, 21);
            this.styleSheetManager.SetStyle(this.editSocketPort, "");
            this.editSocketPort.TabIndex = 0;
            this.editSocketPort.TextChanged += new EventHandler(this.editSocketPort_TextChanged);
            // 
            // panel47
            // 
            this.panel47.BackColor = Color.Transparent;
            this.panel47.Controls.Add(this.label21);
            this.panel47.Controls.Add(this.labelSocketPort);
            this.panel47.Dock = DockStyle.Left;
            this.panel47.Location = new Point(2, 2);
            this.panel47.Name = "panel47";
            this.panel47.Padding = new Padding(5);
            this.panel47.Size = new Size(177, 32);
            this.styleSheetManager.SetStyle(this.panel47, "labelPanel");
            this.panel47.TabIndex = 0;
            // 
            // label21
            // 
            this.label21.Dock = DockStyle.Fill;
            this.label21.Location = new Point(5, 25);
            this.label21.Name = "label21";
            this.label21.Size = new Size(167, 2);
            this.styleSheetManager.SetStyle(this.label21, "subLabel");
            this.label21.TabIndex = 1;
            // 
            // labelSocketPort
            // 
            this.labelSocketPort.Dock = DockStyle.Top;
            this.labelSocketPort.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelSocketPort.Location = new Point(5, 5);
            this.labelSocketPort.Name = "labelSocketPort";
            this.labelSocketPort.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.labelSocketPort, "mainLabel");
            this.labelSocketPort.TabIndex = 0;
            this.labelSocketPort.Text = "Socket Port";
            this.labelSocketPort.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // tabPageDeviceNone
            // 
            this.tabPageDeviceNone.Location = new Point(4, 22);
            this.tabPageDeviceNone.Name = "tabPageDeviceNone";
            this.tabPageDeviceNone.Padding = new Padding(3);
            this.tabPageDeviceNone.Size = new Size(496, 299);
            this.styleSheetManager.SetStyle(this.tabPageDeviceNone, "");
            this.tabPageDeviceNone.TabIndex = 3;
            this.tabPageDeviceNone.Text = "none";
            this.tabPageDeviceNone.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.Controls.Add(this.selectDevice);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(5, 5);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(504, 40);
            this.styleSheetManager.SetStyle(this.panel1, "");
            this.panel1.TabIndex = 1;
            // 
            // selectDevice
            // 
            this.selectDevice.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.selectDevice.DisplayMember = "Label";
            this.selectDevice.DropDownStyle = ComboBoxStyle.DropDownList;
            this.selectDevice.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.selectDevice.FormattingEnabled = true;
            this.selectDevice.Location = new Point(5, 9);
            this.selectDevice.Name = "selectDevice";
            this.selectDevice.Size = new Size(480, 28);
            this.styleSheetManager.SetStyle(this.selectDevice, "");
            this.selectDevice.TabIndex = 1;
            this.selectDevice.ValueMember = "Item";
            this.selectDevice.SelectionChangeCommitted += new EventHandler(this.selectDevice_SelectionChangeCommitted);
            // 
            // panel4
            // 
            this.panel4.BackColor = Color.Transparent;
            this.panel4.Controls.Add(this.subLabelDevice);
            this.panel4.Controls.Add(this.mainLabelDevice);
            this.panel4.Dock = DockStyle.Left;
            this.panel4.Location = new Point(2, 2);
            this.panel4.Name = "panel4";
            this.panel4.Padding = new Padding(5);
            this.panel4.Size = new Size(177, 375);
            this.styleSheetManager.SetStyle(this.panel4, "labelPanel");
            this.panel4.TabIndex = 0;
            // 
            // subLabelDevice
            // 
            this.subLabelDevice.Dock = DockStyle.Fill;
            this.subLabelDevice.Location = new Point(5, 25);
            this.subLabelDevice.Name = "subLabelDevice";
            this.subLabelDevice.Size = new Size(167, 345);
            this.styleSheetManager.SetStyle(this.subLabelDevice, "subLabel");
            this.subLabelDevice.TabIndex = 1;
            this.subLabelDevice.Text = "Einstellungen zur Verbindungsart";
            // 
            // mainLabelDevice
            // 
            this.mainLabelDevice.Dock = DockStyle.Top;
            this.mainLabelDevice.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mainLabelDevice.Location = new Point(5, 5);
            this.mainLabelDevice.Name = "mainLabelDevice";
            this.mainLabelDevice.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.mainLabelDevice, "mainLabel");
            this.mainLabelDevice.TabIndex = 0;
            this.mainLabelDevice.Text = "Verbindung";
            // 
            // outerPanelAdvanced
            // 
            this.outerPanelAdvanced.Controls.Add(this.panelExtendedSettings);
            this.outerPanelAdvanced.Dock = DockStyle.Fill;
            this.outerPanelAdvanced.Location = new Point(0, 448);
            this.outerPanelAdvanced.Name = "outerPanelAdvanced";
            this.outerPanelAdvanced.Padding = new Padding(2);
            this.outerPanelAdvanced.Size = new Size(699, 32);
            this.styleSheetManager.SetStyle(this.outerPanelAdvanced, "outerPanel");
            this.outerPanelAdvanced.TabIndex = 3;
            // 
            // panelExtendedSettings
            // 
            this.panelExtendedSettings.AutoSize = true;
            this.panelExtendedSettings.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panelExtendedSettings.BackColor = Color.WhiteSmoke;
            this.panelExtendedSettings.Controls.Add(this.panel7);
            this.panelExtendedSettings.Controls.Add(this.panel8);
            this.panelExtendedSettings.Dock = DockStyle.Fill;
            this.panelExtendedSettings.Location = new Point(2, 2);
            this.panelExtendedSettings.Name = "panelExtendedSettings";
            this.panelExtendedSettings.Padding = new Padding(2);
            this.panelExtendedSettings.Size = new Size(695, 28);
            this.styleSheetManager.SetStyle(this.panelExtendedSettings, "innerPanel");
            this.panelExtendedSettings.TabIndex = 0;
            // 
            // panel7
            // 
            this.panel7.AutoScroll = true;
            this.panel7.AutoScrollMargin = new Size(10, 10);
            this.panel7.BackColor = Color.White;
            this.panel7.Dock = DockStyle.Fill;
            this.panel7.Location = new Point(179, 2);
            this.panel7.Name = "panel7";
            this.panel7.Padding = new Padding(15, 10, 15, 10);
            this.panel7.Size = new Size(514, 24);
            this.styleSheetManager.SetStyle(this.panel7, "contentPanel");
            this.panel7.TabIndex = 1;
            // 
            // panel8
            // 
            this.panel8.BackColor = Color.Transparent;
            this.panel8.Controls.Add(this.subLabelAdvanced);
            this.panel8.Controls.Add(this.mainLabelAdvanced);
            this.panel8.Dock = DockStyle.Left;
            this.panel8.Location = new Point(2, 2);
            this.panel8.Name = "panel8";
            this.panel8.Padding = new Padding(5);
            this.panel8.Size = new Size(177, 24);
            this.styleSheetManager.SetStyle(this.panel8, "labelPanel");
            this.panel8.TabIndex = 0;
            // 
            // subLabelAdvanced
            // 
            this.subLabelAdvanced.Dock = DockStyle.Fill;
            this.subLabelAdvanced.Location = new Point(5, 25);
            this.subLabelAdvanced.Name = "subLabelAdvanced";
            this.subLabelAdvanced.Size = new Size(167, 0);
            this.styleSheetManager.SetStyle(this.subLabelAdvanced, "subLabel");
            this.subLabelAdvanced.TabIndex = 1;
            this.subLabelAdvanced.Text = "Erweiterte Einstellungen für fortgeschrittene Benutzer";
            // 
            // mainLabelAdvanced
            // 
            this.mainLabelAdvanced.Dock = DockStyle.Top;
            this.mainLabelAdvanced.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mainLabelAdvanced.Location = new Point(5, 5);
            this.mainLabelAdvanced.Name = "mainLabelAdvanced";
            this.mainLabelAdvanced.Size = new Size(167, 20);
            this.styleSheetManager.SetStyle(this.mainLabelAdvanced, "mainLabel");
            this.mainLabelAdvanced.TabIndex = 0;
            this.mainLabelAdvanced.Text = "Erweiterte Einstellungen";
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // ConnectionConfigurationPage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.outerPanelAdvanced);
            this.Controls.Add(this.outerPanelDevice);
            this.Controls.Add(this.outerPanelProtocol);
            this.Name = "ConnectionConfigurationPage";
            this.Size = new Size(699, 480);
            this.styleSheetManager.SetStyle(this, "");
            this.outerPanelProtocol.ResumeLayout(false);
            this.outerPanelProtocol.PerformLayout();
            this.innerPanel.ResumeLayout(false);
            this.contentPanel.ResumeLayout(false);
            this.labelPanel.ResumeLayout(false);
            this.outerPanelDevice.ResumeLayout(false);
            this.outerPanelDevice.PerformLayout();
            this.panelConnection.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.tabControlDevices.ResumeLayout(false);
            this.tabPageSerial.ResumeLayout(false);
            this.panel35.ResumeLayout(false);
            this.panel36.ResumeLayout(false);
            this.panel37.ResumeLayout(false);
            this.panel38.ResumeLayout(false);
            this.panel31.ResumeLayout(false);
            this.panel32.ResumeLayout(false);
            this.panel33.ResumeLayout(false);
            this.panel34.ResumeLayout(false);
            this.panel27.ResumeLayout(false);
            this.panel28.ResumeLayout(false);
            this.panel29.ResumeLayout(false);
            this.panel30.ResumeLayout(false);
            this.panel23.ResumeLayout(false);
            this.panel24.ResumeLayout(false);
            this.panel25.ResumeLayout(false);
            this.panel26.ResumeLayout(false);
            this.panel19.ResumeLayout(false);
            this.panel20.ResumeLayout(false);
            this.panel21.ResumeLayout(false);
            this.panel22.ResumeLayout(false);
            this.panel15.ResumeLayout(false);
            this.panel16.ResumeLayout(false);
            this.panel17.ResumeLayout(false);
            this.panel18.ResumeLayout(false);
            this.tabPageFile.ResumeLayout(false);
            this.outerPanelReadFileName.ResumeLayout(false);
            this.panel39.ResumeLayout(false);
            this.panel43.ResumeLayout(false);
            this.panel43.PerformLayout();
            this.panel44.ResumeLayout(false);
            this.outerPanelReadFilePath.ResumeLayout(false);
            this.panel12.ResumeLayout(false);
            this.panel13.ResumeLayout(false);
            this.panel13.PerformLayout();
            this.panel14.ResumeLayout(false);
            this.outerPanelWriteFileName.ResumeLayout(false);
            this.panel40.ResumeLayout(false);
            this.panel41.ResumeLayout(false);
            this.panel41.PerformLayout();
            this.panel42.ResumeLayout(false);
            this.outerPanelWriteFilePath.ResumeLayout(false);
            this.panel9.ResumeLayout(false);
            this.panel10.ResumeLayout(false);
            this.panel10.PerformLayout();
            this.panel11.ResumeLayout(false);
            this.tabPageSocket.ResumeLayout(false);
            this.outerPanelSocketIP.ResumeLayout(false);
            this.panel53.ResumeLayout(false);
            this.panel54.ResumeLayout(false);
            this.panel54.PerformLayout();
            this.panel55.ResumeLayout(false);
            this.outerPanelSocketMode.ResumeLayout(false);
            this.panel49.ResumeLayout(false);
            this.panel50.ResumeLayout(false);
            this.panel51.ResumeLayout(false);
            this.outerPanelSocketPort.ResumeLayout(false);
            this.panel45.ResumeLayout(false);
            this.panel46.ResumeLayout(false);
            this.panel47.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.outerPanelAdvanced.ResumeLayout(false);
            this.outerPanelAdvanced.PerformLayout();
            this.panelExtendedSettings.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.styleSheetManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components;
        private Panel outerPanelProtocol;
        private Panel innerPanel;
        private Panel contentPanel;
        /// <summary>
        /// Applies the named styles ("outerPanel", "innerPanel", "labelPanel", "contentPanel",
        /// "mainLabel", "subLabel") given in InitializeComponent.
        /// </summary>
        private StyleSheetManager styleSheetManager;
        private Panel labelPanel;
        private Label subLabelProtocol;
        private Label mainLabelProtocol;
        private Panel outerPanelDevice;
        private Panel panelConnection;
        private Panel panel3;
        private Panel panel4;
        private Label subLabelDevice;
        private Label mainLabelDevice;
        private Panel outerPanelAdvanced;
        private Panel panelExtendedSettings;
        /// <summary>
        /// Container for the ProtocolParameterEditor controls that are rebuilt on each protocol
        /// change and flushed by the OK command.
        /// </summary>
        private Panel panel7;
        private Panel panel8;
        private Label subLabelAdvanced;
        private Label mainLabelAdvanced;
        private ComboBox selectProtocol;
        private Panel panel1;
        private ComboBox selectDevice;
        /// <summary>
        /// Its selected tab is set only in code, from the runtime type of the connection's device.
        /// </summary>
        private HiddenTabsControl tabControlDevices;
        private TabPage tabPageSerial;
        private TabPage tabPageFile;
        private TabPage tabPageSocket;
        private Panel outerPanelWriteFilePath;
        private Panel panel9;
        private Panel panel10;
        private Button chooseWriteFilePath;
        private TextBox editWriteFilePath;
        private Panel panel11;
        private Label label1;
        private Label labelExportFolder;
        private Panel outerPanelReadFilePath;
        private Panel panel12;
        private Panel panel13;
        private Button chooseReadFilePath;
        private TextBox editReadFilePath;
        private Panel panel14;
        private Label label3;
        private Label labelImportFolder;
        private Panel panel15;
        private Panel panel16;
        private Panel panel17;
        private ComboBox selectSerialPort;
        private Panel panel18;
        private Label label5;
        private Label labelInterface;
        private Panel panel35;
        private Panel panel36;
        private Panel panel37;
        private Panel panel38;
        private Label label15;
        private Label labelHanshake;
        private Panel panel31;
        private Panel panel32;
        private Panel panel33;
        private ComboBox selectSerialStopBits;
        private Panel panel34;
        private Label label13;
        private Label labelStopbits;
        private Panel panel27;
        private Panel panel28;
        private Panel panel29;
        private ComboBox selectSerialParity;
        private Panel panel30;
        private Label label11;
        private Label labelParity;
        private Panel panel23;
        private Panel panel24;
        private Panel panel25;
        private ComboBox selectSerialDataBits;
        private Panel panel26;
        private Label label9;
        private Label labelDatabits;
        private Panel panel19;
        private Panel panel20;
        private Panel panel21;
        private ComboBox selectSerialBaudRate;
        private Panel panel22;
        private Label label7;
        private Label labelBaudRate;
        private TabPage tabPageDeviceNone;
        private Panel outerPanelWriteFileName;
        private Panel panel40;
        private Panel panel41;
        private Button chooseWriteFileName;
        private TextBox editWriteFileName;
        private Panel panel42;
        private Label label17;
        private Label labelExportFile;
        private Panel outerPanelReadFileName;
        private Panel panel39;
        private Panel panel43;
        private Button chooseReadFileName;
        private TextBox editReadFileName;
        private Panel panel44;
        private Label label19;
        private Label labelImportFile;
        private Panel outerPanelSocketIP;
        private Panel panel53;
        private Panel panel54;
        private TextBox editSocketIP;
        private Panel panel55;
        private Label label25;
        private Label labelNameIP;
        private Panel outerPanelSocketMode;
        private Panel panel49;
        private Panel panel50;
        private ComboBox selectSocketMode;
        private Panel panel51;
        private Label label23;
        private Label labelSocketMode;
        private Panel outerPanelSocketPort;
        private Panel panel45;
        private Panel panel46;
        private Panel panel47;
        private Label label21;
        private Label labelSocketPort;
        /// <summary>
        /// An editable ComboBox: three preset ports are offered, but any text can be typed, and
        /// editSocketPort_TextChanged parses it.
        /// </summary>
        private ComboBox editSocketPort;
        /// <summary>
        /// Shows the messages set by validateInput next to the failing controls, without blinking.
        /// </summary>
        private ErrorProvider errorProvider;
        /// <summary>
        /// Handshake options. Item 0 is kept exclusive of the others by
        /// multiselectSerialHandshake_ItemCheck.
        /// </summary>
        private CheckedListBox multiselectSerialHandshake;
		#endregion

		#region Verarbeitung des Wahlzustandsereignisses

		/// <summary>
		/// Returns true as soon as one parameter is PUBLIC. A null protocol, a null parameter list
		/// or a list with no PUBLIC entries all give false.
		/// </summary>
		private bool HasPublicParameters (Protocol protocol)
		{
			if (protocol == null || protocol.Parameters == null) {
				return false;
			}
			foreach (ProtocolParameter parameter in protocol.Parameters) {
				if (parameter.Visibility == ProtocolParameterVisibility.PUBLIC) {
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Runs on a user change and when called directly from the Connection and
        /// ProtocolDictionary setters. It rebuilds the advanced section, stores the model on the
        /// connection, then refreshes the device section.
        /// </summary>
        private void selectProtocol_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // ValueMember is "Item", so SelectedValue is the Model wrapped by the list entry, or
            // null when nothing is selected.
            Model selectedModel = (Model)selectProtocol.SelectedValue;
            Protocol selectedProtocol = null;
            if (selectedModel != null)
            {
                selectedProtocol = selectedModel.Protocol;
            }
            if (!HasPublicParameters(selectedProtocol))
            {
                // With no public parameters, old editors are removed and the whole advanced
                // section is hidden.
                panel7.Controls.Clear();
                panelExtendedSettings.Visible = false;
            }
            else
            {
                panel7.Controls.Clear();
                foreach (ProtocolParameter parameter in selectedProtocol.Parameters)
                {
                    if (parameter.Visibility == ProtocolParameterVisibility.PUBLIC)
                    {
                        ProtocolParameter existingParameter = null;
                        if (connection != null && connection.Parameters != null && connection.Parameters.Count > 0)
                        {
                            // Takes the first connection parameter with the same name as the
                            // protocol parameter, so the editor can start from the value already
                            // saved.
                            existingParameter = connection.Parameters.Find(delegate(ProtocolParameter parm)
                            {
                                return parm.Name == parameter.Name;
                            });
                        }
                        // The first callback removes the saved parameter with that name from the
                        // connection. The second appends a parameter to the connection, creating
                        // the list if needed. Nothing happens in either when no connection is set.
                        ProtocolParameterEditor editor = new ProtocolParameterEditor(parameter, existingParameter, delegate(ProtocolParameter deleteParameter)
                        {
                            if (connection != null && connection.Parameters != null && connection.Parameters.Count > 0)
                            {
                                ProtocolParameter existingProtocolParameter = connection.Parameters.Find(delegate(ProtocolParameter pParm)
                                {
                                    return pParm.Name == deleteParameter.Name;
                                });
                                if (existingProtocolParameter != null)
                                {
                                    connection.Parameters.Remove(existingProtocolParameter);
                                }
                            }

                        }, delegate(ProtocolParameter protParameter)
                        {
                            if (connection != null)
                            {
                                if (connection.Parameters == null)
                                {
                                    connection.Parameters = new List<ProtocolParameter>();
                                }
                                connection.Parameters.Add(protParameter);
                            }
                        });

                        // As with the designer rows, a later-added editor is docked first, so the
                        // last public parameter appears at the top.
                        editor.Dock = DockStyle.Top;
                        panel7.Controls.Add(editor);
                    }
                }

                panelExtendedSettings.Visible = true;
            }

            if (this.Connection != null)
            {
                // The model is stored before Connection.Protocol is checked on the next line.
                Connection.Model = selectedModel;

                if (this.Connection.Protocol != null)
                {
                    // The devices come from the selected protocol's SupportedDevices and are shown
                    // by "Kind".
                    TranslatedList<ConnectionDevice> devices = new TranslatedList<ConnectionDevice>(selectedProtocol.SupportedDevices.Values, "Kind", false);
                    selectDevice.DataSource = devices;
                    // A protocol with no supported devices hides the device section entirely.
                    if (devices.Count == 0)
                    {
                        outerPanelDevice.Visible = false;
                    }
                    else
                    {
                        outerPanelDevice.Visible = true;
                        if (Connection.Device != null)
                        {
                            // Matches the stored device by Kind. If several entries match, the
                            // last one stays selected; if none match, the selection the binding
                            // chose is kept.
                            for (int i = 0; i < devices.Count; i++)
                            {
                                if (devices[i].Item.Kind.Equals(Connection.Device.Kind))
                                {
                                    selectDevice.SelectedIndex = i;
                                }
                            }
                        }
                        else
                        {
                            selectDevice.SelectedIndex = 0;
                        }
                    }
                }
                else
                {
                    // Without a protocol the device list is emptied, so the following call finds
                    // no selected device and returns at once.
                    selectDevice.DataSource = null;
                }

                // Called directly because changing the DataSource or the index in code does not
                // raise SelectionChangeCommitted.
                selectDevice_SelectionChangeCommitted(null, null);
            }

        }

        /// <summary>
        /// Makes the connection's device match the selected list entry, then shows the matching tab
        /// and loads its values.
        /// </summary>
        private void selectDevice_SelectionChangeCommitted (object sender, EventArgs e)
        {
            ConnectionDevice device = (ConnectionDevice) selectDevice.SelectedValue;

            if (device == null)
            {
                return;
            }
            
            if (this.Connection != null && device != null)
            {
                // Add or Change
                if ((this.Connection.Device == null) || (!this.Connection.Device.GetType().Equals(device.GetType()))) {
                    device = this.Connection.Device = (ConnectionDevice) Activator.CreateInstance(device.GetType());
                } else {
                    device = this.Connection.Device;
                }
            }

            if (device == null)
            {
                // Kein Gerät
                this.tabControlDevices.SelectedTab = this.tabPageDeviceNone;
            }
            else if (device is ConnectionDeviceFile)
            {
                // Datei als Schnittstelle
                this.tabControlDevices.SelectedTab = this.tabPageFile;
                ConnectionDeviceFile fileDevice = (ConnectionDeviceFile)device;
                if (fileDevice != null)
                {
                    // The defaults decide which file sections exist even when the device itself
                    // has no value set yet.
                    ConnectionDeviceFile fileDefault = (ConnectionDeviceFile)fileDevice.DefaultValues;
                    // Schreiben
                    if (fileDevice.WriteFile != null || (fileDefault != null && fileDefault.WriteFile != null))
                    {
                        this.outerPanelWriteFilePath.Visible = true;
                        this.outerPanelWriteFileName.Visible = true;
                        if (fileDevice.WriteFile == null)
                        {
                            // Creates the write-file object so the TextChanged handlers, which use
                            // device.WriteFile without a null check, have a target.
                            fileDevice.WriteFile = new WriteFile();
                        }
                        // Setting Text raises editWriteFilePath_TextChanged, so the shown value is
                        // written back through PathOrDefault at once.
                        this.editWriteFilePath.Text = fileDevice.WriteFile.PathOrDefault;
                        this.editWriteFileName.Text = fileDevice.WriteFile.NameOrDefault;
                        // When the defaults fix a name and the device has none of its own, the
                        // name field is locked and only the folder can be edited. In every other
                        // case only the name field is editable. Example: default name set, device
                        // name null → name disabled, path enabled.
                        if (fileDefault != null && fileDefault.WriteFile != null && fileDefault.WriteFile.Name != null && fileDevice.WriteFile != null && fileDevice.WriteFile.Name == null) {
                            outerPanelWriteFileName.Enabled = false;
                            outerPanelWriteFilePath.Enabled = true;
                        } else {
                            outerPanelWriteFileName.Enabled = true;
                            outerPanelWriteFilePath.Enabled = false;
                        }

                    }
                    else
                    {
                        this.outerPanelWriteFilePath.Visible = false;
                        this.outerPanelWriteFileName.Visible = false;
                    }

					
                    // Lesen
                    if (fileDevice.ReadFiles.Count > 0 || (fileDefault != null && fileDefault.ReadFiles.Count > 0))
                    {
                        ReadFile file;
                        if (fileDevice.ReadFiles.Count > 0) {
                            file = fileDevice.ReadFiles[0];
                        } else {
                            fileDevice.AddReadFile(file = new ReadFile());
                        }

                        ReadFile defaultFile;
                        if (fileDefault == null || fileDefault.ReadFiles.Count == 0) {
                            defaultFile = null;
                        } else {
                            defaultFile = fileDefault.ReadFiles[0];
                        }

                        this.outerPanelReadFilePath.Visible = true;
                        this.outerPanelReadFileName.Visible = true;
                        this.editReadFilePath.Text = file.PathOrDefault;
                        this.editReadFileName.Text = file.NameOrDefault;
                        // Same locking rule as for the write file, applied to the first read file
                        // and the first default read file.
                        if (defaultFile != null && defaultFile.Name != null && file != null && file.Name == null) {
                            outerPanelReadFileName.Enabled = false;
                            outerPanelReadFilePath.Enabled = true;
                        } else {
                            outerPanelReadFileName.Enabled = true;
                            outerPanelReadFilePath.Enabled = false;
                        }
                    }
                    else
                    {
                        this.outerPanelReadFilePath.Visible = false;
                        this.outerPanelReadFileName.Visible = false;
                    }
                }
            }
            else if (device is ConnectionDeviceSerial)
            {
                // Serielle Schnittstelle als Schnittstelle
                this.tabControlDevices.SelectedTab = this.tabPageSerial;
                // The option lists come from ConfigValueProvider for this connection. Rebinding
                // them does not raise SelectionChangeCommitted, so no device value is overwritten
                // here.
                selectSerialPort.DataSource = ConfigValueProvider.GetAvailableSerialPorts(this.Connection);
                selectSerialBaudRate.DataSource = ConfigValueProvider.GetAvailableBaudRates(this.Connection);
                selectSerialDataBits.DataSource = ConfigValueProvider.GetAvailableDataBits(this.Connection);
                selectSerialParity.DataSource = ConfigValueProvider.GetAvailableParities(this.Connection);
                selectSerialStopBits.DataSource = ConfigValueProvider.GetAvailableStopBits(this.Connection);
                multiselectSerialHandshake.DataSource = ConfigValueProvider.GetAvailableHandshakes(this.Connection);

                ConnectionDeviceSerial serialDevice = (ConnectionDeviceSerial)device;
                if (serialDevice != null)
                {
                    // A null value selects the first entry on screen only. The device is written
                    // only when the user changes the selection.
                    updateComboboxSelection(selectSerialPort, serialDevice.PortOrDefault);
                    updateComboboxSelection(selectSerialBaudRate, serialDevice.BaudRateOrDefault);
                    updateComboboxSelection(selectSerialDataBits, serialDevice.DataBitsOrDefault);
                    updateComboboxSelection(selectSerialParity, serialDevice.ParityOrDefault);
                    updateComboboxSelection(selectSerialStopBits, serialDevice.StopBitsOrDefault);
                    // The stored handshake value is split into modes, and each mode found in the
                    // list is checked.
                    this.updateCheckedListBoxSelection(multiselectSerialHandshake, ConfigValueProvider.SplitHandshakeModes(serialDevice.HandshakeOrDefault));
                }
            }
            else if (device is ConnectionDeviceSocket)
            {
                // Socket als Schnittstelle
                this.tabControlDevices.SelectedTab = this.tabPageSocket;
                ConnectionDeviceSocket socketDevice = (ConnectionDeviceSocket)device;
                selectSocketMode.DataSource = ConfigValueProvider.GetAvailableSocketModes(this.Connection);
                // The port is shown as text. A null port gives an empty field, which
                // editSocketPort_TextChanged then stores as null again.
                if (socketDevice.PortOrDefault != null)
                {
                    editSocketPort.Text = socketDevice.PortOrDefault.ToString();
                }
                else
                {
                    editSocketPort.Text = "";
                }
                editSocketIP.Text = socketDevice.IPOrDefault;
                updateComboboxSelection(selectSocketMode, socketDevice.ServerOrDefault);
                // The IP field is enabled only when the mode is explicitly false. Both true and
                // null disable it, because false.Equals(null) is false.
                if (false.Equals(socketDevice.ServerOrDefault)){
                    outerPanelSocketIP.Enabled = true;
                } else {
                    outerPanelSocketIP.Enabled = false;
                }

            }

        }

        /// <summary>
        /// A null value picks index 0. Otherwise the value is matched against each entry's "Item"
        /// through ValueMember.
        /// </summary>
        private void updateComboboxSelection(ComboBox comboBox, object selectedValue) {
            if (selectedValue == null) {
                comboBox.SelectedIndex = 0;
            } else {
                comboBox.SelectedValue = selectedValue;
            }
        }

		/// <summary>
		/// Unchecks every item, then checks each item whose wrapped value equals one of
		/// selectedValues. Each SetItemChecked that changes a state raises ItemCheck, so the
		/// exclusivity rules of multiselectSerialHandshake_ItemCheck also apply during this loop.
		/// </summary>
		private void updateCheckedListBoxSelection<T>(CheckedListBox checkedListBox, T[] selectedValues) {

			// clear current selection
			for (int i = 0; i < checkedListBox.Items.Count; i++) {
				checkedListBox.SetItemChecked (i, false);
			}

			// select specified items
			foreach (T selectedValue in selectedValues) {
				int index = ItemIndexOf<T> (checkedListBox, selectedValue);
				if (index >= 0) {
					checkedListBox.SetItemChecked (index, true);
				}
			}

		}

		/// <summary>
		/// Linear search comparing each entry's Item with value through Equals. Entries that are
		/// not TranslatedListItem of T are skipped, and -1 means no match.
		/// </summary>
		private int ItemIndexOf<T>(CheckedListBox checkedListBox, object value) {
			for (int i = 0; i < checkedListBox.Items.Count; i++) {
				object item = checkedListBox.Items [i];
				if (item is TranslatedList<T>.TranslatedListItem) { 
					if (((TranslatedList<T>.TranslatedListItem)item).Item.Equals (value)) {
						return i;
					}
				}
			}
			return -1;
		}

        /// <summary>
        /// Raised only by user changes. The device is cast to ConnectionDeviceSerial because this
        /// list is reachable only on the serial tab.
        /// </summary>
        private void selectSerialPort_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (this.Connection == null)
            {
                return;
            }

            ConnectionDeviceSerial device = (ConnectionDeviceSerial)this.Connection.Device;
            // SelectedValue is unboxed to int?, so the port list's Item values are expected to be
            // ints or null.
            int? port = (int?)selectSerialPort.SelectedValue;
            device.PortOrDefault = port;
        }

        private void selectSerialBaudRate_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (this.Connection == null)
            {
                return;
            }

            ConnectionDeviceSerial device = (ConnectionDeviceSerial)this.Connection.Device;
            // The baud rate list's Item values are unboxed as long, not int.
            long? baudRate = (long?)selectSerialBaudRate.SelectedValue;
            device.BaudRateOrDefault = baudRate;
        }

        private void selectSerialDataBits_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (this.Connection == null)
            {
                return;
            }

            ConnectionDeviceSerial device = (ConnectionDeviceSerial)this.Connection.Device;
            int? dataBits = (int?)selectSerialDataBits.SelectedValue;
            device.DataBitsOrDefault = dataBits;
        }

        private void selectSerialParity_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (this.Connection == null)
            {
                return;
            }

            ConnectionDeviceSerial device = (ConnectionDeviceSerial)this.Connection.Device;
            string parity = (string)selectSerialParity.SelectedValue;
            device.ParityOrDefault = parity;
        }

        private void selectSerialStopBits_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (this.Connection == null)
            {
                return;
            }

            ConnectionDeviceSerial device = (ConnectionDeviceSerial)this.Connection.Device;
            string stopBits = (string)selectSerialStopBits.SelectedValue;
            device.StopBitsOrDefault = stopBits;
        }

		/// <summary>
		/// The array has one slot per checked item. A checked entry that is not a
		/// TranslatedListItem of T leaves default(T) in its slot, which is null for string.
		/// </summary>
		private T[] AsArray<T>(CheckedListBox.CheckedItemCollection checkedItems) {
			T[] values = new T[checkedItems.Count];
			for (int i = 0; i < checkedItems.Count; i++) {
				object item = checkedItems [i];
				if (item is TranslatedList<T>.TranslatedListItem) {
					values [i] = ((TranslatedList<T>.TranslatedListItem) item).Item;
				}
			}
			return values;
		}

        /// <summary>
        /// The folder dialog starts at the current text. Cancelling leaves the field unchanged; OK
        /// updates it, and its TextChanged handler stores the value.
        /// </summary>
        private void chooseWriteFilePath_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.SelectedPath = this.editWriteFilePath.Text;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.editWriteFilePath.Text = dialog.SelectedPath;
            }
        }
        /// <summary>
        /// SaveFileDialog.FileName is returned with its folder, so the name box receives the full
        /// path chosen.
        /// </summary>
        private void chooseWriteFileName_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = this.editWriteFileName.Text;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.editWriteFileName.Text = dialog.FileName;
            }
        }
        private void chooseReadFilePath_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.SelectedPath = this.editReadFilePath.Text;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.editReadFilePath.Text = dialog.SelectedPath;
            }
        }
        /// <summary>
        /// Uses a save dialog as well, so the chosen file does not have to exist. The full path
        /// goes into the read-file name box.
        /// </summary>
        private void chooseReadFileName_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = this.editReadFileName.Text;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.editReadFileName.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// TextChanged also fires when code sets Text, so values loaded in
        /// selectDevice_SelectionChangeCommitted are written straight back.
        /// </summary>
        private void editWriteFilePath_TextChanged(object sender, EventArgs e)
        {
            if (this.Connection == null)
            {
                return;
            }

            ConnectionDeviceFile device = (ConnectionDeviceFile)this.Connection.Device;
            device.WriteFile.PathOrDefault = this.editWriteFilePath.Text;
        }
        private void editWriteFileName_TextChanged(object sender, EventArgs e)
        {
            if (this.Connection == null)
            {
                return;
            }

            ConnectionDeviceFile device = (ConnectionDeviceFile)this.Connection.Device;
            device.WriteFile.NameOrDefault = this.editWriteFileName.Text;
        }

        /// <summary>
        /// Read-file handlers write into FirstReadFile and skip the update when the device has no
        /// read file.
        /// </summary>
        private void editReadFileName_TextChanged(object sender, EventArgs e)
        {
            if (this.Connection == null)
            {
                return;
            }

            ConnectionDeviceFile device = (ConnectionDeviceFile)this.Connection.Device;
            if (device.FirstReadFile != null) {
                device.FirstReadFile.NameOrDefault = this.editReadFileName.Text;
            }
        }
        private void editReadFilePath_TextChanged(object sender, EventArgs e)
        {
            if (this.Connection == null)
            {
                return;
            }

            ConnectionDeviceFile device = (ConnectionDeviceFile)this.Connection.Device;
            if (device.FirstReadFile != null) {
                device.FirstReadFile.PathOrDefault = this.editReadFilePath.Text;
            }
        }

        /// <summary>
        /// An empty field stores null. Text that is not an int is replaced by the last stored port,
        /// or emptied. Example: stored 18000, typed "18000x" → TryParse fails → text reset to
        /// "18000" → the handler runs again and stores 18000. Text outside the int range also fails
        /// TryParse and reverts; a negative number parses and is stored.
        /// </summary>
        private void editSocketPort_TextChanged(object sender, EventArgs e)
        {
            if (this.Connection == null)
            {
                return;
            }

            ConnectionDeviceSocket device = (ConnectionDeviceSocket)this.Connection.Device;
            string text = this.editSocketPort.Text;
            if (text.Equals("")) {
                device.PortOrDefault = null;
            } else {
                int port;
                if (!Int32.TryParse(text, out port)) {
                    if (device.PortOrDefault != null) {
                        this.editSocketPort.Text = device.PortOrDefault.ToString();
                    } else {
                        this.editSocketPort.Text = "";
                    }
                } else {
                    device.PortOrDefault = port;
                }
            }
        }

        /// <summary>
        /// Stores the chosen mode, then applies the same rule as the loader: the IP field is
        /// editable only for an explicit false.
        /// </summary>
        private void selectSocketMode_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (this.Connection == null)
            {
                return;
            }

            ConnectionDeviceSocket device = (ConnectionDeviceSocket)this.Connection.Device;
            bool? isServer = (bool?)selectSocketMode.SelectedValue;
            device.ServerOrDefault = isServer;

            if (false.Equals(device.ServerOrDefault))
            {
                outerPanelSocketIP.Enabled = true;
            }
            else {
                outerPanelSocketIP.Enabled = false;
            }
        }

        private void editSocketIP_TextChanged(object sender, EventArgs e)
        {
            if (this.Connection == null)
            {
                return;
            }

            ConnectionDeviceSocket device = (ConnectionDeviceSocket)this.Connection.Device;
            device.IPOrDefault = this.editSocketIP.Text;
        }

        /// <summary>
        /// Nothing is committed unless validateInput passes.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
			if (this.validateInput ()) {
				if (this.Connection.Device is ConnectionDeviceSerial) {
					ConnectionDeviceSerial device = (ConnectionDeviceSerial)this.Connection.Device;
					// The handshake is written only here, not when boxes are ticked. The checked
					// values are combined into one setting by ConfigValueProvider.
					device.HandshakeOrDefault = ConfigValueProvider.CombineHandshakeModes (this.AsArray<string> (multiselectSerialHandshake.CheckedItems));
				}

				// Each editor's pending value is flushed before leaving. The editors use the add
				// and remove callbacks set up in selectProtocol_SelectionChangeCommitted.
				foreach (object control in panel7.Controls) {
					if (control is ProtocolParameterEditor) {
						ProtocolParameterEditor parameterEditor = (ProtocolParameterEditor)control;
						parameterEditor.FlushChanges ();
					}
				}
					
				PageNavigationView.NavigateBack();
			}
        }

        /// <summary>
        /// Marks a PageFunction parent as cancelled so it can tell this exit from OK, then
        /// navigates back.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
			if( this.Parent is PageFunction ) {
				((PageFunction)this.Parent).IsCancelled = true;
			}
            PageNavigationView.NavigateBack();
        }

        /// <summary>
        /// Checks every rule without stopping at the first failure, so every bad field gets its own
        /// error mark. It clears the mark on each checked field that passes. Only the fields of the
        /// current device type are checked.
        /// </summary>
        private Boolean validateInput()
        {
            Boolean valid = true;
            if (this.selectProtocol.SelectedValue == null)
            {
                errorProvider.SetError(this.selectProtocol, I18NDictionary.CurrentI18NDictionary.getI18N("select protocol"));
                valid = false;
            }
            else {
                errorProvider.SetError(this.selectProtocol, null);
            }

            if (this.connection.Device is ConnectionDeviceSerial)
            {
                ConnectionDeviceSerial serialDevice = (ConnectionDeviceSerial) this.connection.Device;
                if (serialDevice.PortOrDefault == null)
                {
                    errorProvider.SetError(this.selectSerialPort, I18NDictionary.CurrentI18NDictionary.getI18N("select serial port"));
                    valid = false;
                }
                else
                {
                    errorProvider.SetError(this.selectSerialPort, null);
                }
            }
            else if (this.connection.Device is ConnectionDeviceSocket)
            {
                ConnectionDeviceSocket socketDevice = (ConnectionDeviceSocket)this.connection.Device;
                if (socketDevice.PortOrDefault == null)
                {
                    errorProvider.SetError(this.editSocketPort, I18NDictionary.CurrentI18NDictionary.getI18N("enter socket port"));
                    valid = false;
                }
                else
                {
                    errorProvider.SetError(this.editSocketPort, null);
                }
                if (socketDevice.ServerOrDefault == null)
                {
                    errorProvider.SetError(this.selectSocketMode, I18NDictionary.CurrentI18NDictionary.getI18N("select socket mode"));
                    valid = false;
                }
                else
                {
                    errorProvider.SetError(this.selectSocketMode, null);
                }
            }
            else if (this.connection.Device is ConnectionDeviceFile)
            {
                ConnectionDeviceFile fileDevice = (ConnectionDeviceFile)this.connection.Device;
                // A write-file name is required only when the device has a write file.
                if (fileDevice.WriteFile != null && fileDevice.WriteFile.NameOrDefault == null)
                {
                    errorProvider.SetError(this.editWriteFileName, I18NDictionary.CurrentI18NDictionary.getI18N("enter writefile name"));
                    valid = false;
                }
                else
                {
                    errorProvider.SetError(this.editWriteFileName, null);
                }
                // Read-file name is required only when a first read file exists.
                if (fileDevice.FirstReadFile != null && fileDevice.FirstReadFile.NameOrDefault == null)
                {
                    errorProvider.SetError(this.editReadFileName, I18NDictionary.CurrentI18NDictionary.getI18N("enter readfile name"));
                    valid = false;
                }
                else
                {
                    errorProvider.SetError(this.editReadFileName, null);
                }
            }
            return valid;
        }

        /// <summary>
        /// Set while the handler below changes check states itself, because those SetItemChecked
        /// calls raise ItemCheck again. It stops them from being handled a second time.
        /// </summary>
        private bool multiselectSerialHandshake_ItemCheck_PreventRecursion = false;
		/// <summary>
		/// Keeps two rules: item 0 excludes all others, and at least one item stays checked.
		/// ItemCheck fires before the new state is applied, so e.NewValue is the pending change.
		/// </summary>
		private void multiselectSerialHandshake_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			if (this.multiselectSerialHandshake_ItemCheck_PreventRecursion) { return; }

			multiselectSerialHandshake_ItemCheck_PreventRecursion = true;

			// Checking item 0 unchecks every other item.
			if (e.Index == 0 && e.NewValue == CheckState.Checked) {
				for (int i = 1; i < multiselectSerialHandshake.Items.Count; i++) {
					this.multiselectSerialHandshake.SetItemChecked (i, false);
				}
			} else if (e.Index > 0 && e.NewValue == CheckState.Checked) {
				this.multiselectSerialHandshake.SetItemChecked (0, false);
			} else if (e.NewValue == CheckState.Unchecked) {
				bool selectionIsEmpty = true;
				// Looks for another checked item. e.Index is skipped because its state has not
				// changed yet.
				for (int i = 0; i < multiselectSerialHandshake.Items.Count; i++) {
					if (i != e.Index) {
						if (multiselectSerialHandshake.GetItemChecked (i)) {
							selectionIsEmpty = false;
						}
					}
				}
				// Unchecking the last checked item is not allowed. Example: only item 0 checked
				// and the user unchecks it → the change is reversed through e.NewValue. Only item
				// 2 checked and the user unchecks it → item 0 is checked instead.
				if (selectionIsEmpty) {
					if (e.Index == 0) {
						e.NewValue = CheckState.Checked;
					} else {
						this.multiselectSerialHandshake.SetItemChecked (0, true);
					}
				}
			}

			multiselectSerialHandshake_ItemCheck_PreventRecursion = false;
		}

        #endregion

    }
}
