using System.Net.Sockets;

namespace RemoteAccess
{
	/// <summary>
	/// What RemoteAccessHelper.Connect keeps of a live link.
	/// </summary>
	public class ConnectionData
	{
		/// <summary>The connection to the relay port (modes 1 and 4, maintenance).</summary>
		public TcpClient relay;
		/// <summary>The local port the forwarder thread listens on.</summary>
		public TcpListener listener;
		/// <summary>The SEC connection id (modes 0 and 4), -1 for none.</summary>
		public int secId = -1;
	}
}
