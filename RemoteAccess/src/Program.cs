using System;
using System.Windows.Forms;

namespace RemoteAccess
{
	/// <summary>
	/// The start: runs the main window, which opens the login dialog first.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
	}
}
