/*
 * Turns each .cfg file in the Plugins folder under the program's path into an action that launches
 * an external program for a selected client connection. FBScannerPlugins.Load scans that folder
 * and creates one FBScannerPlugin per file, and each plugin loads its settings through
 * FBScannerPluginCFG. Plugins are listed and invoked by display name. Click finds the first plugin
 * whose name matches, substitutes %-placeholders from the connection data into the configured
 * command and starts it as a process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace FBScannerViewer
{
    public class FBScannerPlugin
    {
        /// <summary>
        /// Holds the settings from the plugin's .cfg file; it is created in the constructor but
        /// only read from the file when Load runs.
        /// </summary>
        FBScannerPluginCFG m_oCFG;
        string m_sName = "";
        string m_sPathName = "";
        /// <summary>
        /// This is the Plugins folder, which Click uses as the working directory when none is
        /// configured.
        /// </summary>
        string m_sPath = "";

        public FBScannerPlugin(string s_Name, string s_PathName, string s_Path)
        {
            m_sName = s_Name;
            m_sPathName = s_PathName;
            m_sPath = s_Path;
            m_oCFG = new FBScannerPluginCFG(s_PathName);
        }

        /// <summary>
        /// Название плагина.
        /// </summary>
        public string sName
        {
            // A non-empty configured title takes priority, and the file-name stem is used only as
            // a fallback.
            get 
            {
                if (m_oCFG != null)
                {
                    if (m_oCFG.sTitle.Length > 0)
                    {
                        return m_oCFG.sTitle;
                    }
                }
                return m_sName;
            }
        }

        public void Load()
        {
            m_oCFG.LoadCFG();
        }

        public string ReplaceParam(FBScannerPublic.YaClientData_Con o_CD,string s_)
        {
            string s_res = s_;
            s_res = s_res.Replace("%Client_IP", o_CD.sClient_IP);
            s_res = s_res.Replace("%Client_Name", o_CD.sClient_Name);
            s_res = s_res.Replace("%Database", o_CD.sDatabase);
            s_res = s_res.Replace("%DataBase", o_CD.sDatabase);
            s_res = s_res.Replace("%DBUser", o_CD.sDBUser);
            s_res = s_res.Replace("%DBRole", o_CD.sDBRole);
            s_res = s_res.Replace("%CustomName", o_CD.sCustomName);
            s_res = s_res.Replace("%Tag", o_CD.sCustomName);
            s_res = s_res.Replace("%SubnetName", o_CD.sSubnetName);
            s_res = s_res.Replace("%PID", o_CD.iPID.ToString());
            s_res = s_res.Replace("%ID", o_CD.iID.ToString());
            return s_res;
        }

        public void Click(FBScannerPublic.YaClientData_Con o_CD)
        {
            string s_Title = ReplaceParam(o_CD, m_oCFG.sTitle);
            string s_Program = ReplaceParam(o_CD, m_oCFG.sProgram);
            string s_Arguments = ReplaceParam(o_CD, m_oCFG.sArguments);
            string s_WorkingDirectory = ReplaceParam(o_CD, m_oCFG.sWorkingDirectory);
            // When the working directory is empty after substitution, the plugin's folder is used
            // instead.
            if (s_WorkingDirectory.Length == 0)
            {
                s_WorkingDirectory = m_sPath;
            }
            // Launch failures are not rethrown; a message box shows the error together with the
            // expanded title, program, arguments and working directory.
            try
            {
                System.Diagnostics.ProcessStartInfo o_PSI = new System.Diagnostics.ProcessStartInfo(s_Program, s_Arguments);
                o_PSI.WorkingDirectory = s_WorkingDirectory;
                System.Diagnostics.Process.Start(o_PSI);
            }

            catch (Exception e)
            {
                MessageBox.Show(e.Message.ToString() 
                    + "\n\nTitle\t\t\t" + s_Title
                    + "\nsProgram\t\t\t" + s_Program
                    + "\nArguments\t\t" + s_Arguments
                    + "\nWorkingDirectory\t\t" + s_WorkingDirectory
                    + "", "Firebird Scanner Viewer");
            }
        }
    }

    public class FBScannerPlugins
    {
        List<FBScannerPlugin> m_lo = new List<FBScannerPlugin>();

        /// <summary>
        /// Список названий плагинов.
        /// </summary>
        public List<string> lsPlugins
        {
            // A new list is built on every access, in the order the plugins were loaded.
            get
            {
                List<string> _lo = new List<string>();
                foreach (FBScannerPlugin o_ in m_lo)
                {
                    _lo.Add(o_.sName);
                }
                return _lo;
            }
        }


        public void Load()
        {
            // Plugins are looked up only in the Plugins subfolder of the program's current path;
            // when that folder does not exist, no plugin is loaded.
            string s_PluginsPath = FBScannerPublic.MyHelper.sCurrentPath + @"\Plugins";
            DirectoryInfo o_DirectoryInfo = new DirectoryInfo(s_PluginsPath);
            if (!(o_DirectoryInfo.Exists))
            {
                return;
            }

            FileSystemInfo[] o_files = o_DirectoryInfo.GetFileSystemInfos("*.cfg");
            if (o_files != null)
            {
                string s_;
                int i_;
                foreach (FileSystemInfo FRow in o_files)
                {
                    if (FRow is FileInfo)
                    {
                        // The upper-case copy makes the ".cfg" search case-insensitive, while the
                        // substring is cut from the original name so its case is kept; for
                        // example, "Ping.CFG" gives "Ping". A name that starts with ".cfg" keeps
                        // its full name.
                        s_ = FRow.Name.ToUpper();
                        i_ = s_.IndexOf(".CFG");
                        if (i_ > 0)
                        {
                            s_ = FRow.Name.Substring(0, i_);
                        }
                        else
                        {
                            s_ = FRow.Name;
                        }

                        LoadPlugin(s_, FRow.FullName, s_PluginsPath);
                    }

                }

            }
        }

        void LoadPlugin(string s_Name, string s_PathName, string s_Path)
        {
            FBScannerPlugin o_FBScannerPlugin = new FBScannerPlugin(s_Name, s_PathName, s_Path);
            // Each plugin's config is loaded before the plugin is added, so lsPlugins shows the
            // configured titles.
            o_FBScannerPlugin.Load();
            m_lo.Add(o_FBScannerPlugin);
        }


        public void Click(string s_PluginName, FBScannerPublic.YaClientData_Con o_CD)
        {
            // Only the first plugin with a matching name runs, and an unknown name does nothing.
            foreach (FBScannerPlugin o_ in m_lo)
            {
                if (o_.sName == s_PluginName)
                {
                    o_.Click(o_CD);
                    break;
                }
            }
        }


    }

}
