// Stand-in for the installer's outside programs: the virtual serial port driver setup
// (SEC\vspdxp_install.exe), the SEC service tool (SEC\sec_service.exe), the VPN client's installer
// (OpenVPN\openvpn-install-2.3.6-I001-i686.exe and -x86_64.exe) and the VPN client's uninstaller
// (Uninstall.exe in the VPN folder). One program plays all of them and acts by its own file name.
// The driver and service keep their state, as the system would, in sec_state.txt beside the
// target folder (lines driver=installed|removed, service=installed|uninstalled, enabled=true|false);
// the VPN installer puts the VPN folder beside the target folder too (<parent>/OpenVPN/).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace InstallerTools
{
	/// <summary>Plays the program named by its own file name (the part after the last backslash).</summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			// SEC_Setup starts it as <target>/SEC\x.exe; Mono finds <target>/SEC/x.exe but keeps the
			// backslash in the location, so the part after the last backslash is a folder's content.
			string self = typeof(Program).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar);
			string name = Path.GetFileNameWithoutExtension(self);
			string dir = Path.GetDirectoryName(self);
			string target = Path.GetDirectoryName(dir);
			string arg = args.Length > 0 ? args[0] : "";
			switch (name)
			{
				case "vspdxp_install":
					bool remove = arg.Equals("/U", StringComparison.OrdinalIgnoreCase);
					SetState(target, "driver", remove ? "removed" : "installed");
					Console.WriteLine(remove ? "Virtual serial port driver removed" : "Virtual serial port driver installed");
					return 0;
				case "sec_service":
					return Service(target, arg, args);
				case "openvpn-install-2.3.6-I001-i686":
				case "openvpn-install-2.3.6-I001-x86_64":
					string vpn = Path.Combine(Path.GetDirectoryName(target), "OpenVPN");
					Directory.CreateDirectory(Path.Combine(vpn, "config"));
					File.Copy(self, Path.Combine(vpn, "Uninstall.exe"), true);
					Console.WriteLine("VPN client installed in " + vpn);
					return 0;
				case "Uninstall":
					Directory.Delete(dir, true);
					Console.WriteLine("VPN client removed from " + dir);
					return 0;
				default:
					Console.WriteLine("Copy this program under one of the names the installer runs (see layout.sh).");
					return 2;
			}
		}

		static int Service(string target, string cmd, string[] args)
		{
			switch (cmd)
			{
				case "REG":
					// The licence check stays in force: no key is made and no thanks is printed.
					Console.WriteLine("Registration of " + (args.Length > 1 ? args[1] : "?") + " refused: the licence key is not valid.");
					return 1;
				case "install":
					SetState(target, "service", "installed");
					Console.WriteLine("Service was installed successfully");
					return 0;
				case "uninstall":
					SetState(target, "service", "uninstalled");
					SetState(target, "enabled", "false");
					Console.WriteLine("Service was uninstalled successfully");
					return 0;
				case "enable":
					SetState(target, "enabled", "true");
					Console.WriteLine("Service is enabled");
					return 0;
				case "disable":
					SetState(target, "enabled", "false");
					Console.WriteLine("Service is disabled");
					return 0;
				default:
					Console.WriteLine("Usage: sec_service REG <name> <key> | install | uninstall | enable | disable");
					return 2;
			}
		}

		/// <summary>Sets key=value in sec_state.txt beside the target folder.</summary>
		static void SetState(string target, string key, string value)
		{
			string file = Path.Combine(Path.GetDirectoryName(target), "sec_state.txt");
			List<string> lines = File.Exists(file) ? File.ReadAllLines(file).Where(l => !l.StartsWith(key + "=")).ToList() : new List<string>();
			lines.Add(key + "=" + value);
			File.WriteAllLines(file, lines);
		}
	}
}
