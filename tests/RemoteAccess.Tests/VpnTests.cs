/*
 * Exercises VPN connections against the test platform by choosing mode 2 in the service dialog and
 * waiting on the form's background worker. Afterwards each test checks the log, the row status,
 * the mode the platform received and the openvpn client processes. Clients finds those processes
 * by reading each one's command line from /proc. Dispose kills any client whose command line names
 * the program's OpenVPN folder, so no process outlives a test.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RemoteAccess.Tests
{
	/// <summary>VPN links (mode 2) of both gateway versions, run through the service button and the worker.</summary>
	public class VpnTests : PlatformTest
	{
		public override void Dispose()
		{
			base.Dispose();
			foreach (Process p in Clients(VPNHelper.GetCurrentPath() + "OpenVPN"))
				p.Kill();
		}

		/// <summary>Chooses VPN for the gateway in the service dialog and waits until the worker is done.</summary>
		private void ConnectVpn(string serial)
		{
			// Column 1 of the gateway's row becomes the current cell, which the service button
			// acts on.
			Grid.CurrentCell = Grid[1, Gateway(serial).index];
			TestHost.OnDialog<ServiceForm>(f =>
			{
				TestHost.Find<ComboBox>(f, "comboBox_mode").SelectedIndex = 2;
				TestHost.Find<Button>(f, "button_ok").PerformClick();
			});
			TestHost.Call(form, "toolStripButton_service_Click", null, null);
			BackgroundWorker w = TestHost.Field<BackgroundWorker>(form, "backgroundWorker_connect");
			// Pumps messages for up to 60000 ms until the worker has finished and the grid is
			// enabled again; the assert fails on timeout.
			Assert.True(TestHost.Pump(() => !w.IsBusy && Grid.Enabled, 60000));
		}

		/// <summary>The openvpn processes whose command line holds the text (a config file or folder).</summary>
		private static Process[] Clients(string text)
		{
			return Process.GetProcessesByName("openvpn").Where(p =>
			{
				try
				{
					// cmdline holds all arguments separated by NUL bytes, so Contains searches
					// across every one of them.
					return File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains(text);
				}
				catch (Exception)
				{
					// A process that exits or can't be read between listing and reading is
					// skipped.
					return false;
				}
			}).ToArray();
		}

		private static bool ClientRunning(string configFile)
		{
			return Clients(configFile).Length > 0;
		}

		[Fact]
		public void Version1_LogsAddressesConnects_RefusesClosing_AndDisconnectStopsBothSides()
		{
			Open();
			ConnectVpn("1003");
			var log = TestHost.Log(form);
			// The version 1 gateway 1003 writes two PLC addresses and its LAN IP to the log.
			Assert.Contains("PLC address #1: 192.168.10.5", log);
			Assert.Contains("PLC address #2: 192.168.10.6", log);
			Assert.Contains(log, l => l.StartsWith("Gateway LAN IP:") && l.EndsWith("192.168.10.1"));
			// The whole log is the failure message, so a failed connection shows its steps.
			Assert.True(log.Contains("Connected!"), string.Join("\n", log));
			Assert.Equal("1", Status("1003"));
			Assert.True(RemoteAccessHelper.bvpn);
			string cfg = Gateway("1003").vpndata.configFile;
			Assert.True(ClientRunning(cfg));
			Assert.Equal("VPN:start", platform.GetMode("1003"));

			// Yes to the exit question, then OK to the refusal, keeps the form open while the VPN
			// runs.
			TestHost.AnswerMessageBox(DialogResult.Yes);
			TestHost.AnswerMessageBox(DialogResult.OK);
			form.Close();
			Assert.True(form.Visible);
			Assert.StartsWith("Communicating with a gateway", TestHost.Messages.Last());

			// Disconnect stops the local client, sends the stop mode to the platform and resets
			// the row.
			TestHost.Call(form, "DisconnectToolStripMenuItem_Click", null, null);
			Assert.False(ClientRunning(cfg));
			Assert.Equal("VPN:stop", platform.GetMode("1003"));
			Assert.Equal("0", Status("1003"));
			Assert.False(RemoteAccessHelper.bvpn);
		}

		[Fact]
		public void Version2_WithoutAnIdleServerRefuses_ThenTakesConnectsAndReleasesIt()
		{
			Open();
			RemoteAccessHelper.alVpnStartTimeout = 40;
			// A second helper claims the only idle server first, so 1002 finds none.
			ConnectionInformationHelper other = new ConnectionInformationHelper { serialNumber = "1002" };
			Assert.True(VPNHelper.GetIdleVpnServer(other));
			TestHost.AnswerMessageBox(DialogResult.OK);
			ConnectVpn("1002");
			Assert.Equal("Failed to get a free VPN server!", TestHost.Messages.Single());
			Assert.Equal("Failed to get a free VPN server.", TestHost.Log(form).Last());
			// No mode was sent to the platform for 1002.
			Assert.Null(platform.GetMode("1002"));
			Assert.Equal("0", Status("1002"));

			// Releasing the other helper's server makes it idle again for the next try.
			Assert.True(VPNHelper.ReleaseVpnServer(MainForm.BASE_URL, MainForm.token, other));
			Assert.True(other.vpndata.bRelease);
			ConnectVpn("1002");
			ConnectionInformationHelper c = Gateway("1002");
			Assert.True(Status("1002") == "1", string.Join("\n", TestHost.Log(form)));
			// While connected, the server is taken, so no idle server remains.
			Assert.Equal(0, platform.IdleVpnServers);
			// The written client config points to the local server port handed out by the
			// platform.
			Assert.Contains("remote 127.0.0.1 " + c.vpndata.serverPort, File.ReadAllText(c.vpndata.configFile));
			Assert.True(ClientRunning(c.vpndata.configFile));

			TestHost.Call(form, "DisconnectToolStripMenuItem_Click", null, null);
			// Disconnecting returns the server to the idle pool and marks it released.
			Assert.Equal(1, platform.IdleVpnServers);
			Assert.True(c.vpndata.bRelease);
			Assert.False(ClientRunning(c.vpndata.configFile));
			Assert.Equal("0", Status("1002"));
		}

		[Fact]
		public void DeadServer_FailsAfterTheTimeout_LeavesNoClient_AndClosesTheRow()
		{
			Open();
			// A 3 s timeout on gateway 1004 drives the failure path.
			RemoteAccessHelper.vpnStartTimeout = 3;
			ConnectVpn("1004");
			var log = TestHost.Log(form);
			Assert.Contains("The VPN did not come up within 3 s.", log);
			Assert.Equal("Connection failed!", log.Last());
			Assert.False(ClientRunning(Gateway("1004").vpndata.configFile));
			Assert.Equal("0", Status("1004"));
			// Neither the VPN flag nor the success flag is left set after the failure.
			Assert.False(RemoteAccessHelper.bvpn || RemoteAccessHelper.bSuccess);
		}

		[Fact]
		public void Rules_DeviceInfoWithoutData_Vpn2Version_AndTheSavedClientFolder()
		{
			ConnectionInformationHelper c = new ConnectionInformationHelper();
			// Status 103, and status 100 without VPN data, both parse as failure and leave plcIPs
			// unset.
			Assert.False(RemoteAccessHelper.ParseVPNDeviceInfo("{\"status\":\"103\",\"msg\":\"no vpn info\"}", c));
			Assert.False(RemoteAccessHelper.ParseVPNDeviceInfo("{\"status\":\"100\",\"msg\":\"ok\"}", c));
			Assert.Null(c.vpndata.plcIPs);

			// With version "3.6.7", only the VPN version "2" passes; "1" and null fail.
			Assert.True(VPNHelper.CheckVpn2Version("3.6.7", "2"));
			Assert.False(VPNHelper.CheckVpn2Version("3.6.7", "1"));
			Assert.False(VPNHelper.CheckVpn2Version("3.6.7", null));

			string dir = VPNHelper.GetCurrentPath() + "OpenVPN" + Path.DirectorySeparatorChar;
			// After SaveVpnPath, the path SEC_Setup finds for the OpenVPN folder must equal the
			// vpnPath app setting.
			VPNHelper.SaveVpnPath();
			Assert.Equal(ConfigurationManager.AppSettings["vpnPath"], new SEC_Setup().GetVPNInstalledPath(dir));
		}
	}
}
