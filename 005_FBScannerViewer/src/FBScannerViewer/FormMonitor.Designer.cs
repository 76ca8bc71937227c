namespace FBScannerViewer
{
    partial class FormMonitor
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMonitor));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabelLeft = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelConInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelTrInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelStInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.splitContainerMain = new System.Windows.Forms.SplitContainer();
            this.dataGridView1 = new FBScannerGridStyleControls.FBScannerGrid();
            this.contextMenuStripGrid = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemDisconnect = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDisconnectSome = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemKillProcess = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemLatestQuery = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemLockedDependencies = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPingId = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPingAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPlanId = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemPriority = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPriorityHigh = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPriorityAboveNormal = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPriorityNormal = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPriorityBelowNormal = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPriorityLow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparatorPriority = new System.Windows.Forms.ToolStripSeparator();
            this.viewStyleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDatabaseAdministrator = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDatabaseDeveloper = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDatabaseDeveloperFull = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemPlugins = new System.Windows.Forms.ToolStripMenuItem();
            this.comboBoxLog = new System.Windows.Forms.ComboBox();
            this.textboxCommand = new System.Windows.Forms.TextBox();
            this.menuStripMain = new System.Windows.Forms.MenuStrip();
            this.serverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemRecentServers = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator16 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemConnections = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemDisconnect = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemDisconnectAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemKillProcess = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMainMenuItemLatestQuery = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemOC = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMainMenuItemPriority = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemPriorityHigh = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemPriorityAboveNormal = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemPriorityNormal = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemPriorityBelowNormal = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemPriorityLow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMainMenuItemPing = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemPingAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator15 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMainMenuItemExtractPlans = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemTransactions = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemOAT = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemTools = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemViewStyle = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemViewStyleConnectionsOnly = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemViewStyleNoTrans = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMailMenuItemViewStyleFull = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator20 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMainMenuItemLanguage = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMainMenuItemPlugins = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemColumns = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemForum = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMainMenuItemSupport = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMain = new System.Windows.Forms.ToolStrip();
            this.toolStripLabelBuyNow = new System.Windows.Forms.ToolStripLabel();
            this.toolStripComboBoxMainServer = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripButtonConnect = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDisconnect = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSplitButtonDenyNewConnections = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripMenuItemDenyNewClientConnections = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemAllowClientConnections = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonMainDisconnectSome = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabelMainOC = new System.Windows.Forms.ToolStripLabel();
            this.toolStripLabelMainOAT = new System.Windows.Forms.ToolStripLabel();
            this.toolStripDropDownButtonProfiler = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripMenuItemProfilerCollectData = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemProfilerShowResult = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemProfilerClearData = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStripForm = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemForm_Restore = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemForm_Close = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemForm_TopMost = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemForm_DisconnectSome = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripFilter = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuFilter_ItemSearch = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripMenuFilterSeparatorSearch = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuFilter_ItemAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuFilterSeparatorAll = new System.Windows.Forms.ToolStripSeparator();
            this.ColumnIcon = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnID = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnCustomName = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnTransactionCount = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnPID = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnClient_IP = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnPing = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnClient_Name = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnClient_ProcessName = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnClient_PID = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnSubnetName = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnPriority = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnDatabase = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnUser = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnRole = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnStart = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnTime = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnLastActivity = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnInactiveTime = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnLatestRetaining = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnRetainingTime = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnReceived = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnSended = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnCPUTime = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnPrepareTime = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnExecuteTime = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnFetchCount = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnProtocol = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnClientVersion = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnOldestTransaction = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.ColumnQuery = new FBScannerGridStyleControls.FBScannerGridColumn();
            this.toolStripContainer1.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.splitContainerMain.Panel1.SuspendLayout();
            this.splitContainerMain.Panel2.SuspendLayout();
            this.splitContainerMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.contextMenuStripGrid.SuspendLayout();
            this.menuStripMain.SuspendLayout();
            this.toolStripMain.SuspendLayout();
            this.contextMenuStripForm.SuspendLayout();
            this.contextMenuStripFilter.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.BottomToolStripPanel
            // 
            this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.statusStrip1);
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.splitContainerMain);
            resources.ApplyResources(this.toolStripContainer1.ContentPanel, "toolStripContainer1.ContentPanel");
            resources.ApplyResources(this.toolStripContainer1, "toolStripContainer1");
            this.toolStripContainer1.Name = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStripMain);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.menuStripMain);
            // 
            // statusStrip1
            // 
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelLeft,
            this.toolStripStatusLabelConInfo,
            this.toolStripStatusLabelTrInfo,
            this.toolStripStatusLabelStInfo});
            this.statusStrip1.Name = "statusStrip1";
            // 
            // toolStripStatusLabelLeft
            // 
            resources.ApplyResources(this.toolStripStatusLabelLeft, "toolStripStatusLabelLeft");
            this.toolStripStatusLabelLeft.AutoToolTip = true;
            this.toolStripStatusLabelLeft.Name = "toolStripStatusLabelLeft";
            this.toolStripStatusLabelLeft.Spring = true;
            // 
            // toolStripStatusLabelConInfo
            // 
            resources.ApplyResources(this.toolStripStatusLabelConInfo, "toolStripStatusLabelConInfo");
            this.toolStripStatusLabelConInfo.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabelConInfo.Name = "toolStripStatusLabelConInfo";
            // 
            // toolStripStatusLabelTrInfo
            // 
            resources.ApplyResources(this.toolStripStatusLabelTrInfo, "toolStripStatusLabelTrInfo");
            this.toolStripStatusLabelTrInfo.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabelTrInfo.Name = "toolStripStatusLabelTrInfo";
            // 
            // toolStripStatusLabelStInfo
            // 
            resources.ApplyResources(this.toolStripStatusLabelStInfo, "toolStripStatusLabelStInfo");
            this.toolStripStatusLabelStInfo.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.toolStripStatusLabelStInfo.Name = "toolStripStatusLabelStInfo";
            // 
            // splitContainerMain
            // 
            resources.ApplyResources(this.splitContainerMain, "splitContainerMain");
            this.splitContainerMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainerMain.Name = "splitContainerMain";
            // 
            // splitContainerMain.Panel1
            // 
            this.splitContainerMain.Panel1.Controls.Add(this.dataGridView1);
            resources.ApplyResources(this.splitContainerMain.Panel1, "splitContainerMain.Panel1");
            // 
            // splitContainerMain.Panel2
            // 
            this.splitContainerMain.Panel2.Controls.Add(this.comboBoxLog);
            this.splitContainerMain.Panel2.Controls.Add(this.textboxCommand);
            resources.ApplyResources(this.splitContainerMain.Panel2, "splitContainerMain.Panel2");
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AttentionIcon = global::FBScannerViewer.Properties.Resources.Attention;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridView1.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.dataGridView1.CodePage = 1251;
            this.dataGridView1.CollapseIcon = global::FBScannerViewer.Properties.Resources.FBScannerGrid_CollapseIcon;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Tahoma", 8F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnIcon,
            this.ColumnID,
            this.ColumnCustomName,
            this.ColumnTransactionCount,
            this.ColumnPID,
            this.ColumnClient_IP,
            this.ColumnPing,
            this.ColumnClient_Name,
            this.ColumnClient_ProcessName,
            this.ColumnClient_PID,
            this.ColumnSubnetName,
            this.ColumnPriority,
            this.ColumnDatabase,
            this.ColumnUser,
            this.ColumnRole,
            this.ColumnStart,
            this.ColumnTime,
            this.ColumnLastActivity,
            this.ColumnInactiveTime,
            this.ColumnLatestRetaining,
            this.ColumnRetainingTime,
            this.ColumnReceived,
            this.ColumnSended,
            this.ColumnCPUTime,
            this.ColumnPrepareTime,
            this.ColumnExecuteTime,
            this.ColumnFetchCount,
            this.ColumnProtocol,
            this.ColumnClientVersion,
            this.ColumnOldestTransaction,
            this.ColumnQuery});
            this.dataGridView1.ConnectIcon = null;
            this.dataGridView1.ContextMenuStrip = this.contextMenuStripGrid;
            this.dataGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dataGridView1.ExpandIcon = global::FBScannerViewer.Properties.Resources.FBScannerGrid_ExpandIcon;
            this.dataGridView1.GridColor = System.Drawing.Color.LightGray;
            this.dataGridView1.IconLH = global::FBScannerViewer.Properties.Resources.LH;
            this.dataGridView1.IconLL = global::FBScannerViewer.Properties.Resources.LL;
            this.dataGridView1.IconRH = global::FBScannerViewer.Properties.Resources.RH;
            this.dataGridView1.IconRL = global::FBScannerViewer.Properties.Resources.RL;
            this.dataGridView1.LightningIcon = global::FBScannerViewer.Properties.Resources.Lighting_152;
            this.dataGridView1.Name = "dataGridView1";
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Tahoma", 8F);
            dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            this.dataGridView1.RowHeadersDefaultCellStyle = dataGridViewCellStyle6;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dataGridView1.ViewStyle = FBScannerGridStyleControls.FBScannerViewStyle.ConnectionAndTransactions;
            this.dataGridView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dataGridView1_MouseDown);
            this.dataGridView1.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView1_ColumnHeaderMouseClick);
            this.dataGridView1.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dataGridView1_CellPainting);
            this.dataGridView1.CurrentCellChanged += new System.EventHandler(this.dataGridView1_CurrentCellChanged);
            this.dataGridView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView1_KeyDown);
            this.dataGridView1.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.dataGridView1_ColumnWidthChanged);
            // 
            // contextMenuStripGrid
            // 
            this.contextMenuStripGrid.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemDisconnect,
            this.toolStripMenuItemDisconnectSome,
            this.toolStripMenuItemKillProcess,
            this.toolStripMenuItemLatestQuery,
            this.toolStripMenuItemLockedDependencies,
            this.toolStripMenuItemPingId,
            this.toolStripMenuItemPingAll,
            this.toolStripMenuItemPlanId,
            this.toolStripSeparator1,
            this.toolStripMenuItemPriority,
            this.toolStripSeparatorPriority,
            this.viewStyleToolStripMenuItem,
            this.toolStripSeparator10,
            this.toolStripMenuItemPlugins});
            this.contextMenuStripGrid.Name = "contextMenuStripGrid";
            resources.ApplyResources(this.contextMenuStripGrid, "contextMenuStripGrid");
            this.contextMenuStripGrid.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripGrid_Opening);
            // 
            // toolStripMenuItemDisconnect
            // 
            this.toolStripMenuItemDisconnect.Name = "toolStripMenuItemDisconnect";
            resources.ApplyResources(this.toolStripMenuItemDisconnect, "toolStripMenuItemDisconnect");
            this.toolStripMenuItemDisconnect.Click += new System.EventHandler(this.toolStripMenuItemDisconnect_Click);
            // 
            // toolStripMenuItemDisconnectSome
            // 
            resources.ApplyResources(this.toolStripMenuItemDisconnectSome, "toolStripMenuItemDisconnectSome");
            this.toolStripMenuItemDisconnectSome.Name = "toolStripMenuItemDisconnectSome";
            this.toolStripMenuItemDisconnectSome.Click += new System.EventHandler(this.toolStripMenuItemDisconnectSome_Click);
            // 
            // toolStripMenuItemKillProcess
            // 
            this.toolStripMenuItemKillProcess.Name = "toolStripMenuItemKillProcess";
            resources.ApplyResources(this.toolStripMenuItemKillProcess, "toolStripMenuItemKillProcess");
            this.toolStripMenuItemKillProcess.Click += new System.EventHandler(this.toolStripMenuItemKillProcess_Click);
            // 
            // toolStripMenuItemLatestQuery
            // 
            this.toolStripMenuItemLatestQuery.Name = "toolStripMenuItemLatestQuery";
            resources.ApplyResources(this.toolStripMenuItemLatestQuery, "toolStripMenuItemLatestQuery");
            this.toolStripMenuItemLatestQuery.Click += new System.EventHandler(this.toolStripMenuItemLatestQuery_Click);
            // 
            // toolStripMenuItemLockedDependencies
            // 
            this.toolStripMenuItemLockedDependencies.Name = "toolStripMenuItemLockedDependencies";
            resources.ApplyResources(this.toolStripMenuItemLockedDependencies, "toolStripMenuItemLockedDependencies");
            this.toolStripMenuItemLockedDependencies.Click += new System.EventHandler(this.toolStripMenuItemLockedDependencies_Click);
            // 
            // toolStripMenuItemPingId
            // 
            this.toolStripMenuItemPingId.Name = "toolStripMenuItemPingId";
            resources.ApplyResources(this.toolStripMenuItemPingId, "toolStripMenuItemPingId");
            this.toolStripMenuItemPingId.Click += new System.EventHandler(this.toolStripMenuItemPingId_Click);
            // 
            // toolStripMenuItemPingAll
            // 
            this.toolStripMenuItemPingAll.Name = "toolStripMenuItemPingAll";
            resources.ApplyResources(this.toolStripMenuItemPingAll, "toolStripMenuItemPingAll");
            this.toolStripMenuItemPingAll.Click += new System.EventHandler(this.toolStripMenuItemPingAll_Click);
            // 
            // toolStripMenuItemPlanId
            // 
            this.toolStripMenuItemPlanId.Name = "toolStripMenuItemPlanId";
            resources.ApplyResources(this.toolStripMenuItemPlanId, "toolStripMenuItemPlanId");
            this.toolStripMenuItemPlanId.Click += new System.EventHandler(this.toolStripMenuItemPlanId_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // toolStripMenuItemPriority
            // 
            this.toolStripMenuItemPriority.AccessibleRole = System.Windows.Forms.AccessibleRole.MenuPopup;
            this.toolStripMenuItemPriority.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemPriorityHigh,
            this.toolStripMenuItemPriorityAboveNormal,
            this.toolStripMenuItemPriorityNormal,
            this.toolStripMenuItemPriorityBelowNormal,
            this.toolStripMenuItemPriorityLow});
            this.toolStripMenuItemPriority.Name = "toolStripMenuItemPriority";
            resources.ApplyResources(this.toolStripMenuItemPriority, "toolStripMenuItemPriority");
            // 
            // toolStripMenuItemPriorityHigh
            // 
            this.toolStripMenuItemPriorityHigh.Name = "toolStripMenuItemPriorityHigh";
            resources.ApplyResources(this.toolStripMenuItemPriorityHigh, "toolStripMenuItemPriorityHigh");
            this.toolStripMenuItemPriorityHigh.Click += new System.EventHandler(this.toolStripMenuItemPriorityHigh_Click);
            // 
            // toolStripMenuItemPriorityAboveNormal
            // 
            this.toolStripMenuItemPriorityAboveNormal.Name = "toolStripMenuItemPriorityAboveNormal";
            resources.ApplyResources(this.toolStripMenuItemPriorityAboveNormal, "toolStripMenuItemPriorityAboveNormal");
            this.toolStripMenuItemPriorityAboveNormal.Click += new System.EventHandler(this.toolStripMenuItemProrityAboveNormal_Click);
            // 
            // toolStripMenuItemPriorityNormal
            // 
            this.toolStripMenuItemPriorityNormal.Name = "toolStripMenuItemPriorityNormal";
            resources.ApplyResources(this.toolStripMenuItemPriorityNormal, "toolStripMenuItemPriorityNormal");
            this.toolStripMenuItemPriorityNormal.Click += new System.EventHandler(this.toolStripMenuItemPriorityNormal_Click);
            // 
            // toolStripMenuItemPriorityBelowNormal
            // 
            this.toolStripMenuItemPriorityBelowNormal.Name = "toolStripMenuItemPriorityBelowNormal";
            resources.ApplyResources(this.toolStripMenuItemPriorityBelowNormal, "toolStripMenuItemPriorityBelowNormal");
            this.toolStripMenuItemPriorityBelowNormal.Click += new System.EventHandler(this.toolStripMenuItemPriorityBelowNormal_Click);
            // 
            // toolStripMenuItemPriorityLow
            // 
            this.toolStripMenuItemPriorityLow.Name = "toolStripMenuItemPriorityLow";
            resources.ApplyResources(this.toolStripMenuItemPriorityLow, "toolStripMenuItemPriorityLow");
            this.toolStripMenuItemPriorityLow.Click += new System.EventHandler(this.toolStripMenuItemPriorityLow_Click);
            // 
            // toolStripSeparatorPriority
            // 
            this.toolStripSeparatorPriority.Name = "toolStripSeparatorPriority";
            resources.ApplyResources(this.toolStripSeparatorPriority, "toolStripSeparatorPriority");
            // 
            // viewStyleToolStripMenuItem
            // 
            this.viewStyleToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemDatabaseAdministrator,
            this.toolStripMenuItemDatabaseDeveloper,
            this.toolStripMenuItemDatabaseDeveloperFull});
            this.viewStyleToolStripMenuItem.Name = "viewStyleToolStripMenuItem";
            resources.ApplyResources(this.viewStyleToolStripMenuItem, "viewStyleToolStripMenuItem");
            // 
            // toolStripMenuItemDatabaseAdministrator
            // 
            this.toolStripMenuItemDatabaseAdministrator.Name = "toolStripMenuItemDatabaseAdministrator";
            resources.ApplyResources(this.toolStripMenuItemDatabaseAdministrator, "toolStripMenuItemDatabaseAdministrator");
            this.toolStripMenuItemDatabaseAdministrator.Click += new System.EventHandler(this.toolStripMenuItemDatabaseAdministrator_Click);
            // 
            // toolStripMenuItemDatabaseDeveloper
            // 
            this.toolStripMenuItemDatabaseDeveloper.Name = "toolStripMenuItemDatabaseDeveloper";
            resources.ApplyResources(this.toolStripMenuItemDatabaseDeveloper, "toolStripMenuItemDatabaseDeveloper");
            this.toolStripMenuItemDatabaseDeveloper.Click += new System.EventHandler(this.toolStripMenuItemDatabaseDeveloper_Click);
            // 
            // toolStripMenuItemDatabaseDeveloperFull
            // 
            this.toolStripMenuItemDatabaseDeveloperFull.Name = "toolStripMenuItemDatabaseDeveloperFull";
            resources.ApplyResources(this.toolStripMenuItemDatabaseDeveloperFull, "toolStripMenuItemDatabaseDeveloperFull");
            this.toolStripMenuItemDatabaseDeveloperFull.Click += new System.EventHandler(this.toolStripMenuItemDatabaseDeveloperFull_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            resources.ApplyResources(this.toolStripSeparator10, "toolStripSeparator10");
            // 
            // toolStripMenuItemPlugins
            // 
            this.toolStripMenuItemPlugins.Name = "toolStripMenuItemPlugins";
            resources.ApplyResources(this.toolStripMenuItemPlugins, "toolStripMenuItemPlugins");
            // 
            // comboBoxLog
            // 
            this.comboBoxLog.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxLog, "comboBoxLog");
            this.comboBoxLog.Items.AddRange(new object[] {
            resources.GetString("comboBoxLog.Items"),
            resources.GetString("comboBoxLog.Items1")});
            this.comboBoxLog.Name = "comboBoxLog";
            // 
            // textboxCommand
            // 
            this.textboxCommand.BackColor = System.Drawing.SystemColors.Control;
            this.textboxCommand.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.textboxCommand, "textboxCommand");
            this.textboxCommand.Name = "textboxCommand";
            this.textboxCommand.ReadOnly = true;
            // 
            // menuStripMain
            // 
            resources.ApplyResources(this.menuStripMain, "menuStripMain");
            this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.serverToolStripMenuItem,
            this.toolStripMainMenuItemConnections,
            this.toolStripMainMenuItemTransactions,
            this.toolStripMainMenuItemTools,
            this.toolStripMainMenuItemColumns,
            this.toolStripMainMenuItemHelp});
            this.menuStripMain.Name = "menuStripMain";
            this.menuStripMain.TabStop = true;
            // 
            // serverToolStripMenuItem
            // 
            this.serverToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectToolStripMenuItem,
            this.disconnectToolStripMenuItem,
            this.toolStripMainMenuItemRecentServers,
            this.toolStripSeparator16,
            this.exitToolStripMenuItem});
            this.serverToolStripMenuItem.Name = "serverToolStripMenuItem";
            resources.ApplyResources(this.serverToolStripMenuItem, "serverToolStripMenuItem");
            // 
            // connectToolStripMenuItem
            // 
            this.connectToolStripMenuItem.Image = global::FBScannerViewer.Properties.Resources.Connect;
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            resources.ApplyResources(this.connectToolStripMenuItem, "connectToolStripMenuItem");
            this.connectToolStripMenuItem.Click += new System.EventHandler(this.connectToolStripMenuItem_Click);
            // 
            // disconnectToolStripMenuItem
            // 
            resources.ApplyResources(this.disconnectToolStripMenuItem, "disconnectToolStripMenuItem");
            this.disconnectToolStripMenuItem.Image = global::FBScannerViewer.Properties.Resources.Disconnect;
            this.disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
            this.disconnectToolStripMenuItem.Click += new System.EventHandler(this.disconnectToolStripMenuItem_Click);
            // 
            // toolStripMainMenuItemRecentServers
            // 
            this.toolStripMainMenuItemRecentServers.Name = "toolStripMainMenuItemRecentServers";
            resources.ApplyResources(this.toolStripMainMenuItemRecentServers, "toolStripMainMenuItemRecentServers");
            // 
            // toolStripSeparator16
            // 
            this.toolStripSeparator16.Name = "toolStripSeparator16";
            resources.ApplyResources(this.toolStripSeparator16, "toolStripSeparator16");
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // toolStripMainMenuItemConnections
            // 
            this.toolStripMainMenuItemConnections.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMainMenuItemDisconnect,
            this.toolStripMainMenuItemDisconnectAll,
            this.toolStripMainMenuItemKillProcess,
            this.toolStripSeparator12,
            this.toolStripMainMenuItemLatestQuery,
            this.toolStripMainMenuItemOC,
            this.toolStripSeparator13,
            this.toolStripMainMenuItemPriority,
            this.toolStripSeparator14,
            this.toolStripMainMenuItemPing,
            this.toolStripMainMenuItemPingAll,
            this.toolStripSeparator15,
            this.toolStripMainMenuItemExtractPlans});
            this.toolStripMainMenuItemConnections.Name = "toolStripMainMenuItemConnections";
            resources.ApplyResources(this.toolStripMainMenuItemConnections, "toolStripMainMenuItemConnections");
            this.toolStripMainMenuItemConnections.DropDownOpening += new System.EventHandler(this.connectionsToolStripMenuItem_DropDownOpening);
            // 
            // toolStripMainMenuItemDisconnect
            // 
            this.toolStripMainMenuItemDisconnect.Name = "toolStripMainMenuItemDisconnect";
            resources.ApplyResources(this.toolStripMainMenuItemDisconnect, "toolStripMainMenuItemDisconnect");
            this.toolStripMainMenuItemDisconnect.Click += new System.EventHandler(this.toolStripMainMenuItemDisconnect_Click);
            // 
            // toolStripMainMenuItemDisconnectAll
            // 
            this.toolStripMainMenuItemDisconnectAll.Name = "toolStripMainMenuItemDisconnectAll";
            resources.ApplyResources(this.toolStripMainMenuItemDisconnectAll, "toolStripMainMenuItemDisconnectAll");
            this.toolStripMainMenuItemDisconnectAll.Click += new System.EventHandler(this.toolStripMainMenuItemDisconnectAll_Click);
            // 
            // toolStripMainMenuItemKillProcess
            // 
            this.toolStripMainMenuItemKillProcess.Name = "toolStripMainMenuItemKillProcess";
            resources.ApplyResources(this.toolStripMainMenuItemKillProcess, "toolStripMainMenuItemKillProcess");
            this.toolStripMainMenuItemKillProcess.Click += new System.EventHandler(this.toolStripMainMenuItemKillProcess_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            resources.ApplyResources(this.toolStripSeparator12, "toolStripSeparator12");
            // 
            // toolStripMainMenuItemLatestQuery
            // 
            this.toolStripMainMenuItemLatestQuery.Name = "toolStripMainMenuItemLatestQuery";
            resources.ApplyResources(this.toolStripMainMenuItemLatestQuery, "toolStripMainMenuItemLatestQuery");
            this.toolStripMainMenuItemLatestQuery.Click += new System.EventHandler(this.toolStripMainMenuItemLatestQuery_Click);
            // 
            // toolStripMainMenuItemOC
            // 
            this.toolStripMainMenuItemOC.Name = "toolStripMainMenuItemOC";
            resources.ApplyResources(this.toolStripMainMenuItemOC, "toolStripMainMenuItemOC");
            this.toolStripMainMenuItemOC.Click += new System.EventHandler(this.oldestConnectionToolStripMenuItem_Click);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            resources.ApplyResources(this.toolStripSeparator13, "toolStripSeparator13");
            // 
            // toolStripMainMenuItemPriority
            // 
            this.toolStripMainMenuItemPriority.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMainMenuItemPriorityHigh,
            this.toolStripMainMenuItemPriorityAboveNormal,
            this.toolStripMainMenuItemPriorityNormal,
            this.toolStripMainMenuItemPriorityBelowNormal,
            this.toolStripMainMenuItemPriorityLow});
            this.toolStripMainMenuItemPriority.Name = "toolStripMainMenuItemPriority";
            resources.ApplyResources(this.toolStripMainMenuItemPriority, "toolStripMainMenuItemPriority");
            // 
            // toolStripMainMenuItemPriorityHigh
            // 
            this.toolStripMainMenuItemPriorityHigh.Name = "toolStripMainMenuItemPriorityHigh";
            resources.ApplyResources(this.toolStripMainMenuItemPriorityHigh, "toolStripMainMenuItemPriorityHigh");
            this.toolStripMainMenuItemPriorityHigh.Click += new System.EventHandler(this.highToolStripMenuItem_Click);
            // 
            // toolStripMainMenuItemPriorityAboveNormal
            // 
            this.toolStripMainMenuItemPriorityAboveNormal.Name = "toolStripMainMenuItemPriorityAboveNormal";
            resources.ApplyResources(this.toolStripMainMenuItemPriorityAboveNormal, "toolStripMainMenuItemPriorityAboveNormal");
            this.toolStripMainMenuItemPriorityAboveNormal.Click += new System.EventHandler(this.aboveNormalToolStripMenuItem_Click);
            // 
            // toolStripMainMenuItemPriorityNormal
            // 
            this.toolStripMainMenuItemPriorityNormal.Name = "toolStripMainMenuItemPriorityNormal";
            resources.ApplyResources(this.toolStripMainMenuItemPriorityNormal, "toolStripMainMenuItemPriorityNormal");
            this.toolStripMainMenuItemPriorityNormal.Click += new System.EventHandler(this.normalToolStripMenuItem_Click);
            // 
            // toolStripMainMenuItemPriorityBelowNormal
            // 
            this.toolStripMainMenuItemPriorityBelowNormal.Name = "toolStripMainMenuItemPriorityBelowNormal";
            resources.ApplyResources(this.toolStripMainMenuItemPriorityBelowNormal, "toolStripMainMenuItemPriorityBelowNormal");
            this.toolStripMainMenuItemPriorityBelowNormal.Click += new System.EventHandler(this.belowAboveNormalToolStripMenuItem_Click);
            // 
            // toolStripMainMenuItemPriorityLow
            // 
            this.toolStripMainMenuItemPriorityLow.Name = "toolStripMainMenuItemPriorityLow";
            resources.ApplyResources(this.toolStripMainMenuItemPriorityLow, "toolStripMainMenuItemPriorityLow");
            this.toolStripMainMenuItemPriorityLow.Click += new System.EventHandler(this.lowToolStripMenuItem_Click);
            // 
            // toolStripSeparator14
            // 
            this.toolStripSeparator14.Name = "toolStripSeparator14";
            resources.ApplyResources(this.toolStripSeparator14, "toolStripSeparator14");
            // 
            // toolStripMainMenuItemPing
            // 
            this.toolStripMainMenuItemPing.Name = "toolStripMainMenuItemPing";
            resources.ApplyResources(this.toolStripMainMenuItemPing, "toolStripMainMenuItemPing");
            this.toolStripMainMenuItemPing.Click += new System.EventHandler(this.toolStripMainMenuItemPing_Click);
            // 
            // toolStripMainMenuItemPingAll
            // 
            this.toolStripMainMenuItemPingAll.Name = "toolStripMainMenuItemPingAll";
            resources.ApplyResources(this.toolStripMainMenuItemPingAll, "toolStripMainMenuItemPingAll");
            this.toolStripMainMenuItemPingAll.Click += new System.EventHandler(this.toolStripMainMenuItemPingAll_Click);
            // 
            // toolStripSeparator15
            // 
            this.toolStripSeparator15.Name = "toolStripSeparator15";
            resources.ApplyResources(this.toolStripSeparator15, "toolStripSeparator15");
            // 
            // toolStripMainMenuItemExtractPlans
            // 
            this.toolStripMainMenuItemExtractPlans.Name = "toolStripMainMenuItemExtractPlans";
            resources.ApplyResources(this.toolStripMainMenuItemExtractPlans, "toolStripMainMenuItemExtractPlans");
            this.toolStripMainMenuItemExtractPlans.Click += new System.EventHandler(this.toolStripMainMenuItemExtractPlans_Click);
            // 
            // toolStripMainMenuItemTransactions
            // 
            this.toolStripMainMenuItemTransactions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMainMenuItemOAT});
            this.toolStripMainMenuItemTransactions.Name = "toolStripMainMenuItemTransactions";
            resources.ApplyResources(this.toolStripMainMenuItemTransactions, "toolStripMainMenuItemTransactions");
            this.toolStripMainMenuItemTransactions.Click += new System.EventHandler(this.transactionsToolStripMenuItem_Click);
            // 
            // toolStripMainMenuItemOAT
            // 
            this.toolStripMainMenuItemOAT.Name = "toolStripMainMenuItemOAT";
            resources.ApplyResources(this.toolStripMainMenuItemOAT, "toolStripMainMenuItemOAT");
            this.toolStripMainMenuItemOAT.Click += new System.EventHandler(this.oATToolStripMenuItem_Click);
            // 
            // toolStripMainMenuItemTools
            // 
            this.toolStripMainMenuItemTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMainMenuItemViewStyle,
            this.toolStripSeparator20,
            this.toolStripMainMenuItemLanguage,
            this.toolStripSeparator9,
            this.toolStripMainMenuItemPlugins,
            this.toolStripMainMenuItemOptions});
            this.toolStripMainMenuItemTools.Name = "toolStripMainMenuItemTools";
            resources.ApplyResources(this.toolStripMainMenuItemTools, "toolStripMainMenuItemTools");
            // 
            // toolStripMainMenuItemViewStyle
            // 
            this.toolStripMainMenuItemViewStyle.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMainMenuItemViewStyleConnectionsOnly,
            this.toolStripMainMenuItemViewStyleNoTrans,
            this.toolStripMailMenuItemViewStyleFull});
            this.toolStripMainMenuItemViewStyle.Name = "toolStripMainMenuItemViewStyle";
            resources.ApplyResources(this.toolStripMainMenuItemViewStyle, "toolStripMainMenuItemViewStyle");
            // 
            // toolStripMainMenuItemViewStyleConnectionsOnly
            // 
            this.toolStripMainMenuItemViewStyleConnectionsOnly.Name = "toolStripMainMenuItemViewStyleConnectionsOnly";
            resources.ApplyResources(this.toolStripMainMenuItemViewStyleConnectionsOnly, "toolStripMainMenuItemViewStyleConnectionsOnly");
            this.toolStripMainMenuItemViewStyleConnectionsOnly.Click += new System.EventHandler(this.toolStripMainMenuItemViewStyleConnectionsOnly_Click);
            // 
            // toolStripMainMenuItemViewStyleNoTrans
            // 
            this.toolStripMainMenuItemViewStyleNoTrans.Name = "toolStripMainMenuItemViewStyleNoTrans";
            resources.ApplyResources(this.toolStripMainMenuItemViewStyleNoTrans, "toolStripMainMenuItemViewStyleNoTrans");
            this.toolStripMainMenuItemViewStyleNoTrans.Click += new System.EventHandler(this.toolStripMainMenuItemViewStyleNoTrans_Click);
            // 
            // toolStripMailMenuItemViewStyleFull
            // 
            this.toolStripMailMenuItemViewStyleFull.Name = "toolStripMailMenuItemViewStyleFull";
            resources.ApplyResources(this.toolStripMailMenuItemViewStyleFull, "toolStripMailMenuItemViewStyleFull");
            this.toolStripMailMenuItemViewStyleFull.Click += new System.EventHandler(this.toolStripMailMenuItemViewStyleFull_Click);
            // 
            // toolStripSeparator20
            // 
            this.toolStripSeparator20.Name = "toolStripSeparator20";
            resources.ApplyResources(this.toolStripSeparator20, "toolStripSeparator20");
            // 
            // toolStripMainMenuItemLanguage
            // 
            this.toolStripMainMenuItemLanguage.Name = "toolStripMainMenuItemLanguage";
            resources.ApplyResources(this.toolStripMainMenuItemLanguage, "toolStripMainMenuItemLanguage");
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            resources.ApplyResources(this.toolStripSeparator9, "toolStripSeparator9");
            // 
            // toolStripMainMenuItemPlugins
            // 
            this.toolStripMainMenuItemPlugins.Name = "toolStripMainMenuItemPlugins";
            resources.ApplyResources(this.toolStripMainMenuItemPlugins, "toolStripMainMenuItemPlugins");
            // 
            // toolStripMainMenuItemOptions
            // 
            this.toolStripMainMenuItemOptions.Name = "toolStripMainMenuItemOptions";
            resources.ApplyResources(this.toolStripMainMenuItemOptions, "toolStripMainMenuItemOptions");
            this.toolStripMainMenuItemOptions.Click += new System.EventHandler(this.toolStripMainMenuItemOptions_Click);
            // 
            // toolStripMainMenuItemColumns
            // 
            this.toolStripMainMenuItemColumns.Name = "toolStripMainMenuItemColumns";
            resources.ApplyResources(this.toolStripMainMenuItemColumns, "toolStripMainMenuItemColumns");
            // 
            // toolStripMainMenuItemHelp
            // 
            this.toolStripMainMenuItemHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMainMenuItemAbout,
            this.toolStripMainMenuItemForum,
            this.toolStripMainMenuItemSupport});
            this.toolStripMainMenuItemHelp.Name = "toolStripMainMenuItemHelp";
            resources.ApplyResources(this.toolStripMainMenuItemHelp, "toolStripMainMenuItemHelp");
            // 
            // toolStripMainMenuItemAbout
            // 
            this.toolStripMainMenuItemAbout.Name = "toolStripMainMenuItemAbout";
            resources.ApplyResources(this.toolStripMainMenuItemAbout, "toolStripMainMenuItemAbout");
            this.toolStripMainMenuItemAbout.Click += new System.EventHandler(this.toolStripMainMenuItemAbout_Click);
            // 
            // toolStripMainMenuItemForum
            // 
            this.toolStripMainMenuItemForum.Name = "toolStripMainMenuItemForum";
            resources.ApplyResources(this.toolStripMainMenuItemForum, "toolStripMainMenuItemForum");
            this.toolStripMainMenuItemForum.Click += new System.EventHandler(this.toolStripMainMenuItemForum_Click);
            // 
            // toolStripMainMenuItemSupport
            // 
            this.toolStripMainMenuItemSupport.Name = "toolStripMainMenuItemSupport";
            resources.ApplyResources(this.toolStripMainMenuItemSupport, "toolStripMainMenuItemSupport");
            this.toolStripMainMenuItemSupport.Click += new System.EventHandler(this.toolStripMainMenuItemSupport_Click);
            // 
            // toolStripMain
            // 
            resources.ApplyResources(this.toolStripMain, "toolStripMain");
            this.toolStripMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelBuyNow,
            this.toolStripComboBoxMainServer,
            this.toolStripButtonConnect,
            this.toolStripButtonDisconnect,
            this.toolStripSeparator2,
            this.toolStripSplitButtonDenyNewConnections,
            this.toolStripSeparator3,
            this.toolStripButtonMainDisconnectSome,
            this.toolStripSeparator5,
            this.toolStripLabelMainOC,
            this.toolStripLabelMainOAT,
            this.toolStripDropDownButtonProfiler});
            this.toolStripMain.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.toolStripMain.Name = "toolStripMain";
            // 
            // toolStripLabelBuyNow
            // 
            this.toolStripLabelBuyNow.IsLink = true;
            resources.ApplyResources(this.toolStripLabelBuyNow, "toolStripLabelBuyNow");
            this.toolStripLabelBuyNow.Name = "toolStripLabelBuyNow";
            this.toolStripLabelBuyNow.Click += new System.EventHandler(this.toolStripLabelBuyNow_Click);
            // 
            // toolStripComboBoxMainServer
            // 
            this.toolStripComboBoxMainServer.Name = "toolStripComboBoxMainServer";
            resources.ApplyResources(this.toolStripComboBoxMainServer, "toolStripComboBoxMainServer");
            // 
            // toolStripButtonConnect
            // 
            this.toolStripButtonConnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonConnect, "toolStripButtonConnect");
            this.toolStripButtonConnect.Name = "toolStripButtonConnect";
            this.toolStripButtonConnect.Click += new System.EventHandler(this.toolStripButtonConnect_Click);
            // 
            // toolStripButtonDisconnect
            // 
            this.toolStripButtonDisconnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButtonDisconnect, "toolStripButtonDisconnect");
            this.toolStripButtonDisconnect.Image = global::FBScannerViewer.Properties.Resources.Disconnect;
            this.toolStripButtonDisconnect.Name = "toolStripButtonDisconnect";
            this.toolStripButtonDisconnect.Click += new System.EventHandler(this.toolStripButtonDisconnect_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // toolStripSplitButtonDenyNewConnections
            // 
            this.toolStripSplitButtonDenyNewConnections.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemDenyNewClientConnections,
            this.toolStripMenuItemAllowClientConnections});
            resources.ApplyResources(this.toolStripSplitButtonDenyNewConnections, "toolStripSplitButtonDenyNewConnections");
            this.toolStripSplitButtonDenyNewConnections.Image = global::FBScannerViewer.Properties.Resources.AllowClientConnectionsG;
            this.toolStripSplitButtonDenyNewConnections.Name = "toolStripSplitButtonDenyNewConnections";
            this.toolStripSplitButtonDenyNewConnections.Click += new System.EventHandler(this.toolStripSplitButtonDenyNewConnections_Click);
            // 
            // toolStripMenuItemDenyNewClientConnections
            // 
            this.toolStripMenuItemDenyNewClientConnections.Image = global::FBScannerViewer.Properties.Resources.dotR;
            resources.ApplyResources(this.toolStripMenuItemDenyNewClientConnections, "toolStripMenuItemDenyNewClientConnections");
            this.toolStripMenuItemDenyNewClientConnections.Name = "toolStripMenuItemDenyNewClientConnections";
            this.toolStripMenuItemDenyNewClientConnections.Click += new System.EventHandler(this.toolStripMenuItemDenyNewClientConnections_Click);
            // 
            // toolStripMenuItemAllowClientConnections
            // 
            resources.ApplyResources(this.toolStripMenuItemAllowClientConnections, "toolStripMenuItemAllowClientConnections");
            this.toolStripMenuItemAllowClientConnections.Image = global::FBScannerViewer.Properties.Resources.dotG;
            this.toolStripMenuItemAllowClientConnections.Name = "toolStripMenuItemAllowClientConnections";
            this.toolStripMenuItemAllowClientConnections.Click += new System.EventHandler(this.toolStripMenuItemAllowClientConnections_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // toolStripButtonMainDisconnectSome
            // 
            this.toolStripButtonMainDisconnectSome.AutoToolTip = false;
            this.toolStripButtonMainDisconnectSome.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.toolStripButtonMainDisconnectSome, "toolStripButtonMainDisconnectSome");
            this.toolStripButtonMainDisconnectSome.Name = "toolStripButtonMainDisconnectSome";
            this.toolStripButtonMainDisconnectSome.Click += new System.EventHandler(this.toolStripButtonDisconnectSome_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            // 
            // toolStripLabelMainOC
            // 
            this.toolStripLabelMainOC.IsLink = true;
            resources.ApplyResources(this.toolStripLabelMainOC, "toolStripLabelMainOC");
            this.toolStripLabelMainOC.Name = "toolStripLabelMainOC";
            this.toolStripLabelMainOC.Click += new System.EventHandler(this.toolStripLabelMainOC_Click);
            // 
            // toolStripLabelMainOAT
            // 
            this.toolStripLabelMainOAT.IsLink = true;
            resources.ApplyResources(this.toolStripLabelMainOAT, "toolStripLabelMainOAT");
            this.toolStripLabelMainOAT.Name = "toolStripLabelMainOAT";
            this.toolStripLabelMainOAT.Click += new System.EventHandler(this.toolStripLabelMainOAT_Click);
            // 
            // toolStripDropDownButtonProfiler
            // 
            this.toolStripDropDownButtonProfiler.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripDropDownButtonProfiler.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemProfilerCollectData,
            this.toolStripMenuItemProfilerShowResult,
            this.toolStripMenuItemProfilerClearData});
            resources.ApplyResources(this.toolStripDropDownButtonProfiler, "toolStripDropDownButtonProfiler");
            this.toolStripDropDownButtonProfiler.Name = "toolStripDropDownButtonProfiler";
            // 
            // toolStripMenuItemProfilerCollectData
            // 
            this.toolStripMenuItemProfilerCollectData.Name = "toolStripMenuItemProfilerCollectData";
            resources.ApplyResources(this.toolStripMenuItemProfilerCollectData, "toolStripMenuItemProfilerCollectData");
            this.toolStripMenuItemProfilerCollectData.Click += new System.EventHandler(this.toolStripMenuItemProfilerCollectData_Click);
            // 
            // toolStripMenuItemProfilerShowResult
            // 
            this.toolStripMenuItemProfilerShowResult.Name = "toolStripMenuItemProfilerShowResult";
            resources.ApplyResources(this.toolStripMenuItemProfilerShowResult, "toolStripMenuItemProfilerShowResult");
            this.toolStripMenuItemProfilerShowResult.Click += new System.EventHandler(this.toolStripMenuItemProfilerShowResult_Click);
            // 
            // toolStripMenuItemProfilerClearData
            // 
            this.toolStripMenuItemProfilerClearData.Name = "toolStripMenuItemProfilerClearData";
            resources.ApplyResources(this.toolStripMenuItemProfilerClearData, "toolStripMenuItemProfilerClearData");
            this.toolStripMenuItemProfilerClearData.Click += new System.EventHandler(this.toolStripMenuItemProfilerClearData_Click);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStripForm;
            resources.ApplyResources(this.notifyIcon1, "notifyIcon1");
            this.notifyIcon1.Click += new System.EventHandler(this.notifyIcon1_Click);
            // 
            // contextMenuStripForm
            // 
            this.contextMenuStripForm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemForm_Restore,
            this.toolStripMenuItemForm_Close,
            this.toolStripSeparator6,
            this.toolStripMenuItemForm_TopMost,
            this.toolStripSeparator7,
            this.toolStripMenuItemForm_DisconnectSome});
            this.contextMenuStripForm.Name = "contextMenuStripForm";
            resources.ApplyResources(this.contextMenuStripForm, "contextMenuStripForm");
            // 
            // toolStripMenuItemForm_Restore
            // 
            this.toolStripMenuItemForm_Restore.Name = "toolStripMenuItemForm_Restore";
            resources.ApplyResources(this.toolStripMenuItemForm_Restore, "toolStripMenuItemForm_Restore");
            this.toolStripMenuItemForm_Restore.Click += new System.EventHandler(this.toolStripMenuItemForm_Restore_Click);
            // 
            // toolStripMenuItemForm_Close
            // 
            this.toolStripMenuItemForm_Close.Name = "toolStripMenuItemForm_Close";
            resources.ApplyResources(this.toolStripMenuItemForm_Close, "toolStripMenuItemForm_Close");
            this.toolStripMenuItemForm_Close.Click += new System.EventHandler(this.toolStripMenuItemForm_Close_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            // 
            // toolStripMenuItemForm_TopMost
            // 
            this.toolStripMenuItemForm_TopMost.Name = "toolStripMenuItemForm_TopMost";
            resources.ApplyResources(this.toolStripMenuItemForm_TopMost, "toolStripMenuItemForm_TopMost");
            this.toolStripMenuItemForm_TopMost.Click += new System.EventHandler(this.toolStripMenuItemForm_TopMost_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            resources.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
            // 
            // toolStripMenuItemForm_DisconnectSome
            // 
            resources.ApplyResources(this.toolStripMenuItemForm_DisconnectSome, "toolStripMenuItemForm_DisconnectSome");
            this.toolStripMenuItemForm_DisconnectSome.Name = "toolStripMenuItemForm_DisconnectSome";
            this.toolStripMenuItemForm_DisconnectSome.Click += new System.EventHandler(this.toolStripMenuItemForm_DisconnectSome_Click);
            // 
            // contextMenuStripFilter
            // 
            this.contextMenuStripFilter.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuFilter_ItemSearch,
            this.toolStripMenuFilterSeparatorSearch,
            this.toolStripMenuFilter_ItemAll,
            this.toolStripMenuFilterSeparatorAll});
            this.contextMenuStripFilter.Name = "contextMenuStripFilter";
            resources.ApplyResources(this.contextMenuStripFilter, "contextMenuStripFilter");
            this.contextMenuStripFilter.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.contextMenuStripFilter_ItemClicked);
            this.contextMenuStripFilter.Closing += new System.Windows.Forms.ToolStripDropDownClosingEventHandler(this.contextMenuStripFilter_Closing);
            // 
            // toolStripMenuFilter_ItemSearch
            // 
            this.toolStripMenuFilter_ItemSearch.Name = "toolStripMenuFilter_ItemSearch";
            resources.ApplyResources(this.toolStripMenuFilter_ItemSearch, "toolStripMenuFilter_ItemSearch");
            this.toolStripMenuFilter_ItemSearch.TextChanged += new System.EventHandler(this.toolStripMenuFilter_ItemSearch_TextChanged);
            // 
            // toolStripMenuFilterSeparatorSearch
            // 
            this.toolStripMenuFilterSeparatorSearch.Name = "toolStripMenuFilterSeparatorSearch";
            resources.ApplyResources(this.toolStripMenuFilterSeparatorSearch, "toolStripMenuFilterSeparatorSearch");
            // 
            // toolStripMenuFilter_ItemAll
            // 
            this.toolStripMenuFilter_ItemAll.Checked = true;
            this.toolStripMenuFilter_ItemAll.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolStripMenuFilter_ItemAll.Name = "toolStripMenuFilter_ItemAll";
            resources.ApplyResources(this.toolStripMenuFilter_ItemAll, "toolStripMenuFilter_ItemAll");
            // 
            // toolStripMenuFilterSeparatorAll
            // 
            this.toolStripMenuFilterSeparatorAll.Name = "toolStripMenuFilterSeparatorAll";
            resources.ApplyResources(this.toolStripMenuFilterSeparatorAll, "toolStripMenuFilterSeparatorAll");
            // 
            // ColumnIcon
            // 
            this.ColumnIcon.AutoFilterIsSet = false;
            this.ColumnIcon.FillWeight = 50F;
            this.ColumnIcon.Frozen = true;
            resources.ApplyResources(this.ColumnIcon, "ColumnIcon");
            this.ColumnIcon.Name = "ColumnIcon";
            // 
            // ColumnID
            // 
            this.ColumnID.AutoFilterIsSet = false;
            this.ColumnID.FillWeight = 45F;
            resources.ApplyResources(this.ColumnID, "ColumnID");
            this.ColumnID.Name = "ColumnID";
            // 
            // ColumnCustomName
            // 
            this.ColumnCustomName.AutoFilterIsSet = false;
            this.ColumnCustomName.Frozen = true;
            resources.ApplyResources(this.ColumnCustomName, "ColumnCustomName");
            this.ColumnCustomName.Name = "ColumnCustomName";
            // 
            // ColumnTransactionCount
            // 
            this.ColumnTransactionCount.AutoFilterIsSet = false;
            this.ColumnTransactionCount.FillWeight = 45F;
            resources.ApplyResources(this.ColumnTransactionCount, "ColumnTransactionCount");
            this.ColumnTransactionCount.Name = "ColumnTransactionCount";
            this.ColumnTransactionCount.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // ColumnPID
            // 
            this.ColumnPID.AutoFilterIsSet = false;
            this.ColumnPID.FillWeight = 45F;
            resources.ApplyResources(this.ColumnPID, "ColumnPID");
            this.ColumnPID.Name = "ColumnPID";
            // 
            // ColumnClient_IP
            // 
            this.ColumnClient_IP.AutoFilterIsSet = false;
            resources.ApplyResources(this.ColumnClient_IP, "ColumnClient_IP");
            this.ColumnClient_IP.Name = "ColumnClient_IP";
            this.ColumnClient_IP.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ColumnClient_IP.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColumnPing
            // 
            this.ColumnPing.AutoFilterIsSet = false;
            this.ColumnPing.FillWeight = 60F;
            resources.ApplyResources(this.ColumnPing, "ColumnPing");
            this.ColumnPing.Name = "ColumnPing";
            // 
            // ColumnClient_Name
            // 
            this.ColumnClient_Name.AutoFilterIsSet = false;
            resources.ApplyResources(this.ColumnClient_Name, "ColumnClient_Name");
            this.ColumnClient_Name.Name = "ColumnClient_Name";
            // 
            // ColumnClient_ProcessName
            // 
            this.ColumnClient_ProcessName.AutoFilterIsSet = false;
            resources.ApplyResources(this.ColumnClient_ProcessName, "ColumnClient_ProcessName");
            this.ColumnClient_ProcessName.Name = "ColumnClient_ProcessName";
            this.ColumnClient_ProcessName.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // ColumnClient_PID
            // 
            this.ColumnClient_PID.AutoFilterIsSet = false;
            resources.ApplyResources(this.ColumnClient_PID, "ColumnClient_PID");
            this.ColumnClient_PID.Name = "ColumnClient_PID";
            this.ColumnClient_PID.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // ColumnSubnetName
            // 
            this.ColumnSubnetName.AutoFilterIsSet = false;
            resources.ApplyResources(this.ColumnSubnetName, "ColumnSubnetName");
            this.ColumnSubnetName.Name = "ColumnSubnetName";
            // 
            // ColumnPriority
            // 
            this.ColumnPriority.AutoFilterIsSet = false;
            this.ColumnPriority.FillWeight = 50F;
            resources.ApplyResources(this.ColumnPriority, "ColumnPriority");
            this.ColumnPriority.Name = "ColumnPriority";
            // 
            // ColumnDatabase
            // 
            this.ColumnDatabase.AutoFilterIsSet = false;
            this.ColumnDatabase.FillWeight = 120F;
            resources.ApplyResources(this.ColumnDatabase, "ColumnDatabase");
            this.ColumnDatabase.Name = "ColumnDatabase";
            // 
            // ColumnUser
            // 
            this.ColumnUser.AutoFilterIsSet = false;
            this.ColumnUser.FillWeight = 75F;
            resources.ApplyResources(this.ColumnUser, "ColumnUser");
            this.ColumnUser.Name = "ColumnUser";
            // 
            // ColumnRole
            // 
            this.ColumnRole.AutoFilterIsSet = false;
            this.ColumnRole.FillWeight = 75F;
            resources.ApplyResources(this.ColumnRole, "ColumnRole");
            this.ColumnRole.Name = "ColumnRole";
            // 
            // ColumnStart
            // 
            this.ColumnStart.AutoFilterIsSet = false;
            this.ColumnStart.FillWeight = 120F;
            resources.ApplyResources(this.ColumnStart, "ColumnStart");
            this.ColumnStart.Name = "ColumnStart";
            // 
            // ColumnTime
            // 
            this.ColumnTime.AutoFilterIsSet = false;
            this.ColumnTime.FillWeight = 70F;
            resources.ApplyResources(this.ColumnTime, "ColumnTime");
            this.ColumnTime.Name = "ColumnTime";
            // 
            // ColumnLastActivity
            // 
            this.ColumnLastActivity.AutoFilterIsSet = false;
            this.ColumnLastActivity.FillWeight = 120F;
            resources.ApplyResources(this.ColumnLastActivity, "ColumnLastActivity");
            this.ColumnLastActivity.Name = "ColumnLastActivity";
            // 
            // ColumnInactiveTime
            // 
            this.ColumnInactiveTime.AutoFilterIsSet = false;
            this.ColumnInactiveTime.FillWeight = 70F;
            resources.ApplyResources(this.ColumnInactiveTime, "ColumnInactiveTime");
            this.ColumnInactiveTime.Name = "ColumnInactiveTime";
            // 
            // ColumnLatestRetaining
            // 
            this.ColumnLatestRetaining.AutoFilterIsSet = false;
            this.ColumnLatestRetaining.FillWeight = 120F;
            resources.ApplyResources(this.ColumnLatestRetaining, "ColumnLatestRetaining");
            this.ColumnLatestRetaining.Name = "ColumnLatestRetaining";
            // 
            // ColumnRetainingTime
            // 
            this.ColumnRetainingTime.AutoFilterIsSet = false;
            this.ColumnRetainingTime.FillWeight = 70F;
            resources.ApplyResources(this.ColumnRetainingTime, "ColumnRetainingTime");
            this.ColumnRetainingTime.Name = "ColumnRetainingTime";
            // 
            // ColumnReceived
            // 
            this.ColumnReceived.AutoFilterIsSet = false;
            dataGridViewCellStyle2.Format = "N0";
            dataGridViewCellStyle2.NullValue = null;
            this.ColumnReceived.DefaultCellStyle = dataGridViewCellStyle2;
            this.ColumnReceived.FillWeight = 60F;
            resources.ApplyResources(this.ColumnReceived, "ColumnReceived");
            this.ColumnReceived.Name = "ColumnReceived";
            // 
            // ColumnSended
            // 
            this.ColumnSended.AutoFilterIsSet = false;
            dataGridViewCellStyle3.Format = "N0";
            dataGridViewCellStyle3.NullValue = null;
            this.ColumnSended.DefaultCellStyle = dataGridViewCellStyle3;
            this.ColumnSended.FillWeight = 60F;
            resources.ApplyResources(this.ColumnSended, "ColumnSended");
            this.ColumnSended.Name = "ColumnSended";
            // 
            // ColumnCPUTime
            // 
            this.ColumnCPUTime.AutoFilterIsSet = false;
            dataGridViewCellStyle4.NullValue = null;
            this.ColumnCPUTime.DefaultCellStyle = dataGridViewCellStyle4;
            this.ColumnCPUTime.FillWeight = 115F;
            resources.ApplyResources(this.ColumnCPUTime, "ColumnCPUTime");
            this.ColumnCPUTime.Name = "ColumnCPUTime";
            // 
            // ColumnPrepareTime
            // 
            this.ColumnPrepareTime.AutoFilterIsSet = false;
            this.ColumnPrepareTime.FillWeight = 115F;
            resources.ApplyResources(this.ColumnPrepareTime, "ColumnPrepareTime");
            this.ColumnPrepareTime.Name = "ColumnPrepareTime";
            this.ColumnPrepareTime.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // ColumnExecuteTime
            // 
            this.ColumnExecuteTime.AutoFilterIsSet = false;
            this.ColumnExecuteTime.FillWeight = 115F;
            resources.ApplyResources(this.ColumnExecuteTime, "ColumnExecuteTime");
            this.ColumnExecuteTime.Name = "ColumnExecuteTime";
            this.ColumnExecuteTime.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // ColumnFetchCount
            // 
            this.ColumnFetchCount.AutoFilterIsSet = false;
            dataGridViewCellStyle5.Format = "N0";
            this.ColumnFetchCount.DefaultCellStyle = dataGridViewCellStyle5;
            this.ColumnFetchCount.FillWeight = 60F;
            resources.ApplyResources(this.ColumnFetchCount, "ColumnFetchCount");
            this.ColumnFetchCount.Name = "ColumnFetchCount";
            // 
            // ColumnProtocol
            // 
            this.ColumnProtocol.AutoFilterIsSet = false;
            this.ColumnProtocol.FillWeight = 40F;
            resources.ApplyResources(this.ColumnProtocol, "ColumnProtocol");
            this.ColumnProtocol.Name = "ColumnProtocol";
            // 
            // ColumnClientVersion
            // 
            this.ColumnClientVersion.AutoFilterIsSet = false;
            this.ColumnClientVersion.FillWeight = 60F;
            resources.ApplyResources(this.ColumnClientVersion, "ColumnClientVersion");
            this.ColumnClientVersion.Name = "ColumnClientVersion";
            // 
            // ColumnOldestTransaction
            // 
            this.ColumnOldestTransaction.AutoFilterIsSet = false;
            this.ColumnOldestTransaction.FillWeight = 120F;
            resources.ApplyResources(this.ColumnOldestTransaction, "ColumnOldestTransaction");
            this.ColumnOldestTransaction.Name = "ColumnOldestTransaction";
            this.ColumnOldestTransaction.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // ColumnQuery
            // 
            this.ColumnQuery.AutoFilterIsSet = false;
            resources.ApplyResources(this.ColumnQuery, "ColumnQuery");
            this.ColumnQuery.Name = "ColumnQuery";
            // 
            // FormMonitor
            // 
            resources.ApplyResources(this, "$this");
            this.ContextMenuStrip = this.contextMenuStripForm;
            this.Controls.Add(this.toolStripContainer1);
            this.DoubleBuffered = true;
            this.MainMenuStrip = this.menuStripMain;
            this.Name = "FormMonitor";
            this.Load += new System.EventHandler(this.FormMonitor_Load);
            this.SizeChanged += new System.EventHandler(this.FormMonitor_SizeChanged);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMonitor_FormClosing);
            this.toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.BottomToolStripPanel.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.splitContainerMain.Panel1.ResumeLayout(false);
            this.splitContainerMain.Panel2.ResumeLayout(false);
            this.splitContainerMain.Panel2.PerformLayout();
            this.splitContainerMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.contextMenuStripGrid.ResumeLayout(false);
            this.menuStripMain.ResumeLayout(false);
            this.menuStripMain.PerformLayout();
            this.toolStripMain.ResumeLayout(false);
            this.toolStripMain.PerformLayout();
            this.contextMenuStripForm.ResumeLayout(false);
            this.contextMenuStripFilter.ResumeLayout(false);
            this.contextMenuStripFilter.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
