/*
 * Bridges a network viewer client and the monitor form. It subscribes to the client's events,
 * keeps the latest received data block, and merges each snapshot's add, update and remove records
 * into a local list of monitored objects keyed by ID. After a successful reply, the merged list is
 * counted per object type and compared with the totals the server sent, and the outcome is stored
 * for SendReplyToService to report back. Open windows of the form are reloaded from the latest
 * snapshot, and two thread-pool timers drive periodic form refreshes. Static helpers read and
 * write per-user registry settings such as the semicolon-separated server address list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Net;
using System.Net.Sockets;


using FBScannerPublic;


namespace FBScannerViewer
{
	public class ViewerManagerInstant
	{
		/// <summary>
		/// Command code sent by the iClientTimeout setter to push a new timeout to the server.
		/// </summary>
		const int cnstCmdServerSetTimeout = 4176;

		/// <summary>
		/// Object type codes carried by snapshot records; attach, transaction and statement types
		/// are counted after each reply, while the two additional-file types are kept out of the
		/// local list.
		/// </summary>
		const int cnstObjectTypeAttach = 1;
		const int cnstObjectTypeTransaction = 2;
		const int cnstObjectTypeStatement = 3;
		const int cnstObjectTypeAddFileAddress = 4;
		const int cnstObjectTypeAddFileName = 17;

		/// <summary>
		/// Action codes in snapshot records telling LoadList whether to add, replace or remove the
		/// entry with the record's ID.
		/// </summary>
		const int cnstActionToBeAdded = 1;
		const int cnstActionToBeUpdated = 2;
		const int cnstActionToBeRemoved = 3;

		/// <summary>
		/// Result of the last reply check, passed on by SendReplyToService; false after a failed
		/// reply or a count mismatch.
		/// </summary>
		bool m_bReplyToServiceOk = true;

		/// <summary>
		/// Static so the static timer callbacks can reach the form; each constructed instance
		/// overwrites it.
		/// </summary>
		static FormMonitor m_formMonitor = null;
		
		//---------------------------------------------------------------------

		public FBScannerLogServer m_oLog = new FBScannerLogServer();

		ViewerClientInstant m_oClient;
		string m_sServer;
		int m_iServerPort;

		/// <summary>
		/// Latest data block from the client; Client_OnReceiveData replaces it whole, so the
		/// licence, timeout and snapshot properties read whatever arrived last.
		/// </summary>
		ViewerClientInstant.Data m_oClientData = new ViewerClientInstant.Data();

		/// <summary>
		/// Merged list of monitored objects, guarded by locking on the list itself because timers,
		/// client events and calls from the form can all reach it.
		/// </summary>
		List<YaClientDataObj> m_loCDList = new List<YaClientDataObj>();

		/// <summary>
		/// Both timers are started by the constructor and disposed in Client_OnCloseBefore.
		/// </summary>
		System.Threading.Timer timerRefreshTime = null;
		System.Threading.Timer timerRefreshActivityIcon = null;

		//---------------------------------------------------------------------

		public ViewerManagerInstant
		(
			FormMonitor form_,
			string s_Server
		)
		{
			m_formMonitor = form_;
			
			// The client parses the server string; host and port are copied from it rather than
			// parsed here.
			m_oClient = new ViewerClientInstant(s_Server);

			m_sServer = m_oClient.sServer;
			m_iServerPort = m_oClient.iServerPort;

			m_oClient.OnCloseBefore += new ViewerClientInstant.OnCloseBeforeDelegate(Client_OnCloseBefore);
			m_oClient.OnReceiveData += new ViewerClientInstant.OnReceiveDataDelegate(Client_OnReceiveData);
			m_oClient.OnBadProtocolVersion += new ViewerClientInstant.OnBadProtocolVersionDelegate(Client_OnBadProtocolVersion);
			m_oClient.OnConnected += new ViewerClientInstant.OnConnectDelegate(Client_OnConnected);
			m_oClient.OnPasswordRequired += new ViewerClientInstant.OnPasswordRequiredDelegate(Client_OnPasswordRequired);
			m_oClient.OnAccessDenied += new ViewerClientInstant.OnAccessDeniedDelegate(Client_OnAccessDenied);

			m_oClient.OnReply += new ViewerClientInstant.OnReplyDelegate(Client_OnReply);
			
			m_oClient.OnConnectError += new ViewerClientInstant.OnConnectErrorDelegate(Client_OnConnectError);
			m_oClient.OnReconnectSetStatus += new ViewerClientInstant.OnReconnectSetStatusDelegate(Client_OnReconnectSetStatus);

			// The time refresh fires every 1000 ms after a 1000 ms delay, the activity icon every
			// 50 ms; both callbacks run on thread-pool threads and ignore the state argument.
			timerRefreshTime = new System.Threading.Timer(OnTimer_RefreshTime, this, 1000, 1000);
			timerRefreshActivityIcon = new System.Threading.Timer(OnTimer_ActivityIcon, this, 50, 50);
		}

		//---------------------------------------------------------------------

		DateTime m_dtLastRefresh = DateTime.MinValue;

		private static void OnTimer_RefreshTime(Object state)
		{
			if (m_formMonitor != null)
				m_formMonitor.RefreshTime();
		}

		//---------------------------------------------------------------------
		// class ViewerManagerInstant

		private static void OnTimer_ActivityIcon(Object state)
		{
			if (m_formMonitor != null)
				m_formMonitor.RefreshActivityIcon();
		}

		//---------------------------------------------------------------------

		public long iTrialTo
		{
			get
			{
				return (m_oClientData.m_iTrialTo);
			}
		}

		public long iLicensedFrom
		{
			get
			{
				return (m_oClientData.m_iLicensedFrom);
			}
		}

		public long iLicensedTo
		{
			get
			{
				return (m_oClientData.m_iLicensedTo);
			}
		}

		public int iFBProtocolVersinMax
		{
			get
			{
				return (m_oClientData.m_iFBProtocolVersinMax);
			}
		}

		public int iAccess
		{
			get
			{
				// Access level is read from the client, not from the stored data block.
				return (m_oClient.iAccess);
			}
		}

		public long iClientFlagsDefault
		{
			get
			{
				return (m_oClient.iClientFlagsDefault);
			}
			set
			{
				m_oClient.iClientFlagsDefault = value;
			}
		}

		public long iClientTimeout
		{
			get
			{
				return (m_oClientData.m_iClientTimeout);
			}
			set
			{
				// The value is stored locally first, then sent to the server with ID 0 and the
				// timeout as parameter.
				m_oClientData.m_iClientTimeout = value;

				m_oClient.SendData(cnstCmdServerSetTimeout, 0, value);
			}
		}

		public string sPasswordHash
		{
			set
			{
				// Write-only; the hash is handed straight to the client.
				m_oClient.sPasswordHash = value;
			}
		}

		public long iViewerRefreshTime
		{
			get
			{
				return (m_oClientData.m_iViewerRefreshTime);
			}
		}

		public bool CheckAccess
		(
			int i_Command,
			long i_Param
		)
		{
			// Access rules live in the client; this only forwards the check.
			return (m_oClient.CheckAccess(i_Command, i_Param));
		}

		public void SendData
		(
			int i_Command,
			long i_ID
		)
		{
			// Shorthand that sends the command with parameter 0.
			SendData(i_Command, i_ID, 0);
		}

		public void SendData
		(
			int i_Command,
			long i_ID,
			long i_Param
		)
		{
			m_oClient.SendData(i_Command, i_ID, i_Param);
		}

		public void SendData
		(
			int i_Command,
			long i_ID,
			string s_Data
		)
		{
			m_oClient.SendData(i_Command, i_ID, s_Data);
		}

		public void SendData
		(
			int i_Command,
			long i_ID,
			byte[] ab_Data
		)
		{
			m_oClient.SendData(i_Command, i_ID, ab_Data);
		}

		//---------------------------------------------------------------------

		private void Client_OnReply
		(
			ViewerClientInstant.Data o_Data,
			bool b_Ok
		)
		{
			// A failed reply skips the merge and leaves the list as it was, only clearing the
			// flag.
			if (b_Ok)
			{
				// Snapshot ID 0 marks a full snapshot, so the list is cleared before its records
				// are applied; any other ID applies the records as changes to the existing list.
				LoadList(o_Data.m_aoCDSnapShot, o_Data.m_iSSID == 0);

				// Counts are taken from the merged list after the snapshot is applied, to be
				// checked against the totals the server sent.
				int
					iCountCon = CountOnObjectType(cnstObjectTypeAttach),
					iCountTr = CountOnObjectType(cnstObjectTypeTransaction),
					iCountSt = CountOnObjectType(cnstObjectTypeStatement);

				if (m_formMonitor != null)
				{
					// Each window is reloaded only if the form has it open; they read the stored
					// data block's snapshot, which still holds the additional-file records that
					// LoadList skips.
					if (m_formMonitor.formLatestQuery != null)
						m_formMonitor.formLatestQuery.LoadGridFrom(m_oClientData.m_aoCDSnapShot.loClientData);

					if (m_formMonitor.formLockedDependencies != null)
						m_formMonitor.formLockedDependencies.LoadGridFrom(m_oClientData.m_aoCDSnapShot.loClientData);

					if (m_formMonitor.formProfilerResult != null)
						m_formMonitor.formProfilerResult.LoadGridFrom(m_oClientData.m_aoCDSnapShot.loClientData);

					if (m_formMonitor.formOptions != null)
						m_formMonitor.formOptions.LoadGridFrom(m_oClientData.m_aoCDSnapShot.loClientData);

					m_formMonitor.SendMessage_AddtionalFiles_Set(m_oClientData.m_aoCDSnapShot.loClientData);

					m_formMonitor.OnReceive_SnapShot();
				}

				int
					iRowCon = o_Data.m_iCountCon,
					iRowTr = o_Data.m_iCountTr,
					iRowSt = o_Data.m_iCountSt;

				// Any difference between the server totals and the merged-list counts is logged
				// with both sets of numbers and the snapshot ID, and makes the next
				// SendReplyToService report failure. Example: the server reports 5 attachments
				// while the list holds 4, so the log is written and the flag becomes false.
				if
				(
					o_Data.m_iCountCon != iCountCon ||
					o_Data.m_iCountTr != iCountTr ||
					o_Data.m_iCountSt != iCountSt
				)
				{
					FBScannerPublic.MyError.ErrorLog
					(
						"[BUGCHECK] phantom\n" +
						"o_Data.m_iCountCon != iCountCon; " + o_Data.m_iCountCon + ", " + iCountCon + "\n" +
						"o_Data.m_iCountTr  != iCountTr;  " + o_Data.m_iCountTr + ", " + iCountTr + "\n" +
						"o_Data.m_iCountSt  != iCountSt;  " + o_Data.m_iCountSt + ", " + iCountSt + "\n" +

						"o_Data.m_iCountCon != iRowCon;   " + o_Data.m_iCountCon + ", " + iRowCon + "\n" +
						"o_Data.m_iCountTr  != iRowTr;    " + o_Data.m_iCountTr + ", " + iRowTr + "\n" +
						"o_Data.m_iCountSt  != iRowSt;    " + o_Data.m_iCountSt + ", " + iRowSt + "\n" +

						"o_Data.m_iSSID = " + o_Data.m_iSSID
					);

					m_bReplyToServiceOk = false;
				}
				else
					m_bReplyToServiceOk = true;
			}
			else
				m_bReplyToServiceOk = false;
		}

		//---------------------------------------------------------------------

		public virtual void WaitFor_RefreshTime()
		{
			long
				iViewerRefreshTime;

			DateTime dtNow;

			// Paces data updates to the form's refresh interval by sleeping for whatever part of
			// it has not yet passed since the previous call. The sleep happens inside the lock on
			// this instance, so concurrent callers wait one after another rather than in parallel.
			lock (this)
			{
				if (m_formMonitor == null)
					return;

				iViewerRefreshTime = m_formMonitor.iViewerRefreshTime;

				dtNow = MyHelper.Now;

				// Example: an interval of 1000 ms with 300 ms elapsed since the last call gives
				// 700, so the thread sleeps 700 ms. On the first call the last time is
				// DateTime.MinValue, the result is hugely negative, and there is no sleep.
				var lMilliSec = iViewerRefreshTime - (dtNow.Ticks - m_dtLastRefresh.Ticks) / TimeSpan.TicksPerMillisecond;

				// Waits of 10 ms or less are skipped, and the upper bound keeps the value within
				// what Convert.ToInt32 accepts.
				if (lMilliSec > 10 && lMilliSec < Int32.MaxValue)
				{
					try
					{
						var iMilliSec = System.Convert.ToInt32(lMilliSec);
					
						Thread.Sleep(iMilliSec);
					}
					catch (Exception)
					{
					}
				}

				// Stores the time read before sleeping, not the time after it.
				m_dtLastRefresh = dtNow;
			}
		}

		//---------------------------------------------------------------------

		public virtual void SendReplyToService()
		{
			// Sends the current data block together with the result of the last reply check.
			m_oClient.SendReplyToService(m_oClientData, m_bReplyToServiceOk);
		}

		//---------------------------------------------------------------------

		private void Client_OnBadProtocolVersion(int i_ProtocolReceived)
		{
			// Protocol errors, connect errors and the connected event reach the form only while it
			// is not yet marked connected.
			if (m_formMonitor != null)
			{
				if (!m_formMonitor.bConnected)
					m_formMonitor.BadProtocolVersion();
			}
		}

		//---------------------------------------------------------------------
		// class ViewerManagerInstant

		private void Client_OnConnectError
		(
			string s_Server,
			int i_Port,
			string s_Error
		)
		{
			if (m_formMonitor != null)
			{
				if (!m_formMonitor.bConnected)
					m_formMonitor.ConnectError(s_Error);
			}
		}

		private void Client_OnReconnectSetStatus
		(
			bool b_Connecting,
			string s_Error
		)
		{
			if (m_formMonitor != null)
				m_formMonitor.SetStatus_Left_OnReconnect(b_Connecting, s_Error);
		}

		//---------------------------------------------------------------------

		private void Client_OnConnected()
		{
			if (m_formMonitor != null)
			{
				if (!m_formMonitor.bConnected)
					m_formMonitor.OnConnect();
			}
		}

		private void Client_OnPasswordRequired()
		{
			if (m_formMonitor != null)
				m_formMonitor.PasswordRequired();
		}

		private void Client_OnAccessDenied()
		{
			if (m_formMonitor != null)
			{
				// The form is told of the denial first, then disconnected.
				m_formMonitor.AccessDenied();

				m_formMonitor.Disconnect();
			}
		}

		private void Client_OnReceiveData
		(
			ViewerClientObj.Data o_Data
		)
		{
			// Blocks the client's receiving thread until the refresh interval has passed, then
			// swaps in the new data block.
			WaitFor_RefreshTime();

			// The cast goes through object because the event delivers the base client's data type.
			m_oClientData = (ViewerClientInstant.Data)(object)o_Data;
		}

		//---------------------------------------------------------------------

		private void LoadList
		(
			YaCDSnapShot o_CDSnapShot,
			bool b_First
		)
		{
			// A null snapshot leaves the list unchanged.
			if (o_CDSnapShot == null)
				return;

			lock (m_loCDList)
			{
				if (b_First)
					m_loCDList.Clear();

				foreach (YaClientDataObj oCD0 in o_CDSnapShot.loClientData)
				{
					// Additional-file records are not kept in the list; the form gets them from
					// the whole snapshot instead.
					if
					(
						oCD0.iObjectType != cnstObjectTypeAddFileAddress &&
						oCD0.iObjectType != cnstObjectTypeAddFileName
					)
					{
						// The list stores what MakeCopy returns rather than the snapshot's own
						// record.
						if (oCD0.iAction == cnstActionToBeAdded)
							m_loCDList.Add(oCD0.MakeCopy());

						// Remove and update affect only the first entry with a matching ID. A
						// record whose ID is not in the list is ignored, so a stray update never
						// creates an entry.
						if (oCD0.iAction == cnstActionToBeRemoved)
						{
							for (int i0 = 0; i0 < m_loCDList.Count; i0++)
							{
								YaClientDataObj oCD1 = (YaClientDataObj)m_loCDList[i0];

								if (oCD0.iID == oCD1.iID)
								{
									m_loCDList.RemoveAt(i0);

									break;
								}
							}
						}

						if (oCD0.iAction == cnstActionToBeUpdated)
						{
							for (int i0 = 0; i0 < m_loCDList.Count; i0++)
							{
								YaClientDataObj oCD1 = (YaClientDataObj)m_loCDList[i0];

								if (oCD0.iID == oCD1.iID)
								{
									m_loCDList[i0] = oCD0.MakeCopy();

									break;
								}
							}
						}
					}
				}
			}

		}

		//---------------------------------------------------------------------

		public int[] GetProcList()
		{
			int[] aiProc = null;

			// Two passes under one lock: the first counts attachment entries to size the array,
			// the second fills it in list order, so both passes see the same list.
			lock (m_loCDList)
			{
					int[] aiProcTotal;

					int iCount0 = 0;

					foreach (YaClientDataObj oCD0 in m_loCDList)
					{
						if (oCD0.iObjectType == cnstObjectTypeAttach)
							++iCount0;
					}

					aiProcTotal = new int[iCount0];

					int i0 = 0;

					foreach (YaClientDataObj oCD0 in m_loCDList)
					{
						if (oCD0.iObjectType == cnstObjectTypeAttach)
						{
							// Every attachment entry is cast to YaClientData_Con, so an entry of
							// another class with this type code would throw here.
							YaClientData_Con oCD1 = (YaClientData_Con)oCD0;
							aiProcTotal[i0] = oCD1.iProcessorTimeProc;
							++i0;
						}
					}

					aiProc = aiProcTotal;
			}

			return (aiProc);
		}

		//---------------------------------------------------------------------
		// class ViewerManagerInstant

		public YaCDSnapShot aoCDSnapShot
		{
			get
			{
				return (m_oClientData.m_aoCDSnapShot);
			}
		}
		
		//---------------------------------------------------------------------

		private void Client_OnCloseBefore()
		{
			// Stops both timers before the form hears of the disconnect; nulling them means a
			// second call does not dispose them again.
			if (timerRefreshTime != null)
			{
				timerRefreshTime.Dispose();
				timerRefreshTime = null;
			}

			if (timerRefreshActivityIcon != null)
			{
				timerRefreshActivityIcon.Dispose();
				timerRefreshActivityIcon = null;
			}

			if (m_formMonitor != null)
				m_formMonitor.OnDisconnect();
		}

		//---------------------------------------------------------------------

		public static string[] GetLocalAddress()
		{
			ArrayList loAddress = new ArrayList();

			// Any exception from the host name or DNS lookup leaves the list empty, so the caller
			// gets an empty array; addresses keep the order DNS lists them in.
			try
			{
				string sHostName = Dns.GetHostName();
				IPHostEntry hostInfo = Dns.GetHostEntry(sHostName);

				IPAddress[] oaIPAddress = hostInfo.AddressList;

				for (int i0 = 0; i0 < oaIPAddress.Length; i0++)
					loAddress.Add(oaIPAddress[i0].ToString());
			}
			catch (SocketException)
			{
			}
			catch (ArgumentNullException)
			{
			}
			catch (Exception)
			{
			}

			string[] saAddress = new string[loAddress.Count];

			loAddress.CopyTo(saAddress);

			return (saAddress);
		}

		//---------------------------------------------------------------------

		public static string sRegKeyUserMy = @"Software\GardaVex\FBScanner";

		public static string[] GetAddress()
		{
			string
				sRegKey = sRegKeyUserMy + @"\ServerAddress",
				sValues = "";

			MyRegistry.RegKeyUser_CheckSubKey(sRegKeyUserMy, true);

			// When no address list is stored yet, one is seeded from this machine's addresses
			// joined with ';' and saved, so later calls and AddAddress start from it.
			if (!MyRegistry.ReadRegKeyUser_String(sRegKeyUserMy, "ServerAddress", ref sValues))
			{
				string[] saIPAddress = GetLocalAddress();

				sValues = "";

				foreach (string sAddr in saIPAddress)
				{
					if (sAddr.Length > 0)
					{
						if (sValues.Length > 0)
							sValues += ";" + sAddr;
						else
							sValues = sAddr;
					}
				}

				MyRegistry.WriteRegKeyUser_String(sRegKeyUserMy, "ServerAddress", sValues);
			}

			{
				{
					// Splits the stored list and drops empty entries and later duplicates, keeping
					// first-seen order. Example: "a;;b;a" gives {"a","b"}.
					string[] saAddress = sValues.Split(';');

					ArrayList loAddress = new ArrayList();

					foreach (string sAddr in saAddress)
					{
						if (sAddr.Length > 0)
						{
							bool bExists = false;

							foreach (string sAdd2 in loAddress)
							{
								if (sAddr == sAdd2)
								{
									bExists = true;
									break;
								}
							}

							if (!bExists)
								loAddress.Add(sAddr);
						}
					}

					saAddress = new string[loAddress.Count];

					loAddress.CopyTo(saAddress);

					return (saAddress);
				}
			}
		}

		//---------------------------------------------------------------------

		public static int GetGridViewStyle()
		{
			string sRegKey = sRegKeyUserMy + @"\" + "GridViewStyle";

			int iValue = 0;

			MyRegistry.RegKeyUser_CheckSubKey(sRegKeyUserMy, true);

			// A missing value is written back as 0, so the entry exists from then on, and 0 is
			// returned.
			if (!MyRegistry.ReadRegKeyUser_Int32(sRegKeyUserMy, "GridViewStyle", ref iValue))
				MyRegistry.WriteRegKeyUser_Int32(sRegKeyUserMy, "GridViewStyle", iValue);

			return (iValue);
		}

		//---------------------------------------------------------------------

		public static int GetCodePage()
		{
			string sRegKey = sRegKeyUserMy + @"\" + "CodePage";

			int iValue = 0;

			MyRegistry.RegKeyUser_CheckSubKey(sRegKeyUserMy, true);

			if (!MyRegistry.ReadRegKeyUser_Int32(sRegKeyUserMy, "CodePage", ref iValue))
				MyRegistry.WriteRegKeyUser_Int32(sRegKeyUserMy, "CodePage", iValue);

			return (iValue);
		}

		//---------------------------------------------------------------------

		public static string GetLastAddress()
		{
			string sRegKey = sRegKeyUserMy + @"\ServerLastAddress";

			string sValue = "";

			MyRegistry.RegKeyUser_CheckSubKey(sRegKeyUserMy, true);

			// A missing value is written as an empty string and that empty string is returned.
			if (!MyRegistry.ReadRegKeyUser_String(sRegKeyUserMy, "ServerLastAddress", ref sValue))
			{
				MyRegistry.WriteRegKeyUser_String(sRegKeyUserMy, "ServerLastAddress", sValue);

			}

			return (sValue);
		}

		//---------------------------------------------------------------------

		public static string GetUILanguage()
		{
			string sRegKey = sRegKeyUserMy + @"\" + "UILanguage";

			string sValue = "";

			MyRegistry.RegKeyUser_CheckSubKey(sRegKeyUserMy, true);

			if (!MyRegistry.ReadRegKeyUser_String(sRegKeyUserMy, "UILanguage", ref sValue))
				MyRegistry.WriteRegKeyUser_String(sRegKeyUserMy, "UILanguage", sValue);

			return (sValue);
		}


		//---------------------------------------------------------------------

		public static void SetGridViewStyle(int i_)
		{
			string sRegKey = sRegKeyUserMy + @"\" + "GridViewStyle";

			MyRegistry.RegKeyUser_CheckSubKey(sRegKeyUserMy, true);

			// Overwrites the value without reading it first.
			MyRegistry.WriteRegKeyUser_Int32(sRegKeyUserMy, "GridViewStyle", i_);
		}

		//---------------------------------------------------------------------

		public static void SetCodePage(int i_)
		{
			string sRegKey = sRegKeyUserMy + @"\" + "CodePage";

			MyRegistry.RegKeyUser_CheckSubKey(sRegKeyUserMy, true);

			MyRegistry.WriteRegKeyUser_Int32(sRegKeyUserMy, "CodePage", i_);
		}

		//---------------------------------------------------------------------

		public static void SetLastAddress(string s_)
		{
			string sRegKey = sRegKeyUserMy + @"\" + "ServerLastAddress";

			MyRegistry.RegKeyUser_CheckSubKey(sRegKeyUserMy, true);

			MyRegistry.WriteRegKeyUser_String(sRegKeyUserMy, "ServerLastAddress", s_);
		}

		//---------------------------------------------------------------------

		public static void SetUILanguage(string s_)
		{
			string sRegKey = sRegKeyUserMy + @"\" + "UILanguage";

			MyRegistry.RegKeyUser_CheckSubKey(sRegKeyUserMy, true);

			MyRegistry.WriteRegKeyUser_String(sRegKeyUserMy, "UILanguage", s_);
		}

		//---------------------------------------------------------------------

		public static void AddAddress(string s_)
		{
			string
				sRegKey = sRegKeyUserMy + @"\" + "ServerAddress",
				sValues = "";

			MyRegistry.RegKeyUser_CheckSubKey(sRegKeyUserMy, true);

			// With no list stored yet, the new address is appended to this machine's addresses; if
			// it is already one of them, the method returns before writing anything.
			if (!MyRegistry.ReadRegKeyUser_String(sRegKeyUserMy, "ServerAddress", ref sValues))
			{
				string[] saIPAddress = GetLocalAddress();

				sValues = "";

				foreach (string sAddr in saIPAddress)
				{
					if (sAddr.Length > 0)
					{
						if (sAddr == s_)
							return;

						if (sValues.Length > 0)
							sValues += ";" + sAddr;
						else
							sValues = sAddr;
					}
				}

				if (sValues.Length > 0)
					sValues += ";" + s_;
				else
					sValues = s_;

				MyRegistry.WriteRegKeyUser_String(sRegKeyUserMy, "ServerAddress", sValues);

				return;
			}

			{
				string[]
					saAddress = sValues.Split(';');

				sValues = "";

				// Rebuilds the list without empty entries and appends the address at the end. If
				// the address is already present, the method returns early and the stored text
				// stays exactly as it was. Example: "a;;b" plus "c" is saved as "a;b;c".
				foreach (string sAddr in saAddress)
				{
					if (sAddr.Length > 0)
					{
						if (sAddr == s_)
							return;

						if (sValues.Length > 0)
							sValues += ";" + sAddr;
						else
							sValues = sAddr;
					}
				}

				if (sValues.Length > 0)
					sValues += ";" + s_;
				else
					sValues = s_;

				MyRegistry.WriteRegKeyUser_String(sRegKeyUserMy, "ServerAddress", sValues);
			}
		}

		//---------------------------------------------------------------------

		private int CountOnObjectType(int i_ObjectType)
		{
			int iCount = 0;

			// Counts the merged list, not the raw snapshot.
			lock (m_loCDList)
			{
				foreach (YaClientDataObj oCD0 in m_loCDList)
				{
					if (oCD0.iObjectType == i_ObjectType)
						++iCount;
				}
			}

			return (iCount);
		}

		//---------------------------------------------------------------------

		public YaClientDataObj GetCD_OnID(long i_ID)
		{
			// Returns the list's own entry; an update that later replaces that slot does not
			// change an object already returned.
			lock (m_loCDList)
			{
				foreach (YaClientDataObj oCD0 in m_loCDList)
				{
					if (oCD0.iID == i_ID)
						return (oCD0);
				}
			}

			return (null);
		}

		//---------------------------------------------------------------------

		public void GetCD_ClientData
		(
			long i_ID,
			out int i_UserProcessorProc,
			out int i_PrivilegedProcessorProc,
			out int i_TransType
		)
		{
			// The found entry is cast to YaClientData. All outputs stay 0 when no entry has the
			// ID.
			YaClientData
				oCD = (YaClientData)GetCD_OnID(i_ID);

			i_UserProcessorProc = 0;
			i_PrivilegedProcessorProc = 0;
			i_TransType = 0;
	
			if (oCD != null)
			{
				i_UserProcessorProc = oCD.iUserProcessorTimeProc;
				i_PrivilegedProcessorProc = oCD.iPrivilegedProcessorTimeProc;
			}
		}
		
		//---------------------------------------------------------------------

		public void Disconnect()
		{
			m_oClient.Disconnect();
		}

		//---------------------------------------------------------------------

		public bool Run()
		{
			return (m_oClient.Run());
		}

		//---------------------------------------------------------------------

		public virtual void Reconnect()
		{
			m_oClient.Reconnect();
		}
	}
}
