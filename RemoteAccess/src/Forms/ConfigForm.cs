/*
 * Lets the user edit the two VPN start timeouts and the log refresh interval as text. On OK it
 * writes the timeouts into RemoteAccessHelper's statics and keeps the interval in
 * logRefreshFrequecy. The caller fills the two timeout boxes through the setters before showing
 * the form, because those boxes start empty.
 */
using System;
using System.Windows.Forms;

namespace RemoteAccess
{
	/// <summary>
	/// Advanced settings: the two VPN start timeouts and the log refresh interval, all in seconds.
	/// OK puts the timeouts into RemoteAccessHelper; MainForm reads logRefreshFrequecy.
	/// </summary>
	public class ConfigForm : Form
	{
		/// <summary>The log refresh interval in seconds.</summary>
		public int logRefreshFrequecy = 10;
		private TextBox textBox_vpnTimeout;
		private TextBox textBox_alVpnTimeout;
		private TextBox textBox_refresh;

		public ConfigForm(MainForm parent)
		{
			DialogLayout.Setup(this, "Advanced settings", 360, 140);
			// Starts empty and is filled by SetVpnStartTimeout; until it holds a value, OK's check
			// refuses the blank text.
			textBox_vpnTimeout = DialogLayout.AddText(this, 0, "VPN start timeout (s):", "textBox_vpnTimeout", "");
			textBox_alVpnTimeout = DialogLayout.AddText(this, 1, "VPN v2 timeout (s):", "textBox_alVpnTimeout", "");
			textBox_refresh = DialogLayout.AddText(this, 2, "Log refresh (s):", "textBox_refresh", logRefreshFrequecy.ToString());
			DialogLayout.AddButtons(this, button_ok_Click);
		}

		public void SetVpnStartTimeout(int seconds)
		{
			textBox_vpnTimeout.Text = seconds.ToString();
		}

		public void SetAlVpnStartTimeout(int seconds)
		{
			textBox_alVpnTimeout.Text = seconds.ToString();
		}

		private void button_ok_Click(object sender, EventArgs e)
		{
			// All three values are checked before any is stored, so one bad value leaves every
			// setting as it was; "0", "-3" and "1.5" are all refused.
			if (!DialogLayout.IsPositive(textBox_vpnTimeout.Text) || !DialogLayout.IsPositive(textBox_alVpnTimeout.Text)
				|| !DialogLayout.IsPositive(textBox_refresh.Text))
			{
				MessageBox.Show("Each value must be a whole number of seconds above 0.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			RemoteAccessHelper.vpnStartTimeout = int.Parse(textBox_vpnTimeout.Text);
			RemoteAccessHelper.alVpnStartTimeout = int.Parse(textBox_alVpnTimeout.Text);
			logRefreshFrequecy = int.Parse(textBox_refresh.Text);
			DialogResult = DialogResult.OK;
		}
	}
}
