/*
 * Maps local TCP ports and Windows service names to owning process IDs and process names, using
 * the IP Helper owner-PID TCP table and the service status block, and tests whether a port can
 * still be bound. Alongside these sit client-data objects that write their fields into byte
 * buffers in a fixed order and must read them back in that same order. There is also a snapshot
 * that holds a list of such objects, and a binding list filled from XML files in a folder. The
 * port lookups share one static flag that records whether the TCP table call has worked. After one
 * failure, the three-argument lookups and the two-argument GetPID_OnPort return without querying
 * again.
 */
using System;
using Microsoft.Win32;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security.Permissions;


using System.Runtime.InteropServices;
using System.Management;
namespace FBScannerPublic
{
    /// <summary>
    /// Static process lookups. Each table scan walks the rows in sequence and depends on every
    /// Utils reader moving the shared position past what it read, so a change to one reader shifts
    /// every later row.
    /// </summary>
    public class YaIPHlpApi
    {
        /// <summary>
        /// Tri-state flag: 0 means the table call was never tried, 1 means it last succeeded or
        /// found no row, and -1 means it failed. Only the wrappers write it, and they skip querying
        /// once it is negative, so -1 is never reset for the life of the process.
        /// </summary>
        private static System.Int32 iIPHlpAPI32_GetExtendedTcpTable_Supported = 0;

        /// <summary>
        /// Scans the all-states owner-PID table for the first row owned by i_PID and hands back
        /// that row's local and remote endpoints. On false (table unreadable or no such row), the
        /// ref arguments keep whatever the caller passed in.
        /// </summary>
        public static bool GetPID_EndPoints(int i_PID, ref System.Net.IPEndPoint ip_Local, ref System.Net.IPEndPoint ip_Remote)
        {
            // First-guess buffer size. The out argument receives the size the call reports, and
            // the retry uses it; for example, a table needing 30000 bytes fails the first call,
            // iLength becomes 30000, and the second call gets a 30000-byte buffer.
            int iLength = 20000;
            int iAddressFamily = (int)Constants.AF_INET;

            TCP_TABLE_CLASS iTcpTableClass =
                TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL;

            byte[] aBuffer = new byte[iLength];

            int iRetVal = IPHlpAPI32Wrapper.GetExtendedTcpTable(
                aBuffer, out iLength, true, iAddressFamily, iTcpTableClass, 0);

            // Any nonzero result triggers exactly one retry with the reported size; if the table
            // grows again between the two calls, the retry fails too and the method gives up with
            // false.
            if (iRetVal != 0)
            {
                aBuffer = new byte[iLength];

                iRetVal = IPHlpAPI32Wrapper.GetExtendedTcpTable(
                    aBuffer, out iLength, true, iAddressFamily,
                    iTcpTableClass, 0);

                if (iRetVal != 0)
                {
                    return false;
                }
            }

            int iBufferPosition = 0;

            // The buffer starts with the row count, followed by the rows back to back.
            int iNumberOfEntries =
                BitConverter.ToInt32(aBuffer, iBufferPosition);

            // Constants.DW_SIZE skips the count field here; the same width skips each row's state
            // field below.
            iBufferPosition += Constants.DW_SIZE;

            for (int i = 0; i < iNumberOfEntries; i++)
            {
                int iState =
                    Convert.ToInt32(aBuffer[iBufferPosition]);

                iBufferPosition += Constants.DW_SIZE;
                // The position is passed by ref, so the local endpoint, remote endpoint and owning
                // PID are read in row order and the next pass of the loop starts at the following
                // row.
                System.Net.IPEndPoint oLocalIPEndPoint =
                    Utils.BufferToIPEndPoint(aBuffer, ref iBufferPosition, false);

                System.Net.IPEndPoint oRemoteIPEndPoint =
                    Utils.BufferToIPEndPoint(aBuffer, ref iBufferPosition, true);

                int iCurrentProcessId = Utils.BufferToInt(
                    aBuffer, ref iBufferPosition);

                // First match wins. A process with several connections yields only its first row
                // in table order, which is sorted because the call passes true for ordering.
                if (iCurrentProcessId == i_PID)
                {
                    ip_Local = oLocalIPEndPoint;
                    ip_Remote = oRemoteIPEndPoint;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills b_buffer with the process status block of the service behind sh_ and returns true
        /// only when the native result equals Constants.TRUE; ui_BufferSizeNeeded carries the byte
        /// count the call reports.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
        static bool GetServiceStatus(
                System.Runtime.InteropServices.SafeHandle sh_,
                ref byte[] b_buffer,
                out uint ui_BufferSizeNeeded)
        {
            bool bNeedToReleaseHandleRef = false;
            int iRetVal = 0;
            uint uiSize = Convert.ToUInt32(b_buffer.Length);
            ui_BufferSizeNeeded = 0;
            // Marks the following try/finally as a constrained region, so the release in finally
            // still runs under asynchronous failures such as thread aborts.
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                // The handle's reference count is raised for the native call, so the handle cannot
                // be closed while the raw pointer is in use; the finally block lowers it only if
                // this add-ref took effect.
                sh_.DangerousAddRef(ref bNeedToReleaseHandleRef);
                IntPtr rawHandle = sh_.DangerousGetHandle();
                iRetVal = AdvAPI32Wrapper.QueryServiceStatusEx(
                    rawHandle, SC_STATUS_TYPE.SC_STATUS_PROCESS_INFO,
                    b_buffer, uiSize, out ui_BufferSizeNeeded);
            }
            finally
            {
                if (bNeedToReleaseHandleRef)
                {
                    sh_.DangerousRelease();
                }
            }

            return iRetVal == Constants.TRUE;
        }

        /// <summary>
        /// Returns the ID of the process hosting the named service, or 0 in any of these cases: the
        /// service is stopped or stopping, the query fails, or an exception is thrown (for example,
        /// reading Status for an unknown name).
        /// </summary>
        public static int GetPID_OnServiceName(string s_ServiceName)
        {
            Int32 iPID = 0;
            System.ServiceProcess.ServiceController oSC = null;
            try
            {
                oSC = new System.ServiceProcess.ServiceController(s_ServiceName);

                // A stopped or stopping service has no process to report, so 0 is returned before
                // any native query.
                if (oSC.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Stopped) ||
                    oSC.Status.Equals(System.ServiceProcess.ServiceControllerStatus.StopPending))
                {
                    return 0;
                }

                SERVICE_STATUS_PROCESS oSS = new SERVICE_STATUS_PROCESS();

                {
                    // 8000 bytes, far above the nine 4-byte fields (36 bytes) read below.
                    uint uiBytesNeeded = 8*1000;
                    byte[] aBuffer = new byte[uiBytesNeeded];
                    uint uiBufferSize = 0;

                    if (GetServiceStatus(
                            oSC.ServiceHandle, ref aBuffer,
                            out uiBufferSize))
                    {
                        int iBufferPosition = 0;

                        // Fields are read 4 bytes at a time in SERVICE_STATUS_PROCESS order, each
                        // only while it fits within the size the query reported. For example, a
                        // size of 32 fills the first eight fields including dwProcessId and leaves
                        // dwServiceFlags at 0, while a size of 0 leaves every field, and thus the
                        // result, at 0.
                        if ((iBufferPosition + 4) <= uiBufferSize)
                        {
                            oSS.dwServiceType = BitConverter.ToUInt32(aBuffer, iBufferPosition);
                            iBufferPosition += 4;
                        }
                        if ((iBufferPosition + 4) <= uiBufferSize)
                        {
                            oSS.dwCurrentState = BitConverter.ToUInt32(aBuffer, iBufferPosition);
                            iBufferPosition += 4;
                        }
                        if ((iBufferPosition + 4) <= uiBufferSize)
                        {

                            oSS.dwControlsAccepted = BitConverter.ToUInt32(aBuffer, iBufferPosition);
                            iBufferPosition += 4;
                        }
                        if ((iBufferPosition + 4) <= uiBufferSize)
                        {
                            oSS.dwWin32ExitCode = BitConverter.ToUInt32(aBuffer, iBufferPosition);
                            iBufferPosition += 4;
                        }
                        if ((iBufferPosition + 4) <= uiBufferSize)
                        {
                            oSS.dwServiceSpecificExitCode = BitConverter.ToUInt32(aBuffer, iBufferPosition);
                            iBufferPosition += 4;
                        }
                        if ((iBufferPosition + 4) <= uiBufferSize)
                        {
                            oSS.dwCheckPoint = BitConverter.ToUInt32(aBuffer, iBufferPosition);
                            iBufferPosition += 4;
                        }
                        if ((iBufferPosition + 4) <= uiBufferSize)
                        {
                            oSS.dwWaitHint = BitConverter.ToUInt32(aBuffer, iBufferPosition);
                            iBufferPosition += 4;
                        }
                        if ((iBufferPosition + 4) <= uiBufferSize)
                        {
                            oSS.dwProcessId = BitConverter.ToUInt32(aBuffer, iBufferPosition);
                            iBufferPosition += 4;
                        }
                        if ((iBufferPosition + 4) <= uiBufferSize)
                        {
                            oSS.dwServiceFlags = BitConverter.ToUInt32(aBuffer, iBufferPosition);
                            iBufferPosition += 4;
                        }
                    }
                    // Runs even when the query failed, in which case dwProcessId is still its
                    // default 0.
                    iPID = Convert.ToInt32(oSS.dwProcessId);
                }
            }
            catch
            {
            }
            finally
            {
                // The controller is disposed on every path, including the early return and
                // swallowed exceptions.
                if (oSC != null)
                {
                    oSC.Dispose();
                }
            }
            return iPID;
        }

        /// <summary>
        /// Wraps the PID lookup and adds the process name. Returns 0 on success, 11 when no running
        /// PID was found (i_PID forced to 0), and -211 when no process with that ID can be opened,
        /// for example because it exited in between.
        /// </summary>
        public static int GetPID_OnServiceName(string s_ServiceName, out string s_Process, out int i_PID)
        {
            i_PID = GetPID_OnServiceName(s_ServiceName);
            s_Process = "";
            if (i_PID <= 0)
            {
                i_PID = 0;
                return 11;
            }
            try
            {
                Process proc = System.Diagnostics.Process.GetProcessById(i_PID);
                s_Process = proc.ProcessName;
            }
            catch (Exception e)
            {
                return -211;
            }
            return 0;
        }

        /// <summary>
        /// Listener-port lookup with process name. Returns -300 without querying once the shared
        /// flag is negative. A negative inner code (-1, -2, -3) is passed through and sets the flag
        /// to -1. Returns 1 when no listening row has the port, -200 when the process cannot be
        /// opened, and 0 with s_Process filled on success.
        /// </summary>
        public static int GetPID_OnListenerPort(int i_ListenerPort, out string s_Process, out int i_PID)
        {
            int iRes = -300;
            i_PID = 0;

            // Any zero or positive inner result marks the call as working, including 1 for port
            // not found.
            if (iIPHlpAPI32_GetExtendedTcpTable_Supported >= 0)
            {
                iRes = GetPID_OnListenerPort(i_ListenerPort, out i_PID);
                if (iRes < 0)
                {
                    iIPHlpAPI32_GetExtendedTcpTable_Supported = -1;
                }
                else
                {
                    iIPHlpAPI32_GetExtendedTcpTable_Supported = 1;
                }
            }
            s_Process = "";
            if (iRes != 0)
            {
                return iRes;
            }

            try
            {
                Process proc = System.Diagnostics.Process.GetProcessById(i_PID);
                s_Process = proc.ProcessName;
            }
            catch (Exception e)
            {
                return -200;
            }
            return 0;
        }

        /// <summary>
        /// Reads the listener-only owner-PID table and returns 0 with the PID of the first row
        /// whose local port equals i_ListenerPort, or 1 when none does. Returns -1 when the table
        /// cannot be read or the library is missing, -2 when the export is missing, and -3 for any
        /// other exception; i_PID is 0 on every non-zero return.
        /// </summary>
        public static int GetPID_OnListenerPort(int i_ListenerPort, out int i_PID)
        {
            i_PID = 0;

            try
            {
                int iNumberOfBytes = 20000;
                int iAddressFamily = (int)Constants.AF_INET;

                TCP_TABLE_CLASS iTcpTableClass =
                    TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_LISTENER;

                byte[] oIPAddressByteArray = new byte[iNumberOfBytes];

                int iRetVal = IPHlpAPI32Wrapper.GetExtendedTcpTable(
                    oIPAddressByteArray, out iNumberOfBytes,
                    true, iAddressFamily, iTcpTableClass, 0);

                if (iRetVal != 0)
                {
                    oIPAddressByteArray = new byte[iNumberOfBytes];

                    iRetVal = IPHlpAPI32Wrapper.GetExtendedTcpTable(
                        oIPAddressByteArray, out iNumberOfBytes,
                        true, iAddressFamily,
                        iTcpTableClass, 0);

                    if (iRetVal != 0)
                    {
                        return -1;
                    }
                }

                int iBufferPosition = 0;

                int iNumberOfEntries =
                    BitConverter.ToInt32(oIPAddressByteArray, iBufferPosition);

                iBufferPosition += Constants.DW_SIZE;

                for (int i = 0; i < iNumberOfEntries; i++)
                {
                    int iState =
                        Convert.ToInt32(oIPAddressByteArray[iBufferPosition]);

                    System.Net.IPEndPoint oLocalIPEndPoint;
                    System.Net.IPEndPoint oRemoteIPEndPoint;
                    int iCurrentProcessId;

                    iBufferPosition += Constants.DW_SIZE;
                    oLocalIPEndPoint =
                        Utils.BufferToIPEndPoint(oIPAddressByteArray, ref iBufferPosition, false);

                    oRemoteIPEndPoint =
                        Utils.BufferToIPEndPoint(oIPAddressByteArray, ref iBufferPosition, true);

                    iCurrentProcessId = Utils.BufferToInt(
                        oIPAddressByteArray, ref iBufferPosition);

                    // Only the local port is compared, so a port bound on several addresses
                    // matches its first row in sorted table order, and that row's PID is returned.
                    if (oLocalIPEndPoint.Port == i_ListenerPort)
                    {
                        i_PID = iCurrentProcessId;
                        return 0;
                    }
                }

                // No row matched. Returning 1 keeps not-found apart from the negative failure
                // codes, and the wrappers count it as a working call.
                i_PID = 0;
                return 1;
            }
            catch (DllNotFoundException e)
            {
                // A missing library and a missing export get separate codes so callers can tell
                // them apart; all three codes are negative and so disable the table call through
                // the wrappers.
                System.Console.WriteLine("DllNotFoundException");
                return -1;
            }
            catch (EntryPointNotFoundException e)
            {
                System.Console.WriteLine("EntryPointNotFoundException");
                return -2;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return -3;
            }
        }

        /// <summary>
        /// Same return codes and flag handling as the listener wrapper, but the match may come from
        /// any row of the all-states table.
        /// </summary>
        public static int GetPID_OnPort(int i_Port, out string s_Process, out int i_PID)
        {
            int iRes = -300;
            i_PID = 0;

            if (iIPHlpAPI32_GetExtendedTcpTable_Supported >= 0)
            {
                iRes = GetPID_OnPort(i_Port, out i_PID);
                if (iRes < 0)
                {
                    iIPHlpAPI32_GetExtendedTcpTable_Supported = -1;
                }
                else
                {
                    iIPHlpAPI32_GetExtendedTcpTable_Supported = 1;
                }
            }
            
            s_Process = "";
            if (iRes != 0)
            {
                return iRes;
            }

            try
            {
                Process proc = System.Diagnostics.Process.GetProcessById(i_PID);
                s_Process = proc.ProcessName;
            }
            catch (Exception e)
            {
                return -200;
            }
            return 0;
        }

        /// <summary>
        /// Like the listener variant but reads the all-states table, so a row matches whenever its
        /// local port equals i_Port, whether it is listening or part of a connection. Unlike the
        /// listener variant, it returns -1 at once when the shared flag is already negative.
        /// </summary>
        public static int GetPID_OnPort(int i_Port, out int i_PID)
        {
            i_PID = 0;

            if (iIPHlpAPI32_GetExtendedTcpTable_Supported < 0)
            {
                return -1;
            }
            try
            {
                int iNumberOfBytes = 20000;
                int iAddressFamily = (int)Constants.AF_INET;

                TCP_TABLE_CLASS iTcpTableClass =
                    TCP_TABLE_CLASS.TCP_TABLE_OWNER_PID_ALL;

                byte[] oIPAddressByteArray = new byte[iNumberOfBytes];

                int iRetVal = IPHlpAPI32Wrapper.GetExtendedTcpTable(
                    oIPAddressByteArray, out iNumberOfBytes,
                    true, iAddressFamily, iTcpTableClass, 0);

                if (iRetVal != 0)
                {
                    oIPAddressByteArray = new byte[iNumberOfBytes];

                    iRetVal = IPHlpAPI32Wrapper.GetExtendedTcpTable(
                        oIPAddressByteArray, out iNumberOfBytes,
                        true, iAddressFamily,
                        iTcpTableClass, 0);

                    if (iRetVal != 0)
                    {
                        return -1;
                    }
                }

                int iBufferPosition = 0;

                int iNumberOfEntries =
                    BitConverter.ToInt32(oIPAddressByteArray, iBufferPosition);

                iBufferPosition += Constants.DW_SIZE;

                for (int i = 0; i < iNumberOfEntries; i++)
                {
                    int iState =
                        Convert.ToInt32(oIPAddressByteArray[iBufferPosition]);

                    System.Net.IPEndPoint oLocalIPEndPoint;
                    System.Net.IPEndPoint oRemoteIPEndPoint;
                    int iCurrentProcessId;

                    iBufferPosition += Constants.DW_SIZE;
                    oLocalIPEndPoint =
                        Utils.BufferToIPEndPoint(oIPAddressByteArray, ref iBufferPosition, false);

                    oRemoteIPEndPoint =
                        Utils.BufferToIPEndPoint(oIPAddressByteArray, ref iBufferPosition, true);

                    iCurrentProcessId = Utils.BufferToInt(
                        oIPAddressByteArray, ref iBufferPosition);

                    // A connection's local port also counts here, so when a port appears in both a
                    // listening row and a connection row, the first of them in sorted order
                    // decides the PID.
                    if (oLocalIPEndPoint.Port == i_Port)
                    {
                        i_PID = iCurrentProcessId;
                        return 0;
                    }
                }

                i_PID = 0;
                return 1;
            }
            catch (DllNotFoundException e)
            {
                System.Console.WriteLine("DllNotFoundException");
                return -1;
            }
            catch (EntryPointNotFoundException e)
            {
                System.Console.WriteLine("EntryPointNotFoundException");
                return -2;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return -3;
            }
        }

        /// <summary>
        /// Info level passed to QueryServiceStatusEx; 0 selects the process status block that is
        /// parsed into SERVICE_STATUS_PROCESS.
        /// </summary>
        public enum SC_STATUS_TYPE : int
        {
            SC_STATUS_PROCESS_INFO = 0 
        }

        /// <summary>
        /// Managed form of the status block. Its field order matches the order GetPID_OnServiceName
        /// reads the buffer, 4 bytes each, 36 bytes in all.
        /// </summary>
        public struct SERVICE_STATUS_PROCESS 
        {
            public uint dwServiceType;
            public uint dwCurrentState;
            public uint dwControlsAccepted;
            public uint dwWin32ExitCode;
            public uint dwServiceSpecificExitCode;
            public uint dwCheckPoint;
            public uint dwWaitHint;
            public uint dwProcessId;
            public uint dwServiceFlags;
        }

        private class AdvAPI32Wrapper
        {
            /// <summary>
            /// SetLastError lets a caller read the Win32 error after a failed call; the buffer goes
            /// in as a plain byte array and is parsed by hand afterwards.
            /// </summary>
            [DllImport(
                 "advapi32.dll", EntryPoint = "QueryServiceStatusEx",
                 SetLastError = true)]
            public static extern int QueryServiceStatusEx(
                IntPtr hService,
                SC_STATUS_TYPE InfoLevel, byte[] lpBuffer,
                uint cbBufSize, out uint pcbBytesNeeded);
        }
    }

    /// <summary>
    /// Log destination settings carried as a client-data object. It holds a log type from the TYPE_
    /// constants, a file path, native, OLE DB and ODBC connection strings, and optional
    /// transaction-info user, DLL and password. GetBytes_Fill and SetBytes_Fill must keep one field
    /// order.
    /// </summary>
    public class YaClientData_LogSettings : YaClientDataObj
    {
		/// <summary>
		/// Valid log types run from TYPE_MIN to TYPE_MAX, 0 to 4. TYPE_MIN shares 0 with
		/// TYPE_DISABLED, and TYPE_MAX shares 4 with TYPE_NATIVE.
		/// </summary>
		public const int TYPE_MIN			= 0;
		public const int TYPE_DISABLED		= 0;
		public const int TYPE_FILE			= 1;
		public const int TYPE_OLEDB			= 2;
		public const int TYPE_ODBC			= 3;
		public const int TYPE_NATIVE		= 4;
		public const int TYPE_MAX			= 4;


        private int m_iLogType;

        public int iLogType
        {
            set { m_iLogType = value; }
            get { return m_iLogType; }
        }

        /// <summary>
        /// Default relative folder with its trailing backslash; CFGRows_Get writes it only while it
        /// is non-empty.
        /// </summary>
        private string m_sLogsFilePath = "ClientLogs\\";

        private string m_sNative_ConnectionString = "";
        private bool m_bNative_TransInfo;
        private string m_sOLEDB_ConnectionString = "";
        private string m_sODBC_ConnectionString = "";

        public string sNative_ConnectionString
        {
            set { m_sNative_ConnectionString = value; }
            get { return m_sNative_ConnectionString; }
        }

        public bool bNative_TransInfo
        {
            set { m_bNative_TransInfo = value; }
            get { return m_bNative_TransInfo; }
        }

        private string m_sNative_TransInfo_User = "";
        public string sNative_TransInfo_User
        {
            set { m_sNative_TransInfo_User = value; }
            get { return m_sNative_TransInfo_User; }
        }

        private string m_sNative_TransInfo_DLL = "";
        public string sNative_TransInfo_DLL
        {
            set { m_sNative_TransInfo_DLL = value; }
            get { return m_sNative_TransInfo_DLL; }
        }

        /// <summary>
        /// Raw password bytes. Both string properties below read and write this same field, so
        /// setting either one replaces what the other returns and what gets serialized.
        /// </summary>
        private byte[] m_abNative_TransInfo_Password;

        public byte[] abNative_TransInfo_Password
        {
            set { m_abNative_TransInfo_Password = value; }
            get { return m_abNative_TransInfo_Password; }
        }

        /// <summary>
        /// Plain byte-to-string view through MyHelper, with no encryption step, unlike
        /// sPSW_Decrypted_TransInfo.
        /// </summary>
        public string sNative_TransInfo_Password
        {
            set {   m_abNative_TransInfo_Password = MyHelper.String2Bytes(value); }
            get { return MyHelper.Bytes2String(m_abNative_TransInfo_Password); }
        }

		/// <summary>
		/// Encrypted view. The setter stores HDW.Encrypt of the GetBytesWithSize form of the value,
		/// and the getter reverses this with GetBytes_String. The getter returns "" when no bytes
		/// are stored or Decrypt yields null, and HDW.LoadRSAKeys_Self runs before every Encrypt
		/// and Decrypt.
		/// </summary>
		public string sPSW_Decrypted_TransInfo
		{
			get
			{
				if (abNative_TransInfo_Password == null)
				{
					return "";
				}
				HDW.LoadRSAKeys_Self();
				byte[] ab_ = HDW.Decrypt(abNative_TransInfo_Password);
				if (ab_ == null)
				{
					return "";
				}
				return MyHelper.GetBytes_String(ab_);
			}
			set
			{
				HDW.LoadRSAKeys_Self();
				byte[] ab_ = MyHelper.GetBytesWithSize(value);
				m_abNative_TransInfo_Password = HDW.Encrypt(ab_);
			}
		}

        public string sOLEDB_ConnectionString
        {
            set { m_sOLEDB_ConnectionString = value; }
            get { return m_sOLEDB_ConnectionString; }
        }

        public string sODBC_ConnectionString
        {
            set { m_sODBC_ConnectionString = value; }
            get { return m_sODBC_ConnectionString; }
        }

        public string sLogsFilePath
        {
            set { m_sLogsFilePath = value; }
            get { return m_sLogsFilePath; }
        }

        /// <summary>
        /// Each constructor tags the object as CLIENTDATATYPE_LOGSETTINGS, the type that CopyFrom
        /// and the byte fill methods switch on.
        /// </summary>
        public YaClientData_LogSettings (long i_ID) : base (i_ID, CLIENTDATATYPE_LOGSETTINGS)
        {
        }

        public YaClientData_LogSettings()
            : base(0, CLIENTDATATYPE_LOGSETTINGS)
        {
        }

        public YaClientData_LogSettings (YaClientData_LogSettings o_) : base(o_)
        {
            // Set after base(o_) so the copy is tagged as log settings whatever the base copy
            // assigned.
            m_iObjectType = CLIENTDATATYPE_LOGSETTINGS;
        }

        /// <summary>
        /// Copies every log field through the properties. The password goes through the
        /// sNative_TransInfo_Password string view on both sides instead of assigning the source's
        /// array.
        /// </summary>
        public virtual void CopyFrom(YaClientData_LogSettings o_)
        {
            iLogType = o_.m_iLogType;
            sLogsFilePath = o_.m_sLogsFilePath;
            sNative_ConnectionString = o_.m_sNative_ConnectionString;
            sOLEDB_ConnectionString = o_.m_sOLEDB_ConnectionString;
            sODBC_ConnectionString = o_.m_sODBC_ConnectionString;
            bNative_TransInfo = o_.bNative_TransInfo;
            sNative_TransInfo_User = o_.sNative_TransInfo_User;
            sNative_TransInfo_DLL = o_.sNative_TransInfo_DLL;
            sNative_TransInfo_Password = o_.sNative_TransInfo_Password;
        }

        /// <summary>
        /// Base fields are always copied, the log fields only when o_ is tagged as log settings.
        /// The cast then selects the typed overload above rather than this one, so there is no
        /// recursion.
        /// </summary>
        public override void CopyFrom (YaClientDataObj o_)
        {
			base.CopyFrom(o_);
            switch (o_.iObjectType)
            {
                case CLIENTDATATYPE_LOGSETTINGS:
                    CopyFrom((YaClientData_LogSettings)o_);
                    break;
            }
        }

        public override YaClientDataObj MakeCopy(int i_Action)
        {
            YaClientData_LogSettings oDef = new YaClientData_LogSettings(this);
            oDef.iAction = i_Action;
            return oDef;
        }

        public override YaClientDataObj MakeCopy() { return new YaClientData_LogSettings (this); }

        /// <summary>
        /// Field-by-field comparison of all log settings, with the password compared through
        /// MyHelper.Compare. obj_ must be a YaClientData_LogSettings, since any other type makes
        /// the cast throw.
        /// </summary>
        public override bool Equals(object obj_)
        {
            if (object.ReferenceEquals(this, null))
            {
                return object.ReferenceEquals(obj_, null);
            }

            if (object.ReferenceEquals(obj_, null))
            {
                return false;
            }

            YaClientData_LogSettings p = (YaClientData_LogSettings)obj_;

            if (iLogType != p.iLogType)
            {
                return false;
            }
            if (sLogsFilePath != p.sLogsFilePath)
            {
                return false;
            }
            if (sNative_ConnectionString != p.sNative_ConnectionString)
            {
                return false;
            }
            if (sOLEDB_ConnectionString != p.sOLEDB_ConnectionString)
            {
                return false;
            }
            if (sODBC_ConnectionString != p.sODBC_ConnectionString)
            {
                return false;
            }
            if (bNative_TransInfo != p.bNative_TransInfo)
            {
                return false;
            }
            if (sNative_TransInfo_User != p.sNative_TransInfo_User)
            {
                return false;
            }
            if (sNative_TransInfo_DLL != p.sNative_TransInfo_DLL)
            {
                return false;
            }

            if (!MyHelper.Compare(abNative_TransInfo_Password, p.abNative_TransInfo_Password))
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Null-aware: two nulls are equal, a single null is not, and otherwise Equals decides.
        /// </summary>
        public static bool operator ==(YaClientData_LogSettings left, YaClientData_LogSettings right)
        {
            if (object.ReferenceEquals(right, null))
            {
                return object.ReferenceEquals(left, null);
            }

            if (object.ReferenceEquals(left, null))
            {
                return false;
            }
            return left.Equals((YaClientData_LogSettings)right);
        }

        /// <summary>
        /// Exact negation of ==, with the same null cases.
        /// </summary>
        public static bool operator !=(YaClientData_LogSettings left, YaClientData_LogSettings right)
        {
            if (object.ReferenceEquals(right, null))
            {
                return !object.ReferenceEquals(left, null);
            }

            if (object.ReferenceEquals(left, null))
            {
                return true;
            }
            return !left.Equals((YaClientData_LogSettings)right);
        }

        /// <summary>
        /// XOR of the base hash, the log type and the path and three connection strings; the
        /// transaction-info fields and the password are not mixed in.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return base.GetHashCode() ^
				   m_iLogType.GetHashCode() ^
				   m_sLogsFilePath.GetHashCode() ^
       			   m_sNative_ConnectionString.GetHashCode() ^
				   m_sOLEDB_ConnectionString.GetHashCode() ^
				   m_sODBC_ConnectionString.GetHashCode();
        }

		/// <summary>
		/// For the log-settings type, appends at i_Ofs, moving it past each write: ID, log type,
		/// four strings, the transaction-info flag as a 4-byte 1 or 0, user, DLL, then the password
		/// bytes. Returns false and writes nothing for any other type.
		/// </summary>
		public override bool GetBytes_Fill(int i_ObjectType, ref int i_Ofs)
		{
			switch (i_ObjectType)
			{
				case CLIENTDATATYPE_LOGSETTINGS:
					GetBytes(BitConverter.GetBytes(m_iID), ref i_Ofs);
					GetBytes(BitConverter.GetBytes(m_iLogType), ref i_Ofs);
					GetBytes(MyHelper.GetBytesWithSize(m_sLogsFilePath), ref i_Ofs);
					GetBytes(MyHelper.GetBytesWithSize(m_sNative_ConnectionString), ref i_Ofs);
					GetBytes(MyHelper.GetBytesWithSize(m_sOLEDB_ConnectionString), ref i_Ofs);
					GetBytes(MyHelper.GetBytesWithSize(m_sODBC_ConnectionString), ref i_Ofs);
					int iTI = m_bNative_TransInfo ? 1 : 0;
					GetBytes(BitConverter.GetBytes(iTI), ref i_Ofs);
					GetBytes(MyHelper.GetBytesWithSize(m_sNative_TransInfo_User), ref i_Ofs);
					GetBytes(MyHelper.GetBytesWithSize(m_sNative_TransInfo_DLL), ref i_Ofs);					
					GetBytes(MyHelper.GetBytesWithSize(m_abNative_TransInfo_Password), ref i_Ofs);

					return true;
			}
			return false;
		}
		/// <summary>
		/// Reads the sequence GetBytes_Fill writes, in the same order, and any nonzero flag value
		/// counts as true. Other types leave the object and i_Ofs untouched.
		/// </summary>
		public override void SetBytes_Fill(int i_ObjectType, byte[] ab_, ref int i_Ofs)
		{
			switch (i_ObjectType)
			{
				case CLIENTDATATYPE_LOGSETTINGS:
					m_iID = MyHelper.GetBytes_Int64(ab_, ref i_Ofs);
					m_iLogType = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
					m_sLogsFilePath = MyHelper.GetBytes_String(ab_, ref i_Ofs);
					m_sNative_ConnectionString = MyHelper.GetBytes_String(ab_, ref i_Ofs);
					m_sOLEDB_ConnectionString = MyHelper.GetBytes_String(ab_, ref i_Ofs);
					m_sODBC_ConnectionString = MyHelper.GetBytes_String(ab_, ref i_Ofs);
					int iTI = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
					m_bNative_TransInfo = (iTI == 0) ? false : true;
					m_sNative_TransInfo_User = MyHelper.GetBytes_String(ab_, ref i_Ofs);
					m_sNative_TransInfo_DLL = MyHelper.GetBytes_String(ab_, ref i_Ofs);
					m_abNative_TransInfo_Password = MyHelper.GetBytes_Bytes(ab_, ref i_Ofs);
			
					break;
			}
		}
        /// <summary>
        /// Config name of the log type; any value outside the TYPE_ constants reads as DISABLED, so
        /// 7 gives "DISABLED".
        /// </summary>
        public String sLogType
        {
            get
            {
            switch(iLogType)
            {
				case TYPE_DISABLED:
					return "DISABLED";
				case TYPE_FILE:
                    return "FILE";
                case TYPE_OLEDB:
                    return "OLEDB";
                case TYPE_ODBC:
                    return "ODBC";
				case TYPE_NATIVE:
					return "NATIVE";
				default:
					return "DISABLED";
            }
            }
        }
		/// <summary>
		/// Indents every row for display: each CRLF gains a tab and two spaces, so
		/// "\r\nLOGS_TYPE..." becomes "\r\n\t  LOGS_TYPE...".
		/// </summary>
		public string GetInfo()
		{
			string s_Res = CFGRows_Get().Replace("\r\n", "\r\n\t  ");
			return s_Res;
		}
		/// <summary>
		/// Builds one config row per setting, each preceded by CRLF, so the result starts with a
		/// line break. The type row and the transaction-info flag row are always written, the
		/// others only when their text is non-empty. The password row uses the plain byte-to-string
		/// view, not the decrypted one.
		/// </summary>
		public string CFGRows_Get()
		{
			string s_ = "";

			s_ += "\r\n" + MyHelper.SaveCFG_ParamName_Grow("LOGS_TYPE") + sLogType;
			if (sNative_ConnectionString.Length > 0)
			{
				s_ += "\r\n" + MyHelper.SaveCFG_ParamName_Grow(
					"LOGS_NATIVE_CONNECTIONSTRING") + sNative_ConnectionString;
			}
			if (sLogsFilePath.Length > 0)
			{
				s_ += "\r\n" + MyHelper.SaveCFG_ParamName_Grow(
					"LOGS_FILE_PATH") + sLogsFilePath;
			}

			s_ += "\r\n" + MyHelper.SaveCFG_ParamName_Grow(
					"LOGS_NATIVE_TRANS_INFO_ENABLED") + (bNative_TransInfo ? "1" : "0");
			if (sNative_TransInfo_User.Length > 0)
			{
				s_ += "\r\n" + MyHelper.SaveCFG_ParamName_Grow(
					"LOGS_NATIVE_TRANS_INFO_USER") + sNative_TransInfo_User;
			}
			if (sNative_TransInfo_Password.Length > 0)
			{
				s_ += "\r\n" + MyHelper.SaveCFG_ParamName_Grow(
					"LOGS_NATIVE_TRANS_INFO_PASSWORD") + sNative_TransInfo_Password;
			}
			if (sNative_TransInfo_DLL.Length > 0)
			{
				s_ += "\r\n" + MyHelper.SaveCFG_ParamName_Grow(
					"LOGS_NATIVE_TRANS_INFO_DLL") + sNative_TransInfo_DLL;
			}

			return s_;
		}

    }

    /// <summary>
    /// Client-data record holding a relation name and an integer dependency type, serialized as a
    /// 4-byte length followed by the payload.
    /// </summary>
    public class YaClientData_LockedDep : YaClientData
    {
        public YaClientData_LockedDep() : base (0, CLIENTDATATYPE_LOCKEDDEP)
        {
        }

        /// <summary>
        /// The base copy handles the shared fields; the two fields of this class are copied here.
        /// </summary>
        public YaClientData_LockedDep(YaClientData_LockedDep o_) : base(o_)
        {
            m_iDepType = o_.m_iDepType;
            m_sRelation = o_.m_sRelation;
        }

        public override YaClientDataObj MakeCopy(int i_Action)
        {
            YaClientData_LockedDep oDef = new YaClientData_LockedDep(this);
            oDef.iAction = i_Action;
            return oDef;
        }

        public override YaClientDataObj MakeCopy() { return new YaClientData_LockedDep(this); }

        private int m_iDepType;
        public int iDepType
        {
            set { m_iDepType = value; }
            get { return m_iDepType; }
        }

        private string m_sRelation;
        public string sRelation
        {
            set { m_sRelation = value; }
            get { return m_sRelation; }
        }

        /// <summary>
        /// Writes type, action, relation and dependency type into the reusable 2048-byte
        /// m_abRes_ForGetBytes, then returns a new array holding a 4-byte length followed by that
        /// payload. For example, a 26-byte payload gives a 30-byte array whose first 4 bytes hold
        /// 26. The ID is not part of this layout.
        /// </summary>
        public override Byte [] GetBytes()
        {
            if (m_abRes_ForGetBytes == null)
            {
                m_abRes_ForGetBytes = new Byte[2048];
            }
            int iOfsCurrent = 0;
            GetBytes(BitConverter.GetBytes(m_iObjectType), ref iOfsCurrent);
            GetBytes(BitConverter.GetBytes(m_iAction), ref iOfsCurrent);
            GetBytes(MyHelper.GetBytesWithSize(m_sRelation), ref iOfsCurrent);
            GetBytes(BitConverter.GetBytes(m_iDepType), ref iOfsCurrent);
            
            // Marshal.SizeOf of an int is 4, the width of the length prefix.
            int iOfs = Marshal.SizeOf(iOfsCurrent);
            int iOfsCurrent2 = 0;

            Byte[] abRes = new Byte[iOfsCurrent + iOfs];
            GetBytes(BitConverter.GetBytes(iOfsCurrent), ref iOfsCurrent2, ref abRes);

            Array.Copy(m_abRes_ForGetBytes, 0, abRes, iOfsCurrent2, iOfsCurrent);

            return abRes;
        }

        public override void SetBytes(Byte[] ab_)
        {
            SetBytes(ab_, 0);
        }

        /// <summary>
        /// Reads the layout GetBytes produces, starting at i_Ofs. The size prefix is read only to
        /// step over it, then the fields follow in the same order as they were written.
        /// </summary>
        public override void SetBytes(Byte[] ab_, int i_Ofs)
        {
            int iOfsCurrent = i_Ofs;
            int iSize = MyHelper.GetBytes_Int32(ab_, ref iOfsCurrent);

            m_iObjectType = MyHelper.GetBytes_Int32(ab_, ref iOfsCurrent);
            m_iAction = MyHelper.GetBytes_Int32(ab_, ref iOfsCurrent);
            m_sRelation = MyHelper.GetBytes_String(ab_, ref iOfsCurrent);
            m_iDepType = MyHelper.GetBytes_Int32(ab_, ref iOfsCurrent);
        }

        /// <summary>
        /// Serializes only the relation name, into a local 1024-byte buffer, with the same 4-byte
        /// length prefix as GetBytes.
        /// </summary>
        public override byte[] GetBytes_ForIBE()
        {
            byte[] abRes = new byte[1024];
            int iOfsCurrent = 0;
            GetBytes(MyHelper.GetBytesWithSize(m_sRelation), ref iOfsCurrent, ref abRes);

            int iOfs = Marshal.SizeOf(iOfsCurrent);
            int iOfsCurrent2 = 0;

            Byte[] abRes2 = new Byte[iOfsCurrent + iOfs];

            GetBytes(BitConverter.GetBytes(iOfsCurrent), ref iOfsCurrent2, ref abRes2);

            Array.Copy(abRes, 0, abRes2, iOfsCurrent2, iOfsCurrent);

            return abRes2;
        }
    }

    /// <summary>
    /// Snapshot holding an ID, log type, server style, server time and a list of client-data
    /// objects.
    /// </summary>
    public class YaCDSnapShot
    {
        private Int64 m_iID;
        private Int32 m_iLogType;
        private Int32 m_iServerStyle;

        public YaCDSnapShot()
        {
        }

        /// <summary>
        /// Deep copy: each client-data object is duplicated through its own MakeCopy, so editing
        /// the copy's entries leaves the source untouched. The frozen query list keeps its field
        /// initializer, so it starts empty.
        /// </summary>
        public YaCDSnapShot(YaCDSnapShot o_)
        {
            m_iID = o_.m_iID;
            m_iLogType = o_.m_iLogType;
            m_dtServer = o_.m_dtServer;
            m_iServerStyle = o_.m_iServerStyle;
            m_loClientData = new List<YaClientDataObj>();

            foreach (YaClientDataObj obj_ in o_.loClientData)
            {
                m_loClientData.Add(obj_.MakeCopy());
            }
        }

        public Int32 iServerStyle
        {
            set { m_iServerStyle = value; }
            get { return m_iServerStyle; }
        }

        public Int32 iLogType
        {
            set { m_iLogType = value; }
            get { return m_iLogType; }
        }

        public Int64 iID
        {
            set { m_iID = value; }
            get { return m_iID; }
        }

		/// <summary>
		/// Exposed without a setter, so callers change the contents but never replace the list.
		/// </summary>
		private List<YaClientDataObj> m_loClientData = new List<YaClientDataObj>();
        public List<YaClientDataObj> loClientData
        {
            get { return m_loClientData; }
        }


		private List<YaClientDataObj> m_loLatestQueryes_Frozen = new List<YaClientDataObj>();
        public List<YaClientDataObj> loLatestQueryes_Frozen
        {
            get { return m_loLatestQueryes_Frozen; }
        }

        /// <summary>
        /// Positional access into loClientData; an index outside 0 to Count-1 throws as List does.
        /// </summary>
        public YaClientDataObj this[Int32 i_]
        {
            get { return m_loClientData[i_]; }
            set { m_loClientData[i_] = value; }
        }

        /// <summary>
        /// Stamped with MyHelper.Now when the snapshot is created; the copy constructor overwrites
        /// it with the source's time.
        /// </summary>
        private DateTime m_dtServer = MyHelper.Now;

        public DateTime dtServer
        {
            set { m_dtServer = value; }
            get { return m_dtServer; }
        }

        /// <summary>
        /// Returns the first non-null entry with the ID, or null. Entries that are not
        /// YaClientData are skipped during the loop.
        /// </summary>
        public YaClientData Get_OnID(Int64 i_ID)
        {
            foreach (YaClientDataObj oObj in m_loClientData)
            {
                YaClientData oCD = oObj as YaClientData;
                if (oCD != null)
                {
                    if (oCD.iID == i_ID)
                    {
                        return oCD;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Counts entries whose object type equals i_ObjectType, giving 0 for an empty list.
        /// </summary>
        public Int32 CountOnObjectType(Int32 i_ObjectType)
        {
            Int32 iRes = 0;
            for (Int32 i = 0; i < m_loClientData.Count; i++)
            {
                YaClientDataObj cdObj = m_loClientData[i];
                if (cdObj.iObjectType == i_ObjectType)
                {
                    iRes++;
                }
            }
            return iRes;
        }

    }

    /// <summary>
    /// Bindable list of RegInfo entries, one per matching XML file in a folder; each Add raises the
    /// list-changed notification bound controls listen to.
    /// </summary>
    public class RegInfoBindingList : System.ComponentModel.BindingList<RegInfo>
    {
        /// <summary>
        /// Clears first, so a missing folder leaves the list empty and returns false. Only entries
        /// named with the RegInfo default prefix and ending in .xml are considered, and each one is
        /// loaded by its own RegInfo.
        /// </summary>
        public bool Load(string s_Path)
        {
            this.Clear();

            DirectoryInfo dir = new DirectoryInfo(s_Path);
            if(!dir.Exists)
            {
                return false;
            }
            FileSystemInfo[] afiles = dir.GetFileSystemInfos(RegInfo.m_sDefFileNameWOExt + "*.xml");
            if (afiles == null)
            {
                return false;
            }

            foreach (FileSystemInfo file in afiles)
            {
                // Directories whose names fit the pattern are skipped; only files are loaded.
                if (file is System.IO.FileInfo)
                {
                    RegInfo oNew = new RegInfo();
                    oNew.Load(file.FullName);
                    this.Add(oNew);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the one fixed name formed from the default prefix and ".xml".
        /// </summary>
        public string GenName()
        {
            string sRes = RegInfo.m_sDefFileNameWOExt + ".xml";
            return sRes;
        }

        /// <summary>
        /// Index of the first entry whose FileName equals s_ under ordinal, case-sensitive string
        /// ==, or -1 when none does.
        /// </summary>
        public int GetIndex_OnFileName(string s_)
        {
            for (int i = 0; i < this.Count; i++)
            {
                RegInfo oRI = this[i];
                if (oRI.FileName == s_)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Checks whether a TCP port is free by trying to bind a listener to it.
    /// </summary>
    public class PortTester
    {
        /// <summary>
        /// The address a listener on s_Interface binds. A leading "*" or the word "all" (any case,
        /// with surrounding spaces allowed) means every interface, a literal address is used as
        /// given (it may have no reverse name), and any other name gives its first resolved address.
        /// </summary>
        public static System.Net.IPAddress InterfaceAddress(string s_Interface)
        {
            if (s_Interface.IndexOf("*") == 0 || s_Interface.ToLower().Trim() == "all")
                return System.Net.IPAddress.Any;
            System.Net.IPAddress addr;
            // Literal addresses skip DNS. Other names go to Dns.GetHostEntry, which throws for an
            // unresolvable name, and the first listed address may be of either family.
            if (!System.Net.IPAddress.TryParse(s_Interface, out addr))
                addr = System.Net.Dns.GetHostEntry(s_Interface).AddressList[0];
            return addr;
        }

        /// <summary>
        /// Returns false only when a listener could bind and release the port, so every failure
        /// counts as used, including bad interface names and out-of-range ports. SocketException,
        /// which covers a port already bound and a failed name lookup, returns true without
        /// logging; other exceptions are logged first.
        /// </summary>
        public bool ListenerPortUsed(string s_Interface, int i_ListenerPort)
        {
            System.Net.Sockets.TcpListener listener = null;

            try
            {
                listener = new System.Net.Sockets.TcpListener(InterfaceAddress(s_Interface), i_ListenerPort);


                // Asks for exclusive use, so the test bind fails instead of sharing the port when
                // another socket holds it.
                listener.ExclusiveAddressUse = true;
                listener.Start();
                // Stop releases the port straight away, so the test leaves nothing bound.
                listener.Stop();
            }
            catch (System.ArgumentNullException e)
            {
                MyError.ErrorLog("ArgumentNullException: " + e);
                return true;
            }
            catch (System.Net.Sockets.SocketException e)
            {
                return true;
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
                return true;
            }

            return false;
        }

    }
}
