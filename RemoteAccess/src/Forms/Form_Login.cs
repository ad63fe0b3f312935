/*
 * Collects the platform address, user name and password, and posts them as JSON to the address's
 * user/login path. Only when the reply has status "100" and data does it store the address, token,
 * tenant name and credentials in public statics for other code to read. Every failure shows a
 * message and returns without closing the dialog, so the user can try again.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using ElleRix.Helpers;
using Newtonsoft.Json.Linq;

namespace RemoteAccess
{
	/// <summary>
	/// The login dialog: platform address, user name and password. OK logs in (POST /user/login)
	/// and fills the statics MainForm reads; a refused login shows why and keeps the dialog open.
	/// </summary>
	public class Form_Login : Form
	{
		public static string BASE_URL;
		public static string Request_URL;
		public static string token;
		public static string tenantEname;
		public static string userName;
		public static string password;

		private TextBox textBox_url;
		private TextBox textBox_user;
		private TextBox textBox_password;

		public Form_Login()
		{
			DialogLayout.Setup(this, "Log in", 400, 140);
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = true;
			textBox_url = DialogLayout.AddText(this, 0, "Platform address:", "textBox_url", ConfigurationManager.AppSettings["platform"]);
			textBox_user = DialogLayout.AddText(this, 1, "User name:", "textBox_user", "");
			textBox_password = DialogLayout.AddText(this, 2, "Password:", "textBox_password", "");
			textBox_password.UseSystemPasswordChar = true;
			DialogLayout.AddButtons(this, button_ok_Click);
			ActiveControl = textBox_user;
		}

		private void button_ok_Click(object sender, EventArgs e)
		{
			string user = textBox_user.Text.Trim();
			string pass = textBox_password.Text;
			// The user name is trimmed before this check but the password is not, so a password
			// made only of spaces passes.
			if (user.Length == 0 || pass.Length == 0)
			{
				MessageBox.Show("Enter the user name and the password.", "Log in", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Trailing slashes are cut, so an address typed with a final '/' still gives exactly
			// one slash before user/login.
			string baseUrl = textBox_url.Text.Trim().TrimEnd('/');
			string loginUrl = baseUrl + "/user/login";
			// The same body as MainForm.LoginServer.
			string body = new JObject { ["hash"] = MainForm.HASH, ["name"] = user, ["password"] = pass }.ToString(Newtonsoft.Json.Formatting.None);
			string resp = HttpTool.post(loginUrl, body);
			if (resp.StartsWith(HttpTool.HTTPERROR))
			{
				MessageBox.Show("Cannot reach the platform: " + resp, "Log in", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			JObject reply;
			try
			{
				reply = JObject.Parse(resp);
			}
			catch (Exception)
			{
				MessageBox.Show("The platform's reply is not valid: " + resp, "Log in", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// A reply that parses but lacks status "100" or data counts as a refusal; its msg
			// field is shown and may be null.
			if ((string)reply["status"] != "100" || reply["data"] == null)
			{
				MessageBox.Show("Login failed: " + (string)reply["msg"], "Log in", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// The statics are written only here, after a successful login, so a failed attempt
			// leaves whatever values they already held.
			BASE_URL = baseUrl;
			Request_URL = loginUrl;
			token = reply["data"].ToString();
			tenantEname = (string)reply["tenantEname"] ?? "";
			userName = user;
			password = pass;
			DialogResult = DialogResult.OK;
		}
	}
}
