/*
 * Holds, loads and saves the scanner service's settings: the database server address and ports,
 * the client and monitor listeners, the server version and process name, the log settings, the
 * default client flags, the auto-priority rules and the encrypted access passwords. LoadCFG resets
 * the password defaults and then calls the base YaCFGLoader load; LoadCFG_Line handles one line at
 * a time by matching the upper-cased line against fixed key prefixes. SaveCFG_ToString writes the
 * same keys back as text, and SaveCFG writes that text to sFileNameCFG. Several boolean options
 * share the bit mask m_iServerStyle. DetectServerType and its helpers work out a server type
 * constant from an executable's version resource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

namespace FBScannerPublic
{
    /// <summary>
    /// Load cfg
    /// </summary>
    /// 
    public class YaServerCFG : YaCFGLoader
    {
        /// <summary>
        /// Fallback for LATEST_QUERYES_MAX_MEM when a loaded value is above 2048; it also matches
        /// the field's initial value.
        /// </summary>
        public const long iLatestQueryes_MaxMem_Default = 500;

        /// <summary>
        /// Server type codes, used as indexes into asServerType and asServerTypeTitle, so their
        /// order must match those arrays; UNKNOWN (0) is also what DetectServerType returns when
        /// nothing matches.
        /// </summary>
        public const int UNKNOWN = 0;

        public const int YAFFIL = 1;

        public const int FIREBIRD10 = 2;
        public const int FIREBIRD15 = 3;
        public const int FIREBIRD20 = 4;
        public const int FIREBIRD21 = 5;
        public const int FIREBIRD25 = 6;

        public const int INTERBASE40 = 7;

        /// <summary>
        /// Highest valid server type index; the name arrays have SERVERTYPE_MAX + 1 entries, so
        /// index 7 is their last slot.
        /// </summary>
        public const int SERVERTYPE_MAX = 7;

        public static string sDefaultCFGName = "FBScannerSVC.cfg";

        public static string sOLEDB_LogConnectionString_Default
                    = "Provider=LCPI.IBProvider.2;Password=masterkey;Persist Security Info=True;User ID=SYSDBA;Data Source=FBScanner_Log;Location=127.0.0.1/3053:s:\\sql_data\\FBScanner_Log.ib;Extended Properties=\"user=SYSDBA\";ctype=\"\";dialect=3;auto_commit=True;free_threading=False;truncate_char=False;support_odbc_query=True;unicode_mode=False;unicode_stmt=False;std_exec_sp=False;force_param_describe=False;named_param_prefix=:;exec_sp_named_param=False;auto_commit_ddl=2";

        public int iDebug_TCPDumpPerConnect
        {
            get { return m_iDebug_TCPDumpPerConnect; }
            set { m_iDebug_TCPDumpPerConnect = value; }
        }
        public bool bDebug_TCPDumpSaveAll
        {
            get { return m_bDebug_TCPDumpSaveAll; }
            set { m_bDebug_TCPDumpSaveAll = value; }
        }
        public long iDebugMemoryLeak_Trace
        {
            get { return m_iDebugMemoryLeak_Trace; }
            set { m_iDebugMemoryLeak_Trace = value; }
        }
        public long iLatestQueryes_MaxMem
        {
            get { return m_iLatestQueryes_MaxMem; }
            set { m_iLatestQueryes_MaxMem = value; }
        }
        public long iRefreshTime
        {
            get { return m_iRefreshTime; }
            set { m_iRefreshTime = value; }
        }
        public long iClientTimeout
        {
            get { return m_iClientTimeout; }
            set { m_iClientTimeout = value; }
        }

        /// <summary>
        /// Bit mask of default client options; bit 1 is read through
        /// bClientFlagsDefault_ExtractPlans and bit 2 through bClientFlagsDefault_ExtractTags, and
        /// the whole value is saved and loaded as CLIENT_FLAGS_DEFAULT.
        /// </summary>
        public long iClientFlagsDefault
        {
            get { return m_iClientFlagsDefault; }
            set { m_iClientFlagsDefault = value; }
        }

        /// <summary>
        /// Reads or sets only bit 1 of iClientFlagsDefault and leaves the other bits as they are;
        /// for example, with flags 3, setting it false gives 2.
        /// </summary>
        public bool bClientFlagsDefault_ExtractPlans
        {
            get { return 0 != (iClientFlagsDefault & ((long)1)); }
            set
            {
                if (value)
                    iClientFlagsDefault |= 1;
                else
                    iClientFlagsDefault &= ~((long)1);
            }
        }

        /// <summary>
        /// Reads or sets only bit 2 of iClientFlagsDefault; for example, with flags 1, setting it
        /// true gives 3.
        /// </summary>
        public bool bClientFlagsDefault_ExtractTags
        {
            get { return 0 != (iClientFlagsDefault & ((long)2)); }
            set
            {
                if (value)
                    iClientFlagsDefault |= 2;
                else
                    iClientFlagsDefault &= ~((long)2);
            }
        }


        #region Fields
        /// <summary>
        /// Bit mask behind several boolean properties: 0x04 is set when the server is not classic,
        /// 0x08 parser, 0x10 remote, 0x20 profiler, 0x40 profiler data collection. The initial 0
        /// therefore means classic, not remote, with everything else off.
        /// </summary>
        private int m_iServerStyle = 0;

        private bool m_bTraceIn = false;
        private bool m_bTraceOut = false;
        private bool m_bParserEnable = false;
        private long m_iClientFlagsDefault = 0;
        private long m_iClientTimeout = 0;
        private int m_iDebug_TCPDumpPerConnect = 0;
        private bool m_bDebug_TCPDumpSaveAll = false;
        private long m_iDebugMemoryLeak_Trace = 0;
        /// <summary>
        /// Set when a TAGS_ENABLE line turns tags on; it lets a CLIENT_FLAGS_DEFAULT line keep bit
        /// 2 even though that line replaces the whole flag value.
        /// </summary>
        private bool bTag_BackCapability = false;

        /// <summary>
        /// Passwords held in encrypted form; the sPSW_* properties convert these bytes to and from
        /// strings, and the sPSW_Decrypted_* properties encrypt and decrypt them.
        /// </summary>
        private byte[] m_abPSW_Admin = null;
        private byte[] m_abPSW_RO = null;
        /// <summary>
        /// Hashes of the decrypted passwords, filled lazily by abPSW_Hash_Admin and abPSW_Hash_RO
        /// and used by CheckPasswordHash.
        /// </summary>
        private byte[] m_abPSW_Hash_Admin = null;
        private byte[] m_abPSW_Hash_RO = null;

        /// <summary>
        /// Viewer refresh time; a loaded VIEWER_REFRESH_TIME below 300 is raised to 300.
        /// </summary>
        private long m_iRefreshTime = 550;
        /// <summary>
        /// Limit for LATEST_QUERYES_MAX_MEM; a loaded value above 32 * 64 = 2048 falls back to
        /// iLatestQueryes_MaxMem_Default.
        /// </summary>
        private long m_iLatestQueryes_MaxMem = 500;
        #endregion

        public YaServerCFG()
            : base(sDefaultCFGName)
        {
        }

        /// <summary>
        /// Creates a configuration with the default file name, optionally placed in a directory,
        /// then loads it. The path is joined by plain concatenation, so it must end with a
        /// separator: "C:\svc\" gives "C:\svc\FBScannerSVC.cfg", while "C:\svc" gives
        /// "C:\svcFBScannerSVC.cfg".
        /// </summary>
        public static YaServerCFG MakeAndLoadCFG(string s_Path)
        {
            YaServerCFG oCFG = new YaServerCFG();

            // An empty path keeps the bare default file name.
            if (s_Path.Length > 0)
                oCFG.sFileNameCFG = s_Path + oCFG.sFileNameCFG;

            oCFG.LoadCFG();
            return oCFG;
        }

        public static string SaveCFG_ParamName_Grow(string s_Param)
        {
            return MyHelper.SaveCFG_ParamName_Grow(s_Param);
        }

        /// <summary>
        /// Builds the configuration text using the same keys LoadCFG_Line reads, one "name value"
        /// pair per line separated by CRLF, with blank lines between groups. Optional keys are
        /// written only when they differ from their off state. TAGS_ENABLE, CPU_AFFINITY and
        /// CODEPAGE are read by LoadCFG_Line but are not written here, so a saved file does not
        /// carry them.
        /// </summary>
        public string SaveCFG_ToString()
        {
            string s_To;
            string s_cfg = "";

            // Any exception is logged through MyError and is not rethrown; the text built up to
            // that point is still returned.
            try
            {
                // The trace switches are written as bare names because LoadCFG_Line only tests
                // whether the key is present.
                if (bTraceIn)
                    s_cfg += "MOA_TRACE_IN\r\n";

                if (bTraceOut)
                    s_cfg += "MOA_TRACE_OUT\r\n";

                if (0 < MyHelper.iTraceShort)
                    s_cfg += SaveCFG_ParamName_Grow("MOA_TRACE_SHORT") + MyHelper.iTraceShort + "\r\n";

                // Adds a blank separator line only when at least one trace line was written above.
                if (bTraceIn || bTraceOut || 0 < MyHelper.iTraceShort)
                    s_cfg += "\r\n";

                // The bit-backed flags are written as "1" or "0", which the boolean parsing in
                // LoadCFG_Line accepts.
                s_cfg += SaveCFG_ParamName_Grow("IS_CLASSIC") + (bIsClassic ? "1" : "0") + "\r\n";
                s_cfg += SaveCFG_ParamName_Grow("IS_REMOTE") + (bIsRemote ? "1" : "0") + "\r\n";

                s_cfg += "\r\n";

                // Written as IB_SERVER; LoadCFG_Line accepts both IB_INTERFACE and IB_SERVER for
                // this field.
                s_cfg += SaveCFG_ParamName_Grow("IB_SERVER") + m_serverFb + "\r\n";
                s_cfg += SaveCFG_ParamName_Grow("IB_PORT") + m_portYa + "\r\n";

                s_cfg += SaveCFG_ParamName_Grow("CLIENT_INTERFACE") + m_serverClient + "\r\n";
                s_cfg += SaveCFG_ParamName_Grow("CLIENT_PORT") + m_portClient + "\r\n";

                s_cfg += SaveCFG_ParamName_Grow("MONITOR_INTERFACE") + m_serverMonitor + "\r\n";
                s_cfg += SaveCFG_ParamName_Grow("MONITOR_PORT") + m_portMonitor + "\r\n";

                s_cfg += "\r\n";

                // The server version is saved as its short code from asServerType, such as
                // "FB2.0"; on load it goes through the sServerType setter, which maps it back to
                // m_iServerType.
                s_cfg += SaveCFG_ParamName_Grow("CS_SERVER_VERSION") + m_sServerType + "\r\n";
                s_cfg += SaveCFG_ParamName_Grow("CS_SERVER_SERVICENAME") + m_sServiceName + "\r\n";
                s_cfg += SaveCFG_ParamName_Grow("CS_SERVER_PROCESS") + m_sServerProcess + "\r\n";

                s_cfg += "\r\n";
                s_cfg += SaveCFG_ParamName_Grow("PARSER_ENABLE") + (m_bParserEnable ? "1" : "0") + "\r\n";

                // PROFILER_ENABLE is written only when the profiler bit 0x20 is set.
                if (bProfilerEnable)
                    s_cfg += SaveCFG_ParamName_Grow("PROFILER_ENABLE") + "1" + "\r\n";

                s_cfg += "\r\n";
                s_cfg += SaveCFG_ParamName_Grow("CLIENT_DISCONNECT_TIMEOUT") + m_iClientTimeout + "\r\n";
                s_cfg += SaveCFG_ParamName_Grow("CLIENT_FLAGS_DEFAULT") + m_iClientFlagsDefault + "\r\n";

                s_cfg += "\r\n";
                s_cfg += SaveCFG_ParamName_Grow("VIEWER_REFRESH_TIME") + m_iRefreshTime + "\r\n";
                s_cfg += SaveCFG_ParamName_Grow("LATEST_QUERYES_MAX_MEM") + m_iLatestQueryes_MaxMem + "\r\n";

                // The debug keys are written only when they are non-zero or on, so a saved file
                // normally contains none of them.
                if (m_iDebug_TCPDumpPerConnect > 0)
                    s_cfg += SaveCFG_ParamName_Grow("DEBUG_TCP_DUMP_PER_CONNECT") + m_iDebug_TCPDumpPerConnect + "\r\n";

                if (m_bDebug_TCPDumpSaveAll)
                    s_cfg += SaveCFG_ParamName_Grow("DEBUG_TCP_DUMP_SAVE_ALL") + "ON" + "\r\n";

                if (m_iDebugMemoryLeak_Trace > 0)
                    s_cfg += SaveCFG_ParamName_Grow("DEBUG_MEMORY_LEAK_TRACE") + m_iDebugMemoryLeak_Trace + "\r\n";

                s_cfg += "\r\n";

                // The log settings object writes its own rows here.
                s_cfg += m_oLogSettings.CFGRows_Get() + "\r\n";

                s_cfg += "\r\n";

                // The stored encrypted bytes are written back as text through sPSW_Admin, so the
                // file never contains the plain password. The line is skipped when the text is
                // empty.
                s_To = sPSW_Admin;
                if (s_To.Length > 0)
                    s_cfg += SaveCFG_ParamName_Grow("PASSWORD_ADMIN") + s_To + "\r\n";

                s_To = sPSW_RO;
                if (s_To.Length > 0)
                    s_cfg += SaveCFG_ParamName_Grow("PASSWORD_READ_ONLY") + s_To + "\r\n";

                s_cfg += "\r\n";

                s_cfg += "\r\n";

                // Each auto-priority rule writes its own line, in list order.
                foreach (AutoPriorityItem oAPI in loAutoPriority)
                    s_cfg += oAPI.GetCFGLine() + "\r\n";

                s_cfg += "\r\n";
            }				
                catch (System.IO.IOException be)
                {
                    MyError.ErrorLog("IOException: " + be);
                }
                catch(Exception e)
                {
                    MyError.ErrorLog("Exception: " + e);
                }
            return s_cfg;
        }
        /// <summary>
        /// Writes SaveCFG_ToString to sFileNameCFG. FileMode.Create truncates an existing file, and
        /// FileShare.Read lets other readers open it while it is being written. Errors are logged
        /// and are not thrown to the caller.
        /// </summary>
        public void SaveCFG()
        {
            System.IO.FileStream hFile = null;
            System.IO.StreamWriter oWriter = null;

            try
            {
                hFile = new System.IO.FileStream(sFileNameCFG, System.IO.FileMode.Create,
                    System.IO.FileAccess.Write, System.IO.FileShare.Read);

                oWriter = new System.IO.StreamWriter(hFile);
                oWriter.Write(SaveCFG_ToString());
            }
			catch (System.IO.IOException be)
			{
				MyError.ErrorLog("IOException: " + be);
			}
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
            finally
            {
                // Closing the StreamWriter flushes the text and also closes the FileStream it
                // wraps.
                if (oWriter != null)
                    oWriter.Close();
            }
        }
        /// <summary>
        /// Sets the default admin password and an empty read-only password, both in encrypted form,
        /// before the base load, so a file without PASSWORD_ADMIN or PASSWORD_READ_ONLY keeps these
        /// defaults while a file that has them overrides them.
        /// </summary>
        public override void LoadCFG()
        {
            sPSW_Decrypted_Admin = "masterkey";
            sPSW_Decrypted_RO = "";

            base.LoadCFG();
        }
        /// <summary>
        /// Applies one configuration line. The upper-cased line must begin with a key; the first
        /// branch whose key is a prefix of the line wins, and a line that matches no key is
        /// ignored. Boolean keys test the value for false words first and true words second, so the
        /// later test wins: for example, "10" contains both "1" and "0" and gives true. A value
        /// that matches neither list leaves the setting unchanged.
        /// </summary>
        public override void LoadCFG_Line(string s_)
        {
            // The match is case-insensitive and anchored at index 0, so a key with any leading
            // character in front of it does not match.
            if (s_.ToUpper().IndexOf("IS_CLASSIC") == 0)
            {
                string s_To = LoadCFG_Line_GetValue(s_);
                // Substring tests, not exact matches: "0", "FALSE" or any value containing "NO"
                // clears the flag.
                if (s_To.ToUpper().IndexOf("FALSE") >= 0
                    || s_To.ToUpper().IndexOf("0") >= 0
                    || s_To.ToUpper().IndexOf("NO") >= 0)
                {
                    bIsClassic = false;
                }
                if (s_To.ToUpper().IndexOf("TRUE") >= 0
                    || s_To.ToUpper().IndexOf("1") >= 0
                    || s_To.ToUpper().IndexOf("YES") >= 0)
                {
                    bIsClassic = true;
                }
            }
            else if (s_.ToUpper().IndexOf("IS_REMOTE") == 0)
            {
                string s_To = LoadCFG_Line_GetValue(s_);
                if (s_To.ToUpper().IndexOf("FALSE") >= 0
                    || s_To.ToUpper().IndexOf("0") >= 0
                    || s_To.ToUpper().IndexOf("NO") >= 0)
                {
                    bIsRemote = false;
                }
                if (s_To.ToUpper().IndexOf("TRUE") >= 0
                    || s_To.ToUpper().IndexOf("1") >= 0
                    || s_To.ToUpper().IndexOf("YES") >= 0)
                {
                    bIsRemote = true;
                }
            }
            else if (s_.ToUpper().IndexOf("CPU_AFFINITY") == 0)
                iAffinity = LoadCFG_Line_GetValue_Int64(s_);

            else if (s_.ToUpper().IndexOf("PARSER_ENABLE") == 0)
            {
                // PARSER_ENABLE also accepts OFF and ON, and it goes through the bParserEnable
                // setter so that bit 0x08 of m_iServerStyle stays in step with the field.
                string s_To = LoadCFG_Line_GetValue(s_);
                if (s_To.ToUpper().IndexOf("FALSE") >= 0
                    || s_To.ToUpper().IndexOf("0") >= 0
                    || s_To.ToUpper().IndexOf("NO") >= 0
                    || s_To.ToUpper().IndexOf("OFF") >= 0)
                {
                    bParserEnable = false;
                }
                if (s_To.ToUpper().IndexOf("TRUE") >= 0
                    || s_To.ToUpper().IndexOf("1") >= 0
                    || s_To.ToUpper().IndexOf("YES") >= 0
                    || s_To.ToUpper().IndexOf("ON") >= 0)
                {
                    bParserEnable = true;
                }
            }
            else if (s_.ToUpper().IndexOf("TAGS_ENABLE") == 0)
            {
                // TAGS_ENABLE can only turn tags on; it sets both the back-capability marker and
                // bit 2 of the default client flags.
                string s_To = LoadCFG_Line_GetValue(s_);
                if (s_To.ToUpper().IndexOf("TRUE") >= 0
                    || s_To.ToUpper().IndexOf("1") >= 0
                    || s_To.ToUpper().IndexOf("YES") >= 0
                    || s_To.ToUpper().IndexOf("ON") >= 0)
                {
                    bTag_BackCapability = true;
                    bClientFlagsDefault_ExtractTags = true;
                }
            }
            else if (s_.ToUpper().IndexOf("PROFILER_ENABLE") == 0)
                bProfilerEnable = false;

            else if (s_.ToUpper().IndexOf("MOA_TRACE_SHORT") == 0)
                MyHelper.iTraceShort = LoadCFG_Line_GetValue_Int32(s_);

            else if (s_.ToUpper().IndexOf("MOA_TRACE_IN") == 0)
                m_bTraceIn = true;

            else if (s_.ToUpper().IndexOf("MOA_TRACE_OUT") == 0)
                m_bTraceOut = true;

            else if (s_.ToUpper().IndexOf("CODEPAGE") == 0)
                MyHelper.iCodePage = LoadCFG_Line_GetValue_Int32(s_);

            else if (s_.ToUpper().IndexOf("IB_INTERFACE") == 0)
                m_serverFb = LoadCFG_Line_GetValue(s_);
                
            else if (s_.ToUpper().IndexOf("IB_SERVER") == 0)
                m_serverFb = LoadCFG_Line_GetValue(s_);

            else if (s_.ToUpper().IndexOf("IB_PORT") == 0)
                m_portYa = LoadCFG_Line_GetValue_Int32(s_);
                
            else if (s_.ToUpper().IndexOf("MONITOR_INTERFACE") == 0)
                m_serverMonitor = LoadCFG_Line_GetValue(s_);
                
            else if (s_.ToUpper().IndexOf("MONITOR_PORT") == 0)
                m_portMonitor = LoadCFG_Line_GetValue_Int32(s_);
                
            else if (s_.ToUpper().IndexOf("CLIENT_INTERFACE") == 0)
                m_serverClient  = LoadCFG_Line_GetValue(s_);
                
            else if (s_.ToUpper().IndexOf("CLIENT_PORT") == 0)
                m_portClient = LoadCFG_Line_GetValue_Int32(s_);

            else if (s_.ToUpper().IndexOf("CS_SERVER_PROCESS") == 0)
            m_sServerProcess  = LoadCFG_Line_GetValue(s_);

            else if (s_.ToUpper().IndexOf("CS_SERVER_VERSION") == 0)
                sServerType = LoadCFG_Line_GetValue(s_);

            else if (s_.ToUpper().IndexOf("CS_SERVER_SERVICENAME") == 0)
                m_sServiceName = LoadCFG_Line_GetValue(s_);

            else if (s_.ToUpper().IndexOf("LOGS_TYPE") == 0)
            {
                // The type is saved by its name (sLogType); a name no type has leaves it disabled.
                string s_LogType = LoadCFG_Line_GetValue(s_).ToUpper();
                // Each pass assigns iLogType through the log settings, then reads back that type's
                // name in sLogType and stops on a match with the upper-cased value. With no match,
                // the loop ends with iLogType equal to TYPE_MIN.
                for (iLogType = YaClientData_LogSettings.TYPE_MAX; iLogType > YaClientData_LogSettings.TYPE_MIN; iLogType--)
                    if (sLogType == s_LogType) break;
            }

            else if (s_.ToUpper().IndexOf("LOGS_PATH") == 0)
                sLogsFilePath = LoadCFG_Line_GetValue(s_);

            else if (s_.ToUpper().IndexOf("LOGS_OLEDB_CONNECTIONSTRING") == 0)
                sOLEDB_ConnectionString = LoadCFG_Line_GetValue(s_);

            else if (s_.ToUpper().IndexOf("LOGS_ODBC_CONNECTIONSTRING") == 0)
                sODBC_ConnectionString = LoadCFG_Line_GetValue(s_);

            else if (s_.ToUpper().IndexOf("LOGS_NATIVE_CONNECTIONSTRING") == 0)
                sNative_ConnectionString = LoadCFG_Line_GetValue(s_);

            else if (s_.ToUpper().IndexOf("LOGS_FILE_PATH") == 0)
                sLogsFilePath = LoadCFG_Line_GetValue(s_);

            else if (s_.ToUpper().IndexOf("PASSWORD_ADMIN") == 0)
                sPSW_Admin = LoadCFG_Line_GetValue(s_);

            else if (s_.ToUpper().IndexOf("PASSWORD_READ_ONLY") == 0)
                sPSW_RO = LoadCFG_Line_GetValue(s_);

            else if (s_.ToUpper().IndexOf("LOGS_NATIVE_TRANS_INFO_ENABLED") == 0) 
            {

                string s_To = LoadCFG_Line_GetValue(s_);
                if (s_To.ToUpper().IndexOf("FALSE") >= 0
                    || s_To.ToUpper().IndexOf("0") >= 0
                    || s_To.ToUpper().IndexOf("NO") >= 0
                    || s_To.ToUpper().IndexOf("OFF") >= 0) 
                {

                    bNative_TransInfo = false;
                }
                if (s_To.ToUpper().IndexOf("TRUE") >= 0
                    || s_To.ToUpper().IndexOf("1") >= 0
                    || s_To.ToUpper().IndexOf("YES") >= 0
                    || s_To.ToUpper().IndexOf("ON") >= 0) 
                {

                    bNative_TransInfo = true;
                }
            }

            else if (s_.ToUpper().IndexOf("LOGS_NATIVE_TRANS_INFO_USER") == 0)
                sNative_TransInfo_User = LoadCFG_Line_GetValue(s_);

            else if (s_.ToUpper().IndexOf("LOGS_NATIVE_TRANS_INFO_DLL") == 0)
                sNative_TransInfo_DLL = LoadCFG_Line_GetValue(s_);

            else if (s_.ToUpper().IndexOf("LOGS_NATIVE_TRANS_INFO_PASSWORD") == 0)
                sNative_TransInfo_Password = LoadCFG_Line_GetValue(s_);

            else if (s_.ToUpper().IndexOf("PRIORITY_ON_CLIENTNAME_") == 0)
            {
                // The priority level comes from the key suffix, for example
                // PRIORITY_ON_CLIENTNAME_HIGH, and the rule's match text comes from the line's
                // value. LOW, BELOWNORMAL, NORMAL, ABOVENORMAL and HIGH map to 6, 8, 10, 12 and
                // 14. An unknown suffix leaves -1, and the line then adds no rule. The same
                // pattern repeats for the client IP, database name and database user keys.
                string s_Tmp = s_.ToUpper().Substring("PRIORITY_ON_CLIENTNAME_".Length);
                int iPrior = -1;

                // None of the level words is a prefix of another, so at most one of these tests
                // matches; for example, "BELOWNORMAL" does not start with "LOW" or "NORMAL" and
                // gives 8.
                if (s_Tmp.IndexOf("LOW") == 0) iPrior = 6;
                if (s_Tmp.IndexOf("BELOWNORMAL") == 0) iPrior = 8;
                if (s_Tmp.IndexOf("NORMAL") == 0) iPrior = 10;
                if (s_Tmp.IndexOf("ABOVENORMAL") == 0) iPrior = 12;
                if (s_Tmp.IndexOf("HIGH") == 0) iPrior = 14;

                // Rules are only appended, so repeated keys add separate rules in file order.
                if (iPrior != -1)
                    loAutoPriority.Add(
                        new AutoPriorityItem(
                            AutoPriorityItem.AutoPriorityType.ClientName,
                            LoadCFG_Line_GetValue(s_),
                            YaClientData_Con.GetPriorityClass(iPrior))
                        );
            }
            else if (s_.ToUpper().IndexOf("PRIORITY_ON_CLIENTIP_") == 0)
            {
                string s_Tmp = s_.ToUpper().Substring("PRIORITY_ON_CLIENTIP_".Length);
                int iPrior = -1;

                if (s_Tmp.IndexOf("LOW") == 0) iPrior = 6;
                if (s_Tmp.IndexOf("BELOWNORMAL") == 0) iPrior = 8;
                if (s_Tmp.IndexOf("NORMAL") == 0) iPrior = 10;
                if (s_Tmp.IndexOf("ABOVENORMAL") == 0) iPrior = 12;
                if (s_Tmp.IndexOf("HIGH") == 0) iPrior = 14;

                if (iPrior != -1)
                    loAutoPriority.Add(
                        new AutoPriorityItem(
                            AutoPriorityItem.AutoPriorityType.ClientIP,
                            LoadCFG_Line_GetValue(s_),
                            YaClientData_Con.GetPriorityClass(iPrior))
                        );
            }			
            else if (s_.ToUpper().IndexOf("PRIORITY_CASE_SENSITIVE_ON_DBNAME_") == 0)
            {
                // This key is tested before PRIORITY_ON_DBNAME_; both prefixes are distinct, so
                // either can be matched first.
                string s_Tmp = s_.ToUpper().Substring("PRIORITY_CASE_SENSITIVE_ON_DBNAME_".Length);
                int iPrior = -1;

                if (s_Tmp.IndexOf("LOW") == 0) iPrior = 6;
                if (s_Tmp.IndexOf("BELOWNORMAL") == 0) iPrior = 8;
                if (s_Tmp.IndexOf("NORMAL") == 0) iPrior = 10;
                if (s_Tmp.IndexOf("ABOVENORMAL") == 0) iPrior = 12;
                if (s_Tmp.IndexOf("HIGH") == 0) iPrior = 14;

                if (iPrior != -1)
                    loAutoPriority.Add(
                        new AutoPriorityItem(
                            AutoPriorityItem.AutoPriorityType.DataBaseCaseSensitive,
                            LoadCFG_Line_GetValue(s_),
                            YaClientData_Con.GetPriorityClass(iPrior))
                        );
            }
            else if (s_.ToUpper().IndexOf("PRIORITY_ON_DBNAME_") == 0)
            {
                string s_Tmp = s_.ToUpper().Substring("PRIORITY_ON_DBNAME_".Length);
                int iPrior = -1;

                if (s_Tmp.IndexOf("LOW") == 0) iPrior = 6;
                if (s_Tmp.IndexOf("BELOWNORMAL") == 0) iPrior = 8;
                if (s_Tmp.IndexOf("NORMAL") == 0) iPrior = 10;
                if (s_Tmp.IndexOf("ABOVENORMAL") == 0) iPrior = 12;
                if (s_Tmp.IndexOf("HIGH") == 0) iPrior = 14;

                if (iPrior != -1)
                    loAutoPriority.Add(
                        new AutoPriorityItem(
                            AutoPriorityItem.AutoPriorityType.DataBase,
                            LoadCFG_Line_GetValue(s_),
                            YaClientData_Con.GetPriorityClass(iPrior))
                        );
            }
            else if (s_.ToUpper().IndexOf("PRIORITY_ON_DBUSER_") == 0)
            {
                string s_Tmp = s_.ToUpper().Substring("PRIORITY_ON_DBUSER_".Length);
                int iPrior = -1;

                if (s_Tmp.IndexOf("LOW") == 0) iPrior = 6;
                if (s_Tmp.IndexOf("BELOWNORMAL") == 0) iPrior = 8;
                if (s_Tmp.IndexOf("NORMAL") == 0) iPrior = 10;
                if (s_Tmp.IndexOf("ABOVENORMAL") == 0) iPrior = 12;
                if (s_Tmp.IndexOf("HIGH") == 0) iPrior = 14;

                if (iPrior != -1)
                    loAutoPriority.Add(
                        new AutoPriorityItem(
                            AutoPriorityItem.AutoPriorityType.DataBaseUser,
                            LoadCFG_Line_GetValue(s_),
                            YaClientData_Con.GetPriorityClass(iPrior))
                        );
            }
            else if (s_.ToUpper().IndexOf("CLIENT_DISCONNECT_TIMEOUT") == 0)
                m_iClientTimeout = LoadCFG_Line_GetValue_Int64(s_);

            else if (s_.ToUpper().IndexOf("CLIENT_FLAGS_DEFAULT") == 0)
            {
                // The loaded number replaces all the flag bits.
                m_iClientFlagsDefault = LoadCFG_Line_GetValue_Int64(s_);
                // This keeps a TAGS_ENABLE seen earlier in effect; for example, TAGS_ENABLE=1
                // followed by CLIENT_FLAGS_DEFAULT=1 gives 3. If TAGS_ENABLE comes later, its own
                // setter adds the bit, so both orders give the same result.
                if (bTag_BackCapability)
                    m_iClientFlagsDefault |= 2; // tags enabled by default
            }
            else if (s_.ToUpper().IndexOf("VIEWER_REFRESH_TIME") == 0)
            {
                // Values below 300, including zero and negative values, are raised to 300; for
                // example, 100 becomes 300 and 550 stays 550.
                m_iRefreshTime = LoadCFG_Line_GetValue_Int64(s_);
                if (m_iRefreshTime < 300)
                    m_iRefreshTime = 300;
            }
            else if (s_.ToUpper().IndexOf("LATEST_QUERYES_MAX_MEM") == 0)
            {
                // Values up to 2048 are kept as given; a larger value, such as 3000, falls back to
                // 500.
                m_iLatestQueryes_MaxMem = LoadCFG_Line_GetValue_Int64(s_);
                if (m_iLatestQueryes_MaxMem > 32 * 64)
                    m_iLatestQueryes_MaxMem = iLatestQueryes_MaxMem_Default;
            }
            else if (s_.ToUpper().IndexOf("DEBUG_TCP_DUMP_PER_CONNECT") == 0)
                m_iDebug_TCPDumpPerConnect = LoadCFG_Line_GetValue_Int32(s_);

            else if (s_.ToUpper().IndexOf("DEBUG_TCP_DUMP_SAVE_ALL") == 0)
            {
                string s_To = LoadCFG_Line_GetValue(s_);
                if (s_To.ToUpper().IndexOf("FALSE") >= 0
                    || s_To.ToUpper().IndexOf("0") >= 0
                    || s_To.ToUpper().IndexOf("NO") >= 0
                    || s_To.ToUpper().IndexOf("OFF") >= 0)
                {
                    m_bDebug_TCPDumpSaveAll = false;
                }
                if (s_To.ToUpper().IndexOf("TRUE") >= 0
                    || s_To.ToUpper().IndexOf("1") >= 0
                    || s_To.ToUpper().IndexOf("YES") >= 0
                    || s_To.ToUpper().IndexOf("ON") >= 0)
                {
                    m_bDebug_TCPDumpSaveAll = true;
                }
            }
            else if (s_.ToUpper().IndexOf("DEBUG_MEMORY_LEAK_TRACE") == 0)
                m_iDebugMemoryLeak_Trace = LoadCFG_Line_GetValue_Int64(s_);
        }

        #region Server Parameters
        /// <summary>
        /// Address and port of the database server, saved as IB_SERVER and IB_PORT.
        /// </summary>
        private string m_serverFb = "127.0.0.1";
        private int m_portYa = 3053;

        /// <summary>
        /// Addresses and ports for the monitor and client listeners, saved under the MONITOR_* and
        /// CLIENT_* keys.
        /// </summary>
        private string m_serverMonitor = "*";
        private int m_portMonitor = 30100;

        private string m_serverClient = "*";
        private int m_portClient = 3050;

        private string m_sServerProcess = "fb_int_server";
        private string m_sServiceName = "FirebirdServerDefaultInstance";
        /// <summary>
        /// Short version code; it must stay equal to asServerType[m_iServerType], and the defaults
        /// "FB2.0" and FIREBIRD20 agree.
        /// </summary>
        private string m_sServerType = "FB2.0";

        private long m_iAffinity = 1;

        /// <summary>
        /// Owns the log settings; the sLogs*, s*_ConnectionString, *TransInfo* and iLogType
        /// properties below read and write through this object.
        /// </summary>
        private YaClientData_LogSettings m_oLogSettings
            = new YaClientData_LogSettings(FBScannerLogServer.GEN_ID__Mem());

        public string serverFb { get { return m_serverFb; } set { m_serverFb = value; } }
        public int portYa { get { return m_portYa; } set { m_portYa = value; } }
        public string serverMonitor { get { return m_serverMonitor; } set { m_serverMonitor = value; } }
        public int portMonitor { get { return m_portMonitor; } set { m_portMonitor = value; } }
        public string serverClient { get { return m_serverClient; } set { m_serverClient = value; } }
        public int portClient { get { return m_portClient; } set { m_portClient = value; } }
        public string sServerProcess { get { return m_sServerProcess; } set { m_sServerProcess = value; } }
        public string sServiceName { get { return m_sServiceName; } set { m_sServiceName = value; } }
        /// <summary>
        /// Display titles, indexed by the server type constants in parallel with asServerType; each
        /// get builds a new array.
        /// </summary>
        public string[] asServerTypeTitle
        {
            get
            {
                return new string[] {
                    "Please select",
                    "Yaffil", 
                    "Firebird 1.0", 
                    "Firebird 1.5", 
                    "Firebird 2.0",
                    "Firebird 2.1",
                    "Firebird 2.5",
                    "InterBase",
                    };
            }
        }

        /// <summary>
        /// Short codes saved as CS_SERVER_VERSION; index 0 holds "ERROR", which the sServerType
        /// setter skips when searching.
        /// </summary>
        public string[] asServerType
        {
            get
            {
                return new string[] {
                    "ERROR",
                    "Ya", 
                    "FB1.0", 
                    "FB1.5", 
                    "FB2.0",
                    "FB2.1",
                    "FB2.5",
                    "IB4.0",
                    };
            }
        }

        /// <summary>
        /// Returns the short code for a type index, or an empty string when the index is outside
        /// 0..7.
        /// </summary>
        public string sServerVersion_OnIndex(int i_Index)
        {
            string[] as_Types = asServerType;

            if (i_Index < 0 || i_Index >= as_Types.Length)
                return "";

            return as_Types[i_Index];
        }

        /// <summary>
        /// Setting the code searches indexes 1 to 7 and updates m_iServerType on the first exact,
        /// case-sensitive match; an unknown code is stored as given but leaves m_iServerType
        /// unchanged. Unlike the iServerType setter, it does not recompute m_sServerProcess.
        /// </summary>
        public string sServerType
        {
            get { return m_sServerType; }
            set
            {
                m_sServerType = value;
                string[] as_Types = asServerType;
                for (int i = 1; i < as_Types.Length; i++)
                    if (as_Types[i] == m_sServerType)
                    { m_iServerType = i; break; }
            }
        }

        public string sLogsFilePath { get { return m_oLogSettings.sLogsFilePath; } set { m_oLogSettings.sLogsFilePath = value; } }
        public string sOLEDB_ConnectionString { get { return m_oLogSettings.sOLEDB_ConnectionString; } set { m_oLogSettings.sOLEDB_ConnectionString = value; } }
        public string sODBC_ConnectionString { get { return m_oLogSettings.sODBC_ConnectionString; } set { m_oLogSettings.sODBC_ConnectionString = value; } }
        public string sNative_ConnectionString { get { return m_oLogSettings.sNative_ConnectionString; } set { m_oLogSettings.sNative_ConnectionString = value; } }
        public string sNative_TransInfo_User { get { return m_oLogSettings.sNative_TransInfo_User; } set { m_oLogSettings.sNative_TransInfo_User = value; } }
        public string sNative_TransInfo_DLL { get { return m_oLogSettings.sNative_TransInfo_DLL; } set { m_oLogSettings.sNative_TransInfo_DLL = value; } }
        public string sNative_TransInfo_Password { get { return m_oLogSettings.sNative_TransInfo_Password; } set { m_oLogSettings.sNative_TransInfo_Password = value; } }
        public bool bNative_TransInfo { get { return m_oLogSettings.bNative_TransInfo; } set { m_oLogSettings.bNative_TransInfo = value; } }
        public YaClientData_LogSettings oLogSettings { get { return m_oLogSettings; } }

        public long iAffinity { get { return m_iAffinity; } set { m_iAffinity = value; } }

        public int iLogType { get { return m_oLogSettings.iLogType; } set { m_oLogSettings.iLogType = value; } }
        public string sLogType { get { return m_oLogSettings.sLogType; } }

        #region Server Style
        /// <summary>
        /// Inverted bit: classic means bit 0x04 is clear, so the initial style 0 reads as classic.
        /// </summary>
        public bool bIsClassic
        {
            get { return 0 == (m_iServerStyle & 0x4); }
            set
            {
                if (value) m_iServerStyle &= ~0x4;
                else m_iServerStyle |= 0x4;
            }
        }

        public bool bIsRemote
        {
            get { return 0 != (m_iServerStyle & 0x10); }
            set
            {
                if (value) m_iServerStyle |= 0x10;
                else m_iServerStyle &= ~0x10;
            }
        }

        /// <summary>
        /// Keeps the field and bit 0x08 in step; assigning iServerStyle directly changes the bit
        /// without updating m_bParserEnable, which is the value SaveCFG_ToString writes.
        /// </summary>
        public bool bParserEnable
        {
            get { return m_bParserEnable; }
            set
            {
                if (value)
                    m_iServerStyle |= 0x08;
                else
                    m_iServerStyle &= ~0x08;

                m_bParserEnable = value;
            }
        }

        public bool bProfilerEnable
        {
            get { return 0 != (m_iServerStyle & 0x20); }
            set
            {
                if (value) m_iServerStyle |= 0x20;
                else m_iServerStyle &= ~0x20;
            }
        }

        public bool bProfilerCollectData
        {
            get { return 0 != (m_iServerStyle & 0x40); }
            set
            {
                if (value) m_iServerStyle |= 0x40;
                else m_iServerStyle &= ~0x40;
            }
        }

        public bool bTraceIn
        {
            get { return m_bTraceIn; }
            set { m_bTraceIn = value; }
        }

        public bool bTraceOut
        {
            get { return m_bTraceOut; }
            set { m_bTraceOut = value; }
        }

        /// <summary>
        /// Maps a server type and mode to a process name: Yaffil, Firebird 1.0 and InterBase use
        /// the ib* names, and Firebird 1.5 to 2.5 use the fb* names. UNKNOWN and any other value
        /// return an empty string.
        /// </summary>
        public static string Get_ServerProcess(int i_ServerType, bool b_IsClassic)
        {
            if (b_IsClassic)
                switch (i_ServerType)
                {
                    case YAFFIL:
                    case FIREBIRD10:
                    case INTERBASE40:
                        return "ibremote";
                    case FIREBIRD15:
                    case FIREBIRD20:
                    case FIREBIRD21:
                    case FIREBIRD25:
                        return "fb_inet_server";
                }
            else
                switch (i_ServerType)
                {
                    case YAFFIL:
                    case FIREBIRD10:
                    case INTERBASE40:
                        return "ibserver";
                    case FIREBIRD15:
                    case FIREBIRD20:
                    case FIREBIRD21:
                    case FIREBIRD25:
                        return "fbserver";
                }

            return "";
        }

        /// <summary>
        /// Gives the section comment line for a server type; FIREBIRD10, UNKNOWN and any other
        /// value return an empty string.
        /// </summary>
        public static string Get_ServerCFGComment(int i_ServerType)
        {
            switch (i_ServerType)
            {
                case YAFFIL:
                    return "### Yaffil ###";
                case INTERBASE40:
                    return "### InterBase 4.0 ###";
                case FIREBIRD15:
                    return "### Firebird 1.5 ###";
                case FIREBIRD20:
                    return "### Firebird 2.0 ###";
                case FIREBIRD21:
                    return "### Firebird 2.1 ###";
                case FIREBIRD25:
                    return "### Firebird 2.5 ###";
            }
            return "";
        }

        /// <summary>
        /// Default FIREBIRD20 (4), which matches the default code "FB2.0".
        /// </summary>
        private int m_iServerType = FIREBIRD20;

        /// <summary>
        /// Setting the type also derives the process name from the current bIsClassic, so set
        /// bIsClassic first. The value indexes asServerType and must be in 0..SERVERTYPE_MAX; 0
        /// gives the code "ERROR" and an empty process name.
        /// </summary>
        public int iServerType
        {
            get { return m_iServerType; }
            set
            {
                m_iServerType = value;
                m_sServerProcess = Get_ServerProcess(m_iServerType, bIsClassic);
                m_sServerType = asServerType[value];
            }
        }

        /// <summary>
        /// Raw access to the style bits behind bIsClassic, bIsRemote, bParserEnable,
        /// bProfilerEnable and bProfilerCollectData.
        /// </summary>
        public int iServerStyle
        {
            get { return m_iServerStyle; }
            set { m_iServerStyle = value; }
        }

        #endregion
        #endregion

        #region Additional Server Parameters
        private List<AutoPriorityItem> m_loAutoPriority = new List<AutoPriorityItem>();

        /// <summary>
        /// Auto-priority rules filled by the PRIORITY_* keys in LoadCFG_Line and written back one
        /// line each by SaveCFG_ToString.
        /// </summary>
        public List<AutoPriorityItem> loAutoPriority
        {
            get { return m_loAutoPriority; }
            set { m_loAutoPriority = value; }
        }
        #endregion

        #region Utils
        /// <summary>
        /// Inserts ".exe" right after the first s_Name found past the last path separator and
        /// returns true, or returns false without changing the path. A slash belonging to a "-i /"
        /// switch is not treated as a separator. For example, in "/opt/ib/ibremote -i /tmp" the
        /// separator is at 7, the name at 8, and the result is "/opt/ib/ibremote.exe -i /tmp".
        /// </summary>
        public static bool AddExe_Replace(string s_Name, ref string s_FilePath)
        {
            int iLast_Slide = s_FilePath.LastIndexOf("-i /");
            int iLast_Slash = s_FilePath.LastIndexOf('\\');
            int iLast_Minus = -1;
            // When a "-i /" switch is present, '/' is searched backward only from where the switch
            // starts, so the switch's own slash is not counted.
            if (iLast_Slide < 0)
                iLast_Minus = s_FilePath.LastIndexOf('/');
            else
                iLast_Minus = s_FilePath.LastIndexOf('/', iLast_Slide);
            // The later of the backslash and the slash marks the start of the file name.
            iLast_Slash = Math.Max(iLast_Slash, iLast_Minus);
            if (iLast_Slash < 0) iLast_Slash = 0; // if no path - to start scan

            int i = s_FilePath.IndexOf(s_Name, iLast_Slash); // Name must be after last slash
            if (i < 0)
                return false;

            // Splices ".exe" in after the name and keeps the rest of the string, such as any
            // arguments, unchanged.
            string s_tmp = s_FilePath.Substring(0, i + s_Name.Length) + ".exe"
                + s_FilePath.Substring(i + s_Name.Length);

            s_FilePath = s_tmp;

            return true;
        }
        /// <summary>
        /// When the path has no ".exe", tries ibremote, ibserver, fbserver and fb_inet_server in
        /// that order and stops at the first name that AddExe_Replace finds. A path that already
        /// contains ".exe", or one that matches no name, is returned unchanged.
        /// </summary>
        public static string AddExe(string s_FilePath)
        {
            string s_tmp = s_FilePath;
            if (s_tmp.IndexOf(".exe") < 0
                && false == AddExe_Replace("ibremote", ref s_tmp))
                if (false == AddExe_Replace("ibserver", ref s_tmp))
                    if (false == AddExe_Replace("fbserver", ref s_tmp))
                        if (false == AddExe_Replace("fb_inet_server", ref s_tmp))
                            return s_tmp;

            return s_tmp;
        }
        /// <summary>
        /// Works out the server type constant from an executable path or command line by reading
        /// the file's version resource. A null or empty path gives 0, and any exception, such as a
        /// missing file, gives UNKNOWN.
        /// </summary>
        public static int DetectServerType(string s_FilePath)
        {
            if (s_FilePath == null)
                return 0;

            if (s_FilePath.Length <= 0)
                return 0;

            string s_tmp = s_FilePath;
            // This test is case-sensitive, while the next one is not, so ".EXE" still passes
            // through AddExe.
            if (s_tmp.IndexOf(".exe") < 0)
                s_tmp = AddExe(s_tmp);

            int i;
            // Cuts off everything after ".exe", such as arguments; for example,
            // "\"C:\fb\bin\fbserver.exe\" -a" becomes "\"C:\fb\bin\fbserver.exe".
            if (-1 != (i = s_tmp.ToLower().IndexOf(".exe")))
                s_tmp = s_tmp.Substring(0, i + 4);

            // Removes quotes so that a quoted command line becomes a plain file path for
            // GetVersionInfo.
            s_tmp = s_tmp.Replace("\"", ""); // remove "

            try
            {
                System.Diagnostics.FileVersionInfo oInfo
                    = System.Diagnostics.FileVersionInfo.GetVersionInfo(s_tmp);

                // Without an internal name, a path that ends in "ibremote" is taken as InterBase;
                // the test uses the original path, not the trimmed one.
                if (oInfo.InternalName == null)
                {
                    string s_alt_Name = "ibremote";
                    if (s_FilePath.IndexOf(s_alt_Name) == s_FilePath.Length - s_alt_Name.Length)
                        return INTERBASE40;
                }
                // Yaffil is checked before Firebird, so a file that matches both is reported as
                // Yaffil.
                if (oInfo.FileDescription.ToUpper().IndexOf("YAFFIL") >= 0)
                    return YAFFIL;

                if (oInfo.ProductName.ToUpper().IndexOf("YAFFIL") >= 0)
                    return YAFFIL;

                // Firebird is identified by its internal name and then by major and minor product
                // version; for example, version 2.1 gives FIREBIRD21. Other versions fall through
                // to the InterBase tests.
                if (oInfo.InternalName == "Firebird")
                {
                    if (oInfo.ProductMajorPart == 1 && oInfo.ProductMinorPart == 0)
                        return FIREBIRD10;
                    if (oInfo.ProductMajorPart == 1 && oInfo.ProductMinorPart == 5)
                        return FIREBIRD15;
                    if (oInfo.ProductMajorPart == 2 && oInfo.ProductMinorPart == 0)
                        return FIREBIRD20;
                    if (oInfo.ProductMajorPart == 2 && oInfo.ProductMinorPart == 1)
                        return FIREBIRD21;
                    if (oInfo.ProductMajorPart == 2 && oInfo.ProductMinorPart == 5)
                        return FIREBIRD25;
                }

                if (oInfo.FileDescription.ToUpper().IndexOf("INTERBASE") >= 0)
                    return INTERBASE40;

                if (oInfo.InternalName.ToUpper().IndexOf("IBSERVER") >= 0)
                    return INTERBASE40;
            }
            catch (System.Exception ex)
            {
                ex.ToString();
            }

            return UNKNOWN;
        }
        #endregion

        #region Passwords
        /// <summary>
        /// Password for Admin access.
        /// </summary>
        public string sPSW_Admin
        {
            get
            {
                // The text form of the stored encrypted bytes, as written to and read from
                // PASSWORD_ADMIN; it does no encryption itself.
                return MyHelper.Bytes2String(m_abPSW_Admin);
            }
            set
            {
                m_abPSW_Admin = MyHelper.String2Bytes(value);
            }
        }
        /// <summary>
        /// Password for RO(Read-Only) admin access.
        /// </summary>
        public string sPSW_RO
        {
            get
            {
                return MyHelper.Bytes2String(m_abPSW_RO);
            }
            set
            {
                m_abPSW_RO = MyHelper.String2Bytes(value);
            }
        }
        /// <summary>
        /// The storage for #NATIVE INI Transaction Trap parameters.
        /// </summary>
        /// <remarks>Do not decrypt or load from it</remarks>
        public string sPSW_TransInfo
        {
            get
            {
                return MyHelper.Bytes2String(m_oLogSettings.abNative_TransInfo_Password);
            }
            set
            {
                m_oLogSettings.abNative_TransInfo_Password = MyHelper.String2Bytes(value);
            }
        }
        /// <summary>
        /// Gets or sets the decrypted password for Admin access.
        /// </summary>
        public string sPSW_Decrypted_Admin
        {
            // Each get and set loads the keys first, then decrypts or encrypts; a missing stored
            // value or a failed decryption reads as an empty string.
            get
            {
                if (m_abPSW_Admin == null)
                    return "";

                HDW.LoadRSAKeys_Self();
                byte[] baDecrypted = HDW.Decrypt(m_abPSW_Admin);

                if (baDecrypted == null)
                    return "";
                else
                    return MyHelper.GetBytes_String(baDecrypted);
            }

            set
            {
                HDW.LoadRSAKeys_Self();
                // Size Before
                m_abPSW_Admin = HDW.Encrypt(MyHelper.GetBytesWithSize(value));
            }
        }
        /// <summary>
        /// Gets or sets the decrypted password for RO(Read-Only) admin access.
        /// </summary>
        public string sPSW_Decrypted_RO
        {
            get
            {
                if (m_abPSW_RO == null)
                    return "";

                HDW.LoadRSAKeys_Self();
                byte[] baDecrypted = HDW.Decrypt(m_abPSW_RO);

                if (baDecrypted == null)
                    return "";
                else
                    return MyHelper.GetBytes_String(baDecrypted);
            }

            set
            {
                HDW.LoadRSAKeys_Self();
                // Size Before
                m_abPSW_RO = HDW.Encrypt(MyHelper.GetBytesWithSize(value));
            }
        }
        /// <summary>
        /// Same scheme as the admin and read-only passwords, but the encrypted bytes live in the
        /// log settings object.
        /// </summary>
        public string sPSW_Decrypted_TransInfo
        {
            get
            {
                if (m_oLogSettings.abNative_TransInfo_Password == null)
                    return "";

                HDW.LoadRSAKeys_Self();
                byte[] baDecrypted = HDW.Decrypt(m_oLogSettings.abNative_TransInfo_Password);

                if (baDecrypted == null)
                    return "";
                else
                    return MyHelper.GetBytes_String(baDecrypted);
            }

            set
            {
                HDW.LoadRSAKeys_Self();
                // Size Before
                m_oLogSettings.abNative_TransInfo_Password = HDW.Encrypt(MyHelper.GetBytesWithSize(value));
            }
        }
        /// <summary>
        /// Computed on first access from the decrypted admin password and kept in the field
        /// afterward; the password setters here do not clear it.
        /// </summary>
        private byte[] abPSW_Hash_Admin
        {
            get
            {
                if (m_abPSW_Hash_Admin == null && m_abPSW_Admin != null)
                {
                    HDW.LoadRSAKeys_Self();
                    m_abPSW_Hash_Admin = HDW.Hash(
                        HDW.Decrypt(m_abPSW_Admin)
                        );
                }
                return m_abPSW_Hash_Admin;
            }
        }
        private byte[] abPSW_Hash_RO
        {
            get
            {
                if (m_abPSW_Hash_RO == null && m_abPSW_RO != null)
                {
                    HDW.LoadRSAKeys_Self();
                    m_abPSW_Hash_RO = HDW.Hash(
                        HDW.Decrypt(m_abPSW_RO)
                        );
                }
                return m_abPSW_Hash_RO;
            }
        }
		
        /// <summary>
        /// Returns the client security class that matches the given password hash:
        /// admin, read-only admin, or read-only when neither matches.
        /// </summary>
		    public int CheckPasswordHash(string s_Hash)
		    {
            // The admin hash is compared first, so if both passwords share a hash the admin class
            // is returned.
            byte[] baHash = MyHelper.String2Bytes(s_Hash);
            if (MyHelper.Compare(baHash, abPSW_Hash_Admin))
                return 21;

            if (MyHelper.Compare(baHash, abPSW_Hash_RO))
                return 22;
			
			      return 20;
        }
		#endregion
    }
}
