/*
 * Gathers a serial, a name and a VPN version for a new gateway. It closes with OK only when the
 * name is not empty and the serial is digits only, and the caller then reads the values through
 * the three getters.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace RemoteAccess
{
	/// <summary>
	/// Adds a gateway by hand: its numeric serial, a name and the VPN version (1 or 2).
	/// </summary>
	public class NewDevForm : Form
	{
		private TextBox textBox_serial;
		private TextBox textBox_name;
		private ComboBox comboBox_vpnVersion;

		public NewDevForm()
		{
			DialogLayout.Setup(this, "Add gateway", 340, 140);
			textBox_serial = DialogLayout.AddText(this, 0, "Serial number:", "textBox_serial", "");
			textBox_name = DialogLayout.AddText(this, 1, "Name:", "textBox_name", "");
			comboBox_vpnVersion = DialogLayout.AddCombo(this, 2, "VPN version:", "comboBox_vpnVersion", ComboBoxStyle.DropDownList, "1", "2");
			comboBox_vpnVersion.SelectedIndex = 0;
			DialogLayout.AddButtons(this, button_ok_Click);
		}

		public string GetAgentID()
		{
			return textBox_serial.Text.Trim();
		}

		public string GetDeviceName()
		{
			return textBox_name.Text.Trim();
		}

		public int GetVpnVersion()
		{
			// Index 1 means version 2; index 0, or any other index, means version 1.
			return comboBox_vpnVersion.SelectedIndex == 1 ? 2 : 1;
		}

		private void button_ok_Click(object sender, EventArgs e)
		{
			long serial;
			// NumberStyles.None allows digits only: "00123" passes, while "-5", "+5", "1,234" and
			// any value above long's maximum fail. GetAgentID still returns the text, so leading
			// zeros are kept.
			if (GetDeviceName().Length == 0 || !long.TryParse(GetAgentID(), NumberStyles.None, CultureInfo.InvariantCulture, out serial))
			{
				MessageBox.Show("Enter a numeric serial number and a name.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			DialogResult = DialogResult.OK;
		}
	}
}
