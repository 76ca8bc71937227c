/*
 * Records the executable's folder for shared helpers, turns on visual styles, then runs the
 * monitor form.
 */
using System;
using System.Windows.Forms;

namespace FBScannerViewer
{
	public static class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			FBScannerPublic.MyHelper.sCurrentPath = Application.StartupPath;
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(defaultValue: false);
			Application.Run(new FormMonitor());
		}
	}
}
