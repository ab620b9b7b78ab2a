/*
 * Collects a server address and port in a small dialog. Both boxes are checked on every edit with
 * FSelectUI's IpParse, IsValidIP and IsValidPort, and IpAddress and IpPort are kept in step with
 * the boxes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroRio
{
	/// <summary>
	/// Asks for the server's address and port. The caller reads IpAddress and IpPort after the
	/// dialog closes with OK, which is enabled only while both are valid.
	/// </summary>
	public class FSelectUIIP : Form
	{
		public string IpAddress;
		public string IpPort;
		private Label labelIPAddress;
		private TextBox textBoxIPAddress;
		private Label labelIPPort;
		private TextBox textBoxIPPort;
		private Button buttonOk;
		private Button buttonCancel;

		public FSelectUIIP()
		{
			InitializeComponent();
			IpAddress = "";
			// Matches the port box's initial 80. That text is set before the handler is attached,
			// so no edit event runs at start-up, and OK stays disabled until an edit validates
			// both boxes.
			IpPort = "80";
			buttonOk.Enabled = false;
		}

		private void InitializeComponent()
		{
			this.labelIPAddress = new System.Windows.Forms.Label();
			this.textBoxIPAddress = new System.Windows.Forms.TextBox();
			this.labelIPPort = new System.Windows.Forms.Label();
			this.textBoxIPPort = new System.Windows.Forms.TextBox();
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelIPAddress
			// 
			this.labelIPAddress.Location = new System.Drawing.Point(12, 15);
			this.labelIPAddress.Name = "labelIPAddress";
			this.labelIPAddress.Size = new System.Drawing.Size(65, 17);
			this.labelIPAddress.Text = "Address";
			// 
			// textBoxIPAddress
			// 
			this.textBoxIPAddress.Location = new System.Drawing.Point(80, 12);
			this.textBoxIPAddress.Name = "textBoxIPAddress";
			this.textBoxIPAddress.Size = new System.Drawing.Size(130, 20);
			this.textBoxIPAddress.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// labelIPPort
			// 
			this.labelIPPort.Location = new System.Drawing.Point(12, 41);
			this.labelIPPort.Name = "labelIPPort";
			this.labelIPPort.Size = new System.Drawing.Size(65, 17);
			this.labelIPPort.Text = "Port";
			// 
			// textBoxIPPort
			// 
			this.textBoxIPPort.Location = new System.Drawing.Point(80, 38);
			this.textBoxIPPort.Name = "textBoxIPPort";
			this.textBoxIPPort.Size = new System.Drawing.Size(60, 20);
			this.textBoxIPPort.Text = "80";
			this.textBoxIPPort.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(54, 72);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(135, 72);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.Text = "Cancel";
			// 
			// FSelectUIIP
			// 
			this.AcceptButton = this.buttonOk;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(224, 107);
			this.Controls.Add(this.labelIPAddress);
			this.Controls.Add(this.textBoxIPAddress);
			this.Controls.Add(this.labelIPPort);
			this.Controls.Add(this.textBoxIPPort);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FSelectUIIP";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Server";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Both boxes are checked with FSelectUI's rules on every edit: each turns red or green, and
		/// OK follows the two together.
		/// </summary>
		private void textBox_TextChanged(object sender, EventArgs e)
		{
			bool validIP = FSelectUI.IsValidIP(FSelectUI.IpParse(textBoxIPAddress.Text));
			bool validPort = FSelectUI.IsValidPort(textBoxIPPort.Text.Trim());

			textBoxIPAddress.BackColor = validIP ? Color.LightGreen : Color.Red;
			textBoxIPPort.BackColor = validPort ? Color.LightGreen : Color.Red;
			// The fields take the parsed and trimmed text even while it is invalid; only OK's
			// enabled state keeps an invalid pair from being accepted.
			IpAddress = FSelectUI.IpParse(textBoxIPAddress.Text);
			IpPort = textBoxIPPort.Text.Trim();
			buttonOk.Enabled = validIP && validPort;
		}
	}
}
