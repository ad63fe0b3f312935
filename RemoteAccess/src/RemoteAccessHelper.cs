using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ElleRix.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RemoteAccess
{
	/// <summary>
	/// The link engine: opens a link to one gateway for conInfo.plcmode through the platform's
	/// relay or a VPN, and holds the state the main window's timer and Disconnect read.
	/// </summary>
	public static class RemoteAccessHelper
	{
		public static bool bClose = false;
		public static bool bSuccess = false;
		public static bool bThreadRun = false;
		public static bool bvpn = false;
		public static bool bupdater = false;
		/// <summary>Seconds to wait for a version 1 / version 2 VPN to come up.</summary>
		public static int vpnStartTimeout = 25;
		public static int alVpnStartTimeout = 120;
		public static int mode = 0;
		public static int barcount = 0;
		public static long nread = 0;
		public static long nwrite = 0;
		public static Thread hThread = null;

		/// <summary>Fills relayIP, devPort, custPort and serverPort from the getTransferIPports reply.</summary>
		public static bool ParseRelayInfos(string resp, ConnectionInformationHelper conInfo)
		{
			JObject o = ParseOk(resp);
			JArray list = o == null ? null : o["data"] as JArray;
			if (list == null)
				return false;
			foreach (JToken g in list)
			{
				if (g is JObject && (string)g["serialNumber"] == conInfo.serialNumber)
				{
					conInfo.relayIP = (string)g["relayIP"];
					conInfo.devPort = (string)g["devPort"];
					conInfo.custPort = (string)g["custPort"];
					JArray ports = g["serverPort"] as JArray;
					conInfo.serverPort = ports == null ? null : ports.Select(t => t.ToString()).ToArray();
					return true;
				}
			}
			return false;
		}

		/// <summary>Fills conInfo.vpndata's addresses from the /openVPN/getIPs reply.</summary>
		public static bool ParseVPNDeviceInfo(string resp, ConnectionInformationHelper conInfo)
		{
			JObject o = ParseOk(resp);
			JObject d = o == null ? null : o["data"] as JObject;
			if (d == null)
				return false;
			VPNInfoData v = conInfo.vpndata;
			v.networkingCidr = (string)d["networkingCidr"];
			v.hardwareCidr = (string)d["hardwareCidr"];
			JArray ips = d["plcIPs"] as JArray;
			v.plcIPs = ips == null ? null : ips.Select(t => t.ToString()).ToArray();
			v.ellerixIP = (string)d["lanIP"];
			v.localSecIP = (string)d["localIP"];
			return true;
		}

		/// <summary>Sends cmd to the gateway through the platform; res is the reply data, or the reason on failure.</summary>
		public static bool PostCommand(string url, string token, string cmd, ref string res, ConnectionInformationHelper conInfo)
		{
			JObject body = new JObject { ["token"] = token, ["serialNumber"] = conInfo.serialNumber, ["command"] = cmd };
			string resp = HttpTool.post(url + "/control/command", body.ToString(Formatting.None));
			if (resp.StartsWith(HttpTool.HTTPERROR))
			{
				res = resp;
				return false;
			}
			JObject o = ParseOk(resp);
			if (o != null)
			{
				res = o["data"] == null ? "" : o["data"].ToString();
				return true;
			}
			try
			{
				res = (string)JObject.Parse(resp)["msg"];
			}
			catch (Exception)
			{
				res = "invalid reply: " + resp;
			}
			return false;
		}

		/// <summary>Ends every process with either name.</summary>
		public static void KillProcess(string name1, string name2)
		{
			foreach (string name in new[] { name1, name2 })
			{
				if (string.IsNullOrEmpty(name))
					continue;
				foreach (Process p in Process.GetProcessesByName(name))
				{
					try
					{
						p.Kill();
						p.WaitForExit();
					}
					catch (Exception ex)
					{
						MainForm.glog.Warn("Cannot end process " + name + ": " + ex.Message);
					}
				}
			}
		}

		/// <summary>True when the firmware version is at least 3.6.0 (its maintenance link works).</summary>
		public static bool CheckVersion(string version)
		{
			Version v;
			if (!Version.TryParse(version, out v))
				return false;
			return new Version(v.Major, v.Minor, Math.Max(v.Build, 0)) >= new Version(3, 6, 0);
		}

		/// <summary>
		/// Opens the link for conInfo.plcmode and reports through worker: progress, -1/-3 info,
		/// -5 on success; on failure -1 with the reason and false.
		/// </summary>
		public static bool Connect(string url, string token, ConnectionInformationHelper conInfo, ref ConnectionData data, BackgroundWorker worker)
		{
			mode = conInfo.plcmode == 4 ? 1 : conInfo.plcmode;
			barcount = 0;
			nread = nwrite = 0;
			data = new ConnectionData();
			if (conInfo.plcmode == 2)
				return VPNHelper.Connect(url, token, conInfo, worker);
			worker.ReportProgress(10);
			string err;
			try
			{
				err = Open(url, token, conInfo, data, worker);
			}
			catch (Exception ex)
			{
				err = ex.Message;
			}
			if (err != null)
			{
				if (data.listener != null)
				{
					bThreadRun = false;
					if (hThread != null)
						hThread.Join(5000);
					data.listener.Stop();
				}
				if (data.relay != null)
					data.relay.Close();
				worker.ReportProgress(-1, err);
				return false;
			}
			bSuccess = true;
			worker.ReportProgress(100);
			worker.ReportProgress(-5, "Connected!");
			return true;
		}

		/// <summary>Opens the link of modes 0, 1, 3 and 4; null on success, else the reason.</summary>
		static string Open(string url, string token, ConnectionInformationHelper conInfo, ConnectionData data, BackgroundWorker worker)
		{
			int pm = conInfo.plcmode;
			string cmd;
			if (pm == 0)
				cmd = "RA:serial;" + conInfo.serialType + ";" + conInfo.baudrate + ";" + conInfo.parity + ";" + conInfo.databit + ";" + conInfo.stopbit;
			else if (pm == 1 || pm == 4)
				cmd = (bupdater ? "RA:maint;" : "RA:tcp;") + conInfo.plcip + ";" + conInfo.plcport;
			else if (pm == 3)
				cmd = "DA:start";
			else
				return "Unknown link mode " + pm + ".";
			if (pm != 3 && (string.IsNullOrEmpty(conInfo.relayIP) || string.IsNullOrEmpty(conInfo.custPort)))
				return "No relay server is known for gateway " + conInfo.serialNumber + ".";

			worker.ReportProgress(-3, "Sending command to the gateway: " + cmd);
			string res = null;
			if (!PostCommand(url, token, cmd, ref res, conInfo))
				return "The gateway command failed: " + res;
			worker.ReportProgress(30);

			string relay = conInfo.relayIP + ":" + conInfo.custPort;
			if (pm == 0)
			{
				data.secId = SecHelper.sec_CreateClientConnection(conInfo.port, conInfo.relayIP, int.Parse(conInfo.custPort));
				if (data.secId < 0)
					return "Cannot create virtual serial port " + conInfo.port + " to relay " + relay + ".";
			}
			else if (pm != 3)
			{
				data.relay = new TcpClient();
				try
				{
					data.relay.Connect(conInfo.relayIP, int.Parse(conInfo.custPort));
				}
				catch (SocketException ex)
				{
					return "Cannot connect to relay " + relay + ": " + ex.Message;
				}
				// Mode 4's forwarder is internal: its dialog fills no local port, so a free one serves.
				int port;
				if (!int.TryParse(conInfo.port, out port) && pm != 4)
					return "The local port is not a number: " + conInfo.port;
				data.listener = new TcpListener(IPAddress.Loopback, port);
				data.listener.Start();
				port = ((IPEndPoint)data.listener.LocalEndpoint).Port;
				bThreadRun = true;
				hThread = new Thread(() => Forward(data)) { IsBackground = true };
				hThread.Start();
				worker.ReportProgress(-3, "Local port 127.0.0.1:" + port + " forwards to relay " + relay + ".");
				if (pm == 4)
				{
					data.secId = SecHelper.sec_CreateClientConnection(conInfo.localComPort, "127.0.0.1", port);
					if (data.secId < 0)
						return "Cannot create virtual serial port " + conInfo.localComPort + ".";
				}
			}
			conInfo.devmode = pm == 3 ? ConnectionInformationHelper.DeviceMode.DMODE_DA : ConnectionInformationHelper.DeviceMode.DMODE_RA;
			worker.ReportProgress(60);
			return null;
		}

		/// <summary>
		/// The forwarder thread: accepts one local client and pipes it both ways with the relay
		/// until either side closes or bThreadRun is cleared; then closes both and stops listening.
		/// </summary>
		static void Forward(ConnectionData data)
		{
			Socket relay = data.relay.Client, server = data.listener.Server;
			TcpClient local = null;
			byte[] buf = new byte[8192];
			bool up = true;
			try
			{
				while (up && bThreadRun)
				{
					List<Socket> ready = new List<Socket> { relay, local == null ? server : local.Client };
					Socket.Select(ready, null, null, 100000);
					if (local == null)
					{
						if (ready.Contains(server))
							local = data.listener.AcceptTcpClient();
						else if (ready.Count > 0 && relay.Available == 0)
							up = false;
						else if (ready.Count > 0)
							Thread.Sleep(50);
						continue;
					}
					foreach (Socket s in ready)
					{
						int n = s.Receive(buf);
						if (n <= 0)
						{
							up = false;
							break;
						}
						if (s == relay)
						{
							local.Client.Send(buf, n, SocketFlags.None);
							nread += n;
						}
						else
						{
							relay.Send(buf, n, SocketFlags.None);
							nwrite += n;
						}
					}
				}
			}
			catch (Exception ex)
			{
				MainForm.glog.Warn("Link forwarding ended: " + ex.Message);
			}
			if (local != null)
				local.Close();
			data.relay.Close();
			data.listener.Stop();
			bThreadRun = false;
		}

		/// <summary>The reply as JSON when its status is "100"; otherwise null.</summary>
		static JObject ParseOk(string resp)
		{
			if (string.IsNullOrEmpty(resp) || resp.StartsWith(HttpTool.HTTPERROR))
				return null;
			try
			{
				JObject o = JObject.Parse(resp);
				return (string)o["status"] == "100" ? o : null;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
