using System;
using System.Drawing;
using System.Windows.Forms;

namespace RemoteAccess
{
	/// <summary>
	/// Plain fixed-position layout shared by the dialogs: a label and a field per row, OK and
	/// Cancel at the bottom right.
	/// </summary>
	internal static class DialogLayout
	{
		public const int FieldLeft = 140;
		public const int RowHeight = 30;

		/// <summary>Makes the form a fixed dialog with the given client size.</summary>
		public static void Setup(Form form, string title, int width, int height)
		{
			form.Text = title;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.MaximizeBox = false;
			form.MinimizeBox = false;
			form.ShowInTaskbar = false;
			form.StartPosition = FormStartPosition.CenterParent;
			form.ClientSize = new Size(width, height);
		}

		/// <summary>Adds a label at the row and the field beside it; returns the label.</summary>
		public static Label AddRow(Form form, int row, string label, Control field, string name)
		{
			Label l = new Label { Text = label, AutoSize = true, Location = new Point(12, 15 + row * RowHeight) };
			field.Name = name;
			field.Location = new Point(FieldLeft, 12 + row * RowHeight);
			field.Width = form.ClientSize.Width - FieldLeft - 12;
			form.Controls.Add(l);
			form.Controls.Add(field);
			return l;
		}

		/// <summary>Adds a labelled text box holding the given text.</summary>
		public static TextBox AddText(Form form, int row, string label, string name, string text)
		{
			TextBox box = new TextBox { Text = text ?? "" };
			AddRow(form, row, label, box, name);
			return box;
		}

		/// <summary>Adds a labelled combo box with the given items.</summary>
		public static ComboBox AddCombo(Form form, int row, string label, string name, ComboBoxStyle style, params string[] items)
		{
			ComboBox box = new ComboBox { DropDownStyle = style };
			box.Items.AddRange(items);
			AddRow(form, row, label, box, name);
			return box;
		}

		/// <summary>
		/// Adds button_ok and button_cancel at the bottom right. OK runs onOk, which sets
		/// DialogResult.OK to accept; without onOk, OK accepts at once.
		/// </summary>
		public static void AddButtons(Form form, EventHandler onOk)
		{
			int y = form.ClientSize.Height - 35;
			Button ok = new Button { Name = "button_ok", Text = "OK", Location = new Point(form.ClientSize.Width - 174, y), Width = 75 };
			Button cancel = new Button { Name = "button_cancel", Text = "Cancel", Location = new Point(form.ClientSize.Width - 87, y), Width = 75 };
			if (onOk != null)
				ok.Click += onOk;
			else
				ok.DialogResult = DialogResult.OK;
			cancel.DialogResult = DialogResult.Cancel;
			form.Controls.Add(ok);
			form.Controls.Add(cancel);
			form.AcceptButton = ok;
			form.CancelButton = cancel;
		}

		/// <summary>True when the text is a whole number from 1 up.</summary>
		public static bool IsPositive(string text)
		{
			int v;
			return int.TryParse(text, out v) && v > 0;
		}
	}
}
