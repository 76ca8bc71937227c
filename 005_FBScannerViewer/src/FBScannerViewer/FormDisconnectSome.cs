/*
 * Lets the user pick connections from the monitor's main grid by group and disconnect them in one
 * step. Three lists hold the state: all connections not yet chosen, the chosen ones, and the
 * groups built from the first for the left grid. The constructor loads the first list once from
 * the main grid. After that, every Add or Remove moves items between the first two lists and
 * rebuilds both grids. The Disconnect button sends one command per connection id.
 */
using System;
using System.Windows.Forms;

namespace FBScannerViewer
{
	/// <summary>
	/// Disconnects several clients at once: the connections are grouped by the value of a chosen
	/// column (left); groups moved to the right are disconnected together.
	/// </summary>
	public class FormDisconnectSome : Form
	{
		private FormMonitor m_oFormMonitor;
		private DisconnectSome_List m_loAll = new DisconnectSome_List();
		private DisconnectSome_List m_loSelected = new DisconnectSome_List();
		private DisconnectSome_List m_loGroups = new DisconnectSome_List();
		private ToolStripComboBox toolStripComboBoxColumn = new ToolStripComboBox();
		private DataGridView dataGridViewGroups = new DataGridView();
		private DataGridView dataGridViewSelected = new DataGridView();

		public FormDisconnectSome(FormMonitor o_FormMonitor)
		{
			m_oFormMonitor = o_FormMonitor;
			Text = "Disconnect some clients";
			Size = new System.Drawing.Size(900, 420);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;

			ToolStrip o_Tools = new ToolStrip();
			toolStripComboBoxColumn.DropDownStyle = ComboBoxStyle.DropDownList;
			// Every change of the grouping column rebuilds the left grid from the connections not
			// yet chosen.
			toolStripComboBoxColumn.SelectedIndexChanged += (o_, e_) => FillGroups();
			o_Tools.Items.Add(new ToolStripLabel("Group by:"));
			o_Tools.Items.Add(toolStripComboBoxColumn);
			o_Tools.Items.Add(new ToolStripSeparator());
			o_Tools.Items.Add(new ToolStripButton("Add >", null, (o_, e_) => Select_Click()));
			o_Tools.Items.Add(new ToolStripButton("< Remove", null, (o_, e_) => Unselect_Click()));
			o_Tools.Items.Add(new ToolStripSeparator());
			o_Tools.Items.Add(new ToolStripButton("Disconnect", null, (o_, e_) => Disconnect_Click()));

			foreach (DataGridView o_Grid in new DataGridView[] { dataGridViewGroups, dataGridViewSelected })
			{
				o_Grid.Dock = DockStyle.Fill;
				o_Grid.ReadOnly = true;
				o_Grid.AllowUserToAddRows = false;
				o_Grid.RowHeadersVisible = false;
				o_Grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			}
			dataGridViewGroups.Columns.Add("Column_Count", Properties.Resources.Message_Clients);
			dataGridViewGroups.Columns.Add("Column_Value", "");
			dataGridViewGroups.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			dataGridViewGroups.CellDoubleClick += (o_, e_) => Select_Click();
			dataGridViewSelected.CellDoubleClick += (o_, e_) => Unselect_Click();

			SplitContainer o_Split = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 300 };
			o_Split.Panel1.Controls.Add(dataGridViewGroups);
			o_Split.Panel2.Controls.Add(dataGridViewSelected);
			Controls.Add(o_Split);
			Controls.Add(o_Tools);

			// The main grid is read only here, so later changes in the monitor are not seen while
			// this window is open.
			m_loAll.Load(m_oFormMonitor.DataGridViewMain());
			m_loAll.FillCombo(m_oFormMonitor.DataGridViewMain(), ref toolStripComboBoxColumn);
			m_loAll.FillGridColumns(m_oFormMonitor.DataGridViewMain(), ref dataGridViewSelected, Properties.Resources.Message_Clients);
			// Setting the index raises SelectedIndexChanged, which fills the left grid for the
			// first time. With no columns, the grid stays empty.
			if (toolStripComboBoxColumn.Items.Count > 0)
				toolStripComboBoxColumn.SelectedIndex = 0;
		}

		/// <summary>The connections not yet chosen, grouped by the chosen column's value.</summary>
		private void FillGroups()
		{
			// Rows are added in list order, so a row's index in the left grid is its item's index
			// in m_loGroups. Select_Click relies on this.
			m_loGroups = m_loAll.GetList_OnColumn(toolStripComboBoxColumn.SelectedIndex);
			dataGridViewGroups.Columns[1].HeaderText = toolStripComboBoxColumn.Text;
			dataGridViewGroups.Rows.Clear();
			foreach (DisconnectSome_Item o_ in m_loGroups)
				dataGridViewGroups.Rows.Add(o_.liID.Count, o_.sTitle);
		}

		private void FillSelected()
		{
			dataGridViewSelected.Rows.Clear();
			foreach (DisconnectSome_Item o_ in m_loSelected)
				dataGridViewSelected.Rows.Add(o_.GetRow());
		}

		/// <summary>Moves the connections of the selected groups to the list to disconnect.</summary>
		private void Select_Click()
		{
			// m_loGroups is rebuilt only after the loop, so every selected row index still points
			// at the group it showed. For example, selecting rows 0 and 2 moves exactly those two
			// groups.
			foreach (DataGridViewRow o_Row in dataGridViewGroups.SelectedRows)
				m_loSelected.MoveFrom(m_loAll.Remove_OnID(m_loGroups[o_Row.Index]));
			FillGroups();
			FillSelected();
		}

		private void Unselect_Click()
		{
			foreach (DataGridViewRow o_Row in dataGridViewSelected.SelectedRows)
			{
				// The first cell of a chosen row is read as the id to take back. If no item is
				// found, the result is null and nothing returns to the list.
				DisconnectSome_Item o_ = m_loSelected.Remove_OnID(Convert.ToInt64(o_Row.Cells[0].Value));
				if (o_ != null)
					m_loAll.Add(o_);
			}
			FillGroups();
			FillSelected();
		}

		/// <summary>Sends a disconnect for every chosen connection, after the user confirms.</summary>
		private void Disconnect_Click()
		{
			if (m_loSelected.Count == 0)
				return;
			if (MessageBox.Show(this, Properties.Resources.Message_Disconnect_Question + "\n\n" + Properties.Resources.Message_Clients + "\t" + m_loSelected.Count,
					Properties.Resources.Message_Disconnect_Header, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			foreach (DisconnectSome_Item o_ in m_loSelected)
				foreach (long i_ID in o_.liID)
					m_oFormMonitor.SendCommand((int)FBScannerData.SPECIAL_OPERATION.EMPLOYEE_SHUTDOWN_AND_REMOVE_, i_ID);
			Close();
		}
	}
}
