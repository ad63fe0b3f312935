/*
 * Lets the user pick one of five link modes for a gateway record and edit only the settings that
 * mode uses, prefilled from the record with defaults where a value is empty. Changing the mode
 * reruns ShowMode, which enables just the fields FieldsOf lists for that mode and shows the VPN
 * address panel for mode 2. On OK, button_ok_Click checks the mode's fields, writes back only
 * those fields plus plcmode, and sets DialogResult; all other settings in the record stay as they
 * were.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RemoteAccess
{
	/// <summary>
	/// Chooses how to link to a gateway (conInfo.plcmode 0..4) and the settings of that mode,
	/// starting from the record's current values. OK writes the chosen mode's settings back;
	/// Cancel leaves the record unchanged.
	/// </summary>
	public class ServiceForm : Form
	{
		private ConnectionInformationHelper conInfo;
		private ComboBox comboBox_mode;
		private Label label_port;
		private TextBox textBox_port, textBox_plctype, textBox_baudrate, textBox_databit, textBox_stopbit;
		private TextBox textBox_plcip, textBox_plcport, textBox_localComPort;
		private ComboBox comboBox_serialType, comboBox_parity;
		private Label label_vpn;

		public ServiceForm(string url, string token, ConnectionInformationHelper conInfo, bool noTenant)
		{
			this.conInfo = conInfo;
			DialogLayout.Setup(this, "Connect gateway " + conInfo.serialNumber, 380, 470);
			comboBox_mode = DialogLayout.AddCombo(this, 0, "Mode:", "comboBox_mode", ComboBoxStyle.DropDownList,
				"Virtual serial port", "TCP port forwarding", "VPN", "Data acquisition", "Serial over Ethernet");
			textBox_port = new TextBox { Text = conInfo.port };
			// The port box is added through AddRow so its label can be kept; ShowMode switches
			// that label between a COM port and a TCP port.
			label_port = DialogLayout.AddRow(this, 1, "Local port:", textBox_port, "textBox_port");
			textBox_plctype = DialogLayout.AddText(this, 2, "PLC type:", "textBox_plctype", conInfo.plctype);
			comboBox_serialType = DialogLayout.AddCombo(this, 3, "Serial type:", "comboBox_serialType", ComboBoxStyle.DropDown, "RS232", "RS485", "RS422");
			comboBox_serialType.Text = Or(conInfo.serialType, "RS232");
			textBox_baudrate = DialogLayout.AddText(this, 4, "Baud rate:", "textBox_baudrate", Or(conInfo.baudrate, "9600"));
			comboBox_parity = DialogLayout.AddCombo(this, 5, "Parity:", "comboBox_parity", ComboBoxStyle.DropDown, "None", "Odd", "Even");
			comboBox_parity.Text = Or(conInfo.parity, "None");
			textBox_databit = DialogLayout.AddText(this, 6, "Data bits:", "textBox_databit", Or(conInfo.databit, "8"));
			textBox_stopbit = DialogLayout.AddText(this, 7, "Stop bits:", "textBox_stopbit", Or(conInfo.stopbit, "1"));
			textBox_plcip = DialogLayout.AddText(this, 8, "PLC address:", "textBox_plcip", Or(conInfo.plcip, "127.0.0.1"));
			textBox_plcport = DialogLayout.AddText(this, 9, "PLC port:", "textBox_plcport", conInfo.plcport);
			textBox_localComPort = DialogLayout.AddText(this, 10, "Local COM port:", "textBox_localComPort", conInfo.localComPort);
			// Row 11 puts the panel at y 342; at 80 high it ends at 422, above the buttons at 435
			// (the 470-high client area less 35).
			label_vpn = new Label
			{
				Name = "label_vpn",
				Location = new Point(12, 12 + 11 * DialogLayout.RowHeight),
				Size = new Size(356, 80),
				BorderStyle = BorderStyle.FixedSingle,
				Text = VpnText(conInfo.vpndata)
			};
			Controls.Add(label_vpn);
			DialogLayout.AddButtons(this, button_ok_Click);
			// The handler is attached before the index is set, so the initial selection already
			// updates the fields; a stored plcmode outside 0..4 opens in mode 0.
			comboBox_mode.SelectedIndexChanged += (s, e) => ShowMode();
			comboBox_mode.SelectedIndex = conInfo.plcmode >= 0 && conInfo.plcmode <= 4 ? conInfo.plcmode : 0;
			ShowMode();
		}

		/// <summary>
		/// Writes the version 2 server's client config to OpenVPN/[serial].ovpn beside the program
		/// and keeps that path in conInfo.vpndata.configFile.
		/// </summary>
		public void SetVPNConfig()
		{
			VPNHelper.WriteConfig(conInfo);
		}

		private static string Or(string value, string fallback)
		{
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		private static string VpnText(VPNInfoData v)
		{
			string plcs = v.plcIPs == null ? "-" : string.Join(", ", v.plcIPs);
			return "VPN network: " + Or(v.networkingCidr, "-") + "\nGateway network: " + Or(v.hardwareCidr, "-")
				+ "\nPLC addresses: " + plcs + "\nGateway LAN address: " + Or(v.ellerixIP, "-")
				+ "\nLocal VPN address: " + Or(v.localSecIP, "-");
		}

		/// <summary>The fields the mode uses.</summary>
		private Control[] FieldsOf(int mode)
		{
			// Modes 2 and 3 use no fields here, so they get an empty set: ShowMode disables every
			// field and OK validates nothing for them.
			switch (mode)
			{
				case 0: return new Control[] { textBox_port, textBox_plctype, comboBox_serialType, textBox_baudrate, comboBox_parity, textBox_databit, textBox_stopbit };
				case 1: return new Control[] { textBox_port, textBox_plcip, textBox_plcport };
				case 4: return new Control[] { textBox_localComPort, textBox_plcip, textBox_plcport };
				default: return new Control[0];
			}
		}

		private void ShowMode()
		{
			int mode = comboBox_mode.SelectedIndex;
			Control[] used = FieldsOf(mode);
			// The lists of modes 0 and 4 together hold all ten fields with no overlap, so these
			// two loops set each field once, enabling it only when the chosen mode's list contains
			// it.
			foreach (Control c in FieldsOf(0))
				c.Enabled = Array.IndexOf(used, c) >= 0;
			foreach (Control c in FieldsOf(4))
				c.Enabled = Array.IndexOf(used, c) >= 0;
			label_port.Text = mode == 0 ? "Virtual COM port:" : "Local TCP port:";
			label_vpn.Visible = mode == 2;
		}

		private void button_ok_Click(object sender, EventArgs e)
		{
			int mode = comboBox_mode.SelectedIndex;
			foreach (Control c in FieldsOf(mode))
			{
				// The PLC type may be left blank; every other field of the mode must hold text
				// other than spaces.
				if (c != textBox_plctype && c.Text.Trim().Length == 0)
				{
					MessageBox.Show("Fill in every field of this mode.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
			}
			// Mode 1 needs a numeric local TCP port, and modes 1 and 4 need a numeric PLC port;
			// mode 0's port is a COM port name and is not checked.
			if ((mode == 1 && !DialogLayout.IsPositive(textBox_port.Text)) || ((mode == 1 || mode == 4) && !DialogLayout.IsPositive(textBox_plcport.Text)))
			{
				MessageBox.Show("The port must be a number.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Only the chosen mode's fields are written; for example, switching from mode 0 to
			// mode 4 keeps the stored serial settings and the local port.
			if (mode == 0 || mode == 1)
				conInfo.port = textBox_port.Text.Trim();
			if (mode == 0)
			{
				conInfo.plctype = textBox_plctype.Text.Trim();
				conInfo.serialType = comboBox_serialType.Text.Trim();
				conInfo.baudrate = textBox_baudrate.Text.Trim();
				conInfo.parity = comboBox_parity.Text.Trim();
				conInfo.databit = textBox_databit.Text.Trim();
				conInfo.stopbit = textBox_stopbit.Text.Trim();
			}
			if (mode == 1 || mode == 4)
			{
				conInfo.plcip = textBox_plcip.Text.Trim();
				conInfo.plcport = textBox_plcport.Text.Trim();
			}
			if (mode == 4)
				conInfo.localComPort = textBox_localComPort.Text.Trim();
			conInfo.plcmode = mode;
			DialogResult = DialogResult.OK;
		}
	}
}
