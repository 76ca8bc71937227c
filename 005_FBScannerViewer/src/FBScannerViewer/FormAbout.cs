/*
 * Builds a fixed-size dialog in code that shows the assembly version and, when the monitor has a
 * client, that client's trial and licence fields; it keeps no state once built.
 */
using System.Windows.Forms;

namespace FBScannerViewer
{
	/// <summary>The program's version and the licence dates the connected server reports.</summary>
	public class FormAbout : Form
	{
		public FormAbout(FormMonitor o_FormMonitor)
		{
			Text = "About";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new System.Drawing.Size(320, 150);
			string s_ = "FBScanner Viewer\nVersion " + typeof(FormAbout).Assembly.GetName().Version + "\n\n";
			ViewerManagerInstant o_VM = o_FormMonitor.oMonitorClient;
			// Without a monitor client, only the name and version lines appear.
			if (o_VM != null)
				s_ += "Trial to\t\t" + o_VM.iTrialTo + "\nLicensed from\t" + o_VM.iLicensedFrom + "\nLicensed to\t" + o_VM.iLicensedTo;
			Label labelInfo = new Label { Name = "labelInfo", Text = s_, Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(296, 96) };
			Button o_Ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			o_Ok.SetBounds(233, 115, 75, 23);
			Controls.AddRange(new Control[] { labelInfo, o_Ok });
			// One button serves as both accept and cancel, so Enter and Esc both press OK.
			AcceptButton = CancelButton = o_Ok;
		}
	}
}
