/*
 * Keeps one TCP connection to a viewer server open, decodes the packets it receives and sends
 * fixed-layout command packets back. Connect or OnConnect opens the socket with an asynchronous
 * connect that waits at most 5 seconds. A one-second timer compares the clock with
 * m_dtLastActivity, which sends and receives refresh, and calls Reconnect after 15 idle seconds.
 * Each incoming packet is checked for its CRC and protocol version, and the access level it
 * carries decides what happens next. Outgoing commands are filtered by CheckAccess against that
 * same level and serialized through mutexSendData.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Threading;

namespace FBScannerPublic
{
    /// <summary>
    /// Derived classes parse payloads and handle replies through the abstract members, and this
    /// class owns the connection logic. m_bReconnect stays true from Reconnect until the server
    /// next reports access 21 or 22. While it is set, errors, password prompts and OnConnected are
    /// handled differently.
    /// </summary>
    public abstract class ViewerClientObj : ClientObj
    {
        public static int DEFAULT_PORT = 30100;
        public static string DEFAULT_SERVER = "127.0.0.1";
        public static string DEFAULT_PASSWORD_ADMIN = "masterkey";
        public static string DEFAULT_PASSWORD_READONLY = "";

        /// <summary>
        /// Every received packet must carry exactly this value after the CRC and the skipped Int32.
        /// Otherwise OnBadProtocolVersion fires and the rest of the buffer is dropped.
        /// </summary>
        private const int PROTOCOL_VERSION = 286;

        private string m_sServer;
        private string m_sPasswordHash;
        private int m_iServerPort;
        private long m_iClientFlagsDefault;
        /// <summary>
        /// Access level last reported by the server. It starts at 19 and OnClose_Before resets it
        /// to 19, so until the server answers, CheckAccess lets only commands 16, 17, 19 and 4160
        /// through.
        /// </summary>
        private int m_iAccess = 19;

        private Timer m_timerLastActivity;
        /// <summary>
        /// Refreshed on connect, on each received batch and on each send. OnTimer_LastActivity
        /// measures idle time from it.
        /// </summary>
        private DateTime m_dtLastActivity = MyHelper.Now;
        /// <summary>
        /// Both values are whole seconds: 15 idle seconds trigger a reconnect, and the next check
        /// then comes 3 seconds later.
        /// </summary>
        private long m_iLastActivity_Timeout = 15L;
        private long m_iReconnect_Wait = 3L;

        private string m_sNewTcpClientError;
        /// <summary>
        /// While true, connect errors go to OnReconnectSetStatus instead of OnConnectError,
        /// OnConnected is suppressed and the stored password hash is resent without a prompt.
        /// </summary>
        private bool m_bReconnect;
        /// <summary>
        /// NewTcpClientCallback sets this event so that NewTcpClient can wait for the asynchronous
        /// connect with a timeout.
        /// </summary>
        private ManualResetEvent m_whNewTcpClient = new ManualResetEvent(false);
        private Mutex m_mutexReconnect = new Mutex();
        private Mutex m_mutexReceiveData = new Mutex();
        public Mutex mutexSendData = new Mutex();


        #region Types

        /// <summary>
        /// One decoded payload. The derived OnStreamIn_ReceiveData(ref int) produces it, and it is
        /// handed to OnReceiveData and then to OnStreamIn_ReceiveData_Reply.
        /// </summary>
        public abstract class Data
        {
            protected Data()
            {
            }
        }

        public delegate void OnAccessDeniedDelegate();
        public delegate void OnBadProtocolVersionDelegate(int i_ProtocolReceived);
        public delegate void OnCloseBeforeDelegate();
        public delegate void OnConnectDelegate();
        public delegate void OnConnectErrorDelegate(string s_Server, int i_Port, string s_Error);
        public delegate void OnPasswordRequiredDelegate();
        public delegate void OnReceiveDataDelegate(ViewerClientObj.Data o_Data);
        public delegate void OnReconnectSetStatusDelegate(bool b_Connecting, string s_Error);

        #endregion Types



        #region Events

        public event OnConnectDelegate OnConnected;
        public event OnBadProtocolVersionDelegate OnBadProtocolVersion;
        public event OnReceiveDataDelegate OnReceiveData;
        public event OnPasswordRequiredDelegate OnPasswordRequired;
        public event OnAccessDeniedDelegate OnAccessDenied;
        public event OnCloseBeforeDelegate OnCloseBefore;
        public event OnConnectErrorDelegate OnConnectError;
        public event OnReconnectSetStatusDelegate OnReconnectSetStatus;

        #endregion Events



        #region Abstract

        /// <summary>
        /// Parses an accepted packet's payload starting at i_Ofs in bufferIn and must advance i_Ofs
        /// past it. The advanced offset becomes the number of bytes OnStreamIn removes from the
        /// buffer.
        /// </summary>
        public abstract ViewerClientObj.Data OnStreamIn_ReceiveData(ref int i_Ofs);
        public abstract void OnStreamIn_ReceiveData_Reply(ViewerClientObj.Data o_Data, bool b_Ok);
        /// <summary>
        /// Called right after a socket is set up, in both OnConnect and Reconnect.
        /// </summary>
        public abstract void OnConnect_SendType();

        #endregion Abstract



        #region Properties

        public string sPasswordHash
        {
            set { m_sPasswordHash = value; }
        }

        public string sServer
        {
            get { return m_sServer; }
        }

        public int iServerPort
        {
            get { return m_iServerPort; }
        }

        public long iClientFlagsDefault
        {
            get { return m_iClientFlagsDefault; }
            // The value is always stored locally. It only reaches the server when CheckAccess
            // allows command 4169, which among the levels CheckAccess handles happens only at
            // access 21.
            set
            {
                m_iClientFlagsDefault = value;
                SendData(4169, 0L, m_iClientFlagsDefault);
            }
        }

        public int iAccess
        {
            get { return m_iAccess; }
        }

        #endregion Properties



        #region Construction

        public ViewerClientObj(string s_ConnectionString)
        {
            ConnectionString_Extract(s_ConnectionString, out m_sServer, out m_iServerPort);
            // 33554432 bytes is 32 MiB.
            m_iBufferIn_InitSize = 33554432;
        }

        public ViewerClientObj(string s_Server, string s_Password)
            : this(s_Server)
        {
            // Only the string form of HDW.Hash over the size-prefixed password bytes is kept.
            // Command 4160 sends it when the server asks for a password.
            m_sPasswordHash = MyHelper.Bytes2String(HDW.Hash(MyHelper.GetBytesWithSize(s_Password)));
        }

        /// <summary>
        /// Splits on ':' and takes the first part as server and the second as port. For example,
        /// "server:4000" gives 4000 and "server" gives DEFAULT_PORT. With "server:abc",
        /// Convert.ToInt32 throws, so the catch also falls back to DEFAULT_PORT.
        /// </summary>
        public static void ConnectionString_Extract(string s_ConnectionString, out string s_Server, out int i_Port)
        {
            string[] asParts = s_ConnectionString.Split(':');
            s_Server = asParts[0];
            try
            {
                if (asParts.Length > 1)
                    i_Port = Convert.ToInt32(asParts[1]);
                else
                    i_Port = DEFAULT_PORT;
            }
            catch
            {
                i_Port = DEFAULT_PORT;
            }
        }

        #endregion Construction



        //
        // Connection
        //

        #region Connection

        public bool Connect()
        {
            // An existing client counts as connected, so repeated calls open no second socket and
            // no second timer.
            if (tcpclientClient != null)
                return true;

            TcpClient tcpClient = NewTcpClient(m_sServer, m_iServerPort);
            if (tcpClient != null)
            {
                SetTcpClient(tcpClient);
                m_dtLastActivity = MyHelper.Now;
                // The timer first fires after one second and then every second. The same instance
                // survives reconnects.
                m_timerLastActivity = new Timer(new TimerCallback(OnTimer_LastActivity), this, 1000, 1000);
            }
            return tcpClient != null;
        }

        /// <summary>
        /// Runs when BeginConnect completes. It clears m_sNewTcpClientError and may then set it
        /// before signalling m_whNewTcpClient, so NewTcpClient reads the outcome only after its
        /// wait is released. If the socket is already null, EndConnect is skipped and the attempt
        /// counts as successful.
        /// </summary>
        protected void NewTcpClientCallback(IAsyncResult result)
        {
            try
            {
                try
                {
                    m_sNewTcpClientError = null;
                    TcpClient tcpClient = result.AsyncState as TcpClient;
                    if (tcpClient.Client != null)
                        tcpClient.EndConnect(result);
                }
                catch (Exception ex)
                {
                    m_sNewTcpClientError = ex.Message;
                }
            }
            finally
            {
                m_whNewTcpClient.Set();
            }
        }

        /// <summary>
        /// During a first connect the full message goes to OnConnectError. During a reconnect the
        /// short message goes to OnReconnectSetStatus with b_Connecting true, because the timer
        /// will try again.
        /// </summary>
        private void ReportConnectError(string s_Server, int i_ServerPort, string s_ConnectError, string s_ReconnectError)
        {
            if (!m_bReconnect)
            {
                if (OnConnectError != null)
                    OnConnectError(s_Server, i_ServerPort, s_ConnectError);
            }
            else if (OnReconnectSetStatus != null)
            {
                OnReconnectSetStatus(true, s_ReconnectError);
            }
        }

        /// <summary>
        /// Returns a connected client, or null after reporting the failure through
        /// ReportConnectError.
        /// </summary>
        protected TcpClient NewTcpClient(string s_Server, int i_ServerPort)
        {
            TcpClient tcpClient = null;
            try
            {
                tcpClient = new TcpClient();
                // Reset before BeginConnect so that a signal left over from an earlier attempt
                // cannot end this wait early.
                m_whNewTcpClient.Reset();
                if (m_bReconnect && OnReconnectSetStatus != null)
                    OnReconnectSetStatus(true, null);

                tcpClient.BeginConnect(s_Server, i_ServerPort, new AsyncCallback(NewTcpClientCallback), tcpClient);

                if (!m_whNewTcpClient.WaitOne(5000, false))
                {
                    ReportConnectError(s_Server, i_ServerPort, "Connection timed out " + s_Server + ":" + i_ServerPort.ToString(), "Connection timed out");
                    tcpClient = null;
                }
                else if (m_sNewTcpClientError != null)
                {
                    ReportConnectError(s_Server, i_ServerPort, m_sNewTcpClientError, m_sNewTcpClientError);
                    tcpClient = null;
                }
                else if (m_bReconnect && OnReconnectSetStatus != null)
                {
                    OnReconnectSetStatus(false, null);
                }
            }
            catch (SocketException ex)
            {
                ReportConnectError(s_Server, i_ServerPort, ex.Message, ex.Message);
                tcpClient = null;
            }
            catch (ObjectDisposedException ex)
            {
                ReportConnectError(s_Server, i_ServerPort, ex.Message, ex.Message);
                tcpClient = null;
            }
            catch (SecurityException ex)
            {
                ReportConnectError(s_Server, i_ServerPort, ex.Message, ex.Message);
                tcpClient = null;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                ReportConnectError(s_Server, i_ServerPort, ex.Message, ex.Message);
                tcpClient = null;
            }
            return tcpClient;
        }

        public override void Reconnect()
        {
            // If another thread holds this mutex for more than 100 ms, the call returns without
            // doing anything, so overlapping timer ticks cannot reconnect twice at once.
            if (!m_mutexReconnect.WaitOne(100, false))
                return;

            try
            {
                // Set before Disconnect so that OnClose_Before keeps the timer and the password
                // hash for the new connection.
                m_bReconnect = true;
                Disconnect();

                TcpClient tcpClient = NewTcpClient(m_sServer, m_iServerPort);
                if (tcpClient != null)
                {
                    SetTcpClient(tcpClient);
                    OnConnect_SendType();
                    m_dtLastActivity = MyHelper.Now;
                    // The timer is created only when none exists, which keeps a single timer per
                    // object.
                    if (m_timerLastActivity == null)
                        m_timerLastActivity = new Timer(new TimerCallback(OnTimer_LastActivity), this, 1000, 1000);

                    // Clears m_bManualDisconnect and starts a fresh RunStreamIn thread, with a
                    // 131072-byte stack, to read from the new socket.
                    m_bManualDisconnect = false;
                    oThreadIn = new Thread(new ThreadStart(RunStreamIn), 131072);
                    oThreadIn.Start();
                }
            }
            finally
            {
                m_mutexReconnect.ReleaseMutex();
            }
        }

        /// <summary>
        /// The order matters: the socket must exist before base.OnConnect, and OnConnect_SendType
        /// runs only after both steps succeed.
        /// </summary>
        public override bool OnConnect()
        {
            if (!Connect())
                return false;
            if (!base.OnConnect())
                return false;

            OnConnect_SendType();
            return true;
        }

        public override void Disconnect()
        {
            base.Disconnect();
        }

        protected override void OnClose_Before()
        {
            // Only a close made outside Reconnect stops the timer and forgets the password hash.
            if (m_timerLastActivity != null && !m_bReconnect)
            {
                m_timerLastActivity.Dispose();
                m_timerLastActivity = null;
                m_sPasswordHash = null;
            }
            base.OnClose_Before();
            // Access returns to the password-required level for the next connection.
            m_iAccess = 19;
            if (OnCloseBefore != null)
                OnCloseBefore();
        }

        #endregion Connection



        //
        // Receive
        //

        #region Receive

        public override void OnStreamIn()
        {
            // Serializes buffer processing. bufferIn may hold several packets, and each pass of
            // the loop consumes one packet from the front.
            m_mutexReceiveData.WaitOne();
            m_dtLastActivity = MyHelper.Now;

            int iTotal = bufferInSize;
            int iDone = 0;
            while (iDone < iTotal)
            {
                // Example: with bufferInSize 100 and a first packet of 40 bytes, iDone becomes 40.
                // The remaining 60 bytes move to the front and bufferInSize becomes 60. A 60-byte
                // second packet brings iDone to 100 and ends the loop. A rejected packet returns
                // the whole remaining size, which also ends the loop.
                int iRead = OnStreamIn_ReceiveData();
                iDone += iRead;
                if (iDone < iTotal)
                {
                    byte[] abRest = new byte[iTotal - iDone];
                    // The unread bytes start at iRead because earlier passes have already moved
                    // the data to offset 0.
                    Array.Copy(bufferIn, iRead, abRest, 0, iTotal - iDone);
                    Array.Copy(abRest, 0, bufferIn, 0, iTotal - iDone);
                    bufferInSize -= iRead;
                }
            }

            m_mutexReceiveData.ReleaseMutex();
        }

        /// <summary>
        /// Returns how many front bytes of bufferIn this packet used. On rejection it returns
        /// bufferInSize, so the caller discards everything that is left.
        /// </summary>
        protected virtual int OnStreamIn_ReceiveData()
        {
            int iOfs = 0;
            bool bOk = true;
            ViewerClientObj.Data oData = null;
            try
            {
                int iCrcOfs = 0;
                // iCrcOfs goes on to read the size-prefixed block that is checked against this
                // CRC. iOfs restarts just after the CRC and walks the same bytes field by field.
                uint iCrcReceived = MyHelper.GetBytes_UInt32(bufferIn, ref iCrcOfs);
                iOfs = iCrcOfs;
                byte[] abPacket = MyHelper.GetBytes(bufferIn, ref iCrcOfs);
                bOk = CRC32.CalculateCRC32(abPacket) == iCrcReceived;

                if (bOk)
                {
                    // The first Int32 after the CRC is skipped. Protocol version, access level and
                    // default client flags follow it.
                    MyHelper.GetBytes_Int32(bufferIn, ref iOfs);
                    int iProtocol = MyHelper.GetBytes_Int32(bufferIn, ref iOfs);
                    if (iProtocol != PROTOCOL_VERSION)
                    {
                        if (OnBadProtocolVersion != null)
                            OnBadProtocolVersion(iProtocol);
                        bOk = false;
                        throw new Exception("Bad Protocol Version\nReceived = " + iProtocol + "\nRequired = " + PROTOCOL_VERSION);
                    }

                    m_iAccess = MyHelper.GetBytes_Int32(bufferIn, ref iOfs);
                    m_iClientFlagsDefault = MyHelper.GetBytes_Int64(bufferIn, ref iOfs);

                    // Access 21 and 22 deliver data, 19 leads to password handling and 20 raises
                    // OnAccessDenied. Any other value is stored in m_iAccess but otherwise
                    // ignored.
                    switch (m_iAccess)
                    {
                        case 21:
                        case 22:
                            // On a reconnect, the first accepted packet ends reconnect mode
                            // instead of raising OnConnected, so listeners see OnConnected only
                            // for a first connection.
                            if (m_bReconnect)
                                m_bReconnect = false;
                            else if (OnConnected != null)
                                OnConnected();

                            oData = OnStreamIn_ReceiveData(ref iOfs);
                            if (OnReceiveData != null)
                                OnReceiveData(oData);
                            break;

                        case 19:
                            // Skips an Int64 that is not used here.
                            MyHelper.GetBytes_Int64(bufferIn, ref iOfs);
                            // The prompt is raised only on a first connect. If a reconnect has a
                            // stored hash, or nobody handles OnPasswordRequired, the hash is sent
                            // with command 4160. A reconnect with a handler present but no stored
                            // hash sends nothing.
                            if (OnPasswordRequired != null && (!m_bReconnect || m_sPasswordHash == null))
                            {
                                if (!m_bReconnect)
                                    OnPasswordRequired();
                            }
                            else
                            {
                                SendData(4160, 0L, m_sPasswordHash);
                            }
                            break;

                        case 20:
                            if (OnAccessDenied != null)
                                OnAccessDenied();
                            break;
                    }
                }
            }
            catch (Exception)
            {
                bOk = false;
            }

            // Any failure, including an exception thrown by an event handler, discards the rest of
            // the buffer instead of trying to resynchronize within it.
            if (!bOk)
                iOfs = bufferInSize;

            // This reply also runs when the payload was parsed but a later step threw, and then
            // b_Ok is false.
            if ((m_iAccess == 21 || m_iAccess == 22) && oData != null)
                OnStreamIn_ReceiveData_Reply(oData, bOk);

            return iOfs;
        }

        #endregion Receive



        //
        // Send
        //

        #region Send

        public void SendData(int i_Command, long i_ID)
        {
            SendData(i_Command, i_ID, 0L);
        }

        /// <summary>
        /// Layout: a 4-byte command, an 8-byte ID and an 8-byte parameter in the platform's byte
        /// order, 20 bytes in all. Commands refused by CheckAccess, or sent with no stream, are
        /// dropped silently. An exception thrown by CheckAccess reaches the caller.
        /// </summary>
        public void SendData(int i_Command, long i_ID, long i_Param)
        {
            if (!CheckAccess(i_Command, i_Param))
                return;
            if (streamClient == null)
                return;

            mutexSendData.WaitOne();
            m_dtLastActivity = MyHelper.Now;
            try
            {
                try
                {
                    int iPos = 0;
                    byte[] abCommand = BitConverter.GetBytes(i_Command);
                    byte[] abID = BitConverter.GetBytes(i_ID);
                    byte[] abParam = BitConverter.GetBytes(i_Param);
                    byte[] abSend = new byte[abCommand.Length + abID.Length + abParam.Length];
                    abCommand.CopyTo(abSend, iPos);
                    iPos += abCommand.Length;
                    abID.CopyTo(abSend, iPos);
                    iPos += abID.Length;
                    abParam.CopyTo(abSend, iPos);
                    streamClient.Write(abSend, 0, abSend.Length);
                }
                catch (ObjectDisposedException)
                {
                }
                catch (IOException)
                {
                }
                catch (Exception ex)
                {
                    // Disposed-stream and I/O errors are swallowed without logging, and only other
                    // exceptions are logged.
                    MyError.ErrorLog("Exception: " + ex.ToString());
                }
            }
            finally
            {
                mutexSendData.ReleaseMutex();
            }
        }

        /// <summary>
        /// The string is sent in the form MyHelper.GetBytesWithSize produces. A null string sends
        /// only the 20-byte header. CheckAccess checks these commands with parameter 0.
        /// </summary>
        public void SendData(int i_Command, long i_ID, string s_Data)
        {
            if (!CheckAccess(i_Command, 0L))
                return;
            if (streamClient == null)
                return;

            SendData_WithPayload(i_Command, i_ID, s_Data != null ? MyHelper.GetBytesWithSize(s_Data) : null);
        }

        public void SendData(int i_Command, long i_ID, byte[] ab_Data)
        {
            if (!CheckAccess(i_Command, 0L))
                return;
            if (streamClient == null)
                return;

            SendData_WithPayload(i_Command, i_ID, ab_Data != null ? MyHelper.GetBytesWithSize(ab_Data) : null);
        }

        /// <summary>
        /// Writes the same 20-byte header as the three-number SendData, with the parameter fixed at
        /// 0, followed by the payload. Every exception is logged.
        /// </summary>
        private void SendData_WithPayload(int i_Command, long i_ID, byte[] ab_Payload)
        {
            mutexSendData.WaitOne();
            m_dtLastActivity = MyHelper.Now;
            try
            {
                int iPos = 0;
                byte[] abCommand = BitConverter.GetBytes(i_Command);
                byte[] abID = BitConverter.GetBytes(i_ID);
                byte[] abParam = BitConverter.GetBytes(0L);
                int iLength = abCommand.Length + abID.Length + abParam.Length;
                if (ab_Payload != null)
                    iLength += ab_Payload.Length;

                byte[] abSend = new byte[iLength];
                abCommand.CopyTo(abSend, iPos);
                iPos += abCommand.Length;
                abID.CopyTo(abSend, iPos);
                iPos += abID.Length;
                abParam.CopyTo(abSend, iPos);
                iPos += abParam.Length;
                if (ab_Payload != null)
                    ab_Payload.CopyTo(abSend, iPos);

                streamClient.Write(abSend, 0, abSend.Length);
            }
            catch (Exception ex)
            {
                MyError.ErrorLog("Exception: " + ex.ToString());
            }
            mutexSendData.ReleaseMutex();
        }

        public bool CheckAccess(int i_Command, long i_Param)
        {
            // At access 21 every command is allowed, except 4163 and 4164 when bit 0 is set in
            // both i_Param and the default flags. For example, i_Param 1 with flags 1 gives 1 & 1
            // & 1 = 1 and is refused, while flags 0 allows it.
            if (m_iAccess == 21)
            {
                switch (i_Command)
                {
                    case 4163:
                    case 4164:
                        return 0L == (i_Param & m_iClientFlagsDefault & 1L);
                    default:
                        return true;
                }
            }

            // At every other access level these commands always pass, which is how 4160 can carry
            // the password at access 19.
            switch (i_Command)
            {
                case 16:
                case 17:
                case 19:
                case 4160:
                    return true;
            }

            // At access 22 the first group is refused and the second allowed. Any command in
            // neither list throws, and the exception propagates out of SendData.
            if (m_iAccess == 22)
            {
                switch (i_Command)
                {
                    case 256:
                    case 257:
                    case 4133:
                    case 4134:
                    case 4135:
                    case 4136:
                    case 4137:
                    case 4144:
                    case 4145:
                    case 4146:
                    case 4147:
                    case 4151:
                    case 4163:
                    case 4164:
                    case 4167:
                    case 4168:
                    case 4169:
                    case 4176:
                    case 4179:
                    case 4180:
                    case 4184:
                        return false;

                    case 17:
                    case 4131:
                    case 4132:
                    case 4148:
                    case 4149:
                    case 4150:
                    case 4152:
                    case 4153:
                    case 4165:
                    case 4166:
                    case 4177:
                    case 4178:
                    case 4185:
                    case 4192:
                    case 4195:
                    case 4196:
                    case 4201:
                    case 4208:
                    case 4211:
                    case 4212:
                        return true;

                    default:
                        throw new Exception("Exception ACCESS");
                }
            }
            // Access 19, 20 or any other level refuses everything outside the always-allowed
            // group.
            return false;
        }

        #endregion Send



        //
        // Last Activity
        //

        #region Last Activity

        private void OnTimer_LastActivity(object state)
        {
            // This check makes a tick that was already queued do nothing once OnClose_Before has
            // disposed the timer.
            if (m_timerLastActivity == null)
                return;

            DateTime dtLast = m_dtLastActivity;
            DateTime dtNow = MyHelper.Now;
            // Only whole seconds are compared, so 14.9 idle seconds count as 14 and the reconnect
            // waits for a later tick.
            if ((dtNow - dtLast).Ticks / TimeSpan.TicksPerSecond < m_iLastActivity_Timeout)
                return;

            OnLastActivity_Timeout();
        }

        private void OnLastActivity_Timeout()
        {
            Reconnect();
            DateTime dtNow = MyHelper.Now;
            // With the defaults, iShift is 3 - 15 = -12, so m_dtLastActivity moves 12 seconds into
            // the past and the next timeout comes 3 seconds later unless a send or receive happens
            // first. This also overwrites the current time that a successful Reconnect just set.
            long iShift = m_iReconnect_Wait - m_iLastActivity_Timeout;
            if (iShift < 0L)
                m_dtLastActivity = dtNow.AddSeconds(iShift);
        }

        #endregion Last Activity

    }
}
