/*
 * Runs the viewer's main window: it connects to one monitoring server at a time and turns each
 * snapshot that server sends into grid rows, counters, a tray icon and tooltip, and menu states.
 * Network callbacks can arrive on other threads, so the public notification methods re-post
 * themselves to the UI thread with BeginInvoke. ConnectForce creates and replaces the
 * ViewerManagerInstant held in m_oViewerManager. Snapshot handlers read that field into a local
 * first, so a disconnect that nulls the field mid-handler cannot break them. Grid access is
 * serialized through mutexGrid, and once a snapshot is fully applied a reply goes back to the
 * service.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net.Mail;
using System.Net.Mime;
using System.Threading;
using System.Globalization;
using Microsoft.Win32;
using FBScannerPublic;
using FBScannerGridStyleControls;

namespace FBScannerViewer
{
	public partial class FormMonitor : Form
	{
		private System.ComponentModel.IContainer components;
		public FormLatestQuery formLatestQuery;
		public FormLockedDependencies formLockedDependencies;
		public FormProfilerResult formProfilerResult;
		public FormOptions formOptions;
		private ViewerManagerInstant m_oViewerManager = null;
		private NotifyIcon notifyIcon1;
		private ContextMenuStrip contextMenuStripGrid;
		private ToolStripMenuItem toolStripMenuItemDisconnect;
		private ToolStripMenuItem toolStripMenuItemDisconnectSome;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripSeparator toolStripSeparatorPriority;
		private ToolStripMenuItem toolStripMenuItemPriority;
		private ToolStripMenuItem toolStripMenuItemPriorityHigh;
		private ToolStripMenuItem toolStripMenuItemPriorityAboveNormal;
		private ToolStripMenuItem toolStripMenuItemPriorityNormal;
		private ToolStripMenuItem toolStripMenuItemPriorityBelowNormal;
		private ToolStripMenuItem toolStripMenuItemPriorityLow;
		private ToolStripMenuItem toolStripMenuItemKillProcess;
		private ToolStripMenuItem viewStyleToolStripMenuItem;
		private ToolStripMenuItem toolStripMenuItemDatabaseAdministrator;
		private ToolStripMenuItem toolStripMenuItemDatabaseDeveloper;
		private ToolStripMenuItem toolStripMenuItemLatestQuery;
		private ToolStripMenuItem toolStripMenuItemDatabaseDeveloperFull;
		private ToolStrip toolStripMain;
		private ToolStripComboBox toolStripComboBoxMainServer;
		private ToolStripButton toolStripButtonConnect;
		private ToolStripButton toolStripButtonDisconnect;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripSplitButton toolStripSplitButtonDenyNewConnections;
		private ToolStripMenuItem toolStripMenuItemDenyNewClientConnections;
		private ToolStripMenuItem toolStripMenuItemAllowClientConnections;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripButton toolStripButtonMainDisconnectSome;
		private ToolStripSeparator toolStripSeparator5;
		private ContextMenuStrip contextMenuStripForm;
		private ToolStripMenuItem toolStripMenuItemForm_Restore;
		private ToolStripMenuItem toolStripMenuItemForm_Close;
		private ToolStripSeparator toolStripSeparator6;
		private ToolStripMenuItem toolStripMenuItemForm_TopMost;
		private ToolStripSeparator toolStripSeparator7;
		private ToolStripMenuItem toolStripMenuItemForm_DisconnectSome;
		private ToolStripLabel toolStripLabelMainOAT;
		private ToolStripLabel toolStripLabelMainOC;
		private ToolStripContainer toolStripContainer1;
		private StatusStrip statusStrip1;
		private ToolStripStatusLabel toolStripStatusLabelLeft;
		private ToolStripStatusLabel toolStripStatusLabelConInfo;
		private ToolStripStatusLabel toolStripStatusLabelTrInfo;
		private SplitContainer splitContainerMain;
		public FBScannerGridStyleControls.FBScannerGrid dataGridView1;
		private ComboBox comboBoxLog;
		private TextBox textboxCommand;
		private ToolStripMenuItem toolStripMenuItemLockedDependencies;
		private ToolStripMenuItem toolStripMenuItemPingAll;
		private ToolStripMenuItem toolStripMenuItemPingId;
		private ToolStripSeparator toolStripSeparator10;
		private ToolStripMenuItem toolStripMenuItemPlugins;
		private FormWindowState previousFormWindowState = FormWindowState.Normal;
		private ToolStripStatusLabel toolStripStatusLabelStInfo;
		private ContextMenuStrip contextMenuStripFilter;
		private ToolStripMenuItem toolStripMenuFilter_ItemAll;
		private ToolStripSeparator toolStripMenuFilterSeparatorAll;
		private ToolStripLabel toolStripLabelBuyNow;
		private ToolStripDropDownButton toolStripDropDownButtonProfiler;
		private ToolStripMenuItem toolStripMenuItemProfilerCollectData;
		private ToolStripMenuItem toolStripMenuItemProfilerShowResult;
		private ToolStripMenuItem toolStripMenuItemProfilerClearData;
		private ToolStripMenuItem toolStripMenuItemPlanId;
		private MenuStrip menuStripMain;
		private ToolStripMenuItem toolStripMainMenuItemTransactions;
		private ToolStripMenuItem toolStripMainMenuItemTools;
		private ToolStripMenuItem toolStripMainMenuItemOC;
		private ToolStripMenuItem toolStripMainMenuItemOAT;
		private ToolStripMenuItem toolStripMainMenuItemLanguage;
		private ToolStripMenuItem toolStripMainMenuItemHelp;
		private ToolStripMenuItem toolStripMainMenuItemAbout;
		private ToolStripMenuItem toolStripMainMenuItemDisconnect;
		private ToolStripMenuItem serverToolStripMenuItem;
		private ToolStripMenuItem connectToolStripMenuItem;
		private ToolStripMenuItem disconnectToolStripMenuItem;
		private ToolStripMenuItem toolStripMainMenuItemDisconnectAll;
		private ToolStripMenuItem toolStripMainMenuItemKillProcess;
		private ToolStripMenuItem toolStripMainMenuItemPriority;
		private ToolStripMenuItem toolStripMainMenuItemLatestQuery;
		private ToolStripMenuItem toolStripMainMenuItemPing;
		private ToolStripMenuItem toolStripMainMenuItemPingAll;
		private ToolStripMenuItem toolStripMainMenuItemExtractPlans;
		private ToolStripMenuItem toolStripMainMenuItemColumns;
		private ToolStripMenuItem toolStripMainMenuItemPlugins;
		private ToolStripMenuItem toolStripMainMenuItemViewStyle;
		private ToolStripMenuItem toolStripMainMenuItemViewStyleConnectionsOnly;
		private ToolStripMenuItem toolStripMainMenuItemViewStyleNoTrans;
		private ToolStripMenuItem toolStripMailMenuItemViewStyleFull;
		private ToolStripSeparator toolStripSeparator9;
		private ToolStripMenuItem toolStripMainMenuItemConnections;
		private ToolStripSeparator toolStripSeparator12;
		private ToolStripSeparator toolStripSeparator13;
		private ToolStripSeparator toolStripSeparator14;
		private ToolStripSeparator toolStripSeparator15;
		private ToolStripMenuItem toolStripMainMenuItemRecentServers;
		private ToolStripSeparator toolStripSeparator16;
		private ToolStripMenuItem exitToolStripMenuItem;
		private ToolStripMenuItem toolStripMainMenuItemPriorityHigh;
		private ToolStripMenuItem toolStripMainMenuItemPriorityAboveNormal;
		private ToolStripMenuItem toolStripMainMenuItemPriorityNormal;
		private ToolStripMenuItem toolStripMainMenuItemPriorityBelowNormal;
		private ToolStripMenuItem toolStripMainMenuItemPriorityLow;
		private ToolStripSeparator toolStripSeparator20;
		private ToolStripMenuItem toolStripMainMenuItemForum;
		private ToolStripMenuItem toolStripMainMenuItemOptions;
		private ToolStripMenuItem toolStripMainMenuItemSupport;
		private FBScannerGridColumn ColumnIcon;
		private FBScannerGridColumn ColumnID;
		private FBScannerGridColumn ColumnCustomName;
		private FBScannerGridColumn ColumnTransactionCount;
		private FBScannerGridColumn ColumnPID;
		private FBScannerGridColumn ColumnClient_IP;
		private FBScannerGridColumn ColumnPing;
		private FBScannerGridColumn ColumnClient_Name;
		private FBScannerGridColumn ColumnClient_ProcessName;
		private FBScannerGridColumn ColumnClient_PID;
		private FBScannerGridColumn ColumnSubnetName;
		private FBScannerGridColumn ColumnPriority;
		private FBScannerGridColumn ColumnDatabase;
		private FBScannerGridColumn ColumnUser;
		private FBScannerGridColumn ColumnRole;
		private FBScannerGridColumn ColumnStart;
		private FBScannerGridColumn ColumnTime;
		private FBScannerGridColumn ColumnLastActivity;
		private FBScannerGridColumn ColumnInactiveTime;
		private FBScannerGridColumn ColumnLatestRetaining;
		private FBScannerGridColumn ColumnRetainingTime;
		private FBScannerGridColumn ColumnReceived;
		private FBScannerGridColumn ColumnSended;
		private FBScannerGridColumn ColumnCPUTime;
		private FBScannerGridColumn ColumnPrepareTime;
		private FBScannerGridColumn ColumnExecuteTime;
		private FBScannerGridColumn ColumnFetchCount;
		private FBScannerGridColumn ColumnProtocol;
		private FBScannerGridColumn ColumnClientVersion;
		private FBScannerGridColumn ColumnOldestTransaction;
		private FBScannerGridColumn ColumnQuery;
		private CultureInfo[] aoCultureInfo = null;
		private int iRMouseDown_Row = -1;
		private bool m_bConnected = false;
		private Brush m_brushBG = null;
		private Brush m_brushBGSel = null;
		private Pen m_penGrid = null;
		private Brush m_brushText = null;
		private Brush m_brushTextSel = null;
		private Point mousePosition;
		private MouseButtons mouseBtn;
		private DataGridViewCell m_oCurrentCell_Prev = null;
		private DataGridViewRow m_oCurrentRow_Prev = null;
		/// <summary>
		/// Offset of the local clock from the server clock, set on every snapshot as local time
		/// minus the snapshot's dtServer.
		/// </summary>
		private TimeSpan m_tsDeltaTime = new TimeSpan();
		private bool m_bDenyNewConnections = false;
		private int m_iConnections = 0;
		private int m_iTransactions = 0;
		private int m_iStatements = 0;
		private FBSAnimatedTrayIcon m_MyTrayIcon = new FBSAnimatedTrayIcon();
		/// <summary>
		/// Address of the server the current manager connected to successfully; empty while
		/// disconnected. ConnectForce compares against it to skip reconnecting to the same address.
		/// </summary>
		private string sServer = "";
		/// <summary>
		/// Local time at which the latest snapshot was applied on the UI thread.
		/// </summary>
		private DateTime m_dtLastSnapShot = MyHelper.Now;
		/// <summary>
		/// Text shown in the left status label once a reconnect attempt ends;
		/// SetStatus_Left_OnReconnect reads it.
		/// </summary>
		private string m_sConnectedTo = "";
		private Mutex m_mutexConnected_AfterChange = new Mutex();
		private string m_sCommandPrev = "";
		private string m_sMailTo_Support;
		private string m_sMailTo_Support_Subject;
		/// <summary>
		/// These hold grid column names as strings, so they must match the column field names
		/// declared above.
		/// </summary>
		private string m_sMergedColumn_StartColumnName = "ColumnPID";
		private string m_sMergedColumn_EndColumnName = "ColumnUser";
		private string m_sMergedColumn_ValueColumnName = "ColumnPID";
		private int m_iGridViewStyle = -1;
		private int m_iCodePage = 1251;

		FBScannerPlugins m_oPlugins = new FBScannerPlugins();

		private int m_iFilter_Show_Column = -1;

		private System.Collections.Generic.List<YaClientData> m_loAddtionalFiles = new System.Collections.Generic.List<YaClientData>();
		private ToolStripTextBox toolStripMenuFilter_ItemSearch;
		private ToolStripSeparator toolStripMenuFilterSeparatorSearch;
		private long m_iViewerRefreshTime = 550;


		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////
		//Constructor
		public FormMonitor()
		{
			// Everything is inside one try: a failure is only written to the error log, and the
			// form stays open in whatever state it reached.
			try
			{
				// Makes paths relative to the executable's folder resolve the same way however the
				// program was started.
				Environment.CurrentDirectory = Application.StartupPath;

				m_formMonitor = this;

				// An empty culture string leaves the current UI culture unchanged.
				string sCulture = ViewerManagerInstant.GetUILanguage();
				if (sCulture.Length > 0)
				    ChangeCulture(sCulture, true);

				// The culture is changed before InitializeComponent, which is where the controls
				// receive their text, so that text follows the chosen language.
				InitializeComponent();

				// InitMonitor needs the controls that InitializeComponent creates, so it must run
				// after it.
				InitMonitor();
			}
			catch (Exception ex)
			{
				MyError.ErrorLog("Exception: " + ex);
			}
		}
		///////////////////////////////////////////////////////////////////////////////////


		///////////////////////////////////////////////////////////////////////////////////
		public void SetStatus_Left(string s_Text)
		{
			// Called from a non-UI thread, the method queues itself with BeginInvoke and returns
			// at once, so the label changes later on the UI thread.
			if (this.InvokeRequired)
			{
				SetStatus_Left_Deleagate d = new SetStatus_Left_Deleagate(SetStatus_Left);
				this.BeginInvoke(d, new object[]{s_Text});
				return;
			}

			this.toolStripStatusLabelLeft.Text = s_Text;

		}
		///////////////////////////////////////////////////////////////////////////////////
		public void SetStatus_Left_OnReconnect(bool b_Connecting, string s_Error)
		{
			// Once reconnecting has ended, the label goes back to the plain server name and any
			// error text is dropped.
			if (!b_Connecting)
			{
				SetStatus_Left(m_sConnectedTo);
				return;
			}

			// During a reconnect the error, if one exists, replaces the trailing dots after the
			// server name.
			if (s_Error != null)
				SetStatus_Left(FBScannerViewer.Properties.Resources.Viewer_ConnectingTo + " " + m_sConnectedTo + "  " + s_Error);
			else
				SetStatus_Left(FBScannerViewer.Properties.Resources.Viewer_ConnectingTo + " " + m_sConnectedTo + "  ...");

		}
		///////////////////////////////////////////////////////////////////////////////////



		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////
		private bool ConnectForce(string s_Server)
		{
			// Asking again for the server that is already connected returns true and does nothing
			// else, so repeated clicks do not drop the connection.
			if (s_Server == sServer)
				return(true);

			// An empty address means disconnect only: the old manager is torn down and no new one
			// is created.
			if (s_Server == "")
				SetStatus_Left(FBScannerViewer.Properties.Resources.Viewer_Disconnected);
			else
				SetStatus_Left(FBScannerViewer.Properties.Resources.Viewer_ConnectingTo + " " + s_Server + "  ...");

			bool b_Result = false;

			try
			{
				// The existing connection is always closed and forgotten before a new one is made,
				// so only one manager exists at a time.
				if (m_oViewerManager != null)
				{
					m_oViewerManager.Disconnect();
					m_oViewerManager = null;
					sServer = "";
				}

				if (s_Server != "")
				{
					// sServer is set only when Run returns true. After a failed Run it stays
					// empty, so the next call with the same address tries again instead of
					// returning early.
					m_oViewerManager = new ViewerManagerInstant(this, s_Server);
					if (m_oViewerManager.Run())
					{
						b_Result = true;
						sServer = s_Server;
					}
				}
			}
			catch (ArgumentNullException e)
			{
				MessageBox.Show		(
						this,
						e.Message,
						this.Text + ": " + FBScannerViewer.Properties.Resources.Viewer_ConnectionError + ".");
			}
			catch (System.Net.Sockets.SocketException e)
			{
				MessageBox.Show		(
						this,
						e.Message,
						this.Text + ": " + FBScannerViewer.Properties.Resources.Viewer_ConnectionError + ".");
			}
			catch (Exception e)
			{
				MessageBox.Show		(
						this,
						e.Message,
						this.Text + ": " + FBScannerViewer.Properties.Resources.Viewer_ConnectionError + ".");
			}

			return(b_Result);
		}
		///////////////////////////////////////////////////////////////////////////////////





		///////////////////////////////////////////////////////////////////////////////////
		private void InitMonitor_GridFilter()
		{
			// Turns on the drop-down auto-filter for thirteen columns; all other columns stay
			// unfiltered.
			ColumnClient_IP.AutoFilterVisible = true;
			ColumnClient_Name.AutoFilterVisible = true;
			ColumnClient_ProcessName.AutoFilterVisible = true;
			ColumnClient_PID.AutoFilterVisible = true;
			ColumnCustomName.AutoFilterVisible = true;
			ColumnDatabase.AutoFilterVisible = true;
			ColumnPID.AutoFilterVisible = true;
			ColumnPriority.AutoFilterVisible = true;
			ColumnSubnetName.AutoFilterVisible = true;
			ColumnUser.AutoFilterVisible = true;
			ColumnRole.AutoFilterVisible = true;
			ColumnClientVersion.AutoFilterVisible = true;
			ColumnProtocol.AutoFilterVisible = true;

			// PID values sort as integers in the filter list, so "10" comes after "9" rather than
			// after "1".
			ColumnClient_PID.AutoFilterSort = AutoFilterSortType.AsInt32;
			ColumnPID.AutoFilterSort = AutoFilterSortType.AsInt32;

			// Runs after the per-column flags are set, so the filter is built from them.
			dataGridView1.InitFilter();
		}
		///////////////////////////////////////////////////////////////////////////////////


		///////////////////////////////////////////////////////////////////////////////////
		private void InitMonitor()
		{
			//Приоритет процесса
			Process p_Current = Process.GetCurrentProcess();
			// The viewer raises its own priority to AboveNormal so the display keeps up under
			// load, where the system lets it (on Linux only root may raise a priority).
			if (p_Current != null)
				try { p_Current.PriorityClass = ProcessPriorityClass.AboveNormal; }
				catch (System.ComponentModel.Win32Exception) { }


			//Изначально ничего не показывает в журнале
			comboBoxLog.SelectedIndex = 0;

			//Стиль отображения
			GridViewStyle = ViewerManagerInstant.GetGridViewStyle();

			// Restores the saved code page before any snapshot arrives.
			CodePage = ViewerManagerInstant.GetCodePage();

			// The saved recent addresses fill both the toolbar combo box and the Recent Servers
			// submenu, in the same order.
			string[] sRecentServers = ViewerManagerInstant.GetAddress();

			string s_LastAddress = ViewerManagerInstant.GetLastAddress();
			this.toolStripComboBoxMainServer.Items.AddRange(sRecentServers);

			
			ToolStripMenuItem toolStripMenuItemRecentServer;

			foreach (string s_RecentServer in sRecentServers)
			{
				toolStripMenuItemRecentServer = new ToolStripMenuItem();
				// The address is built into the item's Name behind a fixed prefix. The shared
				// click handler depends on that prefix to get the address back.
				toolStripMenuItemRecentServer.Name = "toolStripMenuItemRecentServer_" + s_RecentServer;
				toolStripMenuItemRecentServer.Size = new System.Drawing.Size(152, 22);
				toolStripMenuItemRecentServer.Text = s_RecentServer;
				// Every recent-server menu item gets the same click handler, which reads the
				// address from the item's Name.
				toolStripMenuItemRecentServer.Click += new System.EventHandler(this.toolStripMenuItemRecentServer_Click);
				this.toolStripMainMenuItemRecentServers.DropDownItems.Add(toolStripMenuItemRecentServer);
			}



			// Selects the last-used address if it is still in the list, and otherwise the first
			// entry. For example, with a list of "a" and "b" and a last address of "c", entry "a"
			// is selected. An empty list leaves nothing selected.
			if (sRecentServers.Length > 0)
			{
				int iIndex = this.toolStripComboBoxMainServer.Items.IndexOf(s_LastAddress);
				if (iIndex >= 0)
					this.toolStripComboBoxMainServer.SelectedIndex = iIndex;
				else
					this.toolStripComboBoxMainServer.SelectedIndex = 0;
			}

			//Иконка в трее
			m_MyTrayIcon.MakeDisconnectedIcon(notifyIcon1);

			// These setup steps run once at startup, in this order, after the tray icon starts in
			// its disconnected form.
			LoadPlugins();

			InitMonitor_GridFilter();

			Columns_FromRegistry();

			Columns_FillMainMenu();

			ViewerRefreshTime_FromRegistry();

			MainMenu_Init();
		}
		///////////////////////////////////////////////////////////////////////////////////

		private void MainMenu_Init()
		{
			// Hides the View Style and Extract Plans main-menu items along with the separators
			// next to them.
			this.toolStripMainMenuItemViewStyle.Visible = false;
			this.toolStripSeparator20.Visible = false;
			this.toolStripMainMenuItemExtractPlans.Visible = false;
			this.toolStripSeparator15.Visible = false; 
		}





		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////
		public string TimeSpanToString(TimeSpan ts_)
		{
			// Rebuilds the span from whole days, hours, minutes and seconds, which drops the
			// fractional part. A span of 1 day, 2 h, 3 min and 4.56 s prints as "1.02:03:04".
			TimeSpan ts = new TimeSpan(ts_.Days, ts_.Hours, ts_.Minutes, ts_.Seconds);
			return(ts.ToString());
		}
		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////






		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////
		//snapshot

		///////////////////////////////////////////////////////////////////////////////////
		public void OnReceive_SnapShot()
		{
			// Off the UI thread the call is only queued. The else branch does the work once
			// BeginInvoke brings it back onto the UI thread.
			if (this.InvokeRequired)
			{
				OnReceive_SnapShotDeleagate d = new OnReceive_SnapShotDeleagate(OnReceive_SnapShot);
				this.BeginInvoke(d);
			}
			else
			{
				// Applies the snapshot in a fixed order: grid and counters first, then the command
				// box, log-type combo, deny-connections state, tray icon and profiler controls.
				m_dtLastSnapShot = MyHelper.Now;

				OnReceive_SnapShot_LoadGrid();

				Refresh_Command();

				OnReceive_SnapShot_LoadCB_LogType();

				OnReceive_SnapShot_LoadCB_DenyNewConnections();

				OnReceive_SnapShot_LoadTrayIcon();

				OnReceive_SnapShot_Profiler();

				// The reply to the service goes out only after every UI update for this snapshot
				// has run.
				OnReceive_SnapShot_After();
			}
		}
		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////


		///////////////////////////////////////////////////////////////////////////////////
		public void OnReceive_SnapShot_After()
		{
			// Without a manager, for example after a disconnect, no reply is sent.
			if (m_oViewerManager != null)
				m_oViewerManager.SendReplyToService();
			
		}
		///////////////////////////////////////////////////////////////////////////////////

		///////////////////////////////////////////////////////////////////////////////////
		public void PasswordRequired()
		{
			if (this.InvokeRequired)
			{
				PasswordRequired_Deleagate d = new PasswordRequired_Deleagate(PasswordRequired);
				this.BeginInvoke(d);
			}
			else
			{
				// The dialog is modal on the UI thread; closing it with anything other than OK
				// disconnects.
				FormPassword fp = new FormPassword();
				if (fp.ShowDialog(this) == DialogResult.OK)
				{
					// The manager is read into a local because a disconnect can set the field to
					// null while the dialog is open.
					ViewerManagerInstant oViewerManager = m_oViewerManager;
					if (oViewerManager != null)
					{
						// The hash is stored on the manager and also sent at once as a password
						// record with a zero second argument.
						oViewerManager.sPasswordHash = fp.sPasswordHash;
						oViewerManager.SendData(((int)YASessionDataType.SDT_PASSWORD), 0, fp.sPasswordHash);
					}
				}
				else 
					Disconnect();
			}
		}
		///////////////////////////////////////////////////////////////////////////////////

		///////////////////////////////////////////////////////////////////////////////////
		public void AccessDenied()
		{
			if (this.InvokeRequired)
			{
				AccessDenied_Deleagate d = new AccessDenied_Deleagate(AccessDenied);
				this.BeginInvoke(d);
			}
			else
			{
				// Disconnects before showing the message, so the connection is already closed
				// while the box is on screen.
				Disconnect();
				MessageBox.Show		(	this, 
							FBScannerViewer.Properties.Resources.Message_Connect_AccessDenied, 
							this.Text);
			}


		}
		///////////////////////////////////////////////////////////////////////////////////

		///////////////////////////////////////////////////////////////////////////////////
		public void BadProtocolVersion()
		{
			if (this.InvokeRequired)
			{
				BadProtocolVersion_Deleagate d = new BadProtocolVersion_Deleagate(BadProtocolVersion);
				this.BeginInvoke(d);
			}
			else
			{
				Disconnect();
				MessageBox.Show		(	this, 
							FBScannerViewer.Properties.Resources.Message_BadProtocolVersion, 
							this.Text);
			}


		}
		///////////////////////////////////////////////////////////////////////////////////

		///////////////////////////////////////////////////////////////////////////////////
		public void ConnectError(string s_Error)
		{
			if (this.InvokeRequired)
			{
				ConnectError_Deleagate d = new ConnectError_Deleagate(ConnectError);
				this.BeginInvoke(d, new object[]{s_Error});
			}
			else
			{
				// sServer is cleared first, so a later ConnectForce with the same address is not
				// skipped as already connected.
				sServer = "";
				OnDisconnect();
				MessageBox.Show		(	this, 
							s_Error, 
							this.Text);
			}


		}
		///////////////////////////////////////////////////////////////////////////////////

		///////////////////////////////////////////////////////////////////////////////////
		public void OnReceive_SnapShot_Profiler()
		{
			ViewerManagerInstant oViewerManager = m_oViewerManager;
			if (oViewerManager == null)
				return;
			if (oViewerManager.aoCDSnapShot == null)
				return;

			// Bit 32 of iServerStyle controls whether the Profiler button is shown, and bit 64
			// whether Collect Data is checked. For example, a value of 96 shows the button with
			// the item checked. Each control is written only when its value differs.
			bool bShow = ((oViewerManager.aoCDSnapShot.iServerStyle & 32) != 0);
			bool bVisible = toolStripDropDownButtonProfiler.Visible;
			if (bShow != bVisible)
				toolStripDropDownButtonProfiler.Visible = bShow;

			bool bCollectData = ((oViewerManager.aoCDSnapShot.iServerStyle & 64) != 0);
			bool bChecked = toolStripMenuItemProfilerCollectData.Checked;

			if (bCollectData != bChecked)
				toolStripMenuItemProfilerCollectData.Checked = bCollectData;


		}
		///////////////////////////////////////////////////////////////////////////////////


		///////////////////////////////////////////////////////////////////////////////////
		public void OnReceive_SnapShot_LoadTrayIcon()
		{
			ViewerManagerInstant oViewerManager = m_oViewerManager;
			if (oViewerManager == null)
				return;

			// The process list is fetched on every snapshot, but the tray icon is rebuilt only
			// while new connections are not denied.
			int[] aiProcList = oViewerManager.GetProcList();
			if (!m_bDenyNewConnections)
				m_MyTrayIcon.MakeNewIcon(aiProcList, ref notifyIcon1);
		}
		///////////////////////////////////////////////////////////////////////////////////

		///////////////////////////////////////////////////////////////////////////////////
		public void OnReceive_SnapShot_LoadCB_DenyNewConnections()
		{
			ViewerManagerInstant oViewerManager = m_oViewerManager;
			if (oViewerManager == null)
				return;

			bool		bNotOk = false;

			if (oViewerManager.aoCDSnapShot == null)
				return;


			// Bit 1 of iServerStyle means new connections are denied. The property is assigned
			// only when the state changes, so its setter does not run on every snapshot.
			if ((oViewerManager.aoCDSnapShot.iServerStyle & 1) != 0)
				bNotOk = true;

			if (bDenyNewConnections != bNotOk)
				bDenyNewConnections = bNotOk;
		}
		///////////////////////////////////////////////////////////////////////////////////




		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////
		public void OnReceive_SnapShot_LoadCB_LogType()
		{
			ViewerManagerInstant oViewerManager = m_oViewerManager;
			if (oViewerManager == null)
				return;

			if (oViewerManager.aoCDSnapShot == null)
				return;

			// The server's log type is used as an index into comboBoxLog. Negative or out-of-range
			// values are ignored: with three items, a value of 3 leaves the selection as it is.
			int iLogType = oViewerManager.aoCDSnapShot.iLogType;
			if (iLogType < 0)
				return;

			if (iLogType >= comboBoxLog.Items.Count)
				return;

			// Setting an equal index is skipped so that unchanged snapshots do not reassign the
			// combo box.
			if (comboBoxLog.SelectedIndex == iLogType)
				return;

			comboBoxLog.SelectedIndex = iLogType;
		}
		///////////////////////////////////////////////////////////////////////////////////


		///////////////////////////////////////////////////////////////////////////////////
		public void ClearGrid()
		{
			if (this.InvokeRequired)
			{
				ClearGridDelegate d = new ClearGridDelegate(ClearGrid);
				this.BeginInvoke(d);
			}
			else
			{
				// Holds mutexGrid while clearing, the same lock that snapshot loading and
				// RowCounts take, so the rows are not cleared in the middle of a fill.
				mutexGrid.WaitOne();
				dataGridView1.Rows.Clear();
				mutexGrid.ReleaseMutex();
			}
		}
		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////
		public void SetVisibilityGrid()
		{
		}
		///////////////////////////////////////////////////////////////////////////////////

		///////////////////////////////////////////////////////////////////////////////////
		public void OnReceive_SnapShot_LoadGrid()
		{
			// Reads the manager into a local and checks its snapshot before taking the lock.
			ViewerManagerInstant oViewerManager = m_oViewerManager;
			if (oViewerManager == null)
				return;

			if (oViewerManager.aoCDSnapShot == null)
				return;

			DateTime dtNow = MyHelper.Now;

			mutexGrid.WaitOne();
			try
			{
				// The snapshot is checked again once the lock is held.
				if (oViewerManager.aoCDSnapShot != null)
				{
					// Works out the clock offset, then moves dtNow back by it, which makes dtNow
					// equal to the server's clock. For example, if the local clock is 10 s ahead,
					// the offset is 10 s and dtNow becomes the server time, so durations in the
					// grid are measured on the server clock.
					m_tsDeltaTime = dtNow.Subtract(oViewerManager.aoCDSnapShot.dtServer);
					dtNow = dtNow.Subtract(m_tsDeltaTime);

					SetVisibilityGrid();

					// The grid receives the client list, the server-based time, whether the
					// snapshot's iID is zero, and the maximum protocol version known to the
					// manager.
					dataGridView1.FillGrid(oViewerManager.aoCDSnapShot.loClientData, dtNow, (oViewerManager.aoCDSnapShot.iID == 0), oViewerManager.iFBProtocolVersinMax);
					// Counters are recounted while mutexGrid is still held, so they match the rows
					// that were just filled.
					OnReceive_SnapShot_LoadGrid_UpdateCounters();
				}
			}
			finally
			{
				mutexGrid.ReleaseMutex();
			}
		}
		///////////////////////////////////////////////////////////////////////////////////

		///////////////////////////////////////////////////////////////////////////////////
		public void RowCounts(out int i_Level0, out int i_Level1, out int i_Level2)
		{
			// Asks the grid for its per-level row counts while holding the grid lock.
			mutexGrid.WaitOne();
			dataGridView1.RowCounts(out i_Level0, out i_Level1, out i_Level2);
			mutexGrid.ReleaseMutex();

		}
		///////////////////////////////////////////////////////////////////////////////////

		///////////////////////////////////////////////////////////////////////////////////
		public void OnReceive_SnapShot_LoadGrid_UpdateCounters()
		{
			int iConnections = 0;
			int iTransactions = 0;
			int iStatements = 0;

			// A main tree node counts as one connection and adds its iTransactionCount to the
			// transactions. Transaction and statement rows add one each. For example, a node with
			// iTransactionCount 2 plus one plain connection row gives 2 connections and 2
			// transactions.
			foreach (FBScannerGridRow oRow in dataGridView1.Rows)
			{
				switch (oRow.iObjectType)
				{
					case (int)YATransactionObjectType.OT_Connection	: iConnections++;												break;
					case (int)YATransactionObjectType.OT_MainTreeNode	: iTransactions+= oRow.iTransactionCount;	iConnections++;	break;
					case (int)YATransactionObjectType.OT_Transaction	: iTransactions++;											break;
					case (int)YATransactionObjectType.OT_Statement		: iStatements++;													break;
					case (int)YATransactionObjectType.OT_IP		: int iP = oRow.iNum;												break;
					default : break;
				}
			}

			// The totals are assigned through properties, not the fields directly.
			this.iConnections = iConnections;
			this.iTransactions = iTransactions;
			this.iStatements = iStatements;


			if (this.notifyIcon1 != null)
			{
				string sNotifyText = "FBScanner";

				// The tooltip starts with the product name, then the left status text, then a
				// blank line before the counts.
				sNotifyText += "\n" + this.toolStripStatusLabelLeft.Text + "\n";

				// Picks one of four resource strings by count: 0, 1, 2 to 4, or more. For example,
				// 3 connections adds "3 " followed by the two-to-four string.
				switch (iConnections)
				{
					case 0:
						sNotifyText += "\n" + FBScannerViewer.Properties.Resources.systemTray_tooltip_NoConnections;
						break;
					case 1:
						sNotifyText += "\n" + FBScannerViewer.Properties.Resources.systemTray_tooltip_OneConnection;
						break;
					case 2:
					case 3:
					case 4:
						sNotifyText += "\n" + iConnections.ToString() + " " + FBScannerViewer.Properties.Resources.systemTray_tooltip_Two2FourConnections;
						break;
					default:
						sNotifyText += "\n" + iConnections.ToString() + " " + FBScannerViewer.Properties.Resources.systemTray_tooltip_MoreConnections;
						break;
				}
				// The transaction and statement lines are added only when at least one connection
				// is counted.
				if (iConnections > 0)
				{
					switch (iTransactions)
					{
						case 0:
							sNotifyText += "\n" + FBScannerViewer.Properties.Resources.systemTray_tooltip_NoTransactions;
							break;
						case 1:
							sNotifyText += "\n" + FBScannerViewer.Properties.Resources.systemTray_tooltip_OneTransaction;
							break;
						case 2:
						case 3:
						case 4:
							sNotifyText += "\n" + iTransactions.ToString() + " " + FBScannerViewer.Properties.Resources.systemTray_tooltip_Two2FourTransactions;
							break;
						default:
							sNotifyText += "\n" + iTransactions.ToString() + " " + FBScannerViewer.Properties.Resources.systemTray_tooltip_MoreTransactions;
							break;
					}

					switch (iStatements)
					{
						case 0:
							sNotifyText += "\n" + FBScannerViewer.Properties.Resources.systemTray_tooltip_NoStatements;
							break;
						case 1:
							sNotifyText += "\n" + FBScannerViewer.Properties.Resources.systemTray_tooltip_OneStatement;
							break;
						case 2:
						case 3:
						case 4:
							sNotifyText += "\n" + iStatements.ToString() + " " + FBScannerViewer.Properties.Resources.systemTray_tooltip_Two2FourStatements;
							break;
						default:
							sNotifyText += "\n" + iStatements.ToString() + " " + FBScannerViewer.Properties.Resources.systemTray_tooltip_MoreStatements;
							break;
					}
				}

				// If the full text is rejected, the fallback keeps only the first 63 characters.
				// The outer catch ignores any failure, so a bad tooltip never stops snapshot
				// processing.
				try
				{
					try
					{
						this.notifyIcon1.Text = sNotifyText;
					}
					catch
					{
						if (sNotifyText.Length > 63)
							this.notifyIcon1.Text = sNotifyText.Substring(0, 63);
						else
							this.notifyIcon1.Text = sNotifyText;		//Но таки попробуем
					}
				}
				catch
				{
				}
			}

		}
		///////////////////////////////////////////////////////////////////////////////////
	}
}
