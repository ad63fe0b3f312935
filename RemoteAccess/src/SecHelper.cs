using SecStub;

namespace RemoteAccess
{
	public enum CONNECTION_TYPE
	{
		CONNECTION_TYPE_CLIENT = 0,
		CONNECTION_TYPE_SERVER = 1,
	}

	public enum SRV_STATE
	{
		SRV_STATE_DISCONNECTED = 0,
		SRV_STATE_CONNECTED = 1,
		SRV_STATE_LISTEN = 2,
		SRV_STATE_OUTOFCAPACITY = 3,
		SRV_STATE_ERROR = 4,
	}

	/// <summary>
	/// One virtual serial port connection as the SEC service reports it.
	/// </summary>
	public class SerialInfo
	{
		public object portName;
		public object portType;
		public object portState;
		public object portSettings;
		public object connectionType;
		public object protoType;
		public object incomePort;
		public object serverState;
		public object statSrvActiveConn;
		public object maxConnections;
		/// <summary>An array of object[] { host, port, "1" active / "0" not }.</summary>
		public object statRemHosts;
		public object statSent;
		public object statRecv;
	}

	/// <summary>
	/// Calls to the SEC (virtual serial port to TCP) service.
	/// </summary>
	public static class SecHelper
	{
		/// <summary>Opens the service on the host named in result ("." for this machine).</summary>
		public static bool sec_ConnectService(ref object result)
		{
			return SecService.Open(result == null ? "." : result.ToString());
		}

		public static bool sec_DisconnectService()
		{
			SecService.Close();
			return true;
		}

		public static bool sec_DeleteAllConnections()
		{
			return SecService.DeleteAll();
		}

		/// <summary>result becomes an int[] of connection ids; false while the service is not open.</summary>
		public static bool sec_GetConnectionsList(ref object result)
		{
			int[] ids = SecService.List();
			result = ids;
			return ids != null;
		}

		/// <summary>The connection's details; all fields null for an unknown id.</summary>
		public static SerialInfo GetSerialInfoById(int id)
		{
			SerialInfo info = new SerialInfo();
			SecConnection c = SecService.Get(id);
			if (c == null)
				return info;
			bool active = c.Active;
			info.portName = c.PortName;
			info.portType = "Virtual";
			info.portState = active ? 2 : 3;
			info.portSettings = "";
			info.connectionType = (int)CONNECTION_TYPE.CONNECTION_TYPE_CLIENT;
			info.protoType = "TCP";
			info.incomePort = 0;
			info.serverState = (int)(active ? SRV_STATE.SRV_STATE_CONNECTED : SRV_STATE.SRV_STATE_DISCONNECTED);
			info.statSrvActiveConn = active ? 1 : 0;
			info.maxConnections = 1;
			info.statRemHosts = new object[] { new object[] { c.Host, c.Port.ToString(), active ? "1" : "0" } };
			info.statSent = c.Sent;
			info.statRecv = c.Received;
			return info;
		}

		/// <summary>Creates virtual port portName as a TCP client of host:port; -1 on failure.</summary>
		public static int sec_CreateClientConnection(string portName, string host, int port)
		{
			return SecService.CreateClient(portName, host, port);
		}
	}
}
