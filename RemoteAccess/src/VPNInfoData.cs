namespace RemoteAccess
{
	/// <summary>
	/// VPN details of one gateway (conInfo.vpndata): the addresses from /openVPN/getIPs, the idle
	/// server taken for a version 2 link and the client config that Connect starts OpenVPN with.
	/// </summary>
	public class VPNInfoData
	{
		/// <summary>True once the version 2 server taken for this link has been given back.</summary>
		public bool bRelease = true;
		/// <summary>True when /openVPN/getIPs filled the addresses below.</summary>
		public bool bok = false;
		public string networkingCidr;
		public string hardwareCidr;
		public string[] plcIPs;
		/// <summary>The gateway's LAN address.</summary>
		public string ellerixIP;
		/// <summary>This PC's address inside the VPN.</summary>
		public string localSecIP;
		/// <summary>The idle version 2 server: address, port and client config.</summary>
		public string serverIP;
		public string serverPort;
		public string config;
		/// <summary>The client config file written for the link.</summary>
		public string configFile;
	}
}
