/*
 * Drives the main form's toolbar, menu and grid handlers through TestHost, calling private
 * handlers by name. Dialog and message-box answers are registered before the handler that shows
 * them. Each test then checks the grid, conInfoList, the XML files saved beside the program and
 * the platform. Each test opens the form with Open and reads cells through Cell. The device file
 * is removed before and after each test, and the config file after, so saved names and settings
 * don't carry into the next test.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RemoteAccess.Tests
{
	/// <summary>The gateway list's tools, each run as a user runs it from the toolbar or the grid.</summary>
	public class ToolbarTests : PlatformTest
	{
		/// <summary>
		/// Holds the saved gateway names and descriptions; the constructor deletes it so each test
		/// starts without an overlay from an earlier one.
		/// </summary>
		private readonly string deviceInfo = VPNHelper.GetCurrentPath() + "DeviceInfo.xml";
		private readonly string configInfo = VPNHelper.GetCurrentPath() + "ConfigInfo.xml";

		public ToolbarTests()
		{
			File.Delete(deviceInfo);
		}

		public override void Dispose()
		{
			base.Dispose();
			File.Delete(deviceInfo);
			// The config file is not deleted at construction; it is only removed afterwards, so
			// settings written by one test don't reach the next.
			File.Delete(configInfo);
		}

		private string Cell(int row, string column)
		{
			// Convert.ToString turns a null cell value into an empty string, so a blanked
			// description compares equal to "".
			return Convert.ToString(Grid.Rows[row].Cells[column].Value);
		}

		private static void Fill(Form f, params string[] nameValues)
		{
			// Arguments must come as name, text pairs: ("textBox_name", "Pump", "textBox_descr",
			// "Hall 7") sets two controls.
			for (int i = 0; i < nameValues.Length; i += 2)
				TestHost.Find<Control>(f, nameValues[i]).Text = nameValues[i + 1];
		}

		[Fact]
		public void Refresh_ReloadsTheList_AndIsRefusedWhileARowIsConnected()
		{
			Open();
			// The first search loads all five test gateways into both the grid and conInfoList.
			TestHost.Call(form, "SearchToolStripMenuItem_Click", null, null);
			Assert.Equal(5, Grid.Rows.Count);
			Assert.Equal(5, form.conInfoList.Count);

			// A status of "1" marks the row as connected, which makes the next search refuse and
			// leave the grid as it is.
			Grid.Rows[2].Cells["status_text"].Value = "1";
			// The warning box is answered with OK before the handler shows it.
			TestHost.AnswerMessageBox(DialogResult.OK);
			TestHost.Call(form, "SearchToolStripMenuItem_Click", null, null);
			Assert.StartsWith("Cannot search for gateways while a connection is active.", TestHost.Messages.Single());
			Assert.Equal("1", Cell(2, "status_text"));
		}

		[Fact]
		public void Find_SelectsTheFirstMatchingSerial_AndKeepsTheSelectionOnNoMatch()
		{
			Open();
			TestHost.Call(form, "searchDevBtn_Click", null, null);
			SearchForm search = Application.OpenForms.OfType<SearchForm>().Single();
			// The key is used as a pattern on the serials: "00[34]" matches 1003 and 1004, and the
			// first, 1003 in row 2, is selected.
			Fill(search, "textBox_key", "00[34]");
			TestHost.Find<Button>(search, "button_search").PerformClick();
			Assert.Equal(2, Grid.CurrentCell.RowIndex);
			// A key with no match leaves the current cell where the last search put it.
			Fill(search, "textBox_key", "999");
			TestHost.Find<Button>(search, "button_search").PerformClick();
			Assert.Equal(2, Grid.CurrentCell.RowIndex);
			search.Close();
		}

		[Fact]
		public void Rename_ShowsSavesAndUploads_CancelKeepsIt_AndTheFileOverlaysTheNextStart()
		{
			Open();
			// Selects the second gateway's row, serial 1002, so the double-click opens its
			// DeviceForm.
			Grid.CurrentCell = Grid[1, 1];
			TestHost.OnDialog<DeviceForm>(f =>
			{
				Fill(f, "textBox_name", "Pump", "textBox_descr", "Hall 7");
				TestHost.Find<Button>(f, "button_ok").PerformClick();
			});
			// Saving writes name and description into the grid, sends the description to the
			// platform as the remark of 1002, and writes the name to the device file.
			TestHost.Call(form, "DataGridView_Device_DoubleClick", null, null);
			Assert.Equal("Pump", Cell(1, "deviceName"));
			Assert.Equal("Hall 7", Cell(1, "deviceDescription"));
			Assert.Equal("Hall 7", platform.GetRemark("1002"));
			Assert.Contains("name=\"Pump\"", File.ReadAllText(deviceInfo));

			TestHost.OnDialog<DeviceForm>(f =>
			{
				Fill(f, "textBox_name", "Other");
				// Cancel discards the typed name, so the row keeps "Pump".
				TestHost.Find<Button>(f, "button_cancel").PerformClick();
			});
			TestHost.Call(form, "DataGridView_Device_DoubleClick", null, null);
			Assert.Equal("Pump", Cell(1, "deviceName"));

			// With the file gone, a new search still shows the description, which can then only
			// come from the platform's remark.
			File.Delete(deviceInfo);
			TestHost.Call(form, "SearchToolStripMenuItem_Click", null, null);
			Assert.Equal("Hall 7", Cell(1, "deviceDescription"));

			// An entry without descr blanks the description at the next start.
			TestHost.Close(form);
			File.WriteAllText(deviceInfo, "<DeviceInfo><Device id=\"1003\" name=\"Boiler\" /></DeviceInfo>");
			// Reopening reads the file at start-up and lays its name over row 2, the row of 1003.
			form = TestHost.OpenMainForm(platform, "alice", "alice123");
			Assert.Equal("Boiler", Cell(2, "deviceName"));
			Assert.Equal("", Cell(2, "deviceDescription"));
		}

		[Fact]
		public void AddByHand_RefusesAnEmptyField_ThenAppendsTheGatewayWithItsRelay()
		{
			Open("admin", "admin123");
			// With only the serial filled, the first OK click raises one warning, answered here;
			// Assert.Single below confirms no other message came.
			TestHost.AnswerMessageBox(DialogResult.OK);
			TestHost.OnDialog<NewDevForm>(f =>
			{
				Fill(f, "textBox_serial", "1003");
				TestHost.Find<Button>(f, "button_ok").PerformClick();
				Fill(f, "textBox_name", "Manual");
				// Index 1 in the version list becomes iVpnVersion 2, as checked below.
				TestHost.Find<ComboBox>(f, "comboBox_vpnVersion").SelectedIndex = 1;
				TestHost.Find<Button>(f, "button_ok").PerformClick();
			});
			TestHost.Call(form, "toolStripButtonAddGateway_Click", null, null);
			Assert.Single(TestHost.Messages);
			ConnectionInformationHelper c = (ConnectionInformationHelper)form.conInfoList.Cast<object>().Single();
			// The stored ID is the serial shifted left ten bits plus 1023: 1003 × 1024 + 1023 =
			// 1028095.
			Assert.Equal(((1003L << 10) + 1023).ToString(), c.deviceID);
			Assert.Equal("Manual", Cell(0, "deviceName"));
			Assert.True(c.bupdate);
			Assert.Equal(2, c.iVpnVersion);
			// custPort holds the platform's relay port for the serial, as text.
			Assert.Equal(platform.RelayPort("1003").ToString(), c.custPort);
		}

		[Fact]
		public void HeaderSort_OrdersRowsAndKeepsEachGatewaysRowLink()
		{
			Open();
			// Sorting by a header reorders the grid rows, and each entry's index must follow its
			// row to the new position.
			Grid.Sort(Grid.Columns["deviceID"], ListSortDirection.Descending);
			Assert.Equal(new[] { "1005", "1004", "1003", "1002", "1001" }, Enumerable.Range(0, 5).Select(i => Cell(i, "deviceID")));
			foreach (ConnectionInformationHelper c in form.conInfoList)
				Assert.Equal(c.serialNumber, Cell(c.index, "deviceID"));

			// Sorting by status puts 1005 first, and every index is checked again against the
			// moved rows.
			Grid.Sort(Grid.Columns["devStatus"], ListSortDirection.Ascending);
			Assert.Equal("1005", Cell(0, "deviceID"));
			foreach (ConnectionInformationHelper c in form.conInfoList)
				Assert.Equal(c.serialNumber, Cell(c.index, "deviceID"));
		}

		[Fact]
		public void Settings_SetTimeoutsIntervalAndFile_AndTheFileIsRaisedToTheFloors()
		{
			Open();
			TestHost.OnDialog<ConfigForm>(f =>
			{
				// Timeouts are in seconds; the refresh value is in seconds too, and the timer
				// holds it in milliseconds, so 5 becomes 5000.
				Fill(f, "textBox_vpnTimeout", "30", "textBox_alVpnTimeout", "150", "textBox_refresh", "5");
				TestHost.Find<Button>(f, "button_ok").PerformClick();
			});
			TestHost.Call(form, "configStripButton1_Click", null, null);
			Assert.Equal(30, RemoteAccessHelper.vpnStartTimeout);
			Assert.Equal(150, RemoteAccessHelper.alVpnStartTimeout);
			Assert.Equal(5000, TestHost.Field<System.Timers.Timer>(form, "timersTimer").Interval);
			Assert.Contains("<alVpnStartTimeout>150</alVpnStartTimeout>", File.ReadAllText(configInfo));

			// Both values are below their floors: reloading raises vpnStartTimeout from 10 to 25
			// and alVpnStartTimeout from 60 to 120.
			File.WriteAllText(configInfo, "<ConfigInfo><vpnStartTimeout>10</vpnStartTimeout><alVpnStartTimeout>60</alVpnStartTimeout></ConfigInfo>");
			TestHost.Call(form, "GetLocalConfigInfo");
			Assert.Equal(25, RemoteAccessHelper.vpnStartTimeout);
			Assert.Equal(120, RemoteAccessHelper.alVpnStartTimeout);
		}

		[Fact]
		public void LogTools_SaveWritesEachRow_ClearEmptiesTheGrid_AndAboutShowsTheVersion()
		{
			Open();
			// A unique temp path keeps repeated runs from sharing a log file.
			string saved = Path.Combine(Path.GetTempPath(), "ra-log-" + Guid.NewGuid().ToString("N") + ".txt");
			TestHost.OnForm("DialogForm", f =>
			{
				// The save dialog's file box is found by its default name and given the temp path.
				TestHost.All(f).OfType<ComboBox>().Single(c => c.Text == "RemoteUpdateLog").Text = saved;
				TestHost.All(f).OfType<Button>().Single(b => b.Text == "Save").PerformClick();
			});
			TestHost.Call(form, "SaveLogToolStripMenuItem_Click", null, null);
			string[] lines = File.ReadAllLines(saved);
			File.Delete(saved);
			Assert.Equal(TestHost.Log(form).Count, lines.Length);
			// Each saved line ends with a dash separator and the row's text, so the first line
			// ends with "-------" plus the first log row.
			Assert.EndsWith("-------" + TestHost.Log(form)[0], lines[0]);

			TestHost.Call(form, "ClearLogToolStripMenuItem_Click", null, null);
			Assert.Empty(TestHost.Log(form));

			TestHost.Call(form, "AboutToolStripMenuItem_Click", null, null);
			AboutBox about = Application.OpenForms.OfType<AboutBox>().Single();
			Assert.Contains(form.AssemblyVersion, TestHost.Find<Label>(about, "label_version").Text);
			about.Close();
		}

		[Fact]
		public void Close_AsksFirst_RefusesWhileConnected_ThenSavesAndReleasesTheSecConnections()
		{
			Open();
			// Answering No to the exit question cancels the close, so the form stays alive.
			TestHost.AnswerMessageBox(DialogResult.No);
			form.Close();
			Assert.False(form.IsDisposed);

			// With both flags set, Yes to the exit question is followed by a refusal box, which is
			// the third message so far.
			RemoteAccessHelper.bSuccess = RemoteAccessHelper.bThreadRun = true;
			TestHost.AnswerMessageBox(DialogResult.Yes);
			TestHost.AnswerMessageBox(DialogResult.OK);
			form.Close();
			Assert.False(form.IsDisposed);
			Assert.StartsWith("Communicating with a gateway...", TestHost.Messages[2]);

			RemoteAccessHelper.bSuccess = RemoteAccessHelper.bThreadRun = false;
			// Opens a client connection on the security layer so the close has one to release; -1
			// would mean it could not be opened.
			Assert.NotEqual(-1, SecHelper.sec_CreateClientConnection("COM9", "127.0.0.1", platform.RelayPort("1001")));
			// The config file is deleted to show the close writes it again.
			File.Delete(configInfo);
			TestHost.AnswerMessageBox(DialogResult.Yes);
			form.Close();
			Assert.True(form.IsDisposed);
			Assert.True(File.Exists(configInfo));
			// The ids go in and out by ref as an object; after connecting to the service, the
			// connection list must be empty, so the close released them.
			object ids = ".";
			SecHelper.sec_ConnectService(ref ids);
			SecHelper.sec_GetConnectionsList(ref ids);
			Assert.Empty((int[])ids);
		}
	}
}
