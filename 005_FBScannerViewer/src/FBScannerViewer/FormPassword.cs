/*
 * A fixed-size modal dialog with a masked text box and OK and Cancel buttons, used to read or
 * preset a monitor password and derive its hash.
 */
using System.Windows.Forms;
using FBScannerPublic;

namespace FBScannerViewer
{
	/// <summary>Asks for the monitor password of a protected server.</summary>
	public class FormPassword : Form
	{
		private TextBox textBoxPassword = new TextBox();

		public FormPassword()
		{
			Text = "Password";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			// One chained assignment sets all three properties to false.
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new System.Drawing.Size(292, 92);
			Label o_Label = new Label { Text = "Monitor password:", Location = new System.Drawing.Point(12, 9), AutoSize = true };
			textBoxPassword.PasswordChar = '*';
			textBoxPassword.SetBounds(12, 30, 268, 20);
			Button o_Ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			o_Ok.SetBounds(124, 60, 75, 23);
			Button o_Cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			o_Cancel.SetBounds(205, 60, 75, 23);
			Controls.AddRange(new Control[] { o_Label, textBoxPassword, o_Ok, o_Cancel });
			// Enter presses OK and Escape presses Cancel; each closes the dialog with its
			// DialogResult.
			AcceptButton = o_Ok;
			CancelButton = o_Cancel;
		}

		public string sPassword
		{
			get { return textBoxPassword.Text; }
			set { textBoxPassword.Text = value; }
		}

		/// <summary>The hash the server compares (as ViewerClientObj makes it from a password).</summary>
		public string sPasswordHash
		{
			// Recomputed from the current text on every read, so it follows any later change to
			// sPassword.
			get { return MyHelper.Bytes2String(HDW.Hash(MyHelper.GetBytesWithSize(textBoxPassword.Text))); }
		}
	}
}
