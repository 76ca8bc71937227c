/*
 * Holds one plugin's launch settings, which default to pinging the client IP. It overrides the
 * per-line handler so that a line beginning with TITLE, PROGRAM, ARGUMENTS or WORKINGDIRECTORY, in
 * any letter case, sets the matching value.
 */
using System;

namespace FBScannerViewer
{
    public class FBScannerPluginCFG : FBScannerPublic.YaCFGLoader
    {
        string m_sTitle = "TEST - Ping";
        string m_sProgram = "ping.exe";
        string m_sArguments = "%Client_IP";
        string m_sWorkingDirectory = "";


        public FBScannerPluginCFG(string s_FileNameCFG)
            : base(s_FileNameCFG)
        {
        }

        public string sTitle { get { return m_sTitle; } }
        public string sProgram { get { return m_sProgram; } }
        public string sArguments { get { return m_sArguments; } }
        public string sWorkingDirectory { get { return m_sWorkingDirectory; } }

        public override void LoadCFG_Line(string s_)
        {

            // A key is recognised only at position 0, so leading spaces prevent a match; any line
            // not matched here goes to the base handler.
            if (s_.ToUpper().IndexOf("TITLE") == 0) { m_sTitle = LoadCFG_Line_GetValue(s_); return; }
            if (s_.ToUpper().IndexOf("PROGRAM") == 0) { m_sProgram = LoadCFG_Line_GetValue(s_); return; }
            if (s_.ToUpper().IndexOf("ARGUMENTS") == 0) { m_sArguments = LoadCFG_Line_GetValue(s_); return; }
            if (s_.ToUpper().IndexOf("WORKINGDIRECTORY") == 0) { m_sWorkingDirectory = LoadCFG_Line_GetValue(s_); return; }

            base.LoadCFG_Line(s_);
        }


    }
}
