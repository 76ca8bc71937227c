/*
 * Runs setup hooks for the installer. When the install commits, it finds the install folder and
 * shows the configuration form, unless a config file already exists and CheckReinstall returns
 * true. After uninstall it calls CSInstalledServer.RestoreOldStartup. All the other handlers are
 * empty.
 */
using System;

using System.ComponentModel;
using System.Configuration.Install;
using System.Windows.Forms;

namespace FBScannerCFG
{
    [RunInstaller(true)]
    public class MyInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.Container components;
        public MyInstaller()
        {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.AfterUninstall += new System.Configuration.Install.InstallEventHandler(this.MyInstaller_AfterUninstall);
            this.BeforeUninstall += new System.Configuration.Install.InstallEventHandler(this.MyInstaller_BeforeUninstall);
            this.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.MyInstaller_AfterInstall);
            this.BeforeInstall += new System.Configuration.Install.InstallEventHandler(this.MyInstaller_BeforeInstall);
            this.Committing += new System.Configuration.Install.InstallEventHandler(this.MyInstaller_Committing);
            this.BeforeRollback += new System.Configuration.Install.InstallEventHandler(this.MyInstaller_BeforeRollback);
            this.AfterRollback += new System.Configuration.Install.InstallEventHandler(this.MyInstaller_AfterRollback);
        }

        private void MyInstaller_Committing(object sender, InstallEventArgs e)
        {
            // Removes the executable name from the assembly path to get the folder, so
            // "C:\App\FBScannerCFG.exe" becomes "C:\App\".
            string sCurrentPatch = Context.Parameters["assemblypath"].Replace("FBScannerCFG.exe", "");
            Form1.m_sInstallFilePath = sCurrentPatch;
            // MyHelper.sCurrentPath is given the same folder.
            FBScannerPublic.MyHelper.sCurrentPath = Form1.m_sInstallFilePath;
            if (Form1.FileCFGExist())
            {
                // If a config file exists and this check returns true, the form is skipped.
                if (CSInstalledServer.CheckReinstall())
                    return;
            }

            Form1.TestEvGen();
            Form1 m_oForm1 = new Form1();

            // Application.Run blocks the commit step until the form is closed.
            Application.Run(m_oForm1);
        }
        private void MyInstaller_AfterInstall(object sender, InstallEventArgs e) { }
        private void MyInstaller_BeforeRollback(object sender, InstallEventArgs e) { }
        private void MyInstaller_AfterRollback(object sender, InstallEventArgs e) { }
        private void MyInstaller_AfterUninstall(object sender, InstallEventArgs e) { CSInstalledServer.RestoreOldStartup(); }
        private void MyInstaller_BeforeInstall(object sender, InstallEventArgs e) { }
        private void MyInstaller_BeforeUninstall(object sender, InstallEventArgs e) { }

    }


}
