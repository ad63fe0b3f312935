/*
 * Runs SEC_Setup's Install, Commit and Uninstall the way an installer host would, against a
 * throwaway folder under the temp path, and then checks three things: the key=value state file
 * that the installed tools write, the folders left behind, and the flags the installer records in
 * its state Hashtable. The constructor copies the InstallerTools assembly under each installer
 * file name that the setup looks for, so every one of those installers runs that same program.
 * Each test builds a fresh SEC_Setup through Setup(), and Dispose deletes the whole root again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace RemoteAccess.Tests
{
	/// <summary>
	/// The installer class run the way InstallHost runs it, on the stand-ins (stubs/InstallerTools)
	/// laid out in a fresh temp target folder as layout.sh does. The stand-ins keep the driver's and
	/// service's state in sec_state.txt and install the VPN folder, both beside the target folder.
	/// Under Mono, MONO_IOMAP=all must be set before mono starts (SEC_Setup reads OpenVPN\vpn.dat).
	/// </summary>
	public class InstallerTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own root; the trailing
		/// "/" lets every path below be built by plain concatenation.
		/// </summary>
		readonly string root = Path.Combine(Path.GetTempPath(), "installer-" + Guid.NewGuid().ToString("N")) + "/";
		readonly string target;
		readonly string vpn;

		public InstallerTests()
		{
			target = root + "app/";
			vpn = root + "OpenVPN/";
			string exe = typeof(InstallerTools.Program).Assembly.Location;
			foreach (string name in new[] { "SEC/vspdxp_install.exe", "SEC/sec_service.exe",
				"OpenVPN/openvpn-install-2.3.6-I001-i686.exe", "OpenVPN/openvpn-install-2.3.6-I001-x86_64.exe" })
			{
				// File.Copy needs the SEC and OpenVPN subfolders to exist, so they are created
				// first.
				Directory.CreateDirectory(Path.GetDirectoryName(target + name));
				File.Copy(exe, target + name);
			}
		}

		public void Dispose()
		{
			if (Directory.Exists(root))
				Directory.Delete(root, true);
		}

		SEC_Setup Setup()
		{
			// The context has no log file and carries the single parameter targetdir, which ends
			// in "/".
			return new SEC_Setup { Context = new InstallContext(null, new[] { "targetdir=" + target }) };
		}

		Dictionary<string, string> StandInState()
		{
			// Each line is split at '=' into a key and a value; a key repeated in the file makes
			// ToDictionary throw.
			return File.ReadAllLines(root + "sec_state.txt").Select(l => l.Split('=')).ToDictionary(p => p[0], p => p[1]);
		}

		[Fact]
		public void InstallCommitRefusedLicenceRollsBackSecModule()
		{
			SEC_Setup setup = Setup();
			Hashtable state = new Hashtable();
			setup.Install(state);
			Assert.Throws<InstallException>(() => setup.Commit(state));
			// These are the four flags as Install and the rollback after the failed Commit left
			// them; only RSSV ends false.
			Assert.Equal(new object[] { true, false, true, true }, new[] { state["SDRV"], state["RSSV"], state["ISSV"], state["ESSV"] });
			Dictionary<string, string> s = StandInState();
			Assert.Equal(new[] { "removed", "uninstalled", "false" }, new[] { s["driver"], s["service"], s["enabled"] });
			// The VPN folder survives the rollback, so only the SEC module is undone.
			Assert.True(Directory.Exists(vpn + "config") && File.Exists(vpn + "Uninstall.exe"));
		}

		[Fact]
		public void UninstallRemovesServiceDriverTargetAndVpn()
		{
			Setup().Install(new Hashtable());
			Dictionary<string, string> s = StandInState();
			Assert.Equal(new[] { "installed", "installed", "true" }, new[] { s["driver"], s["service"], s["enabled"] });
			// The program's first start from the target folder writes OpenVPN/vpn.dat (vpnPath = the VPN folder).
			string exe = typeof(VPNHelper).Assembly.Location;
			// The test's own program assembly is placed in target, so that the new AppDomain below
			// finds the edited config beside it.
			File.Copy(exe, target + "RemoteAccess.exe");
			XmlDocument config = new XmlDocument();
			config.Load(exe + ".config");
			((XmlElement)config.SelectSingleNode("//appSettings/add[@key='vpnPath']")).SetAttribute("value", vpn);
			config.Save(target + "RemoteAccess.exe.config");
			// A separate AppDomain whose base is target makes SaveVpnPath see the edited vpnPath,
			// as the program would on its first start there.
			AppDomain program = AppDomain.CreateDomain("program", null,
				new AppDomainSetup { ApplicationBase = target, ConfigurationFile = target + "RemoteAccess.exe.config" });
			try
			{
				program.DoCallBack(VPNHelper.SaveVpnPath);
			}
			finally
			{
				AppDomain.Unload(program);
			}
			Assert.True(File.Exists(target + @"OpenVPN\vpn.dat"), "run with MONO_IOMAP=all set before mono starts");
			// The first line of vpn.dat holds the VPN folder, which Uninstall reads to know what
			// to delete.
			Assert.Equal(vpn, File.ReadAllLines(target + @"OpenVPN\vpn.dat")[0]);

			Setup().Uninstall(null);
			Assert.False(Directory.Exists(target));
			Assert.False(Directory.Exists(vpn));
			s = StandInState();
			Assert.Equal(new[] { "removed", "uninstalled", "false" }, new[] { s["driver"], s["service"], s["enabled"] });
		}

		[Fact]
		public void UninstallWithoutVpnDatLeavesTheCurrentFolder()
		{
			Setup().Install(new Hashtable());
			// This folder sits in the current directory used during the uninstall, and it must
			// survive.
			Directory.CreateDirectory(root + "config");
			TestHost.Reset();
			// The queued OK stays unused if no message box opens, which the empty Messages check
			// below confirms.
			TestHost.AnswerMessageBox(DialogResult.OK);
			string cwd = Environment.CurrentDirectory;
			Environment.CurrentDirectory = root;
			try
			{
				Setup().Uninstall(null);
			}
			finally
			{
				// The current directory is restored even on failure, so later tests resolve paths
				// as before.
				Environment.CurrentDirectory = cwd;
			}
			Assert.False(Directory.Exists(target));
			Assert.True(Directory.Exists(root + "config"));
			Assert.Empty(TestHost.Messages);
		}

		[Fact]
		public void GetVPNInstalledPathReadsFirstLine()
		{
			SEC_Setup setup = new SEC_Setup();
			// With no vpn.dat in root, the result is null.
			Assert.Null(setup.GetVPNInstalledPath(root));
			File.WriteAllText(root + "vpn.dat", "\n/opt/vpn/\n");
			// A blank first line gives null even though the second line holds a path.
			Assert.Null(setup.GetVPNInstalledPath(root));
			File.WriteAllText(root + "vpn.dat", "/opt/vpn/\nsecond\n");
			Assert.Equal("/opt/vpn/", setup.GetVPNInstalledPath(root));
		}
	}
}
