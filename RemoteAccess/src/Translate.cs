using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace RemoteAccess
{
	/// <summary>
	/// The program's texts are written in Chinese; the English table English.txt, shipped inside
	/// the program, gives each its English form (one "Chinese TAB English" pair a line, \n for a
	/// line break). A text not in the table comes back as given.
	/// </summary>
	public static class Translate
	{
		private static Dictionary<string, string> table;

		public static string GetEnglish(string text)
		{
			if (text == null)
				return null;
			if (table == null)
				table = Load();
			string english;
			return table.TryGetValue(text, out english) ? english : text;
		}

		private static Dictionary<string, string> Load()
		{
			Dictionary<string, string> t = new Dictionary<string, string>();
			using (Stream s = typeof(Translate).Assembly.GetManifestResourceStream("RemoteAccess.English.txt"))
			using (StreamReader reader = new StreamReader(s))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string[] pair = line.Split('\t');
					if (pair.Length == 2)
						t[pair[0].Replace("\\n", "\n")] = pair[1].Replace("\\n", "\n");
				}
			}
			return t;
		}
	}

	/// <summary>
	/// Puts a form's visible texts into English: control texts, tool strip items' texts and
	/// tool tips, and grid column headers.
	/// </summary>
	public static class MultiLanguage
	{
		public static void LoadAll(Form form)
		{
			form.Text = Translate.GetEnglish(form.Text);
			LoadControls(form.Controls);
		}

		private static void LoadControls(Control.ControlCollection controls)
		{
			foreach (Control c in controls)
			{
				c.Text = Translate.GetEnglish(c.Text);
				ToolStrip strip = c as ToolStrip;
				if (strip != null)
				{
					foreach (ToolStripItem item in strip.Items)
					{
						item.Text = Translate.GetEnglish(item.Text);
						item.ToolTipText = Translate.GetEnglish(item.ToolTipText);
					}
				}
				DataGridView grid = c as DataGridView;
				if (grid != null)
				{
					foreach (DataGridViewColumn column in grid.Columns)
						column.HeaderText = Translate.GetEnglish(column.HeaderText);
				}
				LoadControls(c.Controls);
			}
		}
	}
}
