// Stand-in for the remote-access platform (its HTTP API, the relay and the gateways behind it).
// The real platform commands gateways, so this plain stand-in only answers the program's calls
// from platform.json and echoes on each relay port.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace PlatformStub
{
	/// <summary>HTTP platform stand-in with echoing relay ports and server-side openvpn processes.</summary>
	public class PlatformServer
	{
		readonly object sync = new object();
		readonly JObject data;
		readonly Dictionary<string, JObject> tokens = new Dictionary<string, JObject>();
		readonly Dictionary<string, string> modes = new Dictionary<string, string>();
		readonly Dictionary<string, TcpListener> relays = new Dictionary<string, TcpListener>();
		readonly Dictionary<string, int> devPorts = new Dictionary<string, int>();
		readonly List<TcpClient> relayClients = new List<TcpClient>();
		readonly Dictionary<string, Process> gatewayVpns = new Dictionary<string, Process>();
		readonly Dictionary<int, Process> poolVpns = new Dictionary<int, Process>();
		HttpListener http;
		string keyFile, keyText;

		public string BaseUrl { get; private set; }
		public bool TenantList404 { get; set; }

		public PlatformServer(string dataFile, bool tenantList404 = false)
		{
			data = JObject.Parse(File.ReadAllText(dataFile, Encoding.UTF8));
			TenantList404 = tenantList404 || (bool?)data["tenantList404"] == true;
		}

		public void Start(int port)
		{
			if (port == 0)
				port = FreePort();
			BaseUrl = "http://127.0.0.1:" + port;
			foreach (JObject g in Gateways())
			{
				string serial = (string)g["serialNumber"];
				var l = new TcpListener(IPAddress.Loopback, 0);
				l.Start();
				relays[serial] = l;
				devPorts[serial] = FreePort();
				new Thread(() => AcceptLoop(l)) { IsBackground = true }.Start();
			}
			http = new HttpListener();
			http.Prefixes.Add(BaseUrl + "/");
			http.Start();
			new Thread(HttpLoop) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			lock (sync)
			{
				if (http != null)
					http.Close();
				http = null;
				foreach (TcpListener l in relays.Values)
					l.Stop();
				relays.Clear();
				lock (relayClients)
				{
					foreach (TcpClient c in relayClients)
						c.Close();
					relayClients.Clear();
				}
				foreach (Process p in gatewayVpns.Values.Concat(poolVpns.Values))
					Kill(p);
				gatewayVpns.Clear();
				poolVpns.Clear();
				if (keyFile != null)
					File.Delete(keyFile);
				keyFile = keyText = null;
			}
		}

		public void SetDeviceCondition(string serial, int condition)
		{
			lock (sync)
				Gateway(serial)["deviceCondition"] = condition;
		}

		public string GetRemark(string serial)
		{
			lock (sync)
				return (string)Gateway(serial)?["raRemark"];
		}

		public string GetMode(string serial)
		{
			lock (sync)
				return modes.TryGetValue(serial, out string m) ? m : null;
		}

		public int IdleVpnServers
		{
			get { lock (sync) return (int)data["vpnServers"] - poolVpns.Count; }
		}

		public int RelayPort(string serial)
		{
			lock (sync)
				return relays.TryGetValue(serial, out TcpListener l) ? ((IPEndPoint)l.LocalEndpoint).Port : 0;
		}

		public static void Main(string[] args)
		{
			int port = 8080;
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "platform.json");
			bool t404 = false;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length)
					port = int.Parse(args[++i]);
				else if (args[i] == "--data" && i + 1 < args.Length)
					file = args[++i];
				else if (args[i] == "--tenantList404")
					t404 = true;
			}
			var server = new PlatformServer(file, t404);
			server.Start(port);
			AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Stop();
			Console.CancelKeyPress += (s, e) => server.Stop();
			Console.WriteLine("Platform stand-in listening on " + server.BaseUrl);
			Thread.Sleep(Timeout.Infinite);
		}

		// ---- HTTP ----

		void HttpLoop()
		{
			HttpListener h = http;
			while (true)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = h.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
			}
		}

		void Handle(HttpListenerContext ctx)
		{
			int code = 200;
			JObject reply;
			try
			{
				string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
				JObject body = new JObject();
				if (ctx.Request.HasEntityBody)
				{
					string text = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
					try
					{
						body = JObject.Parse(text);
					}
					catch (Exception)
					{
					}
				}
				Func<string, string> arg = name => ctx.Request.QueryString[name] ?? (string)body[name];
				lock (sync)
					reply = Answer(path, arg, body);
				if (reply == null)
				{
					code = 404;
					reply = Status("404", "not found");
				}
			}
			catch (Exception e)
			{
				code = 500;
				reply = Status("500", e.Message);
			}
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(Newtonsoft.Json.Formatting.None));
				ctx.Response.StatusCode = code;
				ctx.Response.ContentType = "application/json; charset=utf-8";
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>Answers one call; null means HTTP 404.</summary>
		JObject Answer(string path, Func<string, string> arg, JObject body)
		{
			if (path == "/user/login")
			{
				JObject acc = data["accounts"].OfType<JObject>().FirstOrDefault(a =>
					(string)a["name"] == (string)body["name"] && (string)a["password"] == (string)body["password"]);
				if (acc == null)
					return Status("101", "wrong user name or password");
				string token = Guid.NewGuid().ToString();
				tokens[token] = acc;
				JObject ok = Ok(token);
				ok["tenantEname"] = (string)acc["tenant"] ?? "";
				return ok;
			}
			string[] known = { "/ra/markVersionTips", "/paidModule/user", "/devicelist/tenantList", "/devicelist/getDeviceListOfTenant",
				"/control/getTransferIPports/v2.1", "/agentInfo/updateBatch", "/control/command", "/openVPN/getIPs",
				"/openVPN/getIdleServer", "/openVPN/releaseServer", "/openVPN/idleServers" };
			if (!known.Contains(path))
				return null;
			JObject user;
			string tok = arg("token");
			if (tok == null || !tokens.TryGetValue(tok, out user))
				return Status("104", "unknown token");
			string tenant = (string)user["tenant"] ?? "";
			List<JObject> seen = Gateways().Where(g => tenant == "" || (string)g["tenant"] == tenant).ToList();
			switch (path)
			{
				case "/ra/markVersionTips":
					return Ok(data["versionTips"]?[arg("markVersion") ?? ""] ?? new JObject());
				case "/paidModule/user":
					return Ok(tenant == "" ? new JArray() : data["tenants"]?[tenant]?["modules"] ?? new JArray());
				case "/devicelist/tenantList":
					if (TenantList404)
						return null;
					JObject r = Status("100", "ok");
					r["result"] = new JObject { ["data"] = GatewayList(seen) };
					return r;
				case "/devicelist/getDeviceListOfTenant":
					return Ok(GatewayList(seen));
				case "/control/getTransferIPports/v2.1":
					var list = new JArray();
					foreach (JObject g in seen)
					{
						string s = (string)g["serialNumber"];
						string dev = devPorts[s].ToString(), cust = RelayPort(s).ToString();
						list.Add(new JObject { ["serialNumber"] = s, ["relayIP"] = "127.0.0.1", ["devPort"] = dev,
							["custPort"] = cust, ["serverPort"] = new JArray(dev, cust) });
					}
					return Ok(list);
				case "/agentInfo/updateBatch":
					foreach (JObject a in (body["agents"] as JArray ?? new JArray()).OfType<JObject>())
					{
						JObject g = seen.FirstOrDefault(x => (string)x["serialNumber"] == (string)a["serialNumber"]);
						if (g != null && a["raRemark"] != null)
							g["raRemark"] = (string)a["raRemark"];
					}
					return Status("100", "ok");
				case "/control/command":
					return Command(seen.FirstOrDefault(x => (string)x["serialNumber"] == (string)body["serialNumber"]), (string)body["command"] ?? "");
				case "/openVPN/getIPs":
					JObject vpn = seen.FirstOrDefault(x => (string)x["serialNumber"] == arg("agentID"))?["vpn"] as JObject;
					return vpn == null ? Status("103", "no vpn info") : Ok(vpn.DeepClone());
				case "/openVPN/getIdleServer":
					if (poolVpns.Count >= (int)data["vpnServers"])
						return Status("105", "no idle VPN server");
					int port = FreePort();
					poolVpns[port] = StartVpn(port);
					return Ok(new JObject { ["ip"] = "127.0.0.1", ["port"] = port.ToString(), ["config"] = ClientConfig(port) });
				case "/openVPN/releaseServer":
					int p;
					if (int.TryParse(arg("port"), out p) && poolVpns.ContainsKey(p))
					{
						Kill(poolVpns[p]);
						poolVpns.Remove(p);
					}
					return Status("100", "ok");
				default:
					return Ok(IdleVpnServers);
			}
		}

		/// <summary>Plays the gateway's answer to a command and keeps its mode.</summary>
		JObject Command(JObject g, string command)
		{
			if (g == null)
				return Status("101", "no such gateway");
			if ((int)g["deviceCondition"] == 0)
				return Status("102", "gateway offline");
			string serial = (string)g["serialNumber"];
			string word = command.Split(';')[0].Trim();
			string[] simple = { "RA:serial", "RA:tcp", "RA:maint", "DA:start" };
			string answer = "OK";
			if (word == "VPN:start" || word == "VPN:stop")
			{
				Process old;
				if (gatewayVpns.TryGetValue(serial, out old))
				{
					Kill(old);
					gatewayVpns.Remove(serial);
				}
				if (word == "VPN:start" && (string)g["vpnVersion"] != "2")
				{
					int port = FreePort();
					if ((bool?)g["vpnDead"] != true)
						gatewayVpns[serial] = StartVpn(port);
					answer = ClientConfig(port);
				}
			}
			else if (!simple.Contains(word))
				return Status("103", "unknown command");
			modes[serial] = word;
			return Ok(answer);
		}

		// ---- VPN ----

		Process StartVpn(int port)
		{
			Key();
			return Run("--dev null --proto tcp-server --lport " + port + " --secret \"" + keyFile + "\" 0 --cipher AES-256-CBC");
		}

		string ClientConfig(int port)
		{
			return "dev null\nproto tcp-client\nremote 127.0.0.1 " + port + "\ncipher AES-256-CBC\nkey-direction 1\n<secret>\n"
				+ Key().Trim() + "\n</secret>\n";
		}

		/// <summary>The static key of this server instance, generated on first use.</summary>
		string Key()
		{
			if (keyText == null)
			{
				keyFile = Path.GetTempFileName();
				Process p = Run("--genkey secret \"" + keyFile + "\"");
				p.WaitForExit();
				keyText = File.ReadAllText(keyFile);
			}
			return keyText;
		}

		static Process Run(string args)
		{
			string exe = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':').Concat(new[] { "/usr/sbin", "/sbin" })
				.Select(d => Path.Combine(d, "openvpn")).FirstOrDefault(File.Exists) ?? "openvpn";
			var p = new Process { StartInfo = new ProcessStartInfo(exe, args) { UseShellExecute = false, CreateNoWindow = true,
				RedirectStandardOutput = true, RedirectStandardError = true } };
			p.OutputDataReceived += (s, e) => { };
			p.ErrorDataReceived += (s, e) => { };
			p.Start();
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			return p;
		}

		static void Kill(Process p)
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

		// ---- Relay ----

		void AcceptLoop(TcpListener l)
		{
			while (true)
			{
				TcpClient c;
				try
				{
					c = l.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				lock (relayClients)
					relayClients.Add(c);
				new Thread(() => Echo(c)) { IsBackground = true }.Start();
			}
		}

		void Echo(TcpClient c)
		{
			try
			{
				NetworkStream s = c.GetStream();
				byte[] buf = new byte[4096];
				int n;
				while ((n = s.Read(buf, 0, buf.Length)) > 0)
					s.Write(buf, 0, n);
			}
			catch (Exception)
			{
			}
			c.Close();
			lock (relayClients)
				relayClients.Remove(c);
		}

		// ---- Helpers ----

		IEnumerable<JObject> Gateways()
		{
			return (data["gateways"] as JArray ?? new JArray()).OfType<JObject>();
		}

		JObject Gateway(string serial)
		{
			return Gateways().FirstOrDefault(g => (string)g["serialNumber"] == serial);
		}

		/// <summary>Gateways as the API shows them (without the data file's own fields).</summary>
		static JArray GatewayList(IEnumerable<JObject> gateways)
		{
			string[] fields = { "serialNumber", "id", "name", "raRemark", "lastRegister", "lastContact", "deviceCondition", "version", "vpnVersion" };
			return new JArray(gateways.Select(g => new JObject(fields.Select(f => new JProperty(f, g[f])))));
		}

		static JObject Status(string status, string msg)
		{
			return new JObject { ["status"] = status, ["msg"] = msg };
		}

		static JObject Ok(JToken d)
		{
			JObject r = Status("100", "ok");
			r["data"] = d;
			return r;
		}

		static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}
	}
}
