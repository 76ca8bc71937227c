/*
 * Serves one connected viewer over TCP with two threads. The reader (RunStreamIn, OnStreamIn)
 * parses commands that start with a 20-byte header, and the writer (RunStreamOut) sends snapshot
 * deltas. SetClientData builds a fresh YaCDSnapShot from the server's items plus any extra lists
 * the viewer has asked for, publishes it in m_oSSOnServer and sets m_whServer. The viewer confirms
 * each packet with SendUpdateAfter, which moves the snapshots forward and sets m_whClient. The
 * writer sends only when both events are set, diffing the confirmed and next snapshots with
 * CalcSSDelta. Every send made in this class takes mutexSendData, because both threads write to
 * the same stream.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using FBScannerPublic;
using System.Security.Cryptography;

namespace FBScanner
{
    //**********************************************************
    // a type of client if used by FBScannerSVC
    // Держит объект YaCDSnapShot с актуальной информацией о клиентах.
    // Определяет разницу (DELTA) между объектом YaCDSnapShot оюслуживаемого клиентми и возращает ДЕЛЬТУ методу класса YaViewerInstant, чтоб он отправил ДЕЛЬТУ клиенту
    public class ViewerInstant : ClientObj
    {
        /// <summary>
        /// Written as the first value of every packet built by RunStreamOut_Send and SendData,
        /// ahead of the rest of the layout.
        /// </summary>
        private const int       PROTO_VER_CUR = 286;

        /// <summary>
        /// As the code uses them, m_oSSCurrent is the baseline the viewer has confirmed and
        /// m_oSSNext is the snapshot whose difference from it gets sent. SendUpdateAfter moves Next
        /// into Current and takes a new Next from m_oSSOnServer, and Current's iID is the ID put in
        /// each update packet.
        /// </summary>
        private YaCDSnapShot    m_oSSCurrent;           // объект YaCDSnapShot ОТПРАВЛЕННЫЙ клиенту
        private YaCDSnapShot    m_oSSNext;              // объект YaCDSnapShot ПОСЛЕДНИЙ ОТПРАВЛЕННЫЙ клиенту
        /// <summary>
        /// SetClientData replaces this as a whole on each server update, and the reader and writer
        /// threads pick up whichever object it holds when they look.
        /// </summary>
        private YaCDSnapShot    m_oSSOnServer;          // ссылка на объект YaCDSnapShot находяйщийся на сервераку, это ссылка, тк. когда она перезаписывается, то значения m_oSSCurrent и  m_oSSNext - уже не имеют смысла.

        /// <summary>
        /// Set from the ID the viewer confirms in SendUpdateAfter. -100 means nothing has been
        /// confirmed since connecting or since the last SendUpdate.
        /// </summary>
        private long            m_iSSID;                // значение YaCDSnapShot.iID последнего полученого TCP пакета

        private YaServer        yaServer;

        /// <summary>
        /// Set by VIEW_FULLINFO or LockedDependencies_GetSnapshot. RunStreamOut builds update
        /// packets only while this equals VIEW_FULLINFO.
        /// </summary>
        private int				m_iViewerType;
        /// <summary>
        /// An eViewerAccessType value. It stays None until an Access command is checked, then holds
        /// whatever yaServer.CheckPasswordHash returned. It gates every command past the first
        /// three and every snapshot build in SetClientData.
        /// </summary>
        private int				m_iAccess;
        /// <summary>
        /// Refreshed on each received buffer and on each send. OnTimer_Activity disconnects once it
        /// is more than five minutes old.
        /// </summary>
        private DateTime        m_dtLastActivity;
        /// <summary>
        /// Created only by the first LockedDependencies_GetSnapshot command, so no other viewer is
        /// checked for idleness here.
        /// </summary>
        private System.Threading.Timer m_timerActivity;
		private Thread			m_oThreadOut;
        private ManualResetEvent m_whClient;            // это наш  ManualResetEvent который мы Set(), когда хотим инциорофать Client.RunStreamOut отправить клиенту DELTA
        private ManualResetEvent m_whServer;            // это наш  ManualResetEvent котороый мы Set() и пересоздаем YaCDSnapShot, когда нужно УВЕДОМИТЬ ВЬЮВЕР, о IBE и SQL запросах
        /// <summary>
        /// Holds m_whClient first and m_whServer second for WaitHandle.WaitAll. The writer
        /// therefore wakes only when the viewer has asked for data and the server has also
        /// published a new snapshot.
        /// </summary>
        private ManualResetEvent[] m_awh;

        byte[]  m_abClient_IP;                                          // IP адрес клиента

		/// <summary>
		/// Both latest-query lists are refilled from yaServer while m_iLatestQuery_ID is positive.
		/// The warm list is copied into each snapshot's loClientData, and the frozen list goes to
		/// loLatestQueryes_Frozen.
		/// </summary>
		private List<YaClientDataObj>   m_loLatestQuery_Warm;
		private List<YaClientDataObj>   m_loLatestQuery_Frozen;
        private long            m_iLatestQuery_ID;                      // ID процесса запросы которого мы будет отображать
        /// <summary>
        /// In practice this is the highest number the viewer has confirmed. Frozen queries at or
        /// below it are left out of the delta, and -1 lets every frozen query through.
        /// </summary>
        private int             m_iLatestQuery_FrozenLast;              // значение YaClientData_Query.iNumPerConnect последнего элемента который мы отправили во вьювер
        /// <summary>
        /// Highest iNumPerConnect put into the last update packet. It becomes
        /// m_iLatestQuery_FrozenLast only when the viewer's next SendUpdateAfter arrives, so
        /// queries in a packet that is never confirmed are sent again.
        /// </summary>
        private int             m_iLatestQuery_FrozenLastSended;

		private List<YaClientDataObj>   m_loLockedDependencies;
        /// <summary>
        /// A positive value asks for a one-time fetch in the next SetClientData, which then sets it
        /// back to -1.
        /// </summary>
        private long            m_iLockedDependencies_ID;               // ID процесса запросы которого мы будет отображать

		private List<YaClientDataObj>   m_loProfiler_GetResult;         // Send результат выполнения запросов по предке что клиент запросил
		/// <summary>
		/// Non-zero asks for a one-time copy of yaServer.Profiler_GetResult into the next snapshot.
		/// SetClientData sets it back to 0.
		/// </summary>
		private long            m_iProfiler_GetResult;

        private string          m_sLogFileName;

        /// <summary>
        /// Held around each socket write. The reader thread writes through SendData and
        /// LockedDependenciesSnapshot, the writer thread through RunStreamOut_Send, and both use
        /// streamClient.
        /// </summary>
        private Mutex mutexSendData;                                    // protect SendData

        /// <summary>
        /// Each list below is paired with a flag that a request command sets. While the flag is
        /// non-zero, SetClientData_AdditionalData refetches the list from yaServer on every update;
        /// otherwise it empties the list. m_loMessage has no flag and only collects MessageAdd
        /// entries.
        /// </summary>
        private YaCDList        m_loSubnets;
        private long            m_iSubnetsGet;
        private YaCDList        m_loAutoPriority;
        private long            m_iAutoPriorityGet;
        private YaCDList        m_loAdditionalFiles;
        private long            m_iAdditionalFilesGet;
        private YaCDList        m_loRestrictions;
        private long            m_iRestrictionGet;
        private YaCDList        m_loQueryReplacements;
        private long            m_iQueryReplacementGet;
        private YaCDList        m_loLogSettings;
        private long            m_iLogSettingsGet;
        private YaCDList        m_loMessage;
        private YaCDList        m_loQueryReplacementSettings;
        private long            m_iQueryReplacementSettingsGet;

        /// <summary>
        /// Starts the writer thread at once. It blocks in WaitAll until both events are set, so
        /// nothing is streamed before a snapshot exists and the viewer has asked for one.
        /// </summary>
        public ViewerInstant( int i_ConnectID, TcpClient tcpclient_Client, YaServer ya_Server ) : base( tcpclient_Client )
        {
            // The -1 values set below mean no query process is selected and no frozen query has
            // been sent or confirmed.
            m_iSSID = -100;
            m_iAccess = (int)eViewerAccessType.None;
            m_dtLastActivity = MyHelper.Now;
			m_loLatestQuery_Warm = new List<YaClientDataObj>();
			m_loLatestQuery_Frozen = new List<YaClientDataObj>();
            m_iLatestQuery_ID = -1;
            m_iLatestQuery_FrozenLast = -1;
            m_iLatestQuery_FrozenLastSended = -1;
			m_loLockedDependencies = new List<YaClientDataObj>();
            m_iLockedDependencies_ID = -1;
			m_loProfiler_GetResult = new List<YaClientDataObj>();
            m_sLogFileName = "";

            mutexSendData = new Mutex();

            //--- Init Lists ---
			m_loSubnets = new YaCDList();
			m_loAutoPriority = new YaCDList();
			m_loAdditionalFiles = new YaCDList();
			m_loRestrictions = new YaCDList();
			m_loQueryReplacements = new YaCDList();
			m_loLogSettings = new YaCDList();
			m_loMessage = new YaCDList();
			m_loQueryReplacementSettings = new YaCDList();

            // RunStreamIn reads this each time it allocates a buffer, and it is also the smallest
            // buffer size it keeps.
            m_iBufferIn_InitSize = 128 * 1024;
            yaServer = ya_Server;

            m_whClient = new ManualResetEvent(false);
            m_whServer = new ManualResetEvent(false);
            m_awh = new ManualResetEvent[2];
            m_awh[0] = m_whClient;
            m_awh[1] = m_whServer;

            // The second argument is the thread's maximum stack size, 128 KB.
            m_oThreadOut = new Thread(this.RunStreamOut, 128 * 1024);
            m_oThreadOut.Start();
            if (yaServer.TraceIn())
            {
                AddTrace("Connected");
            }

            // Records the remote address once, at connection time; sClient_IP then formats it for
            // log lines.
            OnAttach();
        }

		/// <summary>
		/// Copies the remote endpoint's address bytes through the abClient_IP setter. A failure is
		/// only logged, and the address then stays null, so the log line itself shows an empty IP.
		/// </summary>
		private void OnAttach()
		{
            try
            {
                this.abClient_IP = ((IPEndPoint)tcpclientClient.Client.RemoteEndPoint).Address.GetAddressBytes();
            }
            catch (SocketException eSE_)
            {
                MyError.ErrorLog("Client: " + this.sClient_IP + "; SocketException: " + eSE_.ToString());
            }
            catch (Exception eE)
            {
                MyError.ErrorLog("Client: " + this.sClient_IP + "Exception: " + eE.ToString());
            }
		}

        /// <summary>
        /// The setter copies the bytes instead of keeping the caller's array. It reuses the
        /// existing array when the length matches (4 bytes for IPv4, 16 for IPv6), and null clears
        /// it.
        /// </summary>
        public byte[] abClient_IP
        {
            get
            {
                return m_abClient_IP;
            }
            set
            {
                if (value == null)
                {
                    m_abClient_IP = null;
                    return;
                }
                if (m_abClient_IP == null || m_abClient_IP.Length != value.Length)
                {
                    m_abClient_IP = new byte[value.Length];
                }
                System.Array.Copy(value, m_abClient_IP, value.Length);
            }
        }

        /// <summary>
        /// Formats through IPAddress. A null array gives an empty string, and so does an array
        /// IPAddress rejects, which is also logged.
        /// </summary>
        public string sClient_IP
        {
            get
            {
                if (m_abClient_IP == null)
                {
                    return "";
                }
                try
                {
                    IPAddress ipAddress_ = new IPAddress(m_abClient_IP);
                    return ipAddress_.ToString();
                }
                catch (Exception eE)
                {
                    MyError.ErrorLog("Exception: " + eE.ToString());
                }
                return "";
            }
        }

        /// <summary>
        /// Timer callback. Five minutes is 5 × TicksPerMinute ticks, and once the last activity is
        /// older than that the connection is dropped.
        /// </summary>
        private void OnTimer_Activity(Object state)
		{
            if ( ( MyHelper.Now - m_dtLastActivity ).Ticks > TimeSpan.TicksPerMinute * 5 )
            {
                Disconnect();
            }
		}

		// ***********************************************
		// *              Без блокировок                 *
		// ***********************************************
		public virtual bool CheckPasswordHash(string s_Password)
		{
			// Stores the level yaServer returns. For Restricted it replies at once with a SendData
			// packet carrying that level and returns false. Any other level, None included,
			// returns true without a reply here.
			m_iAccess = yaServer.CheckPasswordHash(s_Password);
			if (m_iAccess == (int)eViewerAccessType.Restricted)
			{
				SendData((int)eViewerAccessType.Restricted, 0);
				return (false);
			}
			return ( true );
		}

        //************************************************
        //*              The is Private                  *
        //************************************************

        // бросить исключение если ошибка
        public override void OnStreamIn()
        {
            
			// Handles every complete command in bufferIn. Each starts with a 20-byte header: a
			// 4-byte command and two 8-byte parameters. Commands with a payload read it after the
			// header and move iOffset_ further. Example: 45 bytes holding three commands without
			// payload → two are handled, and the loop stops at offset 40 with 5 bytes left, which
			// RunStreamIn keeps.
			m_dtLastActivity = MyHelper.Now;

            if ( yaServer.TraceIn() )
            {
                AddTrace(true, this.bufferIn, this.bufferInSize);
            }

            int iOffset_ = 0;
            do
            {
                // Where the command being parsed starts: RunStreamIn keeps the bytes from here on
                // when the command has not all come yet.
                bufferInOffset = iOffset_;
                // Fewer than 20 bytes cannot hold a header. Returning here leaves bufferInOffset
                // pointing at this command.
                if (bufferInSize - iOffset_ < 20)
                {
                    return;
                }
                int iCommand_ = MyHelper.GetBytes_Int32(this.bufferIn, ref iOffset_);
                long iParam_ = MyHelper.GetBytes_Int64(this.bufferIn, ref iOffset_);
				long iParam1_ = MyHelper.GetBytes_Int64(this.bufferIn, ref iOffset_);


                // Switches this connection to snapshot streaming and replies with SendData(None,
                // 0).
                if (iCommand_ == (int)eFBScannerProtocol.VIEW_FULLINFO)
                {
                    m_iViewerType = (int)eFBScannerProtocol.VIEW_FULLINFO;
					SendData((int)eViewerAccessType.None, 0);
                }
                else if (iCommand_ == (int)eFBScannerProtocol.Access)
				{
					string s_Password_ = "";
					// The password is read only when at least 12 more bytes (a uint plus a long)
					// are present; otherwise an empty password is checked.
					if (bufferInSize >= iOffset_ + sizeof(uint) + sizeof(long))
					{
						s_Password_ = MyHelper.GetBytes_String(this.bufferIn, ref iOffset_);
					}
					CheckPasswordHash(s_Password_);
				}
				else if (iCommand_ == (int)eFBScannerProtocol.SendUpdate)
				{
		            // With the baseline dropped, the next delta lists every item of the next
		            // snapshot as new, which amounts to a full resend.
		            m_iSSID = -100;
		            m_oSSCurrent = null;
                    // This only sets m_whClient. The packet goes out once m_whServer is also set.
                    StartStreamOut();
				}
				else if (iCommand_ == (int)eFBScannerProtocol.SendUpdateAfter)
				{
                    // iParam_ is the ID of the update packet the viewer confirms.
                    m_iSSID = iParam_;
                    // Frozen queries in the confirmed packet count as delivered from here on.
                    m_iLatestQuery_FrozenLast = m_iLatestQuery_FrozenLastSended;

                    // Snapshots move forward only when the confirmed ID reaches the baseline's
                    // iID. Example: m_oSSCurrent.iID is 5 and the viewer confirms 5 → Next becomes
                    // Current with iID 6, and the server's latest snapshot becomes Next. If the
                    // viewer confirms 4 instead, both stay as they are and a delta between the
                    // same two snapshots is built again.
                    if ((m_oSSCurrent == null) ||
                        (m_iSSID >= m_oSSCurrent.iID))
                    {
                        if (m_oSSNext != null)
                        {
                            m_oSSCurrent = m_oSSNext;
                        }
                        if (m_oSSCurrent != null)
                        {
                            m_oSSCurrent.iID = m_iSSID + 1;
                        }
                        m_oSSNext = m_oSSOnServer;
                        // A message stays in each snapshot until one holding it is the one sent.
                        if (m_oSSNext != null)
                            lock (m_loMessage._list)
                                m_loMessage._list.RemoveAll(o_M => m_oSSNext.loClientData.Exists(o_S => o_S.iID == o_M.iID));
                    }

					StartStreamOut();
				}
                else
                {
                    // Every other command needs Full or SuperVisor access. At any other level it
                    // is dropped without a reply.
                    if (yaServer != null)
                    {
                        if (m_iAccess == (int)eViewerAccessType.Full ||
                            m_iAccess == (int)eViewerAccessType.SuperVisor)
                        {
                            // Convert.ToInt32 throws OverflowException for a value outside the int
                            // range. That is not an ArgumentException, so RunStreamIn logs it and
                            // closes the connection.
                            int pid_ = System.Convert.ToInt32(iParam_);
                            if (m_iAccess == (int)eViewerAccessType.SuperVisor)
                            {
                                // Commands only SuperVisor may send: server settings, monitored
                                // lists, disconnects, kills and priorities. After this switch,
                                // SuperVisor also goes on to the shared switch below.
                                switch ((eFBScannerProtocol)iCommand_)
                                {
									case eFBScannerProtocol.SetServerCFG_PerformanceRefreshTime:
										yaServer.iClientTimeout = iParam1_;
										break;
									case eFBScannerProtocol.SetServerCFG_ClientFlagsDefault:
										yaServer.iClientFlagsDefault = iParam1_;
										break;

									case eFBScannerProtocol.ServerStyle_Enable:
										yaServer.ServerStyle_Change(pid_, true);
										break;
									case eFBScannerProtocol.ServerStyle_Disable:
										yaServer.ServerStyle_Change(pid_, false);
										break;
										
										
									// The payload follows the header. Reading it through the ref
									// offset moves iOffset_ past it, so the loop finds the next
									// command where the payload ends.
									case eFBScannerProtocol.Subnets_Set:
										{
								            byte[] ab_Data_ = MyHelper.GetBytes_Bytes(this.bufferIn, ref iOffset_);
								            SubnetsSet(iParam_, ab_Data_);
										}
										break;
									case eFBScannerProtocol.Subnets_Del:
										SubnetsDel(iParam_);
										break;


									case eFBScannerProtocol.AutoPriority_Set:
										{
								            byte[] ab_Data_ = MyHelper.GetBytes_Bytes(this.bufferIn, ref iOffset_);
								            AutoPrioritySet(iParam_, ab_Data_);
										}
										break;
									case eFBScannerProtocol.AutoPriority_Del:
										{
											AutoPriorityDel(iParam_);
										}
										break;

								    // This only raises a one-shot flag; the list itself arrives in
								    // a later snapshot.
								    case eFBScannerProtocol.AdditionalMonitoredFiles:
										{
								            AdditionalFiles(iParam_);
										}
								        break;

									case eFBScannerProtocol.Restrictions_Set:
										{
								            byte[] ab_Data_ = MyHelper.GetBytes_Bytes(this.bufferIn, ref iOffset_);
								            RestrictionsSet(iParam_, ab_Data_);
										}
										break;
									case eFBScannerProtocol.Restrictions_Del:
										{
											RestrictionsDel(iParam_);
										}
										break;


									case eFBScannerProtocol.QueryReplacements_Set:
										{
								            byte[] ab_Data_ = MyHelper.GetBytes_Bytes(this.bufferIn, ref iOffset_);
								            QueryReplacementsSet(iParam_, ab_Data_);
										}
										break;
									case eFBScannerProtocol.QueryReplacements_Del:
										{
											QueryReplacementsDel(iParam_);
										}
										break;

									case eFBScannerProtocol.QueryReplacementSettings_Set:
										{
								            byte[] ab_Data_ = MyHelper.GetBytes_Bytes(this.bufferIn, ref iOffset_);
								            QueryReplacementSettingsSet(iParam_, ab_Data_);
										}
										break;


									case eFBScannerProtocol.LogSettings_Set:
										{
								            byte[] ab_Data_ = MyHelper.GetBytes_Bytes(this.bufferIn, ref iOffset_);
								            LogSettingsSet(iParam_, ab_Data_);
										}
										break;

									case eFBScannerProtocol.LogSettings_CreateDB:
										{
											string s_ConnectionString_ = MyHelper.GetBytes_String(this.bufferIn, ref iOffset_);
											yaServer.LogSettingsCreateDB(this, s_ConnectionString_);
										}
										break;

									case eFBScannerProtocol.LogSettings_TestConnection:
										{
											string s_ConnectionString_ = MyHelper.GetBytes_String(this.bufferIn, ref iOffset_);
											yaServer.LogSettingsTestConnection(this, s_ConnectionString_);
										}
										break;
										
										

									case eFBScannerProtocol.LogSettings_Del:
										{
											LogSettingsDel(iParam_);
										}
										break;


									case eFBScannerProtocol.SetLogType:
										{
											SetLogType(pid_);
										}
										break;

									case eFBScannerProtocol.Disconnect_OnPID:
										{
											yaServer.Disconnect_OnPID(pid_, this);
										}
										break;

									case eFBScannerProtocol.Disconnect_OnID:
										{
											yaServer.Disconnect_OnID(iParam_, this);
										}
										break;

									case eFBScannerProtocol.KillProcess_OnPID:
										{
											yaServer.KillProcess_OnPID(pid_, this);
										}
										break;

									case eFBScannerProtocol.KillProcess_OnID:
										{
											yaServer.KillProcess_OnID(iParam_, this);
										}
										break;

									// Low maps to ProcessPriorityClass.Idle.
									case eFBScannerProtocol.Priority_OnPID_Low:
										{
											yaServer.Priority_OnPID(pid_, ProcessPriorityClass.Idle);
										}
										break;

									case eFBScannerProtocol.Priority_OnPID_BelowNormal:
										{
											yaServer.Priority_OnPID(pid_, ProcessPriorityClass.BelowNormal);
										}
										break;

									case eFBScannerProtocol.Priority_OnPID_Normal:
										{
											yaServer.Priority_OnPID(pid_, ProcessPriorityClass.Normal);
										}
										break;

									case eFBScannerProtocol.Priority_OnPID_AboveNormal:
										{
											yaServer.Priority_OnPID(pid_, ProcessPriorityClass.AboveNormal);
										}
										break;

									case eFBScannerProtocol.Priority_OnPID_High:
										{
											yaServer.Priority_OnPID(pid_, ProcessPriorityClass.High);
										}
										break;


									case eFBScannerProtocol.Profiler_ClearData:
										{
											yaServer.Profiler_ClearData();
										}
										break;

									// Both parameters are passed on: iParam_ as the object ID and
									// iParam1_ as the flags, with true for Enable and false for
									// Disable.
									case eFBScannerProtocol.Profiler_Enable_OID:
										{
											yaServer.ClientFlags_OnID(iParam_, iParam1_, true, this);
										}
										break;

									case eFBScannerProtocol.Profiler_Disable_OID:
										{
											yaServer.ClientFlags_OnID(iParam_, iParam1_, false, this);
										}
										break;
                                }
                            }
							
							
							// Requests that both Full and SuperVisor may send. Each *_Get_Begin /
							// *_Get_Tail pair shares one handler and differs only in the bool,
							// which turns the matching refetch flag on or off.
							switch ((eFBScannerProtocol)iCommand_)
							{
								case eFBScannerProtocol.Subnets_Get_Begin:
								case eFBScannerProtocol.Subnets_Get_Tail:
									SubnetsGet( (iCommand_ == (int)eFBScannerProtocol.Subnets_Get_Begin) );
									break;
								case eFBScannerProtocol.AutoPriority_Get_Begin:
								case eFBScannerProtocol.AutoPriority_Get_Tail:
									AutoPriorityGet( (iCommand_ == (int)eFBScannerProtocol.AutoPriority_Get_Begin) );
									break;

								case eFBScannerProtocol.Restrictions_Get_Begin:
								case eFBScannerProtocol.Restrictions_Get_Tail:
									RestrictionsGet( (iCommand_ == (int)eFBScannerProtocol.Restrictions_Get_Begin) );
									break;
								case eFBScannerProtocol.QueryReplacements_Get_Begin:
								case eFBScannerProtocol.QueryReplacements_Get_Tail:
									QueryReplacementsGet( (iCommand_ == (int)eFBScannerProtocol.QueryReplacements_Get_Begin) );
									break;
								case eFBScannerProtocol.QueryReplacementSettings_Get_Begin:
								case eFBScannerProtocol.QueryReplacementSettings_Get_Tail:
									QueryReplacementSettingsGet( (iCommand_ == (int)eFBScannerProtocol.QueryReplacementSettings_Get_Begin) );
									break;
								case eFBScannerProtocol.LogSettings_Get_Begin:
								case eFBScannerProtocol.LogSettings_Get_Tail:
									LogSettingsGet( (iCommand_ == (int)eFBScannerProtocol.LogSettings_Get_Begin) );
									break;
								case eFBScannerProtocol.LatestQuery_Get_Begin:
								case eFBScannerProtocol.LatestQuery_Get_Tail:
								{
									LatestQuery( iParam_, (iCommand_ == (int)eFBScannerProtocol.LatestQuery_Get_Begin) );
								}
								break;

								case eFBScannerProtocol.LockedDependencies_Show:
								{
									LockedDependenciesShow( iParam_ );
								}
								break;

								case eFBScannerProtocol.Profiler_GetResult:
								{
									Profiler_GetResult();
								}
								break;

								case eFBScannerProtocol.Ping:
									yaServer.PingAll();
									break;

								case eFBScannerProtocol.PingOID:
									yaServer.PingID(iParam_);
									break;

                                // Moves the viewer type away from VIEW_FULLINFO, so RunStreamOut
                                // stops building update packets for this connection. The requested
                                // data is sent back at once as a framed block.
                                case eFBScannerProtocol.LockedDependencies_GetSnapshot:
                                {
									m_iViewerType = (int)eFBScannerProtocol.LockedDependencies_GetSnapshot;
						            string s_Database_ = MyHelper.GetBytes_String(this.bufferIn, ref iOffset_);
						            LockedDependenciesSnapshot(pid_, s_Database_);
						            // The idle timer is created once, with a first run and a
						            // period of 10320 ms.
						            if (this.m_timerActivity == null)
						            {
						                this.m_timerActivity = new System.Threading.Timer(this.OnTimer_Activity, this, 10320, 10320);
						            }
                                }
					        	break;
							}
                        }
                    }
                }

            } while (iOffset_ < bufferInSize);
            // Reached when every command was consumed, so RunStreamIn keeps no bytes.
            bufferInOffset = iOffset_;
        }

        /// <summary>
        /// yaServer applies the log type and returns a path. An empty path ends here; otherwise the
        /// change is logged together with this viewer's IP.
        /// </summary>
        private void SetLogType(int iParam0_32)
        {
            string sLogPath_ = yaServer.SetLogType( iParam0_32 );
			if (sLogPath_.Length == 0)
			{
				return;
			}
            string sErrStr_ = "\tChange Log settings";
            sErrStr_ += "\r\n\tMonitor IP   = " + this.sClient_IP;
            MyError.Log( sErrStr_ );
        }

        //=================================================
        //    Методы доказни отправлять данные вьюверу
        //=================================================


        /// <summary> Анализ тошного отличия между пред. и текущим слепками состояния
        // o_Old - object
        // o_New - object
        // lo_Res - the modifed objects списов YaClientData
        /// </summary>
        public bool CalcSSDelta( YaCDSnapShot o_Old, YaCDSnapShot o_New, out List<YaClientDataObj> lo_Res)
        {
			// Items are matched by iID with nested loops, so the cost grows with old count × new
			// count. Each entry is a MakeCopy of an item, tagged 1 for an iID absent from o_Old, 2
			// for an iID whose object is a different reference, and 3 for an old iID missing from
			// o_New.
			lo_Res = new List<YaClientDataObj>();
            // b_Res turns false when the log type, the server style, or whether a snapshot exists
            // at all differs. In that case the method returns true even when no item changed.
            bool b_Res = true;
            //-- Check for changes in o_Old and o_New --
            if (o_New != null && o_Old != null)
            {
                if (o_New.iLogType != o_Old.iLogType ||
                    o_New.iServerStyle != o_Old.iServerStyle)
                {
                    b_Res = false;
                }
            }
            else if ((o_New != null && o_Old == null) ||
                     (o_New == null && o_Old != null))
            {
                b_Res = false;
            }

            //-- Process Changes, NEW --
            if (o_New != null)
            {
                //---- Check for Modify ----
                foreach (YaClientDataObj o_cd_New in o_New.loClientData)
                {
					bool b_Find = false;
					bool b_Mached = false;
                    if (o_Old != null)
                    {
                        foreach (YaClientDataObj o_cd_Old in o_Old.loClientData)
                        {
                            if (o_cd_New.iID == o_cd_Old.iID)
                            {
								b_Find = true;
								// Reference identity decides whether an item is unchanged; field
								// contents are not compared.
								b_Mached = (object.ReferenceEquals( o_cd_New, o_cd_Old ) == true);
                                break;
                            }
                        }
                    }

                    //--
                    if (!b_Find)
                    {
                        lo_Res.Add(o_cd_New.MakeCopy(1));
                    }
                    else if (!b_Mached)
                    {
						lo_Res.Add(o_cd_New.MakeCopy(2));
                    }
                }

				//--Add latest queryes--
				foreach (YaClientData o_cd in o_New.loLatestQueryes_Frozen)
				{
					// Frozen queries are not matched by iID; each one numbered above the confirmed
					// mark is added as new. Example: mark 7 and frozen numbers 6, 8 and 9 → 8 and
					// 9 are added.
					if (o_cd.iNumPerConnect > m_iLatestQuery_FrozenLast)
					{
						lo_Res.Add(o_cd.MakeCopy(1));
					}
				}
            }



            //-- Process Changes, Deleted --
            if (o_Old != null)
            {
                foreach (YaClientDataObj o_cd_Old in o_Old.loClientData)
                {
                    // Locked-dependency and latest-query items are never reported as deleted when
                    // they drop out of the next snapshot.
                    if (CalcSSDelta_Filter(o_cd_Old, (int)eFBScannerProtocol.SendUpdate_Delete) == false)
                    {
                        continue;
                    }

                    bool b_Find = false;
                    if (o_New != null)
                    {
                        foreach (YaClientDataObj o_cd_New in o_New.loClientData)
                        {
                            if (o_cd_New.iID == o_cd_Old.iID)
                            {
                                b_Find = true;
                                break;
                            }
                        }
                    }
                    if (!b_Find)
                    {
                        lo_Res.Add(o_cd_Old.MakeCopy(3));
                    }
                }
            }


            // Check did we make any changes in o_Old and o_New
            if (b_Res == true && lo_Res.Count == 0)
            {
				// вьюер сам знает, что надо перерисовать по типу лога и стилю
                return ( false );
            }

			return ( true );
        }

        /// <summary>
        /// Returns false only for LOCKEDDEPENDENCIES and LATESTQUERY items under the delete action;
        /// every other type and action passes.
        /// </summary>
        private bool CalcSSDelta_Filter(YaClientDataObj o_CD, int i_ForAction)
        {
            if (o_CD.iObjectType == (int)eYaClientDataObjType.LOCKEDDEPENDENCIES ||
                o_CD.iObjectType == (int)eYaClientDataObjType.LATESTQUERY)
            {
                if (i_ForAction == (int)eFBScannerProtocol.SendUpdate_Delete)
                {
                    return ( false );
                }
            }

            return ( true );
        }



		// b_Begin == false, очищает результат выполнения прошлого запроса
		// b_Begin == true, Задает ID процесса который мы хотим мониторить
        public virtual void LatestQuery(long i_ID, bool b_Begin)
        {
            // Begin stores the process ID that SetClientData_AdditionalData reads atomically. Tail
            // stores -1, which empties the query lists on the next update, and resets both marks
            // so a later Begin sends every frozen query again.
            if (b_Begin)
            {
                Interlocked.Exchange(ref m_iLatestQuery_ID, i_ID);
            }
            else
            {
                Interlocked.Exchange(ref m_iLatestQuery_ID, -1);
                m_iLatestQuery_FrozenLast = -1;
                m_iLatestQuery_FrozenLastSended = -1;
            }
        }

        /// <summary>
        /// Replies directly instead of through a snapshot: the server's byte block goes out between
        /// the StartOfStream and StartOfStreamPlus markers. A null block sends nothing.
        /// </summary>
        public virtual void LockedDependenciesSnapshot(int i_Param, string s_Database)
        {
            if (this.yaServer != null)
            {
                byte[] ab_Res = this.yaServer.GetBytes_ForIBE(i_Param, s_Database);
                if (ab_Res != null)
                {
                    uint ui_StartSignatrure = (uint)eFBScannerProtocol.StartOfStream;
                    uint ui_StopSignatrure = (uint)eFBScannerProtocol.StartOfStreamPlus;
                    mutexSendData.WaitOne();
                    try
                    {
                        this.Send(ui_StartSignatrure, ab_Res, ui_StopSignatrure);
                    }
                    finally
                    {
                        mutexSendData.ReleaseMutex();
                    }
                }
            }
        }

        public virtual void LockedDependenciesShow(long i_ID)
        {
            // Stored with Interlocked because SetClientData_AdditionalData reads it with
            // Interlocked.Read.
            Interlocked.Exchange(ref m_iLockedDependencies_ID, i_ID);
        }

		// Актиивиовать отсылку результата выполнения запросов
		public virtual void Profiler_GetResult()
		{
			// One-shot request; SetClientData sets it back to 0 after copying the result into one
			// snapshot.
			Interlocked.Exchange(ref m_iProfiler_GetResult, 1);
		}








        /// <summary>
        /// Takes the server's snapshot as Next when none is set yet, as for the first packet. It
        /// returns false with a null list only when no snapshot exists at all. Otherwise the list
        /// is the delta from Current to Next, and a null Current yields every item.
        /// </summary>
        public virtual bool RunStreamOut_Prepare(out List<YaClientDataObj> lo_Res)
        {
            //-- Подгтовляем данные для отправки новых указателей во вьювер --
            if (m_oSSNext == null)
            {
                if (m_oSSOnServer == null)
                {
                    lo_Res = null;
                    return (false);
                }
                else
                {
                    m_oSSNext = m_oSSOnServer;
                }
            }

			lo_Res = null;
            CalcSSDelta(m_oSSCurrent, m_oSSNext, out lo_Res);

            return (true);
        }

        /// <summary>
        /// Frame layout: a 4-byte start marker, the payload, the payload's CRC32 as 4 bytes, then a
        /// 4-byte stop marker. Example: a 100-byte block goes out as 112 bytes. Errors are logged
        /// unless the disconnect was manual, and are not rethrown.
        /// </summary>
        public virtual void Send(uint ui_StartSignatrure, byte[] ab_, uint ui_StopSignatrure)
        {
            try
            {
                m_dtLastActivity = MyHelper.Now;

                byte[] startOfStream = System.BitConverter.GetBytes(ui_StartSignatrure);
                byte[] endOfStream = System.BitConverter.GetBytes(ui_StopSignatrure);
                byte[] abBytesReal = new byte[ab_.Length + 4];
                System.Array.Copy(ab_, abBytesReal, ab_.Length);
                System.Array.Copy(System.BitConverter.GetBytes(CRC32.CalculateCRC32(ab_)), 0, abBytesReal, ab_.Length, 4);

                if ( yaServer.TraceIn() )
                {
                    AddTrace( false, abBytesReal, abBytesReal.Length );
                }

				streamClient.Write( startOfStream, 0, startOfStream.Length );
                streamClient.Write(abBytesReal, 0, abBytesReal.Length);
                streamClient.Write(endOfStream, 0, endOfStream.Length);
            }
            catch (ArgumentNullException e)
            {
                if (!m_bManualDisconnect)
                    MyError.ErrorLog("ArgumentNullException: " + e);
            }
            catch (SocketException e)
            {
                if (!m_bManualDisconnect)
                    MyError.ErrorLog("SocketException: " + e);
            }
            catch (System.IO.IOException e)
            {
                if (!m_bManualDisconnect)
                    MyError.ErrorLog("IOException: " + e);
            }
            catch (Exception e)
            {
                if (!m_bManualDisconnect)
                    MyError.ErrorLog("Exception: " + e);
            }
        }

        /// <summary>
        /// Frame layout: the CRC32 bytes, the payload length as a 4-byte int, then the payload, all
        /// in one write. Example: a 16-byte payload becomes 24 bytes. Socket and IO errors are
        /// dropped without logging; others are logged unless the disconnect was manual.
        /// </summary>
        public virtual void Send(byte[] ab_)
        {
            try
            {
                m_dtLastActivity = MyHelper.Now;

                int iOffset_ = 0;
                byte[] ab_Total_ = new byte[8 + ab_.Length];
                MyHelper.GetBytes_Buffer(System.BitConverter.GetBytes( CRC32.CalculateCRC32( ab_ ) ), ref iOffset_, ref ab_Total_);
                MyHelper.GetBytes_Buffer(System.BitConverter.GetBytes( ab_.Length ), ref iOffset_, ref ab_Total_);
                MyHelper.GetBytes_Buffer(ab_, ref iOffset_, ref ab_Total_);

                if (yaServer.TraceIn())
                {
                    AddTrace(false, ab_Total_, ab_Total_.Length);
                }

                streamClient.Write(ab_Total_, 0, ab_Total_.Length);
            }
            catch (ArgumentNullException e)
            {
                if (!m_bManualDisconnect)
                    MyError.ErrorLog("ArgumentNullException: " + e);
            }
            catch (SocketException)
            {
            }
            catch (System.IO.IOException)
            {
            }
            catch (Exception e)
            {
                if (!m_bManualDisconnect)
                    MyError.ErrorLog("Exception: " + e);
            }
        }

        /// <summary>
        /// Builds one update packet: a fixed header of settings and counts, followed by each item
        /// as a 4-byte length and its abBytes. The packet ID is the baseline's iID, which the
        /// viewer sends back in SendUpdateAfter.
        /// </summary>
        public virtual void RunStreamOut_Send(List<YaClientDataObj> lo_CD, long i_ID, YaCDSnapShot o_SSNext)
        {
            int iSizeData_ = 0;
            int iCount_ = 0;

            long iSend_ = i_ID; // m_iSSID

            ArrayList aPackets_ = new ArrayList();
			long iClientCounterWarm_ = 0;
			long iClientCounterRunning_ = 0;
			long iClientCounterSleeping_ = 0;
            if (lo_CD != null)
            {
				int iLastIdx_ = -1;
                foreach (YaClientDataObj o_cd in lo_CD)
                {
					// Frozen queries the viewer already confirmed are skipped, and the highest
					// number actually sent is tracked in iLastIdx_.
					if (o_cd.iObjectType == (int) eYaClientDataObjType.LATESTQUERY)
					{
						YaClientData o_cdQuery = (YaClientData)o_cd;
						if(o_cdQuery.iNumPerConnect <= m_iLatestQuery_FrozenLast)
						{
							continue;
						}
						
						if (iLastIdx_ < o_cdQuery.iNumPerConnect)
						{
							iLastIdx_ = o_cdQuery.iNumPerConnect;
						}
					}
	
                    byte[] abBytes_ = o_cd.abBytes;
                    aPackets_.Add(abBytes_);
                    // Each item costs its bytes plus 4 for its length prefix, Marshal.SizeOf of an
                    // int. Example: items of 10 and 30 bytes give iSizeData_ = 48.
                    iSizeData_ += (abBytes_.Length + System.Runtime.InteropServices.Marshal.SizeOf(iSizeData_));
                    iCount_++;
                }
	
				//	Empty - LATESTQUERY
				if(iLastIdx_ >= 0)
				{
    				// Recorded only when at least one latest query went out; otherwise the mark
    				// keeps its earlier value.
    				m_iLatestQuery_FrozenLastSended = iLastIdx_;
				}
            }

			//--
            int offset = 0;
            // Header fields appear in write order. Each one's size follows from the type of the
            // value given to BitConverter.GetBytes, so changing a field's type changes the layout
            // the viewer must read.
            byte[] abProtocolVer_ = System.BitConverter.GetBytes( PROTO_VER_CUR );
			byte[] abAccessLevel_ = System.BitConverter.GetBytes(m_iAccess);
			byte[] abClientFlagsDefault_ = System.BitConverter.GetBytes(yaServer.iClientFlagsDefault);
            byte[] abSendTime_ = System.BitConverter.GetBytes(MyHelper.Now.Ticks);
            byte[] abSendDataSize_ = System.BitConverter.GetBytes(iSizeData_);
            byte[] abSendCount_ = System.BitConverter.GetBytes(iCount_);
            byte[] abSendID_ = System.BitConverter.GetBytes(iSend_);
			byte[] abLogType_ = System.BitConverter.GetBytes( o_SSNext.iLogType );
			byte[] abServerStyle_ = System.BitConverter.GetBytes( o_SSNext.iServerStyle );
			byte[] abNumClientsWarm_ = System.BitConverter.GetBytes(o_SSNext.CountOnObjectType(1));
			byte[] abNumClientsRunning_ = System.BitConverter.GetBytes(o_SSNext.CountOnObjectType(2));
			byte[] abNumClientsSleeping_ = System.BitConverter.GetBytes(o_SSNext.CountOnObjectType(3));
			byte[] abClientCounterWarm_ = System.BitConverter.GetBytes(iClientCounterWarm_);
			byte[] abClientCounterRunning_ = System.BitConverter.GetBytes(iClientCounterRunning_);
			byte[] abClientCounterSleeping_ = System.BitConverter.GetBytes(iClientCounterSleeping_);
            byte[] abServerProtocolVersion_ = System.BitConverter.GetBytes( yaServer.uiFBProtocolVersionMax );
			byte[] abClientTimeout_ = System.BitConverter.GetBytes(yaServer.iClientTimeout);
			byte[] abRefreshTime_ = System.BitConverter.GetBytes(yaServer.iRefreshTime);
			
            byte[] abOut_ = new byte[iSizeData_ +
										abProtocolVer_.Length +
										abAccessLevel_.Length +
										abClientFlagsDefault_.Length +
										abSendTime_.Length +
										abSendDataSize_.Length +
										abSendCount_.Length +
										abSendID_.Length +
										abLogType_.Length +
		                                abServerStyle_.Length +
		                                abNumClientsWarm_.Length +
		                                abNumClientsRunning_.Length +
		                                abNumClientsSleeping_.Length +
										abClientCounterWarm_.Length +
										abClientCounterRunning_.Length +
										abClientCounterSleeping_.Length +
										abServerProtocolVersion_.Length +
	                                    abClientTimeout_.Length +
	                                    abRefreshTime_.Length];

            abProtocolVer_.CopyTo(abOut_, offset);
            offset += abProtocolVer_.Length;
            abAccessLevel_.CopyTo(abOut_, offset);
            offset += abAccessLevel_.Length;
            abClientFlagsDefault_.CopyTo(abOut_, offset);
            offset += abClientFlagsDefault_.Length;
            abSendTime_.CopyTo(abOut_, offset);
            offset += abSendTime_.Length;
            abSendDataSize_.CopyTo(abOut_, offset);
            offset += abSendDataSize_.Length;
            abSendCount_.CopyTo(abOut_, offset);
            offset += abSendCount_.Length;
            abSendID_.CopyTo(abOut_, offset);
            offset += abSendID_.Length;
            abLogType_.CopyTo( abOut_, offset );
            offset += abLogType_.Length;
            abServerStyle_.CopyTo(abOut_, offset);
            offset += abServerStyle_.Length;
            abNumClientsWarm_.CopyTo(abOut_, offset);
            offset += abNumClientsWarm_.Length;
            abNumClientsRunning_.CopyTo(abOut_, offset);
            offset += abNumClientsRunning_.Length;
            abNumClientsSleeping_.CopyTo(abOut_, offset);
            offset += abNumClientsSleeping_.Length;
            abClientCounterWarm_.CopyTo(abOut_, offset);
            offset += abClientCounterWarm_.Length;
            abClientCounterRunning_.CopyTo(abOut_, offset);
            offset += abClientCounterRunning_.Length;
            abClientCounterSleeping_.CopyTo(abOut_, offset);
            offset += abClientCounterSleeping_.Length;
            abServerProtocolVersion_.CopyTo( abOut_, offset );
            offset += abServerProtocolVersion_.Length;
            abClientTimeout_.CopyTo( abOut_, offset );
            offset += abClientTimeout_.Length;
            abRefreshTime_.CopyTo( abOut_, offset );
            offset += abRefreshTime_.Length;

            // Items follow the header, each preceded by its length as a 4-byte int.
            for (int i = 0; i < aPackets_.Count; i++)
            {
                byte[] abOne_ = (byte[])aPackets_[i];
                byte[] abOneLen_ = System.BitConverter.GetBytes(abOne_.Length);
                abOneLen_.CopyTo(abOut_, offset);
                offset += abOneLen_.Length;
                abOne_.CopyTo(abOut_, offset);
                offset += abOne_.Length;
            }

            if (abOut_.Length != (iSizeData_ +
									abProtocolVer_.Length +
									abAccessLevel_.Length +
									abClientFlagsDefault_.Length +
									abSendTime_.Length +
									abSendDataSize_.Length +
									abSendCount_.Length +
									abSendID_.Length +
									abLogType_.Length +
			                        abServerStyle_.Length +
			                        abNumClientsWarm_.Length +
			                        abNumClientsRunning_.Length +
			                        abNumClientsSleeping_.Length +
									abClientCounterWarm_.Length +
									abClientCounterRunning_.Length +
									abClientCounterSleeping_.Length +
									abServerProtocolVersion_.Length +
                                    abClientTimeout_.Length +
                                    abRefreshTime_.Length))
            {
                throw new Exception("[BUGCHECK]\nabOut.Length != iSize + abProtocolVer.Length...");
            }
            // The mutex is held only for the write, after the packet is fully built.
            mutexSendData.WaitOne();
            try
            {
                Send(abOut_);
            }
            finally
            {
                mutexSendData.ReleaseMutex();
            }
        }

        /// <summary>
        /// Writer thread body. WaitAll returns once both m_whClient and m_whServer are set. The
        /// loop has no exit; OnClose_Before ends it with Thread.Abort, and because
        /// m_bManualDisconnect is set first, the catch blocks log nothing then.
        /// </summary>
        public override void RunStreamOut()
        {
            while (true)
            {
				try
				{
	                WaitHandle.WaitAll(m_awh);
				}
				catch (Exception eE)
				{
					if (!m_bManualDisconnect)
						MyError.ErrorLog("Exception: " + eE.ToString());
				}
                
				try
				{
	                // Only VIEW_FULLINFO viewers with Full or SuperVisor access receive update
	                // packets.
	                if (m_iViewerType == (int)eFBScannerProtocol.VIEW_FULLINFO)
	                {
	                    if (this.m_iAccess == (int)eViewerAccessType.SuperVisor ||
	                        this.m_iAccess == (int)eViewerAccessType.Full)
	                    {
	                        List<YaClientDataObj> lo_Res;
	                        this.RunStreamOut_Prepare(out lo_Res);
							
	                        if (this.m_oSSNext != null)
	                        {
	                            try
	                            {
	                                // Both events are reset before sending, so a request or
	                                // snapshot that arrives during the send starts the next round
	                                // instead of being lost.
	                                m_whClient.Reset();
	                            }
	                            catch (Exception eE)
	                            {
	                                if (!m_bManualDisconnect)
	                                    MyError.ErrorLog("Exception: " + eE.ToString());
	                            }

	                            try
	                            {
	                                m_whServer.Reset();
	                            }
	                            catch (Exception eE)
	                            {
	                                if (!m_bManualDisconnect)
	                                    MyError.ErrorLog("Exception: " + eE.ToString());
	                            }

	                            // The packet ID is 0 when there is no baseline, as after
	                            // SendUpdate.
	                            RunStreamOut_Send(lo_Res, (m_oSSCurrent != null) ? m_oSSCurrent.iID : 0, m_oSSNext);
	                        }
	                        else
	                        {
	                            throw new Exception("[BUGCHECK]\nthis.m_oSSNext == null");
	                        }
	                    }
	                }
				}
				catch (Exception eE)
				{
					if (!m_bManualDisconnect)
						MyError.ErrorLog("Exception: " + eE.ToString());
				}
            }
        }

		#region       LatestQueryes

        /// <summary>
        /// Replaces both lists with the server's. The frozen fetch is passed the confirmed mark.
        /// </summary>
        public void LatestQueryes_ReadFromServer(long i_ID)
		{
			m_loLatestQuery_Warm = yaServer.LatestQuery_Warm_OnID( i_ID );
			m_loLatestQuery_Frozen = yaServer.LatestQuery_Frozen_OnID( i_ID, m_iLatestQuery_FrozenLast );
		}

		#endregion


		#region       ClientData

        /// <summary>
        /// Reads every request flag once with Interlocked.Read, then refetches or empties each
        /// extra list. For the latest query, a negative ID empties the lists, a positive ID
        /// refetches, and 0 leaves them as they were.
        /// </summary>
        public void SetClientData_AdditionalData()
        {
            long iLQID = Interlocked.Read(ref m_iLatestQuery_ID);
            long iLDID = Interlocked.Read(ref m_iLockedDependencies_ID);
			long iProfiler_GRD = Interlocked.Read(ref m_iProfiler_GetResult);
			long iSubnetsGet = Interlocked.Read(ref m_iSubnetsGet);
			long iAutoPriority = Interlocked.Read(ref m_iAutoPriorityGet);
			long iAdditionalFiles = Interlocked.Read(ref m_iAdditionalFilesGet);
			long iRestrictions = Interlocked.Read(ref m_iRestrictionGet);
			long iQueryReplacements = Interlocked.Read(ref m_iQueryReplacementGet);
			long iQueryReplacementSettings = Interlocked.Read(ref m_iQueryReplacementSettingsGet);
			long iLogSettings = Interlocked.Read(ref m_iLogSettingsGet);



            //--- Get queryes ---
            if (iLQID < 0)
            {
				m_loLatestQuery_Warm.Clear();
				m_loLatestQuery_Frozen.Clear();
            }
			// An ID of exactly 0 skips both branches, so the lists from the last fetch stay in
			// place.
			if (iLQID > 0)
			{
				LatestQueryes_ReadFromServer(iLQID);
			}



            //--- Get LockedDependencies ---
            if (iLDID > 0)
            {
                this.m_loLockedDependencies = this.yaServer.LockedDependencies_OnID(iLDID);
            }
            else
            {
                m_loLockedDependencies.Clear();
            }



            //--- Profiler Data ---
            if (iProfiler_GRD != 0)
            {
                m_loProfiler_GetResult = yaServer.Profiler_GetResult();
            }
            else
            {
                m_loProfiler_GetResult.Clear();
            }

			
			
            //--- Client additional data ---
			if (iSubnetsGet != 0)
			{
                m_loSubnets = yaServer.SubnetsGet();
            }
            else
            {
				m_loSubnets.Clear();
            }
			if (iAutoPriority != 0)
			{
                m_loAutoPriority = yaServer.AutoPriorityGet();
            }
            else
            {
				m_loAutoPriority.Clear();
            }

			if (iAdditionalFiles != 0)
			{
				m_loAdditionalFiles = yaServer.AdditionalFilesGet();
			}
			else
			{
				m_loAdditionalFiles.Clear();
			}

			if (iRestrictions != 0)
			{
                m_loRestrictions = yaServer.RestrictionsGet();
            }
            else
            {
				m_loRestrictions.Clear();
            }

			if (iQueryReplacements != 0)
			{
                m_loQueryReplacements = yaServer.QueryReplacementsGet();
            }
            else
            {
				m_loQueryReplacements.Clear();
            }

			if (iQueryReplacementSettings != 0)
			{
                m_loQueryReplacementSettings = yaServer.QueryReplacementSettingsGet();
            }
            else
            {
				m_loQueryReplacementSettings.Clear();
            }

			if (iLogSettings != 0)
			{
                m_loLogSettings = yaServer.LogSettingsGet();
            }
            else
            {
				m_loLogSettings.Clear();
            }
        }

        /// <summary>
        /// Appends a MakeCopy of each item, in list order, to the snapshot's loClientData.
        /// </summary>
        public void SetClientData_CopyItems(ref YaCDSnapShot o_SSOnServer, List<YaClientDataObj> lo_)
        {
            List<YaClientDataObj> lo_ToCopy = lo_;
            foreach (YaClientDataObj o in lo_ToCopy)
            {
                o_SSOnServer.loClientData.Add(o.MakeCopy());
            }
        }

        /// <summary>
        /// Builds a new snapshot for this viewer from the server's items and settings, then
        /// publishes it. A viewer below Full access gets no snapshot and no m_whServer signal, so
        /// its writer never wakes.
        /// </summary>
        public void SetClientData(List<YaClientDataObj> lo_, YaServerCFG o_CFG)
        {
            if (m_iAccess != (int) eViewerAccessType.Full && 
                m_iAccess != (int) eViewerAccessType.SuperVisor)
            {
                return;
            }

			// Собираем дополниительную информацию (IBE, LatestQueryes, и.т.д.)
			SetClientData_AdditionalData();

			// Подготавлием снепшот отсылаемых клинетом данных
            YaCDSnapShot o_SSOnServer = new YaCDSnapShot();
            o_SSOnServer.iLogType = o_CFG.iLogType;
            o_SSOnServer.iServerStyle = o_CFG.iServerStyle;
			o_SSOnServer.loClientData.Clear();
            SetClientData_CopyItems(ref o_SSOnServer, lo_);
            SetClientData_CopyItems(ref o_SSOnServer, this.m_loLatestQuery_Warm);
			// Frozen queries are added without copying and kept apart from loClientData, so
			// CalcSSDelta selects them by number instead of by iID.
			o_SSOnServer.loLatestQueryes_Frozen.AddRange( this.m_loLatestQuery_Frozen );
            SetClientData_CopyItems(ref o_SSOnServer, this.m_loLockedDependencies);
            SetClientData_CopyItems(ref o_SSOnServer, this.m_loProfiler_GetResult);
            SetClientData_CopyItems(ref o_SSOnServer, this.m_loSubnets._list);
            SetClientData_CopyItems(ref o_SSOnServer, this.m_loAutoPriority._list);
            SetClientData_CopyItems(ref o_SSOnServer, this.m_loRestrictions._list);
            SetClientData_CopyItems(ref o_SSOnServer, this.m_loQueryReplacements._list);
            SetClientData_CopyItems(ref o_SSOnServer, this.m_loQueryReplacementSettings._list);
            SetClientData_CopyItems(ref o_SSOnServer, this.m_loLogSettings._list);
            SetClientData_CopyItems(ref o_SSOnServer, this.m_loMessage._list);
            SetClientData_CopyItems(ref o_SSOnServer, this.m_loAdditionalFiles._list);

			//-- Clear once Used Lists --
            Interlocked.Exchange(ref this.m_iLockedDependencies_ID, -1);
            // Locked dependencies go into this snapshot only; the ID was set back to -1 just
            // above, and here the list is emptied.
            this.m_loLockedDependencies.Clear();

            // The additional-files flag clears only once the fetched list has items, so a request
            // that found nothing is tried again on the next update.
            if (this.m_loAdditionalFiles.Count > 0)
            {
                Interlocked.Exchange(ref this.m_iAdditionalFilesGet, 0);
            }

            Interlocked.Exchange( ref this.m_iProfiler_GetResult, 0 );
			m_loProfiler_GetResult.Clear();


            //--- Replace the snapshot on server ---
			YaCDSnapShot o_TmpRelease = m_oSSOnServer;
            m_oSSOnServer = o_SSOnServer;
			if ( o_TmpRelease == null )
			{
				StartStreamOut();
			}

			//-- Сигнализируем, что СНЭПШОТ был Updated --
            try
            {
                // Once OnClose_Before has closed the event this throws, and the error is logged
                // only if the disconnect was not manual.
                m_whServer.Set();
            }
            catch (Exception eE)
            {
                if (!m_bManualDisconnect)
                    MyError.ErrorLog("Exception: " + eE.ToString());
            }
        }

		/// <summary>
		/// Sets m_whClient. After disconnect has closed the events, the ObjectDisposedException is
		/// ignored.
		/// </summary>
		public void StartStreamOut()
        {
            try
            {
                m_whClient.Set();
            }
            catch (System.ObjectDisposedException)
            { }
        }

		#endregion

		#region       STANSLOG
        /// <summary>
        /// Built once per instance, on first use: the server's log path, then the time from
        /// MyHelper.Now as year, two-digit month and day, an underscore, two-digit hour, minute and
        /// second, and ".txt". For example, month 3 and second 7 appear as "03" and "07". Later
        /// calls return the same name.
        /// </summary>
        public string LogFileName
        {
            get
            {
                if (m_sLogFileName.Length == 0)
                {
                    string s_ = yaServer.sLogsFilePath;
                    if (s_.Length > 0)
                    {
                        m_sLogFileName = s_;
                    }
                    DateTime dtNow_ = MyHelper.Now;
                    m_sLogFileName += dtNow_.Year.ToString();
                    if (dtNow_.Month < 10)
                    {
                        m_sLogFileName += "0";
                    }
                    m_sLogFileName += dtNow_.Month;
                    if (dtNow_.Day < 10)
                    {
                        m_sLogFileName += "0";
                    }
                    m_sLogFileName += dtNow_.Day;
                    m_sLogFileName += "_";
                    if (dtNow_.Hour < 10)
                    {
                        m_sLogFileName += "0";
                    }
                    m_sLogFileName += dtNow_.Hour;
                    if (dtNow_.Minute < 10)
                    {
                        m_sLogFileName += "0";
                    }
                    m_sLogFileName += dtNow_.Minute;
                    if (dtNow_.Second < 10)
                    {
                        m_sLogFileName += "0";
                    }
                    m_sLogFileName += dtNow_.Second;
                    m_sLogFileName += ".txt";
                }

                return m_sLogFileName;
            }
        }


        public void AddTrace(bool b_In, byte[] ab_, int i_Size)
        {
        }

        public void AddTrace(string s_)
        {
        }
		#endregion

		#region       ClientObjMethods
        /// <summary>
        /// Reader loop. Each Read appends after the bytes kept from the last round, OnStreamIn
        /// consumes whole commands, and the unconsumed tail moves to the front of a new buffer. A
        /// Read of 0 bytes, or any exception not caught around OnStreamIn, ends the loop and calls
        /// Close.
        /// </summary>
        public override void RunStreamIn()
        {
            this.bufferInSize = 0;
            this.bufferIn = new byte[m_iBufferIn_InitSize];
            // The first bufferInOffset bytes of bufferIn are a command that an earlier read
            // brought only in part; the next read goes on after them.
            this.bufferInOffset = 0;
            try
            {
                while ((this.bufferInSize = this.streamClient.Read(this.bufferIn, this.bufferInOffset, this.bufferIn.Length - this.bufferInOffset)) != 0)
                {
                    if (bufferInSize <= 0)
                    {
                        throw new Exception("bufferInSize<0");
                    }

                    this.bufferInSize += this.bufferInOffset;
                    // Cut to the bytes received, so that a command whose data is still on its way
                    // fails the range checks, which read up to the array's length.
                    Array.Resize(ref this.bufferIn, this.bufferInSize);
                    try
                    {
                        this.OnStreamIn();
                    }
                    catch (ArgumentException eAE_) when (!(eAE_ is ArgumentNullException))
                    {
                        // Read past the bytes received: the command from bufferInOffset on is
                        // parsed again with the next read.
                    }
                    // The new buffer holds the tail with as much room again, and is never smaller
                    // than the initial size. Example: a 128 KB buffer that is all one unfinished
                    // command → the tail is 128 KB and the new buffer 256 KB, so a command larger
                    // than the buffer can still arrive. With 10 of 30 bytes left over, the new
                    // buffer is 128 KB and the next read starts at 10.
                    byte[] ab_ = new byte[Math.Max(m_iBufferIn_InitSize, 2 * (this.bufferInSize - this.bufferInOffset))];
                    Array.Copy(this.bufferIn, this.bufferInOffset, ab_, 0, this.bufferInSize - this.bufferInOffset);
                    // From here bufferInOffset counts the kept bytes, which is where the next Read
                    // writes.
                    this.bufferInOffset = this.bufferInSize - this.bufferInOffset;
                    this.bufferIn = ab_;
                }
            }
            catch (ArgumentNullException eANE_)
            {
                if (!m_bManualDisconnect)
                    MyError.ErrorLog("ArgumentNullException: " + eANE_.ToString());
            }
            catch (SocketException eSE_)
            {
                if (!m_bManualDisconnect)
                    MyError.ErrorLog("SocketException: " + eSE_.ToString());
            }
            catch ( System.IO.IOException eIOE_ )
            {
                if ( yaServer.TraceIn() )
                {
                   AddTrace( "IOException " + eIOE_ + "\n DISCONNECTED ?" );
                }
                
            }
            catch ( Exception eE_ )
            {
                if (!m_bManualDisconnect)
                    MyError.ErrorLog("Exception: " + eE_.ToString());
            }
            Close();
        }

        /// <summary>
        /// Stops the idle timer and the writer thread, then closes both events; later Set calls
        /// throw and are caught by their callers. m_bManualDisconnect turns true before Abort, so
        /// the abort and later socket errors are not logged.
        /// </summary>
        protected override void OnClose_Before()
        {
            if ( yaServer.TraceIn() )
            {
                AddTrace("DISCONNECTED");
            }

			if ( m_timerActivity != null )
			{
	            m_timerActivity.Dispose();
			}

            try
            {
                m_bManualDisconnect = true;
                m_oThreadOut.Abort();
            }
            catch
            {
            }


			//--
            try
            {
                m_whClient.Close();
                m_whServer.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Short reply: protocol version (4 bytes), command (4) and parameter (8), 16 bytes in all,
        /// framed by Send into 24. The mutex keeps it from interleaving with an update packet.
        /// </summary>
        public void SendData(int i_Command, long i_Param0)
        {
            mutexSendData.WaitOne();

            int iOffset_ = 0;
            byte[] abProtocolVer_ = System.BitConverter.GetBytes( PROTO_VER_CUR );
            byte[] abCommand_ = System.BitConverter.GetBytes(i_Command);
            byte[] abParam0_ = System.BitConverter.GetBytes(i_Param0);

            byte[] abOut_ = new byte[abProtocolVer_.Length + abCommand_.Length + abParam0_.Length];
            abProtocolVer_.CopyTo(abOut_, iOffset_);
            iOffset_ += abProtocolVer_.Length;
            abCommand_.CopyTo(abOut_, iOffset_);
            iOffset_ += abCommand_.Length;
            abParam0_.CopyTo(abOut_, iOffset_);
            iOffset_ += abParam0_.Length;

            this.Send(abOut_);
            mutexSendData.ReleaseMutex();
        }

        public string GetInfo_Monitor()
        {
            string sInfoMonitor_ = "";
            sInfoMonitor_ += "\r\n\t  Viewer IP   = " + this.sClient_IP;
            return (sInfoMonitor_);
        }

		/// <summary>
		/// Begin makes every update refetch the subnets. Tail turns this off, so the next update
		/// empties the list and CalcSSDelta reports those items as deleted. The other *Get flag
		/// setters below work the same way.
		/// </summary>
		public virtual void SubnetsGet(bool b_Begin)
		{
			Interlocked.Exchange(ref m_iSubnetsGet, (b_Begin == true) ? 1 : 0);
		}

        /// <summary>
        /// Payload: the subnet IP string, then the mask string, read in that order.
        /// </summary>
        public virtual void SubnetsSet(long i_ID, byte[] ab_Data)
        {
            int iOffset_ = 0;
			string s_SubnetIP = MyHelper.GetBytes_String(ab_Data, ref iOffset_);
			string s_SubnetMask = MyHelper.GetBytes_String(ab_Data, ref iOffset_);


			//--
			yaServer.SubnetsSet( i_ID, s_SubnetIP, s_SubnetMask );
        }

        public virtual void SubnetsDel(long i_ID)
        {
			yaServer.SubnetsDel( i_ID );
        }

		public virtual void AutoPriorityGet(bool b_Begin)
		{
			Interlocked.Exchange(ref m_iAutoPriorityGet, (b_Begin == true) ? 1 : 0);
		}

        /// <summary>
        /// Payload: an int type, the application name string, then an int priority. Both ints are
        /// cast to their enums as they are.
        /// </summary>
        public virtual void AutoPrioritySet(long i_ID, byte[] ab_Data)
        {
            int iOffset_ = 0;
			int i_Type_ = MyHelper.GetBytes_Int32(ab_Data, ref iOffset_);
			string s_AppName_ = MyHelper.GetBytes_String(ab_Data, ref iOffset_);
			int i_Priority_ = MyHelper.GetBytes_Int32(ab_Data, ref iOffset_);


			//--
			AutoPriorityItem.AutoPriorityType eCType_ = (AutoPriorityItem.AutoPriorityType)i_Type_;
			ProcessPriorityClass eCPriority_ = (ProcessPriorityClass)i_Priority_;
			yaServer.AutoPrioritySet(i_ID, eCType_, s_AppName_, eCPriority_);
        }

        public virtual void AutoPriorityDel(long i_ID)
        {
            yaServer.AutoPriorityDel( i_ID );
        }

		/// <summary>
		/// The parameter is not read. The request is one-shot and is cleared by SetClientData once
		/// the fetched list has items.
		/// </summary>
		public virtual void AdditionalFiles( long i_Param0 )
		{
			Interlocked.Exchange( ref m_iAdditionalFilesGet, 1 );
		}

		public virtual void RestrictionsGet(bool b_Begin)
		{
			Interlocked.Exchange(ref m_iRestrictionGet, (b_Begin == true) ? 1 : 0);
		}

        /// <summary>
        /// Wraps the raw payload as the item's abBytes under i_ID and hands it to yaServer without
        /// decoding it here.
        /// </summary>
        public virtual void RestrictionsSet(long i_ID, byte[] ab_Data)
        {
			YaClientData_Restriction o_Res = new YaClientData_Restriction( i_ID );
			o_Res.abBytes = ab_Data;

			//--
			yaServer.RestrictionsSet( i_ID, o_Res );
        }

        public virtual void RestrictionsDel(long i_ID)
        {
            yaServer.RestrictionsDel( i_ID );
        }

		public virtual void QueryReplacementsGet(bool b_Begin)
		{
			Interlocked.Exchange(ref m_iQueryReplacementGet, (b_Begin == true) ? 1 : 0);
		}

        public virtual void QueryReplacementsSet(long i_ID, byte[] ab_Data)
        {
			YaClientData_QueryReplacement o_Res = new YaClientData_QueryReplacement( i_ID );
			o_Res.abBytes = ab_Data;

			//--
			yaServer.QueryReplacementsSet( i_ID, o_Res );
        }

        public virtual void QueryReplacementsDel(long i_ID)
        {
            yaServer.QueryReplacementsDel( i_ID );
        }

		public virtual void LogSettingsGet(bool b_Begin)
		{
			Interlocked.Exchange(ref m_iLogSettingsGet, (b_Begin == true) ? 1 : 0);
		}

        public virtual void LogSettingsSet(long i_ID, byte[] ab_Data)
        {
			YaClientData_LogSettings o_Res = new YaClientData_LogSettings( i_ID );
			o_Res.abBytes = ab_Data;

			//-- LIFELOCK if server is loadded and we try to check settigns --
			yaServer.LogSettingsSet( o_Res, this );
        }

        public virtual void LogSettingsDel(long i_ID)
        {
        }




		//----------------------------------

    	public virtual void MessageAdd( string s_Message )
		{
			// Each message gets a fresh ID and stays in m_loMessage, copied into every snapshot,
			// until SendUpdateAfter removes those found in the snapshot that becomes Next.
			YaClientData_Message o_ = new YaClientData_Message( FBScannerLogServer.GEN_ID__Mem() );
			o_.sMessage = s_Message;
			o_.iAction = (int)YaClientDataObj.eYaClientDataObjAction.NEW;
			m_loMessage.Add(o_);
		}

		//----------------------------------
		public virtual void QueryReplacementSettingsGet(bool b_Begin)
		{
			Interlocked.Exchange(ref m_iQueryReplacementSettingsGet, (b_Begin == true) ? 1 : 0);
		}

        /// <summary>
        /// Same pattern as RestrictionsSet: the raw payload becomes the item's abBytes, and this
        /// viewer is passed along to yaServer.
        /// </summary>
        public virtual void QueryReplacementSettingsSet(long i_ID, byte[] ab_Data)
        {
			YaClientData_QueryReplacementSettings o_Res = new YaClientData_QueryReplacementSettings( i_ID );
			o_Res.abBytes = ab_Data;

			//--
			yaServer.QueryReplacementSettingsSet( o_Res, this );
        }

        public virtual void QueryReplacementSettingsDel(long i_ID)
        {
        }

		//----------------------------------
		#endregion
    }
}
