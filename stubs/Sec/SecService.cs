// Stand-in for the SEC virtual serial port driver and its service (a device): it holds the
// connections created, each a TCP client of its remote host, and reports that host active while
// the socket is up.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace SecStub
{
	/// <summary>One virtual port: a TCP client of its remote host.</summary>
	public class SecConnection
	{
		public string PortName { get; internal set; }
		public string Host { get; internal set; }
		public int Port { get; internal set; }
		/// <summary>True while the socket to the remote host is up.</summary>
		public bool Active { get; internal set; }
		public long Sent { get; internal set; }
		public long Received { get; internal set; }
		internal TcpClient Client;
	}

	/// <summary>The service: opened for a host, it creates, lists and deletes connections.</summary>
	public static class SecService
	{
		static readonly object sync = new object();
		static readonly Dictionary<int, SecConnection> conns = new Dictionary<int, SecConnection>();
		static int nextId = 1;
		static bool open;

		/// <summary>Opens the service on host ("." or a name of this machine); false for any other host.</summary>
		public static bool Open(string host)
		{
			string h = (host ?? ".").ToLowerInvariant();
			if (h != "." && h != "localhost" && h != "127.0.0.1" && h != Environment.MachineName.ToLowerInvariant())
				return false;
			lock (sync)
				open = true;
			return true;
		}

		public static void Close()
		{
			lock (sync)
				open = false;
		}

		/// <summary>Creates port portName as a TCP client of host:port; -1 when closed or refused.</summary>
		public static int CreateClient(string portName, string host, int port)
		{
			lock (sync)
			{
				if (!open)
					return -1;
			}
			SecConnection c = new SecConnection { PortName = portName, Host = host, Port = port, Client = new TcpClient() };
			try
			{
				c.Client.Connect(host, port);
			}
			catch (Exception)
			{
				c.Client.Close();
				return -1;
			}
			c.Active = true;
			int id;
			lock (sync)
			{
				id = nextId++;
				conns[id] = c;
			}
			new Thread(() => ReadLoop(c)) { IsBackground = true }.Start();
			return id;
		}

		public static bool DeleteAll()
		{
			lock (sync)
			{
				foreach (SecConnection c in conns.Values)
					c.Client.Close();
				conns.Clear();
			}
			return true;
		}

		/// <summary>The ids of the connections; null while the service is not open.</summary>
		public static int[] List()
		{
			lock (sync)
				return open ? conns.Keys.ToArray() : null;
		}

		public static SecConnection Get(int id)
		{
			lock (sync)
				return conns.TryGetValue(id, out SecConnection c) ? c : null;
		}

		static void ReadLoop(SecConnection c)
		{
			byte[] buf = new byte[4096];
			try
			{
				NetworkStream s = c.Client.GetStream();
				int n;
				while ((n = s.Read(buf, 0, buf.Length)) > 0)
					c.Received += n;
			}
			catch (Exception)
			{
			}
			c.Active = false;
		}
	}
}
