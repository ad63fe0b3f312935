using System;
using System.Drawing;
using System.Windows.Forms;

namespace RemoteAccess
{
	/// <summary>
	/// A small window beside the main window with a key box; Search selects the first gateway
	/// whose serial matches. Closing hides it so that it can be shown again.
	/// </summary>
	public class SearchForm : Form
	{
		private MainForm parent;
		private TextBox textBox_key;

		public SearchForm(int x, int y)
		{
			DialogLayout.Setup(this, "Find gateway", 300, 45);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			StartPosition = FormStartPosition.Manual;
			Location = new Point(x, y);
			textBox_key = new TextBox { Name = "textBox_key", Location = new Point(12, 12), Width = 190 };
			Button search = new Button { Name = "button_search", Text = "Search", Location = new Point(213, 10), Width = 75 };
			search.Click += button_search_Click;
			Controls.Add(textBox_key);
			Controls.Add(search);
			AcceptButton = search;
		}

		public void setParent(MainForm parent)
		{
			this.parent = parent;
		}

		private void button_search_Click(object sender, EventArgs e)
		{
			if (parent == null)
				return;
			try
			{
				parent.searchDevice(textBox_key.Text);
			}
			catch (ArgumentException)
			{
				// searchDevice reads the key as a regular expression.
				MessageBox.Show("The search key is not valid: " + textBox_key.Text, "Find gateway", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
			base.OnFormClosing(e);
		}
	}
}
