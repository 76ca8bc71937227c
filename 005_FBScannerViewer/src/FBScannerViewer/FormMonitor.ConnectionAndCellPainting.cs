/*
 * Connects the monitor form to a server and tracks its connection state, maps grid rows to client
 * IDs, PIDs and client data, restores the window from the tray, and custom-paints grid cells.
 * Connect and Disconnect both go through ConnectForce. OnConnect and OnDisconnect may be called
 * from another thread, so they are marshalled to the UI thread before setting bConnected, whose
 * setter refreshes the toolbar under its own mutex. dataGridView1_CellPainting dispatches by row
 * level: level-0 rows get a CPU/priority bar, a ping strip and status icons, and level-2 rows draw
 * one value across a range of merged columns. Each method that calls m_oViewerManager checks it
 * for null first.
 */
using System;
using System.Windows.Forms;

using System.Globalization;
using System.Threading;

using FBScannerPublic;
using FBScannerGridStyleControls;


namespace FBScannerViewer
{
	public partial class FormMonitor : System.Windows.Forms.Form
	{
		#region "sConnectedTo"
		/// <summary>
		/// Name of the server the form is connecting or connected to. Connect sets it before
		/// ConnectForce runs and clears it again when the connection fails.
		/// </summary>
		public string sConnectedTo
		{
			get
			{
				return m_sConnectedTo;
			}
			set
			{
				m_sConnectedTo = value;
			}
		}
		#endregion


		#region "bConnected"
		/// <summary>
		/// Connection flag. Every assignment refreshes the toolbar, even when the value does not
		/// change.
		/// </summary>
		public bool bConnected
		{
			get
			{
				return m_bConnected;
			}
			set
			{
				m_bConnected = value;
				// The toolbar visibility and access rules depend on the new value, so they are
				// recomputed right after the field is stored.
				On_Connected_AfterChange();
			}
		}
		#endregion

		#region "On_Connected_AfterChange"
		/// <summary>
		/// Serializes the two toolbar updates with m_mutexConnected_AfterChange, so that
		/// overlapping connect and disconnect notifications cannot interleave them.
		/// </summary>
		public void On_Connected_AfterChange()
		{
			m_mutexConnected_AfterChange.WaitOne();
			{
				ToolStrip_SetVisibility();
				ToolStrip_Access_Apply();
			}
			m_mutexConnected_AfterChange.ReleaseMutex();
		}
		#endregion

		#region IndexOf_OnID
		/// <summary>
		/// Scans the grid top to bottom under mutexGrid and returns the first row index whose
		/// ColumnID equals i_ID, or -1 if none does. It is a linear search, so its cost grows with
		/// the row count.
		/// </summary>
		public int IndexOf_OnID(long i_ID)
		{
			mutexGrid.WaitOne();

			int iRowMax = dataGridView1.RowCount;
			for (int i = 0; i < iRowMax; i++)
			{
				// A cell that cannot be converted to a number is logged and skipped, and the scan
				// continues with the next row.
				try
				{
					object o = dataGridView1["ColumnID", i].Value;
					Int64 iID = System.Convert.ToInt64(o);
					if (iID == i_ID)
					{
						// The mutex is released here because the method returns from inside the
						// loop and would otherwise keep it held.
						mutexGrid.ReleaseMutex();
						return i;
					}
				}
				catch (Exception e)
				{
					MyError.ErrorLog("Exception: " + e);
				}
			}

			mutexGrid.ReleaseMutex();

			return -1;
		}
		#endregion

		#region "GetClientData_OnRow"
		/// <summary>
		/// Builds a YaClientData_Con snapshot from the level-0 row that owns i_Row. A child row is
		/// first walked up to its top-level parent. Returns null if there is no row, no level-0
		/// ancestor, or the ID cannot be converted.
		/// </summary>
		private YaClientData_Con GetClientData_OnRow(int i_Row)
		{
			YaClientData_Con oCD = null;

			FBScannerGridRow row;

			row = dataGridView1.RowAt(i_Row);
			if (row == null)
				return null;
			// Child rows have iLevel above 0. Following oParentRow reaches the connection row that
			// holds the client columns. The loop stops early if a parent link is missing.
			while ( row.iLevel != 0 && row.oParentRow != null )
			{
				row = row.oParentRow;
			}
			if (row.iLevel != 0 || row == null)
				return null;

			// Fields are filled in order. If one conversion throws, the object is returned with
			// only the fields set before the failure, because oCD already exists by then.
			try
			{
				Int64 iID = System.Convert.ToInt64(row.Cells["ColumnID"].Value);
				oCD = new YaClientData_Con(iID);

				oCD.iPID = System.Convert.ToInt32(row.Cells["ColumnPID"].Value);
				oCD.sClient_IP = row.Cells["ColumnClient_IP"].Value.ToString();
				oCD.sClient_Name = row.Cells["ColumnClient_Name"].Value.ToString();
				oCD.sSubnetName = row.Cells["ColumnSubnetName"].Value.ToString();
				oCD.sCustomName = row.Cells["ColumnCustomName"].Value.ToString();
				oCD.sDatabase = row.Cells["ColumnDatabase"].Value.ToString();
				oCD.sDBUser = row.Cells["ColumnUser"].Value.ToString();
			}
			catch (Exception e)
			{
				MyError.ErrorLog("Exception: " + e);
			}

			return oCD;
		}
		#endregion
		
		#region "GetPID_OnRow"
		/// <summary>
		/// Returns the PID of the connection that owns i_Row, together with a "name (ip)" label
		/// built from ColumnClient_Name and ColumnClient_IP. Returns 0 and an empty label when no
		/// level-0 ancestor is found or conversion fails.
		/// </summary>
		public int GetPID_OnRow(int i_Row, out string s_Client)
		{
			int iPID = 0;
			s_Client = "";

			FBScannerGridRow row;

			row = dataGridView1.RowAt(i_Row);
			if (row == null)
				return 0;
			while (row.iLevel != 0 && row.oParentRow != null )
			{
				row = row.oParentRow;
			}
			if (row.iLevel != 0 || row == null)
				return 0;
		
			try
			{
				iPID = System.Convert.ToInt32(row.Cells["ColumnPID"].Value);
				s_Client = row.Cells["ColumnClient_Name"].Value.ToString() + " (" + row.Cells["ColumnClient_IP"].Value.ToString() + ")";
			}
			catch (Exception e)
			{
				MyError.ErrorLog("Exception: " + e);
			}

			return iPID;
		}
		#endregion

		/// <summary>
		/// Returns the level-0 connection row that owns the grid's current row, climbing from a
		/// child row if needed, or null when there is no current row.
		/// </summary>
		public FBScannerGridRow GetConnect_OnCurrentRow()
		{
			FBScannerGridRow row;

			row = (FBScannerGridRow)dataGridView1.CurrentRow;
			if (row == null)
				return null;
			while (row.iLevel != 0 && row.oParentRow != null )
			{
				row = row.oParentRow;
			}
			if (row.iLevel != 0 || row == null)
				return null;

			return row;
		}

		/// <summary>
		/// Same climb as GetConnect_OnCurrentRow, but starting from an explicit row index.
		/// </summary>
		public FBScannerGridRow GetConnect_OnRow(int i_Row)
		{
			FBScannerGridRow row;

			row = dataGridView1.RowAt(i_Row);
			if (row == null)
				return null;
			while (row.iLevel != 0 && row.oParentRow != null )
			{
				row = row.oParentRow;
			}
			if (row.iLevel != 0 || row == null)
				return null;

			return row;
		}

		#region "Get_ID_OnCurrentRow"
		/// <summary>
		/// Unlike the PID helpers, this does not climb to a parent. If the current row is a child
		/// row (iLevel not 0), it returns 0 and an empty client label.
		/// </summary>
		public Int64 GetID_OnCurrentRow(out string s_Client)
		{
			Int64 iID = 0;
			s_Client = "";
			
			FBScannerGridRow row;
			row = (FBScannerGridRow)dataGridView1.CurrentRow;
			if (row == null)
				return 0;
			if (row.iLevel != 0)
				return 0;
			
			try
			{
				iID = System.Convert.ToInt64(row.Cells["ColumnID"].Value);
				s_Client = row.Cells["ColumnClient_Name"].Value.ToString() + " (" + row.Cells["ColumnClient_IP"].Value.ToString() + ")";
			}
			catch (Exception e)
			{
				MyError.ErrorLog("Exception: " + e);
			}

			return iID;
		}
		#endregion

		#region "GetID_OnRow"
		/// <summary>
		/// Row-index version of GetID_OnCurrentRow, with the same rule: only level-0 rows yield an
		/// ID, and every other case gives 0 and an empty label.
		/// </summary>
		public Int64 GetID_OnRow(int i_Row, out string s_Client)
		{
			Int64 iID = 0;
			s_Client = "";
			
			FBScannerGridRow row;
			row = dataGridView1.RowAt(i_Row);
			if (row == null)
				return 0;
			if (row.iLevel != 0)
				return 0;
			
			try
			{
				iID = System.Convert.ToInt64(row.Cells["ColumnID"].Value);
				s_Client = row.Cells["ColumnClient_Name"].Value.ToString() + " (" + row.Cells["ColumnClient_IP"].Value.ToString() + ")";
			}
			catch (Exception e)
			{
				MyError.ErrorLog("Exception: " + e);
			}

			return iID;
		}
		#endregion

		#region "menuItemDisconnectAll_Click"
		/// <summary>
		/// Opens the FormDisconnectSome dialog modally with this form as owner. The dialog gets
		/// this form so it can reach the form's members.
		/// </summary>
		private void menuItemDisconnectAll_Click(object sender, System.EventArgs e)
		{
			FormDisconnectSome formDisconnectSome;
			
			formDisconnectSome = new FormDisconnectSome(this);
			formDisconnectSome.ShowDialog(this);
		}
		#endregion

		#region "MonitorClient_SendData"
		/// <summary>
		/// Forwards a command code and one argument to the viewer manager. Nothing is sent while no
		/// manager exists.
		/// </summary>
		public void MonitorClient_SendData(int i_Command, Int64 i_Param0)
		{
			if (m_oViewerManager != null)
				m_oViewerManager.SendData(i_Command, i_Param0);
		}
		#endregion

		#region "comboBoxLog_SelectedIndexChanged"
		/// <summary>
		/// Sends command code 4135 with the newly selected combo index as its argument.
		/// </summary>
		private void comboBoxLog_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_oViewerManager != null)
				m_oViewerManager.SendData(4135, ((ComboBox)sender).SelectedIndex);
		}
		#endregion
		
		#region "notifyIcon1_Click"
		/// <summary>
		/// Restores the window only if it is minimized. The companion query and locked-dependencies
		/// windows are restored with it, the tray Restore item is hidden, and TopMost is reapplied
		/// if its menu item is checked. Activate runs in every case and brings the form forward.
		/// </summary>
		private void notifyIcon1_Click(object sender, System.EventArgs e)
		{
			if (this.WindowState == FormWindowState.Minimized)
			{
				this.Show();
				this.WindowState = FormWindowState.Normal;
				if (formLatestQuery != null)
					this.formLatestQuery.WindowState = FormWindowState.Normal;
				if (formLockedDependencies != null)
					this.formLockedDependencies.WindowState = FormWindowState.Normal;
				this.toolStripMenuItemForm_Restore.Visible = false;
				if (this.toolStripMenuItemForm_TopMost.Checked)
					this.TopMost = true;
			}
			this.Activate();
		}
		#endregion


		/// <summary>
		/// Builds the language menu and sizes the window on first load.
		/// </summary>
		private void FormMonitor_Load(object sender, System.EventArgs e)
		{
			aoCultureInfo = GetSupportedCultureInfos();

			toolStripMainMenuItemLanguage.DropDownItems.Clear();
			// One menu item per supported culture. Its Name holds the culture name, which
			// toolStripMenuItemLanguageItem_Click can use to tell the items apart. The item
			// matching the current UI culture is checked.
			foreach (CultureInfo culture in aoCultureInfo)
			{
				ToolStripMenuItem menuItemLanguageItem;
				
				menuItemLanguageItem = new ToolStripMenuItem(culture.NativeName);
				menuItemLanguageItem.Checked = (culture.Name == System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
				menuItemLanguageItem.Click += new EventHandler(toolStripMenuItemLanguageItem_Click);
				menuItemLanguageItem.Name = culture.Name;
				toolStripMainMenuItemLanguage.DropDownItems.Add(menuItemLanguageItem);
			}
			
			int iWidth;
			int iIndex;
			
			// The window width is 38 pixels plus the row header width (when headers are shown)
			// plus the width of each visible column. For example, a 41-pixel header with visible
			// columns of 100 and 200 gives 379.
			iWidth = 38;
			if (dataGridView1.RowHeadersVisible)
				iWidth += dataGridView1.RowHeadersWidth;
			for (iIndex = 0; iIndex < this.dataGridView1.ColumnCount; iIndex++)
			{
				if (dataGridView1.Columns[iIndex].Visible)
					iWidth += dataGridView1.Columns[iIndex].Width;
			}

			// Places the window at (0, 20). The width is capped at the primary screen's
			// working-area width, and the height is 600 but no more than the working-area height
			// minus the 20-pixel top offset.
			SetDesktopBounds(0, 20, Math.Min(Screen.PrimaryScreen.WorkingArea.Width, iWidth), Math.Min(Screen.PrimaryScreen.WorkingArea.Height - 20, 600));

			// Records the starting state so that FormMonitor_SizeChanged only reacts to real state
			// transitions.
			this.previousFormWindowState = this.WindowState;
			this.TopMost = toolStripMenuItemForm_TopMost.Checked;
		}

		/// <summary>
		/// Runs on every resize but acts only when WindowState differs from the last recorded
		/// state, so ordinary resizing in the same state does nothing.
		/// </summary>
		private void FormMonitor_SizeChanged(object sender, System.EventArgs e)
		{
			if (previousFormWindowState != WindowState)
			{
				if (WindowState == FormWindowState.Minimized)
				{
					// When minimized, the form hides itself (leaving only the tray icon) unless
					// formLatestQuery is open.
					if (formLatestQuery == null)
						Hide();
					toolStripMenuItemForm_Restore.Visible = true;
				}
				else
				{
					// Leaving the minimized state shows the form again, hides the Restore item,
					// reapplies TopMost, and returns the companion windows to normal.
					Show();
					toolStripMenuItemForm_Restore.Visible = false;
					if (this.toolStripMenuItemForm_TopMost.Checked)
						this.TopMost = true;
					if (this.formLatestQuery != null)
						this.formLatestQuery.WindowState = FormWindowState.Normal;
					if (this.formLockedDependencies != null)
						this.formLockedDependencies.WindowState = FormWindowState.Normal;
				}
				previousFormWindowState = WindowState;
			}
		}


		#region "Connect"
		/// <summary>
		/// An empty or null s_Server falls back to the server selected in
		/// toolStripComboBoxMainServer. If that is also empty, the form disconnects instead of
		/// connecting.
		/// </summary>
		public void Connect(string s_Server)
		{
			string sServerLocal;

			sServerLocal = s_Server;
			if (sServerLocal == null || sServerLocal.Length == 0)
				sServerLocal = (string)toolStripComboBoxMainServer.SelectedItem;
			if (sServerLocal == null || sServerLocal.Length == 0)
			{
				Disconnect();
				return;
			}

			// The target is stored before connecting so it is already set while ConnectForce runs.
			sConnectedTo = sServerLocal;

			if (!ConnectForce(sServerLocal))
			{
				// On failure the target is cleared and the status bar shows the disconnected text.
				sConnectedTo = "";
				toolStripStatusLabelLeft.Text = FBScannerViewer.Properties.Resources.Viewer_Disconnected;
			}
		}
		#endregion

		#region "OnConnect"
		/// <summary>
		/// May be called from a non-UI thread. In that case it re-posts itself through BeginInvoke,
		/// which returns at once, and the flag is set later on the UI thread, where the toolbar
		/// update is allowed.
		/// </summary>
		public void OnConnect()
		{
			if (this.InvokeRequired) 
			{
				OnConnectDelegate settextdelegate = new OnConnectDelegate(this.OnConnect);
				this.BeginInvoke(settextdelegate);
			}
			else 
			{
				bConnected = true;
			}
		}

		#endregion
		
		#region "OnDisconnect"
		/// <summary>
		/// Same marshalling as OnConnect. On the UI thread it clears the connection flag and
		/// switches the tray icon to its disconnected look.
		/// </summary>
		public void OnDisconnect()
		{
			if (this.InvokeRequired) 
			{
				OnDisconnectDelegate settextdelegate = new OnDisconnectDelegate(this.OnDisconnect);
				this.BeginInvoke(settextdelegate);
			}
			else 
			{
				bConnected = false;
				m_MyTrayIcon.MakeDisconnectedIcon(notifyIcon1);
			}
		}
		#endregion

		private void buttonConnect_Click(object sender, System.EventArgs e)
		{
			// Uses the combo's typed text. If that text is empty, Connect falls back to the
			// combo's selected item.
			Connect(this.toolStripComboBoxMainServer.Text);
		}

		private void buttonDisconnect_Click(object sender, System.EventArgs e)
		{
			Disconnect();
		}

		#region "Disconnect"
		/// <summary>
		/// Disconnecting reuses the connect path: ConnectForce is called with an empty server name.
		/// </summary>
		public void Disconnect()
		{
			sConnectedTo = "";

			ConnectForce("");
		}
		#endregion
		
		#region "TerminateProcess_Click"
		/// <summary>
		/// Sends a process command for the row under the last right mouse press. i_Priority is sent
		/// as the command code and the row's PID as its argument. Nothing is sent when there is no
		/// such row, no manager, or the PID lookup gives 0.
		/// </summary>
		private void menuItemPID_Click(object sender, System.EventArgs e, int i_Priority)
		{
			int iPID;
			string sDummy = "";

			if (iRMouseDown_Row < 0)
				return;

			if (m_oViewerManager == null)
				return;

			try
			{
				iPID = GetPID_OnRow(iRMouseDown_Row, out sDummy); 
				if (iPID > 0)
					m_oViewerManager.SendData(i_Priority, iPID);
			}
			catch (Exception exc)
			{
				MyError.ErrorLog("Exception: " + exc);
			}
		}
		#endregion

		#region "menuItemForm_TopMost_Click"
		private void menuItemForm_TopMost_Click(object sender, System.EventArgs e)
		{
			// Toggles TopMost and mirrors the new value in the sender's check mark, so the sender
			// must be a MenuItem.
			TopMost = !TopMost;
			((MenuItem)sender).Checked = TopMost;
		}
		#endregion
		
		#region "menuItemForm_Restore_Click"
		/// <summary>
		/// Does nothing unless the form is minimized. Otherwise it restores the form and the
		/// companion windows and hides the Restore item. Unlike the tray click, it does not reapply
		/// TopMost.
		/// </summary>
		private void menuItemForm_Restore_Click(object sender, System.EventArgs e)
		{
			if (WindowState != FormWindowState.Minimized)
				return;
			
			Show();
			WindowState = FormWindowState.Normal;
			if (formLatestQuery != null)
				formLatestQuery.WindowState = FormWindowState.Normal;
			if (formLockedDependencies != null)
				formLockedDependencies.WindowState = FormWindowState.Normal;
			toolStripMenuItemForm_Restore.Visible = false;
		}
		#endregion
		
		#region "menuItemForm_Close_Click"
		private void menuItemForm_Close_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		#endregion


		#region "Refresh_Command"

		/// <summary>
		/// Shows the detail text of the current grid row in textboxCommand. The text is cleared
		/// when there is no current row.
		/// </summary>
		private void Refresh_Command()
		{
			if (dataGridView1.CurrentRow == null)
			{
				textboxCommand.Text = "";
				return;
			}
			
			// GetDetailInfo reads grid data, so it runs under mutexGrid. Exceptions are logged
			// inside the try block so that the mutex is still released afterwards.
			mutexGrid.WaitOne();
			try
			{
				string sNewText;

				FBScannerGridRow r;
				r = (FBScannerGridRow)dataGridView1.CurrentRow;
				if (r != null)
					sNewText = dataGridView1.GetDetailInfo(r);
				else
					sNewText = "";
				// Avoid if previous is the same - changing focus and commands are loading too long
				if (m_sCommandPrev != sNewText)
				{
					textboxCommand.Text = sNewText;
					m_sCommandPrev = sNewText;
				}
			}
			catch (Exception exc)
			{
				MyError.ErrorLog("Exception: " + exc);
			}

			mutexGrid.ReleaseMutex();
		}

		#endregion

		/// <summary>
		/// Decides whether a row's incoming (b_In true) or outgoing activity indicator is lit.
		/// </summary>
		private bool LastActivityRow(FBScannerGridRow row_, bool b_In)
		{
			// last time of activity (in or out)
			System.DateTime dt0;
			dt0 = b_In ? row_.dtLastActivityIn : row_.dtLastActivityOut;
		
			// watch out for delta time - need to convert to adjusted time
			System.DateTime dt1;

			// The local clock is shifted back by m_tsDeltaTime so it can be compared with the
			// row's activity timestamps.
			dt1 = MyHelper.Now;
			dt1 = dt1.Subtract(m_tsDeltaTime);

			// Don't blink
			System.TimeSpan ts;
			ts = MyHelper.Now - m_dtLastSnapShot;
			// A tick is 100 ns, so Ticks * 10 < 10,000,000 means less than 0.1 second has passed
			// since the last snapshot. In that window the indicator is reported off.
			if (ts.Ticks * 10 < 10000000)
				return false;

			// last received within 1.5 seconds
			return (dt1 - dt0).Ticks < 15000000;
		}

		#region dataGridView1_CellPainting_...
		/// <summary>
		/// Paints the CPU/priority bar for a connection row. The red bar is CPU percent of the cell
		/// width. The green backdrop follows it and is as wide as the priority percent. i_Offset
		/// trims that many pixels from the top and bottom of the bar. The cell is not marked
		/// Handled, so the grid's own painting runs afterwards.
		/// </summary>
		private void dataGridView1_CellPainting_Level0_CPU(Int64 i_ID, object sender, System.Windows.Forms.DataGridViewCellPaintingEventArgs e, int i_Offset)
		{
			bool bSelected;
			bSelected = ((e.State & System.Windows.Forms.DataGridViewElementStates.Selected) != System.Windows.Forms.DataGridViewElementStates.None);

			int iCPU;
			int iPriority;
			int iPriorityExp;

			if (m_oViewerManager == null)
				return;

			// Reads the client's priority, CPU and extra priority values from the viewer manager.
			// Non-positive IDs paint nothing.
			if (i_ID > 0)
				m_oViewerManager.GetCD_ClientData(i_ID, out iPriority, out iCPU, out iPriorityExp);
			else
				return;

			System.Drawing.Rectangle r;
			r = e.CellBounds;
			r.Height -= 1;
			r.Y += i_Offset;
			r.Height -= i_Offset * 2;

			int w_Used;
			int w_Backdrop;
			// Example: a 200-pixel cell with CPU 25 and priority 10 gives w_Used 50 and a backdrop
			// ending at 20 + 50 = 70. Both are clamped to width - 1.
			w_Used = iCPU * r.Width / 100;
			w_Backdrop = iPriority * r.Width / 100;
			if (w_Used > r.Width - 1)
				w_Used = r.Width - 1;
			w_Backdrop += w_Used;
			if (w_Backdrop > r.Width - 1)
				w_Backdrop = r.Width - 1;

			System.Drawing.SolidBrush oSB_BG;
			oSB_BG = new System.Drawing.SolidBrush(bSelected ? e.CellStyle.SelectionBackColor : e.CellStyle.BackColor);
			// Only the area right of the backdrop gets the normal or selected background. When
			// i_Offset is positive, the trimmed top and bottom strips are filled too.
			if (r.Width - w_Backdrop > 0)
				e.Graphics.FillRectangle(oSB_BG, r.X + w_Backdrop, r.Y, r.Width - w_Backdrop, r.Height);
			if (i_Offset > 0)
			{
				e.Graphics.FillRectangle(oSB_BG, r.X, r.Y - i_Offset, r.Width, i_Offset);
				e.Graphics.FillRectangle(oSB_BG, r.X, r.Bottom, r.Width, r.Bottom + i_Offset);
			}
			oSB_BG.Dispose();
			// The bars are drawn one scanline at a time. dPart runs from 1/(h+1) to h/(h+1), and
			// sin(pi * dPart^0.2) peaks at dPart = 0.5^5 ≈ 0.03. So B0 is close to G0 (lightest)
			// near the top and falls toward R0 (most saturated) at the bottom.
			for (int i = 0; i < r.Height; i++)
			{
				int y;
				double dPart, dSin;

				y = r.Y + i;
				dPart = (1 + i) / (double)(r.Height + 1);
				dSin = Math.Sin(3.141592653589793 * Math.Pow(dPart, 0.2));
				
				int offset_Priority;
				offset_Priority = 0;
				if (w_Used + offset_Priority > 0)
				{
					System.Drawing.Color c_SelectionBackColor;
					c_SelectionBackColor = e.CellStyle.SelectionBackColor;

					int R, G, B;
					int R0, G0, B0, R1;
					R0 = 144; G0 = 224; B0 = (int)(dSin * (G0 - R0) + R0);
					R1 = 255;
					R = R1; G = B0; B = B0;
					// For a selected row, the red channel drops by the same gradient amount, and
					// green and blue come from the selection color, so the bar blends with the
					// highlight.
					if (bSelected)
					{
						R = R1 - (B0 - R0);
						G = c_SelectionBackColor.G;
						B = c_SelectionBackColor.B;
					}

					System.Drawing.Pen pen;
					pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(255, R, G, B));
					e.Graphics.DrawLine(pen, r.X, y, r.X + w_Used + offset_Priority - 1, y);
					pen.Dispose();
				}
				int iTemp;
				iTemp = w_Used + offset_Priority;
				int xUsed;
				xUsed = r.X + (iTemp > 0 ? iTemp : 0);
				iTemp = w_Backdrop + offset_Priority;
				int xBackdrop;
				xBackdrop = r.X + (iTemp > 0 ? iTemp : 0);
				// The green backdrop uses the same gradient with a lower floor of 96 and is drawn
				// only when it is wider than the CPU part.
				if (w_Backdrop - w_Used > 0)
				{
					int R, G, B;
					int R0, G0, B0, R1;
					R0 = 96; G0 = 224; B0 = (int)(dSin * (G0 - R0) + R0);
					R1 = 255;
					R = B0; G = R1; B = B0;
					if (bSelected)
					{
						R = e.CellStyle.SelectionBackColor.R;
						G = R1 - (B0 - R0);
						B = e.CellStyle.SelectionBackColor.B;
					}
					System.Drawing.Pen penBackdrop;
					penBackdrop = new System.Drawing.Pen(
						System.Drawing.Color.FromArgb(255, R, G, B));
					e.Graphics.DrawLine(penBackdrop, xUsed, y, xBackdrop, y);
					penBackdrop.Dispose();
				}
			}
			// Do it for selection from MouseOver and MouseDown
			e.CellStyle.BackColor = System.Drawing.Color.FromArgb(0, e.CellStyle.BackColor.R, e.CellStyle.BackColor.G, e.CellStyle.BackColor.B);
			// Both background colors are set to alpha 0 so that the grid's default painting, which
			// runs next, does not cover the bars drawn above.
			e.CellStyle.SelectionBackColor = System.Drawing.Color.FromArgb(0, e.CellStyle.SelectionBackColor.R, e.CellStyle.SelectionBackColor.G, e.CellStyle.SelectionBackColor.B);
		}

		/// <summary>
		/// Paints a ping history strip for connection objects whose iObjectType is 1 or 8. There is
		/// one bar per aiPing entry, red-tinted for negative values and green otherwise, on a white
		/// background.
		/// </summary>
		private void dataGridView1_CellPainting_Level0_Ping(Int64 i_ID, object sender, System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
		{
			int[] aiPing = null;
			if (e == null)
				return;

			if (m_oViewerManager == null)
				return;

			if (i_ID > 0)
			{
				YaClientDataObj o;
				o = m_oViewerManager.GetCD_OnID(i_ID);
				if (o == null)
					return;
				if (o.iObjectType != 1 && o.iObjectType != 8)
					return;
				aiPing = ((YaClientData_Con)o).aiPing;
			}
			else
				return;
			if (aiPing == null)
				return;

			// Size of bars
			int bars_Total;

			// There are at least 8 bar slots, so short histories do not stretch. For example, an
			// 80-pixel cell with 5 pings gives 10-pixel slots, and only the first 5 are drawn.
			// Each bar is one pixel narrower than its slot and inset 2 pixels top and bottom.
			bars_Total = aiPing.Length;
			if (bars_Total < 8)
				bars_Total = 8;

			// Hosting rectangle
			System.Drawing.Rectangle rctBounds;
			rctBounds = e.CellBounds;
			
			int bar_Width;
			bar_Width = rctBounds.Width / bars_Total;

			int bar_x0, bar_x1;

			int bars_Painted;
			bars_Painted = bar_Width * bars_Total;
			if (bars_Painted > rctBounds.Width)
				bars_Painted = rctBounds.Width;

			System.Drawing.SolidBrush sbGood;
			System.Drawing.SolidBrush sbBad;
			System.Drawing.SolidBrush sbNothing;

			sbGood = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 155, 255,155));
			sbBad = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 255, 203, 203));
			sbNothing = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 255, 255, 255));

			// drawing nothing
			e.Graphics.FillRectangle(sbNothing, rctBounds.X, rctBounds.Y, rctBounds.Width, rctBounds.Height);
			
			// drawing bar
			for (int i = 0; i < bars_Total && i < aiPing.Length; i++)
			{
				bar_x0 = i * bar_Width;
				bar_x1 = (i + 1) * bar_Width - 1;

				e.Graphics.FillRectangle(aiPing[i] < 0 ? sbBad : sbGood,
					rctBounds.X + bar_x0, rctBounds.Y + 2, (bar_Width - 1), rctBounds.Height - 4);
			}

			sbNothing.Dispose();
			sbBad.Dispose();
			sbGood.Dispose();

			// Do it for selection from MouseOver and MouseDown
			e.CellStyle.BackColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);
		}

		/// <summary>
		/// Creates the cached brushes and grid pen on first use, from the style of the cell then
		/// being painted. Later changes to cell colors or GridColor are not picked up, because
		/// existing objects are kept.
		/// </summary>
		void dataGridView1_CellPainting_CheckPens(System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
		{
			if (m_brushBG == null)
				m_brushBG = new System.Drawing.SolidBrush(e.CellStyle.BackColor);
			if (m_brushText == null)
				m_brushText = new System.Drawing.SolidBrush(e.CellStyle.ForeColor);
			if (m_brushBGSel == null)
				m_brushBGSel = new System.Drawing.SolidBrush(e.CellStyle.SelectionBackColor);
			if (m_brushTextSel == null)
				m_brushTextSel = new System.Drawing.SolidBrush(e.CellStyle.SelectionForeColor);
			if (m_penGrid == null)
				m_penGrid = new System.Drawing.Pen(dataGridView1.GridColor);
		}

		/// <summary>
		/// Level-2 rows draw one value, from the column named by m_sMergedColumn_ValueColumnName,
		/// across all visible columns from the start column to the end column.
		/// </summary>
		private void dataGridView1_CellPainting_Level2(object sender, System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
		{
			string sStartCol;
			string sEndCol;
			string sValueCol;
			sStartCol = this.m_sMergedColumn_StartColumnName;
			sEndCol = this.m_sMergedColumn_EndColumnName;
			sValueCol = this.m_sMergedColumn_ValueColumnName;

			int iStartCol;
			int iEndCol;
			iStartCol = this.dataGridView1.Columns[sStartCol].Index;
			iEndCol = this.dataGridView1.Columns[sEndCol].Index;

			int x_Col;
			int width_Cols;

			x_Col = 0;
			width_Cols = 0;

			int x_Headers = this.dataGridView1.RowHeadersVisible ? this.dataGridView1.RowHeadersWidth : 0;

			bool bSelected = ((e.State & (DataGridViewElementStates.Selected)) != 0);

			object o = this.dataGridView1["ColumnID", e.RowIndex].Value;
			Int64 iID = System.Convert.ToInt64(o);
			// The connection-name column still gets the CPU bar when the row carries a positive
			// ID.
			if (this.dataGridView1.Columns["ColumnCustomName"].Index == e.ColumnIndex && e.RowIndex >= 0 && this.m_oViewerManager != null && iID > 0)
			{
				dataGridView1_CellPainting_Level0_CPU(iID, sender, e, 0);
			}
			if (e.ColumnIndex >= iStartCol && e.ColumnIndex <= iEndCol)
			{
				// Sums the widths of the visible columns in the range, and the widths of those
				// left of the current cell. For example, with visible widths 50, 80 and 60, the
				// middle cell gets x_Col 50 and a text rectangle 190 wide.
				for (int i = iStartCol; i <= iEndCol; i++)
				{
					System.Windows.Forms.DataGridViewColumn c = this.dataGridView1.Columns[i];
					if (c.Visible) // Magically this is proof for collapsed tree.
					{
						width_Cols += c.Width;
						if (i < e.ColumnIndex)
							x_Col += c.Width;
					}
				}

				dataGridView1_CellPainting_CheckPens(e);
				e.Graphics.FillRectangle(bSelected ? m_brushBGSel : m_brushBG, e.CellBounds);
				e.Graphics.DrawLine(m_penGrid, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right, e.CellBounds.Bottom - 1); // This won't draw bottom border

				System.Drawing.Rectangle r = e.CellBounds;
				// The text rectangle is shifted left by x_Col and clipped to this cell. Each cell
				// draws its own slice of the same string, and together the slices read as one
				// merged cell.
				r.X -= x_Col;
				r.Width = width_Cols;

				System.Drawing.StringFormat oStringFormat;
				oStringFormat = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.LineLimit);
				oStringFormat.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
				e.Graphics.IntersectClip(e.CellBounds);
				string sValue = "";
				try
				{
					// Line breaks become spaces so the value stays on one line. A missing value
					// leaves the text empty.
					sValue = this.dataGridView1[sValueCol, e.RowIndex].Value.ToString().Replace('\r', ' ').Replace('\n', ' ');
				}
				catch
				{
				}
				r.Y += 2;
				r.Height -= 2;
				e.Graphics.DrawString(sValue, this.dataGridView1.Font, bSelected ? m_brushTextSel : m_brushText, r, oStringFormat);
				e.Graphics.ResetClip();
				// Marking the cell Handled stops the grid from drawing its own content over the
				// merged text.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Entry point for custom cell painting. Header cells (negative row index), the period with
		/// no viewer manager, and row levels other than 0 to 2 keep the grid's default painting.
		/// </summary>
		private void dataGridView1_CellPainting(object sender, System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
		{
			if (e.RowIndex < 0)
				return;
			if (this.m_oViewerManager == null)
				return;

			FBScannerGridRow row;
	
			row = this.dataGridView1.RowAt(e.RowIndex);
			if (row != null)
			{
				switch (row.iLevel)
				{
				case 0:
					dataGridView1_CellPainting_Level0(sender, e);
					return;
				case 1:
					dataGridView1_CellPainting_Level1(sender, e);
					return;
				case 2:
					dataGridView1_CellPainting_Level2(sender, e);
					return;
				default:
					return;
				}
			}
		}

		/// <summary>
		/// Earlier painting logic for level-2 rows. It builds the merged rectangle from the
		/// displayed rectangles of the PID to User columns and draws the PID value and the expand
		/// icon there.
		/// </summary>
		private void dataGridView1_CellPainting_Old(object sender, System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
		{
			Int64 iID = 0;
			int iCPU = 0;
			int iPriority = 0;
			int iPriorityExp = 0;
			
			if (this.m_oViewerManager != null)
			{
				if (e.RowIndex >= 0)
				{
					FBScannerGridRow row;
					row = this.dataGridView1.RowAt(e.RowIndex);
					if (row != null)
					{
						if (row.iLevel == 2)
						{
							string sStartCol;
							string sEndCol;
							string sValueCol;
							sStartCol = "ColumnPID";
							sEndCol = "ColumnUser";
							sValueCol = "ColumnPID";
							int iStartCol;
							int iEndCol;
							iStartCol = this.dataGridView1.Columns[sStartCol].Index;
							iEndCol = this.dataGridView1.Columns[sEndCol].Index;

							System.Drawing.RectangleF r = new System.Drawing.RectangleF();

							int x_Col;
							int x_Headers = this.dataGridView1.RowHeadersVisible ? this.dataGridView1.RowHeadersWidth : 0;
							x_Col = 0;

							if (e.ColumnIndex >= iStartCol && e.ColumnIndex <= iEndCol)
							{
								System.Drawing.Brush brush_Gray;
								brush_Gray = new System.Drawing.SolidBrush(this.dataGridView1.DefaultCellStyle.BackColor);
								System.Drawing.Pen penGrid;
								penGrid = new System.Drawing.Pen(this.dataGridView1.GridColor);
								e.Graphics.FillRectangle(brush_Gray, e.CellBounds.Left, e.CellBounds.Top, e.CellBounds.Width, e.CellBounds.Height);
								e.Graphics.DrawLine(penGrid, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right, e.CellBounds.Bottom - 1); // This won't draw bottom border
						
								int iIndex_LastValid = -1;
								for (int i = iStartCol; i <= iEndCol; i++)
								{
									System.Drawing.Rectangle rc = this.dataGridView1.GetCellDisplayRectangle(i, e.RowIndex, true);
									// A partly scrolled-out column shows less than its full width.
									// The hidden part is added to x_Col so the icon position can
									// allow for it.
									x_Col += this.dataGridView1.Columns[i].Width - rc.Width;
									if (rc.Width > 0)
									{
										if (r.Height == 0)
											r = rc;
										else
											r.Width = r.Width + rc.Width;
										iIndex_LastValid = i;
									}
								}
								if (iIndex_LastValid > 0 && r.Width > 0)
								{
									System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.DarkGreen);

									System.Drawing.StringFormat stringFormat = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.LineLimit);
									e.Graphics.DrawString(this.dataGridView1[sValueCol, e.RowIndex].Value.ToString(), this.dataGridView1.Font, System.Drawing.Brushes.Black, r, stringFormat);
									if (this.dataGridView1.ExpandIcon != null)
										e.Graphics.DrawImage(this.dataGridView1.ExpandIcon, r.Left + x_Headers - x_Col + 4, r.Bottom - 18, 11, 11);
								}
								e.Handled = true;
							}
						}
					}
					if (row.iLevel == 0)
					{
						try
						{
							object o = this.dataGridView1["ColumnID", e.RowIndex].Value;
							iID = System.Convert.ToInt64(o);
						}
						catch (Exception exc)
						{
							MyError.ErrorLog("Exception: " + exc);
						}
						if (iID > 0)
							this.m_oViewerManager.GetCD_ClientData(iID, out iCPU, out iPriority, out iPriorityExp);
					}
				}
			}

			return;
		}

		/// <summary>
		/// Paints level-0 rows: the CPU bar in the connection-name column, the ping strip in
		/// ColumnPing, and in column 0 a type icon followed by the outgoing and incoming activity
		/// icons.
		/// </summary>
		private void dataGridView1_CellPainting_Level0(object sender, System.Windows.Forms.DataGridViewCellPaintingEventArgs e)
		{
			Int64 iID = 0;
			bool bSelected = ((e.State & (DataGridViewElementStates.Selected)) != 0);

			try
			{
				object o = this.dataGridView1["ColumnID", e.RowIndex].Value;
				iID = System.Convert.ToInt64(o);

				if (this.dataGridView1.Columns["ColumnCustomName"].Index == e.ColumnIndex && e.RowIndex >= 0 && this.m_oViewerManager != null && iID > 0)
				{
					dataGridView1_CellPainting_Level0_CPU(iID, sender, e, 0);
				}
				if (this.dataGridView1.Columns["ColumnPing"].Index == e.ColumnIndex && e.RowIndex >= 0 && this.m_oViewerManager != null && iID > 0)
				{
					dataGridView1_CellPainting_Level0_Ping(iID, sender, e);
				}

				if (e.RowIndex >= 0)
				{
					FBScannerGridRow row;
					row = this.dataGridView1.RowAt(e.RowIndex);

					System.Drawing.Image imageLevel = null;
					int iLevelImageTop = 0;
					// Object type 1 shows the collapse or expand icon depending on bOpened, type
					// 14 shows the attention icon and type 7 the lightning icon. Each sets its own
					// top offset.
					if (row.iObjectType == 1)
					{
						imageLevel = row.bOpened ? this.dataGridView1.CollapseIcon : this.dataGridView1.ExpandIcon;
						iLevelImageTop = 3;
					}

					// Attention mark support
					if (row.iObjectType == 14)
					{
						imageLevel = this.dataGridView1.AttentionIcon;
						iLevelImageTop = 1;
					}

					if (row.iObjectType == 7)
					{
						imageLevel = this.dataGridView1.LightningIcon;
						iLevelImageTop = 1;
					}

					System.Drawing.Image imageIn;
					System.Drawing.Image imageOut;
					imageIn = null;
					imageOut = null;
					// Activity is computed only for connected rows that are not attention rows.
					// The results are also stored on the row in bLastActivityR and bLastActivityL.
					if (row.bConnected && row.iObjectType != 14)
					{
						row.bLastActivityR = LastActivityRow(row, true);
						row.bLastActivityL = LastActivityRow(row, false);
						imageIn = row.bLastActivityR ? this.dataGridView1.IconRL : this.dataGridView1.IconRH;
						imageOut = row.bLastActivityL ? this.dataGridView1.IconLL : this.dataGridView1.IconLH;
					}

					if (e.ColumnIndex == 0)
					{
						int iLeftOffset = 0;

						dataGridView1_CellPainting_CheckPens(e);
						e.Graphics.FillRectangle(bSelected ? m_brushBGSel : m_brushBG, e.CellBounds);
						e.Graphics.DrawLine(m_penGrid, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right, e.CellBounds.Bottom - 1); // This won't draw bottom border
						if (imageLevel != null)
						{
							e.Graphics.DrawImage(imageLevel, e.CellBounds.Left + 4, e.CellBounds.Top + iLevelImageTop, imageLevel.Width, imageLevel.Height);
							// When a type icon is present, the activity icons move 18 pixels
							// right. The outgoing icon sits 4 pixels from that start and the
							// incoming icon 14 pixels from it.
							iLeftOffset += 18;
						}
						if (row.bConnected)
						{
							if (imageOut != null)
								e.Graphics.DrawImage(imageOut, e.CellBounds.Left + 4 + iLeftOffset, e.CellBounds.Top + 2, imageOut.Width, imageOut.Height);
							if (imageIn != null)
								e.Graphics.DrawImage(imageIn, e.CellBounds.Left + 14 + iLeftOffset, e.CellBounds.Top + 2, imageIn.Width, imageIn.Height);
						}
						// Only column 0 is fully painted here. Other columns fall through to
						// default painting.
						e.Handled = true;
					}
				}
			}
			catch (Exception exc)
			{
				MyError.ErrorLog("Exception: " + exc);
			}
		}
		#endregion
	}
}
