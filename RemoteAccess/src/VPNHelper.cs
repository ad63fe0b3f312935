using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ElleRix.Helpers;
using Newtonsoft.Json.Linq;

namespace RemoteAccess
{
	/// <summary>
	/// The VPN client's side: its install folder, version rules, the platform's pool of idle
	/// version 2 servers and the mode 2 connect that runs the client.
	/// </summary>
	public static class VPNHelper
	{
		private static readonly string sep = Path.DirectorySeparatorChar.ToString();
		/// <summary>The client started by the last successful Connect (kept so its output is still read).</summary>
		private static Process vpnProcess;

		/// <summary>The program's folder, ending in a separator.</summary>
		public static string GetCurrentPath()
		{
			string path = AppDomain.CurrentDomain.BaseDirectory;
			return path.EndsWith(sep) ? path : path + sep;
		}

		/// <summary>The folder of the client's files (config, vpn.dat), ending in a separator.</summary>
		private static string VpnDir()
		{
			return GetCurrentPath() + "OpenVPN" + sep;
		}

		/// <summary>Writes vpndata.config to OpenVPN/[serial].ovpn and keeps that path in vpndata.configFile.</summary>
		internal static void WriteConfig(ConnectionInformationHelper conInfo)
		{
			Directory.CreateDirectory(VpnDir());
			conInfo.vpndata.configFile = VpnDir() + conInfo.serialNumber + ".ovpn";
			File.WriteAllText(conInfo.vpndata.configFile, conInfo.vpndata.config ?? "");
		}

		/// <summary>Once: writes the client's install folder (App.config vpnPath) as the first line of OpenVPN/vpn.dat.</summary>
		public static void SaveVpnPath()
		{
			try
			{
				string file = VpnDir() + "vpn.dat";
				string path = ConfigurationManager.AppSettings["vpnPath"];
				if (File.Exists(file) || string.IsNullOrEmpty(path))
					return;
				if (!path.EndsWith(sep))
					path += sep;
				Directory.CreateDirectory(VpnDir());
				File.WriteAllText(file, path + Environment.NewLine);
			}
			catch (Exception ex)
			{
				MainForm.glog.Error("Saving the VPN client folder failed.", ex);
			}
		}

		/// <summary>True for a gateway that uses a version 2 VPN (a server from the platform's pool).</summary>
		public static bool CheckVpn2Version(string version, string vpnVersion)
		{
			return vpnVersion != null && vpnVersion.Trim() == "2";
		}

		/// <summary>Takes a free server from the platform's pool into conInfo.vpndata; false when none or on error.</summary>
		public static bool GetIdleVpnServer(ConnectionInformationHelper conInfo)
		{
			string resp = HttpTool.get(MainForm.BASE_URL + "/openVPN/getIdleServer?token=" + Uri.EscapeDataString(MainForm.token ?? "")
				+ "&agentID=" + Uri.EscapeDataString(conInfo.serialNumber ?? ""));
			try
			{
				JObject o = JObject.Parse(resp);
				JObject d = o["data"] as JObject;
				if ((string)o["status"] != "100" || d == null || d["config"] == null)
				{
					MainForm.glog.Error("No idle VPN server: " + (string)o["msg"], null);
					return false;
				}
				conInfo.vpndata.serverIP = (string)d["ip"];
				conInfo.vpndata.serverPort = (string)d["port"];
				conInfo.vpndata.config = (string)d["config"];
				conInfo.vpndata.bRelease = false;
				return true;
			}
			catch (Exception)
			{
				MainForm.glog.Error("Asking for an idle VPN server failed: " + resp, null);
				return false;
			}
		}

		/// <summary>Gives the server taken for this link back to the pool; sets vpndata.bRelease.</summary>
		public static bool ReleaseVpnServer(string url, string token, ConnectionInformationHelper conInfo)
		{
			JObject body = new JObject { ["token"] = token, ["agentID"] = conInfo.serialNumber, ["port"] = conInfo.vpndata.serverPort };
			string resp = HttpTool.post(url + "/openVPN/releaseServer", body.ToString(Newtonsoft.Json.Formatting.None));
			try
			{
				if ((string)JObject.Parse(resp)["status"] == "100")
				{
					conInfo.vpndata.bRelease = true;
					return true;
				}
			}
			catch (Exception)
			{
			}
			MainForm.glog.Error("Releasing the VPN server failed: " + resp, null);
			return false;
		}

		/// <summary>
		/// Mode 2: tells the gateway VPN:start, starts the client with the link's config and waits
		/// for it to report completion. The client stays up until Disconnect ends it.
		/// </summary>
		public static bool Connect(string url, string token, ConnectionInformationHelper conInfo, BackgroundWorker worker)
		{
			string res = null;
			worker.ReportProgress(10);
			if (!RemoteAccessHelper.PostCommand(url, token, "VPN:start", ref res, conInfo))
				return Fail(url, token, conInfo, worker, null, "The gateway did not start the VPN: " + res);
			worker.ReportProgress(20);
			string folder = null;
			try
			{
				if (conInfo.iVpnVersion == 1)
				{
					conInfo.vpndata.config = res;
					WriteConfig(conInfo);
				}
				folder = File.ReadAllLines(VpnDir() + "vpn.dat")[0].Trim();
			}
			catch (Exception ex)
			{
				return Fail(url, token, conInfo, worker, null, "VPN files: " + ex.Message);
			}
			if (string.IsNullOrEmpty(conInfo.vpndata.configFile) || !File.Exists(conInfo.vpndata.configFile))
				return Fail(url, token, conInfo, worker, null, "No VPN config file.");

			ManualResetEvent up = new ManualResetEvent(false);
			string last = "";
			Process p = new Process();
			p.StartInfo = new ProcessStartInfo(folder + "openvpn", "--config \"" + conInfo.vpndata.configFile + "\"")
			{
				UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true,
				WorkingDirectory = VpnDir()
			};
			DataReceivedEventHandler onLine = (s, e) =>
			{
				if (e.Data == null)
					return;
				if (!e.Data.StartsWith("Use --help"))
					last = e.Data;
				if (e.Data.Contains("Initialization Sequence Completed"))
					up.Set();
			};
			p.OutputDataReceived += onLine;
			p.ErrorDataReceived += onLine;
			try
			{
				p.Start();
				p.BeginOutputReadLine();
				p.BeginErrorReadLine();
			}
			catch (Exception ex)
			{
				return Fail(url, token, conInfo, worker, null, "Starting " + folder + "openvpn failed: " + ex.Message);
			}
			worker.ReportProgress(30);
			worker.ReportProgress(-3, "VPN client started, waiting for the link...");

			int timeout = conInfo.iVpnVersion == 1 ? RemoteAccessHelper.vpnStartTimeout : RemoteAccessHelper.alVpnStartTimeout;
			Stopwatch sw = Stopwatch.StartNew();
			while (!up.WaitOne(500))
			{
				if (p.HasExited)
					return Fail(url, token, conInfo, worker, p, "The VPN client ended: " + last);
				if (RemoteAccessHelper.bClose)
					return Fail(url, token, conInfo, worker, p, "VPN connect cancelled.");
				if (sw.Elapsed.TotalSeconds >= timeout)
					return Fail(url, token, conInfo, worker, p, "The VPN did not come up within " + timeout + " s.");
				worker.ReportProgress(30 + (int)Math.Min(60, 60 * sw.Elapsed.TotalSeconds / Math.Max(1, timeout)));
			}
			vpnProcess = p;
			RemoteAccessHelper.bvpn = true;
			RemoteAccessHelper.bSuccess = true;
			RemoteAccessHelper.mode = 2;
			RemoteAccessHelper.barcount = 0;
			conInfo.devmode = ConnectionInformationHelper.DeviceMode.DMODE_RA;
			worker.ReportProgress(100);
			worker.ReportProgress(-5, "Connected!");
			return true;
		}

		/// <summary>Ends the client it started, gives the server side back and reports the reason (-1).</summary>
		private static bool Fail(string url, string token, ConnectionInformationHelper conInfo, BackgroundWorker worker, Process p, string reason)
		{
			if (p != null)
			{
				try
				{
					if (!p.HasExited)
					{
						p.Kill();
						p.WaitForExit(3000);
					}
				}
				catch (Exception)
				{
				}
			}
			string res = null;
			RemoteAccessHelper.PostCommand(url, token, "VPN:stop", ref res, conInfo);
			if (conInfo.iVpnVersion == 2 && !conInfo.vpndata.bRelease)
				ReleaseVpnServer(url, token, conInfo);
			worker.ReportProgress(-1, reason);
			return false;
		}
	}
}
