/*
 * Edits a restriction record handed to the constructor: a database user name, connection and CPU
 * limits, two default-access settings with case-sensitivity toggles, and three rule lists for
 * databases, IP ranges and client process names. On Load the record's fields fill the controls and
 * each list entry becomes a grid row. Paired helpers move data between an entry and a row: one
 * builds a row array from an entry, the other reads a row's cells into a new entry. The OK handler
 * rebuilds the three lists from the grids, while the Remove buttons delete a grid row and its
 * matching list entry at once. Access text maps to a bool by item position, where item 0 ("Deny")
 * is false and item 1 ("Allow") is true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FBScannerPublic
{
    public class FormRestriction : System.Windows.Forms.Form
    {
        /// <summary>
        /// The record being edited, held by reference, so every change made here lands in the
        /// caller's object. Load and OK return at once when it is null.
        /// </summary>
        private YaClientData_Restriction m_oData;


        private System.ComponentModel.IContainer components;
        private Label label1;
        private TextBox tbUsername;
        private TabControl tabControl1;
        private TabPage tabPageMain;
        private TabPage tabPageDatabase;
        private TabPage tabPageIP;
        private Label label4;
        private NumericUpDown numConnections;
        private Label label5;
        private Label label3;
        private NumericUpDown numCPUUsage;
        private Label label2;
        private Button buttonOk;
        private Button buttonCancel;
        private DataGridView dgvIPAccess;
        private ToolStrip tsDatabaseAccess;
        private ToolStripButton tsbDatabaseAccessAdd;
        private ToolStripButton tsbDatabaseAccessDelete;
        private ToolStripComboBox tscbxDatabaseAccessDefault;
        private ToolStripLabel toolStripLabel1;
        private DataGridView dgvDatabaseAccess;
        private DataGridViewTextBoxColumn ColumnDtabase_ID;
        private DataGridViewTextBoxColumn ColumnDatabase;
        private DataGridViewButtonColumn ColumnButtonBrowse;
        private DataGridViewComboBoxColumn ColumnAccess;
        private ToolStrip tsIPAccess;
        private ToolStripButton tsbIPAccessNew;
        private ToolStripButton tsbIPAccessDelete;
        private ToolStripLabel toolStripLabel2;
        private DataGridViewTextBoxColumn ColumnIP_ID;
        private DataGridViewTextBoxColumn ColumnIPStart;
        private DataGridViewTextBoxColumn ColumnIPEnd;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton tsbchbDabaseCaseSensititvity;
        private TabPage tabPageClientProcessName;
        private ToolStrip tsClientProcessName;
        private ToolStripButton tsbClientProcessNameAdd;
        private ToolStripButton tsbClientProcessNameDelete;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton tsbchbClientProcessNameCaseSensititvity;
        private ToolStripComboBox tscbClientProcessNameAccessDefault;
        private ToolStripLabel toolStripLabel3;
        private DataGridView dgvClientProcessName;
        private DataGridViewTextBoxColumn columnClientProcess_ID;
        private DataGridViewTextBoxColumn columnClientProcess_Name;
        private DataGridViewButtonColumn columnClientProcess_Browse;
        private DataGridViewComboBoxColumn columnClientProcess_Access;
        

        /// <summary>
        /// Only stores the record; the controls are filled later, in Load, after
        /// InitializeComponent has created them.
        /// </summary>
        public FormRestriction(YaClientData_Restriction o_Data)
        {
            this.m_oData = o_Data;
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        private void FormRestriction_Load(object sender, EventArgs e)
        {
            if (m_oData == null)
                return;

            this.tbUsername.Text = m_oData.sDBUser;
            // NumericUpDown.Value throws when given a value outside Minimum..Maximum, so the
            // stored limits must lie in 0..1000 for connections and 0..2000 for CPU. Load has no
            // catch around these lines.
            this.numConnections.Value = m_oData.iMaxConnections;
            this.numCPUUsage.Value = m_oData.iMaxCPUUsage;
            // The bool picks the item index, true giving 1 ("Allow") and false giving 0 ("Deny").
            // Setting Text on a DropDownList combo selects the item with that text.
            this.tscbxDatabaseAccessDefault.Text = this.tscbxDatabaseAccessDefault.Items[m_oData.bDatabaseAccessDefault ? 1 : 0].ToString();
            this.tsbchbDabaseCaseSensititvity.CheckState = (m_oData.bDatabaseCaseSensitivity ? CheckState.Checked : CheckState.Unchecked);

            this.tscbClientProcessNameAccessDefault.Text = this.tscbClientProcessNameAccessDefault.Items[m_oData.bClientProcessNameAccessDefault ? 1 : 0].ToString();
            this.tsbchbClientProcessNameCaseSensititvity.CheckState = (m_oData.bClientProcessNameAccessCaseSensitivity ? CheckState.Checked : CheckState.Unchecked);

            foreach (var q in m_oData.loDatabaseAccess)
            {
                // An ID of zero or below is replaced and written back into the entry itself,
                // before the row is built. The Remove handlers look entries up by this ID, so it
                // must be set first.
                if (q.m_iID <= 0)
                    q.m_iID = FBScannerLogServer.GEN_ID__Mem();
                // The array's values fill the columns in order: hidden ID, database name, browse
                // text, access text.
                dgvDatabaseAccess.Rows.Add(DatabaseAccess_Row_Get(q));
            }
            foreach (var q in m_oData.loIPAccess)
            {
                if (q.m_iID <= 0)
                    q.m_iID = FBScannerLogServer.GEN_ID__Mem();
                dgvIPAccess.Rows.Add(IPAccess_Row_Get(q));
            }

            foreach (var q in m_oData.loClientProcessNameAccess)
            {
                if (q.m_iID <= 0)
                    q.m_iID = FBScannerLogServer.GEN_ID__Mem();
                dgvClientProcessName.Rows.Add(ClientProcessNameAccess_Row_Get(q));
            }

        }

        /// <summary>
        /// Writes an entry into an existing row's cells, using the same four-column layout as the
        /// array overload below.
        /// </summary>
        void DatabaseAccess_Row_Set(DataGridViewCellCollection lo_Cell, YaClientData_Restriction.DatabaseAccess o_)
        {
            lo_Cell[0].Value = o_.m_iID;
            lo_Cell[1].Value = o_.m_sDatabase;
            lo_Cell[2].Value = "...";
            lo_Cell[3].Value = this.tscbxDatabaseAccessDefault.Items[o_.m_bAccess ? 1 : 0].ToString();
        }
        

        /// <summary>
        /// Builds a new entry from a row rather than updating the one loaded. A null ID cell
        /// converts to 0 without throwing. Text that Convert.ToInt64 rejects gets a freshly
        /// generated ID instead.
        /// </summary>
        YaClientData_Restriction.DatabaseAccess DatabaseAccess_Row_Get(DataGridViewCellCollection lo_Cell)
        {
            YaClientData_Restriction.DatabaseAccess o = new YaClientData_Restriction.DatabaseAccess();
            try
            {
                o.m_iID = Convert.ToInt64(lo_Cell[0].Value);
            }
            catch
            {
                o.m_iID = FBScannerLogServer.GEN_ID__Mem();
            }
            // An empty cell reads as empty text.
            o.m_sDatabase = Convert.ToString(lo_Cell[1].Value);
            // Only text equal to item 1 ("Allow") gives true; any other text gives false. A null
            // cell value throws on ToString, and buttonOk_Click catches that.
            o.m_bAccess = (lo_Cell[3].Value.ToString() == this.tscbxDatabaseAccessDefault.Items[1].ToString());
            return o;
        }

        /// <summary>
        /// Overload of the cell reader with the opposite direction: it turns an entry into the
        /// object array that Rows.Add takes.
        /// </summary>
        object[] DatabaseAccess_Row_Get(YaClientData_Restriction.DatabaseAccess o_)
        {
            object[] lo = new object[4];
            lo[0] = o_.m_iID;
            lo[1] = o_.m_sDatabase;
            lo[2] = "...";
            lo[3] = this.tscbxDatabaseAccessDefault.Items[o_.m_bAccess ? 1 : 0].ToString();
            return lo;
        }

        /// <summary>
        /// IP rows have three columns (ID, start, end) and no access column, so IP entries carry no
        /// allow/deny flag.
        /// </summary>
        void IPAccess_Row_Set(DataGridViewCellCollection lo_Cell, YaClientData_Restriction.IPAccess o_)
        {
            lo_Cell[0].Value = o_.m_iID;
            lo_Cell[1].Value = o_.sIPStart;
            lo_Cell[2].Value = o_.sIPEnd;
        }

        YaClientData_Restriction.IPAccess IPAccess_Row_Get(DataGridViewCellCollection lo_Cell)
        {
            YaClientData_Restriction.IPAccess o = new YaClientData_Restriction.IPAccess();
            try
            {
                o.m_iID = Convert.ToInt64(lo_Cell[0].Value);
            }
            catch
            {
                o.m_iID = FBScannerLogServer.GEN_ID__Mem();
            }
            // IP start and end are stored as the typed text, with no parsing or range check in
            // this form. An empty cell reads as empty text.
            o.sIPStart = Convert.ToString(lo_Cell[1].Value);
            o.sIPEnd = Convert.ToString(lo_Cell[2].Value);
            return o;
        }

        /// <summary>
        /// The array length of three must match the IP grid's column count for Rows.Add to place
        /// the values.
        /// </summary>
        object[] IPAccess_Row_Get(YaClientData_Restriction.IPAccess o_)
        {
            object[] lo = new object[3];
            lo[0] = o_.m_iID;
            lo[1] = o_.sIPStart;
            lo[2] = o_.sIPEnd;
            return lo;
        }


        /// <summary>
        /// The array has the same layout as the database rows, but it reads its access text from
        /// the client-process default combo.
        /// </summary>
        object[] ClientProcessNameAccess_Row_Get(YaClientData_Restriction.ClientProcessNameAccess o_)
        {
            object[] lo = new object[4];
            lo[0] = o_.m_iID;
            lo[1] = o_.m_sClientProcessName;
            lo[2] = "...";
            lo[3] = this.tscbClientProcessNameAccessDefault.Items[o_.m_bAccess ? 1 : 0].ToString();
            return lo;
        }

        void ClientProcessNameAccess_Row_Set(DataGridViewCellCollection lo_Cell, YaClientData_Restriction.ClientProcessNameAccess o_)
        {
            lo_Cell[0].Value = o_.m_iID;
            lo_Cell[1].Value = o_.m_sClientProcessName;
            lo_Cell[2].Value = "...";
            lo_Cell[3].Value = this.tscbClientProcessNameAccessDefault.Items[o_.m_bAccess ? 1 : 0].ToString();
        }

        /// <summary>
        /// Mirrors the database reader: a failed ID conversion gets a new ID, and only "Allow" text
        /// maps to true.
        /// </summary>
        YaClientData_Restriction.ClientProcessNameAccess ClientProcessNameAccess_Row_Get(DataGridViewCellCollection lo_Cell)
        {
            YaClientData_Restriction.ClientProcessNameAccess o = new YaClientData_Restriction.ClientProcessNameAccess();
            try
            {
                o.m_iID = Convert.ToInt64(lo_Cell[0].Value);
            }
            catch
            {
                o.m_iID = FBScannerLogServer.GEN_ID__Mem();
            }
            o.m_sClientProcessName = Convert.ToString(lo_Cell[1].Value);
            o.m_bAccess = (lo_Cell[3].Value.ToString() == this.tscbClientProcessNameAccessDefault.Items[1].ToString());
            return o;
        }

        

        /// <summary>
        /// buttonOk has DialogResult.OK, so the form closes with OK after this handler returns
        /// unless the handler sets DialogResult to None.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (this.m_oData == null)
                return;

            try
            {
                this.m_oData.sDBUser = this.tbUsername.Text;
                // Convert.ToInt32 rounds the decimal Value. With the controls' default of zero
                // decimal places, the value is already whole.
                this.m_oData.iMaxConnections = Convert.ToInt32(this.numConnections.Value);
                this.m_oData.iMaxCPUUsage = Convert.ToInt32(this.numCPUUsage.Value);
                // The default-access combos use the same mapping as the rows: true only when the
                // selected text equals item 1.
                this.m_oData.bDatabaseAccessDefault = (this.tscbxDatabaseAccessDefault.Text == this.tscbxDatabaseAccessDefault.Items[1].ToString());
                this.m_oData.bDatabaseCaseSensitivity = (this.tsbchbDabaseCaseSensititvity.CheckState == CheckState.Checked);

                this.m_oData.bClientProcessNameAccessDefault = (this.tscbClientProcessNameAccessDefault.Text == this.tscbClientProcessNameAccessDefault.Items[1].ToString());
                this.m_oData.bClientProcessNameAccessCaseSensitivity = (this.tsbchbClientProcessNameCaseSensititvity.CheckState == CheckState.Checked);
                

                // Each list is cleared and then refilled in grid row order. Afterwards the record
                // holds the new entries built from the cells, not the objects it held before.
                this.m_oData.loDatabaseAccess.Clear();
                foreach (DataGridViewRow dr in this.dgvDatabaseAccess.Rows)
                {
                    this.m_oData.loDatabaseAccess.Add(DatabaseAccess_Row_Get(dr.Cells));
                }

                this.m_oData.loIPAccess.Clear();
                foreach (DataGridViewRow dr in this.dgvIPAccess.Rows)
                {
                    this.m_oData.loIPAccess.Add(IPAccess_Row_Get(dr.Cells));
                }

                this.m_oData.loClientProcessNameAccess.Clear();
                foreach (DataGridViewRow dr in this.dgvClientProcessName.Rows)
                {
                    this.m_oData.loClientProcessNameAccess.Add(ClientProcessNameAccess_Row_Get(dr.Cells));
                }

            }
            catch (Exception oEx)
            {
                // A failure here is logged and the form stays open instead of closing as accepted,
                // so the caller never takes the partly rebuilt lists.
                MyError.ErrorLog("Error: " + oEx.ToString());
                this.DialogResult = DialogResult.None;
            }
        }


        /// <summary>
        /// A new database row starts as Deny and has a fresh ID. It exists only in the grid until
        /// OK copies it into the record.
        /// </summary>
        private void tsbDatabaseAccessAdd_Click(object sender, EventArgs e)
        {
            YaClientData_Restriction.DatabaseAccess o = new YaClientData_Restriction.DatabaseAccess();
            o.m_iID = FBScannerLogServer.GEN_ID__Mem();
            o.m_bAccess = false;
            dgvDatabaseAccess.Rows.Add(DatabaseAccess_Row_Get(o));
        }

        /// <summary>
        /// Uses the current row. When the grid is empty, CurrentRow is null, the access throws, and
        /// the catch only logs it, so nothing is removed.
        /// </summary>
        private void tsbDatabaseAccessDelete_Click(object sender, EventArgs e)
        {
            long iID = -1;
            try
            {
                int iRowIndex = dgvDatabaseAccess.CurrentRow.Index;
                iID = System.Convert.ToInt64(dgvDatabaseAccess.CurrentRow.Cells[0].Value);
                // The ID is read before the row is removed, because the row's cells are needed to
                // find the matching list entry.
                dgvDatabaseAccess.Rows.RemoveAt(iRowIndex);

                // Removes at most the first entry with that ID. A row added with New has no list
                // entry yet, so the loop ends without a match. The record changes right away, so a
                // removal stays even if the dialog is then cancelled.
                for (int i = 0; i < m_oData.loDatabaseAccess.Count; i++)
                {
                    YaClientData_Restriction.DatabaseAccess o = (YaClientData_Restriction.DatabaseAccess)m_oData.loDatabaseAccess[i];
                    if (o.m_iID == iID)
                    {
                        m_oData.loDatabaseAccess.RemoveAt(i);
                        break;
                    } // if (o.m_iID == iID)
                } // for (int i = 0; i < m_oData.loDatabaseAccess.Count; i++)
            }
            catch (Exception oEx)
            {
                MyError.ErrorLog("Error: " + oEx.ToString());
            }
        }

        /// <summary>
        /// A new IP row has an ID and empty start and end cells. The IP columns carry no
        /// validation, so any text typed there reaches the record on OK.
        /// </summary>
        private void tsbIPAccessNew_Click(object sender, EventArgs e)
        {
            YaClientData_Restriction.IPAccess o = new YaClientData_Restriction.IPAccess();
            o.m_iID = FBScannerLogServer.GEN_ID__Mem();
            dgvIPAccess.Rows.Add(IPAccess_Row_Get(o));
        }

        /// <summary>
        /// Works like the database Remove: it finds the current row's ID, removes the row, then
        /// removes the first IP entry with the same ID.
        /// </summary>
        private void tsbIPAccessDelete_Click(object sender, EventArgs e)
        {
            long iID = -1;
            try
            {
                int iRowIndex = dgvIPAccess.CurrentRow.Index;
                iID = System.Convert.ToInt64(dgvIPAccess.CurrentRow.Cells[0].Value);
                dgvIPAccess.Rows.RemoveAt(iRowIndex);

                for (int i = 0; i < m_oData.loIPAccess.Count; i++)
                {
                    YaClientData_Restriction.IPAccess o = (YaClientData_Restriction.IPAccess)m_oData.loIPAccess[i];
                    if (o.m_iID == iID)
                    {
                        m_oData.loIPAccess.RemoveAt(i);
                        break;
                    } // if (o.m_iID == iID)
                } // for (int i = 0; i < m_oData.loIPAccess.Count; i++)
            }
            catch (Exception oEx)
            {
                MyError.ErrorLog("Error: " + oEx.ToString());
            }
        }

        private void tsbClientProcessNameAdd_Click(object sender, EventArgs e)
        {
            YaClientData_Restriction.ClientProcessNameAccess o = new YaClientData_Restriction.ClientProcessNameAccess();
            o.m_iID = FBScannerLogServer.GEN_ID__Mem();
            // New client-process rows start as Allow, while new database rows start as Deny.
            o.m_bAccess = true;
            dgvClientProcessName.Rows.Add(ClientProcessNameAccess_Row_Get(o));
        }

        /// <summary>
        /// Same removal steps as the other two lists, applied to the client-process grid and its
        /// list.
        /// </summary>
        private void tsbClientProcessNameDelete_Click(object sender, EventArgs e)
        {
            long iID = -1;
            try
            {
                int iRowIndex = dgvClientProcessName.CurrentRow.Index;
                iID = System.Convert.ToInt64(dgvClientProcessName.CurrentRow.Cells[0].Value);
                dgvClientProcessName.Rows.RemoveAt(iRowIndex);

                for (int i = 0; i < m_oData.loClientProcessNameAccess.Count; i++)
                {
                    YaClientData_Restriction.ClientProcessNameAccess o = (YaClientData_Restriction.ClientProcessNameAccess)m_oData.loClientProcessNameAccess[i];
                    if (o.m_iID == iID)
                    {
                        m_oData.loClientProcessNameAccess.RemoveAt(i);
                        break;
                    } // if (o.m_iID == iID)
                } // for (int i = 0; i < m_oData.loClientProcessNameAccess.Count; i++)
            }
            catch (Exception oEx)
            {
                MyError.ErrorLog("Error: " + oEx.ToString());
            }
        }

        #region [ Windows Form Designer generated code ]

        // Remarks:
        //     Releases the unmanaged resources used by the System.Windows.Forms.Form and
        //     its child controls and optionally releases the managed resources.
        //
        // Parameters:
        //   disposing:
        //     true to release both managed and unmanaged resources; false to release only
        //     unmanaged resources.
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only when disposing is true. InitializeComponent
            // never assigns components, so this branch is skipped here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base call disposes the form and the child controls it contains, such as the
            // grids and tool strips.
            base.Dispose(disposing);
        }
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormRestriction));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            this.label1 = new System.Windows.Forms.Label();
            this.tbUsername = new System.Windows.Forms.TextBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageMain = new System.Windows.Forms.TabPage();
            this.label4 = new System.Windows.Forms.Label();
            this.numConnections = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.numCPUUsage = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.tabPageDatabase = new System.Windows.Forms.TabPage();
            this.tsDatabaseAccess = new System.Windows.Forms.ToolStrip();
            this.tsbDatabaseAccessAdd = new System.Windows.Forms.ToolStripButton();
            this.tsbDatabaseAccessDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbchbDabaseCaseSensititvity = new System.Windows.Forms.ToolStripButton();
            this.tscbxDatabaseAccessDefault = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.dgvDatabaseAccess = new System.Windows.Forms.DataGridView();
            this.ColumnDtabase_ID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnDatabase = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnButtonBrowse = new System.Windows.Forms.DataGridViewButtonColumn();
            this.ColumnAccess = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.tabPageIP = new System.Windows.Forms.TabPage();
            this.tsIPAccess = new System.Windows.Forms.ToolStrip();
            this.tsbIPAccessNew = new System.Windows.Forms.ToolStripButton();
            this.tsbIPAccessDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.dgvIPAccess = new System.Windows.Forms.DataGridView();
            this.ColumnIP_ID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnIPStart = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnIPEnd = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tabPageClientProcessName = new System.Windows.Forms.TabPage();
            this.dgvClientProcessName = new System.Windows.Forms.DataGridView();
            this.columnClientProcess_ID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnClientProcess_Name = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnClientProcess_Browse = new System.Windows.Forms.DataGridViewButtonColumn();
            this.columnClientProcess_Access = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.tsClientProcessName = new System.Windows.Forms.ToolStrip();
            this.tsbClientProcessNameAdd = new System.Windows.Forms.ToolStripButton();
            this.tsbClientProcessNameDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbchbClientProcessNameCaseSensititvity = new System.Windows.Forms.ToolStripButton();
            this.tscbClientProcessNameAccessDefault = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabPageMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numConnections)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCPUUsage)).BeginInit();
            this.tabPageDatabase.SuspendLayout();
            this.tsDatabaseAccess.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDatabaseAccess)).BeginInit();
            this.tabPageIP.SuspendLayout();
            this.tsIPAccess.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvIPAccess)).BeginInit();
            this.tabPageClientProcessName.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvClientProcessName)).BeginInit();
            this.tsClientProcessName.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(51, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Username";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbUsername
            // 
            this.tbUsername.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbUsername.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbUsername.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.tbUsername.Location = new System.Drawing.Point(112, 8);
            this.tbUsername.Name = "tbUsername";
            this.tbUsername.Size = new System.Drawing.Size(306, 20);
            this.tbUsername.TabIndex = 1;
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabControl1.Controls.Add(this.tabPageMain);
            this.tabControl1.Controls.Add(this.tabPageDatabase);
            this.tabControl1.Controls.Add(this.tabPageIP);
            this.tabControl1.Controls.Add(this.tabPageClientProcessName);
            this.tabControl1.Location = new System.Drawing.Point(-2, 39);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(535, 209);
            this.tabControl1.TabIndex = 5;
            // 
            // tabPageMain
            // 
            this.tabPageMain.Controls.Add(this.label4);
            this.tabPageMain.Controls.Add(this.numConnections);
            this.tabPageMain.Controls.Add(this.label5);
            this.tabPageMain.Controls.Add(this.label3);
            this.tabPageMain.Controls.Add(this.numCPUUsage);
            this.tabPageMain.Controls.Add(this.label2);
            this.tabPageMain.Location = new System.Drawing.Point(4, 25);
            this.tabPageMain.Name = "tabPageMain";
            this.tabPageMain.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageMain.Size = new System.Drawing.Size(527, 180);
            this.tabPageMain.TabIndex = 0;
            this.tabPageMain.Text = "Main";
            this.tabPageMain.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(170, 11);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(88, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "(zero for no limits)";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // numConnections
            // 
            this.numConnections.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numConnections.Location = new System.Drawing.Point(109, 9);
            this.numConnections.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numConnections.Name = "numConnections";
            this.numConnections.Size = new System.Drawing.Size(55, 20);
            this.numConnections.TabIndex = 9;
            this.numConnections.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(20, 11);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(88, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "Max connections";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(170, 41);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(306, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "% (zero for no limits, 100% for one core, 200% for two core, etc.)";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // numCPUUsage
            // 
            this.numCPUUsage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.numCPUUsage.Enabled = false;
            this.numCPUUsage.Location = new System.Drawing.Point(109, 39);
            this.numCPUUsage.Maximum = new decimal(new int[] {
            2000,
            0,
            0,
            0});
            this.numCPUUsage.Name = "numCPUUsage";
            this.numCPUUsage.Size = new System.Drawing.Size(55, 20);
            this.numCPUUsage.TabIndex = 6;
            this.numCPUUsage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(22, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(86, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Max CPU Usage";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tabPageDatabase
            // 
            this.tabPageDatabase.Controls.Add(this.tsDatabaseAccess);
            this.tabPageDatabase.Controls.Add(this.dgvDatabaseAccess);
            this.tabPageDatabase.Location = new System.Drawing.Point(4, 25);
            this.tabPageDatabase.Name = "tabPageDatabase";
            this.tabPageDatabase.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDatabase.Size = new System.Drawing.Size(527, 180);
            this.tabPageDatabase.TabIndex = 1;
            this.tabPageDatabase.Text = "Database";
            this.tabPageDatabase.UseVisualStyleBackColor = true;
            // 
            // tsDatabaseAccess
            // 
            this.tsDatabaseAccess.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbDatabaseAccessAdd,
            this.tsbDatabaseAccessDelete,
            this.toolStripSeparator1,
            this.tsbchbDabaseCaseSensititvity,
            this.tscbxDatabaseAccessDefault,
            this.toolStripLabel1});
            this.tsDatabaseAccess.Location = new System.Drawing.Point(3, 3);
            this.tsDatabaseAccess.Name = "tsDatabaseAccess";
            this.tsDatabaseAccess.Size = new System.Drawing.Size(521, 25);
            this.tsDatabaseAccess.TabIndex = 4;
            this.tsDatabaseAccess.Text = "New";
            // 
            // tsbDatabaseAccessAdd
            // 
            this.tsbDatabaseAccessAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbDatabaseAccessAdd.Image = global::FBScannerPublic.Properties.Resources.Icons_New;
            this.tsbDatabaseAccessAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDatabaseAccessAdd.Name = "tsbDatabaseAccessAdd";
            this.tsbDatabaseAccessAdd.Size = new System.Drawing.Size(23, 22);
            this.tsbDatabaseAccessAdd.Text = "New";
            this.tsbDatabaseAccessAdd.Click += new System.EventHandler(this.tsbDatabaseAccessAdd_Click);
            // 
            // tsbDatabaseAccessDelete
            // 
            this.tsbDatabaseAccessDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbDatabaseAccessDelete.Image = global::FBScannerPublic.Properties.Resources.Icons_Delete;
            this.tsbDatabaseAccessDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDatabaseAccessDelete.Name = "tsbDatabaseAccessDelete";
            this.tsbDatabaseAccessDelete.Size = new System.Drawing.Size(23, 22);
            this.tsbDatabaseAccessDelete.Text = "Remove";
            this.tsbDatabaseAccessDelete.Click += new System.EventHandler(this.tsbDatabaseAccessDelete_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbchbDabaseCaseSensititvity
            // 
            this.tsbchbDabaseCaseSensititvity.CheckOnClick = true;
            this.tsbchbDabaseCaseSensititvity.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbchbDabaseCaseSensititvity.Image = ((System.Drawing.Image)(resources.GetObject("tsbchbDabaseCaseSensititvity.Image")));
            this.tsbchbDabaseCaseSensititvity.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbchbDabaseCaseSensititvity.Name = "tsbchbDabaseCaseSensititvity";
            this.tsbchbDabaseCaseSensititvity.Size = new System.Drawing.Size(80, 22);
            this.tsbchbDabaseCaseSensititvity.Text = "Case sensitive";
            // 
            // tscbxDatabaseAccessDefault
            // 
            this.tscbxDatabaseAccessDefault.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tscbxDatabaseAccessDefault.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tscbxDatabaseAccessDefault.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.tscbxDatabaseAccessDefault.Items.AddRange(new object[] {
            "Deny",
            "Allow"});
            this.tscbxDatabaseAccessDefault.Name = "tscbxDatabaseAccessDefault";
            this.tscbxDatabaseAccessDefault.Size = new System.Drawing.Size(80, 25);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(77, 22);
            this.toolStripLabel1.Text = "Default access";
            this.toolStripLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // dgvDatabaseAccess
            // 
            this.dgvDatabaseAccess.AllowUserToAddRows = false;
            this.dgvDatabaseAccess.AllowUserToDeleteRows = false;
            this.dgvDatabaseAccess.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDatabaseAccess.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnDtabase_ID,
            this.ColumnDatabase,
            this.ColumnButtonBrowse,
            this.ColumnAccess});
            this.dgvDatabaseAccess.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.dgvDatabaseAccess.Location = new System.Drawing.Point(3, 31);
            this.dgvDatabaseAccess.Name = "dgvDatabaseAccess";
            this.dgvDatabaseAccess.Size = new System.Drawing.Size(521, 146);
            this.dgvDatabaseAccess.TabIndex = 0;
            // 
            // ColumnDtabase_ID
            // 
            this.ColumnDtabase_ID.HeaderText = "ID";
            this.ColumnDtabase_ID.Name = "ColumnDtabase_ID";
            this.ColumnDtabase_ID.Visible = false;
            // 
            // ColumnDatabase
            // 
            this.ColumnDatabase.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ColumnDatabase.FillWeight = 300F;
            this.ColumnDatabase.HeaderText = "Database";
            this.ColumnDatabase.Name = "ColumnDatabase";
            this.ColumnDatabase.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // ColumnButtonBrowse
            // 
            this.ColumnButtonBrowse.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.Silver;
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.Black;
            this.ColumnButtonBrowse.DefaultCellStyle = dataGridViewCellStyle1;
            this.ColumnButtonBrowse.FillWeight = 30F;
            this.ColumnButtonBrowse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ColumnButtonBrowse.HeaderText = "";
            this.ColumnButtonBrowse.Name = "ColumnButtonBrowse";
            this.ColumnButtonBrowse.Text = "...";
            this.ColumnButtonBrowse.ToolTipText = "browse";
            this.ColumnButtonBrowse.UseColumnTextForButtonValue = true;
            this.ColumnButtonBrowse.Visible = false;
            this.ColumnButtonBrowse.Width = 30;
            // 
            // ColumnAccess
            // 
            this.ColumnAccess.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.ColumnAccess.FillWeight = 80F;
            this.ColumnAccess.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ColumnAccess.HeaderText = "Access";
            this.ColumnAccess.Items.AddRange(new object[] {
            "Deny",
            "Allow"});
            this.ColumnAccess.Name = "ColumnAccess";
            this.ColumnAccess.Width = 80;
            // 
            // tabPageIP
            // 
            this.tabPageIP.Controls.Add(this.tsIPAccess);
            this.tabPageIP.Controls.Add(this.dgvIPAccess);
            this.tabPageIP.Location = new System.Drawing.Point(4, 25);
            this.tabPageIP.Name = "tabPageIP";
            this.tabPageIP.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageIP.Size = new System.Drawing.Size(527, 180);
            this.tabPageIP.TabIndex = 2;
            this.tabPageIP.Text = "IP access";
            this.tabPageIP.UseVisualStyleBackColor = true;
            // 
            // tsIPAccess
            // 
            this.tsIPAccess.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbIPAccessNew,
            this.tsbIPAccessDelete,
            this.toolStripLabel2});
            this.tsIPAccess.Location = new System.Drawing.Point(3, 3);
            this.tsIPAccess.Name = "tsIPAccess";
            this.tsIPAccess.Size = new System.Drawing.Size(521, 25);
            this.tsIPAccess.TabIndex = 2;
            this.tsIPAccess.Text = "toolStrip1";
            // 
            // tsbIPAccessNew
            // 
            this.tsbIPAccessNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbIPAccessNew.Image = global::FBScannerPublic.Properties.Resources.Icons_New;
            this.tsbIPAccessNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbIPAccessNew.Name = "tsbIPAccessNew";
            this.tsbIPAccessNew.Size = new System.Drawing.Size(23, 22);
            this.tsbIPAccessNew.Text = "New";
            this.tsbIPAccessNew.Click += new System.EventHandler(this.tsbIPAccessNew_Click);
            // 
            // tsbIPAccessDelete
            // 
            this.tsbIPAccessDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbIPAccessDelete.Image = global::FBScannerPublic.Properties.Resources.Icons_Delete;
            this.tsbIPAccessDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbIPAccessDelete.Name = "tsbIPAccessDelete";
            this.tsbIPAccessDelete.Size = new System.Drawing.Size(23, 22);
            this.tsbIPAccessDelete.Text = "Remove";
            this.tsbIPAccessDelete.Click += new System.EventHandler(this.tsbIPAccessDelete_Click);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel2.Enabled = false;
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(165, 22);
            this.toolStripLabel2.Text = "Clear list for no IP Access control";
            this.toolStripLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // dgvIPAccess
            // 
            this.dgvIPAccess.AllowUserToAddRows = false;
            this.dgvIPAccess.AllowUserToDeleteRows = false;
            this.dgvIPAccess.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvIPAccess.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvIPAccess.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnIP_ID,
            this.ColumnIPStart,
            this.ColumnIPEnd});
            this.dgvIPAccess.Location = new System.Drawing.Point(3, 31);
            this.dgvIPAccess.Name = "dgvIPAccess";
            this.dgvIPAccess.Size = new System.Drawing.Size(521, 146);
            this.dgvIPAccess.TabIndex = 0;
            // 
            // ColumnIP_ID
            // 
            this.ColumnIP_ID.HeaderText = "ID";
            this.ColumnIP_ID.Name = "ColumnIP_ID";
            this.ColumnIP_ID.Visible = false;
            // 
            // ColumnIPStart
            // 
            dataGridViewCellStyle2.Format = "000.000.000.000";
            dataGridViewCellStyle2.NullValue = null;
            this.ColumnIPStart.DefaultCellStyle = dataGridViewCellStyle2;
            this.ColumnIPStart.FillWeight = 150F;
            this.ColumnIPStart.HeaderText = "from TCP/IP";
            this.ColumnIPStart.Name = "ColumnIPStart";
            this.ColumnIPStart.Width = 150;
            // 
            // ColumnIPEnd
            // 
            dataGridViewCellStyle3.Format = "000.000.000.000";
            this.ColumnIPEnd.DefaultCellStyle = dataGridViewCellStyle3;
            this.ColumnIPEnd.FillWeight = 150F;
            this.ColumnIPEnd.HeaderText = "to TCP/IP";
            this.ColumnIPEnd.Name = "ColumnIPEnd";
            this.ColumnIPEnd.Width = 150;
            // 
            // tabPageClientProcessName
            // 
            this.tabPageClientProcessName.Controls.Add(this.dgvClientProcessName);
            this.tabPageClientProcessName.Controls.Add(this.tsClientProcessName);
            this.tabPageClientProcessName.Location = new System.Drawing.Point(4, 25);
            this.tabPageClientProcessName.Name = "tabPageClientProcessName";
            this.tabPageClientProcessName.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageClientProcessName.Size = new System.Drawing.Size(527, 180);
            this.tabPageClientProcessName.TabIndex = 3;
            this.tabPageClientProcessName.Text = "Client process name";
            this.tabPageClientProcessName.UseVisualStyleBackColor = true;
            // 
            // dgvClientProcessName
            // 
            this.dgvClientProcessName.AllowUserToAddRows = false;
            this.dgvClientProcessName.AllowUserToDeleteRows = false;
            this.dgvClientProcessName.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvClientProcessName.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnClientProcess_ID,
            this.columnClientProcess_Name,
            this.columnClientProcess_Browse,
            this.columnClientProcess_Access});
            this.dgvClientProcessName.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.dgvClientProcessName.Location = new System.Drawing.Point(3, 31);
            this.dgvClientProcessName.Name = "dgvClientProcessName";
            this.dgvClientProcessName.Size = new System.Drawing.Size(521, 146);
            this.dgvClientProcessName.TabIndex = 6;
            // 
            // columnClientProcess_ID
            // 
            this.columnClientProcess_ID.HeaderText = "ID";
            this.columnClientProcess_ID.Name = "columnClientProcess_ID";
            this.columnClientProcess_ID.Visible = false;
            // 
            // columnClientProcess_Name
            // 
            this.columnClientProcess_Name.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.columnClientProcess_Name.FillWeight = 300F;
            this.columnClientProcess_Name.HeaderText = "Client process name";
            this.columnClientProcess_Name.Name = "columnClientProcess_Name";
            this.columnClientProcess_Name.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // columnClientProcess_Browse
            // 
            this.columnClientProcess_Browse.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle4.BackColor = System.Drawing.Color.Silver;
            dataGridViewCellStyle4.ForeColor = System.Drawing.Color.Black;
            this.columnClientProcess_Browse.DefaultCellStyle = dataGridViewCellStyle4;
            this.columnClientProcess_Browse.FillWeight = 30F;
            this.columnClientProcess_Browse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.columnClientProcess_Browse.HeaderText = "";
            this.columnClientProcess_Browse.Name = "columnClientProcess_Browse";
            this.columnClientProcess_Browse.Text = "...";
            this.columnClientProcess_Browse.ToolTipText = "browse";
            this.columnClientProcess_Browse.UseColumnTextForButtonValue = true;
            this.columnClientProcess_Browse.Visible = false;
            this.columnClientProcess_Browse.Width = 30;
            // 
            // columnClientProcess_Access
            // 
            this.columnClientProcess_Access.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.columnClientProcess_Access.FillWeight = 80F;
            this.columnClientProcess_Access.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.columnClientProcess_Access.HeaderText = "Access";
            this.columnClientProcess_Access.Items.AddRange(new object[] {
            "Deny",
            "Allow"});
            this.columnClientProcess_Access.Name = "columnClientProcess_Access";
            this.columnClientProcess_Access.Width = 80;
            // 
            // tsClientProcessName
            // 
            this.tsClientProcessName.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbClientProcessNameAdd,
            this.tsbClientProcessNameDelete,
            this.toolStripSeparator2,
            this.tsbchbClientProcessNameCaseSensititvity,
            this.tscbClientProcessNameAccessDefault,
            this.toolStripLabel3});
            this.tsClientProcessName.Location = new System.Drawing.Point(3, 3);
            this.tsClientProcessName.Name = "tsClientProcessName";
            this.tsClientProcessName.Size = new System.Drawing.Size(521, 25);
            this.tsClientProcessName.TabIndex = 5;
            this.tsClientProcessName.Text = "New";
            // 
            // tsbClientProcessNameAdd
            // 
            this.tsbClientProcessNameAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbClientProcessNameAdd.Image = global::FBScannerPublic.Properties.Resources.Icons_New;
            this.tsbClientProcessNameAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClientProcessNameAdd.Name = "tsbClientProcessNameAdd";
            this.tsbClientProcessNameAdd.Size = new System.Drawing.Size(23, 22);
            this.tsbClientProcessNameAdd.Text = "New";
            this.tsbClientProcessNameAdd.Click += new System.EventHandler(this.tsbClientProcessNameAdd_Click);
            // 
            // tsbClientProcessNameDelete
            // 
            this.tsbClientProcessNameDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbClientProcessNameDelete.Image = global::FBScannerPublic.Properties.Resources.Icons_Delete;
            this.tsbClientProcessNameDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClientProcessNameDelete.Name = "tsbClientProcessNameDelete";
            this.tsbClientProcessNameDelete.Size = new System.Drawing.Size(23, 22);
            this.tsbClientProcessNameDelete.Text = "Remove";
            this.tsbClientProcessNameDelete.Click += new System.EventHandler(this.tsbClientProcessNameDelete_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbchbClientProcessNameCaseSensititvity
            // 
            this.tsbchbClientProcessNameCaseSensititvity.CheckOnClick = true;
            this.tsbchbClientProcessNameCaseSensititvity.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbchbClientProcessNameCaseSensititvity.Image = ((System.Drawing.Image)(resources.GetObject("tsbchbClientProcessNameCaseSensititvity.Image")));
            this.tsbchbClientProcessNameCaseSensititvity.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbchbClientProcessNameCaseSensititvity.Name = "tsbchbClientProcessNameCaseSensititvity";
            this.tsbchbClientProcessNameCaseSensititvity.Size = new System.Drawing.Size(80, 22);
            this.tsbchbClientProcessNameCaseSensititvity.Text = "Case sensitive";
            // 
            // tscbClientProcessNameAccessDefault
            // 
            this.tscbClientProcessNameAccessDefault.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tscbClientProcessNameAccessDefault.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tscbClientProcessNameAccessDefault.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.tscbClientProcessNameAccessDefault.Items.AddRange(new object[] {
            "Deny",
            "Allow"});
            this.tscbClientProcessNameAccessDefault.Name = "tscbClientProcessNameAccessDefault";
            this.tscbClientProcessNameAccessDefault.Size = new System.Drawing.Size(80, 25);
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(77, 22);
            this.toolStripLabel3.Text = "Default access";
            this.toolStripLabel3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // buttonOk
            // 
            this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonOk.Location = new System.Drawing.Point(152, 256);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 6;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCancel.Location = new System.Drawing.Point(304, 256);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 7;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // FormRestriction
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(531, 291);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.tbUsername);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(539, 318);
            this.Name = "FormRestriction";
            this.Text = "Restriction";
            this.Load += new System.EventHandler(this.FormRestriction_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPageMain.ResumeLayout(false);
            this.tabPageMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numConnections)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCPUUsage)).EndInit();
            this.tabPageDatabase.ResumeLayout(false);
            this.tabPageDatabase.PerformLayout();
            this.tsDatabaseAccess.ResumeLayout(false);
            this.tsDatabaseAccess.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDatabaseAccess)).EndInit();
            this.tabPageIP.ResumeLayout(false);
            this.tabPageIP.PerformLayout();
            this.tsIPAccess.ResumeLayout(false);
            this.tsIPAccess.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvIPAccess)).EndInit();
            this.tabPageClientProcessName.ResumeLayout(false);
            this.tabPageClientProcessName.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvClientProcessName)).EndInit();
            this.tsClientProcessName.ResumeLayout(false);
            this.tsClientProcessName.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
