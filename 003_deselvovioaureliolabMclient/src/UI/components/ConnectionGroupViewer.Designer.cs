namespace de.selvovio.aurelio.labM.client.UI.components
{
    partial class ConnectionGroupViewer
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionGroupViewer));
            this.headerPanel = new System.Windows.Forms.Panel();
            this.footerPanel = new System.Windows.Forms.Panel();
            this.panelAddConnectionRecommended = new System.Windows.Forms.Panel();
            this.labelAddConnection = new System.Windows.Forms.Label();
            this.pictureAddConnection = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonAddConnection = new System.Windows.Forms.Button();
            this.labelConnectionGroupName = new System.Windows.Forms.Label();
            this.panelHeaderBottom = new System.Windows.Forms.Panel();
            this.contentPanel = new System.Windows.Forms.Panel();
            this.panelConnections = new System.Windows.Forms.Panel();
            this.headerPanel.SuspendLayout();
            this.footerPanel.SuspendLayout();
            this.panelAddConnectionRecommended.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureAddConnection)).BeginInit();
            this.panel1.SuspendLayout();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // headerPanel
            // 
            this.headerPanel.BackColor = System.Drawing.Color.Transparent;
            this.headerPanel.Controls.Add(this.footerPanel);
            this.headerPanel.Controls.Add(this.labelConnectionGroupName);
            this.headerPanel.Controls.Add(this.panelHeaderBottom);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(15, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new System.Drawing.Size(625, 41);
            this.headerPanel.TabIndex = 0;
            // 
            // footerPanel
            // 
            this.footerPanel.BackColor = System.Drawing.Color.Transparent;
            this.footerPanel.Controls.Add(this.panelAddConnectionRecommended);
            this.footerPanel.Controls.Add(this.panel1);
            this.footerPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.footerPanel.Location = new System.Drawing.Point(175, 0);
            this.footerPanel.Name = "footerPanel";
            this.footerPanel.Size = new System.Drawing.Size(450, 39);
            this.footerPanel.TabIndex = 2;
            // 
            // panelAddConnectionRecommended
            // 
            this.panelAddConnectionRecommended.Controls.Add(this.labelAddConnection);
            this.panelAddConnectionRecommended.Controls.Add(this.pictureAddConnection);
            this.panelAddConnectionRecommended.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelAddConnectionRecommended.Location = new System.Drawing.Point(0, 0);
            this.panelAddConnectionRecommended.Name = "panelAddConnectionRecommended";
            this.panelAddConnectionRecommended.Size = new System.Drawing.Size(328, 39);
            this.panelAddConnectionRecommended.TabIndex = 2;
            // 
            // labelAddConnection
            // 
            this.labelAddConnection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelAddConnection.Location = new System.Drawing.Point(0, 0);
            this.labelAddConnection.Name = "labelAddConnection";
            this.labelAddConnection.Size = new System.Drawing.Size(292, 39);
            this.labelAddConnection.TabIndex = 0;
            this.labelAddConnection.Text = "Wählen Sie \"Hinzufügen\" um eine Verbindung einzurichten";
            this.labelAddConnection.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // pictureAddConnection
            // 
            this.pictureAddConnection.BackColor = System.Drawing.Color.White;
            this.pictureAddConnection.Dock = System.Windows.Forms.DockStyle.Right;
            this.pictureAddConnection.Image = ((System.Drawing.Image)(resources.GetObject("pictureAddConnection.Image")));
            this.pictureAddConnection.Location = new System.Drawing.Point(292, 0);
            this.pictureAddConnection.Name = "pictureAddConnection";
            this.pictureAddConnection.Size = new System.Drawing.Size(36, 39);
            this.pictureAddConnection.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureAddConnection.TabIndex = 1;
            this.pictureAddConnection.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonAddConnection);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(328, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(122, 39);
            this.panel1.TabIndex = 1;
            // 
            // buttonAddConnection
            // 
            this.buttonAddConnection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddConnection.Location = new System.Drawing.Point(7, 1);
            this.buttonAddConnection.Name = "buttonAddConnection";
            this.buttonAddConnection.Size = new System.Drawing.Size(103, 34);
            this.buttonAddConnection.TabIndex = 1;
            this.buttonAddConnection.Text = "Hinzufügen...";
            this.buttonAddConnection.UseVisualStyleBackColor = true;
            this.buttonAddConnection.Click += new System.EventHandler(this.buttonAddConnection_Click);
            // 
            // labelConnectionGroupName
            // 
            this.labelConnectionGroupName.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelConnectionGroupName.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelConnectionGroupName.Location = new System.Drawing.Point(0, 0);
            this.labelConnectionGroupName.Name = "labelConnectionGroupName";
            this.labelConnectionGroupName.Size = new System.Drawing.Size(155, 39);
            this.labelConnectionGroupName.TabIndex = 0;
            this.labelConnectionGroupName.Text = "Group Name";
            this.labelConnectionGroupName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panelHeaderBottom
            // 
            this.panelHeaderBottom.BackColor = System.Drawing.Color.LightGray;
            this.panelHeaderBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelHeaderBottom.Location = new System.Drawing.Point(0, 39);
            this.panelHeaderBottom.Name = "panelHeaderBottom";
            this.panelHeaderBottom.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.panelHeaderBottom.Size = new System.Drawing.Size(625, 2);
            this.panelHeaderBottom.TabIndex = 1;
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.panelConnections);
            this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentPanel.Location = new System.Drawing.Point(15, 41);
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.Size = new System.Drawing.Size(625, 216);
            this.contentPanel.TabIndex = 2;
            // 
            // panelConnections
            // 
            this.panelConnections.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelConnections.Location = new System.Drawing.Point(0, 0);
            this.panelConnections.Name = "panelConnections";
            this.panelConnections.Size = new System.Drawing.Size(625, 216);
            this.panelConnections.TabIndex = 0;
            // 
            // ConnectionGroupViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.contentPanel);
            this.Controls.Add(this.headerPanel);
            this.Name = "ConnectionGroupViewer";
            this.Padding = new System.Windows.Forms.Padding(15, 0, 15, 15);
            this.Size = new System.Drawing.Size(655, 272);
            this.headerPanel.ResumeLayout(false);
            this.footerPanel.ResumeLayout(false);
            this.panelAddConnectionRecommended.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureAddConnection)).EndInit();
            this.panel1.ResumeLayout(false);
            this.contentPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel headerPanel;
        private System.Windows.Forms.Panel contentPanel;
        private System.Windows.Forms.Panel panelConnections;
        private System.Windows.Forms.Label labelConnectionGroupName;
        private System.Windows.Forms.Panel footerPanel;
        private System.Windows.Forms.Panel panelAddConnectionRecommended;
        private System.Windows.Forms.Label labelAddConnection;
        private System.Windows.Forms.PictureBox pictureAddConnection;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button buttonAddConnection;
        private System.Windows.Forms.Panel panelHeaderBottom;
    }
}
