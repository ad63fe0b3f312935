using System;
using System.Windows.Forms;

namespace RemoteAccess
{
	/// <summary>
	/// Edits a gateway's name and description; OK writes them to the record (the description is
	/// also the remark uploaded to the platform). Cancel changes nothing.
	/// </summary>
	public class DeviceForm : Form
	{
		private ConnectionInformationHelper conInfo;
		private TextBox textBox_name;
		private TextBox textBox_descr;

		public DeviceForm(ConnectionInformationHelper conInfo)
		{
			this.conInfo = conInfo;
			DialogLayout.Setup(this, "Gateway " + conInfo.serialNumber, 400, 110);
			textBox_name = DialogLayout.AddText(this, 0, "Name:", "textBox_name", conInfo.devName);
			textBox_descr = DialogLayout.AddText(this, 1, "Description:", "textBox_descr", conInfo.devDescr);
			DialogLayout.AddButtons(this, button_ok_Click);
		}

		private void button_ok_Click(object sender, EventArgs e)
		{
			// The remark is sent inside a JSON string without escaping.
			if (textBox_descr.Text.IndexOfAny(new[] { '"', '\\' }) >= 0)
			{
				MessageBox.Show("The description may not contain \" or \\.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			conInfo.devName = textBox_name.Text;
			conInfo.devDescr = textBox_descr.Text;
			conInfo.raRemark = textBox_descr.Text;
			DialogResult = DialogResult.OK;
		}
	}
}
