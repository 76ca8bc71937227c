/*
 * Follows one client's Firebird wire traffic as it is relayed and keeps a live record of its
 * connection, transactions and statements for monitors, logs, CPU accounting and priority rules.
 * Send takes each chunk in either direction and hands it, packet by packet, to ParseIn or ParseOut
 * before forwarding it. ParseIn decodes a client request, updates the statement records and queues
 * a Request for each request that expects a reply. ParseOut peeks at or pops that queue in order,
 * and OnResponse applies the result. One lock guards the queue, both maps and the connection
 * record, because both relay directions and the members the server uses reach them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using FBScannerPublic;

namespace FBScanner
{
    /// <summary>
    /// One proxied client connection. Relays both directions between the client and the Firebird
    /// server (IB_SERVER:IB_PORT) and follows the wire protocol (version 12, XDR, as the readers of
    /// 003 know it) into a connection record with its transactions and statements. Requests are
    /// queued in the order the client sends them and paired with the server's replies in the same
    /// order. Statement states, as the viewer shows them: A allocated, P prepared, E executing,
    /// c executed, F fetching, f fetched, C closed (not sent to monitors).
    /// </summary>
    public class YaClient : TcpTunnel
    {
        private const int PROTOCOL_MAX = 12;
        /// <summary>
        /// Handle value that names no object yet; GetStmt maps it to the statement allocated last,
        /// whose real handle the server has not returned.
        /// </summary>
        private const int INVALID_OBJECT = 0xFFFF;
        /// <summary>
        /// Free-statement option that drops the statement for good; any other option only closes
        /// it, and its record stays in m_loSt.
        /// </summary>
        private const int DSQL_drop = 2;
        /// <summary>
        /// Info item asked for by the injected plan request, and looked for as the first byte of
        /// that request's reply.
        /// </summary>
        private const byte isc_info_sql_get_plan = 22;
        /// <summary>
        /// Error code placed in the status vector of the refusal that SendError builds.
        /// </summary>
        private const int isc_random = 335544382;

        /// <summary>
        /// Per-statement state. oCD is the live record. oIn and oOut are the message formats, kept
        /// between calls because an empty BLR reuses them. oLatest is the latest-query copy of the
        /// last run, whose fetch count keeps growing.
        /// </summary>
        private class Stmt
        {
            public YaClientData oCD;
            public StatementParams oIn;
            public StatementParams oOut;
            public YaClientData oLatest;
        }

        /// <summary>
        /// A client request waiting for its reply, carrying what OnResponse needs. iClock is taken
        /// when the request is parsed, so prepare and execute times run from then to the reply.
        /// bHidden marks a request the client never sent, whose reply is cut out of the client's
        /// stream.
        /// </summary>
        private class Request
        {
            public P_OP eOP;
            public Stmt oSt;
            public StatementParams oOut;
            public int iMessage;
            public byte[] abFile;
            public byte[] abDPB;
            public int iTransaction;
            public long iClock = MyHelper.ClockNow64;
            public bool bHidden;
        }

        private YaServer m_oServer;
        private YaClientData_Con m_oCon;
        private YaClientProtocol m_oProtocol = new YaClientProtocol();
        private CPUTimeProcessor m_oCPU = new CPUTimeProcessor();
        /// <summary>
        /// Open transactions keyed by the server's transaction handle. Entries are added by
        /// successful op_transaction replies and removed by commit, rollback or detach.
        /// </summary>
        private Dictionary<int, YaClientData> m_loTr = new Dictionary<int, YaClientData>();
        /// <summary>
        /// Statements keyed by the server's statement handle, added only when an allocate reply
        /// succeeds; the same handle value reused later overwrites the entry.
        /// </summary>
        private Dictionary<int, Stmt> m_loSt = new Dictionary<int, Stmt>();
        /// <summary>
        /// Requests in the order the client sent them; replies come back in that order, so the head
        /// is the request the next reply answers.
        /// </summary>
        private Queue<Request> m_qRequest = new Queue<Request>();
        /// <summary>
        /// The statement of the latest op_allocate_statement, kept even before its reply gives it a
        /// handle, for requests that use INVALID_OBJECT.
        /// </summary>
        private Stmt m_oStAllocated;
        /// <summary>
        /// Wait-clock sum at the last read of CPUTime_iWaitClockSUM_Delta.
        /// </summary>
        private int m_iWaitClockSUM_Prev;
        /// <summary>
        /// Running count of executions on this connection, stamped on each statement as it starts.
        /// </summary>
        private int m_iNumPerConnect;
        /// <summary>
        /// True between a successful attach reply and Detach; it makes Detach run its work once per
        /// attachment.
        /// </summary>
        private bool m_bAttached;
        private TCPDump m_oTCPDump;
        private string m_sServerProcess;
        /// <summary>
        /// Guards m_loTr, m_loSt, m_qRequest and the connection and statement records against the
        /// two relay directions and the server's calls.
        /// </summary>
        private object m_oLock = new object();

        /// <summary>
        /// Builds the connection record from the accepted client socket: ID, start and activity
        /// times, default flags, client address, subnet name and a DNS lookup of the client name.
        /// The server side is connected later by AttachClient.
        /// </summary>
        public YaClient(int i_ID, Socket socket_Client, YaServer ya_Server) : base(socket_Client, null)
        {
            m_oServer = ya_Server;
            m_oCon = ya_Server.Create_YaClientData_Con(i_ID);
            m_oCon.dtStart = MyHelper.Now;
            m_oCon.dtLastActivityIn = m_oCon.dtStart;
            m_oCon.iClientFlags = ya_Server.iClientFlagsDefault;
            m_oCon.abClient_IP = ((IPEndPoint)socket_Client.RemoteEndPoint).Address.GetAddressBytes();
            // The subnet list belongs to the server and is shared by all clients, so it is read
            // under its own lock.
            lock (ya_Server.oSubnetNameList) m_oCon.sSubnetName = ya_Server.oSubnetNameList.GetSubnetName(m_oCon.abClient_IP);
            m_oCon.DNS_BeginRequestClientName();
            // Traffic of each connection: a dump of up to DEBUG_TCP_DUMP_PER_CONNECT bytes, saved
            // all along with DEBUG_TCP_DUMP_SAVE_ALL, else only when the stream cannot be followed.
            if (ya_Server.iDebug_TCPDumpPerConnect > 0)
            {
                m_oTCPDump = new TCPDump();
                m_oTCPDump.iMaxSize = ya_Server.iDebug_TCPDumpPerConnect;
                m_oTCPDump.sConfig = ya_Server.sCFG_String;
                if (ya_Server.bDebug_TCPDumpSaveAll) m_oTCPDump.AutosaveInit();
            }
            if (ya_Server.TraceIn() || ya_Server.TraceOut())
            {
                // The logs path ends with a backslash, which is trimmed for the directory call and
                // kept for the file name appended below, as in "…\Trace_5.txt" for ID 5.
                Directory.CreateDirectory(ya_Server.sLogsFilePath.TrimEnd('\\'));
                sLogName = ya_Server.sLogsFilePath + "Trace_" + m_oCon.iID + ".txt";
            }
        }

        #region members the server uses
        public long iID { get { return m_oCon.iID; } }
        public int iPID { get { return m_oCon.iPID; } }
        public long iFlags { get { return m_oCon.iClientFlags; } set { m_oCon.iClientFlags = value; } }
        public string sDatabase { get { return m_oCon.sDatabase; } }
        public string sDBUser { get { return m_oCon.sDBUser; } }
        public string sClient_IP { get { return m_oCon.sClient_IP; } }
        /// <summary>
        /// The setter takes the lock because OnPingComplette replaces the array under it.
        /// </summary>
        public int[] aiPing { get { return m_oCon.aiPing; } set { lock (m_oLock) m_oCon.aiPing = value; } }
        public DateTime dtLastActivity { get { return m_oCon.dtLastActivity; } }
        public YaClientData_Con oClientData_Connect { get { return m_oCon; } }

        /// <summary>
        /// Connects the server side; the Firebird process is the owner of the listening port until
        /// a Classic server answers the attach.
        /// </summary>
        public bool AttachClient(string s_Host, int i_Port)
        {
            try
            {
                // A failed connect returns false and leaves m_socket2 unset; the caller must not
                // relay then.
                Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                s.Connect(s_Host, i_Port);
                m_socket2 = s;
            }
            catch (SocketException)
            {
                return false;
            }
            int i_PID = 0;
            // The listener's owner is looked up only for a local server; it names the Firebird
            // process and gives the first PID, 0 when nothing is found.
            if (!m_oServer.bIsRemote) YaIPHlpApi.GetPID_OnListenerPort(i_Port, out m_sServerProcess, out i_PID);
            m_oCon.iPID = i_PID;
            return true;
        }

        /// <summary>
        /// A Classic server hands each connection to a process of its own (named as the listener),
        /// which owns the server side of this connection's socket once it has answered the attach.
        /// </summary>
        private void SetClassicPID()
        {
            IPEndPoint o_Local = null, o_Remote = null;
            // The process that owns the other end of this very TCP connection is chosen. Its local
            // port must equal the port m_socket2 connected to, and its remote port must equal
            // m_socket2's own local port. Each process of the listener's name is checked, and the
            // first match wins.
            foreach (Process p in Process.GetProcessesByName(m_sServerProcess))
                if (YaIPHlpApi.GetPID_EndPoints(p.Id, ref o_Local, ref o_Remote)
                    && o_Local.Port == ((IPEndPoint)m_socket2.RemoteEndPoint).Port && o_Remote.Port == ((IPEndPoint)m_socket2.LocalEndPoint).Port)
                {
                    m_oCon.iPID = p.Id;
                    return;
                }
        }

        public void Disconnect(ViewerInstant ya_Monitor)
        {
            MyError.Log("\tDisconnect client " + sClient_IP + " " + sDBUser + " " + sDatabase + ya_Monitor.GetInfo_Monitor());
            Disconnect();
        }

        public bool ProcessKill(ViewerInstant ya_Monitor)
        {
            // Only a Classic server runs a process per connection.
            if (!m_oServer.bIsClassic || iPID <= 0) return false;
            try
            {
                Process.GetProcessById(iPID).Kill();
                MyError.Log("\tKill process " + iPID + ya_Monitor.GetInfo_Monitor());
                return true;
            }
            catch (Exception e)
            {
                // A process that has already exited or cannot be opened ends here, and the call
                // returns false.
                MyError.ErrorLog("Exception: " + e);
            }
            return false;
        }

        public long OnPingComplette(string s_Host, long i_Ping)
        {
            lock (m_oLock)
            {
                // The array is copied, grown by one and replaced, so readers of aiPing never see
                // an array that is still being changed. A null array starts as empty.
                List<int> li = new List<int>(m_oCon.aiPing ?? new int[0]);
                li.Add((int)i_Ping);
                m_oCon.aiPing = li.ToArray();
            }
            return 0;
        }

        /// <summary>
        /// Each read returns the wait clock gained since the previous read and moves the baseline.
        /// With sums of 500 then 750, the first read gives 500 and the second gives 250, so two
        /// readers would split the amounts between them.
        /// </summary>
        public int CPUTime_iWaitClockSUM_Delta
        {
            get
            {
                int i = m_oCPU.iWaitClockSUM;
                int i_Delta = i - m_iWaitClockSUM_Prev;
                m_iWaitClockSUM_Prev = i;
                return i_Delta;
            }
        }

        /// <summary>
        /// Adds this client's share of the server's CPU time for the period (ms) and splits it over
        /// the statements that ran in it.
        /// </summary>
        public void AddProcessorTime(TimeSpan ts_User, TimeSpan ts_Privileged, long i_Period)
        {
            lock (m_oLock)
            {
                m_oCon.tsCPUTime_User += ts_User;
                m_oCon.tsCPUTime_Privileged += ts_Privileged;
                // The per-period percentages replace the previous ones, while the totals above
                // keep adding up.
                m_oCon.iUserProcessorTimeProc = CPUTimeProcessor.GetCPUUsage(ts_User, TimeSpan.Zero, i_Period);
                m_oCon.iPrivilegedProcessorTimeProc = CPUTimeProcessor.GetCPUUsage(ts_Privileged, TimeSpan.Zero, i_Period);
                // The CPU processor returns the share of each statement that ran in the period,
                // and each share is added to the live statement record with the same ID.
                m_oCPU.OnCheckPerformance(ts_User, ts_Privileged).ForEach(AddProcessorTime_Statement, null);
            }
        }

        /// <summary>
        /// Adds one statement's share to every tracked statement whose record carries the same ID.
        /// </summary>
        private bool AddProcessorTime_Statement(YaClientData o_CD, object o_Param, int i_Idx, int i_Cnt)
        {
            foreach (Stmt o_St in m_loSt.Values)
            {
                if (o_St.oCD.iID != o_CD.iID) continue;
                o_St.oCD.tsCPUTime_User += o_CD.tsCPUTime_User;
                o_St.oCD.tsCPUTime_Privileged += o_CD.tsCPUTime_Privileged;
            }
            return false;
        }

        /// <summary>
        /// Classic: the absolute CPU times of the connection's own process.
        /// </summary>
        public void SetProcessorTime(TimeSpan ts_User, TimeSpan ts_Privileged, long i_Period)
        {
            // Turns absolute process times into the amount gained since the last call. If the
            // stored user time is 2 s and the process now reports 3.5 s, 1.5 s is added.
            AddProcessorTime(ts_User - m_oCon.tsCPUTime_User, ts_Privileged - m_oCon.tsCPUTime_Privileged, i_Period);
        }

        public void ClientData_SetPriorityClass(ProcessPriorityClass e_Priority)
        {
            m_oCon.SetPriorityClass(e_Priority);
        }

        public void GetClientData(out int i_UserProcessorProc, out int i_PrivilegedProcessorProc, out int i_TransType)
        {
            i_UserProcessorProc = m_oCon.iUserProcessorTimeProc;
            i_PrivilegedProcessorProc = m_oCon.iPrivilegedProcessorTimeProc;
            i_TransType = m_oCon.iTransactionCount;
        }

        /// <summary>
        /// Snapshots are taken under the lock so a monitor gets consistent copies. Closed
        /// statements and statements with no text yet (only allocated) are left out.
        /// </summary>
        public IEnumerable<YaClientDataObj> ClientData_CopyForMonitor()
        {
            List<YaClientDataObj> lo = new List<YaClientDataObj>();
            lock (m_oLock)
            {
                lo.Add(m_oCon.MakeCopy());
                foreach (YaClientData o_Tr in m_loTr.Values) lo.Add(o_Tr.MakeCopy());
                foreach (Stmt o_St in m_loSt.Values)
                    if (o_St.oCD.cStatementState != 'C' && o_St.oCD.abCommand != null) lo.Add(o_St.oCD.MakeCopy());
            }
            return lo;
        }

        /// <summary>
        /// The open statements of the attachment or transaction i_ID, as latest queries.
        /// </summary>
        public List<YaClientDataObj> LatestQuery_Get(long i_ID)
        {
            List<YaClientDataObj> lo = new List<YaClientDataObj>();
            lock (m_oLock)
            {
                foreach (Stmt o_St in m_loSt.Values)
                {
                    if (o_St.oCD.cStatementState == 'C' || o_St.oCD.abCommand == null) continue;
                    // A statement matches when i_ID is either its attachment's ID or its
                    // transaction's ID.
                    if (o_St.oCD.iAttachmentID != i_ID && o_St.oCD.iTransactionID != i_ID) continue;
                    YaClientDataObj o = o_St.oCD.MakeCopy();
                    o.iObjectType = (int)eYaClientDataObjType.LATESTQUERY;
                    lo.Add(o);
                }
            }
            return lo;
        }

        /// <summary>
        /// Gathers the tables named by the open statements' parameter-free SQL into one set of
        /// dependencies, built under the lock.
        /// </summary>
        private LockedDependencies LockedDependencies_Make()
        {
            LockedDependencies o_LD = new LockedDependencies();
            lock (m_oLock)
            {
                foreach (Stmt o_St in m_loSt.Values)
                    if (o_St.oCD.cStatementState != 'C' && o_St.oCD.abCommandNoParam != null)
                        o_LD.ParseQuery(MyHelper.GetString(o_St.oCD.abCommandNoParam));
            }
            return o_LD;
        }

        public List<YaClientDataObj> LockedDependencies_Get()
        {
            return LockedDependencies_Make().GetClientData();
        }

        public void LockedDependencies_AddRef(ref LockedDependencies o_LD)
        {
            o_LD.Add(LockedDependencies_Make(), iID);
        }

        public void GetBytes_ForIBE(ref int i_Ofs, ref byte[] ab_Res)
        {
            MyHelper.GetBytes(m_oCon.GetBytes_ForIBE(), ref i_Ofs, ref ab_Res);
        }

        public string TraceInfo()
        {
            // Counts are read without the lock, so they are only a rough view.
            return "ID=" + iID + " Transactions=" + m_loTr.Count + " Statements=" + m_loSt.Count + " Requests=" + m_qRequest.Count;
        }
        #endregion

        #region relay
        /// <summary>
        /// Each chunk is followed before it is forwarded, so a reply is never parsed before the
        /// request it answers has been queued.
        /// </summary>
        public override bool Send(StateObject so_)
        {
            // The first chunk of each direction arrives before the dump can be attached.
            if (so_.oTCPDump != m_oTCPDump) { so_.oTCPDump = m_oTCPDump; so_.TCPDump_Add(); }
            try
            {
                lock (m_oLock)
                {
                    // Activity time and byte totals are counted per direction before parsing, so
                    // they grow even when the stream cannot be followed.
                    if (so_.bIn) { m_oCon.dtLastActivityIn = MyHelper.Now; m_oCon.iTransferBytesIn += so_.iBufferSize; }
                    else { m_oCon.dtLastActivityOut = MyHelper.Now; m_oCon.iTransferBytesOut += so_.iBufferSize; }
                }
                // Each pass consumes one packet; a packet split over chunks waits for more data
                // inside the readers, so the loop runs until the whole chunk is taken.
                while (so_.iTail > 0)
                {
                    if (so_.bIn) ParseIn(so_);
                    else ParseOut(so_);
                }
            }
            catch (Exception e)
            {
                // The stream can no longer be followed: forward the rest as it is.
                MyError.ErrorLog("Client " + sClient_IP + " Exception: " + e);
                // With DEBUG_TCP_DUMP_PER_CONNECT set, the dump is saved with the exception
                // message.
                if (m_oTCPDump != null) m_oTCPDump.Save("Exception: " + e.Message);
                // The rest of the chunk is marked read so it is forwarded untouched. The queue is
                // cleared because requests and replies can no longer be paired.
                so_.ReadToEnd();
                lock (m_oLock) m_qRequest.Clear();
            }
            // The chunk is forwarded only now, after parsing, so any injected, excluded or
            // replaced bytes are in it.
            so_.Send();
            return true;
        }

        protected override void OnClose_After(bool b_In)
        {
            // A reader of either direction that is blocked waiting for the rest of a packet would
            // never wake once the socket is gone. Its socket is dropped and its wait handle set so
            // it returns.
            base.OnClose_After(b_In);
            // A follower waiting for the rest of a packet is let go.
            foreach (StateObject so in new StateObject[] { m_oStateObjectIn, m_oStateObjectOut })
            {
                if (so == null || !so.bWaitAdditionalData) continue;
                so.socketRead = null;
                so.m_whRead.Set();
            }
            // The attachment ends with the socket even without op_detach; Detach does nothing if
            // it already ran.
            Detach();
            if (m_oTCPDump != null) m_oTCPDump.AutosaveClose();
        }

        /// <summary>
        /// MOA_TRACE_IN traces what the client sends, MOA_TRACE_OUT what the server answers.
        /// </summary>
        public override void OnTrace(StateObject so_, string s_, byte[] ab_, int i_Size)
        {
            // Writes to this connection's trace file, with 0 for client data and 1 for server
            // data, only when the matching trace switch is on.
            if (so_.bIn ? m_oServer.TraceIn() : m_oServer.TraceOut()) MyHelper.AddTrace(s_, so_.bIn ? 0 : 1, ab_, i_Size, 0, sLogName, m_mutexTrace);
        }
        #endregion

        #region client to server
        /// <summary>
        /// Object handles are read as a big-endian word whose low 16 bits are kept, so 0x0001FFFF
        /// gives 0xFFFF, which is INVALID_OBJECT.
        /// </summary>
        private static int ReadHandle(StateObject so_)
        {
            return so_.ReadInt32_Inverse() & 0xFFFF;
        }

        private static byte[] ReadString(StateObject so_)
        {
            return so_.ReadCString_Alloc(false);
        }

        /// <summary>
        /// INVALID_OBJECT returns the statement allocated last, even before its handle is known; an
        /// unknown handle returns null.
        /// </summary>
        private Stmt GetStmt(int i_Handle)
        {
            Stmt o_St;
            if (i_Handle == INVALID_OBJECT) return m_oStAllocated;
            lock (m_oLock) m_loSt.TryGetValue(i_Handle, out o_St);
            return o_St;
        }

        /// <summary>
        /// An empty BLR keeps the previous format. A BLR that cannot be parsed gives null, and a
        /// later ReadSO on it throws, so the stream is then relayed unparsed.
        /// </summary>
        private static StatementParams MakeFormat(byte[] ab_BLR, StatementParams o_Last)
        {
            if (ab_BLR.Length == 0) return o_Last;
            StatementParams o = new StatementParams();
            return o.SetBytesFromBLR_Base(ab_BLR, ab_BLR.Length, 0, new YaClientProtocol(), null) ? o : null;
        }

        private void Push(Request o_Req)
        {
            // Only Send, through ParseIn, enqueues, and only ParseOut dequeues, so the queue is
            // shared by the two directions under the lock.
            lock (m_oLock) m_qRequest.Enqueue(o_Req);
        }

        /// <summary>
        /// Reads one client packet, keeps what matters for monitoring, and queues a Request so the
        /// matching reply can be paired. Requests with no reply return before the queue, and so do
        /// refused attaches and prepares, which queue themselves.
        /// </summary>
        private void ParseIn(StateObject so_)
        {
            Request o_Req = new Request();
            // An attachment is held back until its DPB shows whether a restriction refuses it.
            P_OP e_Next = so_.iTail >= 4 ? MyHelper.GetBytes_OP(so_.abBuffer, so_.BufferOffsetGet()) : P_OP.op_void;
            if (e_Next == P_OP.op_attach || e_Next == P_OP.op_create) so_.ReplacementInjectBegin();
            o_Req.eOP = so_.ReadOP();
            Stmt o_St;
            switch (o_Req.eOP)
            {
                case P_OP.op_connect:
                    ReadConnect(so_);
                    break;
                case P_OP.op_attach:
                case P_OP.op_create:
                case P_OP.op_service_attach:
                    ReadHandle(so_);
                    o_Req.abFile = ReadString(so_);
                    o_Req.abDPB = ReadString(so_);
                    // Service attaches are queued but their DPB is not read and no restriction
                    // applies.
                    if (o_Req.eOP == P_OP.op_service_attach) break;
                    ReadDPB(o_Req.abDPB);
                    string s_Refused = Restriction_Check(MyHelper.GetString(o_Req.abFile));
                    if (s_Refused == null)
                    {
                        so_.ReplacementInjectEnd();
                        break;
                    }
                    // A refused attach is replaced by no bytes, so the server never sees it. The
                    // client gets the error directly, and nothing is queued, since no reply will
                    // come.
                    so_.ReplacementInjectEnd(new byte[0]);
                    SendError(s_Refused);
                    return;
                case P_OP.op_transaction:
                case P_OP.op_reconnect:
                    ReadHandle(so_);
                    o_Req.abFile = ReadString(so_);
                    break;
                case P_OP.op_detach:
                case P_OP.op_drop_database:
                case P_OP.op_service_detach:
                case P_OP.op_prepare:
                case P_OP.op_release:
                case P_OP.op_cancel_blob:
                case P_OP.op_close_blob:
                    ReadHandle(so_);
                    break;
                case P_OP.op_commit:
                case P_OP.op_rollback:
                case P_OP.op_commit_retaining:
                case P_OP.op_rollback_retaining:
                    o_Req.iTransaction = ReadHandle(so_);
                    break;
                case P_OP.op_prepare2:
                case P_OP.op_compile:
                    ReadHandle(so_);
                    ReadString(so_);
                    break;
                case P_OP.op_info_database:
                case P_OP.op_info_request:
                case P_OP.op_info_transaction:
                case P_OP.op_info_blob:
                case P_OP.op_info_sql:
                case P_OP.op_service_info:
                    ReadHandle(so_);
                    // The four info requests and op_service_info share one layout: handle, a word,
                    // the item string, then the buffer length; op_service_info adds a second
                    // string.
                    so_.ReadBuffer(4);
                    ReadString(so_);
                    if (o_Req.eOP == P_OP.op_service_info) ReadString(so_);
                    so_.ReadBuffer(4);
                    break;
                case P_OP.op_service_start:
                    so_.ReadBuffer(8);
                    ReadString(so_);
                    break;
                case P_OP.op_allocate_statement:
                    ReadHandle(so_);
                    o_St = new Stmt();
                    o_St.oCD = NewStatementData();
                    o_St.oCD.dtStart = MyHelper.Now;
                    o_St.oCD.cStatementState = 'A';
                    // The new statement has no handle until the allocate reply; it stays reachable
                    // through INVALID_OBJECT in the meantime.
                    m_oStAllocated = o_St;
                    o_Req.oSt = o_St;
                    break;
                case P_OP.op_free_statement:
                    {
                        int i_Handle = ReadHandle(so_);
                        int i_Option = so_.ReadInt32_Inverse();
                        lock (m_oLock)
                        {
                            o_St = GetStmt(i_Handle);
                            if (o_St == null) break;
                            o_St.oCD.cStatementState = 'C';
                            // Only a drop removes the statement; for other options the record
                            // stays in m_loSt as 'C'.
                            if (i_Option == DSQL_drop) m_loSt.Remove(o_St.oCD.iStatement);
                        }
                    }
                    break;
                case P_OP.op_prepare_statement:
                    {
                        int i_Tr = ReadHandle(so_);
                        int i_Handle = ReadHandle(so_);
                        so_.ReadBuffer(4);
                        // A statement a replacement rule matches goes to the server as its replacement.
                        so_.ReplacementInjectBegin();
                        byte[] ab_SQL = ReadString(so_);
                        YaClientData_QueryReplacement.Result o_Replacement = m_oServer.QueryReplacementsProcess(ab_SQL);
                        if (o_Replacement != null) so_.ReplacementInjectEnd(o_Replacement.AsCString());
                        else so_.ReplacementInjectEnd();
                        ReadString(so_);
                        so_.ReadBuffer(4);
                        lock (m_oLock)
                        {
                            o_St = GetStmt(i_Handle);
                            if (o_St == null) break;
                            o_St.oCD.abCommandNoParam = ab_SQL;
                            o_St.oCD.abCommand = ab_SQL;
                            o_St.oCD.abPlan = null;
                            o_St.oCD.iResult = 0;
                            SetTransaction(o_St.oCD, i_Tr);
                            o_Req.oSt = o_St;
                        }
                        // The prepare is queued before the plan request so that the replies, which
                        // come in the same order, pair correctly.
                        Push(o_Req);
                        // Bit 0 of the client flags turns on plan capture for each prepare. The
                        // method returns here so the prepare is not queued twice.
                        if ((iFlags & 1) != 0) InjectPlanRequest(so_, i_Handle, o_St);
                        return;
                    }
                case P_OP.op_execute:
                case P_OP.op_execute2:
                    {
                        int i_Handle = ReadHandle(so_);
                        int i_Tr = ReadHandle(so_);
                        byte[] ab_BLR = ReadString(so_);
                        int i_Message = so_.ReadInt32_Inverse();
                        int i_Messages = so_.ReadInt32_Inverse();
                        o_St = GetStmt(i_Handle);
                        // Executing a statement with no record means the stream is not being
                        // followed. Throwing makes Send forward the rest unparsed and drop the
                        // queue.
                        if (o_St == null) throw new Exception("unknown statement " + i_Handle);
                        o_St.oIn = MakeFormat(ab_BLR, o_St.oIn);
                        List<byte[]> lab_Params = new List<byte[]>();
                        // Parameter values are decoded in value and null-indicator pairs only when
                        // the client sends a message; otherwise the SQL stays as prepared.
                        if (i_Messages > 0) o_St.oIn.ReadSO(so_, m_oProtocol, i_Message, lab_Params, null);
                        if (o_Req.eOP == P_OP.op_execute2)
                        {
                            o_St.oOut = MakeFormat(ReadString(so_), o_St.oOut);
                            o_Req.iMessage = so_.ReadInt32_Inverse();
                            o_Req.oOut = o_St.oOut;
                        }
                        lock (m_oLock)
                        {
                            // The shown text has the values filled in. abCommandNoParam keeps the
                            // prepared text for dependencies and later runs.
                            o_St.oCD.abCommand = SubstituteParams(o_St.oCD.abCommandNoParam, lab_Params);
                            o_St.oCD.iFetchCount = 0;
                            o_St.oCD.iResult = 0;
                            StartExecute(o_St.oCD, i_Tr);
                        }
                        o_Req.oSt = o_St;
                    }
                    break;
                case P_OP.op_exec_immediate:
                case P_OP.op_exec_immediate2:
                    {
                        // An immediate statement has no handle and never enters m_loSt. It lives
                        // only in its Request, so its result reaches the latest queries but not
                        // the open-statement lists.
                        o_St = new Stmt();
                        if (o_Req.eOP == P_OP.op_exec_immediate2)
                        {
                            o_St.oIn = MakeFormat(ReadString(so_), null);
                            int i_Message = so_.ReadInt32_Inverse();
                            // In op_exec_immediate2 the formats and messages come before the
                            // transaction and SQL, the reverse of op_execute2.
                            if (so_.ReadInt32_Inverse() > 0) o_St.oIn.ReadSO(so_, m_oProtocol, i_Message, null, null);
                            o_Req.oOut = MakeFormat(ReadString(so_), null);
                            o_Req.iMessage = so_.ReadInt32_Inverse();
                        }
                        int i_Tr = ReadHandle(so_);
                        ReadHandle(so_);
                        so_.ReadBuffer(4);
                        byte[] ab_SQL = ReadString(so_);
                        ReadString(so_);
                        so_.ReadBuffer(4);
                        lock (m_oLock)
                        {
                            o_St.oCD = NewStatementData();
                            o_St.oCD.abCommand = ab_SQL;
                            o_St.oCD.abCommandNoParam = ab_SQL;
                            StartExecute(o_St.oCD, i_Tr);
                        }
                        o_Req.oSt = o_St;
                    }
                    break;
                case P_OP.op_fetch:
                    {
                        int i_Handle = ReadHandle(so_);
                        byte[] ab_BLR = ReadString(so_);
                        o_Req.iMessage = so_.ReadInt32_Inverse();
                        so_.ReadBuffer(4);
                        o_St = GetStmt(i_Handle);
                        if (o_St == null) throw new Exception("unknown statement " + i_Handle);
                        o_St.oOut = MakeFormat(ab_BLR, o_St.oOut);
                        o_Req.oOut = o_St.oOut;
                        o_Req.oSt = o_St;
                        lock (m_oLock)
                        {
                            // Fetching restarts the CPU count, so the time spent fetching is
                            // charged to the statement as well.
                            o_St.oCD.cStatementState = 'F';
                            m_oCPU.Start(o_St.oCD);
                        }
                    }
                    break;
                case P_OP.op_set_cursor:
                    {
                        int i_Handle = ReadHandle(so_);
                        byte[] ab_Name = ReadString(so_);
                        so_.ReadBuffer(4);
                        lock (m_oLock)
                        {
                            o_St = GetStmt(i_Handle);
                            if (o_St != null) o_St.oCD.sCursorName = MyHelper.GetString(ab_Name);
                        }
                    }
                    break;
                case P_OP.op_open_blob:
                case P_OP.op_create_blob:
                    // Blob and event requests are skipped by their fixed sizes and strings, and
                    // still queued so their replies pair.
                    so_.ReadBuffer(12);
                    break;
                case P_OP.op_open_blob2:
                case P_OP.op_create_blob2:
                    ReadString(so_);
                    so_.ReadBuffer(12);
                    break;
                case P_OP.op_get_segment:
                case P_OP.op_put_segment:
                case P_OP.op_batch_segments:
                    so_.ReadBuffer(8);
                    ReadString(so_);
                    break;
                case P_OP.op_seek_blob:
                case P_OP.op_connect_request:
                    so_.ReadBuffer(12);
                    break;
                case P_OP.op_que_events:
                    ReadHandle(so_);
                    ReadString(so_);
                    so_.ReadBuffer(12);
                    break;
                case P_OP.op_cancel_events:
                    so_.ReadBuffer(8);
                    break;
                case P_OP.op_ddl:
                    so_.ReadBuffer(8);
                    ReadString(so_);
                    break;
                case P_OP.op_cancel:
                    // op_cancel gets no reply of its own and is not queued, or every later reply
                    // would be paired one request late.
                    so_.ReadBuffer(4);
                    return;
                case P_OP.op_disconnect:
                case P_OP.op_dummy:
                    return;
                default:
                    throw new Exception("unknown request " + o_Req.eOP);
            }
            Push(o_Req);
        }

        /// <summary>
        /// op_connect: the protocol entries above 12 are cut out of the client's offer and the
        /// count is rewritten, since only protocol 12 and its row format can be followed.
        /// </summary>
        private void ReadConnect(StateObject so_)
        {
            // Layout read here: three words, a string, the entry count, a string, then one 20-byte
            // entry per protocol offered.
            so_.ReadBuffer(12);
            ReadString(so_);
            int i_CountOfs = so_.BufferOffsetGet();
            int i_Count = so_.ReadInt32_Inverse();
            ReadString(so_);
            int i_Kept = 0;
            for (int i = 0; i < i_Count; i++)
            {
                int i_Ofs = so_.BufferOffsetGet();
                // An entry whose version word has its low 15 bits above 12 is cut out of the bytes
                // sent on, but only when all 20 bytes are at hand. If a client offers entries with
                // versions 10, 11, 12 and 13, the last is removed and i_Kept is 3.
                if (so_.iTail >= 20 && (MyHelper.GetUInt32_InverseBytes(so_.abBuffer, i_Ofs) & 0x7FFF) > PROTOCOL_MAX)
                {
                    so_.ExcludeTransferBegin(0);
                    so_.ReadBuffer(20);
                    so_.ExcludeTransferEnd();
                    continue;
                }
                so_.ReadBuffer(20);
                i_Kept++;
            }
            // The kept count is written big-endian over the count word read above, so the server
            // reads an offer that matches the entries left in the buffer.
            byte[] ab = BitConverter.GetBytes(i_Kept);
            MyHelper.InverseBytes_B4(0, ref ab);
            Array.Copy(ab, 0, so_.abBuffer, i_CountOfs, 4);
        }

        /// <summary>
        /// Asks the server for the plan of the statement just prepared: an op_info_sql is put into
        /// the stream behind the prepare, and its reply is cut out of the stream to the client.
        /// </summary>
        private void InjectPlanRequest(StateObject so_, int i_Handle, Stmt o_St)
        {
            // op, statement, incarnation, items (length 1, get_plan, padding), buffer length
            byte[] ab = XDR(new int[] { (int)P_OP.op_info_sql, i_Handle, 0, 1, 0, 32000 }, 0);
            ab[16] = isc_info_sql_get_plan;
            // The request is dropped if it would not fit in the buffer. No plan is then captured,
            // and nothing is queued, since nothing was sent.
            if (so_.iBufferSize + ab.Length > StateObject.BUFFER_SIZE) return;
            so_.Inject(ab, ab.Length);
            Request o_Req = new Request();
            o_Req.eOP = P_OP.op_info_sql;
            o_Req.oSt = o_St;
            // Hidden marks its reply for removal in ParseOut, so the client sees only the replies
            // to what it sent.
            o_Req.bHidden = true;
            Push(o_Req);
        }

        /// <summary>
        /// The values as big-endian words, followed by i_Extra zero bytes.
        /// </summary>
        private static byte[] XDR(int[] ai, int i_Extra)
        {
            // Example: {1, 2} with i_Extra 0 gives 00 00 00 01 00 00 00 02.
            byte[] ab = new byte[ai.Length * 4 + i_Extra];
            for (int i = 0; i < ai.Length; i++)
            {
                byte[] ab_ = BitConverter.GetBytes(ai[i]);
                MyHelper.InverseBytes_B4(0, ref ab_);
                Array.Copy(ab_, 0, ab, i * 4, 4);
            }
            return ab;
        }

        /// <summary>
        /// The first restriction of the attaching user decides; the result is the refusal the
        /// client is shown, null lets the attachment through.
        /// </summary>
        private string Restriction_Check(string s_Database)
        {
            YaClientData_Restriction o_R = null;
            // With no restriction for the user, the attach goes through; the user name comes from
            // the DPB read just before.
            if (!m_oServer.GetRestriction_On_DBUser(m_oCon.sDBUser, ref o_R)) return null;
            string s = "Restriction for user " + m_oCon.sDBUser + ": ";
            if (!o_R.CheckDatabase(s_Database)) return s + "database " + s_Database + " is not allowed";
            if (!o_R.CheckIP(m_oCon.abClient_IP)) return s + "client address " + sClient_IP + " is not allowed";
            if (!o_R.CheckClientProcessName(m_oCon.sClientProcessName)) return s + "client process " + m_oCon.sClientProcessName + " is not allowed";
            // Checks run in order: database, address, process name, then the connection count.
            // This connection is not yet marked connected, so only the user's other connected
            // clients count. With a limit of 2 and two already connected, this one is refused.
            if (o_R.iMaxConnections > 0 && m_oServer.GetConnections_On_DBUser(m_oCon.sDBUser).FindAll(o => o.bConnected).Count >= o_R.iMaxConnections)
                return s + "more than " + o_R.iMaxConnections + " connections are not allowed";
            return null;
        }

        /// <summary>
        /// Answers the client's request with an error op_response (no object, no data) whose
        /// status vector isc_arg_gds isc_random isc_arg_string s_Message clients show as the text.
        /// </summary>
        private void SendError(string s_Message)
        {
            byte[] ab_Msg = MyHelper.GetBytes(s_Message);
            // Nine words make 36 bytes, and the message is copied behind them at offset 36. The
            // extra zero bytes cover the padding and a closing zero word that ends the status
            // vector.
            byte[] ab = XDR(new int[] { (int)P_OP.op_response, 0, 0, 0, 0, (int)ISC_STATUS.isc_arg_gds, isc_random, (int)ISC_STATUS.isc_arg_string, ab_Msg.Length }, MyHelper.DataAlign(ab_Msg.Length, 4) + 4);
            Array.Copy(ab_Msg, 0, ab, 36, ab_Msg.Length);
            // Sent straight to the client socket, outside the relay, since the request it answers
            // never reached the server.
            m_socketClient.Send(ab);
        }

        private void SetTransaction(YaClientData o_CD, int i_Tr)
        {
            YaClientData o_Tr;
            o_CD.iTransaction = i_Tr;
            // An unknown handle gives transaction ID 0, so the statement is not listed under any
            // transaction.
            o_CD.iTransactionID = m_loTr.TryGetValue(i_Tr, out o_Tr) ? o_Tr.iID : 0;
        }

        private YaClientData NewStatementData()
        {
            YaClientData o_CD = m_oServer.Create_YaClientData(m_oCon.iAttachment, YaClientData.OBJECT_TYPE__STATEMENT);
            o_CD.iAttachmentID = m_oCon.iID;
            return o_CD;
        }

        /// <summary>
        /// A statement starts running in transaction i_Tr: its start time, its number on the
        /// connection, state 'E' and the CPU count from now.
        /// </summary>
        private void StartExecute(YaClientData o_CD, int i_Tr)
        {
            SetTransaction(o_CD, i_Tr);
            o_CD.dtStart = MyHelper.Now;
            // The number is set on each execution, so a statement run three times carries the
            // number of its third run.
            o_CD.iNumPerConnect = ++m_iNumPerConnect;
            o_CD.cStatementState = 'E';
            m_oCPU.Start(o_CD);
        }

        /// <summary>
        /// The statement text with each '?' outside quotes replaced by its value. Values come in
        /// pairs with their null indicators, as the message format lists them.
        /// </summary>
        private static byte[] SubstituteParams(byte[] ab_SQL, List<byte[]> lab_Params)
        {
            // Values come in pairs: value at the even index and its null indicator next. The text
            // is unchanged when nothing was sent or no SQL is known.
            if (ab_SQL == null || lab_Params.Count == 0) return ab_SQL;
            string s = MyHelper.GetString(ab_SQL);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            char c_Quote = '\0';
            int i_Param = 0;
            foreach (char c in s)
            {
                // Inside a quote only the matching closing quote counts, so a '?' in 'a?b' stays
                // as it is.
                if (c_Quote != '\0') { if (c == c_Quote) c_Quote = '\0'; }
                else if (c == '\'' || c == '"') c_Quote = c;
                else if (c == '?' && i_Param + 1 < lab_Params.Count)
                {
                    bool b_Null = MyHelper.GetString(lab_Params[i_Param + 1]) == "-1";
                    sb.Append(b_Null || lab_Params[i_Param] == null ? "NULL" : MyHelper.GetString(lab_Params[i_Param]));
                    i_Param += 2;
                    continue;
                }
                sb.Append(c);
            }
            return MyHelper.GetBytes(sb.ToString());
        }
        #endregion

        #region server to client
        /// <summary>
        /// Peek leaves the request queued, for replies that come in several packets; Pop removes it
        /// when its last reply is taken.
        /// </summary>
        private Request Peek()
        {
            lock (m_oLock) return m_qRequest.Count > 0 ? m_qRequest.Peek() : null;
        }

        private Request Pop()
        {
            lock (m_oLock) return m_qRequest.Count > 0 ? m_qRequest.Dequeue() : null;
        }

        /// <summary>
        /// Reads one server packet and pairs it with the head of the queue. Only op_response pops;
        /// op_sql_response and rows of op_fetch_response leave the head in place because more
        /// packets of the same reply follow.
        /// </summary>
        private void ParseOut(StateObject so_)
        {
            P_OP e_OP = so_.ReadOP();
            Request o_Req = Peek();
            switch (e_OP)
            {
                case P_OP.op_accept:
                    {
                        uint ui_Version = (uint)so_.ReadInt32_Inverse();
                        so_.ReadBuffer(8);
                        m_oProtocol.Set(ui_Version);
                        m_oCon.uiFBProtocolVersion = ui_Version;
                        Pop();
                    }
                    break;
                case P_OP.op_reject:
                    Pop();
                    break;
                case P_OP.op_response:
                    {
                        // For a hidden request, exclusion starts 4 bytes back, so the op code
                        // already read is cut out together with the rest of the reply.
                        if (o_Req != null && o_Req.bHidden) so_.ExcludeTransferBegin(-4);
                        int i_Object = so_.ReadInt32_Inverse() & 0xFFFF;
                        so_.ReadBuffer(8);
                        // The offset points past the data's length word, at its first byte.
                        int i_DataOfs = so_.BufferOffsetGet() + 4;
                        byte[] ab_Data = ReadString(so_);
                        // The server's address for the event channel: family, port, IP.
                        if (o_Req != null && o_Req.eOP == P_OP.op_connect_request && ab_Data.Length >= 4 && so_.BufferOffsetGet() >= i_DataOfs + 4)
                            EventChannel_New(so_.abBuffer, i_DataOfs + 2);
                        List<int> li = new List<int>();
                        so_.ReadStatusVector(ref li);
                        if (o_Req != null && o_Req.bHidden) so_.ExcludeTransferEnd();
                        // The error code is the word after isc_arg_gds; a status vector that does
                        // not start that way counts as success, 0.
                        int i_Result = (li.Count >= 2 && li[0] == (int)ISC_STATUS.isc_arg_gds) ? li[1] : 0;
                        Pop();
                        if (o_Req == null) break;
                        lock (m_oLock) OnResponse(o_Req, i_Object, ab_Data, i_Result);
                        // Only a successful detach or drop ends the attachment here. A failed one
                        // leaves it open, and a closed socket ends it later.
                        if (i_Result == 0 && (o_Req.eOP == P_OP.op_detach || o_Req.eOP == P_OP.op_drop_database)) Detach();
                    }
                    break;
                case P_OP.op_sql_response:
                    // The output row of an execute2 or exec_immediate2 is only read through, and
                    // the final op_response pops the request.
                    if (so_.ReadInt32_Inverse() > 0) o_Req.oOut.ReadSO(so_, m_oProtocol, o_Req.iMessage, null, null);
                    break;
                case P_OP.op_fetch_response:
                    {
                        int i_Status = so_.ReadInt32_Inverse();
                        // A row keeps the request at the head. A response with no row ends the
                        // fetch batch, pops it and stops the CPU count.
                        if (so_.ReadInt32_Inverse() > 0)
                        {
                            o_Req.oOut.ReadSO(so_, m_oProtocol, o_Req.iMessage, null, null);
                            lock (m_oLock)
                            {
                                o_Req.oSt.oCD.iFetchCount++;
                                // The latest-query record of this run counts the rows fetched after it.
                                if (o_Req.oSt.oLatest != null) o_Req.oSt.oLatest.iFetchCount = o_Req.oSt.oCD.iFetchCount;
                            }
                            break;
                        }
                        Pop();
                        lock (m_oLock)
                        {
                            YaClientData o_CD = o_Req.oSt.oCD;
                            YaClientData_Con o_Con = m_oCon;
                            m_oCPU.End(ref o_CD, ref o_Con, m_oServer.bIsDedicated);
                            // Only a statement still fetching becomes 'f'; one closed meanwhile
                            // keeps its state.
                            if (o_CD.cStatementState == 'F') o_CD.cStatementState = 'f';
                        }
                    }
                    break;
                case P_OP.op_dummy:
                    break;
                case P_OP.op_event:
                    ReadHandle(so_);
                    ReadString(so_);
                    so_.ReadBuffer(12);
                    break;
                default:
                    throw new Exception("unknown reply " + e_OP);
            }
        }

        /// <summary>
        /// The port the server opened for the event channel (big-endian at ab_[i_Ofs]) is replaced
        /// by a listener of this server, whose connection is relayed to the server's port.
        /// </summary>
        private void EventChannel_New(byte[] ab_, int i_Ofs)
        {
            EventListener.EventListener_Data o_Data = new EventListener.EventListener_Data();
            // The port is read big-endian: bytes 0x0B 0xEB give 3051. A listener port of 50000 is
            // then written back as 0xC3 0x50.
            o_Data.iPort_FBServer = (ushort)((ab_[i_Ofs] << 8) | ab_[i_Ofs + 1]);
            o_Data.listener = m_oServer.ListenerClient_New(0);
            o_Data.listener.Start();
            int i_Port = ((IPEndPoint)o_Data.listener.LocalEndpoint).Port;
            ab_[i_Ofs] = (byte)(i_Port >> 8);
            ab_[i_Ofs + 1] = (byte)i_Port;
            // The client connects to the proxy's listener, and EventChannel_OnAccept relays that
            // connection to the server's real port.
            m_oServer.m_oEventListener.BeginAcceptSocket(EventChannel_OnAccept, o_Data);
        }

        private void EventChannel_OnAccept(EventListener.EventListener_Data o_Data)
        {
            // Each listener serves one event connection and is stopped once it has one.
            o_Data.listener.Stop();
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Connects to the Firebird host at the event port the server sent, and relays in both
            // directions with this client's trace file.
            s.Connect(m_oServer.sServerFb, o_Data.iPort_FBServer);
            TcpTunnel o_Tunnel = new TcpTunnel(o_Data.socketClient, s);
            o_Tunnel.sLogName = sLogName;
            o_Tunnel.Run();
        }

        /// <summary>
        /// Applies a reply to what its request asked for. Runs under the lock.
        /// </summary>
        private void OnResponse(Request o_Req, int i_Object, byte[] ab_Data, int i_Result)
        {
            // Runs with m_oLock held by ParseOut. A nonzero i_Result means the request failed;
            // what changes then depends on the request.
            bool b_Ok = i_Result == 0;
            Stmt o_St = o_Req.oSt;
            YaClientData o_Tr;
            switch (o_Req.eOP)
            {
                case P_OP.op_attach:
                case P_OP.op_create:
                    m_oCon.iResult = i_Result;
                    if (!b_Ok) break;
                    m_oCon.sDatabase = MyHelper.GetString(o_Req.abFile);
                    m_oCon.bConnected = true;
                    // The listener's process answered first. For Classic the per-connection
                    // process is looked up now, and only if the listener lookup found a process.
                    if (m_oServer.bIsClassic && iPID > 0) SetClassicPID();
                    SetConnectPriority();
                    m_bAttached = true;
                    // m_bAttached is set before the server is told, so a detach that follows can
                    // undo it.
                    m_oServer.OnClient_Attach(this);
                    break;
                case P_OP.op_transaction:
                    if (!b_Ok) break;
                    o_Tr = m_oServer.Create_YaClientData(m_oCon.iAttachment, YaClientData.OBJECT_TYPE__TRANSACTION);
                    o_Tr.iTransaction = i_Object;
                    o_Tr.iAttachmentID = m_oCon.iID;
                    o_Tr.dtStart = MyHelper.Now;
                    // The transaction's parameter block, turned into text, is shown as the
                    // transaction's command.
                    o_Tr.abCommand = MyHelper.GetBytes(MyHelper.TBP_GetString(o_Req.abFile));
                    m_loTr[i_Object] = o_Tr;
                    m_oCon.iTransactionCount = m_loTr.Count;
                    break;
                case P_OP.op_commit:
                case P_OP.op_rollback:
                    // A handle not tracked (its start missed or already removed) changes nothing.
                    // Otherwise every statement of the transaction is marked closed.
                    if (!b_Ok || !m_loTr.Remove(o_Req.iTransaction)) break;
                    m_oCon.iTransactionCount = m_loTr.Count;
                    foreach (Stmt o_ in m_loSt.Values)
                        if (o_.oCD.iTransaction == o_Req.iTransaction) o_.oCD.cStatementState = 'C';
                    break;
                case P_OP.op_commit_retaining:
                case P_OP.op_rollback_retaining:
                    // Retaining keeps the transaction open with the same handle; only the time of
                    // the latest retain is noted.
                    if (b_Ok && m_loTr.TryGetValue(o_Req.iTransaction, out o_Tr)) o_Tr.dtLatestRetaining = MyHelper.Now;
                    break;
                case P_OP.op_allocate_statement:
                    if (!b_Ok) break;
                    // The handle from the reply is what later requests use, including those sent
                    // with INVALID_OBJECT before it came.
                    o_St.oCD.iStatement = i_Object;
                    m_loSt[i_Object] = o_St;
                    break;
                case P_OP.op_prepare_statement:
                    if (o_St == null) break;
                    // Clock difference taken as milliseconds and turned into ticks: 40 ms gives
                    // 400000 ticks.
                    o_St.oCD.tsPrepareTime = new TimeSpan((MyHelper.ClockNow64 - o_Req.iClock) * TimeSpan.TicksPerMillisecond);
                    o_St.oCD.iResult = i_Result;
                    o_St.oCD.cStatementState = 'P';
                    // A failed prepare is logged as a finished run so its error shows in latest
                    // queries; a successful one waits for execution.
                    if (!b_Ok) Statement_Done(o_St.oCD);
                    break;
                case P_OP.op_info_sql:
                    // The reply to the injected plan request: get_plan, 2-byte length, text.
                    if (o_Req.bHidden && ab_Data.Length > 3 && ab_Data[0] == isc_info_sql_get_plan)
                    {
                        // Reply layout: item byte, 2-byte little-endian length, text. Length bytes
                        // 10 and 1 give 266, clipped to the bytes present after the first three.
                        int i_Len = Math.Min(ab_Data[1] | (ab_Data[2] << 8), ab_Data.Length - 3);
                        o_St.oCD.abPlan = MyHelper.CopyArray(ab_Data, i_Len, 3);
                    }
                    break;
                case P_OP.op_execute:
                case P_OP.op_execute2:
                case P_OP.op_exec_immediate:
                case P_OP.op_exec_immediate2:
                    {
                        YaClientData o_CD = o_St.oCD;
                        YaClientData_Con o_Con = m_oCon;
                        // Ends the CPU count started in StartExecute and charges it to the
                        // statement and connection.
                        m_oCPU.End(ref o_CD, ref o_Con, m_oServer.bIsDedicated);
                        o_CD.tsExecuteTime = new TimeSpan((MyHelper.ClockNow64 - o_Req.iClock) * TimeSpan.TicksPerMillisecond);
                        o_CD.iResult = i_Result;
                        // After a failed execute the statement is shown as prepared again, with
                        // the error kept in iResult.
                        o_CD.cStatementState = b_Ok ? 'c' : 'P';
                        // The copy returned is kept so later fetched rows update its count in the
                        // latest queries.
                        o_St.oLatest = Statement_Done(o_CD);
                    }
                    break;
                case P_OP.op_fetch:
                    // An op_response to a fetch ends the cursor on the client's view, whatever
                    // i_Result is.
                    o_St.oCD.iResult = i_Result;
                    o_St.oCD.cStatementState = 'C';
                    break;
            }
        }

        /// <summary>
        /// A finished run goes to the latest queries, whose record it returns, and to the log and
        /// profiler.
        /// </summary>
        private YaClientData Statement_Done(YaClientData o_CD)
        {
            // The latest query gets a new ID so it is its own object and not the live statement;
            // the log gets a separate copy marked as new.
            YaClientData o_Query = (YaClientData)o_CD.MakeCopy();
            o_Query.iObjectType = (int)eYaClientDataObjType.LATESTQUERY;
            o_Query.RecreateID();
            m_oServer.LatestQueryes_Add(o_Query);
            m_oServer.OnClient_Log(m_oCon, (YaClientData)o_CD.MakeCopy((int)YaClientDataObj.eYaClientDataObjAction.NEW));
            return o_Query;
        }

        /// <summary>
        /// The first auto-priority rule on the client's name or address, database or user sets the
        /// connection's priority; a Classic server's process of the connection gets it too.
        /// </summary>
        private void SetConnectPriority()
        {
            ProcessPriorityClass e_Priority = ProcessPriorityClass.Normal;
            // Rules are asked in order: client name or address, then database, then user, and the
            // first that matches sets e_Priority. With no match the connection keeps its priority.
            if (!m_oServer.GetConnectPriority_On_Client(m_oCon.sClient_Name ?? "", sClient_IP, ref e_Priority)
                && !m_oServer.GetConnectPriority_On_DBName(m_oCon.sDatabase, ref e_Priority)
                && !m_oServer.GetConnectPriority_On_DBUser(m_oCon.sDBUser ?? "", ref e_Priority)) return;
            m_oCon.SetPriorityClass(e_Priority);
            // The Classic process of the connection gets the same priority; a PID of 0 is passed
            // as it stands.
            if (m_oServer.bIsClassic) m_oServer.Priority_OnPID(iPID, e_Priority);
        }

        /// <summary>
        /// DPB version 1: tag, one length byte, value.
        /// </summary>
        private void ReadDPB(byte[] ab_DPB)
        {
            // Index 0 holds the DPB version byte and is skipped. Each entry is tag, length, value,
            // so a tag at 1 with length 3 has its value at 3 to 5, and the next tag is at 6.
            for (int i = 1; i + 1 < ab_DPB.Length; i += 2 + ab_DPB[i + 1])
            {
                // A length running past the end is clipped to the bytes left.
                int i_Len = Math.Min(ab_DPB[i + 1], ab_DPB.Length - i - 2);
                string s = MyHelper.GetString(ab_DPB, i + 2, i_Len);
                switch ((ISC_DPB)ab_DPB[i])
                {
                    case ISC_DPB.isc_dpb_user_name: m_oCon.sDBUser = s; break;
                    case ISC_DPB.isc_dpb_sql_role_name: m_oCon.sDBRole = s; break;
                    case ISC_DPB.isc_dpb_process_name: m_oCon.sClientProcessName = s; break;
                    case ISC_DPB.isc_dpb_process_id:
                        // The process ID is taken only when its value is exactly 4 bytes.
                        if (i_Len == 4) m_oCon.iClientPID = BitConverter.ToInt32(ab_DPB, i + 2);
                        break;
                }
            }
        }

        /// <summary>
        /// The attachment ended (op_detach, or the socket closed): open transactions and
        /// statements go with it.
        /// </summary>
        private void Detach()
        {
            lock (m_oLock)
            {
                // The flag makes the clearing and the server notice happen once, whether the end
                // comes from a detach reply or from the socket closing.
                if (!m_bAttached) return;
                m_bAttached = false;
                m_oCon.bConnected = false;
                m_loTr.Clear();
                m_loSt.Clear();
                m_oCon.iTransactionCount = 0;
            }
            // The server is told outside the lock, after the records are cleared.
            m_oServer.OnClient_Detach(this);
        }
        #endregion
    }
}
