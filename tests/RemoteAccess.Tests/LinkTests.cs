/*
 * Drives MainForm's connect, disconnect and timer handlers against the platform server from
 * PlatformTest, covering each ServiceForm mode and the maintenance dialog. Each test checks the
 * mode the platform records, the row's status text ("1" while linked, "0" after), the log lines,
 * the SEC ports and RemoteAccessHelper's static flags. Because the handlers open modal windows on
 * the test thread, the helpers queue each dialog or message box answer through TestHost before
 * invoking a private handler by reflection. Tick calls the timer handler directly, since
 * OpenMainForm turned the window's timer off.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace RemoteAccess.Tests
{
	/// <summary>Links through the relay (modes 0, 1, 3, 4, maintenance), run as the program joins them.</summary>
	public class LinkTests : PlatformTest
	{
		/// <summary>Picks the gateway's row, and answers its next dialog of type T with the texts given, then OK.</summary>
		private void Answer<T>(string serial, int mode, params string[] texts) where T : Form
		{
			// The handler invoked next runs with this gateway's row as the current cell.
			Grid.CurrentCell = Grid[1, Gateway(serial).index];
			TestHost.OnDialog<T>(f =>
			{
				// A negative mode leaves comboBox_mode untouched, which is how the maintenance
				// dialog call uses it.
				if (mode >= 0)
					TestHost.Find<ComboBox>(f, "comboBox_mode").SelectedIndex = mode;
				// texts holds pairs of a control name and its text; for example, ("textBox_port",
				// "COM5") sets one control.
				for (int i = 0; i < texts.Length; i += 2)
					TestHost.Find<Control>(f, texts[i]).Text = texts[i + 1];
				TestHost.Find<Button>(f, "button_ok").PerformClick();
			});
		}

		private void Connect(string serial, int mode, params string[] texts)
		{
			Answer<ServiceForm>(serial, mode, texts);
			// The two nulls stand for the sender and the EventArgs; after the call, the row has up
			// to 10 s to show "1".
			TestHost.Call(form, "toolStripButton_service_Click", null, null);
			Assert.True(TestHost.Pump(() => Status(serial) == "1", 10000));
		}

		private void Disconnect(params DialogResult[] answers)
		{
			// The answers are consumed in order, each by the next message box the disconnect
			// opens.
			foreach (DialogResult r in answers)
				TestHost.AnswerMessageBox(r);
			TestHost.Call(form, "DisconnectToolStripMenuItem_Click", null, null);
		}

		private void Tick()
		{
			TestHost.Call(form, "timersTimer_Elapsed", null, null);
		}

		private static int FreePort()
		{
			// Port 0 lets the system choose a free loopback port, and stopping the listener
			// releases it for the program to listen on.
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>Writes 5 bytes to the local port and reads the relay's echo.</summary>
		private static void Echo(TcpClient c)
		{
			NetworkStream s = c.GetStream();
			s.Write(new byte[] { 1, 2, 3, 4, 5 }, 0, 5);
			byte[] buf = new byte[5];
			// Read may return fewer bytes than asked for, so it repeats until all 5 have come
			// back.
			for (int n = 0; n < 5; )
				n += s.Read(buf, n, 5 - n);
			Assert.Equal(5, buf[4]);
		}

		private static SerialInfo[] SecPorts()
		{
			object ids = null;
			// The list arrives through the ref object as an int array of connection ids.
			Assert.True(SecHelper.sec_GetConnectionsList(ref ids));
			return ((int[])ids).Select(SecHelper.GetSerialInfoById).ToArray();
		}

		[Fact]
		public void Mode1_PipesAndCounts_ThenTheTickEndsTheLinkWhenTheClientCloses()
		{
			Open();
			int port = FreePort();
			Connect("1001", 1, "textBox_port", port.ToString(), "textBox_plcip", "192.168.10.5", "textBox_plcport", "502");
			Assert.Equal("RA:tcp", platform.GetMode("1001"));
			Assert.True(Logged("Connected!"));
			using (TcpClient c = new TcpClient("127.0.0.1", port))
				Echo(c);
			// Closing the client at the end of the using block ends the forwarding thread, which
			// clears bThreadRun.
			Assert.True(TestHost.Pump(() => !RemoteAccessHelper.bThreadRun, 5000));
			Grid.CurrentCell = Grid[1, Gateway("1002").index];
			TestHost.AnswerMessageBox(DialogResult.No);
			// The tick runs with another row current and a No answer queued, yet the asserts show
			// that it still reports on 1001 and closes its link.
			Tick();
			// Both counts are 5 because Echo wrote 5 bytes and read back 5.
			Assert.True(Logged("Sent: 5 bytes / Received: 5 bytes"));
			Assert.True(Logged("Client connection closed!"));
			Assert.Equal("0", Status("1001"));
			Assert.False(RemoteAccessHelper.bSuccess);
		}

		[Fact]
		public void Mode0_TickReportsThePort_DisconnectDeletesItAndSwitchesToDataAcquisition()
		{
			Open();
			Connect("1001", 0, "textBox_port", "COM5", "comboBox_serialType", "RS485");
			Assert.Equal("RA:serial", platform.GetMode("1001"));
			Assert.Equal("COM5", SecPorts().Single().portName);
			Tick();
			// Both counts are 0 because nothing has passed through the virtual port yet.
			Assert.True(Logged("Status:  Virtual  || Sent: 0 bytes / Received: 0 bytes"));
			// Two Yes answers go to the disconnect's two questions; afterwards the port is deleted
			// and the gateway is put back into data acquisition.
			Disconnect(DialogResult.Yes, DialogResult.Yes);
			Assert.Empty(SecPorts());
			Assert.True(TestHost.Pump(() => platform.GetMode("1001") == "DA:start" && Status("1001") == "1", 10000));
		}

		[Fact]
		public void Mode3_SwitchesToDataAcquisition_RefusesASecondConnect_DisconnectResetsTheRow()
		{
			Open();
			Connect("1003", 3);
			Assert.Equal("DA:start", platform.GetMode("1003"));
			Assert.Equal(ConnectionInformationHelper.DeviceMode.DMODE_DA, Gateway("1003").devmode);
			// The OK answers the refusal box, and its text lands in Messages.
			TestHost.AnswerMessageBox(DialogResult.OK);
			TestHost.Call(form, "toolStripButton_service_Click", null, null);
			Assert.Contains("already connected", TestHost.Messages.Single());
			Disconnect();
			Assert.Equal("0", Status("1003"));
		}

		[Fact]
		public void Mode4_VirtualPortOverTheForwarder_DisconnectEndsBoth()
		{
			Open();
			Connect("1001", 4, "textBox_localComPort", "COM7", "textBox_plcip", "192.168.10.6", "textBox_plcport", "102");
			Assert.Equal("RA:tcp", platform.GetMode("1001"));
			SerialInfo p = SecPorts().Single();
			Assert.Equal("COM7", p.portName);
			// The first entry of statRemHosts is itself an array, and its third field is checked
			// here.
			Assert.Equal("1", (string)((object[])((object[])p.statRemHosts)[0])[2]);
			Assert.True(RemoteAccessHelper.bThreadRun);
			// Answering No keeps the link: bSuccess stays true and the row still shows "1".
			Disconnect(DialogResult.No);
			Assert.True(RemoteAccessHelper.bSuccess);
			Assert.Equal("1", Status("1001"));
			// Yes and then No ends the link, deletes the COM7 port and stops the forwarder thread.
			Disconnect(DialogResult.Yes, DialogResult.No);
			Assert.Equal("0", Status("1001"));
			Assert.Empty(SecPorts());
			Assert.False(RemoteAccessHelper.bThreadRun);
		}

		[Fact]
		public void Maintenance_ConnectsMode1AsAMaintenanceLink_AndDisconnects()
		{
			Open();
			int port = FreePort();
			Answer<FormMaintenace>("1002", -1, "textBox_port", port.ToString(), "textBox_plcport", "22");
			TestHost.Call(form, "maintenance_Click", null, null);
			Assert.True(TestHost.Pump(() => Status("1002") == "1", 10000));
			Assert.Equal("RA:maint", platform.GetMode("1002"));
			using (TcpClient c = new TcpClient("127.0.0.1", port))
			{
				Echo(c);
				// The disconnect runs while the local client is still open, and no answers are
				// queued for it.
				Disconnect();
			}
			Assert.Equal("0", Status("1002"));
			Assert.False(RemoteAccessHelper.bThreadRun);
			Assert.True(Logged("Disconnected!"));
		}

		[Fact]
		public void FailedGatewayCommand_EndsInFailure_RowClosedAndButtonsEnabled()
		{
			Open();
			// Gateway 1005's command fails on the platform, so the row must end closed with the
			// buttons enabled again.
			Answer<ServiceForm>("1005", 3);
			TestHost.Call(form, "toolStripButton_service_Click", null, null);
			Assert.True(TestHost.Pump(() => Logged("Connection failed!") && Grid.Enabled, 10000));
			Assert.True(Logged("gateway offline"));
			Assert.Equal("0", Status("1005"));
			Assert.True(TestHost.Field<ToolStripButton>(form, "toolStripButton_service").Enabled);
			Assert.True(TestHost.Field<ToolStripButton>(form, "toolStripButton_findDevice").Enabled);
			Assert.False(RemoteAccessHelper.bSuccess);
		}

		[Fact]
		public void Mode0_TickDisconnectsWhenTheRelayCloses()
		{
			Open();
			Connect("1001", 0, "textBox_port", "COM6");
			// Stopping the platform closes the relay; the wait is for the SEC port state to reach
			// 3.
			platform.Stop();
			Assert.True(TestHost.Pump(() => (int)SecPorts().Single().portState == 3, 5000));
			Grid.CurrentCell = Grid[1, Gateway("1002").index];
			TestHost.AnswerMessageBox(DialogResult.No);
			Tick();
			Assert.True(Logged("the server has stopped the relay service"));
			Assert.Equal("0", Status("1001"));
			Assert.False(RemoteAccessHelper.bSuccess);
		}

		[Fact]
		public void Connect_LogsInAgainFirst_AndGoesNoFurtherWhenThatFails()
		{
			Open();
			// The token is kept so the test can show that connecting logs in again and gets a new
			// one.
			string first = MainForm.token;
			Connect("1003", 3);
			Assert.NotEqual(first, MainForm.token);
			Assert.True(Logged("Logged in to the server!"));
			Disconnect();

			// With a wrong password, the login fails and no session is attempted.
			MainForm.password = "wrong";
			Answer<ServiceForm>("1003", 3);
			TestHost.Call(form, "toolStripButton_service_Click", null, null);
			Assert.True(TestHost.Pump(() => Logged("Server login failed.") && Grid.Enabled, 10000));
			Assert.False(Logged("Session creation error"));

			// With the platform stopped, the login itself errors and no connection is tried.
			platform.Stop();
			Answer<ServiceForm>("1003", 3);
			TestHost.Call(form, "toolStripButton_service_Click", null, null);
			Assert.True(TestHost.Pump(() => Logged("Server login error!") && Grid.Enabled, 10000));
			Assert.False(Logged("Connection failed!"));
			Assert.Equal("0", Status("1003"));
		}

		[Fact]
		public void ParseRelayInfos_FalseWithoutTheGateway()
		{
			ConnectionInformationHelper c = new ConnectionInformationHelper { serialNumber = "1009" };
			// The JSON lists only 1001, so 1009 is not found; a null text is also false, and
			// relayIP stays "".
			Assert.False(RemoteAccessHelper.ParseRelayInfos("{\"status\":\"100\",\"data\":[{\"serialNumber\":\"1001\",\"relayIP\":\"127.0.0.1\",\"custPort\":\"4000\"}]}", c));
			Assert.False(RemoteAccessHelper.ParseRelayInfos(null, c));
			Assert.Equal("", c.relayIP);
		}

		[Fact]
		public void CheckVersion_TrueFrom360()
		{
			Assert.False(RemoteAccessHelper.CheckVersion("3.5.9"));
			Assert.True(RemoteAccessHelper.CheckVersion("3.6.0"));
			// "3.10.1" counting as at least 3.6.0 shows that the version parts are compared as
			// numbers, not as text.
			Assert.True(RemoteAccessHelper.CheckVersion("3.10.1"));
			Assert.False(RemoteAccessHelper.CheckVersion(null));
		}
	}
}
