namespace RemoteAccess.Properties
{
	using System.Drawing;
	using System.Resources;

	/// <summary>
	/// The program's images (Resources.resx). The pictures are blank placeholders.
	/// </summary>
	internal static class Resources
	{
		private static ResourceManager resourceMan;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new ResourceManager("RemoteAccess.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		private static Bitmap Get(string name)
		{
			return (Bitmap)ResourceManager.GetObject(name);
		}

		internal static Bitmap about { get { return Get("about"); } }
		internal static Bitmap add { get { return Get("add"); } }
		internal static Bitmap clearLog { get { return Get("clearLog"); } }
		internal static Bitmap connectEnable { get { return Get("connectEnable"); } }
		internal static Bitmap devOff { get { return Get("devOff"); } }
		internal static Bitmap devOn { get { return Get("devOn"); } }
		internal static Bitmap disconnectedEnable { get { return Get("disconnectedEnable"); } }
		internal static Bitmap errorTip { get { return Get("errorTip"); } }
		internal static Bitmap maintenace { get { return Get("maintenace"); } }
		internal static Bitmap rightTip { get { return Get("rightTip"); } }
		internal static Bitmap saveLog { get { return Get("saveLog"); } }
		internal static Bitmap search { get { return Get("search"); } }
		internal static Bitmap settingEnable { get { return Get("settingEnable"); } }
		internal static Bitmap statusClose { get { return Get("statusClose"); } }
		internal static Bitmap statusOK { get { return Get("statusOK"); } }
		internal static Bitmap statusWarn { get { return Get("statusWarn"); } }
	}
}
