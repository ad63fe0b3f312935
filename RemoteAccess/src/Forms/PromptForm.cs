using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RemoteAccess
{
	/// <summary>
	/// Shows the platform's tips for the running version: new version, its tips, the notice and
	/// the common tips, one labelled part each.
	/// </summary>
	public class PromptForm : Form
	{
		private TextBox textBox_tips;

		public PromptForm()
		{
			DialogLayout.Setup(this, "Tips", 420, 260);
			// Shown without an owner, so centred on the screen.
			StartPosition = FormStartPosition.CenterScreen;
			textBox_tips = new TextBox
			{
				Name = "textBox_tips",
				Multiline = true,
				ReadOnly = true,
				ScrollBars = ScrollBars.Vertical,
				Location = new Point(12, 12),
				Size = new Size(396, 195)
			};
			Controls.Add(textBox_tips);
			Button ok = new Button { Name = "button_ok", Text = "OK", Location = new Point(333, 220), Width = 75 };
			ok.Click += (s, e) => Close();
			Controls.Add(ok);
			AcceptButton = ok;
			CancelButton = ok;
			ActiveControl = ok;
		}

		public void SetVersionAndTips(string newVersion, string verTips, string notice, string commTips)
		{
			List<string> lines = new List<string>();
			Add(lines, "New version: ", newVersion);
			Add(lines, "Version tips: ", verTips);
			Add(lines, "Notice: ", notice);
			Add(lines, "Tips: ", commTips);
			textBox_tips.Text = string.Join(Environment.NewLine, lines);
		}

		private static void Add(List<string> lines, string label, string text)
		{
			if (text != null)
				lines.Add(label + text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine));
		}
	}
}
