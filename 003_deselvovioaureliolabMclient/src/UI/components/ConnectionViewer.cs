/*
 * Shows one Connection as a rounded card, with the vendor, protocol and device labels on the left
 * and edit/delete links in a panel on the right. Setting the Connection property fills the labels
 * and lays out the links from AllowEdit and AllowDelete, so both flags must be set before it.
 * Clicking a link raises EditConnection or DeleteConnection for the shown connection.
 */
using System.Windows.Forms;
using de.selvovio.aurelio.labM.client.config.model;
using de.selvovio.aurelio.labM.client.util;
using System.ComponentModel;
using System.Drawing;

namespace de.selvovio.aurelio.labM.client.UI.components
{
    public class ConnectionViewer : UserControl
    {
        /// <summary>
        /// Handlers of both events receive the clicked link label as sender and the connection this
        /// viewer shows.
        /// </summary>
        public delegate void DeleteConnectionHandler(object sender, Connection connection);

        public delegate void EditConnectionHandler(object sender, Connection connection);        

        private Connection connection;

        private IContainer components = null;
        private DivPanel divPanel1;
        private Label labelDevice;
        private Label labelProtocol;
        private Label labelVendor;
        private Panel panel1;
        private LinkLabel linkEdit;
        private LinkLabel linkDelete;

        public ConnectionViewer()
        {
            // InitializeComponent has to run first because it creates the link labels whose
            // designer texts are replaced with localized ones here.
            InitializeComponent();

            linkEdit.Text = I18NDictionary.CurrentI18NDictionary.getI18N("linkEdit");
            linkDelete.Text = I18NDictionary.CurrentI18NDictionary.getI18N("linkDelete");
        }

        [DefaultValue(true)]
        public bool AllowEdit { get; set; }

        [DefaultValue(false)]
        public bool AllowDelete { get; set; }

        /// <summary>
        /// The setter is the only caller of update(), so changing AllowEdit or AllowDelete
        /// afterwards does not re-layout the links.
        /// </summary>
        public Connection Connection
        {
            get { return connection; }
            set
            {
                connection = value;
                update();
            }
        }

        private void update()
        {
            // Both labels are blanked when there is no protocol, so a viewer given a new
            // connection shows no stale values; the protocol label takes its text from Model, not
            // Protocol.
            if (connection.Protocol != null)
            {
                labelProtocol.Text = connection.Model.Description;
                labelVendor.Text = connection.Protocol.Vendor;
            }
            else
            {
                labelProtocol.Text = "";
                labelVendor.Text = "";
            }

            // With no device, the device label keeps whatever text it had before.
            if (connection.Device != null)
            {
                labelDevice.Text = connection.Device.Description;
            }

            // With both links, edit docks to the top and delete to the bottom of the panel; a
            // single link fills the panel; with neither, both are hidden.
            if (AllowDelete && AllowEdit)
            {
                linkEdit.Visible = true;
                linkEdit.Dock = DockStyle.Top;

                linkDelete.Visible = true;
                linkDelete.Dock = DockStyle.Bottom;
            }
            else if (AllowDelete)
            {
                linkEdit.Visible = false;

                linkDelete.Visible = true;
                linkDelete.Dock = DockStyle.Fill;
            }
            else if (AllowEdit)
            {
                linkEdit.Visible = true;
                linkDelete.Visible = false;
                linkEdit.Dock = DockStyle.Fill;
            }
            else
            {
                linkEdit.Visible = false;
                linkDelete.Visible = false;
            }
        }

        public event DeleteConnectionHandler DeleteConnection;

        private void linkDelete_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The sender passed on is the link label, not this control.
            DeleteConnection(sender, Connection);
        }

        public event EditConnectionHandler EditConnection;

        private void linkEdit_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            EditConnection(sender, Connection);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a DivPanel inset 10px holds three top-docked labels and a 140px
        /// right-docked panel containing the two links.
        /// </summary>
        private void InitializeComponent()
        {
            this.divPanel1 = new DivPanel();
            this.labelDevice = new Label();
            this.labelProtocol = new Label();
            this.labelVendor = new Label();
            this.panel1 = new Panel();
            this.linkEdit = new LinkLabel();
            this.linkDelete = new LinkLabel();
            this.divPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // divPanel1
            // 
            this.divPanel1.BorderColor = Color.Gray;
            this.divPanel1.Controls.Add(this.labelDevice);
            this.divPanel1.Controls.Add(this.labelProtocol);
            this.divPanel1.Controls.Add(this.labelVendor);
            this.divPanel1.Controls.Add(this.panel1);
            this.divPanel1.Dock = DockStyle.Fill;
            this.divPanel1.GradientEndColor = Color.WhiteSmoke;
            this.divPanel1.GradientStartColor = Color.WhiteSmoke;
            this.divPanel1.Image = null;
            this.divPanel1.ImageLocation = new Point(4, 4);
            this.divPanel1.Location = new Point(10, 10);
            this.divPanel1.Name = "divPanel1";
            this.divPanel1.Padding = new Padding(15);
            this.divPanel1.RoundCornerRadius = 15;
            this.divPanel1.ShadowOffSet = 0;
            this.divPanel1.Size = new Size(492, 95);
            this.divPanel1.TabIndex = 0;
            // 
            // labelDevice
            // 
            this.labelDevice.AutoSize = true;
            this.labelDevice.BackColor = Color.Transparent;
            this.labelDevice.Dock = DockStyle.Top;
            this.labelDevice.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelDevice.Location = new Point(15, 57);
            this.labelDevice.Name = "labelDevice";
            this.labelDevice.Size = new Size(0, 17);
            this.labelDevice.TabIndex = 3;
            // 
            // labelProtocol
            // 
            this.labelProtocol.AutoSize = true;
            this.labelProtocol.BackColor = Color.Transparent;
            this.labelProtocol.Dock = DockStyle.Top;
            this.labelProtocol.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelProtocol.Location = new Point(15, 32);
            this.labelProtocol.Name = "labelProtocol";
            this.labelProtocol.Padding = new Padding(0, 0, 0, 5);
            this.labelProtocol.Size = new Size(75, 25);
            this.labelProtocol.TabIndex = 2;
            this.labelProtocol.Text = "Protocol";
            // 
            // labelVendor
            // 
            this.labelVendor.AutoSize = true;
            this.labelVendor.BackColor = Color.Transparent;
            this.labelVendor.Dock = DockStyle.Top;
            this.labelVendor.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelVendor.Location = new Point(15, 15);
            this.labelVendor.Name = "labelVendor";
            this.labelVendor.Size = new Size(54, 17);
            this.labelVendor.TabIndex = 1;
            this.labelVendor.Text = "Vendor";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.linkEdit);
            this.panel1.Controls.Add(this.linkDelete);
            this.panel1.Dock = DockStyle.Right;
            this.panel1.Location = new Point(337, 15);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new Padding(0, 10, 0, 10);
            this.panel1.Size = new Size(140, 65);
            this.panel1.TabIndex = 4;
            // 
            // linkEdit
            // 
            this.linkEdit.BackColor = Color.Transparent;
            this.linkEdit.Dock = DockStyle.Top;
            this.linkEdit.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.linkEdit.Location = new Point(0, 10);
            this.linkEdit.Name = "linkEdit";
            this.linkEdit.Size = new Size(140, 17);
            this.linkEdit.TabIndex = 6;
            this.linkEdit.TabStop = true;
            this.linkEdit.Text = "Einstellungen";
            // Top left: Mono draws and hit-tests a link label's text at twice the offset of any
            // other alignment, which puts right-aligned text outside the label.
            this.linkEdit.TextAlign = ContentAlignment.TopLeft;
            this.linkEdit.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkEdit_LinkClicked);
            // 
            // linkDelete
            // 
            this.linkDelete.BackColor = Color.Transparent;
            this.linkDelete.Dock = DockStyle.Bottom;
            this.linkDelete.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.linkDelete.Location = new Point(0, 38);
            this.linkDelete.Name = "linkDelete";
            this.linkDelete.Size = new Size(140, 17);
            this.linkDelete.TabIndex = 7;
            this.linkDelete.TabStop = true;
            this.linkDelete.Text = "Löschen";
            this.linkDelete.TextAlign = ContentAlignment.TopLeft;
            this.linkDelete.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkDelete_LinkClicked);
            // 
            // ConnectionViewer
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.divPanel1);
            this.Name = "ConnectionViewer";
            this.Padding = new Padding(10);
            this.Size = new Size(512, 115);
            this.divPanel1.ResumeLayout(false);
            this.divPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
