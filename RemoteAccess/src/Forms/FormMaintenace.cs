/*
 * Edits a gateway record's local TCP port and the gateway's address and port. OK stores the
 * trimmed texts in the record, and Cancel leaves the record untouched.
 */
using System;
using System.Windows.Forms;

namespace RemoteAccess
{
	/// <summary>
	/// The maintenance link's settings: the local TCP port and the gateway service's address and
	/// port. OK writes them to the record.
	/// </summary>
	public class FormMaintenace : Form
	{
		private ConnectionInformationHelper conInfo;
		private TextBox textBox_port;
		private TextBox textBox_plcip;
		private TextBox textBox_plcport;

		public FormMaintenace(ConnectionInformationHelper conInfo)
		{
			this.conInfo = conInfo;
			DialogLayout.Setup(this, "Maintenance " + conInfo.serialNumber, 340, 140);
			// An empty stored address is shown as the loopback address, and OK saves whatever the
			// box holds at that moment.
			string ip = string.IsNullOrEmpty(conInfo.plcip) ? "127.0.0.1" : conInfo.plcip;
			textBox_port = DialogLayout.AddText(this, 0, "Local TCP port:", "textBox_port", conInfo.port);
			textBox_plcip = DialogLayout.AddText(this, 1, "Gateway address:", "textBox_plcip", ip);
			textBox_plcport = DialogLayout.AddText(this, 2, "Gateway port:", "textBox_plcport", conInfo.plcport);
			DialogLayout.AddButtons(this, button_ok_Click);
		}

		private void button_ok_Click(object sender, EventArgs e)
		{
			// Only the local port must parse as a whole number above 0; the gateway address and
			// port are stored as typed, after trimming.
			if (!DialogLayout.IsPositive(textBox_port.Text))
			{
				MessageBox.Show("The local port must be a number.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			conInfo.port = textBox_port.Text.Trim();
			conInfo.plcip = textBox_plcip.Text.Trim();
			conInfo.plcport = textBox_plcport.Text.Trim();
			DialogResult = DialogResult.OK;
		}
	}
}
