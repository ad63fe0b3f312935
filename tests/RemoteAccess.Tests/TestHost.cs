using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PlatformStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteAccess.Tests
{
	/// <summary>
	/// Starts the platform stand-in and drives the program's windows on the test's own thread:
	/// dialogs and message boxes are answered from a timer that runs inside their modal loops.
	/// </summary>
	public static class TestHost
	{
		private class Handler
		{
			public Func<Form, bool> match;
			public Action<Form> act;
		}

		private static readonly List<Handler> handlers = new List<Handler>();
		private static readonly HashSet<Form> handled = new HashSet<Form>();
		private static System.Windows.Forms.Timer timer;

		/// <summary>Texts of the message boxes answered so far.</summary>
		public static readonly List<string> Messages = new List<string>();

		public static PlatformServer StartPlatform()
		{
			string data = Path.Combine(Path.GetTempPath(), "platform-" + Guid.NewGuid().ToString("N") + ".json");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "platform.json"), data);
			PlatformServer platform = new PlatformServer(data);
			platform.Start(0);
			return platform;
		}

		/// <summary>Starts the main window as Program.Main does and logs in through its dialog.</summary>
		public static MainForm OpenMainForm(PlatformServer platform, string user, string password)
		{
			Reset();
			OnDialog<Form_Login>(f =>
			{
				Find<TextBox>(f, "textBox_url").Text = platform.BaseUrl;
				Find<TextBox>(f, "textBox_user").Text = user;
				Find<TextBox>(f, "textBox_password").Text = password;
				Find<Button>(f, "button_ok").PerformClick();
			});
			MainForm form = new MainForm();
			form.Show();
			Pump(() => form.Visible, 5000);
			// The tests tick the window's timer themselves.
			Field<System.Timers.Timer>(form, "timersTimer").Enabled = false;
			return form;
		}

		/// <summary>Stops the window's timer and closes it and the windows it opened, without the exit question.</summary>
		public static void Close(MainForm form)
		{
			Field<System.Timers.Timer>(form, "timersTimer").Enabled = false;
			foreach (Form f in new List<Form>(OpenForms()))
				f.Dispose();
			form.Dispose();
			SecHelper.sec_DeleteAllConnections();
			handlers.Clear();
		}

		/// <summary>Puts the program's shared state back to a fresh start.</summary>
		public static void Reset()
		{
			if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
				SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			handlers.Clear();
			Messages.Clear();
			RemoteAccessHelper.bSuccess = RemoteAccessHelper.bThreadRun = RemoteAccessHelper.bvpn = RemoteAccessHelper.bupdater = false;
			RemoteAccessHelper.vpnStartTimeout = 25;
			RemoteAccessHelper.alVpnStartTimeout = 120;
			typeof(MainForm).GetField("pForm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			if (timer == null)
			{
				timer = new System.Windows.Forms.Timer();
				timer.Interval = 100;
				timer.Tick += delegate { Answer(); };
				timer.Start();
			}
		}

		/// <summary>Runs act on the next form of type T that opens.</summary>
		public static void OnDialog<T>(Action<T> act) where T : Form
		{
			handlers.Add(new Handler { match = f => f is T, act = f => act((T)f) });
		}

		/// <summary>Runs act on the next form whose type is named typeName (Mono's own dialogs).</summary>
		public static void OnForm(string typeName, Action<Form> act)
		{
			handlers.Add(new Handler { match = f => f.GetType().Name == typeName, act = act });
		}

		/// <summary>Answers the next message box with result and keeps its text in Messages.</summary>
		public static void AnswerMessageBox(DialogResult result)
		{
			OnForm("MessageBoxForm", f =>
			{
				FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
				Messages.Add(text == null ? f.Text : (string)text.GetValue(f));
				f.DialogResult = result;
			});
		}

		private static void Answer()
		{
			foreach (Form f in new List<Form>(OpenForms()))
			{
				if (!f.Visible || handled.Contains(f))
					continue;
				Handler h = handlers.Find(x => x.match(f));
				if (h == null)
					continue;
				handlers.Remove(h);
				handled.Add(f);
				// Posted, so that a dialog the act opens gets answered from this timer too.
				f.BeginInvoke((MethodInvoker)delegate { h.act(f); });
			}
		}

		private static IEnumerable<Form> OpenForms()
		{
			foreach (Form f in Application.OpenForms)
				yield return f;
		}

		public static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		/// <summary>All controls inside parent, at any depth.</summary>
		public static IEnumerable<Control> All(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control inner in All(c))
					yield return inner;
			}
		}

		public static bool Pump(Func<bool> until, int timeoutMs)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
			while (!until())
			{
				if (DateTime.Now > end)
					return false;
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return true;
		}

		public static object Call(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args);
		}

		public static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
		}

		/// <summary>The texts of the window's log grid, oldest first.</summary>
		public static List<string> Log(MainForm form)
		{
			List<string> lines = new List<string>();
			foreach (DataGridViewRow row in Field<DataGridView>(form, "dataGridView_Log").Rows)
				lines.Add((string)row.Cells["message"].Value);
			return lines;
		}

		public static DataGridView Devices(MainForm form)
		{
			return Field<DataGridView>(form, "DataGridView_Device");
		}
	}

	/// <summary>A test with its own platform stand-in and, once opened, the program's main window.</summary>
	public abstract class PlatformTest : IDisposable
	{
		protected readonly PlatformServer platform = TestHost.StartPlatform();
		protected MainForm form;

		public virtual void Dispose()
		{
			if (form != null)
				TestHost.Close(form);
			platform.Stop();
		}

		protected void Open(string user = "alice", string password = "alice123")
		{
			form = TestHost.OpenMainForm(platform, user, password);
		}

		protected DataGridView Grid
		{
			get { return TestHost.Devices(form); }
		}

		protected ConnectionInformationHelper Gateway(string serial)
		{
			return form.conInfoList.Cast<ConnectionInformationHelper>().Single(c => c.serialNumber == serial);
		}

		protected string Status(string serial)
		{
			return Convert.ToString(Grid.Rows[Gateway(serial).index].Cells["status_text"].Value);
		}

		protected bool Logged(string text)
		{
			return TestHost.Log(form).Any(l => l != null && l.Contains(text));
		}
	}
}
