/*
 * Shows and edits a server's option lists and settings in a tabbed dialog. On opening it sends
 * every GET_BEGIN command and on closing every GET_TAIL command. In between, LoadGridFrom receives
 * snapshot records, stores list items in m_dData by ID, mirrors them in the grids, and keeps the
 * latest query-replacement and log settings objects. Toolbar, double-click and button handlers
 * send SET or DEL commands through FormMonitor.SendCommand and never touch the grids, so rows
 * change only through LoadGridFrom. The Server page instead writes straight into the monitor
 * client's fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using FBScannerPublic;

namespace FBScannerViewer
{
	/// <summary>
	/// The server's settings: subnets, auto-priority rules, restrictions, query replacements, log
	/// settings, monitored files and two values of its configuration. While the dialog is open the
	/// server sends the lists with each snapshot (LoadGridFrom); every change goes to the server at
	/// once with its command.
	/// </summary>
	public class FormOptions : Form
	{
		/// <summary>
		/// Codes passed to FormMonitor.SendCommand: each of the four lists has GET_BEGIN, GET_TAIL,
		/// SET and DEL, the two settings groups have no DEL, and the log page has two extra
		/// actions.
		/// </summary>
		private enum OPTIONS_COMMAND
		{
			SUBNETS_GET_BEGIN = 4177, SUBNETS_GET_TAIL = 4178, SUBNETS_SET = 4179, SUBNETS_DEL = 4180,
			ADDITIONAL_MONITORED_FILES = 4185,
			AUTOPRIORITY_GET_BEGIN = 4192, AUTOPRIORITY_GET_TAIL = 4195, AUTOPRIORITY_SET = 256, AUTOPRIORITY_DEL = 257,
			RESTRICTIONS_GET_BEGIN = 4196, RESTRICTIONS_GET_TAIL = 4201, RESTRICTIONS_SET = 4224, RESTRICTIONS_DEL = 4225,
			QUERYREPLACEMENTS_GET_BEGIN = 4208, QUERYREPLACEMENTS_GET_TAIL = 4211, QUERYREPLACEMENTS_SET = 4226, QUERYREPLACEMENTS_DEL = 4227,
			QUERYREPLACEMENTSETTINGS_GET_BEGIN = 4212, QUERYREPLACEMENTSETTINGS_GET_TAIL = 4213, QUERYREPLACEMENTSETTINGS_SET = 4228,
			LOGSETTINGS_GET_BEGIN = 4214, LOGSETTINGS_GET_TAIL = 4215, LOGSETTINGS_SET = 4229,
			LOGSETTINGS_CREATEDB = 4231, LOGSETTINGS_TESTCONNECTION = 4232
		}

		/// <summary>
		/// Sent one by one when the dialog opens; aeGetTail holds the matching tail codes in the
		/// same order and is sent from FormClosed.
		/// </summary>
		private static readonly OPTIONS_COMMAND[] aeGetBegin = { OPTIONS_COMMAND.SUBNETS_GET_BEGIN, OPTIONS_COMMAND.AUTOPRIORITY_GET_BEGIN, OPTIONS_COMMAND.RESTRICTIONS_GET_BEGIN,
			OPTIONS_COMMAND.QUERYREPLACEMENTS_GET_BEGIN, OPTIONS_COMMAND.QUERYREPLACEMENTSETTINGS_GET_BEGIN, OPTIONS_COMMAND.LOGSETTINGS_GET_BEGIN };
		private static readonly OPTIONS_COMMAND[] aeGetTail = { OPTIONS_COMMAND.SUBNETS_GET_TAIL, OPTIONS_COMMAND.AUTOPRIORITY_GET_TAIL, OPTIONS_COMMAND.RESTRICTIONS_GET_TAIL,
			OPTIONS_COMMAND.QUERYREPLACEMENTS_GET_TAIL, OPTIONS_COMMAND.QUERYREPLACEMENTSETTINGS_GET_TAIL, OPTIONS_COMMAND.LOGSETTINGS_GET_TAIL };

		private FormMonitor m_oFormMonitor;
		/// <summary>
		/// Snapshot items keyed by iID, shared by all four list grids; Current looks the selected
		/// row up here, so an item can be edited only after a snapshot stored it, and Row drops it
		/// on action 3.
		/// </summary>
		private Dictionary<long, YaClientDataObj> m_dData = new Dictionary<long, YaClientDataObj>();
		private TabControl tabControl = new TabControl { Dock = DockStyle.Fill };
		private DataGridView dataGridViewSubnets, dataGridViewAutoPriority, dataGridViewRestrictions, dataGridViewQueryReplacements, dataGridViewFiles;
		private CheckBox checkBoxQueryReplacement = new CheckBox { Text = "Replace queries", AutoSize = true };
		/// <summary>
		/// Latest settings objects from snapshots; null until the first one arrives, and while null
		/// the matching Save method does nothing.
		/// </summary>
		private YaClientData_QueryReplacementSettings m_oQueryReplacementSettings;
		private YaClientData_LogSettings m_oLogSettings;
		private ComboBox comboBoxLogType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
		private TextBox textBoxLogsFilePath = new TextBox { Width = 500 };
		private TextBox textBoxNativeConnection = new TextBox { Width = 500 };
		private TextBox textBoxMessages = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Width = 500, Height = 120 };
		private CheckBox checkBoxExtractPlans = new CheckBox { Text = "Extract plans of new connections", AutoSize = true };
		/// <summary>
		/// Capped at 1000000; the constructor clamps the client's timeout into 0..Maximum before
		/// showing it.
		/// </summary>
		private NumericUpDown numericUpDownRefreshTime = new NumericUpDown { Maximum = 1000000 };

		public FormOptions(FormMonitor o_FormMonitor)
		{
			m_oFormMonitor = o_FormMonitor;
			Text = "Options";
			Size = new System.Drawing.Size(780, 460);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;

			// Page order matters: the query-replacement page must be the fourth one added, because
			// TabPages[3] below receives the checkbox.
			dataGridViewSubnets = AddListPage("Subnets", new[] { "Mask", "Name" }, Subnet_Edit, (int)OPTIONS_COMMAND.SUBNETS_DEL);
			dataGridViewAutoPriority = AddListPage("Auto priority", new[] { "Type", "Value", "Priority" }, AutoPriority_Edit, (int)OPTIONS_COMMAND.AUTOPRIORITY_DEL);
			dataGridViewRestrictions = AddListPage("Restrictions", new[] { "User", "Max. connections", "Max. CPU usage" }, Restriction_Edit, (int)OPTIONS_COMMAND.RESTRICTIONS_DEL);
			dataGridViewQueryReplacements = AddListPage("Query replacements", new[] { "Original query", "Replaced by" }, QueryReplacement_Edit, (int)OPTIONS_COMMAND.QUERYREPLACEMENTS_DEL);
			checkBoxQueryReplacement.Dock = DockStyle.Bottom;
			// Click rather than CheckedChanged, so setting Checked from a snapshot in LoadGridFrom
			// sends nothing back.
			checkBoxQueryReplacement.Click += (o_, e_) => QueryReplacementSettings_Save();
			// Added after the grid and toolbar, so it is docked first and takes the bottom edge
			// before the grid fills what remains.
			tabControl.TabPages[3].Controls.Add(checkBoxQueryReplacement);

			// LogSettings_Save stores SelectedIndex as iLogType, and LoadGridFrom selects by it,
			// so each entry's position is its type number.
			comboBoxLogType.Items.AddRange(new object[] { "Disabled", "File", "OLE DB", "ODBC", "Native" });
			AddPage("Log", new Control[] { new Label { Text = "Log type", AutoSize = true }, comboBoxLogType,
				new Label { Text = "Log files folder", AutoSize = true }, textBoxLogsFilePath,
				new Label { Text = "Native connection string (database, user, password)", AutoSize = true }, textBoxNativeConnection,
				Button("Save", (o_, e_) => LogSettings_Save()), Button("Create database", (o_, e_) => LogSettings_Send((int)OPTIONS_COMMAND.LOGSETTINGS_CREATEDB)),
				Button("Test connection", (o_, e_) => LogSettings_Send((int)OPTIONS_COMMAND.LOGSETTINGS_TESTCONNECTION)), textBoxMessages });

			// This grid sits on a flow page, not a list page, so it has no toolbar and AddPage
			// gives it a fixed size; Get files asks with ID 0.
			dataGridViewFiles = Grid(new[] { "Type", "Name", "Value" });
			AddPage("Monitored files", new Control[] { Button("Get files", (o_, e_) => m_oFormMonitor.SendCommand((int)OPTIONS_COMMAND.ADDITIONAL_MONITORED_FILES, 0)), dataGridViewFiles });

			// When the monitor has no client, the Server page keeps the controls' defaults and
			// Apply does nothing.
			ViewerManagerInstant o_VM = m_oFormMonitor.oMonitorClient;
			if (o_VM != null)
			{
				// Bit 0 of the default client flags mirrors the checkbox.
				checkBoxExtractPlans.Checked = (o_VM.iClientFlagsDefault & 1) != 0;
				// Clamped because assigning a Value outside Minimum..Maximum throws; for example,
				// -5 shows 0 and 2000000 shows 1000000.
				numericUpDownRefreshTime.Value = Math.Min(Math.Max(o_VM.iClientTimeout, 0), numericUpDownRefreshTime.Maximum);
			}
			AddPage("Server", new Control[] { checkBoxExtractPlans, new Label { Text = "Performance refresh time", AutoSize = true }, numericUpDownRefreshTime,
				Button("Apply", (o_, e_) => Server_Apply()) });
			Controls.Add(tabControl);

			// Asks for every list and setting; the answers arrive later through LoadGridFrom, so
			// the grids start empty.
			foreach (OPTIONS_COMMAND e_Command in aeGetBegin)
				m_oFormMonitor.SendCommand((int)e_Command, 0);
			// Closing sends each tail command once, in the same order as the begin commands.
			FormClosed += (o_, e_) => { foreach (OPTIONS_COMMAND e_Command in aeGetTail) m_oFormMonitor.SendCommand((int)e_Command, 0); };
		}

		#region Layout

		/// <summary>
		/// Named like the type, so inside this class Button(...) calls this helper, while new
		/// Button builds the control.
		/// </summary>
		private static Button Button(string s_Text, EventHandler d_Click)
		{
			Button o_ = new Button { Text = s_Text, AutoSize = true };
			o_.Click += d_Click;
			return o_;
		}

		private static DataGridView Grid(string[] as_Columns)
		{
			// Read-only, whole-row selection and no new-row line, so items change only through the
			// dialogs and commands.
			DataGridView o_ = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
			// Hidden column 0 holds the item's iID; Current and Row read it back to find the item.
			o_.Columns.Add("ID", "ID");
			o_.Columns[0].Visible = false;
			foreach (string s_ in as_Columns)
				o_.Columns.Add(s_, s_);
			// The ID column shifts every index by one, so index as_Columns.Length is the last
			// visible column; with { "Mask", "Name" } it is column 2, Name, that stretches.
			o_.Columns[as_Columns.Length].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			return o_;
		}

		private void AddPage(string s_Title, Control[] ao_Controls)
		{
			// Stacks the controls top to bottom without wrapping and scrolls when they overflow
			// the page.
			FlowLayoutPanel o_Panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
			foreach (Control o_ in ao_Controls)
			{
				// Grids get a fixed 740 by 300 size; other controls keep their own size.
				if (o_ is DataGridView)
					o_.Size = new System.Drawing.Size(740, 300);
				o_Panel.Controls.Add(o_);
			}
			TabPage o_Page = new TabPage(s_Title);
			o_Page.Controls.Add(o_Panel);
			tabControl.TabPages.Add(o_Page);
		}

		/// <summary>A list with New, Edit and Delete; d_Edit gets null for a new item.</summary>
		private DataGridView AddListPage(string s_Title, string[] as_Columns, Action<YaClientDataObj> d_Edit, int i_DelCommand)
		{
			DataGridView o_Grid = Grid(as_Columns);
			ToolStrip o_Tools = new ToolStrip();
			// New passes null, and each edit method then builds an empty item.
			o_Tools.Items.Add(new ToolStripButton("New", Properties.Resources.Subnet_Icons_New, (o_, e_) => d_Edit(null)));
			o_Tools.Items.Add(new ToolStripButton("Edit", Properties.Resources.Subnet_Icons_Edit, (o_, e_) => { YaClientDataObj o_CD = Current(o_Grid); if (o_CD != null) d_Edit(o_CD); }));
			// Delete only sends the command with the item's ID; the row stays until a snapshot
			// brings that ID with action 3 and Row removes it.
			o_Tools.Items.Add(new ToolStripButton("Delete", Properties.Resources.Subnet_Icons_Delete, (o_, e_) => { YaClientDataObj o_CD = Current(o_Grid); if (o_CD != null) m_oFormMonitor.SendCommand(i_DelCommand, o_CD.iID); }));
			o_Grid.CellDoubleClick += (o_, e_) => { YaClientDataObj o_CD = Current(o_Grid); if (o_CD != null) d_Edit(o_CD); };
			TabPage o_Page = new TabPage(s_Title);
			o_Page.Controls.Add(o_Grid);
			// The toolbar is added after the grid, so it docks to the top first and the grid fills
			// the rest.
			o_Page.Controls.Add(o_Tools);
			tabControl.TabPages.Add(o_Page);
			return o_Grid;
		}

		/// <summary>
		/// Returns null when no row is current or when its ID has no item in m_dData; every caller
		/// then does nothing.
		/// </summary>
		private YaClientDataObj Current(DataGridView o_Grid)
		{
			YaClientDataObj o_CD = null;
			if (o_Grid.CurrentRow != null)
				m_dData.TryGetValue(Convert.ToInt64(o_Grid.CurrentRow.Cells[0].Value), out o_CD);
			return o_CD;
		}

		/// <summary>
		/// Asks for the values of one item. A string gives a text box, a string[] a list whose first
		/// element is the current choice. Returns the texts, or null when cancelled.
		/// </summary>
		private string[] Ask(string s_Title, string[] as_Labels, object[] ao_Values)
		{
			// Height grows by 50 per field, so two fields give a 520 by 200 window.
			using (Form o_Form = new Form { Text = s_Title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, Size = new System.Drawing.Size(520, 100 + 50 * as_Labels.Length) })
			{
				FlowLayoutPanel o_Panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
				Control[] ao_Inputs = new Control[as_Labels.Length];
				for (int i = 0; i < as_Labels.Length; i++)
				{
					// A string[] value makes a drop-down; any other value is cast to string for a
					// text box, so it must be a string or null.
					string[] as_Choice = ao_Values[i] as string[];
					if (as_Choice == null)
						ao_Inputs[i] = new TextBox { Text = (string)ao_Values[i], Width = 480 };
					else
					{
						ComboBox o_Combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
						// Entries come from index 1 on; element 0 only names the entry to select,
						// which is why AutoPriority_Edit puts the current title before the full
						// list.
						for (int j = 1; j < as_Choice.Length; j++)
							o_Combo.Items.Add(as_Choice[j]);
						o_Combo.SelectedItem = as_Choice[0];
						ao_Inputs[i] = o_Combo;
					}
					o_Panel.Controls.Add(new Label { Text = as_Labels[i], AutoSize = true });
					o_Panel.Controls.Add(ao_Inputs[i]);
				}
				// There is no Cancel button: closing the window returns Cancel, and Ask gives
				// null.
				Button o_Ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
				o_Panel.Controls.Add(o_Ok);
				o_Form.Controls.Add(o_Panel);
				o_Form.AcceptButton = o_Ok;
				if (o_Form.ShowDialog(this) != DialogResult.OK)
					return null;
				// A drop-down's Text is its selected entry, so every result is a string, in the
				// order of as_Labels.
				return Array.ConvertAll(ao_Inputs, o_ => o_.Text);
			}
		}

		#endregion

		#region Edits

		private void Subnet_Edit(YaClientDataObj o_CD)
		{
			YaClientData o_ = (YaClientData)o_CD;
			// A new subnet shows empty fields; the mask is kept in sCursorName and the name in
			// sCustomName, the same fields LoadGridFrom shows.
			string[] as_ = Ask("Subnet", new[] { "Mask (for example 192.168.1.*)", "Name" }, new object[] { o_ == null ? "" : o_.sCursorName, o_ == null ? "" : o_.sCustomName });
			// Sends ID -1 for a new item and the two texts as size-prefixed bytes, mask first.
			if (as_ != null)
				m_oFormMonitor.SendCommand((int)OPTIONS_COMMAND.SUBNETS_SET, o_ == null ? -1 : o_.iID, MyHelper.Merge(MyHelper.GetBytesWithSize(as_[0]), MyHelper.GetBytesWithSize(as_[1]), false));
		}

		private void AutoPriority_Edit(YaClientDataObj o_CD)
		{
			// A new item starts with type DataBase, an empty value and Normal priority.
			AutoPriorityItem o_ = o_CD == null ? new AutoPriorityItem(AutoPriorityItem.AutoPriorityType.DataBase, "", ProcessPriorityClass.Normal) : new AutoPriorityItem((YaClientData)o_CD);
			// The current title goes first, following Ask's rule for the selection, and every
			// title follows it.
			List<string> ls_Types = new List<string> { o_.sType };
			ls_Types.AddRange(AutoPriorityItem.TypeList());
			List<string> ls_Priorities = new List<string> { o_.sPriority };
			ls_Priorities.AddRange(AutoPriorityItem.PriorityList());
			string[] as_ = Ask("Auto priority", new[] { "Type", "Value", "Priority" }, new object[] { ls_Types.ToArray(), o_.sValue, ls_Priorities.ToArray() });
			if (as_ == null)
				return;
			// The payload is the type as a 4-byte int, then the value with its size, then the
			// priority as a 4-byte int, in the machine's byte order; the titles chosen in Ask are
			// mapped back to enum values.
			byte[] ab_ = MyHelper.Merge(BitConverter.GetBytes((int)AutoPriorityItem.GetType_OnTitle(as_[0])), MyHelper.GetBytesWithSize(as_[1]), false);
			ab_ = MyHelper.Merge(ab_, BitConverter.GetBytes((int)AutoPriorityItem.GetPriority_OnTitle(as_[2])), false);
			m_oFormMonitor.SendCommand((int)OPTIONS_COMMAND.AUTOPRIORITY_SET, o_CD == null ? -1 : o_CD.iID, ab_);
		}

		private void Restriction_Edit(YaClientDataObj o_CD)
		{
			// The dialog edits o_, whose bytes go out with o_.iID only on OK; a new item is
			// constructed with ID -1.
			YaClientData_Restriction o_ = o_CD == null ? new YaClientData_Restriction(-1L) : new YaClientData_Restriction((YaClientData_Restriction)o_CD);
			using (FormRestriction o_Form = new FormRestriction(o_))
				if (o_Form.ShowDialog(this) == DialogResult.OK)
					m_oFormMonitor.SendCommand((int)OPTIONS_COMMAND.RESTRICTIONS_SET, o_.iID, o_.abBytes);
		}

		private void QueryReplacement_Edit(YaClientDataObj o_CD)
		{
			// A new replacement is constructed with ID -1 and shows its empty texts in Ask.
			YaClientData_QueryReplacement o_ = o_CD == null ? new YaClientData_QueryReplacement(-1L) : new YaClientData_QueryReplacement((YaClientData_QueryReplacement)o_CD);
			string[] as_ = Ask("Query replacement", new[] { "Original query", "Replaced by" }, new object[] { o_.sOriginalQuery, o_.sReplacedQuery });
			if (as_ == null)
				return;
			o_.sOriginalQuery = as_[0];
			o_.sReplacedQuery = as_[1];
			m_oFormMonitor.SendCommand((int)OPTIONS_COMMAND.QUERYREPLACEMENTS_SET, o_.iID, o_.abBytes);
		}

		/// <summary>
		/// Runs on a checkbox click; until a snapshot has delivered the settings object there is
		/// nothing to send, and the state is only kept in the checkbox.
		/// </summary>
		private void QueryReplacementSettings_Save()
		{
			if (m_oQueryReplacementSettings == null)
				return;
			m_oQueryReplacementSettings.ibEnabled = checkBoxQueryReplacement.Checked ? YaClientData_QueryReplacementSettings.ENABLED : YaClientData_QueryReplacementSettings.DISABLED;
			m_oFormMonitor.SendCommand((int)OPTIONS_COMMAND.QUERYREPLACEMENTSETTINGS_SET, m_oQueryReplacementSettings.iID, m_oQueryReplacementSettings.abBytes);
		}

		/// <summary>
		/// Copies the three controls into the latest settings object from the snapshots and sends
		/// it whole; its other fields go out as received.
		/// </summary>
		private void LogSettings_Save()
		{
			if (m_oLogSettings == null)
				return;
			m_oLogSettings.iLogType = comboBoxLogType.SelectedIndex;
			m_oLogSettings.sLogsFilePath = textBoxLogsFilePath.Text;
			m_oLogSettings.sNative_ConnectionString = textBoxNativeConnection.Text;
			m_oFormMonitor.SendCommand((int)OPTIONS_COMMAND.LOGSETTINGS_SET, m_oLogSettings.iID, m_oLogSettings.abBytes);
		}

		/// <summary>
		/// Create database and Test connection send the connection string as typed, with ID 0,
		/// without saving it first.
		/// </summary>
		private void LogSettings_Send(int i_Command)
		{
			m_oFormMonitor.SendCommand(i_Command, 0, textBoxNativeConnection.Text);
		}

		/// <summary>
		/// Writes into the monitor client directly instead of sending a command; only bit 0 of the
		/// flags changes, so flags 6 become 7 when checked and 7 become 6 when cleared.
		/// </summary>
		private void Server_Apply()
		{
			ViewerManagerInstant o_VM = m_oFormMonitor.oMonitorClient;
			if (o_VM == null)
				return;
			o_VM.iClientFlagsDefault = checkBoxExtractPlans.Checked ? (o_VM.iClientFlagsDefault | 1) : (o_VM.iClientFlagsDefault & ~1L);
			o_VM.iClientTimeout = (long)numericUpDownRefreshTime.Value;
		}

		#endregion

		#region Snapshots

		/// <summary>
		/// On another thread it posts itself with the same list through the monitor form's
		/// BeginInvoke and returns; the posted call finds InvokeRequired false and does the work.
		/// </summary>
		public void LoadGridFrom(List<YaClientDataObj> lo_CD)
		{
			if (lo_CD == null)
				return;
			if (m_oFormMonitor.InvokeRequired)
			{
				m_oFormMonitor.BeginInvoke(new Action<List<YaClientDataObj>>(LoadGridFrom), lo_CD);
				return;
			}
			foreach (YaClientDataObj o_ in lo_CD)
			{
				// Each record goes to the page of its object type; records of any other type are
				// ignored.
				switch (o_.iObjectType)
				{
					case 9:
						Row(dataGridViewSubnets, o_, ((YaClientData)o_).sCursorName, ((YaClientData)o_).sCustomName);
						break;
					case 11:
						AutoPriorityItem o_API = new AutoPriorityItem((YaClientData)o_);
						Row(dataGridViewAutoPriority, o_, o_API.sType, o_API.sValue, o_API.sPriority);
						break;
					case 15:
						YaClientData_Restriction o_R = (YaClientData_Restriction)o_;
						Row(dataGridViewRestrictions, o_, o_R.sDBUser, o_R.iMaxConnections, o_R.iMaxCPUUsage);
						break;
					case (int)YaClientData.EObjectType.QueryReplacement:
						Row(dataGridViewQueryReplacements, o_, ((YaClientData_QueryReplacement)o_).sOriginalQuery, ((YaClientData_QueryReplacement)o_).sReplacedQuery);
						break;
					case 4:
					case 17:
						// Type 4 is labelled Address and 17 is labelled File; the Name column gets
						// sCustomName and Value gets sCursorName.
						Row(dataGridViewFiles, o_, o_.iObjectType == 4 ? "Address" : "File", ((YaClientData)o_).sCustomName, ((YaClientData)o_).sCursorName);
						break;
					case 16:
						// Only messages with action 1 are appended, each on its own line.
						if (o_.iAction == 1)
							textBoxMessages.AppendText(((YaClientData_Message)o_).sMessage + "\r\n");
						break;
					case 19:
						// The checkbox is set only from the first settings object; later ones only
						// replace the stored object that QueryReplacementSettings_Save sends.
						if (m_oQueryReplacementSettings == null)
							checkBoxQueryReplacement.Checked = ((YaClientData_QueryReplacementSettings)o_).ibEnabled == YaClientData_QueryReplacementSettings.ENABLED;
						m_oQueryReplacementSettings = (YaClientData_QueryReplacementSettings)o_;
						break;
					case YaClientDataObj.CLIENTDATATYPE_LOGSETTINGS:
						if (m_oLogSettings == null)
						{
							YaClientData_LogSettings o_L = (YaClientData_LogSettings)o_;
							// Clamped into the combo's range: a log type of 7 selects index 4,
							// Native, and -1 selects 0, Disabled.
							comboBoxLogType.SelectedIndex = Math.Min(Math.Max(o_L.iLogType, 0), comboBoxLogType.Items.Count - 1);
							textBoxLogsFilePath.Text = o_L.sLogsFilePath;
							textBoxNativeConnection.Text = o_L.sNative_ConnectionString;
						}
						// Later snapshots replace the object but leave the controls alone, so
						// typed but unsaved values survive.
						m_oLogSettings = (YaClientData_LogSettings)o_;
						break;
				}
			}
		}

		/// <summary>Adds, updates or (action 3) removes the item's row, found by its ID.</summary>
		private void Row(DataGridView o_Grid, YaClientDataObj o_CD, params object[] ao_Values)
		{
			// Scans every row; if an ID appears twice, the last matching row is used.
			DataGridViewRow o_Row = null;
			foreach (DataGridViewRow o_R in o_Grid.Rows)
				if (Convert.ToInt64(o_R.Cells[0].Value) == o_CD.iID)
					o_Row = o_R;
			// Action 3 removes the stored item, and its row if one exists.
			if (o_CD.iAction == 3)
			{
				m_dData.Remove(o_CD.iID);
				if (o_Row != null)
					o_Grid.Rows.Remove(o_Row);
				return;
			}
			// Stores or replaces the item, so Current returns the newest object for editing.
			m_dData[o_CD.iID] = o_CD;
			// The row is the ID followed by the values: ID 12 with values A and B becomes { 12, A,
			// B }.
			object[] ao_Row = new object[ao_Values.Length + 1];
			ao_Row[0] = o_CD.iID;
			ao_Values.CopyTo(ao_Row, 1);
			if (o_Row == null)
				o_Grid.Rows.Add(ao_Row);
			else
				o_Row.SetValues(ao_Row);
		}

		#endregion
	}
}
