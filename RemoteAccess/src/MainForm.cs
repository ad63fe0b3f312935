/*
 * Runs the main window of a gateway remote-access client. After a modal login it loads the
 * tenant's gateways from an HTTP/JSON server into a grid and into conInfoList, and each record
 * finds its grid row through its index field. A service or maintenance click writes the row's
 * settings into its record and calls ConnectGateway. That starts a background worker which logs in
 * again, calls RemoteAccessHelper.Connect, and reports progress codes that set the row's state on
 * the UI thread. A timer marshalled onto the form refreshes online icons and, while
 * RemoteAccessHelper.bSuccess is set, reports traffic or tears down a dropped link according to
 * RemoteAccessHelper.mode.
 */
#region Using directives

using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ElleRix.Helpers;
using Newtonsoft.Json.Linq;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Drawing;
using System.Net.Sockets;
using Newtonsoft.Json;
using RemoteAccess.Properties;
using System.Runtime.InteropServices;
using System.Timers;
using System.ComponentModel;
#endregion

namespace RemoteAccess
{
	/// <summary>
	/// Description of MainForm.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		#region Declaration

		/// <summary>
		/// global value.
		/// </summary>
		public static string HASH = "test";
		/// <summary>
		/// Filled from Form_Login after login and read by every request. LoginServer can replace
		/// token.
		/// </summary>
		public static string BASE_URL = null;
		/// <summary>
		/// Replaced by LoginServer at the start of each connection attempt. Every URL built after
		/// that, including the timer's status poll, carries the new value.
		/// </summary>
		public static string token = null;
        public static string urlhost = null;
        public static string urlport = null;
        public static string Request_URL = null;
        /// <summary>
        /// Tested with IsNullOrEmpty in three places: in Load, in the refresh handler (which then
        /// skips the gateway list), and when building ServiceForm, whose last argument is the
        /// result of that test.
        /// </summary>
        public static string tenantname = null;
        /// <summary>
        /// userName and password are kept for the whole run because LoginServer posts them again
        /// each time the worker starts a connection.
        /// </summary>
        public static string userName = null;
		public static string password = null;
        private const string PYTHONFILE = " ConnectPLCServer.py ";
        public static bool allowMaintence = false;
        /// <summary>
        /// vpn version prev.
        /// </summary>
        public static int iVpnPrevVers = 0;
        /// <summary>
        /// vpn version.
        /// </summary>
        public static int iVpnVersion = 2;
        /// <summary>
        /// local vpn config file change v1?
        /// </summary>
        public static bool bChangeV1 = false;
        /// <summary>
        /// local vpn config file change v2?
        /// </summary>
        public static bool bChangeV2 = false;

        /// <summary>
        /// timer.
        /// </summary>
        private System.Timers.Timer timersTimer = new System.Timers.Timer();

        /// <summary>
        /// select code rows.
        /// </summary>
        private static int selRowIndex = 0;

        /// <summary>
        /// Handed by ref to RemoteAccessHelper.Connect on each attempt, so the value left by one
        /// attempt is what the next attempt receives.
        /// </summary>
        private ConnectionData m_connectionData;

        /// <summary>
        /// ArrayList
        /// </summary>
        public ArrayList conInfoList;

		/// <summary>
		/// login.
		/// </summary>
		public Form_Login form_log;

		/// <summary>
		/// search.
		/// </summary>
		public SearchForm sForm;

        /// <summary>
        /// Shared logger. ShowLog also writes every grid message to it.
        /// </summary>
        public static LogHelper glog = new LogHelper();
        #endregion

        #region Init

        /// <summary>
        /// Initializes a new instance of the MainForm class.
        /// </summary>
        public MainForm()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();

            // Holds ConnectionInformationHelper items only, since the loops cast without checking.
            conInfoList = new ArrayList();
        }
        #endregion
        #region Events
        /// <summary>
        /// Runs on the UI thread before the form is first shown. The timer is enabled only at the
        /// very end, so no tick can run before the session statics, the gateway list and the
        /// version fields are in place.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
		{
            // Login is modal and runs first. Everything below depends on its static results.
            form_log = new Form_Login();    //show.
            form_log.ShowDialog();
            if (form_log.DialogResult != DialogResult.OK)
            {
                // Closing from Load ends the app before the timer or service connection is set up.
                Close();
                return;
            }
            // Read only after an OK result. A cancelled or failed login returns above, so none of
            // these values are copied and the form closes.
            BASE_URL = Form_Login.BASE_URL;
            Request_URL = Form_Login.Request_URL;
            token = Form_Login.token;
            tenantname = Form_Login.tenantEname;

            userName = Form_Login.userName;
            password = Form_Login.password;

            // An empty tenant name marks an account that may add gateways by hand and always sees
            // maintenance.
            if (string.IsNullOrEmpty(tenantname))
            {
                toolStripButtonAddGateway.Visible = true;
                maintenance.Visible = true;
            }
            else
            {
                toolStripButtonAddGateway.Visible = false;

                // GetPaidModuleInfo also clears the version-tip fields, so it must run before
                // GetNewVersionInfo below, or the tips fetched there would be wiped.
                maintenance.Visible = GetPaidModuleInfo();
            }

            // Read once here, before any connect can start. ConfigForm can change the timeouts
            // later, and configStripButton1_Click and MainForm_FormClosing write them back through
            // SaveLocalConfigInfo.
            GetLocalConfigInfo();

            //connect.
            object result = ".";
            // result goes in by ref, but its value is not read afterwards. Only the returned bool
            // picks the log message, and startup carries on after a failure; the message only asks
            // the user to log in again.
            if (SecHelper.sec_ConnectService(ref result))
            {
                ShowLog(Tips.normal, Translate.GetEnglish("连接虚拟串口服务成功！"));
            }
            else
            {
                ShowLog(Tips.error, Translate.GetEnglish("连接虚拟串口服务失败，请重新登录！"));
            }

            //一次性保存sshvpn路径.
            VPNHelper.SaveVpnPath();
            //设置当前版本
            currVersion = AssemblyVersion;
            //获取更新信息.
            this.SearchToolStripMenuItem_Click(sender, e);
            // Fills bDiffVersion and the tip fields. The timer shows the prompt from them on its
            // first tick.
            GetNewVersionInfo();

            //timer
            this.timersTimer.Interval = 10 * 1000;
            // 10 * 1000 = 10000 ms between ticks until ConfigForm changes it.
            this.timersTimer.Elapsed += new System.Timers.ElapsedEventHandler(timersTimer_Elapsed);

            // The handler reads and writes grid and toolbar controls, so Elapsed is marshalled
            // onto this form's UI thread. The HTTP request in UpdateDeviceStatusInfo therefore
            // also runs on that thread on every tick.
            this.timersTimer.SynchronizingObject = this;
            // Enabled last, after the handler and the synchronizing object are set.
            this.timersTimer.Enabled = true;

            // Written only when Load runs to the end. The early Close after a failed login skips
            // it.
            glog.Info(Translate.GetEnglish("启动RemoteAccess软件."));
        }
        public String AssemblyVersion
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
        /// <summary>
        /// Static, so the timer's null check holds across every MainForm instance in the process.
        /// Once set, the prompt is not created again for the rest of the run.
        /// </summary>
        private static PromptForm pForm = null;
        /// <summary>
        /// Set in Load from AssemblyVersion before GetNewVersionInfo runs. That method sends it
        /// unchanged as the markVersion query value, so it must be assigned first.
        /// </summary>
        private static string currVersion = null;
        /// <summary>
        /// newVersion, bDiffVersion, verTips, commTips and notice are cleared by both
        /// GetPaidModuleInfo and GetNewVersionInfo. They are filled only by GetNewVersionInfo and
        /// read by the timer when it builds the prompt.
        /// </summary>
        static string newVersion = null;
        static bool bDiffVersion = false;
        static string verTips = null;
        static string commTips = null;
        static string notice = null;
        /// <summary>
        /// Holds the whole response text rather than a parsed object.
        /// RemoteAccessHelper.ParseRelayInfos parses it again for every gateway added by hand after
        /// the refresh.
        /// </summary>
        private static string gRelayInfo = null;
        private void GetNewVersionInfo()
        {
            // Asks the server for update tips for currVersion. The fields are cleared first, so a
            // failed request leaves bDiffVersion false and no prompt appears. Exceptions go only
            // to the console.
            try
            {
                bDiffVersion = false;
                commTips = null;
                verTips = null;
                newVersion = null;
                notice = null;

                // Built by plain concatenation; token and version are inserted unescaped.
                string url = BASE_URL + "/ra/markVersionTips?token=" + token + "&markVersion=" + currVersion;
                // A blocking request on the UI thread, because Load calls this method there. The
                // window stays unresponsive until the server answers or HttpTool gives up.
                string respStr = HttpTool.get(url);
                // HttpTool reports failures as a string starting with HTTPERROR instead of
                // throwing, so every caller checks this prefix.
                if (respStr.StartsWith(HttpTool.HTTPERROR))
                {
                    glog.Error(Translate.GetEnglish("发送获取版本信息请求失败：") + respStr, null);
                    return;
                }

                JObject respo = JObject.Parse(respStr);
                // A reply without status makes respo["status"] null, and ToString then throws
                // NullReferenceException. The catch below only prints the message, leaving every
                // tip field null.
                string rSt = respo["status"].ToString();
                // Status "100" is the server's success code throughout this form.
                if (rSt == "100")
                {
                    // The cast throws when data is present but not a JSON object, which also ends
                    // in the catch. When data is absent, jobjRes is null and no field is set.
                    JObject jobjRes = (JObject)respo["data"];
                    // An empty object prints as {} and passes this test. It then leaves all four
                    // fields null, so bDiffVersion stays false and no prompt appears.
                    if (jobjRes != null && jobjRes.ToString() != string.Empty)
                    {
                        // Each tip is kept only when its key is present and its text is non-empty.
                        // An empty string from the server counts the same as a missing key.
                        if (jobjRes["commonTips"] != null && jobjRes["commonTips"].ToString() != string.Empty)
                        {
                            commTips = jobjRes["commonTips"].ToString();
                        }
                        if (jobjRes["newTips"] != null && jobjRes["newTips"].ToString() != string.Empty)
                        {
                            verTips = jobjRes["newTips"].ToString();
                        }
                        if (jobjRes["newVersion"] != null && jobjRes["newVersion"].ToString() != string.Empty)
                        {
                            newVersion = jobjRes["newVersion"].ToString();
                        }
                        if (jobjRes["notice"] != null && jobjRes["notice"].ToString() != string.Empty)
                        {
                            notice = jobjRes["notice"].ToString();
                        }
                        // One non-empty field is enough to show the prompt.
                        if (verTips != null || newVersion != null || commTips != null || notice != null)
                        {
                            bDiffVersion = true;
                        }
                    }
                }
                else
                {
                    // Any status other than 100 is logged together with the whole response text.
                    // The fields stay cleared.
                    glog.Error(Translate.GetEnglish("获取版本信息失败：") + respStr, null);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // The guards apply only while the list holds gateways. With an empty list the form
            // closes at once.
            if (conInfoList.Count > 0)
            {
                // Asked first, with Yes as the default button. The busy-worker and live-link
                // checks below run only after the user agrees to quit.
                DialogResult rst = MessageBox.Show(Translate.GetEnglish("是否退出？\n如果退出将会关闭所有连接！"), Translate.GetEnglish("提示"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if (rst == DialogResult.No)
                {
                    e.Cancel = true;

                    // Toggling TopMost brings the form to the front without leaving it topmost.
                    TopMost = true;
                    TopMost = false;
                    return;
                }

                //退出前,确定data已停止.
                if (backgroundWorker_connect.IsBusy)
                {
                    // Set before the prompt. DoWork resets it to false when a new connect starts.
                    RemoteAccessHelper.bClose = true;
                    rst = MessageBox.Show(Translate.GetEnglish("软件正在连接网关...\n请等待网关连接断开后再关闭软件！"), Translate.GetEnglish("提示"), MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    // An OK-only box returns OK, so closing is always cancelled while the worker
                    // is busy.
                    if (rst == DialogResult.OK)
                    {
                        e.Cancel = true;
                        TopMost = true;
                        TopMost = false;
                        return;
                    }
                }

                // Also blocks while a mode 1 thread runs after success or while a VPN is up.
                if ((true == RemoteAccessHelper.bSuccess && true == RemoteAccessHelper.bThreadRun) || RemoteAccessHelper.bvpn)
                {
                    rst = MessageBox.Show(Translate.GetEnglish("软件正在与网关通信中...\n请断开网关连接后再关闭软件！"), Translate.GetEnglish("提示"), MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (rst == DialogResult.OK)
                    {
                        e.Cancel = true;
                        TopMost = true;
                        TopMost = false;
                        return;
                    }
                }
            }

            // Runs on every close that is not cancelled. The service session ends only after all
            // its connections are deleted.
            this.SaveLocalConfigInfo();
            //防止exit没有删除连接.
            SecHelper.sec_DeleteAllConnections();
            SecHelper.sec_DisconnectService();

            glog.Info("关闭RemoteAccess软件.");
            // The separator line marks the end of one run in the glog output, after the closing
            // message.
            glog.Info("***************************************************************************************************");
        }

        /// <summary>
        /// Worker messages reach this method only through backgroundWorker_connect_ProgressChanged,
        /// which runs on the UI thread. Rows are removed only by ClearLogToolStripMenuItem_Click.
        /// </summary>
        public void ShowLog(Tips tip, string msg)
		{
			// Must run on the UI thread. A Tips value outside the three cases gets no icon and is
			// not written to glog.
			int iAddRow = this.dataGridView_Log.Rows.Add();
			switch (tip)
			{
				case Tips.normal:
					this.dataGridView_Log.Rows[iAddRow].Cells["tip"].Value = RemoteAccess.Properties.Resources.rightTip;
                    glog.Info(msg);
                    break;
				case Tips.error:
					this.dataGridView_Log.Rows[iAddRow].Cells["tip"].Value = RemoteAccess.Properties.Resources.errorTip;
                    glog.Error(msg, null);
                    break;
				case Tips.warn:
					this.dataGridView_Log.Rows[iAddRow].Cells["tip"].Value = RemoteAccess.Properties.Resources.statusWarn;
                    glog.Warn(msg);
                    break;
			}
			// Uses local time in the current culture's default format.
			// SaveLogToolStripMenuItem_Click later writes this text unchanged.
			string curDateTime = DateTime.Now.ToString();
			this.dataGridView_Log.Rows[iAddRow].Cells["timestamp"].Value = curDateTime;
			this.dataGridView_Log.Rows[iAddRow].Cells["message"].Value = msg;
			// Scrolls to the new row and repaints at once, so messages appear even during long
			// work on the UI thread.
			this.dataGridView_Log.FirstDisplayedScrollingRowIndex = this.dataGridView_Log.Rows[iAddRow].Index;
			this.dataGridView_Log.Update();
		}

        /// <summary>
        /// Get paidModule info.
        /// </summary>
        private bool GetPaidModuleInfo()
        {
            // Maintenance is allowed when the tenant holds module "RA-agentD-SSH" with no deadTime
            // or a deadTime later than now. Any failure returns false.
            try
            {
                // These are the version-tip fields shared with GetNewVersionInfo.
                bDiffVersion = false;
                commTips = null;
                verTips = null;
                newVersion = null;
                notice = null;
                // Only the token is sent to this endpoint; unlike the device-list calls, no hash
                // goes with it.
                string url = BASE_URL + "/paidModule/user?token=" + token;
                string respStr = HttpTool.get(url);
                if (respStr.StartsWith(HttpTool.HTTPERROR))
                {
                    glog.Error(Translate.GetEnglish("发送获取版本信息请求失败：") + respStr, null);
                    return false;
                }

                JObject respo = JObject.Parse(respStr);
                string rSt = respo["status"].ToString();

                // Any status other than 100 falls through to return false, and no log entry is
                // written for it.
                if (rSt == "100")
                {
                    // When the data key is missing, array is null and the method falls through to
                    // return false.
                    JArray array = ((JToken)respo).Value<JArray>("data");
                    if (array != null)
                    {
                        // An element that is not a JSON object makes the foreach cast throw
                        // InvalidCastException. The catch prints it and the method returns false,
                        // which hides maintenance.
                        foreach (JObject item in array)
                        {
                            // The first item with this module name decides; later ones are not
                            // examined.
                            if (item != null && item["moduleName"] != null && item["moduleName"].ToString() == "RA-agentD-SSH")
                            {
                                if (item["deadTime"] == null)
                                    return true;

                                // deadTime is milliseconds since the Unix epoch, compared with the
                                // current UTC time in the same unit. For example, deadTime = utc +
                                // 5000 gives true and deadTime = utc gives false.
                                long untilTime = Convert.ToInt64(item["deadTime"]);

                                // The epoch value has Kind Unspecified. Subtraction ignores Kind,
                                // so UtcNow minus midnight on 1 January 1970 gives the elapsed
                                // time since the Unix epoch.
                                TimeSpan span = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0));
                                // Convert.ToInt64 rounds the double millisecond value to the
                                // nearest whole number rather than truncating it.
                                long utc = Convert.ToInt64(span.TotalSeconds * 1000);
                                return (utc < untilTime) ? true : false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return false;
        }

        private void GetDeviceListOfTenant()
        {
            // This loader is used when tenantList answers 404. Its endpoint returns the array in
            // data at the top level rather than under result.
            string url;
            // HASH and deviceType 2 are fixed, so only type 2 gateways are requested.
            url = BASE_URL + "/devicelist/getDeviceListOfTenant?token=" + token + "&hash=" + HASH + "&deviceType=" + 2;
            string respStr = HttpTool.get(url);
            if (respStr.StartsWith(HttpTool.HTTPERROR))
            {
                this.ShowLog(Tips.error, Translate.GetEnglish("请求网关列表出现异常！"));
                glog.Warn(Translate.GetEnglish("请求网关列表出现异常！异常信息：") + respStr);
                return;
            }

            // There is no try block in this method. A reply that is not a JSON object, or one
            // lacking status, throws up through the refresh handler to whatever called it: Load at
            // startup, or the refresh button.
            JObject jsonObj = (JObject)JsonConvert.DeserializeObject(respStr);
            string statusCode = jsonObj["status"].ToString();
            if (statusCode != "100")
            {
                // 101 and 104 each get their own message. Any other code is included in the text,
                // so the log shows exactly what the server returned.
                switch (statusCode)
                {
                    case "101":
                        {
                            this.ShowLog(Tips.error, Translate.GetEnglish("请求网关列表出现权限错误！"));
                            break;
                        }
                    case "104":
                        {
                            this.ShowLog(Tips.error, Translate.GetEnglish("请求网关列表的token无效！请重启客户端，重新登录。"));
                            break;
                        }
                    default:
                        {
                            this.ShowLog(Tips.error, Translate.GetEnglish("请求网关列表的过程出现未知错误！错误代码") + statusCode + Translate.GetEnglish(",请重启客户端，重新登录。"));
                            break;
                        }
                }
                return;
            }

            if (jsonObj["data"] == null || jsonObj["data"].ToString() == "")
            {
                this.ShowLog(Tips.error, Translate.GetEnglish("未搜索到任何网关！"));
                return;
            }
            // data is parsed again from its text. A data value that is an object or a scalar makes
            // JArray.Parse throw here.
            JArray JA_data = JArray.Parse(jsonObj["data"].ToString());
            // An empty array is reported with the same message as a missing data field.
            if (JA_data == null || JA_data.Count <= 0)
            {
                this.ShowLog(Tips.error, Translate.GetEnglish("未搜索到任何网关！"));
                return;
            }

            // Each element becomes a new record, and nothing removes duplicates. A serial listed
            // twice yields two records and two rows, and later lookups by serial find only the
            // first of them.
            for (int i = 0; i < JA_data.Count; i++)
            {
                ConnectionInformationHelper conInfo = new ConnectionInformationHelper();
                var jdata = JA_data[i];
                // serialNumber, id, name and lastRegister must be present. A missing one throws
                // out of the method with the list half filled.
                conInfo.serialNumber = jdata["serialNumber"].ToString();
                conInfo.deviceID = jdata["id"].ToString();
                conInfo.devName = jdata["name"].ToString();
                conInfo.devRegTime = jdata["lastRegister"].ToString();

                if (jdata["vpnVersion"] != null)
                    conInfo.vpnVersion = jdata["vpnVersion"].ToString();

                if (jdata["lastContact"] != null)
                    conInfo.devLastTime = jdata["lastContact"].ToString();

                JToken condition = jdata["deviceCondition"];
                if (condition != null && condition.ToString() != null && condition.ToString().Length > 0)
                {
                    // deviceCondition must be numeric when present. The value 1 selects the online
                    // icon.
                    conInfo.devStatus = int.Parse(condition.ToString());
                }

                if (jdata["version"] != null)
                    conInfo.version = jdata["version"].ToString();

                // Gateways that fail CheckVpn2Version are treated as VPN version 1.
                if (VPNHelper.CheckVpn2Version(conInfo.version, conInfo.vpnVersion))
                {
                    conInfo.iVpnVersion = 2;
                }
                else
                {
                    conInfo.iVpnVersion = 1;
                }

                // Read straight from jdata rather than from conInfo, so the log shows the server's
                // name even when DeviceInfo.xml renames the gateway afterwards.
                this.ShowLog(Tips.normal, Translate.GetEnglish("发现网关：") + jdata["name"].ToString() + "/" + jdata["serialNumber"].ToString());

                conInfoList.Add(conInfo);
            }

            //排序
            conInfoList.Sort(new SortByAid());

            // The refresh clears the grid before this runs. As a result, each row index assigned
            // here equals the record's position in the sorted list, and GetLocalDeviceInfo relies
            // on that index right after.
            foreach (ConnectionInformationHelper conInfo in conInfoList)
            {
                if (conInfo != null)
                {
                    int iAddRow = this.DataGridView_Device.Rows.Add();
                    // conInfo.index links a gateway to its grid row. GetLocalDeviceInfo,
                    // UpdateDeviceStatusInfo and the sort handler rely on it.
                    conInfo.index = iAddRow;
                    this.DataGridView_Device.Rows[iAddRow].Cells["deviceName"].Value = conInfo.devName;
                    this.DataGridView_Device.Rows[iAddRow].Cells["deviceID"].Value = conInfo.serialNumber;
                    // Shows devDescr, which is empty here unless DeviceInfo.xml supplies one.
                    this.DataGridView_Device.Rows[iAddRow].Cells["deviceDescription"].Value = conInfo.devDescr;
                    this.DataGridView_Device.Rows[iAddRow].Cells["status"].Value = Resources.statusClose;
                    // "0" means no local link. "1" is set on a successful connect and is checked
                    // before refresh and reconfiguration.
                    this.DataGridView_Device.Rows[iAddRow].Cells["status_text"].Value = "0";
                    // Any devStatus other than 1 shows the offline icon. That includes the value a
                    // record keeps when deviceCondition is absent or empty.
                    this.DataGridView_Device.Rows[iAddRow].Cells["devStatus"].Value = (conInfo.devStatus == 1 ? Resources.devOn : Resources.devOff);
                }
            }
            //更新DeviceInfo.
            this.GetLocalDeviceInfo();
        }

        private void GetDevicelist(string deviceType)
		{
            // Only a null/empty type or "2" is accepted; any other value returns without a
            // message. At most 1000 gateways are fetched (page 1, perPage 1000).
            string gfListUrl = null;
            if (string.IsNullOrEmpty(deviceType))
            {
                gfListUrl = BASE_URL + "/devicelist/tenantList?token=" + token + "&page=" + 1 + "&perPage=" + 1000;
            }
            else if (deviceType == "2")
            {
                // The same request with deviceType added. The refresh handler always passes "2",
                // so this is the branch normally taken.
                gfListUrl = BASE_URL + "/devicelist/tenantList?token=" + token + "&page=" + 1 + "&perPage=" + 1000 + "&deviceType=" + deviceType;
            }
            else
                return;

			string respStr = HttpTool.get(gfListUrl);
            if (respStr.StartsWith(HttpTool.HTTPERROR))
            {
                // A 404 reply hands over to GetDeviceListOfTenant.
                if (respStr.Contains("404"))
                {
                    // Reached when HttpTool's error text contains 404 anywhere. The fallback loads
                    // the list itself and logs its own errors, so nothing else is reported here.
                    GetDeviceListOfTenant();
                    return;
                }
                
                this.ShowLog(Tips.error, Translate.GetEnglish("请求网关列表出现异常！"));
                glog.Error(Translate.GetEnglish("请求网关列表出现异常！异常信息：") + respStr, null);
                return;
            }

			// Parse failures and a missing status throw from here with no local catch, as in
			// GetDeviceListOfTenant.
			JObject jsonObj = (JObject)JsonConvert.DeserializeObject(respStr);
			string statusCode = jsonObj["status"].ToString();
			if (statusCode != "100")
			{
				switch (statusCode)
				{
					case "101":
						{
                            this.ShowLog(Tips.error, Translate.GetEnglish("请求网关列表出现权限错误！"));
							break;
						}
					case "104":
						{
                            this.ShowLog(Tips.error, Translate.GetEnglish("请求网关列表的token无效！请重启客户端，重新登录。"));
							break;
						}
					default:
						{
							this.ShowLog(Tips.error, Translate.GetEnglish("请求网关列表的过程出现未知错误！错误代码") + statusCode + Translate.GetEnglish(",请重启客户端，重新登录。"));
							break;
						}
				}
				return;
			}

            if (jsonObj["result"] == null || jsonObj["result"].ToString() == "")
            {
                this.ShowLog(Tips.error, Translate.GetEnglish("未搜索到任何网关！"));
                return;
            }

            // result must be a JSON object; any other token type throws InvalidCastException.
            JObject result = (JObject)jsonObj["result"];
            if (result["data"] == null || result["data"].ToString() == "")
            {
                this.ShowLog(Tips.error, Translate.GetEnglish("未搜索到任何网关！"));
                return;
            }

            // result.data must be a JSON array. Its text is parsed again, and an object or scalar
            // throws.
            JArray JA_data = JArray.Parse(result["data"].ToString());
            if (JA_data == null || JA_data.Count <= 0)
            {
                this.ShowLog(Tips.error, Translate.GetEnglish("未搜索到任何网关！"));
                return;
            }

			for (int i = 0; i < JA_data.Count; i++)
			{
				ConnectionInformationHelper conInfo=new ConnectionInformationHelper() ;
				var jdata = JA_data[i];
				// serialNumber, id, name and lastRegister are required. A missing one throws after
				// earlier records have been added to conInfoList, and those records get no grid
				// rows, since rows are created only after this loop.
				conInfo.serialNumber = jdata["serialNumber"].ToString();
                conInfo.deviceID = jdata["id"].ToString(); 
                conInfo.devName = jdata["name"].ToString();
                // raRemark is optional and defaults to "".
                conInfo.raRemark = (jdata["raRemark"] == null) ? "" : jdata["raRemark"].ToString();
                conInfo.devRegTime = jdata["lastRegister"].ToString();

                if (jdata["vpnVersion"] != null)
                    conInfo.vpnVersion = jdata["vpnVersion"].ToString();

                if (jdata["lastContact"] != null)
                    conInfo.devLastTime = jdata["lastContact"].ToString();

                JToken condition = jdata["deviceCondition"];
                if (condition != null && condition.ToString() != null && condition.ToString().Length > 0)
				{
					// int.Parse throws on a non-numeric deviceCondition and ends the whole load
					// the same way as a missing field.
					conInfo.devStatus = int.Parse(condition.ToString());
				}

                if (jdata["version"] != null)
                    conInfo.version = jdata["version"].ToString();

                // The result, 2 or 1, is the iVpnVersion that toolStripButton_service_Click later
                // copies into the static field of the same name.
                if (VPNHelper.CheckVpn2Version(conInfo.version, conInfo.vpnVersion))
                {
                    conInfo.iVpnVersion = 2;
                }
                else
                {
                    conInfo.iVpnVersion = 1;
                }

                this.ShowLog(Tips.normal, Translate.GetEnglish("发现网关：") + jdata["name"].ToString() + "/" + jdata["serialNumber"].ToString());
                conInfoList.Add(conInfo);
			}

            //排序
            conInfoList.Sort(new SortByAid());

            foreach (ConnectionInformationHelper conInfo in conInfoList)
            {
                if (conInfo != null)
                {
                    int iAddRow = this.DataGridView_Device.Rows.Add();
                    conInfo.index = iAddRow;
                    this.DataGridView_Device.Rows[iAddRow].Cells["deviceName"].Value = conInfo.devName;
                    this.DataGridView_Device.Rows[iAddRow].Cells["deviceID"].Value = conInfo.serialNumber;
                    // This loader shows raRemark as the description, while GetDeviceListOfTenant shows
                    // devDescr.
                    this.DataGridView_Device.Rows[iAddRow].Cells["deviceDescription"].Value = conInfo.raRemark;
                    this.DataGridView_Device.Rows[iAddRow].Cells["status"].Value = Resources.statusClose;
                    this.DataGridView_Device.Rows[iAddRow].Cells["status_text"].Value = "0";
                    this.DataGridView_Device.Rows[iAddRow].Cells["devStatus"].Value = (conInfo.devStatus == 1 ? Resources.devOn : Resources.devOff);
                }
            }

            //更新DeviceInfo.
            this.GetLocalDeviceInfo();
        }

        private void GetLocalDeviceInfo()
        {
            // Entries in DeviceInfo.xml whose id equals a serial replace that gateway's name and
            // description. A missing file changes nothing, and errors go to the console and end
            // the pass.
            string localFile = VPNHelper.GetCurrentPath() + "DeviceInfo.xml";
            try
            {
                if (File.Exists(localFile))
                {
                    XmlDocument doc = new XmlDocument();
                    // A malformed file makes Load throw into the catch. In that case no names or
                    // descriptions are applied, and the grid keeps the server's values.
                    doc.Load(localFile);

                    XmlNode xmlNode = doc.DocumentElement;
                    // Each gateway scans the entries until one matches. A gateway without an entry
                    // keeps the server name and the description it already has.
                    foreach (ConnectionInformationHelper conInfo in conInfoList)
                    {
                        for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
                        {
                            // Every child of the root must be an element. A comment or text node
                            // makes the cast throw and stops the pass.
                            XmlElement xe = (XmlElement)xmlNode.ChildNodes.Item(i);
                            // GetAttribute returns an empty string when id is absent, so such an
                            // entry can match only a record whose serial is also empty.
                            if (xe.GetAttribute("id").Equals(conInfo.serialNumber))
                            {
                                // GetAttribute returns "" for a missing attribute, so an entry
                                // without descr blanks the description.
                                conInfo.devName = xe.GetAttribute("name");
                                conInfo.devDescr = xe.GetAttribute("descr");
                                //界面.
                                this.DataGridView_Device.Rows[conInfo.index].Cells["deviceName"].Value = conInfo.devName;
                                // Both cells are written through conInfo.index, which must still
                                // point at this record's row. That holds right after a load,
                                // because rows were just added in list order.
                                this.DataGridView_Device.Rows[conInfo.index].Cells["deviceDescription"].Value = conInfo.devDescr;
                                // The first matching entry wins; later entries with the same id
                                // are ignored.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void SaveLocalDeviceInfo()
        {
            // Rewrites the whole file from conInfoList, so entries for gateways not in the current
            // list are dropped.
            string localFile = VPNHelper.GetCurrentPath() + "DeviceInfo.xml";
            try
            {
                // A new document is built from conInfoList each time, rather than editing the file
                // that GetLocalDeviceInfo read.
                XmlDocument doc = new XmlDocument();
                doc.CreateXmlDeclaration("1.0", "utf-8", "");

                XmlNode xmlNode = doc.CreateElement("DeviceInfo");
                doc.AppendChild(xmlNode);
               
                foreach (ConnectionInformationHelper conInfo in conInfoList)
                {
                    XmlElement xe1 = (XmlElement)doc.CreateNode(XmlNodeType.Element, "Device", null);
                    xe1.SetAttribute("id", conInfo.serialNumber);
                    xe1.SetAttribute("name", conInfo.devName);
                    xe1.SetAttribute("descr", conInfo.devDescr);
                    xmlNode.AppendChild(xe1);
                }

                // Save replaces any existing file. A failure is written to the log grid, so this
                // method must run on the UI thread.
                doc.Save(localFile);
            }
            catch (Exception ex)
            {
                this.ShowLog(Tips.error, ex.Message);
            }
        }

        /////////////////////////////////////////////////////////////////
        ///配置文件.
        /////////////////////////////////////////////////////////////////
        private void GetLocalConfigInfo()
        {
            // Reads the two VPN start timeouts and raises values below the minimum: 10 becomes 25
            // for vpnStartTimeout, and 60 becomes 120 for alVpnStartTimeout. A non-numeric value
            // throws, and the rest of the file is skipped.
            string localFile = VPNHelper.GetCurrentPath() + "ConfigInfo.xml";
            try
            {
                if (File.Exists(localFile))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(localFile);

                    XmlNode xmlNode = doc.DocumentElement;
                    for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
                    {
                        // A comment or other non-element child makes this cast throw. That also
                        // skips every setting after it, leaving those timeouts at their current
                        // values.
                        XmlElement xe = (XmlElement)xmlNode.ChildNodes.Item(i);
                        // Element names are compared exactly, case included, and any other element
                        // name is ignored.
                        if (xe.Name.Equals("vpnStartTimeout"))
                        {
                            RemoteAccessHelper.vpnStartTimeout = int.Parse(xe.InnerText);
                            if (RemoteAccessHelper.vpnStartTimeout < 25)
                            {
                                RemoteAccessHelper.vpnStartTimeout = 25;
                            }
                        }
                        else if (xe.Name.Equals("alVpnStartTimeout"))
                        {
                            RemoteAccessHelper.alVpnStartTimeout = int.Parse(xe.InnerText);
                            if (RemoteAccessHelper.alVpnStartTimeout < 120)
                            {
                                RemoteAccessHelper.alVpnStartTimeout = 120;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void SaveLocalConfigInfo()
        {
            // Only the two timeouts are stored. The refresh interval from ConfigForm is not, so
            // each start uses 10 seconds again.
            string localFile = VPNHelper.GetCurrentPath() + "ConfigInfo.xml";
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.CreateXmlDeclaration("1.0", "utf-8", "");

                XmlNode xmlNode = doc.CreateElement("ConfigInfo");
                doc.AppendChild(xmlNode);

                XmlElement xe1 = (XmlElement)doc.CreateNode(XmlNodeType.Element, "vpnStartTimeout", null);
                xe1.InnerText = RemoteAccessHelper.vpnStartTimeout.ToString();
                xmlNode.AppendChild(xe1);

                xe1 = (XmlElement)doc.CreateNode(XmlNodeType.Element, "alVpnStartTimeout", null);
                xe1.InnerText = RemoteAccessHelper.alVpnStartTimeout.ToString();
                xmlNode.AppendChild(xe1);
                
                // The element names match the ones GetLocalConfigInfo looks for. Values written
                // here are read back on the next start and raised again to the minimums if they
                // are below them.
                doc.Save(localFile);
            }
            catch (Exception ex)
            {
                // Reported in the log grid. MainForm_FormClosing calls this method too, so an
                // error there is logged just before the window goes away.
                this.ShowLog(Tips.error, ex.Message);
            }
        }

        /// <summary>
        /// Sets the connect and disconnect buttons from the clicked row's status_text. The refresh
        /// button follows the shared bSuccess flag, regardless of which row was clicked.
        /// </summary>
        private void DataGridView_Device_Click(object sender, EventArgs e)
		{
			if (this.DataGridView_Device.CurrentRow == null)
			{
				return;
			}
			// The designer sets MultiSelect to false, so at most one row is selected when this
			// check passes.
			if (this.DataGridView_Device.SelectedRows.Count <= 0)
			{
				return;
			}
			// status_text is set to "0" on every row this form adds, so it is not null here.
			int rowIndex = this.DataGridView_Device.CurrentRow.Index;
			//根据当前行显示按钮状态
			if (this.DataGridView_Device.Rows[rowIndex].Cells["status_text"].Value.ToString() == "1")
			{
				// A linked row allows only disconnect; any other row allows only connect.
				this.toolStripButton_service.Enabled = false;
				this.toolStripButton_disconnect.Enabled = true;
			}
			else
			{
				this.toolStripButton_service.Enabled = true;
				this.toolStripButton_disconnect.Enabled = false;
			}
            // Refresh stays disabled while any gateway is connected.
            if (RemoteAccessHelper.bSuccess == true)
            {
                this.toolStripButton_findDevice.Enabled = false;
            }
            else
            {
                this.toolStripButton_findDevice.Enabled = true;
            }
			foreach (DataGridViewRow row in this.DataGridView_Device.SelectedRows)
			{
				row.Selected = true;
			}
		}

		private void DataGridView_Device_DoubleClick(object sender, EventArgs e)
		{
			if (this.DataGridView_Device.SelectedRows.Count <= 0)
			{
				return;
            }

            string selsn = this.DataGridView_Device.CurrentRow.Cells["deviceID"].Value.ToString();
            foreach (ConnectionInformationHelper conInfo in conInfoList)
            {
                if (conInfo.serialNumber.Equals(selsn))
                {
                    if(string.IsNullOrEmpty(conInfo.devDescr))
                    {
                        // Seeds devDescr from the grid so the dialog starts with what the row
                        // shows.
                        conInfo.devDescr = this.DataGridView_Device.CurrentRow.Cells["deviceDescription"].Value.ToString();
                    }
                    // DeviceForm receives the record itself. The row is rewritten from conInfo
                    // after the dialog, so it shows whatever name and description the record holds
                    // once the dialog closes.
                    DeviceForm devForm = new DeviceForm(conInfo);
                    devForm.ShowDialog();
                    if (devForm.DialogResult == DialogResult.OK)
                    {
                        // Only an OK result saves DeviceInfo.xml and uploads. The row is refreshed
                        // either way.
                        SaveLocalDeviceInfo();
                        // The upload sends conInfo.raRemark, while DeviceInfo.xml stores devName
                        // and devDescr.
                        this.UploadAgentInfoBatch(BASE_URL, token, conInfo);
                    }

                    this.DataGridView_Device.CurrentRow.Cells["deviceName"].Value = conInfo.devName;
                    this.DataGridView_Device.CurrentRow.Cells["deviceDescription"].Value = conInfo.devDescr;
                    // Only the first record with this serial is edited.
                    break;
				}
			}
		}

        private void UploadAgentInfoBatch(string url, string token, ConnectionInformationHelper conInfo)
        {
            // Values are inserted without escaping, so token, serial and raRemark must not contain
            // a quote or a backslash.
            string postDataStr = "{\"token\":\"" + token + "\",\"agents\":[{" + "\"serialNumber\":\"" + conInfo.serialNumber + 
                "\",\"lock\":\"true\",\"raRemark\":\"" + conInfo.raRemark + "\"}]}";
            // The body has the form
            // {"token":"…","agents":[{"serialNumber":"…","lock":"true","raRemark":"…"}]}. lock is
            // sent as the string "true", not as a JSON boolean.
            string respStr = HttpTool.post(url + "/agentInfo/updateBatch", postDataStr);
            if (respStr.StartsWith(HttpTool.HTTPERROR))
            {
                this.ShowLog(Tips.error, Translate.GetEnglish("上传网关描述信息异常：") + respStr);
                return;
            }

            // A reply that is not JSON throws from here into the double-click handler, which has
            // no catch.
            JObject respo = JObject.Parse(respStr);
            if (respo["status"] != null)
            {
                if (respo["status"].ToString() == "100")
                {
                    this.ShowLog(Tips.normal, Translate.GetEnglish("上传网关描述信息成功!"));
                }
                else
                {
                    // msg must be present whenever status is not "100".
                    this.ShowLog(Tips.error, Translate.GetEnglish("上传网关描述信息异常：") + respo["msg"].ToString());
                }
            }
            else
            {
                this.ShowLog(Tips.error, Translate.GetEnglish("上传网关描述信息异常！"));
            }
        }

        /// <summary>
        /// Refuses to run while any row is linked. Otherwise it reloads type 2 gateways into a
        /// cleared grid and list, then fetches relay addresses and attaches them to each record.
        /// </summary>
        private void SearchToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.toolStripProgressBar_operator.Visible = false;
			this.toolStripStatusLabel_lastOperator.Text = Translate.GetEnglish("搜索网关");
			if (this.DataGridView_Device.Rows != null)
			{
				foreach (DataGridViewRow dmRow in this.DataGridView_Device.Rows)
				{
					// Refresh is refused while any row has status_text "1", because clearing
					// conInfoList would drop the connected gateway.
					if (dmRow.Cells["status_text"].Value.ToString() == "1")
					{
						MessageBox.Show(Translate.GetEnglish("当前存在有效连接，不能进行搜索网关操作。\n请断开连接后再进行搜索网关操作！"));
						return;
					}
				}
				// Grid and list are cleared together, so the row indices assigned during the
				// reload start again at 0 and match the list.
				this.DataGridView_Device.Rows.Clear();
				conInfoList.Clear();
			}
			//获取设备列表
			string url;
            
            // Accounts without a tenant name get no automatic list, but relay info is still
            // fetched.
            if (!string.IsNullOrEmpty(tenantname))
            {
                this.ShowLog(Tips.normal, Translate.GetEnglish("开始搜索网关，请稍等..."));
                this.GetDevicelist("2");

                // Logged even when GetDevicelist reported an error.
                this.ShowLog(Tips.normal, Translate.GetEnglish("搜索网关完成！"));
            }
            else
            {
                this.ShowLog(Tips.normal, Translate.GetEnglish("后台管理账户不提供自动搜索网关功能！"));
            }
            // Nothing stays selected afterwards. Connect and disconnect stay disabled until a row
            // click re-enables one of them through DataGridView_Device_Click.
            foreach (DataGridViewRow row in this.DataGridView_Device.SelectedRows)
			{
                row.Selected = false;
			}
			this.toolStripButton_service.Enabled = false;
			this.toolStripButton_disconnect.Enabled = false;
            //get all ips&ports
		    url = BASE_URL + "/control/getTransferIPports/v2.1" + "?token=" + token + "&hash=" + HASH;
            // Fetched whether or not the list loaded, and for accounts without a tenant too.
            // gRelayInfo is therefore set for gateways added by hand.
            var respStr = HttpTool.get(url);
            if (respStr.StartsWith(HttpTool.HTTPERROR))
            {
                this.ShowLog(Tips.error, Translate.GetEnglish("发送获取中继服务器信息请求异常！"));
                glog.Error(Translate.GetEnglish("发送获取中继服务器信息请求异常！异常信息：") + respStr, null);
                return;
            }
            // Kept for gateways added by hand later.
            gRelayInfo = respStr;

            foreach (ConnectionInformationHelper conInfo in conInfoList)
            {
                // The first gateway whose relay info cannot be parsed stops the loop. Gateways
                // after it get nothing from this response.
                if (false == RemoteAccessHelper.ParseRelayInfos(respStr, conInfo))
                {
                    this.ShowLog(Tips.error, Translate.GetEnglish("获取服务器端口号失败！"));
                    return;
                }
            }
		}

		private void ConnectGateway(object sender, EventArgs e)
		{
			// Works on the current row. Callers fill serialConfig, plcType and localPort just
			// before calling, so these checks pass only for rows configured since the last
			// refresh.
			int rowIndex = this.DataGridView_Device.CurrentRow.Index;
			this.toolStripStatusLabel_lastOperator.Text = Translate.GetEnglish("建立连接");
			if (this.DataGridView_Device.Rows[rowIndex].Cells["deviceID"].Value == null)
			{
				MessageBox.Show(Translate.GetEnglish("网关序列号为空，请检查网关列表是否有效！"));
				return;
			}
			if (this.DataGridView_Device.Rows[rowIndex].Cells["serialConfig"].Value == null)
			{
				MessageBox.Show(Translate.GetEnglish("网关通信参数配置为空，请重新配置！"));
				return;
			}
			if (this.DataGridView_Device.Rows[rowIndex].Cells["plcType"].Value == null)
			{
				MessageBox.Show(Translate.GetEnglish("网关型号配置为空，请重新配置！"));
				return;
			}
			if (this.DataGridView_Device.Rows[rowIndex].Cells["localPort"].Value == null)
			{
				MessageBox.Show(Translate.GetEnglish("本地端口为空，请重新配置！"));
				return;
			}
			// Checked after the cell checks, so the busy message is shown only for a row that is
			// fully configured.
			if (this.backgroundWorker_connect.IsBusy)
			{
                this.ShowLog(Tips.normal, Translate.GetEnglish("正在处理中，请稍后操作！"));
				return;
			}
			// One gateway at a time, because bSuccess is shared by all rows.
			if (RemoteAccessHelper.bSuccess == true)
			{
				MessageBox.Show(Translate.GetEnglish("软件正在与其他网关通信中...\n请断开其他网关连接后重新连接！"), Translate.GetEnglish("提示"), MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				return;
			}

            ConnectionInformationHelper gatewayInfo = null;
            string ssn = this.DataGridView_Device.CurrentRow.Cells["deviceID"].Value.ToString();
            foreach (ConnectionInformationHelper conInfo in conInfoList)
			{
				if (conInfo != null && conInfo.serialNumber.Equals(ssn))
				{
                    gatewayInfo = conInfo;
					break;
				}
			}
            // When no record matches, the method returns silently and leaves the buttons and the
            // grid as the caller set them.
            if (gatewayInfo == null)
				return;

            // Hands the row's cell collection to the connection record.
            gatewayInfo.cells = this.DataGridView_Device.Rows[rowIndex].Cells;

            string gatewayName = this.DataGridView_Device.Rows[rowIndex].Cells["deviceName"].Value.ToString();
            this.ShowLog(Tips.normal, gatewayName + Translate.GetEnglish("开始建立连接..."));
			
			// The worker looks the gateway up again by serial. The grid stays disabled until
			// RunWorkerCompleted.
			backgroundWorker_connect.RunWorkerAsync(ssn);
			// ProgressChanged re-enables service and refresh on -2, and disconnect on -5. The grid
			// is re-enabled only in RunWorkerCompleted.
			this.toolStripButton_service.Enabled = false;
			this.toolStripButton_disconnect.Enabled = false;
			this.toolStripButton_findDevice.Enabled = false;
			this.DataGridView_Device.Enabled = false;
        }

		private int LoginServer()
		{
			// Uses ReportProgress, so it works only on the worker while backgroundWorker_connect
			// runs. On success it replaces the static token and returns 0; otherwise it returns
			// -1.
			string loginRequestParameter = new JObject { ["hash"] = HASH, ["name"] = userName, ["password"] = password }.ToString(Newtonsoft.Json.Formatting.None);
			string LOGIN_URL = BASE_URL + "/user/login";

			// The body is built through JObject, so quotes or backslashes in the name or password
			// are escaped, unlike the hand-built upload body.
			string respStr = HttpTool.post(LOGIN_URL, loginRequestParameter);
            if (respStr.StartsWith(HttpTool.HTTPERROR))
            {
                // Returning -1 makes DoWork stop before Connect. The -2 report has already reset
                // the selRowIndex row and restored the close box.
                this.backgroundWorker_connect.ReportProgress(-2, Translate.GetEnglish("登录服务器异常！异常信息：") + respStr);
                return -1;
            }
            JObject respObj = JObject.Parse(respStr);

			// Only a reply with status 100 carries a token in data.
			JToken data = (string)respObj["status"] == "100" ? respObj["data"] : null;
			if (data != null)
			{
				// For a string value, ToString gives the bare text without JSON quotes, and that
				// text is appended to every later URL.
				token = data.ToString();
				this.backgroundWorker_connect.ReportProgress(-1, Translate.GetEnglish("登录服务器成功!"));
				return 0;
			}
			this.backgroundWorker_connect.ReportProgress(-2, Translate.GetEnglish("登录服务器失败，请检查网络或服务器设置！"));

			return -1;
		}

		/// <summary>
		/// Asks for confirmation here only for plcmode 0 records. Mode 4 asks inside Disconnect
		/// instead.
		/// </summary>
		private void DisconnectToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string ssn = this.DataGridView_Device.CurrentRow.Cells["deviceID"].Value.ToString();
			foreach (ConnectionInformationHelper conInfo in conInfoList)
			{
				if (conInfo.serialNumber.Equals(ssn))
				{
                    if (conInfo.plcmode == 0)
					{
						DialogResult result = MessageBox.Show(Translate.GetEnglish("请确认PLC软件已关闭，否则客户端可能无法正常释放虚拟串口！"), Translate.GetEnglish("提示"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
						// Only an explicit No cancels.
						if (result != DialogResult.No)
						{
							break;
						}
						// Returning on No happens before Disconnect, so bSuccess, the row and the
						// virtual ports all keep their state.
						return;
					}
					else
					{
						break;
					}
				}
			}
			// Also reached when no gateway matches. Disconnect then only clears bSuccess and the
			// status bar.
			this.Disconnect();
		}

		/// <summary>
		/// Tears down the current row's connection according to its plcmode. bSuccess is cleared
		/// first so the timer stops polling statistics while the teardown runs.
		/// </summary>
		private void Disconnect()
		{
			RemoteAccessHelper.bSuccess = false;
			
			// The bar and status label are reset before the record, and so its mode, is known.
			this.toolStripProgressBar_operator.Value = 0;
			this.toolStripProgressBar_operator.Visible = false;
			this.toolStripStatusLabel_lastOperator.Text = Translate.GetEnglish("断开连接");
			
			// Both values come from the current row. The timer makes the linked row current before
			// it calls in.
			int rowIndex = this.DataGridView_Device.CurrentRow.Index;
			string ssn = this.DataGridView_Device.CurrentRow.Cells["deviceID"].Value.ToString();
			foreach (ConnectionInformationHelper conInfo in conInfoList)
			{
				if (conInfo.serialNumber.Equals(ssn))
				{
                    //old mode.
                    if (conInfo.plcmode == 0)
                    {
                        // Removes every virtual serial connection of the service, not only the one
                        // for this gateway.
                        if (SecHelper.sec_DeleteAllConnections())
                        {
                            this.toolStripButton_service.Enabled = true;
                            this.toolStripButton_disconnect.Enabled = false;
                            this.DataGridView_Device.Rows[rowIndex].Cells["status"].Value = Resources.statusClose;
                            this.DataGridView_Device.Rows[rowIndex].Cells["status_text"].Value = "0";
                            this.ShowLog(Tips.normal, Translate.GetEnglish("断开连接成功！"));
                        }
                        else
                        {
                            this.ShowLog(Tips.error, Translate.GetEnglish("删除所有虚拟串口连接失败，无法正常断开连接，请重试！"));
                        }
                        // The switch to data-acquisition mode is offered even when deleting the
                        // connections failed.
                        ssn = SetDAMode(ssn, conInfo);
                    }
					else if(conInfo.plcmode == 1)
                        {
                            RemoteAccessHelper.bThreadRun = false;
						    try
						    {
							    if (RemoteAccessHelper.hThread != null)
							    {
								    // Waits at most 1000 * 20 = 20000 ms. Join returns false on
								    // timeout, and the row is marked closed either way.
								    RemoteAccessHelper.hThread.Join((1000 * 20));
							    }
							    this.toolStripButton_service.Enabled = true;
							    this.toolStripButton_disconnect.Enabled = false;
							    this.DataGridView_Device.Rows[rowIndex].Cells["status"].Value = Resources.statusClose;
							    this.DataGridView_Device.Rows[rowIndex].Cells["status_text"].Value = "0";
							    ShowLog(Tips.normal, Translate.GetEnglish("断开连接成功！"));
							    // break leaves the foreach. The catch breaks too, so a Join that
							    // throws leaves the row marked as linked.
							    break;
						    }
						    catch (Exception ex)
						    {
							    Console.WriteLine(ex.Message);
							    break;
						    }
					}else if(conInfo.plcmode == 2)
					{
						string strRes = null;

                        // The local openvpn processes are killed before the gateway is told to
                        // stop. A version 2 server is released only while bRelease is still false.
                        RemoteAccessHelper.KillProcess("openvpn", "openvpn-gui");
                        // strRes receives the reply by ref but is not checked. The teardown
                        // continues whatever the gateway answers.
                        RemoteAccessHelper.PostCommand(BASE_URL, token, "VPN:stop", ref strRes, conInfo);
						
						// Reads the static iVpnVersion, which holds the version of the gateway
						// configured last in toolStripButton_service_Click, not
						// conInfo.iVpnVersion.
						if(iVpnVersion == 2)
						{
							if(!conInfo.vpndata.bRelease)
							{
								VPNHelper.ReleaseVpnServer(BASE_URL, token, conInfo);
							}
						}

						this.ShowLog(Tips.normal, Translate.GetEnglish("断开连接成功！"));
                        this.toolStripButton_service.Enabled = true;
                        this.toolStripButton_disconnect.Enabled = false;
                        this.DataGridView_Device.Rows[rowIndex].Cells["status"].Value = Resources.statusClose;
                        this.DataGridView_Device.Rows[rowIndex].Cells["status_text"].Value = "0";

                        // Clearing bvpn lets MainForm_FormClosing close the window, since its last
                        // check blocks while a VPN is up.
                        RemoteAccessHelper.bvpn = false;
                        break;
                    }
                    else if(conInfo.plcmode == 4)
                    {
                            // Answering No keeps the link, so bSuccess, cleared at the top of
                            // Disconnect, is set again.
                            DialogResult result = MessageBox.Show(Translate.GetEnglish("请确认PLC软件已关闭，否则客户端可能无法正常释放虚拟串口！"), Translate.GetEnglish("提示"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                        if (result == DialogResult.No)
                        {
                            RemoteAccessHelper.bSuccess = true;
                            return;
                        }

                        // The same steps as mode 1, except that the service connections are
                        // deleted before joining the thread. A failed delete is logged without
                        // stopping the teardown.
                        RemoteAccessHelper.bThreadRun = false;
                        try
                        {
                            if (false == SecHelper.sec_DeleteAllConnections())
                            {
                                this.ShowLog(Tips.error, Translate.GetEnglish("删除所有虚拟串口连接失败，无法正常断开连接，请重试！"));
                            }
                            if (RemoteAccessHelper.hThread != null)
                            {
                                RemoteAccessHelper.hThread.Join((1000 * 20));
                            }
                            this.toolStripButton_service.Enabled = true;
                            this.toolStripButton_disconnect.Enabled = false;
                            this.DataGridView_Device.Rows[rowIndex].Cells["status"].Value = Resources.statusClose;
                            this.DataGridView_Device.Rows[rowIndex].Cells["status_text"].Value = "0";
                            ShowLog(Tips.normal, Translate.GetEnglish("断开连接成功！"));
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }

                        //update conInfo.
                        if (MessageBox.Show(Translate.GetEnglish("是否将网关切换为数据采集模式？"), Translate.GetEnglish("提示"), MessageBoxButtons.YesNo) != DialogResult.Yes)
                                break;
                        conInfo.plcmode = 3;
                        ssn = this.DataGridView_Device.CurrentRow.Cells["deviceID"].Value.ToString();
                        // Restarts the worker in data-acquisition mode 3. RunWorkerAsync throws
                        // InvalidOperationException while the worker is still busy.
                        backgroundWorker_connect.RunWorkerAsync(ssn);
                    }
                    else
                    {
                        // Modes without their own branch, such as 3, only reset the row and the
                        // buttons.
                        this.toolStripButton_service.Enabled = true;
                        this.toolStripButton_disconnect.Enabled = false;
                        this.DataGridView_Device.Rows[rowIndex].Cells["status"].Value = Resources.statusClose;
                        this.DataGridView_Device.Rows[rowIndex].Cells["status_text"].Value = "0";
                    }
					// Stops at the first record with this serial.
					break;
				}
			}
        }

        private string SetDAMode(string sn, ConnectionInformationHelper conInfo)
        {
            // Switches the gateway to mode 3 and reconnects if the user agrees. While the worker
            // is busy, messages are pumped for about 5 seconds as a helper thread sleeps, so other
            // UI events can run inside this wait. The returned serial is re-read from the current
            // row only on Yes.
            if (MessageBox.Show(Translate.GetEnglish("是否将网关切换为数据采集模式？"), Translate.GetEnglish("提示"), MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                conInfo.plcmode = 3;
                sn = this.DataGridView_Device.CurrentRow.Cells["deviceID"].Value.ToString();
                if (backgroundWorker_connect.IsBusy)
                {
                    this.ShowLog(Tips.normal, Translate.GetEnglish("等待切换..."));

                    Thread worker = new Thread(new ParameterizedThreadStart(delegate
                    {
                        // The helper thread only sleeps for 5000 ms. The loop below keeps the UI
                        // thread pumping messages until that thread ends.
                        Thread.Sleep(5000);
                    }));
                    worker.Start(this);
                    while (worker.IsAlive)
                    {
                        Application.DoEvents();
                    }
                }
                // Checked again after the wait. If the worker is still busy, the failure is logged
                // and no restart is made.
                if (backgroundWorker_connect.IsBusy)
                {
                    this.ShowLog(Tips.error, Translate.GetEnglish("无法正常切换！！！"));
                }
                else
                {
                    // Starts the worker with the row's serial. DoWork then connects the same
                    // record, which now has plcmode 3.
                    backgroundWorker_connect.RunWorkerAsync(sn);
                }
            }

            return sn;
        }

        /// <summary>
        /// Clears only the grid. Entries already written to glog stay there.
        /// </summary>
        private void ClearLogToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.toolStripStatusLabel_lastOperator.Text = Translate.GetEnglish("清除日志");
			this.dataGridView_Log.Rows.Clear();
		}

		private void SaveLogToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.toolStripStatusLabel_lastOperator.Text = Translate.GetEnglish("保存日志");
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = Translate.GetEnglish("文本文件|*.txt|所有文件|*.*");
			sfd.FilterIndex = 0;
			sfd.RestoreDirectory = true;
			sfd.FileName = Translate.GetEnglish("远程更新日志");
			if (sfd.ShowDialog() == DialogResult.OK)
			{
				// StreamWriter with a path overwrites an existing file and writes UTF-8 without a
				// byte-order mark.
				StreamWriter sw = new StreamWriter(sfd.FileName);
				//time,flag,text
				foreach (DataGridViewRow dmRow in this.dataGridView_Log.Rows)
				{
					// ShowLog fills both cells on every row, so neither Value is null here. The
					// icon column is not saved.
					sw.WriteLine((dmRow.Cells["timestamp"].Value.ToString() + "-------" + dmRow.Cells["message"].Value.ToString()));
				}
				sw.Close();
			}
		}

		private void ExitToolStripMenuItem_Click(object sender, EventArgs e)
		{
            // Goes through MainForm_FormClosing, so the same quit prompt and link checks apply as
            // for the window's close box.
            this.Close();
		}

		private void backgroundWorker_connect_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			// Runs on the worker thread, and UI changes go only through ReportProgress. Exceptions
			// become a -2 report, so RunWorkerCompleted sees no Error for them.
			BackgroundWorker worker = sender as BackgroundWorker;
			// Code 1 switches the status label, hides the close box and shows the bar, all before
			// any network call.
			worker.ReportProgress(1);

			// Reset for this attempt. FormClosing sets bClose while a connect is running.
			RemoteAccessHelper.bSuccess = false;
            RemoteAccessHelper.bClose = false;

            glog.Info(Translate.GetEnglish("开始创建通信会话."));

            try
			{
				// LoginServer replaces the token before the link is opened.
				if (LoginServer() == -1)
					return;
				string ssn = e.Argument.ToString();
				// When no record matches the serial, neither -2 nor -5 is reported. The row and
				// the hidden close box stay as they are; only RunWorkerCompleted re-enables the
				// grid.
				foreach (ConnectionInformationHelper conInfo in conInfoList)
				{
					if (conInfo.serialNumber.Equals(ssn))
					{
						// m_connectionData is passed by ref, so Connect can replace it.
						if(false == RemoteAccessHelper.Connect(BASE_URL, token, conInfo, ref m_connectionData, worker))
                            worker.ReportProgress(-2, Translate.GetEnglish("连接失败！"));
                        break;
					}
				}
			}
			catch (Exception ex)
			{
                worker.ReportProgress(-2, Translate.GetEnglish("创建会话异常：") + ex.Message);
			}
		}

		/// <summary>
		/// Progress codes: 0 and above are bar percentages, with 1 also marking the start. -1 and
		/// -3 log information, -2 marks failure and -5 marks success. Negative codes need a string
		/// UserState.
		/// </summary>
		private void backgroundWorker_connect_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			int value = e.ProgressPercentage;

            if (value >= 0)
            {
                //init.
                if (value == 1)
                {
                    this.toolStripStatusLabel_lastOperator.Text = Translate.GetEnglish("正在连接... ");
                    // Hides the close box while connecting. Only the -2 and -5 branches restore
                    // it.
                    this.ControlBox = false;
                }
                this.toolStripProgressBar_operator.Visible = true;
                // value must lie within the bar's range, which is 0 to 100 because the designer
                // leaves the defaults; a value outside it makes the setter throw.
                this.toolStripProgressBar_operator.Value = value;
            }
            else
			{
                
		        if (value == -1)
				{
					this.ShowLog(Tips.normal, e.UserState.ToString());
				}
                else if(value == -3)
                {
                    this.ShowLog(Tips.normal, e.UserState.ToString());
                }
                else if (value == -2)
				{
					this.ShowLog(Tips.error, e.UserState.ToString());
					// Rows are addressed by selRowIndex, the row picked in the last service or
					// maintenance click, not by the serial the worker was started with.
					this.DataGridView_Device.Rows[selRowIndex].Cells["status"].Value = Resources.statusClose;
					this.DataGridView_Device.Rows[selRowIndex].Cells["status_text"].Value = "0";
					// DoWork does not set e.Cancel, so this call only raises CancellationPending
					// for code holding the worker. RunWorkerCompleted will not report Cancelled
					// because of it.
					this.backgroundWorker_connect.CancelAsync();
					this.toolStripButton_service.Enabled = true;
					this.toolStripButton_disconnect.Enabled = false;
					this.toolStripProgressBar_operator.Value = 0;
					this.toolStripProgressBar_operator.Visible = false;
					this.toolStripButton_findDevice.Enabled = true;
					this.toolStripStatusLabel_lastOperator.Text = Translate.GetEnglish("连接失败");
					this.ControlBox = true;
				}
				else if (value == -5)
				{
					this.ShowLog(Tips.normal, e.UserState.ToString());
					// status_text "1" is what the refresh, service and maintenance guards test to
					// detect a live link.
					this.DataGridView_Device.Rows[selRowIndex].Cells["status"].Value = Resources.statusOK;
					this.DataGridView_Device.Rows[selRowIndex].Cells["status_text"].Value = "1";
					this.toolStripButton_service.Enabled = false;
					this.toolStripButton_disconnect.Enabled = true;
					// A bar at 100 is what the timer's barcount check waits for before hiding the
					// bar on a later tick.
					this.toolStripProgressBar_operator.Value = 100;
					this.toolStripButton_findDevice.Enabled = false;
					this.toolStripStatusLabel_lastOperator.Text = Translate.GetEnglish("建立连接");
					this.ControlBox = true;
				}
			}
		}

		private void backgroundWorker_connect_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// Error is set only for an exception that escapes DoWork, that is one thrown outside
			// its try block.
			if ((e.Error != null))
			{
				ShowLog(Tips.error, Translate.GetEnglish("建立连接操作出现异常：") + e.Error.Message);
				this.toolStripButton_service.Enabled = true;
				this.toolStripButton_disconnect.Enabled = false;
				this.toolStripProgressBar_operator.Value = 0;
			}
			else if (e.Cancelled)
			{
				ShowLog(Tips.normal, Translate.GetEnglish("建立连接操作取消"));
				this.toolStripButton_service.Enabled = true;
				this.toolStripButton_disconnect.Enabled = false;
				this.toolStripProgressBar_operator.Value = 0;
			}
			// Resets any wait cursor that MainForm_MouseMove set while the bar was between 0 and
			// 100.
			this.Cursor = Cursors.Arrow;
			// Runs after success, failure and error alike, re-enabling the grid that
			// ConnectGateway disabled.
			this.DataGridView_Device.Enabled = true;
        }

        private void AboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutBox ab = new AboutBox();
            // Shown modeless, and a new box is created on each click.
            ab.Show();
        }

        private void UpdateDeviceStatusInfo()
        {
            // Updates only ids, times and online status of gateways already in conInfoList; new
            // gateways on the server are not added. lastContact is required here, unlike in the
            // list loaders. Any exception ends the pass and goes to the console.
            try
            {
                // The same endpoint and parameters as GetDeviceListOfTenant, requested on every
                // tick.
                string url = BASE_URL + "/devicelist/getDeviceListOfTenant?token=" + token + "&hash=" + HASH + "&deviceType=" + 2;
                string respStr = HttpTool.get(url);
                if (respStr.StartsWith(HttpTool.HTTPERROR))
                {
                    // Poll failures go only to glog, so a server that keeps failing does not add a
                    // grid row every tick.
                    glog.Error(Translate.GetEnglish("更新网关状态，请求网关列表出现异常！异常信息：") + respStr, null);
                    return;
                }

                JObject jsonObj = (JObject)JsonConvert.DeserializeObject(respStr);
                string statusCode = jsonObj["status"].ToString();
                if (statusCode != "100")
                {
                    switch (statusCode)
                    {
                        case "101":
                            {
                                glog.Error(Translate.GetEnglish("更新网关状态，请求网关列表出现权限错误！"), null);
                                break;
                            }
                        case "104":
                            {
                                glog.Error(Translate.GetEnglish("更新网关状态，请求网关列表的token无效！请重启客户端，重新登录。"), null);
                                break;
                            }
                        default:
                            {
                                glog.Error(Translate.GetEnglish("更新网关状态，请求网关列表的过程出现未知错误！错误代码") + statusCode + Translate.GetEnglish("，请重启客户端，重新登录。"), null);
                                break;
                            }
                    }
                    return;
                }

                if (jsonObj["data"] == null || jsonObj["data"].ToString() == "")
                {
                    glog.Error(Translate.GetEnglish("更新网关状态，未搜索到任何网关！"), null);
                    return;
                }
                JArray JA_data = JArray.Parse(jsonObj["data"].ToString());
                if (JA_data == null || JA_data.Count <= 0)
                {
                    glog.Error(Translate.GetEnglish("更新网关状态，未搜索到任何网关！"), null);
                    return;
                }

                for (int i = 0; i < JA_data.Count; i++)
                {
                    var jdata = JA_data[i];
                    // Each server entry scans the list for its serial. The icon write at the end
                    // uses conInfo.index, and an index past the last row throws, ending the pass
                    // in the catch.
                    foreach (ConnectionInformationHelper conInfo in conInfoList)
                    {
                        // A server entry without serialNumber throws here and ends the whole pass.
                        if (conInfo.serialNumber != jdata["serialNumber"].ToString())
                        {
                            continue;
                        }
                        conInfo.serialNumber = jdata["serialNumber"].ToString();
                        conInfo.deviceID = jdata["id"].ToString();
                        conInfo.devRegTime = jdata["lastRegister"].ToString();
                        conInfo.devLastTime = jdata["lastContact"].ToString();

                        JToken condition = jdata["deviceCondition"];
                        if (condition != null && condition.ToString() != null && condition.ToString().Length > 0)
                        {
                            conInfo.devStatus = int.Parse(condition.ToString());
                        }
                        //设备状态处理
                        this.DataGridView_Device.Rows[conInfo.index].Cells["devStatus"].Value = (conInfo.devStatus == 1 ? Resources.devOn : Resources.devOff);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 计时器处理函数.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timersTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs every Interval ms, 10 seconds by default, on the UI thread. It refreshes the
            // online icons and shows the version prompt once. Only while a connection is up does
            // it report traffic for the current mode.
            object pvRet = 0;

            string strStatus = Translate.GetEnglish("通信状态: ");
            // Runs on every tick whether or not a link is up, so the online icons stay current
            // while idle.
            this.UpdateDeviceStatusInfo();
            // pForm is never cleared in this class, so the prompt appears at most once per run.
            if(null == pForm && true == bDiffVersion)
            {
                pForm = new PromptForm();
                pForm.SetVersionAndTips(newVersion, verTips, notice, commTips);
                pForm.Show();
            }

            // Without a live connection, only the online status above is refreshed.
            if (false == RemoteAccessHelper.bSuccess)
                return;
			try
			{
                //old mode.
                if (RemoteAccessHelper.mode == 0)
                {
                    //得到虚拟串口服务连接列表
                    if (SecHelper.sec_GetConnectionsList(ref pvRet))
                    {
                        Array itemArray = null;
                        // Connection ids come back as an array. Any other value leaves itemArray
                        // null, and nothing is reported.
                        if (pvRet != null && pvRet.GetType().IsArray)
                        {
                            itemArray = (Array)pvRet;
                        }
                        {
                            // An empty array reports nothing for this tick.
                            if (itemArray != null  && itemArray.Length > 0)
                            {
                                for (int i = 0; i < itemArray.Length; i++)
                                {
                                    // The unboxing cast needs each element to be a boxed int.
                                    // Anything else throws into the outer catch, which logs to
                                    // glog and ends this tick.
                                    int connId = (int)itemArray.GetValue(i);//connection data
                                    SerialInfo serialInfo = SecHelper.GetSerialInfoById(connId);
                                    // A record whose four port fields are all null ends the scan
                                    // of the remaining ids.
                                    if (serialInfo.portName == null && serialInfo.portType == null && serialInfo.portState == null && serialInfo.portSettings == null)
                                    {
                                        break;
                                    }

                                    //当前连接状态.
                                    {
                                        //找到rowindex.
                                        int rowIndex = -1;
                                        // Searched separately for each connection. The first row
                                        // whose localPort text equals the port name wins.
                                        foreach (DataGridViewRow dmRow in this.DataGridView_Device.Rows)
                                        {
                                            // A connection is tied to a grid row by matching its
                                            // port name with the localPort cell text. Without a
                                            // match nothing is reported for it.
                                            if (dmRow.Cells["localPort"].Value != null && dmRow.Cells["localPort"].Value.ToString() == serialInfo.portName.ToString())
                                            {
                                                rowIndex = dmRow.Index;
                                                break;
                                            }
                                        }
                                        if (rowIndex >= 0)
                                        {
                                            {
                                                // bReal means a real port. It stays true unless
                                                // portType is exactly "Virtual".
                                                bool bReal = true;
                                                //打印串口连接状态
                                                if (serialInfo.portType != null)
                                                {
                                                    // The comparison is case-sensitive, so "real" or
                                                    // "virtual" in other letter case leaves bReal at
                                                    // true.
                                                    if (string.Compare(serialInfo.portType.ToString(), "Real", StringComparison.CurrentCulture) == 0)
                                                    {
                                                        bReal = true;
                                                    }
                                                    if (string.Compare(serialInfo.portType.ToString(), "Virtual", StringComparison.CurrentCulture) == 0)
                                                    {
                                                        bReal = false;
                                                    }
                                                }
                                                // portState 1, 2 and 3 map to a text. Any other
                                                // value leaves showState empty.
                                                string showState = "";
                                                if (serialInfo.portState == null)
                                                {
                                                    showState = bReal ? " Real N/A" : " Virtual Error";
                                                }
                                                else if ((int)serialInfo.portState == 1)
                                                {
                                                    showState = bReal ? " Real N/A" : " Virtual Created";
                                                }
                                                else if ((int)serialInfo.portState == 2)
                                                {
                                                    // State 2 adds only the port kind, with no state
                                                    // word after it.
                                                    showState = bReal ? " Real " : " Virtual ";
                                                }
                                                else if ((int)serialInfo.portState == 3)
                                                {
                                                    showState = bReal ? " Real Closed" : " Virtual Closed";
                                                }
                                                // strStatus is not reset per connection. Each later
                                                // connection's line in the same tick also carries
                                                // the text gathered for earlier ones.
                                                strStatus += showState;
                                            }
                                            //画上服务器通信状态
                                            if (Convert.ToInt32(serialInfo.connectionType) == (int)CONNECTION_TYPE.CONNECTION_TYPE_SERVER)
                                            {
                                                String showState = serialInfo.protoType.ToString() + " Server " + serialInfo.incomePort.ToString();
                                                // serverState must parse as an int. A null value or
                                                // non-numeric text throws into the outer catch, and
                                                // the tick ends there.
                                                int state = Int32.Parse(serialInfo.serverState.ToString());
                                                if (state == (int)SRV_STATE.SRV_STATE_DISCONNECTED)
                                                {
                                                    showState = showState + " Disconnected";
                                                }
                                                if (state == (int)SRV_STATE.SRV_STATE_CONNECTED)
                                                {
                                                    showState = showState + " Connected and listening";
                                                }
                                                if (state == (int)SRV_STATE.SRV_STATE_LISTEN)
                                                {
                                                    showState = showState + " Listening";
                                                }
                                                if (state == (int)SRV_STATE.SRV_STATE_OUTOFCAPACITY)
                                                {
                                                    showState = showState + " Out of capacity";
                                                }
                                                if (state == (int)SRV_STATE.SRV_STATE_ERROR)
                                                {
                                                    showState = showState + " Error";
                                                }

                                            }
                                            //打印当前客户端数量
                                            if (Convert.ToInt32(serialInfo.connectionType) == (int)CONNECTION_TYPE.CONNECTION_TYPE_SERVER)
                                            {
                                                string showState = "Active connections: " + serialInfo.statSrvActiveConn.ToString() + " / " + serialInfo.maxConnections.ToString();
                                            }
                                            //get udp client counts
                                            else
                                            {
                                                // Counts remote hosts whose third field is "1". Each
                                                // record must be an object[] with at least three
                                                // entries and a string at index 2.
                                                int count = 0;
                                                // When statRemHosts is null or not an array, count
                                                // stays at 0, and the check below then tears the
                                                // link down.
                                                if (serialInfo.statRemHosts != null && serialInfo.statRemHosts.GetType().IsArray)
                                                {
                                                    Array remoteHosts = (Array)serialInfo.statRemHosts;
                                                    for (int j = 0; j < remoteHosts.Length; j++)
                                                    {
                                                        // Example: three records whose index 2 holds "1",
                                                        // "0" and "1" give count 2, and the link stays up.
                                                        object[] record = (object[])remoteHosts.GetValue(j);
                                                        String active = (String)record[2];
                                                        if (string.Compare(active, "1", StringComparison.CurrentCulture) == 0)
                                                        {
                                                            count++;
                                                        }
                                                    }
                                                }
                                                //如果虚拟服务器正常连接，而中继服务器终止连接，停止服务.
                                                if (count == 0)
                                                {
                                                    // Zero active hosts means the relay ended the
                                                    // session while the virtual server was still up, so
                                                    // the link is torn down.
                                                    this.ShowLog(Tips.error, Translate.GetEnglish("通信状态: 设备端异常，服务器已终止中继服务。"));
                                                    // Disconnect acts on the grid's current row, so the
                                                    // link's row is made current first.
                                                    this.DataGridView_Device.CurrentCell = this.DataGridView_Device.Rows[rowIndex].Cells["deviceName"];
                                                    this.Disconnect();
                                                    RemoteAccessHelper.bSuccess = false;
                                                    return;
                                                }
                                                // Re-applies the linked icon on every tick that
                                                // finds at least one active host.
                                                this.DataGridView_Device.Rows[rowIndex].Cells["status"].Value = Resources.statusOK;
                                            }

                                            //打印详细数据统计信息
                                            String bruttoCounts = Translate.GetEnglish("发送: ") + serialInfo.statSent.ToString() + Translate.GetEnglish(" bytes / 接收: ") + serialInfo.statRecv.ToString() + " bytes";
                                            
                                            // The logged line is the status text, then " || ",
                                            // then the sent and received byte counts of this
                                            // connection.
                                            strStatus = strStatus + " || " + bruttoCounts;
                                            this.ShowLog(Tips.normal, strStatus);
                                            if (RemoteAccessHelper.bSuccess == true)
                                            {
                                                if (this.toolStripProgressBar_operator.Value == 100)
                                                {
                                                    // Post-increment: with barcount at 0, the first tick
                                                    // at 100 only counts, and a later tick hides the
                                                    // bar.
                                                    if (RemoteAccessHelper.barcount++ > 0)
                                                        this.toolStripProgressBar_operator.Visible = false;
                                                }
                                            }
                                        }
                                    }//end.
                                }
                            }
                        }
                    }
                    else
                    {
                        this.ShowLog(Tips.error, Translate.GetEnglish("获取虚拟串口连接列表失败！"));
                    }
                }
                else if (RemoteAccessHelper.mode == 1)
                {
                    //打印详细数据统计信息
                    {
                        // Mode 1 reads the running totals nwrite and nread directly from
                        // RemoteAccessHelper; there is no per-connection lookup.
                        strStatus = strStatus + Translate.GetEnglish("发送: ") + RemoteAccessHelper.nwrite.ToString() + Translate.GetEnglish(" bytes / 接收: ") + RemoteAccessHelper.nread.ToString() + " bytes";
                        this.ShowLog(Tips.normal, strStatus);
                    }

                    if (RemoteAccessHelper.bSuccess == true)
                    {
                        if (this.toolStripProgressBar_operator.Value == 100)
                        {
                            if (RemoteAccessHelper.barcount++ > 0)
                                this.toolStripProgressBar_operator.Visible = false;
                        }
                    }

                    // In mode 1, a worker thread that stopped while bSuccess is still set counts
                    // as a remote disconnect. The handler is called with null arguments, which it
                    // does not read, on the row the link was opened from.
                    if (true == RemoteAccessHelper.bSuccess && RemoteAccessHelper.bThreadRun == false)
                    {
                        this.ShowLog(Tips.normal, Translate.GetEnglish("客户连接已断开！"));
                        // selRowIndex is the row of the last service or maintenance click, which
                        // is the row the link was started from.
                        this.DataGridView_Device.CurrentCell = this.DataGridView_Device.Rows[selRowIndex].Cells["deviceName"];
                        // For a plcmode 0 record this shows the confirmation box from inside the
                        // tick. Answering No skips Disconnect, but the next line clears bSuccess
                        // anyway.
                        this.DisconnectToolStripMenuItem_Click(null, null);
                        RemoteAccessHelper.bSuccess = false;
                    }
                }
                else if (RemoteAccessHelper.mode == 2)
                {
                    // Modes 2 and 3 only hide the bar once the link is up; no traffic line is
                    // written for them.
                    if (RemoteAccessHelper.bSuccess == true)
                    {
                        if (this.toolStripProgressBar_operator.Value == 100)
                        {
                            if (RemoteAccessHelper.barcount++ > 0)
                                this.toolStripProgressBar_operator.Visible = false;
                        }
                    }
                }
                else if (RemoteAccessHelper.mode == 3)
                {
                    if (RemoteAccessHelper.bSuccess == true)
                    {
                        if (this.toolStripProgressBar_operator.Value == 100)
                        {
                            if (RemoteAccessHelper.barcount++ > 0)
                                this.toolStripProgressBar_operator.Visible = false;
                        }
                    }
                }

            }
			catch (Exception ex)
			{
                // Errors inside the tick go to glog, not the grid, and the next tick runs as
                // usual.
                glog.Error(Translate.GetEnglish("计时器函数异常：") + ex.Message, null);
			}
		}

        /// <summary>
        /// MouseMove fires only over parts of the form not covered by child controls, so the cursor
        /// changes only there.
        /// </summary>
        private void MainForm_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
			if (this.toolStripProgressBar_operator.Value > 0 && this.toolStripProgressBar_operator.Value < 100)
			{
				// A value between 1 and 99 means a connect is in progress. At 0 or 100 the normal
				// cursor returns.
				this.Cursor = Cursors.WaitCursor;
			}
			else
			{
				this.Cursor = Cursors.Default;
			}
		}

		private void DataGridView_Device_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			if (this.DataGridView_Device.Columns[e.ColumnIndex].Name == "btncol")
			{
				int rowIndex = e.RowIndex;
				string ssn = this.DataGridView_Device.Rows[rowIndex].Cells["deviceID"].Value.ToString();
				foreach (ConnectionInformationHelper conInfo in conInfoList)
				{
					if (conInfo.serialNumber.Equals(ssn))
					{
						break;
					}
				}
			}
        }

        private void toolStripButton_service_Click(object sender, EventArgs e)
        {
            if (RemoteAccessHelper.bSuccess == true)
            {
                // Configures and connects the current row. Earlier settings are copied from the
                // grid back into conInfo, the service dialog is shown, the grid is rewritten for
                // the chosen mode, and ConnectGateway starts the worker.
                MessageBox.Show(Translate.GetEnglish("已有网关处于连接状态，如果需要配置请先断开连接！"));
                return;
            }

            // Cleared for an ordinary connect. maintenance_Click sets it to true only after its
            // own dialog returns OK.
            RemoteAccessHelper.bupdater = false;

            // Kept in the static selRowIndex so that ProgressChanged and the timer address this
            // row later, even if the user clicks another row meanwhile.
            selRowIndex = this.DataGridView_Device.CurrentRow.Index;
            this.toolStripProgressBar_operator.Visible = false;
            this.toolStripStatusLabel_lastOperator.Text = Translate.GetEnglish("建立连接");

            string ssn = this.DataGridView_Device.Rows[selRowIndex].Cells["deviceID"].Value.ToString();

            foreach (ConnectionInformationHelper conInfo in conInfoList)
            {
                if (conInfo.serialNumber.Equals(ssn))
                {
                    if (this.DataGridView_Device.Rows[selRowIndex].Cells["status_text"].Value != null &&
                            this.DataGridView_Device.Rows[selRowIndex].Cells["status_text"].Value.ToString() == "1")
                    {
                        MessageBox.Show(Translate.GetEnglish("当前网关处于连接状态，如果需要配置请先断开连接！"));
                        return;
                    }

                    // localPort, plcType and serialConfig are copied back from the row so the
                    // dialog starts from the last settings. Empty cells leave the record's values
                    // unchanged.
                    if (this.DataGridView_Device.Rows[selRowIndex].Cells["localPort"].Value != null)
                    {
                        conInfo.port = this.DataGridView_Device.Rows[selRowIndex].Cells["localPort"].Value.ToString();
                    }
                    if (this.DataGridView_Device.Rows[selRowIndex].Cells["plcType"].Value != null)
                    {
                        conInfo.plctype = this.DataGridView_Device.Rows[selRowIndex].Cells["plcType"].Value.ToString();
                    }

                    if (this.DataGridView_Device.Rows[selRowIndex].Cells["serialConfig"].Value != null)
                    {
                        string serialItems = this.DataGridView_Device.Rows[selRowIndex].Cells["serialConfig"].Value.ToString();
                        if (serialItems != null && serialItems != "")
                        {
                            if (conInfo.plcmode == 0)
                            {
                                // Mode 0 stores "type;baud;parity;data;stop". Fewer than 5 fields
                                // leaves the earlier values.
                                string[] sItems = serialItems.Split(';');
                                if (sItems.Length > 4)
                                {
                                    conInfo.serialType = sItems[0];
                                    conInfo.baudrate = sItems[1];
                                    conInfo.parity = sItems[2];
                                    conInfo.databit = sItems[3];
                                    conInfo.stopbit = sItems[4];
                                }
                            }
                            else
                            {
                                // Other modes store "ip;port", and extra fields are ignored.
                                string[] sItems = serialItems.Split(';');
                                // The text stored for mode 3, or a "PLC:" entry from mode 2, has
                                // no ';'. It splits into one part and is ignored here.
                                if (sItems.Length >= 2)
                                {
                                    conInfo.plcip = sItems[0];
                                    conInfo.plcport = sItems[1];
                                }
                            }
                        }
                    }

                    if (conInfo.bupdate == false && RemoteAccessHelper.bupdater == true)
                    {
                        string ver = null;
                        if (conInfo.version != null && conInfo.version.Length > 0)
                        {
                            ver = conInfo.version;
                        }
                        else
                        {
                            ver = Translate.GetEnglish("未知");
                        }
                        MessageBox.Show(Translate.GetEnglish("网关版本:") + ver + Translate.GetEnglish(", 维护模块RA功能：未知."),
                            Translate.GetEnglish("警告"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }

                    //通知客户端配置.
                    iVpnVersion = conInfo.iVpnVersion;
                    // Version 1 fetches the VPN addresses before the dialog. A failure is only
                    // logged, and the dialog still opens.
                    if (iVpnVersion == 1)
                    {
                        // Fetched only for version 1 gateways. The static iVpnVersion set just
                        // above is also what Disconnect and the branches after the dialog read.
                        string url = BASE_URL + "/openVPN/getIPs" + "?token=" + token + "&agentID=" + conInfo.serialNumber;
                        string respStr = HttpTool.get(url);
                        if (respStr.StartsWith(HttpTool.HTTPERROR))
                        {
                            glog.Error(Translate.GetEnglish("转发获取VPN信息命令出现异常！异常信息：") + respStr, null);
                        }
                        else
                        {
                            //Json格式: { status: "100", msg: "请求处理成功", data: { networkingCidr: "192.168.3.0/24", hardwareCidr: "192.168.10.0/24"} }
                            JObject respo = JObject.Parse(respStr);
                            string rSt = respo["status"].ToString();
                            if (rSt == "100")
                            {
                                // bok is set only when the status is 100 and parsing succeeds;
                                // otherwise it keeps its earlier value.
                                if (RemoteAccessHelper.ParseVPNDeviceInfo(respStr, conInfo))
                                    conInfo.vpndata.bok = true;
                            }
                            else
                            {
                                string detail = Translate.GetEnglish("获取VPN信息命令失败！原因：") + respo["msg"].ToString();
                                if (rSt == "104")
                                {
                                    detail += ", " + Translate.GetEnglish("登录已失效，请重启客户端。");
                                }
                                glog.Error(detail, null);
                            }
                        }
                    }

                    // The last argument is true for accounts without a tenant name.
                    ServiceForm serviceForm = new ServiceForm(BASE_URL, token, conInfo, string.IsNullOrEmpty(tenantname));
                    serviceForm.StartPosition = FormStartPosition.CenterParent;
                    serviceForm.ShowDialog();

                    // Cancel leaves the row's cells and the record's copied settings as they are,
                    // and nothing is connected.
                    if (serviceForm.DialogResult != DialogResult.OK)
                    {
                        this.ShowLog(Tips.normal, Translate.GetEnglish("取消连接！"));
                        return;
                    }

                    this.DataGridView_Device.Rows[selRowIndex].Cells["localPort"].Value = conInfo.port;
                    string serialHistory = "";
                    if (conInfo.plcmode == 0)
                    {
                        // Builds the same five-part string that the next click splits back into
                        // the serial fields.
                        serialHistory = conInfo.serialType;
                        serialHistory += ";" + conInfo.baudrate;
                        serialHistory += ";" + conInfo.parity;
                        serialHistory += ";" + conInfo.databit;
                        serialHistory += ";" + conInfo.stopbit;
                        this.ShowLog(Tips.normal, Translate.GetEnglish("配置网关-->序列号：") + this.DataGridView_Device.Rows[selRowIndex].Cells["deviceID"].Value.ToString()
                            + Translate.GetEnglish(" 串口配置：") + serialHistory + Translate.GetEnglish(";本地") + conInfo.port);
                        this.DataGridView_Device.Rows[selRowIndex].Cells["plcType"].Value = conInfo.plctype;
                    }
                    else if (conInfo.plcmode == 1)
                    {
                        // ip;port, the format that the non-zero-mode branch above parses on the
                        // next click.
                        serialHistory = conInfo.plcip;
                        serialHistory += ";" + conInfo.plcport;
                        this.ShowLog(Tips.normal, Translate.GetEnglish("配置网关-->序列号：") + this.DataGridView_Device.Rows[selRowIndex].Cells["deviceID"].Value.ToString()
                            + Translate.GetEnglish(" 网口配置：") + serialHistory);
                        this.DataGridView_Device.Rows[selRowIndex].Cells["plcType"].Value = "";
                    }
                    else if (conInfo.plcmode == 2)
                    {
                        this.ShowLog(Tips.normal, Translate.GetEnglish("配置网关-->序列号：") + this.DataGridView_Device.Rows[selRowIndex].Cells["deviceID"].Value.ToString());
						if(iVpnVersion == 2)
						{
							// Version 2 needs a free VPN server. Without one the connect is
							// abandoned after the dialog.
							if(!VPNHelper.GetIdleVpnServer(conInfo))
							{
								MessageBox.Show(Translate.GetEnglish("获取空闲VPN服务器失败！"), Translate.GetEnglish("错误"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                this.ShowLog(Tips.error, Translate.GetEnglish("获取空闲VPN服务器失败."));
                                return;
							}
							// Called on the dialog after it has closed, once an idle server has
							// been obtained.
							serviceForm.SetVPNConfig();
						}
						else if(iVpnVersion == 1)
						{
							if (conInfo.vpndata.plcIPs != null)
							{
								// plcIPs must hold at least one address when it is not null.
								serialHistory = "PLC:" + conInfo.vpndata.plcIPs[0];
								for (int i = 0; i < conInfo.vpndata.plcIPs.Length; i++)
								{
									this.ShowLog(Tips.normal, Translate.GetEnglish("PLC地址") + (i + 1) + ": " + conInfo.vpndata.plcIPs[i]);
								}
							}
							else
							{
								serialHistory = Translate.GetEnglish("PLC:无");
							}

							//get LAN ip.
							this.ShowLog(Tips.normal, Translate.GetEnglish("网关LAN口IP: ") + conInfo.vpndata.ellerixIP);
						}
                        this.DataGridView_Device.Rows[selRowIndex].Cells["plcType"].Value = "";
                        // When localSecIP is present, it replaces the port shown in localPort.
                        if (conInfo.vpndata.localSecIP != null)
                        {
                            this.DataGridView_Device.Rows[selRowIndex].Cells["localPort"].Value = conInfo.vpndata.localSecIP;
                        }
                    }
                    else if (conInfo.plcmode == 3)
                    {
                        serialHistory = Translate.GetEnglish("DA模式");
                        this.DataGridView_Device.Rows[selRowIndex].Cells["plcType"].Value = "";
                        // A mode 3 row shows a placeholder in localPort, so ConnectGateway's null
                        // check still passes.
                        this.DataGridView_Device.Rows[selRowIndex].Cells["localPort"].Value = Translate.GetEnglish("(无)");
                    }
                    else if (conInfo.plcmode == 4)
                    {
                        // Mode 4 keeps ip;port in plcType and localComPort in localPort, so the
                        // timer's port-name match can find this row.
                        serialHistory = conInfo.plcip + ";" + conInfo.plcport;
                        this.DataGridView_Device.Rows[selRowIndex].Cells["plcType"].Value = serialHistory;
                        this.DataGridView_Device.Rows[selRowIndex].Cells["localPort"].Value = conInfo.localComPort;
                    }

                    // Written here so ConnectGateway finds the configuration cells filled.
                    this.DataGridView_Device.Rows[selRowIndex].Cells["serialConfig"].Value = serialHistory;
                    // The row starts out closed. ConnectGateway then reads the current row, which
                    // is still the selRowIndex row.
                    this.DataGridView_Device.Rows[selRowIndex].Cells["status"].Value = Resources.statusClose;
                    this.DataGridView_Device.Rows[selRowIndex].Cells["status_text"].Value = "0";
                    //开始连接.
                    this.ConnectGateway(null, null);
                    break;
                }
            }
        }

        private void searchDevBtn_Click(object sender, EventArgs e)
        {
            // Created once and reused afterwards, placed 300 and 8 pixels from the form's position
            // at the moment of first creation.
            if (this.sForm == null)
            {
                sForm = new SearchForm(this.Location.X + 300, this.Location.Y + 8);
            }

            // This form is passed again on every show.
            sForm.setParent(this);

            sForm.Show();
        }

        public void searchDevice(string key)
        {
            int row_count = DataGridView_Device.Rows.Count;
            if (row_count < 1)
                return;
            // Counted on row 0. With more than two columns, column 1 is tested, which is deviceID
            // in the designer's column order.
            int cell_count = DataGridView_Device.Rows[0].Cells.Count;

            // key is used as a regular expression, so '.' or '(' keep their regex meaning and an
            // invalid pattern throws ArgumentException. Only column 1, the serial, is searched,
            // and the first match from the top is selected.
            Regex re = new Regex(key);

            for (int i = 0; i < row_count; i++)
            {
                if (cell_count > 2)
                {
                    if (DataGridView_Device.Rows[i].Cells[1].Value != null)
                    {
                        // Match succeeds on a partial hit, so key "12" also finds serial "3124".
                        Match m = re.Match(DataGridView_Device.Rows[i].Cells[1].Value.ToString());
                        if (m.Success)
                        {
                            this.DataGridView_Device.CurrentCell = DataGridView_Device[1, i];
                            DataGridView_Device.FirstDisplayedScrollingRowIndex = i;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 为dataGridView_Device设置自定义的排序方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridView_Device_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            // Numeric sort by serial. Convert.ToInt32 throws for a value that is not a 32-bit
            // integer.
            if (e.Column.Name == "deviceID")
            {
                bool rf1 = false;
                bool rf2 = false;
                int indexId1 = e.RowIndex1;
                int indexId2 = e.RowIndex2;
                string serial1 = this.DataGridView_Device.Rows[indexId1].Cells["deviceID"].Value.ToString();
                string serial2 = this.DataGridView_Device.Rows[indexId2].Cells["deviceID"].Value.ToString();
                e.SortResult = 0;
                foreach (ConnectionInformationHelper conInfo in conInfoList)
                {
                    if (conInfo != null)
                    {
                        if (serial1 == conInfo.serialNumber)
                        {
                            // Each comparison writes the two rows' current indices into
                            // conInfo.index; DataGridView_Device_Sorted sets the final links.
                            conInfo.index = indexId1;
                            rf1 = true;
                        }
                        else if (serial2 == conInfo.serialNumber)
                        {
                            conInfo.index = indexId2;
                            rf2 = true;
                        }
                    }
                    if (rf1 && rf2)
                    {
                        break;
                    }
                }
                // Example: serials "12" and "9" give 12 - 9 > 0, so 12 sorts after 9, the reverse
                // of plain text order.
                e.SortResult = Convert.ToInt32(e.CellValue1) - Convert.ToInt32(e.CellValue2) > 0 ? 1 :
                Convert.ToInt32(e.CellValue1) - Convert.ToInt32(e.CellValue2) < 0 ? -1 : 0;
            }
            else if (e.Column.Name == "devStatus")
            {
                bool rf1 = false;
                bool rf2 = false;
                int indexId1 = e.RowIndex1;
                int indexId2 = e.RowIndex2;
                string serial1 = this.DataGridView_Device.Rows[indexId1].Cells["deviceID"].Value.ToString();
                string serial2 = this.DataGridView_Device.Rows[indexId2].Cells["deviceID"].Value.ToString();
                e.SortResult = 0;
                foreach (ConnectionInformationHelper conInfo in conInfoList)
                {
                    if (conInfo != null)
                    {
                        if (serial1 == conInfo.serialNumber)
                        {
                            // An online row compares greater. When both are online, the result
                            // depends on which comes first in conInfoList; two offline rows
                            // compare equal.
                            if (conInfo.devStatus == 1)
                            {
                                e.SortResult = 1;
                            }
                            conInfo.index = indexId1;
                            rf1 = true;
                        }
                        else if (serial2 == conInfo.serialNumber)
                        {
                            if (conInfo.devStatus == 1)
                            {
                                e.SortResult = -1;
                            }
                            rf2 = true;
                            conInfo.index = indexId2;
                        }
                    }
                    if (rf1 && rf2)
                    {
                        break;
                    }
                }
            }
            // Marked handled for every column, so other columns keep a SortResult of 0.
            e.Handled = true;
        }

        private void DataGridView_Device_Sorted(object sender, EventArgs e)
        {
            // The comparisons see the rows where they stood before the sort, so each gateway is
            // linked again to the row that holds its serial now.
            foreach (ConnectionInformationHelper conInfo in conInfoList)
            {
                foreach (DataGridViewRow row in this.DataGridView_Device.Rows)
                {
                    // Equals compares the serial with the cell's object value, so the cell must
                    // hold the serial as a string for a match.
                    if (conInfo.serialNumber.Equals(row.Cells["deviceID"].Value))
                        conInfo.index = row.Index;
                }
            }
        }

        private void configStripButton1_Click(object sender, EventArgs e)
        {
            // ConfigForm gets this form and both current timeouts before it is shown.
            ConfigForm cf = new ConfigForm(this);

            cf.SetVpnStartTimeout(RemoteAccessHelper.vpnStartTimeout);
            cf.SetAlVpnStartTimeout(RemoteAccessHelper.alVpnStartTimeout);

            cf.ShowDialog();

            if(cf.DialogResult == DialogResult.OK)
            {
                // logRefreshFrequecy is in seconds; 5 gives a 5000 ms interval.
                this.timersTimer.Interval = cf.logRefreshFrequecy * 1000;

                this.SaveLocalConfigInfo();
            }
        }

        private void maintenance_Click(object sender, EventArgs e)
        {
            // Unlike the service click, the maintenance path first checks that a row is selected.
            if(this.DataGridView_Device.SelectedRows.Count == 0)
            {
                MessageBox.Show(Translate.GetEnglish("未选中任何网关！"));
                return;
            }

            if (RemoteAccessHelper.bSuccess == true)
            {
                MessageBox.Show("已有网关处于连接状态，如果需要配置请先断开连接！");
                return;
            }

            RemoteAccessHelper.bupdater = false;

            // Same row bookkeeping as toolStripButton_service_Click, so progress and timer updates
            // reach this row.
            selRowIndex = this.DataGridView_Device.CurrentRow.Index;
            this.toolStripProgressBar_operator.Visible = false;
            this.toolStripStatusLabel_lastOperator.Text = Translate.GetEnglish("建立连接");

            string ssn = this.DataGridView_Device.Rows[selRowIndex].Cells["deviceID"].Value.ToString();

            foreach (ConnectionInformationHelper conInfo in conInfoList)
            {
                if (conInfo.serialNumber.Equals(ssn))
                {
                    if (this.DataGridView_Device.Rows[selRowIndex].Cells["status_text"].Value != null && 
                            this.DataGridView_Device.Rows[selRowIndex].Cells["status_text"].Value.ToString() == "1")
                    {
                        MessageBox.Show(Translate.GetEnglish("当前网关处于连接状态，如果需要配置请先断开连接！"));
                        return;
                    }

                    if (this.DataGridView_Device.Rows[selRowIndex].Cells["localPort"].Value != null)
                    {
                        conInfo.port = this.DataGridView_Device.Rows[selRowIndex].Cells["localPort"].Value.ToString();
                    }
                    if (this.DataGridView_Device.Rows[selRowIndex].Cells["plcType"].Value != null)
                    {
                        conInfo.plctype = this.DataGridView_Device.Rows[selRowIndex].Cells["plcType"].Value.ToString();
                    }

                    if (this.DataGridView_Device.Rows[selRowIndex].Cells["serialConfig"].Value != null)
                    {
                        string serialItems = this.DataGridView_Device.Rows[selRowIndex].Cells["serialConfig"].Value.ToString();
                        if (serialItems != null && serialItems != "")
                        {
                            if (conInfo.plcmode == 0)
                            {
                                string[] sItems = serialItems.Split(';');
                                if (sItems.Length > 4)
                                {
                                    conInfo.serialType = sItems[0];
                                    conInfo.baudrate = sItems[1];
                                    conInfo.parity = sItems[2];
                                    conInfo.databit = sItems[3];
                                    conInfo.stopbit = sItems[4];
                                }
                            }
                            else
                            {
                                string[] sItems = serialItems.Split(';');
                                if (sItems.Length >= 2)
                                {
                                    conInfo.plcip = sItems[0];
                                    conInfo.plcport = sItems[1];
                                }
                            }
                        }
                    }

                    if (conInfo.bupdate == false && RemoteAccessHelper.bupdater == true)
                    {
                        string ver = null;
                        if (conInfo.version != null && conInfo.version.Length > 0)
                        {
                            ver = conInfo.version;
                        }
                        else
                        {
                            ver = Translate.GetEnglish("未知");
                        }
                        MessageBox.Show(Translate.GetEnglish("网关版本:") + ver + Translate.GetEnglish(", 维护模块RA功能：未知."),
                            Translate.GetEnglish("警告"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }

                    // FormMaintenace gets the record after its row settings have been copied in.
                    FormMaintenace maintenanceForm = new FormMaintenace(conInfo);
                    maintenanceForm.StartPosition = FormStartPosition.CenterParent;
                    maintenanceForm.ShowDialog();

                    if (maintenanceForm.DialogResult != DialogResult.OK)
                    {
                        this.ShowLog(Tips.normal, Translate.GetEnglish("取消连接！"));
                        return;
                    }

                    //特殊设置.
                    RemoteAccessHelper.bupdater = true;
                    // Maintenance always connects in mode 1 with bupdater set, whatever mode the
                    // gateway had.
                    conInfo.plcmode = 1;

                    this.DataGridView_Device.Rows[selRowIndex].Cells["localPort"].Value = conInfo.port;

                    // ip;port is stored in serialConfig. Because plcmode is now 1, a later service
                    // click parses it back into plcip and plcport.
                    string serialHistory = conInfo.plcip;
                    serialHistory += ";" + conInfo.plcport;
                    this.ShowLog(Tips.normal, Translate.GetEnglish("配置网关-->序列号：") + this.DataGridView_Device.Rows[selRowIndex].Cells["deviceID"].Value.ToString()
                        + Translate.GetEnglish(" 网口配置：") + serialHistory);
                    this.DataGridView_Device.Rows[selRowIndex].Cells["plcType"].Value = "";

                    this.DataGridView_Device.Rows[selRowIndex].Cells["serialConfig"].Value = serialHistory;
                    this.DataGridView_Device.Rows[selRowIndex].Cells["status"].Value = Resources.statusClose;
                    this.DataGridView_Device.Rows[selRowIndex].Cells["status_text"].Value = "0";
                    //开始连接.
                    this.ConnectGateway(null, null);
                    break;
                }
            }
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            foreach (Form f in Application.OpenForms)
            {
                // Applies the language resources to every form that is open at this moment.
                MultiLanguage.LoadAll(f);
            }

            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The "icon" key must exist in appSettings, since a missing key throws here; the title
            // below is checked first.
            String iconPath = config.AppSettings.Settings["icon"].Value;
            if (!string.IsNullOrEmpty(iconPath))
            {
                if (File.Exists(iconPath))
                {
                    // The Icon constructor throws for a file that is not a valid icon, and there
                    // is no catch here.
                    this.Icon = new Icon(iconPath);
                }
            }

            if (config.AppSettings.Settings["title"] != null && config.AppSettings.Settings["title"].Value != null)
            {
                // A title key with a value replaces the designer's window text.
                this.Text = config.AppSettings.Settings["title"].Value;
            }
        }

        private void toolStripButtonAddGateway_Click(object sender, EventArgs e)
        {
            NewDevForm f = new NewDevForm();
            f.StartPosition = FormStartPosition.CenterParent;
            f.ShowDialog();
            if (f.DialogResult == DialogResult.OK)
            {
                // The row is added before the record is filled, and the record takes that row's
                // index.
                int iAddRow = this.DataGridView_Device.Rows.Add();
                ConnectionInformationHelper conInfo = new ConnectionInformationHelper();
                conInfo.index = iAddRow;
                conInfo.serialNumber = f.GetAgentID();
                // deviceID is the serial shifted left 10 bits plus 1023 (2 * 512 - 1, ten one
                // bits). Serial 5 gives 5 * 1024 + 1023 = 6143. long.Parse throws for a
                // non-numeric serial.
                long val = long.Parse(conInfo.serialNumber) << 10;
                val += (2 * 512 - 1);
                conInfo.deviceID = val.ToString();
                conInfo.devName = f.GetDeviceName();
                // Hand-added gateways get a fixed version, which also feeds CheckVersion below.
                conInfo.version = "3.6.7";
                // Taken from the dialog; CheckVpn2Version is not used for gateways added by hand.
                conInfo.iVpnVersion = f.GetVpnVersion();
                // A refresh clears conInfoList, so the gateway disappears until it is added again.
                conInfo.devDescr = Translate.GetEnglish("手动添加网关，刷新后消失");

                this.DataGridView_Device.Rows[iAddRow].Cells["deviceName"].Value = conInfo.devName;
                this.DataGridView_Device.Rows[iAddRow].Cells["deviceID"].Value = conInfo.serialNumber;
                this.DataGridView_Device.Rows[iAddRow].Cells["deviceDescription"].Value = Translate.GetEnglish("手动添加网关，刷新后消失");
                this.DataGridView_Device.Rows[iAddRow].Cells["status"].Value = Resources.statusClose;
                this.DataGridView_Device.Rows[iAddRow].Cells["status_text"].Value = "0";
                // devStatus stays 0 here, so the cell shows statusClose.
                this.DataGridView_Device.Rows[iAddRow].Cells["devStatus"].Value = (conInfo.devStatus == 1 ? Resources.statusOK : Resources.statusClose);


                this.ShowLog(Tips.normal, Translate.GetEnglish("发现网关：") + conInfo.devName + "/" + conInfo.serialNumber);
                // bupdate comes from checking the fixed version string set above.
                conInfo.bupdate = RemoteAccessHelper.CheckVersion(conInfo.version);
                // Uses the relay response of the last refresh. gRelayInfo is null if no refresh
                // has fetched it.
                RemoteAccessHelper.ParseRelayInfos(gRelayInfo, conInfo);
                // Appended without sorting, so it stays at the bottom.
                conInfoList.Add(conInfo);
                // Selects the new row's serial cell and scrolls to it, so the next toolbar click
                // acts on this gateway.
                this.DataGridView_Device.CurrentCell = DataGridView_Device[1, iAddRow];
                DataGridView_Device.FirstDisplayedScrollingRowIndex = iAddRow;
            }
        }

        /// <summary>
        /// Disposes the designer container when present, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the device grid above the log grid in a horizontal split, with the toolbar on
        /// top and the status strip at the bottom, and wires every event handler. The column Name
        /// values are the keys used in Cells[...], and deviceID is the second device column, which
        /// searchDevice reads as index 1.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.DataGridView_Device = new System.Windows.Forms.DataGridView();
            this.dataGridView_Log = new System.Windows.Forms.DataGridView();
            this.tip = new System.Windows.Forms.DataGridViewImageColumn();
            this.timestamp = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.message = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label1 = new System.Windows.Forms.Label();
            this.toolStrip_operator = new System.Windows.Forms.ToolStrip();
            this.toolStripButton_service = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_disconnect = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_clearLog = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_saveLog = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.configStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_findDevice = new System.Windows.Forms.ToolStripButton();
            this.searchDevBtn = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.maintenance = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonAddGateway = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_about = new System.Windows.Forms.ToolStripButton();
            this.statusStrip_bottom = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel_lastOperator = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar_operator = new System.Windows.Forms.ToolStripProgressBar();
            this.backgroundWorker_connect = new System.ComponentModel.BackgroundWorker();
            this.deviceName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.deviceID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.deviceDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.status = new System.Windows.Forms.DataGridViewImageColumn();
            this.devStatus = new System.Windows.Forms.DataGridViewImageColumn();
            this.status_text = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.serialConfig = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.plcType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.localPort = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView_Device)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_Log)).BeginInit();
            this.toolStrip_operator.SuspendLayout();
            this.statusStrip_bottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(0, 46);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.DataGridView_Device);
            this.splitContainer1.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.dataGridView_Log);
            this.splitContainer1.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.splitContainer1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.splitContainer1.Size = new System.Drawing.Size(892, 540);
            this.splitContainer1.SplitterDistance = 269;
            this.splitContainer1.SplitterWidth = 5;
            this.splitContainer1.TabIndex = 41;
            // 
            // DataGridView_Device
            // 
            this.DataGridView_Device.AllowUserToAddRows = false;
            this.DataGridView_Device.AllowUserToResizeRows = false;
            this.DataGridView_Device.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.DataGridView_Device.BackgroundColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("宋体", 9.5F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.DataGridView_Device.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.DataGridView_Device.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGridView_Device.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.deviceName,
            this.deviceID,
            this.deviceDescription,
            this.status,
            this.devStatus,
            this.status_text,
            this.serialConfig,
            this.plcType,
            this.localPort});
            this.DataGridView_Device.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnKeystroke;
            this.DataGridView_Device.Location = new System.Drawing.Point(3, 3);
            this.DataGridView_Device.MultiSelect = false;
            this.DataGridView_Device.Name = "DataGridView_Device";
            this.DataGridView_Device.ReadOnly = true;
            this.DataGridView_Device.RowHeadersVisible = false;
            this.DataGridView_Device.RowTemplate.Height = 23;
            this.DataGridView_Device.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.DataGridView_Device.Size = new System.Drawing.Size(885, 262);
            this.DataGridView_Device.TabIndex = 35;
            this.DataGridView_Device.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView_Device_CellContentClick);
            this.DataGridView_Device.SortCompare += new System.Windows.Forms.DataGridViewSortCompareEventHandler(this.DataGridView_Device_SortCompare);
            this.DataGridView_Device.Sorted += new System.EventHandler(this.DataGridView_Device_Sorted);
            this.DataGridView_Device.Click += new System.EventHandler(this.DataGridView_Device_Click);
            this.DataGridView_Device.DoubleClick += new System.EventHandler(this.DataGridView_Device_DoubleClick);
            // 
            // dataGridView_Log
            // 
            this.dataGridView_Log.AllowUserToAddRows = false;
            this.dataGridView_Log.AllowUserToDeleteRows = false;
            this.dataGridView_Log.AllowUserToResizeRows = false;
            this.dataGridView_Log.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView_Log.BackgroundColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("宋体", 9.5F);
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView_Log.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridView_Log.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView_Log.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.tip,
            this.timestamp,
            this.message});
            this.dataGridView_Log.Location = new System.Drawing.Point(3, 3);
            this.dataGridView_Log.Name = "dataGridView_Log";
            this.dataGridView_Log.ReadOnly = true;
            this.dataGridView_Log.RowHeadersVisible = false;
            this.dataGridView_Log.RowTemplate.Height = 23;
            this.dataGridView_Log.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView_Log.Size = new System.Drawing.Size(889, 255);
            this.dataGridView_Log.TabIndex = 40;
            // 
            // tip
            // 
            this.tip.HeaderText = "";
            this.tip.Name = "tip";
            this.tip.ReadOnly = true;
            this.tip.Width = 25;
            // 
            // timestamp
            // 
            this.timestamp.HeaderText = "时间";
            this.timestamp.Name = "timestamp";
            this.timestamp.ReadOnly = true;
            this.timestamp.Width = 200;
            // 
            // message
            // 
            this.message.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.message.HeaderText = "消息";
            this.message.Name = "message";
            this.message.ReadOnly = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(261, 136);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 13);
            this.label1.TabIndex = 31;
            // 
            // toolStrip_operator
            // 
            this.toolStrip_operator.AutoSize = false;
            this.toolStrip_operator.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton_service,
            this.toolStripButton_disconnect,
            this.toolStripSeparator2,
            this.toolStripButton_clearLog,
            this.toolStripButton_saveLog,
            this.toolStripSeparator3,
            this.configStripButton1,
            this.toolStripButton_findDevice,
            this.searchDevBtn,
            this.toolStripSeparator1,
            this.maintenance,
            this.toolStripButtonAddGateway,
            this.toolStripButton_about});
            this.toolStrip_operator.Location = new System.Drawing.Point(0, 0);
            this.toolStrip_operator.Name = "toolStrip_operator";
            this.toolStrip_operator.Size = new System.Drawing.Size(892, 44);
            this.toolStrip_operator.Stretch = true;
            this.toolStrip_operator.TabIndex = 39;
            this.toolStrip_operator.Text = "toolStrip1";
            // 
            // toolStripButton_service
            // 
            this.toolStripButton_service.AutoSize = false;
            this.toolStripButton_service.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_service.Image = Resources.connectEnable;
            this.toolStripButton_service.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton_service.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_service.Name = "toolStripButton_service";
            this.toolStripButton_service.Size = new System.Drawing.Size(32, 32);
            this.toolStripButton_service.Text = "通信模式";
            this.toolStripButton_service.ToolTipText = "建立连接";
            this.toolStripButton_service.Click += new System.EventHandler(this.toolStripButton_service_Click);
            // 
            // toolStripButton_disconnect
            // 
            this.toolStripButton_disconnect.AutoSize = false;
            this.toolStripButton_disconnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_disconnect.Enabled = false;
            this.toolStripButton_disconnect.Image = Resources.disconnectedEnable;
            this.toolStripButton_disconnect.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton_disconnect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_disconnect.Name = "toolStripButton_disconnect";
            this.toolStripButton_disconnect.Size = new System.Drawing.Size(32, 32);
            this.toolStripButton_disconnect.Text = "断开连接";
            this.toolStripButton_disconnect.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButton_disconnect.Click += new System.EventHandler(this.DisconnectToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 44);
            // 
            // toolStripButton_clearLog
            // 
            this.toolStripButton_clearLog.AutoSize = false;
            this.toolStripButton_clearLog.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_clearLog.Image = Resources.clearLog;
            this.toolStripButton_clearLog.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton_clearLog.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_clearLog.Name = "toolStripButton_clearLog";
            this.toolStripButton_clearLog.Size = new System.Drawing.Size(32, 32);
            this.toolStripButton_clearLog.Text = "清除日志";
            this.toolStripButton_clearLog.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButton_clearLog.Click += new System.EventHandler(this.ClearLogToolStripMenuItem_Click);
            // 
            // toolStripButton_saveLog
            // 
            this.toolStripButton_saveLog.AutoSize = false;
            this.toolStripButton_saveLog.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_saveLog.Image = Resources.saveLog;
            this.toolStripButton_saveLog.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton_saveLog.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_saveLog.Name = "toolStripButton_saveLog";
            this.toolStripButton_saveLog.Size = new System.Drawing.Size(32, 32);
            this.toolStripButton_saveLog.Text = "保存日志";
            this.toolStripButton_saveLog.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButton_saveLog.Click += new System.EventHandler(this.SaveLogToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 44);
            // 
            // configStripButton1
            //
            this.configStripButton1.AutoSize = false;
            this.configStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.configStripButton1.Image = Resources.settingEnable;
            this.configStripButton1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.configStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.configStripButton1.Name = "configStripButton1";
            this.configStripButton1.Size = new System.Drawing.Size(32, 32);
            this.configStripButton1.Text = "高级配置";
            this.configStripButton1.Click += new System.EventHandler(this.configStripButton1_Click);
            // 
            // toolStripButton_findDevice
            // 
            this.toolStripButton_findDevice.AutoSize = false;
            this.toolStripButton_findDevice.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_findDevice.Image = Resources.search;
            this.toolStripButton_findDevice.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton_findDevice.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_findDevice.Name = "toolStripButton_findDevice";
            this.toolStripButton_findDevice.Size = new System.Drawing.Size(32, 32);
            this.toolStripButton_findDevice.Text = "刷新列表";
            this.toolStripButton_findDevice.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButton_findDevice.Click += new System.EventHandler(this.SearchToolStripMenuItem_Click);
            // 
            // searchDevBtn
            // 
            this.searchDevBtn.AutoSize = false;
            this.searchDevBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.searchDevBtn.Image = ((System.Drawing.Image)(resources.GetObject("searchDevBtn.Image")));
            this.searchDevBtn.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.searchDevBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.searchDevBtn.Name = "searchDevBtn";
            this.searchDevBtn.Size = new System.Drawing.Size(32, 32);
            this.searchDevBtn.Text = "查找";
            this.searchDevBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.searchDevBtn.Click += new System.EventHandler(this.searchDevBtn_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 44);
            // 
            // maintenance
            //
            this.maintenance.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.maintenance.Image = Resources.maintenace;
            this.maintenance.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.maintenance.Name = "maintenance";
            this.maintenance.Size = new System.Drawing.Size(28, 41);
            this.maintenance.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.maintenance.ToolTipText = "维护模式";
            this.maintenance.Click += new System.EventHandler(this.maintenance_Click);
            // 
            // toolStripButtonAddGateway
            // 
            this.toolStripButtonAddGateway.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonAddGateway.Image = Resources.add;
            this.toolStripButtonAddGateway.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonAddGateway.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonAddGateway.Name = "toolStripButtonAddGateway";
            this.toolStripButtonAddGateway.Size = new System.Drawing.Size(28, 41);
            this.toolStripButtonAddGateway.Text = "toolStripButton1";
            this.toolStripButtonAddGateway.ToolTipText = "增加网关";
            this.toolStripButtonAddGateway.Visible = false;
            this.toolStripButtonAddGateway.Click += new System.EventHandler(this.toolStripButtonAddGateway_Click);
            // 
            // toolStripButton_about
            // 
            this.toolStripButton_about.AutoSize = false;
            this.toolStripButton_about.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_about.Image = Resources.about;
            this.toolStripButton_about.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton_about.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_about.Name = "toolStripButton_about";
            this.toolStripButton_about.Size = new System.Drawing.Size(32, 32);
            this.toolStripButton_about.Text = "关于";
            this.toolStripButton_about.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButton_about.Click += new System.EventHandler(this.AboutToolStripMenuItem_Click);
            // 
            // statusStrip_bottom
            // 
            this.statusStrip_bottom.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabel_lastOperator,
            this.toolStripProgressBar_operator});
            this.statusStrip_bottom.Location = new System.Drawing.Point(0, 599);
            this.statusStrip_bottom.Name = "statusStrip_bottom";
            this.statusStrip_bottom.Padding = new System.Windows.Forms.Padding(1, 0, 16, 0);
            this.statusStrip_bottom.Size = new System.Drawing.Size(892, 22);
            this.statusStrip_bottom.TabIndex = 42;
            this.statusStrip_bottom.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(92, 17);
            this.toolStripStatusLabel1.Text = "最近一次操作：";
            // 
            // toolStripStatusLabel_lastOperator
            // 
            this.toolStripStatusLabel_lastOperator.Name = "toolStripStatusLabel_lastOperator";
            this.toolStripStatusLabel_lastOperator.Size = new System.Drawing.Size(20, 17);
            this.toolStripStatusLabel_lastOperator.Text = "无";
            // 
            // toolStripProgressBar_operator
            // 
            this.toolStripProgressBar_operator.Name = "toolStripProgressBar_operator";
            this.toolStripProgressBar_operator.Size = new System.Drawing.Size(233, 18);
            this.toolStripProgressBar_operator.Visible = false;
            // 
            // backgroundWorker_connect
            // 
            this.backgroundWorker_connect.WorkerReportsProgress = true;
            this.backgroundWorker_connect.WorkerSupportsCancellation = true;
            this.backgroundWorker_connect.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_connect_DoWork);
            this.backgroundWorker_connect.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_connect_ProgressChanged);
            this.backgroundWorker_connect.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_connect_RunWorkerCompleted);
            // 
            // deviceName
            // 
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.deviceName.DefaultCellStyle = dataGridViewCellStyle3;
            this.deviceName.HeaderText = "名称";
            this.deviceName.Name = "deviceName";
            this.deviceName.ReadOnly = true;
            this.deviceName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.deviceName.Width = 135;
            // 
            // deviceID
            // 
            this.deviceID.HeaderText = "序列号";
            this.deviceID.Name = "deviceID";
            this.deviceID.ReadOnly = true;
            this.deviceID.Width = 75;
            // 
            // deviceDescription
            // 
            this.deviceDescription.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.deviceDescription.DefaultCellStyle = dataGridViewCellStyle4;
            this.deviceDescription.HeaderText = "描述";
            this.deviceDescription.Name = "deviceDescription";
            this.deviceDescription.ReadOnly = true;
            this.deviceDescription.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // status
            // 
            this.status.FillWeight = 32F;
            this.status.HeaderText = "连接状态";
            this.status.Name = "status";
            this.status.ReadOnly = true;
            this.status.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.status.Width = 83;
            // 
            // devStatus
            // 
            this.devStatus.FillWeight = 32F;
            this.devStatus.HeaderText = "在线状态";
            this.devStatus.Name = "devStatus";
            this.devStatus.ReadOnly = true;
            this.devStatus.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.devStatus.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.devStatus.Width = 83;
            // 
            // status_text
            // 
            this.status_text.HeaderText = "本机到网关状态文本";
            this.status_text.Name = "status_text";
            this.status_text.ReadOnly = true;
            this.status_text.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.status_text.Visible = false;
            this.status_text.Width = 10;
            // 
            // serialConfig
            // 
            this.serialConfig.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.serialConfig.DefaultCellStyle = dataGridViewCellStyle5;
            this.serialConfig.HeaderText = "网关通信参数";
            this.serialConfig.MinimumWidth = 175;
            this.serialConfig.Name = "serialConfig";
            this.serialConfig.ReadOnly = true;
            this.serialConfig.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // plcType
            // 
            this.plcType.HeaderText = "设备参数";
            this.plcType.Name = "plcType";
            this.plcType.ReadOnly = true;
            this.plcType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.plcType.Width = 94;
            // 
            // localPort
            // 
            this.localPort.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.localPort.HeaderText = "本地参数";
            this.localPort.Name = "localPort";
            this.localPort.ReadOnly = true;
            this.localPort.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(892, 621);
            this.Controls.Add(this.statusStrip_bottom);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip_operator);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("宋体", 9.5F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(868, 644);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ElleRix Remote Access远程工具";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseMove);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView_Device)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_Log)).EndInit();
            this.toolStrip_operator.ResumeLayout(false);
            this.toolStrip_operator.PerformLayout();
            this.statusStrip_bottom.ResumeLayout(false);
            this.statusStrip_bottom.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Rows mirror conInfoList through each record's index. The hidden status_text column holds
        /// "0" or "1" for the local link.
        /// </summary>
        private System.Windows.Forms.DataGridView DataGridView_Device;
        private System.Windows.Forms.ToolStrip toolStrip_operator;
        /// <summary>
        /// Only ShowLog adds rows, and only ClearLogToolStripMenuItem_Click removes them.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridView_Log;
        private System.Windows.Forms.ToolStripButton toolStripButton_disconnect;
        private System.Windows.Forms.ToolStripButton toolStripButton_findDevice;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.StatusStrip statusStrip_bottom;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar_operator;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        /// <summary>
        /// Reports progress and supports cancellation, both set in InitializeComponent. Its three
        /// handlers drive the row state during a connect.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorker_connect;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_lastOperator;
        private System.Windows.Forms.DataGridViewImageColumn tip;
        private System.Windows.Forms.DataGridViewTextBoxColumn timestamp;
        private System.Windows.Forms.DataGridViewTextBoxColumn message;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton toolStripButton_clearLog;
        private System.Windows.Forms.ToolStripButton toolStripButton_saveLog;
        private System.Windows.Forms.ToolStripButton toolStripButton_about;
        private System.Windows.Forms.ToolStripButton toolStripButton_service;
        private System.Windows.Forms.ToolStripButton searchDevBtn;
        private System.Windows.Forms.ToolStripButton configStripButton1;
        private System.Windows.Forms.ToolStripButton toolStripButtonAddGateway;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton maintenance;
        private System.Windows.Forms.DataGridViewTextBoxColumn deviceName;
        private System.Windows.Forms.DataGridViewTextBoxColumn deviceID;
        private System.Windows.Forms.DataGridViewTextBoxColumn deviceDescription;
        private System.Windows.Forms.DataGridViewImageColumn status;
        private System.Windows.Forms.DataGridViewImageColumn devStatus;
        private System.Windows.Forms.DataGridViewTextBoxColumn status_text;
        private System.Windows.Forms.DataGridViewTextBoxColumn serialConfig;
        private System.Windows.Forms.DataGridViewTextBoxColumn plcType;
        private System.Windows.Forms.DataGridViewTextBoxColumn localPort;

        /// <summary>
        /// 按序列号排序.
        /// </summary>
        private class SortByAid : IComparer
        {
            /// <summary>
            /// Used by both list loaders to order the records before any rows are created.
            /// </summary>
            public int Compare(object x, object y)
            {
                ConnectionInformationHelper first = (ConnectionInformationHelper)x;
                ConnectionInformationHelper second = (ConnectionInformationHelper)y;
                // Parsed as int, so a serial that is not a 32-bit integer throws and aborts the
                // Sort.
                int firstId = int.Parse(first.serialNumber);
                int secondId = int.Parse(second.serialNumber);
                // Example: serials 10 and 3 give 7, so 3 sorts first; IComparer uses only the sign
                // of the result.
                return firstId - secondId;
            }
        }
    }
}
