using System;
using System.Drawing;
using System.Windows.Forms;
using de.selvovio.aurelio.core.license;

namespace aurelio_net_win
{
	/// <summary>
	/// Dialog asking for the license data when the stored license is missing, invalid or
	/// temporary. OK stores the entered data and closes the dialog only when the license check
	/// then reports it valid; Cancel closes it with DialogResult.Cancel.
	/// </summary>
	public class LicenseDialog : Form
	{
		private readonly TextBox textBoxMachineNo;
		private readonly TextBox textBoxSerialNo;

		public LicenseDialog()
		{
			Text = "License";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = false;
			MinimizeBox = false;
			ClientSize = new Size(420, 150);

			var labelInfo = new Label
			                {
			                    Text = "Please enter the license data for this computer.",
			                    Location = new Point(12, 12),
			                    Size = new Size(396, 20)
			                };

			var labelMachineNo = new Label
			                     {
			                         Text = "Machine number:",
			                         Location = new Point(12, 44),
			                         Size = new Size(110, 20)
			                     };
			// The machine number belongs to the license data; it is editable so that the number
			// delivered with the license can be entered when none or a wrong one is stored.
			textBoxMachineNo = new TextBox
			                   {
			                       Location = new Point(128, 41),
			                       Size = new Size(280, 20)
			                   };

			var labelSerialNo = new Label
			                    {
			                        Text = "Serial number:",
			                        Location = new Point(12, 74),
			                        Size = new Size(110, 20)
			                    };
			textBoxSerialNo = new TextBox
			                  {
			                      Location = new Point(128, 71),
			                      Size = new Size(280, 20)
			                  };

			// No DialogResult on the OK button: the dialog only closes after a successful check.
			var buttonOk = new Button
			               {
			                   Text = "OK",
			                   Location = new Point(252, 112),
			                   Size = new Size(75, 25)
			               };
			buttonOk.Click += buttonOk_Click;

			var buttonCancel = new Button
			                   {
			                       Text = "Cancel",
			                       Location = new Point(333, 112),
			                       Size = new Size(75, 25),
			                       DialogResult = DialogResult.Cancel
			                   };

			Controls.Add(labelInfo);
			Controls.Add(labelMachineNo);
			Controls.Add(textBoxMachineNo);
			Controls.Add(labelSerialNo);
			Controls.Add(textBoxSerialNo);
			Controls.Add(buttonOk);
			Controls.Add(buttonCancel);

			AcceptButton = buttonOk;
			CancelButton = buttonCancel;
		}

		/// <summary>
		/// Serial number / license key shown in and read from the dialog.
		/// </summary>
		public string SerialNo
		{
			get { return textBoxSerialNo.Text.Trim(); }
			set { textBoxSerialNo.Text = value ?? ""; }
		}

		/// <summary>
		/// Local machine number shown in and read from the dialog.
		/// </summary>
		public string LocalMachineNo
		{
			get { return textBoxMachineNo.Text.Trim(); }
			set { textBoxMachineNo.Text = value ?? ""; }
		}

		/// <summary>
		/// License prefix the entered serial number is checked against.
		/// </summary>
		public string ExpectedLicensePrefix { get; set; }

		private void buttonOk_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(SerialNo))
			{
				MessageBox.Show(this, "Please enter a serial number.", Text,
				                MessageBoxButtons.OK, MessageBoxIcon.Warning);
				textBoxSerialNo.Focus();
				return;
			}

			try
			{
				LicenseManager.SetLicenseInformation(SerialNo, LocalMachineNo);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "The license data could not be saved: " + ex.Message, Text,
				                MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// The check reads the data back from the license file just written.
			LicenseInformation licenseInformation = LicenseManager.GetLicenseInformation(ExpectedLicensePrefix);
			if (licenseInformation.LicenseStatus == LicenseStatus.VALID)
			{
				// Setting the result closes the modal dialog.
				DialogResult = DialogResult.OK;
				return;
			}

			MessageBox.Show(this, "The license is not valid (" + licenseInformation.LicenseStatus + ").", Text,
			                MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
