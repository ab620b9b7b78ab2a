/*
 * Modal dialog where the user picks which interface to run and, for the configurator, a server
 * address, port and server type. The radio CheckedChanged handlers show, hide or enable the extra
 * controls. The text handlers validate input with the static regex helpers, colour the boxes red
 * or green and enable or disable OK. buttonOk_Click turns the checked controls into the UISelected
 * and ServerType strings, and callers read IpAddress, IpPort, UISelected and ServerType after the
 * dialog closes with OK; the constructor's defaults stand where no handler changed them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace ObroRio
{
	public class FSelectUI : Form
	{
		public string IpAddress;
		public string IpPort;
		private GroupBox groupIpAddress;
		private RadioButton radioButtonETIXIP;
		private RadioButton radioButtonOthers;
		public string UISelected;
		private Label labelIPPort;
		private TextBox textBoxIPPort;
		private CheckBox checkBoxReceiverHD;
		private CheckBox checkBoxPorterHD;
		public string ServerType;
		private RadioButton radioPorterUI;
		private RadioButton radioReceiverUI;
		private RadioButton radioConfiguratorUI;
		private Button buttonCancel;
		private Button buttonOk;
		private CheckBox checkBoxShortcut;
		private Label labelUISelection;
		private TextBox textBoxIPAddress;
		private Label labelIPAddress;
		private System.ComponentModel.Container components = null;
		public FSelectUI()
		{
			InitializeComponent();
			IpAddress = "";
			IpPort = "80";
			UISelected = "runporter";
			ServerType = "others";
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FSelectUI));
            this.radioPorterUI = new System.Windows.Forms.RadioButton();
            this.radioReceiverUI = new System.Windows.Forms.RadioButton();
            this.radioConfiguratorUI = new System.Windows.Forms.RadioButton();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOk = new System.Windows.Forms.Button();
            this.checkBoxShortcut = new System.Windows.Forms.CheckBox();
            this.labelUISelection = new System.Windows.Forms.Label();
            this.textBoxIPAddress = new System.Windows.Forms.TextBox();
            this.labelIPAddress = new System.Windows.Forms.Label();
            this.groupIpAddress = new System.Windows.Forms.GroupBox();
            this.labelIPPort = new System.Windows.Forms.Label();
            this.textBoxIPPort = new System.Windows.Forms.TextBox();
            this.radioButtonETIXIP = new System.Windows.Forms.RadioButton();
            this.radioButtonOthers = new System.Windows.Forms.RadioButton();
            this.checkBoxReceiverHD = new System.Windows.Forms.CheckBox();
            this.checkBoxPorterHD = new System.Windows.Forms.CheckBox();
            this.groupIpAddress.SuspendLayout();
            this.SuspendLayout();
            // 
            // radioPorterUI
            // 
            resources.ApplyResources(this.radioPorterUI, "radioPorterUI");
            this.radioPorterUI.Checked = true;
            this.radioPorterUI.Name = "radioPorterUI";
            this.radioPorterUI.TabStop = true;
            this.radioPorterUI.UseVisualStyleBackColor = true;
            this.radioPorterUI.CheckedChanged += new System.EventHandler(this.radioPorterUI_CheckedChanged);
            // 
            // radioReceiverUI
            // 
            resources.ApplyResources(this.radioReceiverUI, "radioReceiverUI");
            this.radioReceiverUI.Name = "radioReceiverUI";
            this.radioReceiverUI.UseVisualStyleBackColor = true;
            this.radioReceiverUI.CheckedChanged += new System.EventHandler(this.radioReceiverUI_CheckedChanged);
            // 
            // radioConfiguratorUI
            // 
            resources.ApplyResources(this.radioConfiguratorUI, "radioConfiguratorUI");
            this.radioConfiguratorUI.Name = "radioConfiguratorUI";
            this.radioConfiguratorUI.UseVisualStyleBackColor = true;
            this.radioConfiguratorUI.CheckedChanged += new System.EventHandler(this.radioConfiguratorUI_CheckedChanged);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOk
            // 
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // checkBoxShortcut
            // 
            resources.ApplyResources(this.checkBoxShortcut, "checkBoxShortcut");
            this.checkBoxShortcut.Name = "checkBoxShortcut";
            this.checkBoxShortcut.UseVisualStyleBackColor = true;
            this.checkBoxShortcut.CheckedChanged += new System.EventHandler(this.checkBoxShortcut_CheckedChanged);
            // 
            // labelUISelection
            // 
            resources.ApplyResources(this.labelUISelection, "labelUISelection");
            this.labelUISelection.Name = "labelUISelection";
            // 
            // textBoxIPAddress
            // 
            resources.ApplyResources(this.textBoxIPAddress, "textBoxIPAddress");
            this.textBoxIPAddress.Name = "textBoxIPAddress";
            this.textBoxIPAddress.TextChanged += new System.EventHandler(this.textBoxIPAddress_TextChanged);
            // 
            // labelIPAddress
            // 
            resources.ApplyResources(this.labelIPAddress, "labelIPAddress");
            this.labelIPAddress.Name = "labelIPAddress";
            // 
            // groupIpAddress
            // 
            this.groupIpAddress.Controls.Add(this.labelIPPort);
            this.groupIpAddress.Controls.Add(this.textBoxIPPort);
            this.groupIpAddress.Controls.Add(this.radioButtonETIXIP);
            this.groupIpAddress.Controls.Add(this.radioButtonOthers);
            this.groupIpAddress.Controls.Add(this.labelIPAddress);
            this.groupIpAddress.Controls.Add(this.textBoxIPAddress);
            resources.ApplyResources(this.groupIpAddress, "groupIpAddress");
            this.groupIpAddress.Name = "groupIpAddress";
            this.groupIpAddress.TabStop = false;
            this.groupIpAddress.Enter += new System.EventHandler(this.groupIpAddress_Enter);
            // 
            // labelIPPort
            // 
            resources.ApplyResources(this.labelIPPort, "labelIPPort");
            this.labelIPPort.Name = "labelIPPort";
            // 
            // textBoxIPPort
            // 
            resources.ApplyResources(this.textBoxIPPort, "textBoxIPPort");
            this.textBoxIPPort.Name = "textBoxIPPort";
            this.textBoxIPPort.TextChanged += new System.EventHandler(this.textBoxIPPort_TextChanged);
            // 
            // radioButtonETIXIP
            // 
            resources.ApplyResources(this.radioButtonETIXIP, "radioButtonETIXIP");
            this.radioButtonETIXIP.Name = "radioButtonETIXIP";
            this.radioButtonETIXIP.UseVisualStyleBackColor = true;
            // 
            // radioButtonOthers
            // 
            resources.ApplyResources(this.radioButtonOthers, "radioButtonOthers");
            this.radioButtonOthers.Checked = true;
            this.radioButtonOthers.Name = "radioButtonOthers";
            this.radioButtonOthers.TabStop = true;
            this.radioButtonOthers.UseVisualStyleBackColor = true;
            // 
            // checkBoxReceiverHD
            // 
            resources.ApplyResources(this.checkBoxReceiverHD, "checkBoxReceiverHD");
            this.checkBoxReceiverHD.Name = "checkBoxReceiverHD";
            this.checkBoxReceiverHD.UseVisualStyleBackColor = true;
            // 
            // checkBoxPorterHD
            // 
            resources.ApplyResources(this.checkBoxPorterHD, "checkBoxPorterHD");
            this.checkBoxPorterHD.Name = "checkBoxPorterHD";
            this.checkBoxPorterHD.UseVisualStyleBackColor = true;
            // 
            // FSelectUI
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxPorterHD);
            this.Controls.Add(this.checkBoxReceiverHD);
            this.Controls.Add(this.groupIpAddress);
            this.Controls.Add(this.labelUISelection);
            this.Controls.Add(this.checkBoxShortcut);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.radioConfiguratorUI);
            this.Controls.Add(this.radioReceiverUI);
            this.Controls.Add(this.radioPorterUI);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FSelectUI";
            this.groupIpAddress.ResumeLayout(false);
            this.groupIpAddress.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

      
        /// <summary>
        /// Trims, then removes each remaining space; i advances only when no space was removed, so
        /// runs of adjacent spaces are all caught. Input that reduces to "..." becomes empty.
        /// </summary>
        internal static string IpParse(string Ip)
        {
            string IpOut = null;
            int i;

            IpOut = Ip.Trim();
            i = 0;
            while (i < IpOut.Length)
            {
                if (IpOut.Substring(i, 1) == " ")
                {
                    IpOut = IpOut.Remove(i, 1);
                }
                else
                {
                    i++;
                }
            }
            if (IpOut == "...") IpOut = "";
            return IpOut;
        }

        /// <summary>
        /// An empty string is rejected before matching, so an empty box always fails validation.
        /// </summary>
        static bool IsValidString(String value, String pattern)
        {
	        bool valueOut;
	        Regex reg = new Regex(pattern);
	        if (value == "")
            {
                valueOut = false;
            }
	        else
            {
                valueOut = reg.IsMatch(value, 0);
            }
	        return valueOut;
        }

        internal static bool IsValidIP(string addr)
        {
	        string strRegex = "^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";
	        return IsValidString(addr, strRegex);
        }
        /// <summary>
        /// Accepts 1 to 65535 with no leading zero: "080" and "65536" fail.
        /// </summary>
        internal static bool IsValidPort(string port)
        {
	        string strRegex = "^([1-9]|[1-9][0-9]|[1-9][0-9][0-9]|[1-9][0-9][0-9][0-9]|[1-9][0-9][0-9][0-9][0-9]){1}$";
	        // The regex allows up to 99999, so the numeric check enforces the upper bound; &&
	        // skips the conversion when the regex fails.
	        return IsValidString(port, strRegex) && Convert.ToInt32(port, 10) <= 65535;
        }

		/// <summary>
		/// These are separate ifs, but radio buttons in one container are mutually exclusive, so
		/// only one branch per group sets a value.
		/// </summary>
		private void buttonOk_Click(object sender, EventArgs e)
		{
			if (radioPorterUI.Checked)
			{
				UISelected = "runporter";
			}
			if (radioReceiverUI.Checked)
			{
				if (checkBoxReceiverHD.Checked)
				{
					UISelected = "runreceiverhd";
				}
				else
				{
					UISelected = "runreceiver";
				}
			}
			if (radioConfiguratorUI.Checked)
			{
				UISelected = "runconfigurator";
			}
			// ServerType is set from the group box radios even when the configurator is not
			// chosen.
			if (radioButtonOthers.Checked)
			{
				ServerType = "others";
			}
			if (radioButtonETIXIP.Checked)
			{
				ServerType = "etixip";
			}
			// Set here because buttonOk has no DialogResult of its own.
			DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			DialogResult = System.Windows.Forms.DialogResult.Cancel;
			Close();
		}

		private void checkBoxShortcut_CheckedChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Validates and stores the space-stripped text, so "10. 0.0.1" is stored as "10.0.0.1".
		/// The OK button's state follows the last edited box only.
		/// </summary>
		private void textBoxIPAddress_TextChanged(object sender, EventArgs e)
		{
            if (!(IsValidIP(IpParse(textBoxIPAddress.Text))))
            {
                buttonOk.Enabled = false;
                textBoxIPAddress.BackColor = Color.Red;
                IpAddress = "";
            }
            else
            {
                buttonOk.Enabled = true;
                textBoxIPAddress.BackColor = Color.LightGreen;
                IpAddress = IpParse(textBoxIPAddress.Text);
            }
        }

		/// <summary>
		/// Showing the group resets the port to "80", which fires textBoxIPPort_TextChanged when
		/// the text differs and re-enables OK. Hiding does not clear IpAddress or IpPort.
		/// </summary>
		private void radioConfiguratorUI_CheckedChanged(object sender, EventArgs e)
		{
			if (radioConfiguratorUI.Checked)
			{
                textBoxIPAddress.Show();
                groupIpAddress.Show();
                labelIPPort.Show();
                textBoxIPPort.Show();
                radioButtonOthers.Show();
                radioButtonETIXIP.Show();
                textBoxIPPort.Text = "80";
			}
			else
            {
                textBoxIPAddress.Hide();
                groupIpAddress.Hide();
                labelIPPort.Hide();
                textBoxIPPort.Hide();
                radioButtonOthers.Hide();
                radioButtonETIXIP.Hide();
			}
		}

		private void groupIpAddress_Enter(object sender, EventArgs e)
		{
		}

		private void textBoxIPPort_TextChanged(object sender, EventArgs e)
		{
            // Invalid text falls back to IpPort "80", so IpPort never holds an invalid port.
            if (!(IsValidPort(textBoxIPPort.Text.Trim())))
            {
                buttonOk.Enabled = false;
                textBoxIPPort.BackColor = Color.Red;
                IpPort = "80";
            }
            else
            {
                buttonOk.Enabled = true;
                textBoxIPPort.BackColor = Color.LightGreen;
                IpPort = textBoxIPPort.Text.Trim();
            }
        }
		/// <summary>
		/// Hides and disables the Porter HD box whenever another interface is picked.
		/// </summary>
		private void radioPorterUI_CheckedChanged(object sender, EventArgs e)
		{
			if (radioPorterUI.Checked)
			{
                checkBoxPorterHD.Show();
                checkBoxPorterHD.Enabled = true;
			} 
			else
			{
                checkBoxPorterHD.Hide();
                checkBoxPorterHD.Enabled = false;
			}
		}

		/// <summary>
		/// The Receiver HD box stays visible and is only disabled; its Checked state is kept and is
		/// read by buttonOk_Click only while Receiver is chosen.
		/// </summary>
		private void radioReceiverUI_CheckedChanged(object sender, EventArgs e)
		{
			if (radioReceiverUI.Checked)
			{
                checkBoxReceiverHD.Enabled = true;
			}
			else
			{
				checkBoxReceiverHD.Enabled = false;
			}
		}
    }
}
