/*
 * Builds a fixed dialog that shows a name and the assembly's version, with one OK button that
 * closes it. The name is taken from the product attribute, else the title attribute, else the
 * assembly's simple name.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace RemoteAccess
{
	/// <summary>
	/// The about box: the product name and the assembly version.
	/// </summary>
	public class AboutBox : Form
	{
		public AboutBox()
		{
			Assembly asm = typeof(AboutBox).Assembly;
			AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyProductAttribute));
			AssemblyTitleAttribute title = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyTitleAttribute));
			// An attribute that is absent or has empty text is skipped, so an assembly with only a
			// title shows that title.
			string name = product != null && product.Product.Length > 0 ? product.Product
				: title != null && title.Title.Length > 0 ? title.Title : asm.GetName().Name;

			DialogLayout.Setup(this, "About " + name, 300, 110);
			StartPosition = FormStartPosition.CenterScreen;
			Controls.Add(new Label { Name = "label_product", Text = name, AutoSize = true, Location = new Point(12, 15) });
			Controls.Add(new Label { Name = "label_version", Text = "Version " + asm.GetName().Version, AutoSize = true, Location = new Point(12, 40) });
			Button ok = new Button { Name = "button_ok", Text = "OK", Location = new Point(213, 75), Width = 75 };
			ok.Click += (s, e) => Close();
			Controls.Add(ok);
			// OK is both the accept and the cancel button, so Enter and Esc also close the box.
			AcceptButton = ok;
			CancelButton = ok;
		}
	}
}
