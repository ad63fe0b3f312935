/*
 * Opens MainForm against the platform server and checks the login dialog, the start-up gateway
 * list and buttons, the timer's version tips and online icons, the way GetDevicelist reports error
 * codes, HttpTool's failure strings and the monthly log file. Expected names and texts come from
 * Data(), which parses the same platform.json that each server copy was made from. Serve runs a
 * small HttpListener answering with a fixed body, and points MainForm.BASE_URL at it only for the
 * duration of one call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using ElleRix.Helpers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RemoteAccess.Tests
{
	/// <summary>Log-in, start-up, the timer and the gateway list, run as the program joins them.</summary>
	public class MainFormTests : PlatformTest
	{

		private static List<string> Column(MainForm f, string name)
		{
			// Convert.ToString turns an empty cell into "", so each row yields a string.
			return TestHost.Devices(f).Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[name].Value)).ToList();
		}

		private static Color Icon(MainForm f, int row, string column)
		{
			// The top-left pixel of the cell's bitmap is taken as the icon's color.
			return ((Bitmap)TestHost.Devices(f).Rows[row].Cells[column].Value).GetPixel(0, 0);
		}

		private static JObject Data()
		{
			return JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "platform.json")));
		}

		[Fact]
		public void Login_RefusesEmptyFieldsAndWrongPassword_ThenOpensTheTenant()
		{
			// Reset is called here instead of Open because this test scripts the login dialog step
			// by step.
			TestHost.Reset();
			bool stayed = false;
			// Two OK answers are queued, one for each rejected click: the missing password and the
			// wrong password.
			TestHost.AnswerMessageBox(DialogResult.OK);
			TestHost.AnswerMessageBox(DialogResult.OK);
			TestHost.OnDialog<Form_Login>(f =>
			{
				TestHost.Find<TextBox>(f, "textBox_url").Text = platform.BaseUrl;
				TestHost.Find<TextBox>(f, "textBox_user").Text = "alice";
				TestHost.Find<Button>(f, "button_ok").PerformClick();
				TestHost.Find<TextBox>(f, "textBox_password").Text = "wrong";
				TestHost.Find<Button>(f, "button_ok").PerformClick();
				// This records that the dialog is still shown after the wrong password.
				stayed = f.Visible;
				TestHost.Find<TextBox>(f, "textBox_password").Text = "alice123";
				TestHost.Find<Button>(f, "button_ok").PerformClick();
			});
			form = new MainForm();
			form.Show();
			Assert.True(TestHost.Pump(() => TestHost.Devices(form).Rows.Count > 0, 10000));
			Assert.True(stayed);
			Assert.Equal(2, TestHost.Messages.Count);
			// The second message answers the wrong password.
			Assert.Contains("wrong user name or password", TestHost.Messages[1]);
			Assert.Equal("acme", MainForm.tenantname);
		}

		[Fact]
		public void Login_Cancel_EndsTheProgram()
		{
			TestHost.Reset();
			TestHost.OnDialog<Form_Login>(f => TestHost.Find<Button>(f, "button_cancel").PerformClick());
			form = new MainForm();
			form.Show();
			// Either outcome counts: the window disposed or the window hidden.
			Assert.True(TestHost.Pump(() => form.IsDisposed || !form.Visible, 5000));
		}

		[Fact]
		public void StartUp_ListsTheTenantsGatewaysSortedWithRemarksIconsAndEnglishLog()
		{
			Open();
			// The rows are sorted by serial number.
			Assert.Equal(new[] { "1001", "1002", "1003", "1004", "1005" }, Column(form, "deviceID"));
			JToken g = Data()["gateways"].First(x => (string)x["serialNumber"] == "1005");
			Assert.Equal((string)g["name"], Column(form, "deviceName")[4]);
			Assert.Equal((string)g["raRemark"], Column(form, "deviceDescription")[4]);
			// Gateway 1005 shows gray and 1001 shows green, taken from the platform data.
			Assert.Equal(Color.Gray.ToArgb(), Icon(form, 4, "devStatus").ToArgb());
			Assert.Equal(Color.Green.ToArgb(), Icon(form, 0, "devStatus").ToArgb());
			Assert.Equal(5, TestHost.Log(form).Count(l => l.StartsWith("Found gateway:")));
			Assert.True(TestHost.Field<ToolStripButton>(form, "maintenance").Available);
			Assert.False(TestHost.Field<ToolStripButton>(form, "toolStripButtonAddGateway").Available);
			Assert.Equal("Remote Access", form.Text);

			// The log file is named by year and month, and it is read from another process because
			// the program keeps it open.
			string log = "ra-" + DateTime.Now.ToString("yyyy-MM") + ".log";
			Assert.Contains("Found gateway:" + g["name"] + "/1005", ReadShared(log));

			// A log that cannot be opened leaves the lock free for the next thread.
			LogHelper lost = new LogHelper();
			// This folder does not exist, so opening the log fails; the second call on another
			// thread must still return within 5 s.
			lost.SetPath(Path.Combine(Path.GetTempPath(), "no-log-" + Guid.NewGuid().ToString("N")) + "/");
			lost.Info("first");
			Assert.True(Task.Run(() => lost.Info("second")).Wait(5000));
		}

		[Fact]
		public void StartUp_HidesMaintenanceForAnExpiredModule_AndOffersAddingWithoutTenant()
		{
			Open("bob", "bob123");
			Assert.False(TestHost.Field<ToolStripButton>(form, "maintenance").Available);
			// The window is closed before the admin account logs in with a fresh one.
			TestHost.Close(form);

			Open("admin", "admin123");
			// An admin account with no tenant gets an empty gateway list.
			Assert.Empty(Column(form, "deviceID"));
			Assert.True(TestHost.Field<ToolStripButton>(form, "maintenance").Available);
			Assert.True(TestHost.Field<ToolStripButton>(form, "toolStripButtonAddGateway").Available);
			Assert.Contains("Automatic gateway search is not available for admin accounts!", TestHost.Log(form));
		}

		[Fact]
		public void StartUp_FallsBackToTheSecondListWhenTenantListAnswers404()
		{
			platform.TenantList404 = true;
			Open();
			Assert.Equal(new[] { "1001", "1002", "1003", "1004", "1005" }, Column(form, "deviceID"));
		}

		[Fact]
		public void Timer_ShowsTheVersionTipsOnce_AndTheOnlineIconsFollowThePlatform()
		{
			Open();
			platform.SetDeviceCondition("1001", 0);
			platform.SetDeviceCondition("1005", 1);
			TestHost.Call(form, "timersTimer_Elapsed", null, null);
			// The timer runs twice, but the single PromptForm below shows the tips appear only
			// once.
			TestHost.Call(form, "timersTimer_Elapsed", null, null);

			List<PromptForm> prompts = Application.OpenForms.OfType<PromptForm>().ToList();
			Assert.Single(prompts);
			Assert.Contains((string)Data()["versionTips"]["1.0.0.0"]["newTips"], TestHost.Find<TextBox>(prompts[0], "textBox_tips").Text);
			prompts[0].Close();
			Assert.Equal(Color.Gray.ToArgb(), Icon(form, 0, "devStatus").ToArgb());
			Assert.Equal(Color.Green.ToArgb(), Icon(form, 4, "devStatus").ToArgb());
		}

		[Fact]
		public void GatewayList_ReportsPermissionTokenAndUnknownErrors()
		{
			Open();
			string[] expected =
			{
				"Permission error requesting the gateway list!",
				"Invalid token for the gateway list request! Please restart the client and log in again.",
				"Unknown error requesting the gateway list! Error code:107",
			};
			// Each code is paired by index with the expected log text above.
			string[] codes = { "101", "104", "107" };
			for (int i = 0; i < codes.Length; i++)
			{
				// The listener answers with the status code, and GetDevicelist is called with "2"
				// while BASE_URL points at it.
				Serve("{\"status\":\"" + codes[i] + "\"}", url =>
				{
					MainForm.BASE_URL = url;
					TestHost.Call(form, "GetDevicelist", "2");
				});
				Assert.StartsWith(expected[i], TestHost.Log(form).Last());
			}
		}

		[Fact]
		public void HttpTool_ReportsFailuresWithTheStatusCode()
		{
			// Nothing listens on port 1, so the request fails and the result starts with
			// HTTPERROR.
			Assert.StartsWith(HttpTool.HTTPERROR, HttpTool.get("http://127.0.0.1:1/none"));
			string notFound = HttpTool.get(platform.BaseUrl + "/no/such/path");
			Assert.StartsWith(HttpTool.HTTPERROR, notFound);
			Assert.Contains("404", notFound);
		}

		/// <summary>Answers every request with body while run goes on.</summary>
		private static void Serve(string body, Action<string> run)
		{
			// Next's upper bound is exclusive, so the port falls between 30000 and 39999.
			int port = new Random().Next(30000, 40000);
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			// Only the first request receives the body, since BeginGetContext is not issued again.
			listener.BeginGetContext(ar =>
			{
				HttpListenerContext c = listener.EndGetContext(ar);
				byte[] data = Encoding.UTF8.GetBytes(body);
				c.Response.OutputStream.Write(data, 0, data.Length);
				c.Response.Close();
			}, null);
			try
			{
				run("http://127.0.0.1:" + port);
			}
			finally
			{
				listener.Close();
			}
		}

		/// <summary>Reads the log file from another process, since the program holds it open.</summary>
		private static string ReadShared(string path)
		{
			// cat must be on the path; it writes the file to standard output, which is read to the
			// end.
			ProcessStartInfo info = new ProcessStartInfo("cat", path) { UseShellExecute = false, RedirectStandardOutput = true };
			using (Process cat = Process.Start(info))
			{
				return cat.StandardOutput.ReadToEnd();
			}
		}
	}
}
