/*
 * Relays database client connections and serves viewer (monitor) connections. Start loads the
 * configuration and launches two polling listener threads. Each accepted client socket becomes a
 * YaClient attached to serverFb:portYa and queued in m_loClientsNew; each viewer connection
 * becomes a ViewerInstant. The client listener also starts a periodic main tick that measures CPU
 * use per client, pushes client data to monitors, merges queued clients into m_loClients, drops
 * finished clients and monitors, and disconnects idle clients. Monitors call the remaining methods
 * to kill, disconnect, ping or flag clients and to edit priority, subnet, restriction, log and
 * query-replacement settings.
 */
namespace FBScanner
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Management;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Text;
    using System.Threading;
    using System.Configuration.Install;
    using System.Collections.ObjectModel;

    using FBScannerPublic;

    public class YaServer
    {
        /// <summary>
        /// Client IDs start at 1 and monitor IDs at 1&lt;&lt;30, so the first GEN_Client call
        /// returns 2 and the first GEN_Monitor call returns 1073741825. The two ranges stay apart
        /// until about a billion client IDs have been issued.
        /// </summary>
        private static int m_iGEN_Client = 1;
        private static int m_iGEN_Monitor = 1 << 30;

        /// <summary>
        /// Interlocked.Increment lets the listener threads call this concurrently, and it returns
        /// the value after the increment, so no two callers get the same ID.
        /// </summary>
        public static int GEN_Client()
        {
            return System.Threading.Interlocked.Increment(ref m_iGEN_Client);
        }
        public static int GEN_Monitor()
        {
            return System.Threading.Interlocked.Increment(ref m_iGEN_Monitor);
        }

        private static System.Threading.Timer timerGC = null;
        /// <summary>
        /// Starts a timer that forces a full collection every 2 minutes (1000*60*2 = 120000 ms),
        /// first firing 2 minutes after the call; a second call while the timer exists does
        /// nothing.
        /// </summary>
        public static void GC_Start()
        {
            if (timerGC != null) return;

            TimerCallback timerCallback = new TimerCallback(OnTimer_GC);
            timerGC = new System.Threading.Timer(timerCallback, null, 1000 * 60 * 2, 1000 * 60 * 2);
        }
        /// <summary>
        /// Runs on a thread-pool thread; any exception is logged so it does not escape the timer
        /// callback.
        /// </summary>
        public static void OnTimer_GC(Object state)
        {
            try
            {
                GC.Collect();
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
        }
        /// <summary>
        /// Disposing and nulling the timer lets a later GC_Start create a fresh one.
        /// </summary>
        public static void GC_Stop()
        {
            if (timerGC == null) return;

            timerGC.Dispose();
            timerGC = null;
        }
        #region writing to log
        /// <summary>
        /// Created in the constructor and configured from oLogSettings in Set; statements from
        /// clients reach it through OnClient_Log, and CloseLog writes it out and stops it.
        /// </summary>
        FBScannerLogServer m_oLog;
        public FBScannerLogServer oLog { get { return m_oLog; } }
        #endregion
        #region Variables

        /// <summary>
        /// Bit flags tested against m_oCFG.iServerStyle by TestStyle: value 1 makes the client
        /// listener refuse new connections, value 64 switches the profiler's data collection.
        /// </summary>
        private const int ServerStyle_BlockConnections = 1;
        private const int ServerStyle_ProfilerCollectData = 64;
        /// <summary>
        /// SetLogType accepts only values from LogType_None to LogType_Max, that is 0 through 4
        /// inclusive.
        /// </summary>
        private const int LogType_None = 0;
        private const int LogType_Max = 4;
        /// <summary>
        /// Values of i_Param in GetBytes_ForIBE: 0 filters clients by database name ignoring case,
        /// 1 filters by the exact name.
        /// </summary>
        private const int IBE_Filter_DbEq = 0;
        private const int IBE_Filter_DbEqCS = 1;

        /// <summary>
        /// Holds every configurable setting; LoadCFG fills it, and many properties below read or
        /// write it directly, some of them saving it at once.
        /// </summary>
        YaServerCFG m_oCFG = new YaServerCFG();
        SubnetNameList m_oSubnetNameList = new SubnetNameList();

        /// <summary>
        /// Set by Start and cleared by Stop; a non-null m_oThreadClient is what marks the server as
        /// started for Start, Stop and Join.
        /// </summary>
        Thread m_oThreadClient = null;
        Thread m_oThreadMonitor = null;

        /// <summary>
        /// Created by the client listener thread only after its port is bound, so no main ticks run
        /// if that bind fails; Stop disposes it.
        /// </summary>
        System.Threading.Timer timerMain = null;

        bool m_bManualStop = false; // true = manual stop
        bool m_bRunClient = false;  // true = client listener is running
        bool m_bRunMonitor = false; // true = monitor listener is running

        /// <summary>
        /// Default upper limit 0xff (255), read and written through uiFBProtocolVersionMax.
        /// </summary>
        uint m_uiFBProtocolVersionMax = 0xff;

        static Mutex mutexMainLoop = new Mutex(); // для блокирования множественного запуска OnTimer_Main

        #region Collection's
        /// <summary>
        /// Built in the constructor with this server as owner and fed every statement by
        /// OnClient_Log. The client and monitor lists below come in pairs: listener threads add to
        /// the ...New list, and the main tick moves those entries into the main list in
        /// CheckClients and CheckMonitors, both of which take the New list's lock first and the
        /// main list's lock inside it.
        /// </summary>
        StatementProfiler m_oProfiler = null;
        // Default Clients
        List<YaClient> m_loClients = new List<YaClient>();
        // New attached Clients
        List<YaClient> m_loClientsNew = new List<YaClient>();

        // Default Monitors
        List<ViewerInstant> m_loMonitors = new List<ViewerInstant>();
        // New attached Monitors
        List<ViewerInstant> m_loMonitorsNew = new List<ViewerInstant>();
        #endregion
        /// <summary>
        /// Clock reading of the previous CheckPerformance pass; the difference to the current
        /// reading is the period passed to each client's processor-time update.
        /// </summary>
        long iPrevCheckClock = FBScannerPublic.MyHelper.ClockNow64;

        /// <summary>
        /// Listener-process CPU times at the previous measured pass. They start at zero, so the
        /// first non-classic measurement attributes all CPU the listener process has used since it
        /// began.
        /// </summary>
        TimeSpan m_tsUserProcessorTime_Prev = new TimeSpan(0);
        TimeSpan m_tsPrivilegedProcessorTime_Prev = new TimeSpan(0);

        /// <summary>
        /// Shared pinger for PingAll and PingID; its completion callback is registered again on
        /// each of those calls.
        /// </summary>
        MyPing m_oMyPing = new MyPing();

        /// <summary>
        /// Loaded in LoadCFG; RestrictionsGet, RestrictionsSet, RestrictionsDel and
        /// GetRestriction_On_DBUser lock this object itself while reading or editing it.
        /// </summary>
        YaClientData_RestrictionList m_oRestrictionList = new YaClientData_RestrictionList();

        public EventListener m_oEventListener = new EventListener();

        /// <summary>
        /// Given an ID from FBScannerLogServer.GEN_ID__Mem at construction;
        /// QueryReplacementsProcess consults it for each SQL command only while ibEnabled equals 1.
        /// </summary>
        YaClientData_QueryReplacementSettings m_oQueryReplacementSettings = new YaClientData_QueryReplacementSettings(FBScannerLogServer.GEN_ID__Mem());
        #endregion Variables

        /// <summary>
        /// Handlers receive the error text; when none is attached, OnTrouble stops the server
        /// instead.
        /// </summary>
        public delegate void OnTroubleDelegate(object sender, string s_Error);
        private OnTroubleDelegate m_OnTrouble;

        /// <summary>
        /// The log server is created before the profiler, and the profiler receives this server as
        /// its owner.
        /// </summary>
        public YaServer()
        {
            m_oLog = new FBScannerLogServer();
            m_oProfiler = new StatementProfiler(this);
        }

        /// <summary>
        /// Applies the affinity mask first, then passes the log settings to the log server and the
        /// whole configuration to the profiler. An affinity of 0 leaves the current mask unchanged,
        /// because the iAffinity setter ignores 0.
        /// </summary>
        public void Set(YaServerCFG o_CFG)
        {
            iAffinity = o_CFG.iAffinity;

            m_oLog.Set(o_CFG.oLogSettings);
            m_oProfiler.Set(o_CFG);
        }

        /// <summary>
        /// Order matters: the configuration is loaded and applied before subnet names, restrictions
        /// and query-replacement settings are read from their own storage. The cast reaches the
        /// loading method through the YaCFGLoader type.
        /// </summary>
        public void LoadCFG()
        {
            ((YaCFGLoader)m_oCFG).LoadCFG();
            Set(m_oCFG);
            m_oSubnetNameList.LoadFromFile();
            // m_oRestrictionList
            m_oRestrictionList.Load();
            m_oRestrictionList.AutoLoadRegister();
            // m_oQueryReplacementSettings
            m_oQueryReplacementSettings.Load();
            m_oQueryReplacementSettings.AutoLoadRegister();
        }

        public SubnetNameList oSubnetNameList { get { return m_oSubnetNameList; } }

        /// <summary>
        /// Calling Start twice is harmless, because a live client thread makes it return at once.
        /// Each listener thread gets a 0x20000-byte (128 KB) stack and runs as a background thread,
        /// so it does not keep the process alive on its own.
        /// </summary>
        public void Start()
        {
            try
            {
                if (m_oThreadClient != null) return;

                // Configuration is reloaded on every start, so edits made while stopped take
                // effect; m_bManualStop is then cleared so both listener loops keep running.
                LoadCFG();
                //
                m_bManualStop = false;
                //
                m_oThreadClient = new Thread(new ThreadStart(Run_ListenerClients), 0x20000);
                m_oThreadMonitor = new Thread(new ThreadStart(Run_ListenerMonitors), 0x20000);

                m_oThreadClient.IsBackground = true;
                m_oThreadMonitor.IsBackground = true;

                m_oThreadClient.Start();
                if (m_oThreadMonitor != null) m_oThreadMonitor.Start();

                // The event listener starts after both threads and is stopped near the end of
                // Stop.
                m_oEventListener.Start();
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
        }


        /// <summary>
        /// Blocks until the client listener thread ends; the monitor thread is not awaited, and
        /// nothing happens if the server was never started.
        /// </summary>
        public void Join()
        {
            try
            {
                if (m_oThreadClient == null) return;

                m_oThreadClient.Join();
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
        }

        /// <summary>
        /// Synchronized accessors lock on this instance, so handlers can be attached or removed
        /// from several threads.
        /// </summary>
        public event OnTroubleDelegate OnTroubleEvent
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add { m_OnTrouble += value; }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { m_OnTrouble -= value; }
        }

        /// <summary>
        /// Called by a listener thread when its port cannot be bound. With no subscriber the server
        /// stops itself, which runs Stop on that same listener thread.
        /// </summary>
        public void OnTrouble(string s_Error)
        {
            if (m_OnTrouble != null)
                m_OnTrouble(this, s_Error);
            else
                Stop();
        }

        /// <summary>
        /// Takes the thread and timer references first so that clearing the fields at the end does
        /// not affect the shutdown steps. The order is: raise the stop flag, wait for the listener
        /// loops, dispose the main timer, disconnect all clients, run one final main tick, close
        /// the log, abort any listener thread other than the caller, then stop the event listener.
        /// </summary>
        public void Stop()
        {
            try
            {
                Thread oThreadClient = m_oThreadClient;
                Thread oThreadMonitor = m_oThreadMonitor;
                System.Threading.Timer oTimerMain = timerMain;
                if (oThreadClient == null) return;

                // stop all working threads
                m_bManualStop = true;

                // wait for threads stop
                for (int i = 0; m_bRunClient || m_bRunMonitor; i++)
                {
                    // Caps the wait at 25 rounds of 200 ms, about 5 seconds. When Stop runs on a
                    // listener thread through OnTrouble, that thread's run flag is still set, so
                    // the full wait elapses.
                    if (i >= 25) break;
                    Thread.Sleep(200);
                }

                // try stop Timer
                if (oTimerMain != null) oTimerMain.Dispose();

                // Close all clients
                DisconnectAll();

                // One last main tick after the timer is disposed merges clients that arrived late,
                // removes finished ones and sends final data to the monitors before the log is
                // closed. If a timer tick is still running after 100 ms, this call is skipped by
                // the tick's mutex.
                OnTimer_Main(this);

                // Close log
                CloseLog();

                // stop all threads
                try
                {
                    // The current-thread check keeps Stop from aborting itself when it was reached
                    // from a listener thread through OnTrouble; failures from Abort are ignored.
                    if (oThreadClient != null && oThreadClient != Thread.CurrentThread) oThreadClient.Abort();
                }
                catch (Exception)
                { }
                try
                {
                    if (oThreadMonitor != null && oThreadMonitor != Thread.CurrentThread) oThreadMonitor.Abort();
                }
                catch (Exception)
                { }

                m_oEventListener.Stop();

                // Clearing the thread field is what lets a later Start run again.
                m_oThreadClient = null;
                m_oThreadMonitor = null;
                timerMain = null;
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
        }

        /// <summary>
        /// Returns false when the PID does not exist or the priority cannot be set, since
        /// GetProcessById and the PriorityClass setter throw in those cases and the catch swallows
        /// them.
        /// </summary>
        public bool Priority_OnPID(int i_PID, ProcessPriorityClass e_Priority)
        {
            try
            {
                Process proc = Process.GetProcessById(i_PID);
                if (proc == null) return false;

                proc.PriorityClass = e_Priority;
                return true;
            }
            catch
            { }

            return false;
        }

        /// <summary>
        /// Only the first merged client whose iID matches contributes; an unknown ID yields an
        /// empty list.
        /// </summary>
        public List<YaClientDataObj> LockedDependencies_OnID(long i_ID)
        {
            List<YaClientDataObj> lo_Result = new List<YaClientDataObj>();
            try
            {
                lock (m_loClients)
                {
                    foreach (YaClient o_Client in m_loClients)
                    {
                        if (o_Client.iID != i_ID) continue;

                        lo_Result.AddRange(o_Client.LockedDependencies_Get());
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
            return lo_Result;
        }

        /// <summary>
        /// Reads the bounded history kept by LatestQueryes_Add. An entry qualifies when its
        /// iNumPerConnect is greater than i_FrozenFromNum and either its attachment or its
        /// transaction ID equals i_ID; with i_FrozenFromNum 10, entries numbered 11 and above are
        /// returned.
        /// </summary>
        public List<YaClientDataObj> LatestQuery_Frozen_OnID(long i_ID, int i_FrozenFromNum)
        {
            List<YaClientDataObj> lo_Result = new List<YaClientDataObj>();
            try
            {
                lock (m_loLatestQueryes)
                {
                    foreach (YaClientData o_CD in m_loLatestQueryes)
                    {
                        if (o_CD.iNumPerConnect <= i_FrozenFromNum) continue;
                        if (o_CD.iAttachmentID != i_ID && o_CD.iTransactionID != i_ID) continue;

                        lo_Result.Add(o_CD);
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
            return lo_Result;
        }
        /// <summary>
        /// Unlike the frozen history, this asks every merged client for its own recent statements
        /// matching i_ID and concatenates them in list order.
        /// </summary>
        public List<YaClientDataObj> LatestQuery_Warm_OnID(long i_ID)
        {
            List<YaClientDataObj> lo_Result = new List<YaClientDataObj>();
            try
            {
                lock (m_loClients)
                {
                    foreach (YaClient o_Client in m_loClients)
                    {
                        if (null == o_Client) continue;

                        lo_Result.AddRange(o_Client.LatestQuery_Get(i_ID));
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
            return lo_Result;
        }
        /// <summary>
        /// Returns false when no merged client has that PID; otherwise it returns the client's
        /// ProcessKill result.
        /// </summary>
        public bool KillProcess_OnPID(int i_PID, ViewerInstant ya_Monitor)
        {
            YaClient o_Client = GetClient_OnPID(i_PID);
            if (null == o_Client) return false;
            return o_Client.ProcessKill(ya_Monitor);
        }
        /// <summary>
        /// IDs of 0 or below are rejected. The client is found under the list lock, but ProcessKill
        /// is called after the lock is released, so a slow kill does not hold up other users of the
        /// list.
        /// </summary>
        public bool KillProcess_OnID(long i_ID, ViewerInstant ya_Monitor)
        {
            if (i_ID <= 0) return false;

            YaClient o_Client = null;
            try
            {
                lock (m_loClients)
                {
                    foreach (YaClient o_ in m_loClients)
                    {
                        if (null == o_) continue;

                        if (o_.iID != i_ID) continue;
                        o_Client = o_;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }

            if (null == o_Client) return false;
            return o_Client.ProcessKill(ya_Monitor);
        }

        /// <summary>
        /// Sets or clears bits on the first client with that ID. Example: flags 0b0101 with
        /// i_ClientFlags 0b0100 and b_Set false gives 0b0001. Returns whether a client was found.
        /// </summary>
        public bool ClientFlags_OnID(long i_ID, long i_ClientFlags, bool b_Set, ViewerInstant ya_Monitor)
        {
            bool b_Result = false;

            try
            {
                lock (m_loClients)
                {
                    foreach (YaClient o_ in m_loClients)
                    {
                        if (null == o_) continue;
                        if (o_.iID != i_ID) continue;

                        if (b_Set) o_.iFlags = o_.iFlags | i_ClientFlags;
                        else o_.iFlags = o_.iFlags & ~i_ClientFlags;

                        b_Result = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }

            return b_Result;
        }

        /// <summary>
        /// Disconnects the first merged client with that ID while holding the list lock; clients
        /// still waiting in m_loClientsNew are not searched.
        /// </summary>
        public bool Disconnect_OnID(long i_ID, ViewerInstant ya_Monitor)
        {
            bool b_Result = false;

            try
            {
                lock (m_loClients)
                {
                    foreach (YaClient o_Client in m_loClients)
                    {
                        if (null == o_Client) continue;

                        if (o_Client.iID != i_ID) continue;

                        o_Client.Disconnect(ya_Monitor);
                        b_Result = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }

            return b_Result;
        }

        /// <summary>
        /// Matches on PID instead of ID; only the first matching client is disconnected, even if
        /// several share the PID.
        /// </summary>
        public bool Disconnect_OnPID(int i_PID, ViewerInstant ya_Monitor)
        {
            bool b_Result = false;

            try
            {
                lock (m_loClients)
                {
                    foreach (YaClient o_Client in m_loClients)
                    {
                        if (null == o_Client) continue;

                        if (o_Client.iPID != i_PID) continue;

                        o_Client.Disconnect(ya_Monitor);
                        b_Result = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }

            return b_Result;
        }

        /// <summary>
        /// Covers both lists, so clients accepted but not yet merged are closed too. Each list is
        /// locked separately, and a failure in the first does not skip the second.
        /// </summary>
        public void DisconnectAll()
        {
            try
            {
                lock (m_loClientsNew)
                {
                    if (m_loClientsNew.Count > 0)
                    {
                        foreach (YaClient ya_Client in m_loClientsNew)
                        {
                            if (null == ya_Client) continue;
                            ya_Client.Disconnect();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }

            try
            {
                lock (m_loClients)
                {
                    if (m_loClients.Count > 0)
                    {
                        foreach (YaClient ya_Client in m_loClients)
                        {
                            if (null == ya_Client) continue;
                            ya_Client.Disconnect();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
        }

        /// <summary>
        /// Polls Pending every 200 ms instead of blocking in Accept, so the loop notices
        /// m_bManualStop within about 200 ms. Each accepted connection is handed to RunMonitor on
        /// this thread. Bind failures because the port is taken or access is denied go through
        /// OnTrouble, and other errors are only logged. m_bRunMonitor is set only after the
        /// listener starts and is cleared on every exit, which is what Stop waits for.
        /// </summary>
        public void Run_ListenerMonitors()
        {
            try
            {
                // "*" or "all" binds to every interface, otherwise the address the setting names.
                TcpListener oTcpListener = new TcpListener(PortTester.InterfaceAddress(m_oCFG.serverMonitor), m_oCFG.portMonitor);

                // Binds exclusively on Windows only, for the reason given in Run_ListenerClients.
                oTcpListener.ExclusiveAddressUse = Environment.OSVersion.Platform == PlatformID.Win32NT;
                oTcpListener.Start();

                m_bRunMonitor = true;

                // Loop until stopped
                while (!m_bManualStop)
                {
                    // wait for a pending connection
                    if (!oTcpListener.Pending())
                    {
                        Thread.Sleep(200);
                        continue;
                    }

                    // Accept a new monitor connection
                    RunMonitor(oTcpListener.AcceptTcpClient());
                }

                oTcpListener.Stop();
            }
            catch (ArgumentNullException e)
            {
                MyError.ErrorLog(m_oCFG.serverMonitor + ":" + m_oCFG.portMonitor);
                MyError.ErrorLog("ArgumentNullException: " + e);
            }
            catch (SocketException e)
            {
                if (e.SocketErrorCode == SocketError.AddressAlreadyInUse
                    || e.SocketErrorCode == SocketError.AccessDenied)
                {
                    string sPort = "";
                    // A wildcard interface is left out of the message: with serverMonitor "*" and
                    // port 3051 the text reads "Port [3051] already in use."
                    if (m_oCFG.serverMonitor != "*") sPort = sPort + m_oCFG.serverMonitor + ":";
                    sPort = sPort + m_oCFG.portMonitor.ToString();
                    MyError.EventLog("Port [" + sPort + "] already in use.\n");
                    MyError.Log("Port [" + sPort + "] already in use.");
                    OnTrouble("Port [" + sPort + "] already in use.");
                }
                else
                {
                    MyError.ErrorLog(m_oCFG.serverMonitor + ":" + m_oCFG.portMonitor);
                    MyError.ErrorLog("SocketException: " + e);
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog(m_oCFG.serverMonitor + ":" + m_oCFG.portMonitor);
                MyError.ErrorLog("Exception: " + e);
            }

            // service was stopped by request;
            m_bRunMonitor = false;
        }

        /// <summary>
        /// Cached PID of the process owning the database listener port: 0 means not yet resolved
        /// and -1 means the last lookup failed. ListenerProcessPID maintains it, and
        /// CheckPerformance resets it to 0 on process errors.
        /// </summary>
        int m_iListenerProcessPID = 0;

        /// <summary>
        /// Tries the process listening on the given port first, then the process of the configured
        /// service when a service name is set. A successful lookup also records the process name in
        /// sServerCSProcess, which ListenerProcessPID later uses to detect a reused PID. Returns -1
        /// when both lookups fail.
        /// </summary>
        private int FindOwnerProcessPID(int i_PortListener)
        {
            string s_ServerCSProcess = null;
            int i_PID = 0;

            if (YaIPHlpApi.GetPID_OnListenerPort(i_PortListener, out s_ServerCSProcess, out i_PID) == 0)
            {
                sServerCSProcess = s_ServerCSProcess;
                return i_PID;
            }
            // служба запущена?
            string s_ServiceName = sServiceCSName;
            if (0 < s_ServiceName.Length)
            {
                if (YaIPHlpApi.GetPID_OnServiceName(s_ServiceName, out s_ServerCSProcess, out i_PID) == 0)
                {
                    sServerCSProcess = s_ServerCSProcess;
                    return i_PID;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the cached PID after checking that a process with it still exists and has the
        /// expected name; otherwise it resolves the owner again. Returns 0 with a null process when
        /// the owner is unknown, and the PID with a null process when the process vanished between
        /// lookup and opening.
        /// </summary>
        public int ListenerProcessPID(out Process process_)
        {
            if (0 < m_iListenerProcessPID)
            {//checking yaServer
                try
                {
                    process_ = Process.GetProcessById(m_iListenerProcessPID);
                    // A different name means the PID now belongs to another program, so the cache
                    // is dropped and resolved again below.
                    if (process_.ProcessName != sServerCSProcess)
                    {
                        m_iListenerProcessPID = 0; // process changed
                    }
                }
                catch // if process died
                {
                    m_iListenerProcessPID = 0;
                    process_ = null;
                }
            }

            if (0 >= m_iListenerProcessPID)
            {//get yaServer by safe way
                m_iListenerProcessPID = FindOwnerProcessPID(m_oCFG.portYa);
            }

            // A failed lookup leaves -1 cached, and since -1 also passes the 0 >= check above, the
            // next call tries FindOwnerProcessPID again.
            if (0 > m_iListenerProcessPID)
            {
                process_ = null;
                return 0; // unknown process
            }

            if (0 < m_iListenerProcessPID)
            {//get yaServer on pid
                try
                {
                    process_ = Process.GetProcessById(m_iListenerProcessPID);
                }
                catch // process died 
                {
                    process_ = null; // process died
                }
            }
            else
            {
                process_ = null; // unknown process
            }

            return m_iListenerProcessPID;
        }

        /// <summary>
        /// Создает TCP слушателя - по параметрам из конфига
        /// </summary>
        public TcpListener ListenerClient_New(int i_Port)
        {
            // The bound address comes from serverClient, while the port is the caller's choice.
            return new TcpListener(PortTester.InterfaceAddress(m_oCFG.serverClient), i_Port);
        }

        /// <summary>
        /// Listens for client connections until m_bManualStop is set, and creates the main timer:
        /// first tick after 1000 ms, then every iRefreshTime ms. While the BlockConnections bit is
        /// set, the listening socket is stopped entirely, so new connections are refused at the TCP
        /// level, and it is restarted once the bit clears. b_Pending records whether the socket is
        /// currently listening.
        /// </summary>
        public void Run_ListenerClients()
        {
            bool b_Pending = true;
            try
            {
                TcpListener oTcpListener = ListenerClient_New(m_oCFG.portClient);

                // Exclusive on Windows only: under Mono the flag turns SO_REUSEADDR off, and Linux
                // then refuses to bind a port whose closed connections still wait (TIME_WAIT).
                oTcpListener.ExclusiveAddressUse = Environment.OSVersion.Platform == PlatformID.Win32NT;
                oTcpListener.Start();

                System.Threading.TimerCallback timerCallback = new System.Threading.TimerCallback(OnTimer_Main);
                timerMain = new System.Threading.Timer(timerCallback, this, 1000, m_oCFG.iRefreshTime);

                m_bRunClient = true;

                // Loop until stopped
                while (true)
                {
                    // wait for a pending connection
                    if (b_Pending && !oTcpListener.Pending())
                    {
                        // check stop request
                        if (m_bManualStop) break;
                        // check restricion flag
                        if (TestStyle(ServerStyle_BlockConnections))
                        {
                            // Blocking closes the listening socket instead of rejecting each
                            // accept; control falls through with b_Pending false.
                            oTcpListener.Stop();
                            b_Pending = false;
                        }
                        else
                        {
                            Thread.Sleep(200);
                            continue;
                        }
                    }

                    // Checked again because the blocked path above reaches here without returning
                    // to the top of the loop.
                    if (m_bManualStop) break;

                    // With the listener closed, the loop keeps sleeping while blocked; otherwise
                    // it rebinds with the same exclusivity rule and resumes polling.
                    if (!b_Pending)
                    {
                        if (TestStyle(ServerStyle_BlockConnections))
                        {
                            Thread.Sleep(200);
                            continue;
                        }

                        oTcpListener.ExclusiveAddressUse = Environment.OSVersion.Platform == PlatformID.Win32NT;
                        oTcpListener.Start();

                        b_Pending = true;
                        continue;
                    }
                    // Accept a new client connection
                    Socket oSocket = oTcpListener.AcceptSocket();
                    // AcceptSocket is reached only when a connection is pending, so it returns
                    // without waiting. RunClient runs on this thread, so a slow upstream attach
                    // delays the next accept.
                    RunClient(oSocket);
                } // loop by time or request

                oTcpListener.Stop();
            }
            catch (ArgumentNullException e)
            {
                MyError.ErrorLog("ArgumentNullException: " + e);
            }
            catch (SocketException e)
            {
                if (e.SocketErrorCode == SocketError.AddressAlreadyInUse
                    || e.SocketErrorCode == SocketError.AccessDenied)
                {
                    string sPort = "";
                    if (m_oCFG.serverClient != "*") sPort = sPort + m_oCFG.serverClient + ":";
                    sPort = sPort + m_oCFG.portClient.ToString();
                    MyError.EventLog("Port [" + sPort + "] already in use.\n");
                    MyError.Log("Port [" + sPort + "] already in use.");
                    OnTrouble("Port [" + sPort + "] already in use.");
                }
                else
                {
                    MyError.ErrorLog("SocketException: " + e);
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }

            // Cleared on every exit path so the wait loop in Stop can end.
            m_bRunClient = false; // service was stopped by request
        }

        /// <summary>
        /// Reads the current process's processor affinity mask, or 0 if it cannot be read. The
        /// setter ignores 0, so a configured 0 keeps the existing mask. A mask that does not fit an
        /// IntPtr throws OverflowException, which is logged as an incorrect value.
        /// </summary>
        public long iAffinity
        {
            get
            {
                try
                {
                    return System.Diagnostics.Process.GetCurrentProcess().ProcessorAffinity.ToInt64();
                }
                catch (Exception e)
                {
                    MyError.ErrorLog("Exception: " + e);
                }

                return 0;
            }
            set
            {
                if (value == 0) return;

                try
                {
                    Process proc = Process.GetCurrentProcess();
                    proc.ProcessorAffinity = new IntPtr(value);
                }
                catch (OverflowException)
                {
                    MyError.ErrorLog("Incorect value for Affinity: " + value.ToString());
                }
                catch (Exception e)
                {
                    MyError.ErrorLog("Exception: " + e);
                }
            }
        }
        public int iLogType { get { return m_oCFG.iLogType; } }
        public string sCFG_String { get { return m_oCFG.SaveCFG_ToString(); } }

        public string sOLEDB_ConnectionString { get { return m_oCFG.sOLEDB_ConnectionString; } }
        public string sODBC_ConnectionString { get { return m_oCFG.sODBC_ConnectionString; } }
        public string sNative_ConnectionString { get { return m_oCFG.sNative_ConnectionString; } }

        public uint uiFBProtocolVersionMax
        {
            get { return m_uiFBProtocolVersionMax; }
            set { m_uiFBProtocolVersionMax = value; }
        }

        /// <summary>
        /// Process name that ListenerProcessPID uses to confirm the cached PID and that
        /// CheckPerformance uses in classic mode to find server processes; FindOwnerProcessPID
        /// overwrites it on a successful lookup.
        /// </summary>
        public string sServerCSProcess { get { return m_oCFG.sServerProcess; } set { m_oCFG.sServerProcess = value; } }
        public string sServerFb { get { return m_oCFG.serverFb; } }
        public int iPortFb { get { return m_oCFG.portYa; } }
        public string sServiceCSName { get { return m_oCFG.sServiceName; } set { m_oCFG.sServiceName = value; } }
        public bool bManualStop { get { return m_bManualStop; } }
        public bool bIsClassic { get { return m_oCFG.bIsClassic; } }
        /// <summary>
        /// Unlike most setters here, these two save the configuration immediately.
        /// </summary>
        public long iClientFlagsDefault { get { return m_oCFG.iClientFlagsDefault; } set { m_oCFG.iClientFlagsDefault = value; m_oCFG.SaveCFG(); } }
        public long iClientTimeout { get { return m_oCFG.iClientTimeout; } set { m_oCFG.iClientTimeout = value; m_oCFG.SaveCFG(); } }
        public long iRefreshTime { get { return m_oCFG.iRefreshTime; } }
        public int iDebug_TCPDumpPerConnect { get { return m_oCFG.iDebug_TCPDumpPerConnect; } }
        public bool bDebug_TCPDumpSaveAll { get { return m_oCFG.bDebug_TCPDumpSaveAll; } }
        /// <summary>
        /// Reads the same bIsRemote setting as bIsRemote below; CheckPerformance skips all
        /// measurement when it is true.
        /// </summary>
        public bool bIsDedicated { get { return m_oCFG.bIsRemote; } }
        public bool bParserEnable { get { return m_oCFG.bParserEnable; } }
        public bool bClientFlagsDefault_ExtractTags { get { return m_oCFG.bClientFlagsDefault_ExtractTags; } }

        public bool TraceIn()
        {
            return m_oCFG.bTraceIn;
        }
        public bool TraceOut()
        {
            return m_oCFG.bTraceOut;
        }
        public bool bTraceIn { get { return m_oCFG.bTraceIn; } set { m_oCFG.bTraceIn = value; } }
        public bool bTraceOut { get { return m_oCFG.bTraceOut; } set { m_oCFG.bTraceOut = value; } }
        public int iServerType { get { return m_oCFG.iServerType; } }

        /// <summary>
        /// Only the ProfilerCollectData bit has a side effect: it turns the profiler's collection
        /// on or off to match b_Set.
        /// </summary>
        public void ServerStyle_AfterChange(int i_Style, bool b_Set)
        {
            if ((i_Style & (ServerStyle_ProfilerCollectData)) != 0)
            {
                m_oProfiler.bCollectData = b_Set;
            }
        }

        /// <summary>
        /// Sets or clears the given bits in the configured style, then applies side effects.
        /// Example: i_Style 65 with b_Set true sets both BlockConnections and ProfilerCollectData,
        /// and the client listener notices the block on its next 200 ms poll.
        /// </summary>
        public void ServerStyle_Change(int i_Style, bool b_Set)
        {
            if (b_Set) m_oCFG.iServerStyle |= i_Style;
            else m_oCFG.iServerStyle &= ~i_Style;

            ServerStyle_AfterChange(i_Style, b_Set);
        }

        /// <summary>
        /// True when any bit of i_Style is set; with a combined mask, one matching bit is enough.
        /// </summary>
        public bool TestStyle(int i_Style)
        {
            return ((m_oCFG.iServerStyle & i_Style) != 0);
        }
        /// <summary>
        /// Returns an empty string for values outside 0..4 or for the type already active.
        /// Otherwise it switches the type, reapplies the log settings and returns a message;
        /// switching to None also writes the log out after the settings are applied.
        /// </summary>
        public string SetLogType(int i_LogType)
        {
            if (i_LogType < LogType_None) return "";
            if (i_LogType > LogType_Max) return "";

            if (m_oCFG.iLogType == i_LogType) return "";
            m_oCFG.iLogType = i_LogType;
            m_oLog.Set(m_oCFG.oLogSettings);
            if (LogType_None == i_LogType)
                SaveLog(true);
            return "switch LOGS_TYPE to " + m_oCFG.sLogType;
        }

        /// <summary>
        /// Called on the client listener thread for each accepted socket. While connections are
        /// blocked, the socket is shut down and closed with a 1-second linger and nothing is
        /// created. Otherwise a YaClient with a fresh ID is attached to serverFb:portYa. On success
        /// it is started and queued in m_loClientsNew, to be merged on the next main tick; on
        /// failure it is disconnected. Socket errors during the attach are dropped without logging.
        /// </summary>
        public void RunClient(Socket socket_Client)
        {
            // Адреса клиентов не проверяются.
            // Клиенты с одной машины могут создавать несколько конекшенов

            try
            {
                if (TestStyle(ServerStyle_BlockConnections))
                {
                    if (socket_Client != null)
                    {
                        try
                        {
                            socket_Client.Shutdown(SocketShutdown.Both);
                        }
                        catch (Exception)
                        {
                        }
                        try
                        {
                            socket_Client.Close(1);
                        }
                        catch (Exception)
                        {
                        }
                        socket_Client = null;
                    }
                    return;
                }

                int iAttachmentCount = 0;


                try
                {
                    lock (m_loClients)
                    {
                        iAttachmentCount = iAttachmentCount + m_loClients.Count;
                    }
                }
                catch (Exception e)
                {
                    MyError.ErrorLog("Exception: " + e);
                }

                YaClient yaClient;
                try
                {
                    // The attach happens while m_loClientsNew is locked, so other users of that
                    // list wait until the upstream connection succeeds or fails.
                    lock (m_loClientsNew)
                    {
                        iAttachmentCount = iAttachmentCount + m_loClientsNew.Count;
                        yaClient = new YaClient(GEN_Client(), socket_Client, this);
                        if (yaClient.AttachClient(m_oCFG.serverFb, m_oCFG.portYa))
                        {
                            yaClient.Run();
                            m_loClientsNew.Add(yaClient);
                        }
                        else
                        {
                            yaClient.Disconnect();
                        }
                    }
                }
                catch (SocketException)
                {
                }
                catch (Exception e)
                {
                    MyError.ErrorLog("Exception: " + e);
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }

        } // void RunClient()

        /// <summary>
        /// Starts the monitor before adding it. Unlike clients, monitors go straight into
        /// m_loMonitors, and CheckMonitors removes them once bIsDone is set.
        /// </summary>
        public void RunMonitor(TcpClient tcpclient_)
        {
            try
            {
                // Создать и запустить новый мониторинг
                ViewerInstant ya_Monitor = new ViewerInstant(GEN_Monitor(), tcpclient_, this);
                ya_Monitor.Run();

                // Добавить в коллекцию
                try
                {
                    lock (m_loMonitors)
                    {
                        m_loMonitors.Add(ya_Monitor);
                    }
                }
                catch (Exception e)
                {
                    MyError.ErrorLog("Exception: " + e);
                }


            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
        }

        /// <summary>
        /// Removes the first client whose PID matches, using the index GetIndex_OnPID finds while
        /// the list lock is held.
        /// </summary>
        public void OnClientClose111(YaClient ya_Client)
        {
            try
            {
                int iIndex;
                lock (m_loClients)
                {
                    iIndex = GetIndex_OnPID(ya_Client.iPID);

                    if (iIndex >= 0) m_loClients.RemoveAt(iIndex);
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
        }

        /// <summary>
        /// Returns the PIDs of merged clients whose PID is not in ai_PID. Entries of ai_PID must be
        /// boxed ints, since each is unboxed with (int), and a PID shared by several clients
        /// appears once per client.
        /// </summary>
        public ArrayList GetPID_ExcludePID(ArrayList ai_PID)
        {
            ArrayList al_Result = new ArrayList();

            foreach (YaClient o_Client in m_loClients)
            {
                if (null == o_Client) continue;

                bool b_Excluded = false;
                for (int iPID = 0; iPID < ai_PID.Count; iPID++)
                {
                    int iPID_2Exclude = (int)ai_PID[iPID];
                    if (o_Client.iPID == iPID_2Exclude)
                    {
                        b_Excluded = true;
                        break;
                    }
                }

                if (b_Excluded) continue;

                al_Result.Add(o_Client.iPID);
            }

            return al_Result;
        }

        /// <summary>
        /// Linear search returning the first client with that PID, or null; GetClientData and
        /// CheckPerformance hold the m_loClients lock around it.
        /// </summary>
        public YaClient GetClient_OnPID(int i_PID)
        {
            foreach (YaClient o_Client in m_loClients)
            {
                if (null == o_Client) continue;

                if (o_Client.iPID == i_PID) return o_Client;
            }

            return null;
        }

        /// <summary>
        /// Returns the position of the first client with that PID, or -1. The index is only
        /// meaningful while the caller holds the list lock, as OnClientClose111 does.
        /// </summary>
        public int GetIndex_OnPID(int i_PID)
        {
            IEnumerator oEnumerator = m_loClients.GetEnumerator();
            int iIndex = 0;
            while (oEnumerator.MoveNext() && oEnumerator.Current != null)
            {
                YaClient o_Client = (YaClient)oEnumerator.Current;
                if (o_Client.iPID == i_PID) return iIndex;
                iIndex++;
            }

            return -1;
        }

        /// <summary>
        /// Writes out pending log data before stopping the log server.
        /// </summary>
        public void CloseLog()
        {
            SaveLog(true);
            m_oLog.Stop();
        }

        public bool SaveLog(bool b_Wait)
        {
            m_oLog.WriteLog();

            return true;
        }

        /// <summary>
        /// Moves newly added monitors into the main list. It then walks backwards, so RemoveAt does
        /// not shift entries not yet visited, and drops monitors whose bIsDone is set.
        /// </summary>
        public void CheckMonitors()
        {
            try
            {
                lock (m_loMonitorsNew)
                {
                    if (m_loMonitorsNew.Count > 0)
                    {
                        lock (m_loMonitors)
                        {
                            m_loMonitors.AddRange(m_loMonitorsNew);
                            m_loMonitorsNew.Clear();
                        }
                    }
                }

                lock (m_loMonitors)
                {

                    for (int i = m_loMonitors.Count - 1; i >= 0; i--)
                    {
                        ViewerInstant ya_Monitor = m_loMonitors[i];
                        if (null != ya_Monitor)
                            if (ya_Monitor.bIsDone)
                            {
                                m_loMonitors.RemoveAt(i);
                            }
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
        }

        /// <summary>
        /// Merges new clients, then removes finished ones walking backwards. A finished client is
        /// kept while its PID is among the live PIDs from CheckPerformance. It is removed when it
        /// has no PID, when li_PID is null (non-classic mode or a failed pass), or when its PID is
        /// absent. Example: with li_PID {120, 340}, a done client with PID 340 stays and one with
        /// PID 500 goes.
        /// </summary>
        public void CheckClients(List<int> li_PID)
        {
            try
            {
                lock (m_loClientsNew)
                {
                    if (m_loClientsNew.Count > 0)
                    {
                        lock (m_loClients)
                        {
                            m_loClients.AddRange(m_loClientsNew);
                            m_loClientsNew.Clear();
                        }
                    }
                }

                lock (m_loClients)
                {

                    for (int i = m_loClients.Count - 1; i >= 0; i--)
                    {
                        YaClient o_Client = m_loClients[i];
                        if (null != o_Client)
                            if (o_Client.bIsDone)
                            {
                                if (o_Client.iPID <= 0 || li_PID == null || li_PID.IndexOf(o_Client.iPID) < 0)
                                {
                                    m_loClients.RemoveAt(i);
                                }
                            }
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
        }

        /// <summary>
        /// Disconnect clients idle longer than the configured timeout
        /// </summary>
        void CheckClientTimeout()
        {
            // iClientTimeout is in minutes, and 0 or less disables the check. Example: 30 minutes
            // is 30 × 600,000,000 = 18,000,000,000 ticks, and a client idle longer than that is
            // disconnected here; taking it out of the list is left to CheckClients.
            if (m_oCFG.iClientTimeout <= 0) return;

            DateTime dtTime = FBScannerPublic.MyHelper.Now;
            try
            {
                lock (m_loClients)
                {
                    for (int i = m_loClients.Count - 1; i >= 0; i--)
                    {
                        YaClient o_Client = m_loClients[i];
                        if (null == o_Client) continue;

                        // Finished clients are skipped so Disconnect is not called on them again.
                        if (o_Client.bIsDone) continue;

                        long iIdle = (dtTime - o_Client.dtLastActivity).Ticks;
                        if (iIdle <= m_oCFG.iClientTimeout * TimeSpan.TicksPerMinute) continue;

                        o_Client.Disconnect();
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
        }

        /// <summary>
        /// Attributes server CPU time to clients. With a single listener process, its CPU time
        /// since the previous pass is split among clients by their wait-clock deltas, and null is
        /// returned. In classic mode, each server process found by name is matched to a client by
        /// PID and given its own CPU time and priority class, and the PIDs found are returned for
        /// CheckClients. Dedicated servers return null without measuring.
        /// </summary>
        public List<int> CheckPerformance()
        {
            if (bIsDedicated)
            {
                return null;
            }

            long iClockNow = FBScannerPublic.MyHelper.ClockNow64;
            long iCheckPeriod = iClockNow - iPrevCheckClock;
            TimeSpan tsZEROTimeSpan = new TimeSpan(0);

            if (!bIsClassic)
            {
                // ===================================================================
                // ================== Check YaServer processor load ==================
                // ===================================================================

                if (iCheckPeriod <= 0)
                {
                    // A zero or negative period, such as two passes within one clock unit, only
                    // resets the reference point.
                    iPrevCheckClock = iClockNow;
                }
                else
                {
                    Process oListenerProcess; // process with listener

                    // Получить текущую производительность сервера
                    ListenerProcessPID(out oListenerProcess);
                    // Without a resolvable listener process, the reference clock and CPU baselines
                    // stay unchanged, so the next successful pass measures over the whole gap.
                    if (null == oListenerProcess) return null; // unknown process
                    try
                    {
                        // Holding the client list lock keeps the list stable between collecting
                        // the weights and indexing them by position below.
                        lock (m_loClients)
                        {
                            // current performance
                            TimeSpan tsUserProcessorTime = oListenerProcess.UserProcessorTime;
                            TimeSpan tsPrivilegedProcessorTime = oListenerProcess.PrivilegedProcessorTime;

                            // period load
                            TimeSpan tsNetUserProcessorTime = tsUserProcessorTime - m_tsUserProcessorTime_Prev;
                            TimeSpan tsNetPrivilegedProcessorTime = tsPrivilegedProcessorTime - m_tsPrivilegedProcessorTime_Prev;

                            // В течение chechPeriod YaServer был запущен
                            // в соответствии с загрузкой ClientCPU распределить нагрузку между клиентами
                            if (m_loClients.Count > 0)
                            {
                                // Считает суммарную загрузку по всем клиентам за период
                                // проверки
                                List<int> li_WaitClockSUM_Delta = new List<int>();

                                int iWaitClockSUM = 0;

                                // Суммарное время потребления у клиентов
                                int iTotalWaitClock = 0;

                                foreach (YaClient oClient in m_loClients)
                                {
                                    // A client with no wait in this period is given zero processor
                                    // time for it. Its zero weight is still recorded, so list
                                    // positions line up with m_loClients.
                                    iWaitClockSUM = oClient.CPUTime_iWaitClockSUM_Delta;

                                    if (iWaitClockSUM <= 0)
                                        oClient.AddProcessorTime(tsZEROTimeSpan, tsZEROTimeSpan, iCheckPeriod);

                                    li_WaitClockSUM_Delta.Add(iWaitClockSUM);
                                    iTotalWaitClock = iTotalWaitClock + iWaitClockSUM;
                                }

                                // Clients at positions 1 and above get net × wait / total, and
                                // position 0 gets whatever remains, so integer rounding never
                                // loses ticks. Example: 1000 user ticks with waits 2, 3 and 5
                                // (total 10): position 1 gets 300, position 2 gets 500, and
                                // position 0 gets 1000 − 800 = 200.
                                if (iTotalWaitClock > 0)
                                {
                                    TimeSpan tsUserProcessorTime_Distr = tsNetUserProcessorTime;
                                    TimeSpan tsPrivilegedProcessorTime_Distr = tsNetPrivilegedProcessorTime;

                                    for (int i = 1; i < m_loClients.Count; i++)
                                    {
                                        YaClient oClient = m_loClients[i];
                                        int iWaitClock = li_WaitClockSUM_Delta[i];
                                        if (iWaitClock <= 0) continue;

                                        TimeSpan tsTMP_UserProcessorTime = new TimeSpan(tsNetUserProcessorTime.Ticks * iWaitClock / iTotalWaitClock);
                                        TimeSpan tsTMP_PrivilegedProcessorTime = new TimeSpan(tsNetPrivilegedProcessorTime.Ticks * iWaitClock / iTotalWaitClock);
                                        oClient.AddProcessorTime(tsTMP_UserProcessorTime, tsTMP_PrivilegedProcessorTime, iCheckPeriod);
                                        tsUserProcessorTime_Distr = tsUserProcessorTime_Distr - tsTMP_UserProcessorTime;
                                        tsPrivilegedProcessorTime_Distr = tsPrivilegedProcessorTime_Distr - tsTMP_PrivilegedProcessorTime;
                                    }
                                    m_loClients[0].AddProcessorTime(tsUserProcessorTime_Distr, tsPrivilegedProcessorTime_Distr, iCheckPeriod);
                                }
                            }
                            // Сохранить для следующей итерации
                            m_tsUserProcessorTime_Prev = tsUserProcessorTime;
                            m_tsPrivilegedProcessorTime_Prev = tsPrivilegedProcessorTime;
                            iPrevCheckClock = iClockNow;
                        }
                    }
                    catch (System.ArgumentException)
                    {
                        // Argument and Win32 errors drop the cached PID, so the next pass looks up
                        // the listener process again.
                        m_iListenerProcessPID = 0;
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        m_iListenerProcessPID = 0;
                    }
                    catch (Exception e)
                    {
                        MyError.ErrorLog("Exception: " + e);
                    }
                }


                return null;
            }
            else
            {
                // Collects the PIDs of every server process found this pass, including those not
                // tied to any client.
                List<int> li_ExistingPID = new List<int>();
                // ===================================================================
                // ================== Check YaServer processor load ==================
                // ===================================================================

                // Если главный процесс ЯСЕрвера - еще и Classic, то 
                // вектор нагрузки будет и для главного процесса
                // С другой стороны - влиять на его приоритет нельзя
                if (iCheckPeriod > 0)
                {
                    try
                    {
                        // Every process with the configured server process name is examined; one
                        // that exits or denies access while being read is skipped.
                        Process[] oProcessLoacteds = System.Diagnostics.Process.GetProcessesByName(sServerCSProcess);
                        foreach (Process oProcessLocated in oProcessLoacteds)
                        {
                            if (null == oProcessLocated) continue;

                            ProcessPriorityClass ePriority = ProcessPriorityClass.Normal;
                            int iPID;
                            TimeSpan tsUserProcessorTime;
                            TimeSpan tsPrivilegedProcessorTime;

                            try
                            {
                                iPID = oProcessLocated.Id;
                                tsUserProcessorTime = oProcessLocated.UserProcessorTime;
                                tsPrivilegedProcessorTime = oProcessLocated.PrivilegedProcessorTime;
                                ePriority = oProcessLocated.PriorityClass;
                            }
                            catch (Exception)
                            {
                                iPID = 0;
                                continue; // next process
                            }

                            if (iPID <= 0) continue;

                            li_ExistingPID.Add(iPID);

                            lock (m_loClients)
                            {
                                // The continue inside the lock releases the lock and moves on to
                                // the next process.
                                YaClient oClient = GetClient_OnPID(iPID);
                                if (null == oClient) continue;

                                oClient.SetProcessorTime(tsUserProcessorTime, tsPrivilegedProcessorTime, iCheckPeriod);

                                // The client's recorded priority class follows the process's
                                // actual class on every pass.
                                oClient.ClientData_SetPriorityClass(ePriority);
                            }

                        }
                        // обновить параметр "Consumes CPU time" для YaClient-ов
                        // исчезнувшие процессы - присваивается нулевое
                        try
                        {
                            foreach (YaClient oo in m_loClients)
                            {
                                if (-1 == li_ExistingPID.IndexOf(oo.iPID))
                                {
                                    oo.AddProcessorTime(new TimeSpan(0), new TimeSpan(0), iCheckPeriod);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            MyError.ErrorLog("Exception: " + e);
                        }
                    }
                    catch (Exception e)
                    {
                        MyError.ErrorLog("Exception: " + e);
                    }
                }

                // In classic mode the reference clock advances on every pass, even when the period
                // was not positive.
                iPrevCheckClock = iClockNow;

                return li_ExistingPID;
            }
        }


        /// <summary>
        /// Main periodic tick, run on a thread-pool thread with the server as state. A tick that
        /// cannot take the static mutex within 100 ms is skipped, so ticks never overlap. Each step
        /// has its own handler, so one failing step does not stop the rest. CheckPerformance runs
        /// before CheckClients so that its live PID list decides which finished classic clients
        /// survive.
        /// </summary>
        public static void OnTimer_Main(Object state)
        {
            try
            {
                if (!mutexMainLoop.WaitOne(100, false)) return;

                YaServer ya_Server = (YaServer)state;

                List<int> li_PID = null;
                // Сбор статистики о потреблении процессорного времени
                try
                {
                    li_PID = ya_Server.CheckPerformance();
                }
                catch (Exception e)
                {
                    MyError.ErrorLog("Exception: " + e);
                }

                // Senf current ClientData to all Monitors
                try
                {
                    ya_Server.ClientData_CopyToMonitor();
                }
                catch (Exception e)
                {
                    MyError.ErrorLog("Exception: " + e);
                }

                // check clients:
                // add NEW, remove DONE
                try
                {
                    ya_Server.CheckClients(li_PID);
                }
                catch (Exception e)
                {
                    MyError.ErrorLog("Exception: " + e);
                }

                // check monitors:
                // add NEW, remove DONE
                try
                {
                    ya_Server.CheckMonitors();
                }
                catch (Exception e)
                {
                    MyError.ErrorLog("Exception: " + e);
                }

                // Check for Client Timeout
                ya_Server.CheckClientTimeout();


                ya_Server.TraceInfo();
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }

            try
            {
                mutexMainLoop.ReleaseMutex();
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
        }
        /// <summary>
        /// Gathers each client's monitor copy under the client lock, then hands the same combined
        /// list to every monitor not yet done. The count is re-read on each iteration, and clients
        /// still in m_loClientsNew are included only after they are merged.
        /// </summary>
        public void ClientData_CopyToMonitor()
        {
            List<YaClientDataObj> loCD = new List<YaClientDataObj>();
            try
            {
                lock (m_loClients)
                {
                    int iClientCount = m_loClients.Count;
                    for (int i = 0; i < iClientCount; i++)
                    {
                        YaClient oClient = m_loClients[i];
                        if (null == oClient) continue;

                        loCD.AddRange(oClient.ClientData_CopyForMonitor());

                        iClientCount = m_loClients.Count;
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }

            try
            {
                lock (m_loMonitors)
                {
                    foreach (ViewerInstant oMonitor in m_loMonitors)
                    {
                        if (null == oMonitor) continue;
                        if (oMonitor.bIsDone) continue;

                        oMonitor.SetClientData(loCD, this.m_oCFG);
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
        }
        /// <summary>
        /// All three outputs stay 0 when no merged client has that PID.
        /// </summary>
        public void GetClientData(int i_PID,
            out int i_UserProcessorProc,
            out int i_PrivilegedProcessorProc,
            out Int32 i_TransType,
            Int32 i14)
        {
            i_UserProcessorProc = 0;
            i_PrivilegedProcessorProc = 0;
            i_TransType = 0;

            YaClient o_Client = null;
            try
            {
                lock (m_loClients)
                {
                    o_Client = GetClient_OnPID(i_PID);
                    if (null == o_Client) return;

                    o_Client.GetClientData(out i_UserProcessorProc, out i_PrivilegedProcessorProc, out i_TransType);
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
        }

        /// <summary>
        /// The first matching rule in list order wins. Client names are compared ignoring case
        /// through ToUpper, and IP addresses as exact strings. _priority is written only when a
        /// rule matches, so otherwise the caller's value stands.
        /// </summary>
        public bool GetConnectPriority_On_Client(string s_ClientName, string s_ClientIP, ref ProcessPriorityClass _priority)
        {
            bool b_Result = false;

            try
            {
                lock (m_oCFG.loAutoPriority)
                {
                    foreach (AutoPriorityItem o_API in m_oCFG.loAutoPriority)
                    {
                        if (o_API.eType == AutoPriorityItem.AutoPriorityType.ClientName && o_API.sValue.ToUpper() == s_ClientName.ToUpper())
                        {
                            _priority = o_API.ePriority;
                            b_Result = true;
                            break;
                        }
                        if (o_API.eType == AutoPriorityItem.AutoPriorityType.ClientIP && o_API.sValue == s_ClientIP)
                        {
                            _priority = o_API.ePriority;
                            b_Result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }

            return b_Result;
        }
        public bool GetConnectPriority_On_DBName(string s_DBName, ref ProcessPriorityClass _priority)
        {
            bool b_Result = false;

            try
            {
                lock (m_oCFG.loAutoPriority)
                {
                    foreach (AutoPriorityItem o_API in m_oCFG.loAutoPriority)
                    {
                        // The DataBase type matches the name case-insensitively and
                        // DataBaseCaseSensitive matches it exactly. Whichever matching rule comes first in the list
                        // wins.
                        if (o_API.eType == AutoPriorityItem.AutoPriorityType.DataBase && o_API.sValue.ToUpper() == s_DBName.ToUpper())
                        {
                            _priority = o_API.ePriority;
                            b_Result = true;
                            break;
                        }
                        if (o_API.eType == AutoPriorityItem.AutoPriorityType.DataBaseCaseSensitive && o_API.sValue == s_DBName)
                        {
                            _priority = o_API.ePriority;
                            b_Result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }

            return b_Result;
        }
        /// <summary>
        /// Only DataBaseUser rules are considered, compared ignoring case; the first match sets
        /// _priority.
        /// </summary>
        public bool GetConnectPriority_On_DBUser(string s_DBUser, ref ProcessPriorityClass _priority)
        {
            bool b_Result = false;

            try
            {
                lock (m_oCFG.loAutoPriority)
                {
                    foreach (AutoPriorityItem o_API in m_oCFG.loAutoPriority)
                    {
                        if (o_API.eType == AutoPriorityItem.AutoPriorityType.DataBaseUser && o_API.sValue.ToUpper() == s_DBUser.ToUpper())
                        {
                            _priority = o_API.ePriority;
                            b_Result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }

            return b_Result;
        }


        /// <summary>
        /// Format of Bytes:
        /// 4 bytes - Data size
        /// 4 bytes - Clients Count
        /// Sequence of YaClient.GetBytes_ForIBE(), then the locked dependencies
        /// </summary>
        public byte[] GetBytes_ForIBE(int i_Param, string s_Database)
        {
            // Client records and the dependency block are written into an 8 KB working buffer
            // passed by reference to each writer together with the running offset.
            try
            {
                LockedDependencies o_LD = new LockedDependencies();

                int iOffsetDest = 0;
                int iCountDest = 0;
                //
                byte[] ai_DestBuffer = new byte[8 * 1024];

                // With filter 0 the name is upper-cased once here and each client's database is
                // upper-cased for comparison; filter 1 compares exactly. An empty s_Database, or
                // any other i_Param value, includes every client.
                string database = s_Database;
                if (database.Length > 0)
                {
                    if (i_Param == IBE_Filter_DbEq)
                    {
                        database = s_Database.ToUpper();
                    }
                }

                lock (m_loClients)
                {
                    foreach (YaClient o_Client in m_loClients)
                    {
                        if (s_Database.Length > 0)
                        {
                            if (i_Param == IBE_Filter_DbEq)
                            {
                                if (o_Client.sDatabase.ToUpper() != database) continue;
                            }
                            if (i_Param == IBE_Filter_DbEqCS)
                            {
                                if (o_Client.sDatabase != database) continue;
                            }
                        }

                        // Each included client adds its locked dependencies to the shared
                        // collection, which is appended once after all client records; iCountDest
                        // counts only clients.
                        o_Client.LockedDependencies_AddRef(ref o_LD);
                        o_Client.GetBytes_ForIBE(ref iOffsetDest, ref ai_DestBuffer);
                        iCountDest++;
                    }
                }

                o_LD.GetBytes_ForIBE(ref iOffsetDest, ref ai_DestBuffer);

                // The final buffer is the payload plus two 4-byte ints. The first int is the
                // payload length plus 4, the size of everything after it, and the second is the
                // client count. Example: a 100-byte payload from 3 clients gives a 108-byte array
                // starting with 104 and then 3. BitConverter writes in the machine's byte order.
                int iOffsetDest2 = 0;
                byte[] ai_DestBuffer2 = new byte[iOffsetDest + Marshal.SizeOf(iOffsetDest) + Marshal.SizeOf(iCountDest)];
                FBScannerPublic.MyHelper.GetBytes(BitConverter.GetBytes(iOffsetDest + sizeof(int)), ref iOffsetDest2, ref ai_DestBuffer2);
                FBScannerPublic.MyHelper.GetBytes(BitConverter.GetBytes(iCountDest), ref iOffsetDest2, ref ai_DestBuffer2);
                Array.Copy(ai_DestBuffer, 0, ai_DestBuffer2, iOffsetDest2, iOffsetDest);
                return ai_DestBuffer2;
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }

            return null;
        }
        /// <summary>
        /// Searches both new and merged clients and compares user names exactly, case included.
        /// </summary>
        public List<YaClientData_Con> GetConnections_On_DBUser(string s_DBUser)
        {
            List<YaClientData_Con> loResult = new List<YaClientData_Con>();

            try
            {
                lock (m_loClientsNew)
                {
                    foreach (YaClient o_Client in m_loClientsNew)
                    {
                        if (null == o_Client) continue;

                        if (o_Client.sDBUser != s_DBUser)
                            continue;

                        loResult.Add(o_Client.oClientData_Connect);
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }

            try
            {
                lock (m_loClients)
                {
                    foreach (YaClient o_Client in m_loClients)
                    {
                        if (null == o_Client) continue;

                        if (o_Client.sDBUser != s_DBUser)
                            continue;

                        loResult.Add(o_Client.oClientData_Connect);
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }

            return loResult;
        }

        /// <summary>
        /// Clears each client's ping results, then pings every client with a known IP
        /// asynchronously, delivering each result to that client's OnPingComplette. When the whole
        /// batch completes, OnPingAllComplette arms a timer that clears the results again after a
        /// minute. The return value is always false.
        /// </summary>
        public bool PingAll()
        {
            m_oMyPing.SetOnComplette(new MyPing.OnComltetteAllDelegate(OnPingAllComplette));
            try
            {
                lock (m_loClients)
                {
                    foreach (YaClient o_Client in m_loClients)
                    {
                        if (null == o_Client) continue;

                        o_Client.aiPing = new int[0];
                        string s_ClientIP = o_Client.sClient_IP;
                        if (s_ClientIP.Length <= 0) continue;

                        m_oMyPing.PingAsync(s_ClientIP, new MyPing.OnComltetteItemDelegate(o_Client.OnPingComplette));
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }

            return false;
        }
        /// <summary>
        /// Limited to clients with the given ID; the loop does not stop at the first match.
        /// </summary>
        public bool PingID(long i_ID)
        {
            m_oMyPing.SetOnComplette(new MyPing.OnComltetteAllDelegate(OnPingAllComplette));
            try
            {
                lock (m_loClients)
                {
                    foreach (YaClient o_Client in m_loClients)
                    {
                        if (null == o_Client) continue;

                        if (o_Client.iID != i_ID) continue;

                        o_Client.aiPing = new int[0];
                        string s_ClientIP = o_Client.sClient_IP;
                        if (s_ClientIP.Length <= 0) continue;

                        m_oMyPing.PingAsync(s_ClientIP, new MyPing.OnComltetteItemDelegate(o_Client.OnPingComplette));
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Holds the one-shot timer created by OnPingAllComplette; each completion creates a new
        /// timer and replaces this reference.
        /// </summary>
        Timer m_timerPingAllComplette;
        /// <summary>
        /// Schedules the clearing step 60 seconds after the batch completes. The period is also 60
        /// seconds, but the callback disposes the timer on its first run.
        /// </summary>
        public int OnPingAllComplette(int i_Reserved)
        {
            TimerCallback timerCallback = new TimerCallback(OnTimer_PingAllComplette);
            m_timerPingAllComplette = new Timer(timerCallback, this, 1000 * 60, 1000 * 60);

            return 0;
        }
        private void OnTimer_PingAllComplette(Object state)
        {
            // timer fires -- use it only once
            m_timerPingAllComplette.Dispose();

            try
            {
                lock (m_loClients)
                {
                    foreach (YaClient o_Client in m_loClients)
                    {
                        if (null == o_Client) continue;

                        o_Client.aiPing = new int[0];
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }
        }

        /// <summary>
        /// Delegates to the configuration, which defines the meaning of the returned value.
        /// </summary>
        public int CheckPasswordHash(string s_PasswordHash)
        {
            return m_oCFG.CheckPasswordHash(s_PasswordHash);
        }


        /// <summary>
        /// Every logged statement goes both to the log server, with the given action, and to the
        /// profiler together with its connection.
        /// </summary>
        public void OnClient_Log(YaClientData_Con o_Connect, YaClientData o_Statement, int i_Action)
        {
            m_oLog.AddLog(o_Statement, i_Action);
            m_oProfiler.Add(o_Connect, o_Statement);
        }
        /// <summary>
        /// Uses the statement's own iAction.
        /// </summary>
        public void OnClient_Log(YaClientData_Con o_Connect, YaClientData o_Statement)
        {
            OnClient_Log(o_Connect, o_Statement, o_Statement.iAction);
        }
        public YaClientData Create_YaClientData(int i_Attachment, int i_ObjectType)
        {
            return new YaClientData(i_Attachment, i_ObjectType);
        }
        public YaClientData_Con Create_YaClientData_Con(int i_Attachment)
        {
            return new YaClientData_Con(i_Attachment);
        }

        public List<YaClientDataObj> Profiler_GetResult()
        {
            return m_oProfiler.GetResult();
        }
        public void Profiler_ClearData()
        {
            m_oProfiler.ClearData();
        }

        /// <summary>
        /// Guarantees a trailing backslash so file names can be appended directly; a path ending in
        /// "logs" becomes "logs\".
        /// </summary>
        public string sLogsFilePath
        {
            get
            {
                string s_Result = m_oCFG.oLogSettings.sLogsFilePath;
                if (s_Result[s_Result.Length - 1] != '\\') s_Result = s_Result + "\\";
                return s_Result;
            }
        }


        /// <summary>
        /// Converts each auto-priority rule with ConvertToCD while the rule list is locked.
        /// </summary>
        public YaCDList AutoPriorityGet()
        {
            YaCDList oLIST = new YaCDList();
            try
            {
                lock (m_oCFG.loAutoPriority)
                {
                    foreach (AutoPriorityItem o_API in m_oCFG.loAutoPriority)
                    {
                        oLIST.Add(o_API.ConvertToCD);
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }
            return oLIST;
        }

        /// <summary>
        /// A negative i_ID appends a new rule; otherwise the rule with that ID is updated in place.
        /// Either change saves the configuration at once. An unknown non-negative ID changes
        /// nothing and saves nothing.
        /// </summary>
        public void AutoPrioritySet(long i_ID, AutoPriorityItem.AutoPriorityType e_Type, string s_Value, ProcessPriorityClass e_Priority)
        {
            try
            {
                lock (m_oCFG.loAutoPriority)
                {
                    if (i_ID < 0)
                    {
                        AutoPriorityItem oNew = new AutoPriorityItem(e_Type, s_Value, e_Priority);
                        m_oCFG.loAutoPriority.Add(oNew);
                        m_oCFG.SaveCFG();
                        return;
                    }
                    foreach (AutoPriorityItem o_API in m_oCFG.loAutoPriority)
                    {
                        if (o_API.iID == i_ID)
                        {
                            o_API.eType = e_Type;
                            o_API.sValue = s_Value;
                            o_API.ePriority = e_Priority;
                            m_oCFG.SaveCFG();
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }
        }
        /// <summary>
        /// Removes the first rule with that ID and saves the configuration; negative IDs are
        /// ignored.
        /// </summary>
        public void AutoPriorityDel(long i_ID)
        {
            if (i_ID < 0) return;
            try
            {
                lock (m_oCFG.loAutoPriority)
                {
                    for (int i = 0; i < m_oCFG.loAutoPriority.Count; i++)
                    {
                        AutoPriorityItem o_API = m_oCFG.loAutoPriority[i];
                        if (o_API.iID == i_ID)
                        {
                            m_oCFG.loAutoPriority.RemoveAt(i);
                            m_oCFG.SaveCFG();
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Locks the SubnetNameList object itself, the same lock SubnetsSet and SubnetsDel take.
        /// </summary>
        public YaCDList SubnetsGet()
        {
            YaCDList oLIST = new YaCDList();
            try
            {
                lock (oSubnetNameList)
                {
                    foreach (SubnetName o_SN in oSubnetNameList.loSubnetName)
                    {
                        oLIST.Add(o_SN.ConvertToCD);
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }
            return oLIST;
        }

        /// <summary>
        /// A negative i_ID adds a subnet entry with the given mask and name; otherwise the matching
        /// entry's mask and name are replaced. Every change is written to the file right away.
        /// </summary>
        public void SubnetsSet(long i_ID, string s_IPFilter, string s_Name)
        {
            try
            {
                lock (oSubnetNameList)
                {
                    if (i_ID < 0)
                    {
                        SubnetName oNew = new SubnetName(s_IPFilter, s_Name);
                        oSubnetNameList.loSubnetName.Add(oNew);
                        oSubnetNameList.SaveToFile();
                        return;
                    }
                    foreach (SubnetName o_SN in oSubnetNameList.loSubnetName)
                    {
                        if (o_SN.iID == i_ID)
                        {
                            o_SN.sMask = s_IPFilter;
                            o_SN.sName = s_Name;
                            oSubnetNameList.SaveToFile();
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }
        }
        /// <summary>
        /// Negative IDs are ignored; the first entry with a matching ID is removed and the list
        /// saved.
        /// </summary>
        public void SubnetsDel(long i_ID)
        {
            if (i_ID < 0) return;
            try
            {
                lock (oSubnetNameList)
                {
                    for (int i = 0; i < oSubnetNameList.loSubnetName.Count; i++)
                    {
                        SubnetName o_SN = oSubnetNameList.loSubnetName[i];
                        if (o_SN.iID == i_ID)
                        {
                            oSubnetNameList.loSubnetName.RemoveAt(i);
                            oSubnetNameList.SaveToFile();
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }
        }

        public YaCDList LogSettingsGet()
        {
            YaCDList oLIST = new YaCDList();
            try
            {
                oLIST.Add(m_oCFG.oLogSettings);
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }
            return oLIST;
        }

        /// <summary>
        /// Skips the update only when the very same object is passed. Otherwise it copies the
        /// values into the live settings object, saves the configuration and hands the updated
        /// settings to the log server.
        /// </summary>
        public void LogSettingsSet(YaClientData_LogSettings o_,
            ViewerInstant ya_Monitor)
        {
            try
            {
                YaClientData_LogSettings o_In = m_oCFG.oLogSettings;
                if (o_In == o_) return;
                o_In.CopyFrom(o_);
                On_LogSettingsChanged(ya_Monitor);

                m_oCFG.SaveCFG();
                m_oLog.SetLogSettingsFromViewer(o_In);
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }
        } // void LogSettingsSet

        public YaCDList QueryReplacementSettingsGet()
        {
            YaCDList oLIST = new YaCDList();
            try
            {
                oLIST.Add(m_oQueryReplacementSettings);
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }
            return oLIST;
        }


        /// <summary>
        /// Only header fields are compared and copied; an equal header returns without saving.
        /// </summary>
        public void QueryReplacementSettingsSet(YaClientData_QueryReplacementSettings o_,
            ViewerInstant ya_Monitor)
        {
            try
            {
                YaClientData_QueryReplacementSettings o_In = m_oQueryReplacementSettings;
                if (o_In.Equals_OnlyHeader(o_)) return;
                o_In.CopyFrom_OnlyHeader(o_);
                On_QueryReplacementSettingsChanged(ya_Monitor);
                o_In.Save();
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }
        } // void QueryReplacementSettingsSet


        /// <summary>
        /// Both helpers run the log server's native operation with the given connection string and
        /// pass its message text back to the requesting viewer.
        /// </summary>
        public void LogSettingsCreateDB(ViewerInstant o_Viewer, string s_ConnectionString)
        {
            string sMessage = m_oLog.Native_CreateDB(s_ConnectionString);
            o_Viewer.MessageAdd(sMessage);
        }

        public void LogSettingsTestConnection(ViewerInstant o_Viewer, string s_ConnectionString)
        {
            string sMessage = m_oLog.Native_TestConnection(s_ConnectionString);
            o_Viewer.MessageAdd(sMessage);
        }


        private void On_LogSettingsChanged(ViewerInstant ya_Monitor)
        {
        }

        public YaCDList RestrictionsGet()
        {
            YaCDList oLIST = new YaCDList();
            try
            {
                lock (m_oRestrictionList)
                {
                    foreach (YaClientData_Restriction o_SN in m_oRestrictionList)
                    {
                        oLIST.Add(o_SN);
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }
            return oLIST;
        }

        /// <summary>
        /// A negative i_ID stores a new restriction built from o_ with a fresh ID from GEN_ID__Mem.
        /// Otherwise the caller's object replaces the entry with that ID and keeps whatever iID the
        /// caller set. Each change is saved.
        /// </summary>
        public void RestrictionsSet(long i_ID, YaClientData_Restriction o_)
        {
            try
            {
                lock (m_oRestrictionList)
                {
                    if (i_ID < 0)
                    {
                        YaClientData_Restriction o_New = new YaClientData_Restriction(o_);
                        o_New.iID = FBScannerLogServer.GEN_ID__Mem();
                        m_oRestrictionList.Add(o_New);
                        m_oRestrictionList.Save(false);
                        return;
                    }
                    for(int i = 0;i < m_oRestrictionList.Count;i++)
                    {
                        YaClientData_Restriction o_R = m_oRestrictionList[i];
                        if (o_R.iID == i_ID)
                        {
                            m_oRestrictionList[i] = o_;
                            m_oRestrictionList.Save(false);
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }
        }
        public void RestrictionsDel(long i_ID)
        {
            if (i_ID < 0) return;
            try
            {
                lock (m_oRestrictionList)
                {
                    for (int i = 0; i < m_oRestrictionList.Count; i++)
                    {
                        YaClientData_Restriction o_R = m_oRestrictionList[i];
                        if (o_R.iID == i_ID)
                        {
                            m_oRestrictionList.RemoveAt(i);
                            m_oRestrictionList.Save(false);
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Returns the first restriction whose user name equals s_DBUser exactly, case included.
        /// </summary>
        public bool GetRestriction_On_DBUser(string s_DBUser, ref YaClientData_Restriction _restriction)
        {
            bool b_Result = false;

            try
            {
                lock (m_oRestrictionList)
                {
                    foreach (YaClientData_Restriction o_R in m_oRestrictionList)
                    {
                        if (o_R.sDBUser == s_DBUser)
                        {
                            _restriction = o_R;
                            b_Result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }

            return b_Result;
        }


        public YaCDList QueryReplacementsGet()
        {
            return m_oQueryReplacementSettings.GetCDList();
        }
        /// <summary>
        /// Delegates to m_oQueryReplacementSettings.Add with the ID and item; errors are logged.
        /// </summary>
        public void QueryReplacementsSet(long i_ID, YaClientData_QueryReplacement o_)
        {
            try
            {
                m_oQueryReplacementSettings.Add(i_ID, o_);
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }
        }
        public void QueryReplacementsDel(long i_ID)
        {
            try
            {
                m_oQueryReplacementSettings.Del(i_ID);
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e.ToString());
            }
        }


        public YaCDList AdditionalFilesGet()
        {
            YaCDList oLIST = new YaCDList();
            m_mutexAdditionalFilesGet.WaitOne();
            try
            {
            }
            finally
            {
                m_mutexAdditionalFilesGet.ReleaseMutex();
            }
            return oLIST;
        }

        Mutex m_mutexAdditionalFilesGet = new Mutex();

        /// <summary>
        /// History of recent statements, bounded by total size rather than count;
        /// m_iLatestQueryesMemUsage tracks the sum of GetSize over the entries.
        /// </summary>
        List<YaClientDataObj> m_loLatestQueryes = new List<YaClientDataObj>();
        long m_iLatestQueryesMemUsage = 0;

        /// <summary>
        /// Appends under the history lock and trims the oldest entries right away, so readers such
        /// as LatestQuery_Frozen_OnID never see the list over its limit.
        /// </summary>
        public void LatestQueryes_Add(YaClientData o_CD)
        {
            lock (m_loLatestQueryes)
            {
                m_loLatestQueryes.Add(o_CD);
                m_iLatestQueryesMemUsage += o_CD.GetSize();

                LatestQueryes_CheckSize(o_CD);
            }
        }

        /// <summary>
        /// iLatestQueryes_MaxMem is in kilobytes; a limit of 1024 allows 1,048,576 bytes. Adding a
        /// 2,000-byte entry when the total is 1,047,000 bytes removes entries from the front until
        /// the total is back within the limit. The removal can include the new entry if it alone
        /// exceeds the limit.
        /// </summary>
        private void LatestQueryes_CheckSize(YaClientData o_CD)
        {
            while (m_iLatestQueryesMemUsage > m_oCFG.iLatestQueryes_MaxMem * 1024L)
            {
                YaClientDataObj o_QWE = m_loLatestQueryes[0];
                m_loLatestQueryes.RemoveAt(0);
                m_iLatestQueryesMemUsage -= o_QWE.GetSize();
            }

        }

        /// <summary>
        /// Time of the last written memory report; MinValue lets the first qualifying check report
        /// at once.
        /// </summary>
        DateTime m_dtTraceInfo = DateTime.MinValue;
        /// <summary>
        /// Memory-leak diagnostics, called on each main tick. It runs only when
        /// iDebugMemoryLeak_Trace exceeds 100 MB (104,857,600 bytes), at most once per 10 minutes
        /// after a report, and writes a report only when private memory reaches that threshold. The
        /// timestamp advances only when a report is written, so below the threshold the check
        /// repeats every tick.
        /// </summary>
        public void TraceInfo()
        {
            if (m_oCFG.iDebugMemoryLeak_Trace <= 100 * 1024 * 1024) return;

            System.DateTime dtNow = FBScannerPublic.MyHelper.Now;
            if ((dtNow - m_dtTraceInfo).Ticks < TimeSpan.TicksPerMinute * 10) return;

            // A report that cannot take the static mutex within 100 ms is skipped.
            if (!m_mutexTraceInfo.WaitOne(100, false)) return;

            try
            {
                try
                {
                    Process proc = Process.GetCurrentProcess();
                    long lVirtualMemorySize = proc.VirtualMemorySize64;
                    long lPagedMemorySize = proc.PagedMemorySize64;
                    long lPrivateMemorySize = proc.PrivateMemorySize64;

                    if (lPrivateMemorySize >= m_oCFG.iDebugMemoryLeak_Trace)
                    {
                        string s = "\r\n" + FBScannerPublic.MyHelper.Now.ToString() + " v" + FBScannerPublic.MyError.sAssemblyVersion;
                        s = s + "\r\nlPrivateMemorySize= " + (lPrivateMemorySize / 1024).ToString() + "Kb";
                        s = s + "\r\nlVirtualMemorySize= " + (lVirtualMemorySize / 1024).ToString() + "Kb";
                        s = s + "\r\nlPagedMemorySize  = " + (lPagedMemorySize / 1024).ToString() + "Kb";
                        s = s + "\r\nm_loClients       = " + m_loClients.Count.ToString();
                        s = s + "\r\nm_loClientsNew    = " + m_loClientsNew.Count.ToString();
                        s = s + "\r\nm_loMonitors      = " + m_loMonitors.Count.ToString();
                        s = s + "\r\nm_loMonitorsNew   = " + m_loMonitorsNew.Count.ToString();
                        s = s + "\r\nm_oLog            = " + m_oLog.TraceInfo();
                        s = s + "\r\nm_oProfiler       = " + m_oProfiler.TraceInfo();
                        s = s + "\r\nm_oSubnetNameList = " + m_oSubnetNameList.TraceInfo();

                        for (int i = 0; i < m_loClients.Count; i++)
                        {
                            YaClient o_Client = m_loClients[i];
                            s = s + "\r\nnm_loClients[" + i + "]= " + o_Client.TraceInfo();
                        }

                        MyError.TraceLog(s);
                        m_dtTraceInfo = dtNow;
                    }
                }
                catch (Exception e)
                {
                    MyError.ErrorLog("Exception: " + e);
                }

            }
            finally
            {
                m_mutexTraceInfo.ReleaseMutex();
            }

        }
        static Mutex m_mutexTraceInfo = new System.Threading.Mutex();

        /// <summary>
        /// IP или имя YaServer
        /// </summary>
        public string serverYa { get { return m_oCFG.serverFb; } }
        /// <summary>
        /// True - сервер запущен не на локальной машине, а на других ОС
        /// </summary>
        public bool bIsRemote { get { return m_oCFG.bIsRemote; } }

        /// <summary>
        /// Attach and detach notices go to the log server as a location string of the form
        /// server/port:database, for example srv/3050:main.fdb; clients without a database name are
        /// ignored.
        /// </summary>
        public void OnClient_Attach(YaClient o_CD)
        {
            OnClient_Attach_2LogServer(o_CD);
        }
        public void OnClient_Detach(YaClient o_CD)
        {
            OnClient_Detach_2LogServer(o_CD);
        }
        public void OnClient_Attach_2LogServer(YaClient o_CD)
        {
            if (null == oLog) return;
            if (null == o_CD) return;
            if (null == o_CD.sDatabase) return;
            if (0 >= o_CD.sDatabase.Length) return;

            string s_Location = serverYa + "/" + iPortFb + ":" + o_CD.sDatabase;

            oLog.TransInfo_OnClientAttach(s_Location);
        }

        /// <summary>
        /// A detach is reported only when no other client, compared by iID, in either list still
        /// uses exactly the same database name. If the check itself throws, the detach is still
        /// reported.
        /// </summary>
        public void OnClient_Detach_2LogServer(YaClient o_CD)
        {
            if (null == oLog) return;
            if (null == o_CD) return;
            if (null == o_CD.sDatabase) return;
            if (0 >= o_CD.sDatabase.Length) return;

            try
            {
                lock (m_loClients)
                {
                    foreach (YaClient o_YaC in m_loClients)
                    {
                        if (o_YaC.iID == o_CD.iID) continue;
                        if (o_YaC.sDatabase != o_CD.sDatabase) continue;
                        return; // are used
                    }
                }
                lock (m_loClientsNew)
                {
                    foreach (YaClient o_YaC in m_loClientsNew)
                    {
                        if (o_YaC.iID == o_CD.iID) continue;
                        if (o_YaC.sDatabase != o_CD.sDatabase) continue;
                        return; // are used
                    }
                }
            }
            catch (Exception e)
            {
                MyError.ErrorLog("Exception: " + e);
            }

            string s_Location = serverYa + "/" + iPortFb + ":" + o_CD.sDatabase;

            oLog.TransInfo_OnClientDetach(s_Location);
        }

        private void On_QueryReplacementSettingsChanged(ViewerInstant ya_Monitor)
        {
        }
        /// <summary>
        /// Returns null without processing unless ibEnabled equals exactly 1.
        /// </summary>
        public YaClientData_QueryReplacement.Result QueryReplacementsProcess(byte[] ab_CommandSQL)
        {
            if (m_oQueryReplacementSettings.ibEnabled != 1) return null;

            return m_oQueryReplacementSettings.Process(ab_CommandSQL);
        }
    }
}
