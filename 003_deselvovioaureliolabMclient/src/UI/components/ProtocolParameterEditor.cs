using System;
using System.Drawing;
using System.Windows.Forms;
using de.selvovio.aurelio.labM.client.config.model;
using de.selvovio.aurelio.labM.client.util;
using de.selvovio.aurelio.labM.client.UI.components;

namespace de.selvovio.aurelio.labM.client.cs.de.selvovio.aurelio.labM.client.UI.components
{
    /// <summary>
    /// One row of the connection page's advanced settings: the name of a public protocol
    /// parameter, its documentation and a box for the connection's value. The box shows the
    /// connection's value, or the protocol's default when the connection has none. Nothing is
    /// written until FlushChanges.
    /// </summary>
    public class ProtocolParameterEditor : UserControl
    {
        private readonly ProtocolParameter parameter;
        private ProtocolParameter existingValue;
        private readonly Action<ProtocolParameter> deleteParameter;
        private readonly Action<ProtocolParameter> addParameter;

        private System.ComponentModel.IContainer components;
        private Panel labelPanel;
        private Label mainLabel;
        private Label subLabel;
        private Panel contentPanel;
        private TextBox editValue;
        private StyleSheetManager styleSheetManager;

        /// <param name="parameter">the protocol's parameter, holding name, default and documentation</param>
        /// <param name="existingValue">the connection's entry of that name, or null</param>
        /// <param name="deleteParameter">removes the connection's entry of that name</param>
        /// <param name="addParameter">adds an entry to the connection</param>
        public ProtocolParameterEditor(ProtocolParameter parameter, ProtocolParameter existingValue,
            Action<ProtocolParameter> deleteParameter, Action<ProtocolParameter> addParameter)
        {
            this.parameter = parameter;
            this.existingValue = existingValue;
            this.deleteParameter = deleteParameter;
            this.addParameter = addParameter;

            InitializeComponent();

            mainLabel.Text = I18NDictionary.CurrentI18NDictionary.getI18N(parameter.Name);
            subLabel.Text = parameter.Documentation;
            editValue.Text = existingValue != null ? existingValue.Value : parameter.Value;
        }

        /// <summary>
        /// Writes the box into the connection. Only a value that differs from the protocol's
        /// default is stored, as with the device settings: the default or an empty box removes the
        /// connection's entry; another value updates the entry or adds a new one.
        /// </summary>
        public void FlushChanges()
        {
            string value = editValue.Text;
            if (value.Length == 0 || value.Equals(parameter.Value))
            {
                if (existingValue != null)
                {
                    deleteParameter(parameter);
                    existingValue = null;
                }
            }
            else if (existingValue != null)
            {
                existingValue.Value = value;
            }
            else
            {
                existingValue = new ProtocolParameter(parameter.Name, value);
                addParameter(existingValue);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelPanel = new Panel();
            this.mainLabel = new Label();
            this.subLabel = new Label();
            this.contentPanel = new Panel();
            this.editValue = new TextBox();
            this.styleSheetManager = new StyleSheetManager(this.components);
            this.labelPanel.SuspendLayout();
            this.contentPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.styleSheetManager)).BeginInit();
            this.SuspendLayout();
            // 
            // labelPanel
            // 
            this.labelPanel.BackColor = Color.Transparent;
            this.labelPanel.Controls.Add(this.subLabel);
            this.labelPanel.Controls.Add(this.mainLabel);
            this.labelPanel.Dock = DockStyle.Left;
            this.labelPanel.Name = "labelPanel";
            this.labelPanel.Padding = new Padding(0, 2, 5, 2);
            this.labelPanel.Size = new Size(177, 44);
            this.styleSheetManager.SetStyle(this.labelPanel, "labelPanel");
            this.labelPanel.TabIndex = 0;
            // 
            // mainLabel
            // 
            this.mainLabel.Dock = DockStyle.Top;
            this.mainLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mainLabel.Name = "mainLabel";
            this.mainLabel.Size = new Size(172, 20);
            this.styleSheetManager.SetStyle(this.mainLabel, "mainLabel");
            this.mainLabel.TabIndex = 0;
            this.mainLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // subLabel
            // 
            this.subLabel.Dock = DockStyle.Fill;
            this.subLabel.Name = "subLabel";
            this.styleSheetManager.SetStyle(this.subLabel, "subLabel");
            this.subLabel.TabIndex = 1;
            // 
            // contentPanel
            // 
            this.contentPanel.BackColor = Color.Transparent;
            this.contentPanel.Controls.Add(this.editValue);
            this.contentPanel.Dock = DockStyle.Fill;
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.Padding = new Padding(5, 2, 5, 2);
            this.contentPanel.TabIndex = 1;
            // 
            // editValue
            // 
            this.editValue.Dock = DockStyle.Top;
            this.editValue.Name = "editValue";
            this.editValue.TabIndex = 0;
            // 
            // ProtocolParameterEditor
            // 
            this.Controls.Add(this.contentPanel);
            this.Controls.Add(this.labelPanel);
            this.Name = "ProtocolParameterEditor";
            this.Size = new Size(480, 44);
            this.labelPanel.ResumeLayout(false);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.styleSheetManager)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
