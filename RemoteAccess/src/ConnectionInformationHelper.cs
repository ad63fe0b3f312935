/*
 * Holds the settings and state of one remote connection as public mutable fields, with no
 * behaviour of its own. These cover serial link parameters, device identity and timestamps, VPN
 * and relay ports, the PLC address and the cells of a grid row.
 */
using System.Windows.Forms;

namespace RemoteAccess
{
    public class ConnectionInformationHelper
    {

        public int index = -1;
        public string plctype = "";
        public string port = "";
        public string baudrate = "";
        public string parity = "";
        public string databit = "";
        public string stopbit = "";
        public string serialType = "";
        public string linkName = "";
        public string deviceID = "";
        /// <summary>
        /// serialNumber, raRemark and localComPort have no initializer, so they start null while
        /// the other strings start empty.
        /// </summary>
        public string serialNumber;
        public string devName = "";
        public string raRemark;
        public string devDescr = "";
        public string devRegTime = "";
        public string devLastTime = "";
        public int devStatus = 0;
        public string version = null;
        public int iVpnVersion = 1;
        public string vpnVersion = null;
        public string[] serverPort = null;
        public string relayIP = "";
        public string devPort = "";
        public string custPort = "";

        /// <summary>
        /// Stays null until a grid row's cell collection is assigned.
        /// </summary>
        public DataGridViewCellCollection cells = null;

        public bool bupdate = false;

        public long connectionID =-1;
        
        public int plcmode = 0;
        /// <summary>
        /// Defaults to the loopback address.
        /// </summary>
        public string plcip = "127.0.0.1";
        public string plcport = "";

        public enum DeviceMode
        {
            DMODE_DA = 0,
            DMODE_RA = 1,
        }
        public DeviceMode devmode = DeviceMode.DMODE_DA;
        public VPNInfoData vpndata = new VPNInfoData();

        public string localComPort;
    }

}
