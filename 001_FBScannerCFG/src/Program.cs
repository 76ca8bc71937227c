using System;

namespace FBScannerCFG
{
    static class Program
    {
        /// <summary>
        /// Sets what Form1.Run and the install hooks expect: the command line and the folder of
        /// this exe (with its trailing separator) as install path and current path, as
        /// MyInstaller_Committing does.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Form1.m_asCommandLineParams = args;
            Form1.m_sInstallFilePath = typeof(Form1).Assembly.Location.Replace("FBScannerCFG.exe", "");
            FBScannerPublic.MyHelper.sCurrentPath = Form1.m_sInstallFilePath;
            Form1.Run();
        }
    }
}
