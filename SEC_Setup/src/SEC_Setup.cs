/*
 * Installs and removes a packaged driver, a helper service and a VPN client by running external
 * programs from the install directory as part of a setup run. Install runs the driver setup, then
 * the service's REG, install and enable steps, recording each success as a flag in savedState,
 * then picks a 32- or 64-bit VPN installer. Commit reads those flags back in the same order and,
 * on the first false one, undoes the driver and service and throws to fail the setup. Uninstall
 * reverses the steps, deletes the install directory and runs the VPN uninstaller. Every path is
 * built by plain concatenation onto the "targetdir" parameter, so that value must end with a
 * separator.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using System.Windows.Forms;

[System.ComponentModel.RunInstaller(true)]
public class SEC_Setup : Installer
{
	public SEC_Setup() {
		Committed += new InstallEventHandler(MyInstaller_Committed);
		Committing += new InstallEventHandler(MyInstaller_Committing);
	}
	private void MyInstaller_Committing(object sender, InstallEventArgs e) {}
	private void MyInstaller_Committed(object sender, InstallEventArgs e) {}
	/// <summary>
	/// Reads the first line of vpn.dat under path and returns it as the VPN folder; a missing file,
	/// an empty first line or any read error gives null. The result is later used as a prefix for
	/// "config" and the uninstaller name, so it must end with a separator.
	/// </summary>
	public string GetVPNInstalledPath(string path)
	{
		StreamReader sr = null;
		FileStream fs = null;

		try
		{
			fs = File.OpenRead(path + "vpn.dat");
			if (fs != null)
			{
				sr = new StreamReader(fs, Encoding.Default);
				string app_path = sr.ReadLine();
				if (app_path != null && app_path.Length > 0)
				{
					return app_path;
				}
			}
		}
		catch(Exception){}
		finally
		{
			if (sr != null) sr.Close();
			if (fs != null) fs.Close();
		}

		return null;
	}
	
	/// <summary>
	/// Asks WMI for each processor's AddressWidth and keeps the last one read, so all processors
	/// are assumed alike. With no processors the string stays empty, int.Parse throws, and the
	/// catch falls back to 32, as it does for any WMI error.
	/// </summary>
	public static int GetOSBit()
    {
        try
        {
            string addressWidth = string.Empty;
            ConnectionOptions co = new ConnectionOptions();
            ManagementScope ms = new ManagementScope("\\\\localhost", co);
            ObjectQuery oq = new ObjectQuery("select AddressWidth from Win32_Processor");
            ManagementObjectSearcher mos = new ManagementObjectSearcher(ms, oq);
            ManagementObjectCollection moc = mos.Get();
            foreach (ManagementObject mo in moc)
            {
                addressWidth = mo["AddressWidth"].ToString();
            }
            return int.Parse(addressWidth);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            return 32;
        }
    }

	private string drvprog;
	private string svcprog;
	private string vpnprog;
	private string vpnpath;

	private string fdrvprog = @"SEC\vspdxp_install.exe";
	private string fsvcprog = @"SEC\sec_service.exe";

	private string vpnx86 = @"OpenVPN\openvpn-install-2.3.6-I001-i686.exe";
	private string vpnx64 = @"OpenVPN\openvpn-install-2.3.6-I001-x86_64.exe";

	private string vpnuninst = "Uninstall.exe";

	/// <summary>
	/// Overwritten by GetOSBit in Install; if that returns neither 32 nor 64, vpnprog is not set
	/// there.
	/// </summary>
	private int osBit = 64;

	public override void Install(IDictionary savedState)
	{
		// With targetdir "C:\App\", svcprog becomes "C:\App\SEC\sec_service.exe"; without the
		// trailing backslash the folder name would run into "SEC".
		string targetDir = Context.Parameters["targetdir"];
		svcprog = targetDir + fsvcprog;
		drvprog = targetDir + fdrvprog;

		base.Install(savedState);
		// Each flag is stored as true first and cleared only on failure; a step's result is only
		// checked later in Commit, so later steps still run after an earlier one fails.
		savedState.Add("SDRV", true);
		if (!SetupDriver())
		{
			savedState["SDRV"] = false;
		}

		savedState.Add("RSSV", true);
		if (!RegSecService())
		{
			savedState["RSSV"] = false;
		}

		savedState.Add("ISSV", true);
		if (!InstallSecService())
		{
			savedState["ISSV"] = false;
		}

		savedState.Add("ESSV", true);
		if (!EnableSecService())
		{
			savedState["ESSV"] = false;
		}

		// The VPN result is not stored in savedState, so Commit never fails on it.
		osBit = SEC_Setup.GetOSBit();
		if (osBit == 32)
			vpnprog = targetDir + vpnx86;
		else if (osBit == 64)
			vpnprog = targetDir + vpnx64;

		InstallOpenVPN();
	}

	public override void Commit(IDictionary savedState)
	{
		base.Commit(savedState);

		// The flags are checked in install order and the first false one stops Commit, after
		// UninstallSecModule has tried to remove the driver and service.
		bool res = (bool)savedState["SDRV"];
		if (!res)
		{
			UninstallSecModule();
			throw new InstallException();
		}

		res = (bool)savedState["RSSV"];
		if (!res)
		{
			UninstallSecModule();
			throw new InstallException();
		}

		res = (bool)savedState["ISSV"];
		if (!res)
		{
			UninstallSecModule();
			throw new InstallException();
		}

		res = (bool)savedState["ESSV"];
		if (!res)
		{
			UninstallSecModule();
			throw new InstallException();
		}
	}
	public override void Rollback(IDictionary savedState)
	{
		base.Rollback(savedState);
	}

	public override void Uninstall(IDictionary savedState)
	{
		string targetDir = Context.Parameters["targetdir"];
		svcprog = targetDir + fsvcprog;
		drvprog = targetDir + fdrvprog;

		// vpn.dat lives under the install directory, so its content must be read before that
		// directory is deleted below.
		vpnpath = GetVPNInstalledPath(targetDir + @"OpenVPN\");

		base.Uninstall(savedState);

		// The service is disabled and removed before the driver, and both before the directory
		// delete, since their tools are run from inside that directory.
		DisableSecService();

		UninstallSecService();

		UnsetupDriver();

		DirectoryInfo dir;
		try
		{
			dir = new DirectoryInfo(targetDir);
			dir.Delete(true);
		}
		catch (Exception) {}

		// Runs last, using only vpnpath, which was captured before the install directory was
		// removed.
		UnsetupOpenVPN();
	}

	public static void Main()
	{
	}

	/// <summary>
	/// Returns true whenever the driver setup process starts and exits; its exit code and output
	/// are not examined.
	/// </summary>
	private bool SetupDriver()
	{
		bool ret = false;
		try
		{
			ProcessStartInfo proc = new ProcessStartInfo();
			proc.FileName = drvprog;
			proc.RedirectStandardInput = true;
			proc.RedirectStandardOutput = true;
			proc.RedirectStandardError = true;
			proc.UseShellExecute = false;
			proc.Verb = "RunAs";
			proc.CreateNoWindow = true;
			
			Process p = new Process();
			p.StartInfo = proc;
			p.Start();
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();

			p.WaitForExit();
			ret = true;
		}
		catch (Exception ex)
		{
			MessageBox.Show("setup driver failed: " + ex.Message);
		}
		return ret;
	}
	/// <summary>
	/// Runs the same driver program as SetupDriver with "/U"; success again means only that the
	/// process ran to exit.
	/// </summary>
	private bool UnsetupDriver()
	{
		bool ret = false;
		try
		{
			ProcessStartInfo proc = new ProcessStartInfo();
			proc.FileName = drvprog;
			proc.Arguments = "/U";
			proc.RedirectStandardInput = true;
			proc.RedirectStandardOutput = true;
			proc.RedirectStandardError = true;
			proc.UseShellExecute = false;
			proc.Verb = "RunAs";
			proc.CreateNoWindow = true;
			
			Process p = new Process();
			p.StartInfo = proc;
			p.Start();
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();

			p.WaitForExit();
			ret = true;
		}
		catch (Exception ex)
		{
			MessageBox.Show("unsetup driver failed: " + ex.Message);
		}
		return ret;
	}

	/// <summary>
	/// Success depends on the text the service program prints, not on its exit code: both expected
	/// phrases must appear somewhere in the output.
	/// </summary>
	private bool RegSecService()
	{
		bool ret = false;
		try
		{
			string args = "REG Minelor <SEC_LICENSE_KEY>";
			ProcessStartInfo proc = new ProcessStartInfo();
			proc.FileName = svcprog;
			proc.Arguments = args;
			proc.RedirectStandardInput = true;
			proc.RedirectStandardOutput = true;
			proc.RedirectStandardError = true;
			proc.UseShellExecute = false;
			proc.Verb = "RunAs";
			proc.CreateNoWindow = true;
			
			Process p = new Process();
			p.StartInfo = proc;
			p.Start();
			p.BeginErrorReadLine();

			// Standard output is read to its end before WaitForExit, so a full pipe cannot leave
			// the child blocked while this method waits on it.
			string output = p.StandardOutput.ReadToEnd();
			// check reg output
			if (output.Contains("Serial to Ethernet Connector") && 
				output.Contains("Thank you for registration!"))
			{
				ret = true;
			}

			p.WaitForExit();
		}
		catch (Exception ex)
		{
			MessageBox.Show("reg sec service failed: " + ex.Message);
		}
		return ret;
	}
	/// <summary>
	/// Same pattern as RegSecService with the "install" argument; true only if the success phrase
	/// appears in standard output.
	/// </summary>
	private bool InstallSecService()
	{
		bool ret = false;
		try
		{
			ProcessStartInfo proc = new ProcessStartInfo();
			proc.FileName = svcprog;
			proc.Arguments = "install";
			proc.RedirectStandardInput = true;
			proc.RedirectStandardOutput = true;
			proc.RedirectStandardError = true;
			proc.UseShellExecute = false;
			proc.Verb = "RunAs";
			proc.CreateNoWindow = true;
			
			Process p = new Process();
			p.StartInfo = proc;
			p.Start();
			p.BeginErrorReadLine();

			string output = p.StandardOutput.ReadToEnd();
			// check output
			if (output.Contains("Service was installed successfully"))
			{
				ret = true;
			}

			p.WaitForExit();
		}
		catch (Exception ex)
		{
			MessageBox.Show("install sec service failed: " + ex.Message);
		}
		return ret;
	}
	/// <summary>
	/// Runs the "uninstall" command; its result is ignored by both callers, so a failure still lets
	/// driver removal proceed.
	/// </summary>
	private bool UninstallSecService()
	{
		bool ret = false;
		try
		{
			ProcessStartInfo proc = new ProcessStartInfo();
			proc.FileName = svcprog;
			proc.Arguments = "uninstall";
			proc.RedirectStandardInput = true;
			proc.RedirectStandardOutput = true;
			proc.RedirectStandardError = true;
			proc.UseShellExecute = false;
			proc.Verb = "RunAs";
			proc.CreateNoWindow = true;
			
			Process p = new Process();
			p.StartInfo = proc;
			p.Start();
			p.BeginErrorReadLine();

			string output = p.StandardOutput.ReadToEnd();
			// check output
			if (output.Contains("Service was uninstalled successfully"))
			{
				ret = true;
			}

			p.WaitForExit();
		}
		catch (Exception ex)
		{
			MessageBox.Show("uninstall sec service failed: " + ex.Message);
		}
		return ret;
	}
	/// <summary>
	/// Runs the "enable" command; its result becomes the ESSV flag that Commit checks last.
	/// </summary>
	private bool EnableSecService()
	{
		bool ret = false;
		try
		{
			ProcessStartInfo proc = new ProcessStartInfo();
			proc.FileName = svcprog;
			proc.Arguments = "enable";
			proc.RedirectStandardInput = true;
			proc.RedirectStandardOutput = true;
			proc.RedirectStandardError = true;
			proc.UseShellExecute = false;
			proc.Verb = "RunAs";
			proc.CreateNoWindow = true;
			
			Process p = new Process();
			p.StartInfo = proc;
			p.Start();
			p.BeginErrorReadLine();

			string output = p.StandardOutput.ReadToEnd();
			// check output
			if (output.Contains("Service is enabled"))
			{
				ret = true;
			}

			p.WaitForExit();
		}
		catch (Exception ex)
		{
			MessageBox.Show("enable sec service failed: " + ex.Message);
		}
		return ret;
	}
	/// <summary>
	/// Runs the "disable" command; like the other uninstall steps, callers go on regardless of the
	/// returned value.
	/// </summary>
	private bool DisableSecService()
	{
		bool ret = false;
		try
		{
			ProcessStartInfo proc = new ProcessStartInfo();
			proc.FileName = svcprog;
			proc.Arguments = "disable";
			proc.RedirectStandardInput = true;
			proc.RedirectStandardOutput = true;
			proc.RedirectStandardError = true;
			proc.UseShellExecute = false;
			proc.Verb = "RunAs";
			proc.CreateNoWindow = true;
			
			Process p = new Process();
			p.StartInfo = proc;
			p.Start();
			p.BeginErrorReadLine();

			string output = p.StandardOutput.ReadToEnd();
			// check output
			if (output.Contains("Service is disabled"))
			{
				ret = true;
			}

			p.WaitForExit();
		}
		catch (Exception ex)
		{
			MessageBox.Show("disable sec service failed: " + ex.Message);
		}
		return ret;
	}
	/// <summary>
	/// When Install has not run on this instance, svcprog and drvprog are still null, so they are
	/// rebuilt from targetdir before the removal steps use them.
	/// </summary>
	private void UninstallSecModule()
	{
		string targetDir = Context.Parameters["targetdir"];
		if (svcprog == null)
		{
			svcprog = targetDir + fsvcprog;
		}
		if (drvprog == null)
		{
			drvprog = targetDir + fdrvprog;
		}

		DisableSecService();

		UninstallSecService();

		UnsetupDriver();
	}

	/// <summary>
	/// ret is set as soon as the installer starts, so a true result does not depend on how the VPN
	/// installer exits; Install ignores the value either way.
	/// </summary>
	private bool InstallOpenVPN()
	{
		bool ret = false;
		try
		{
			ProcessStartInfo proc = new ProcessStartInfo();
			proc.FileName = vpnprog;
			proc.RedirectStandardInput = true;
			proc.RedirectStandardOutput = true;
			proc.RedirectStandardError = true;
			proc.UseShellExecute = false;
			proc.Verb = "RunAs";
			
			Process p = new Process();
			p.StartInfo = proc;
			p.Start();
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			ret = true;

			p.WaitForExit();
		}
		catch (Exception ex)
		{
			MessageBox.Show("install OpenVPN failed: " + ex.Message);
		}
		return ret;
	}
	private void UnsetupOpenVPN()
	{
		// Without vpn.dat the VPN folder is not known, and nothing is removed.
		if (vpnpath == null)
		{
			return;
		}
		try
		{
			// A failure to delete the config folder is swallowed so that the uninstaller below
			// still runs.
			DirectoryInfo dir;
			try
			{
				dir = new DirectoryInfo(vpnpath + @"config");
				dir.Delete(true);
			}
			catch (Exception) {}

			ProcessStartInfo proc = new ProcessStartInfo();
			// vpnpath comes straight from vpn.dat, so the file name is appended to whatever that
			// line holds.
			proc.FileName = vpnpath + vpnuninst;
			proc.RedirectStandardInput = true;
			proc.RedirectStandardOutput = true;
			proc.RedirectStandardError = true;
			proc.UseShellExecute = false;
			proc.Verb = "RunAs";
			
			Process p = new Process();
			p.StartInfo = proc;
			p.Start();
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();

			p.WaitForExit();
		}
		catch (Exception ex)
		{
			MessageBox.Show("Uninstall OpenVPN failed: " + ex.Message);
		}
	}
}
