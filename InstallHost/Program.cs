// Example host for the installer class: it does the part of the Windows installer host that
// Mono's installutil does not (installutil sets no Context). It gives SEC_Setup an InstallContext
// with targetdir=<folder>/ and calls Install then Commit with one state dictionary, or Uninstall.
using System;
using System.Collections;
using System.Configuration.Install;

namespace InstallHost
{
	/// <summary>Usage: InstallHost install|uninstall &lt;targetFolder&gt;</summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 2 || (args[0] != "install" && args[0] != "uninstall"))
			{
				Console.WriteLine("Usage: InstallHost install|uninstall <targetFolder>");
				return 2;
			}
			string folder = args[1].TrimEnd('/') + "/";
			SEC_Setup setup = new SEC_Setup();
			setup.Context = new InstallContext(null, new[] { "targetdir=" + folder });
			Hashtable state = new Hashtable();
			try
			{
				if (args[0] == "uninstall")
				{
					setup.Uninstall(state);
					Console.WriteLine("Uninstall done");
					return 0;
				}
				setup.Install(state);
				foreach (string key in new[] { "SDRV", "RSSV", "ISSV", "ESSV" })
					Console.WriteLine(key + " = " + state[key]);
				setup.Commit(state);
				Console.WriteLine("Commit done");
				return 0;
			}
			catch (InstallException ex)
			{
				Console.WriteLine("Commit refused, SEC module rolled back: " + ex.GetType().Name);
				return 1;
			}
		}
	}
}
