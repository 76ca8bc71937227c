/*
 * Paints merged cells in the monitor grid, keeps those merged cells selected and navigable as a
 * block, and handles the grid's context menu, main toolbar and tray menu actions. Row-based
 * commands resolve a row through iRMouseDown_Row or the current row, copy m_oViewerManager into a
 * local, stop when it is null, and pass a numbered operation plus an ID to SendData, logging any
 * exception. Properties such as GridViewStyle, CodePage, bDenyNewConnections and the three
 * counters store their field and then call an after-change method that updates menus, labels, the
 * grid and the ViewerManagerInstant settings. Grid scans and merged-cell selection changes run
 * while holding mutexGrid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Imaging;

using System.Runtime;

using System.Net.WebSockets;
using System.Net.Sockets;

using FBScannerPublic;
using FBScannerGridStyleControls;

namespace FBScannerViewer
{
    // https://docs.microsoft.com/en-us/dotnet/framework/winforms/advanced/how-to-make-a-windows-forms-application-with-multiple-threads

    public partial class FormMonitor : Form
    {
        #region Grid Events

        // Shows all data in a cell: implements its own drawing method to not use empty default cell area
        private void dataGridView1_CellPainting_Level1(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // The merged span runs from the start column to the end column by index; the text
            // drawn across it comes from a separate value column in the same row.
            string sMergedColumn_StartColumnName = m_sMergedColumn_StartColumnName;
            string sMergedColumn_EndColumnName = m_sMergedColumn_EndColumnName;
            string sMergedColumn_ValueColumnName = m_sMergedColumn_ValueColumnName;
            int iMergedColumn_Start = dataGridView1.Columns[sMergedColumn_StartColumnName].Index;
            int iMergedColumn_End = dataGridView1.Columns[sMergedColumn_EndColumnName].Index;

            int iLeftOffset = 0;
            int iWidth = 0;

            // Read here but not used later in this method.
            int iRowHeaderWidth = 0;
            if (dataGridView1.RowHeadersVisible)
            {
                iRowHeaderWidth = dataGridView1.RowHeadersWidth;
            }

            bool bSelected = ((e.State & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected);

            // Each cell of the span paints its own slice of one shared string, so the whole span
            // reads as a single wide cell.
            if (e.ColumnIndex >= iMergedColumn_Start && e.ColumnIndex <= iMergedColumn_End)
            {
                // iWidth sums the widths of the visible span columns, and iLeftOffset sums only
                // those left of the painted cell. With visible widths 100, 50 and 80 and the
                // middle cell being painted, iLeftOffset is 100 and iWidth is 230.
                for (int i = iMergedColumn_Start; i <= iMergedColumn_End; ++i)
                {
                    DataGridViewColumn oColumn = dataGridView1.Columns[i];
                    if (oColumn.Visible)
                    {
                        iWidth += oColumn.Width;

                        if (i < e.ColumnIndex)
                            iLeftOffset += oColumn.Width;
                    }
                }

                // Called before the background brushes and grid pen below are used.
                dataGridView1_CellPainting_CheckPens(e);

                e.Graphics.FillRectangle((bSelected) ? m_brushBGSel : m_brushBG, e.CellBounds);
                // The bottom grid line is drawn by hand because e.Handled set below suppresses the
                // grid's own painting, borders included.
                e.Graphics.DrawLine(m_penGrid, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right, e.CellBounds.Bottom - 1);

                Rectangle oRect = e.CellBounds;

                // Shifting the rectangle left by the offset and widening it to the full span makes
                // the string start at the span's left edge; the clip below keeps only this cell's
                // part.
                oRect.X -= iLeftOffset;
                oRect.Width = iWidth;

                StringFormat oFormat = new StringFormat(StringFormatFlags.LineLimit);
                oFormat.Trimming = StringTrimming.EllipsisCharacter;
                e.Graphics.IntersectClip(e.CellBounds);

                // Line breaks become spaces so a multi-line value stays on one line, ending in an
                // ellipsis when the span is too narrow.
                string sFull = dataGridView1[sMergedColumn_ValueColumnName, e.RowIndex].Value.ToString();
                sFull = sFull.Replace('\r', ' ');
                sFull = sFull.Replace('\n', ' ');

                // A 2-pixel top inset for the text.
                oRect.Y += 2;
                oRect.Height -= 2;

                e.Graphics.DrawString(sFull, dataGridView1.Font, (bSelected) ? m_brushTextSel : m_brushText, oRect, oFormat);

                e.Graphics.ResetClip();

                // Stops the default cell painting, which would otherwise overwrite the merged
                // text.
                e.Handled = true;
            }
            else if (e.RowIndex >= 0 && e.ColumnIndex == 2)
            {
                // For data rows, column 2 only gets its font set before default painting, which
                // then runs because Handled is left false. LastActivityRow decides bold or normal
                // on every paint of that cell.
                FBScannerGridRow oRow = (FBScannerGridRow)dataGridView1.RowAt(e.RowIndex);

                int iCellIndex = 2;

                oRow.bLastActivityL = LastActivityRow(oRow, false);
                oRow.Cells[iCellIndex].Style.Font = (oRow.bLastActivityL) ? FBScannerGridRow.fontBold : FBScannerGridRow.fontNormal;
            }
        }

        #endregion

        #region Context menu actions

        /// <summary>
        /// Stores the position and button of the last mouse press for other handlers.
        /// </summary>
        private void dataGridView1_MouseDown(object sender, MouseEventArgs e)
        {
            mousePosition = new Point(e.X, e.Y);
            mouseBtn = e.Button;
        }

        /// <summary>
        /// Runs each time the grid menu is about to open: item visibility is set first, then the
        /// access rules are applied.
        /// </summary>
        private void contextMenuStripGrid_Opening(object sender, CancelEventArgs e)
        {
            ContextMenuGrid_SetVisibility();

            ContextMenuGrid_Access_Apply();
        }

        private void toolStripMenuItemPriorityHigh_Click(object sender, EventArgs e)
        {
            // Each priority item passes its priority class, cast to int, into the shared
            // menuItemPID_Click handler.
            menuItemPID_Click(sender, e, (int)FBScannerData.INSTANCE_PRIORITY_CLASS.HIGH_PRIORITY_CLASS);
        }

        private void toolStripMenuItemProrityAboveNormal_Click(object sender, EventArgs e)
        {
            menuItemPID_Click(sender, e, (int)FBScannerData.INSTANCE_PRIORITY_CLASS.ABOVE_NORMAL_PRIORITY_CLASS);
        }

        private void toolStripMenuItemPriorityNormal_Click(object sender, EventArgs e)
        {
            menuItemPID_Click(sender, e, (int)FBScannerData.INSTANCE_PRIORITY_CLASS.NORMAL_PRIORITY_CLASS);
        }

        private void toolStripMenuItemPriorityBelowNormal_Click(object sender, EventArgs e)
        {
            menuItemPID_Click(sender, e, (int)FBScannerData.INSTANCE_PRIORITY_CLASS.BELOW_NORMAL_PRIORITY_CLASS);
        }

        private void toolStripMenuItemPriorityLow_Click(object sender, EventArgs e)
        {
            menuItemPID_Click(sender, e, (int)FBScannerData.INSTANCE_PRIORITY_CLASS.IDLE_PRIORITY_CLASS);
        }

        /// <summary>
        /// Asks for confirmation and then sends a shutdown-and-remove request for the client on the
        /// right-clicked row. Nothing happens when no row was right-clicked, no manager exists, or
        /// GetID_OnRow returns 0.
        /// </summary>
        private void toolStripMenuItemDisconnect_Click(object sender, EventArgs e)
        {
            if (iRMouseDown_Row < 0)
                return;

            ViewerManagerInstant oViewerManager = m_oViewerManager;

            if (oViewerManager == null)
                return;

            try
            {
                string sName;
                long lID = GetID_OnRow(iRMouseDown_Row, out sName);
                if (lID == 0)
                    return;

                // The dialog text carries the client name from GetID_OnRow; Yes is the default
                // button.
                DialogResult dgResult = MessageBox.Show(this,

                    Properties.Resources.Message_Disconnect_Question +
                        "\n\n" +
                        Properties.Resources.Message_Client + "\t" + sName,

                    Properties.Resources.Message_Disconnect_Header,

                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1

                    );

                if (dgResult == System.Windows.Forms.DialogResult.Yes && oViewerManager != null)
                {
                    oViewerManager.SendData((int)FBScannerData.SPECIAL_OPERATION.EMPLOYEE_SHUTDOWN_AND_REMOVE_, lID);
                }
            }
            catch (Exception ex)
            {
                FBScannerPublic.MyError.ErrorLog("Exception: " + ex);
            }
        }

        /// <summary>
        /// For a row whose iLevel is not 0, sets the Selected flag of every cell in the merged span
        /// at once. The span is selected only when b_Prev is false and the given cell lies inside
        /// it; in every other case the whole span is deselected. Rows with iLevel 0 are left as
        /// they are.
        /// </summary>
        private void Refresh_MergedCells(DataGridViewRow o_CurrentRow, DataGridViewCell o_CurrentCell, bool b_Prev)
        {
            if (o_CurrentRow == null)
                return;

            if (o_CurrentCell == null)
                return;

            string sMergedColumn_StartColumnName = m_sMergedColumn_StartColumnName;
            string sMergedColumn_EndColumnName = m_sMergedColumn_EndColumnName;
            int iMergedColumn_Start = dataGridView1.Columns[sMergedColumn_StartColumnName].Index;
            int iMergedColumn_End = dataGridView1.Columns[sMergedColumn_EndColumnName].Index;

            // The flags are changed while holding mutexGrid; the catch keeps an exception from
            // skipping ReleaseMutex.
            mutexGrid.WaitOne();

            try
            {

                FBScannerGridRow oRow = (FBScannerGridRow)o_CurrentRow;
                if (oRow.iLevel != 0)
                {
                    int iColumn = o_CurrentCell.OwningColumn.Index;

                    bool bSelected = !b_Prev &&
                        (iMergedColumn_Start <= iColumn && iColumn <= iMergedColumn_End);

                    for (int i = iMergedColumn_Start; i <= iMergedColumn_End; ++i)
                    {
                        oRow.Cells[i].Selected = bSelected;
                    }
                }
            }
            catch (Exception ex)
            {
                FBScannerPublic.MyError.ErrorLog("Exception: " + ex);
            }

            mutexGrid.ReleaseMutex();
        }

        /// <summary>
        /// The previous cell's span is cleared before the new one is selected, so moving within the
        /// same row ends with the span selected rather than cleared.
        /// </summary>
        private void dataGridView1_CurrentCellChanged(object sender, EventArgs e)
        {
            if (m_oCurrentRow_Prev != null && m_oCurrentCell_Prev != null)
                Refresh_MergedCells(m_oCurrentRow_Prev, m_oCurrentCell_Prev, true);

            Refresh_MergedCells(dataGridView1.CurrentRow, dataGridView1.CurrentCell, false);

            // The current row and cell are kept so the next change can clear this span.
            m_oCurrentRow_Prev = dataGridView1.CurrentRow;
            m_oCurrentCell_Prev = dataGridView1.CurrentCell;

            Refresh_Command();
        }

        /// <summary>
        /// Confirms with the user and sends a kill-process request for the right-clicked row's ID.
        /// Only IDs above 0 are sent.
        /// </summary>
        private void toolStripMenuItemKillProcess_Click(object sender, EventArgs e)
        {
            if (iRMouseDown_Row < 0)
                return;

            ViewerManagerInstant oViewerManager = m_oViewerManager;

            if (oViewerManager == null)
                return;

            try
            {
                string sName;
                long lID = GetID_OnRow(iRMouseDown_Row, out sName);
                if (lID <= 0 || lID <= 0)
                    return;

                DialogResult dgResult = MessageBox.Show(this,

                    Properties.Resources.Message_KillProcess_Question +
                        "\n\n" +
                        Properties.Resources.Message_Client + "\t" + sName,

                    Properties.Resources.Message_KillProcess_Header,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1
                    );

                if (dgResult == System.Windows.Forms.DialogResult.Yes)
                {
                    // m_oViewerManager is read again after the modal dialog, because the field may
                    // have changed while the dialog was open.
                    oViewerManager = m_oViewerManager;
                    if (oViewerManager != null)
                    {
                        oViewerManager.SendData((int)FBScannerData.SPECIAL_OPERATION.OPERATION_KILL_PROCESS, lID);
                    }
                }
            }
            catch (Exception ex)
            {
                FBScannerPublic.MyError.ErrorLog("Exception: " + ex);
            }
        }

        /// <summary>
        /// Shows the dialog modally, owned by this form; the toolbar and tray handlers below do the
        /// same.
        /// </summary>
        private void toolStripMenuItemDisconnectSome_Click(object sender, EventArgs e)
        {
            FormDisconnectSome oForm = new FormDisconnectSome(this);
            oForm.ShowDialog(this);
        }

        private void toolStripMenuItemDatabaseAdministrator_Click(object sender, EventArgs e)
        {
            // Every view-style handler only assigns GridViewStyle; its setter updates the
            // checkmarks and the grid.
            GridViewStyle = (int)FBScannerData.VIEW_STYLE.VIEW_STYLE_MONITORING;
        }

        private void toolStripMenuItemDatabaseDeveloper_Click(object sender, EventArgs e)
        {
            GridViewStyle = (int)FBScannerData.VIEW_STYLE.VIEW_STYLE_DEVELOPMENT;
        }

        /// <summary>
        /// Requests the latest query of the current row's ID, shows the query dialog modally, and
        /// after it closes sends a matching close request. The formLatestQuery field blocks a
        /// second dialog while one is open and lets restore-from-tray reach it; it is reset once
        /// ShowDialog returns.
        /// </summary>
        private void toolStripMenuItemLatestQuery_Click(object sender, EventArgs e)
        {
            if (iRMouseDown_Row < 0)
                return;

            ViewerManagerInstant oViewerManager = m_oViewerManager;

            if (oViewerManager == null)
                return;

            if (formLatestQuery != null)
                return;

            try
            {
                // Unlike the other context actions, the ID is taken from CurrentRow rather than
                // from iRMouseDown_Row, which is only checked as a guard.
                FBScannerGridRow oRow = (FBScannerGridRow)dataGridView1.CurrentRow;
                long lID = (oRow != null) ? oRow.iID : 0;
                if (lID != 0)
                {
                    oViewerManager = m_oViewerManager;
                    if (oViewerManager != null)
                    {
                        oViewerManager.SendData((int)FBScannerData.SPECIAL_OPERATION.EMPLOYEE_GET_QUERY, lID);
                    }

                    formLatestQuery = new FormLatestQuery(this, GetRowTitle(oRow));
                    formLatestQuery.ShowDialog(this);
                    formLatestQuery = null;

                    oViewerManager = m_oViewerManager;
                    if (oViewerManager != null)
                    {
                        oViewerManager.SendData((int)FBScannerData.SPECIAL_OPERATION.EMPLOYEE_GET_QUERY_CLOSE, lID);
                    }
                }
            }
            catch (Exception ex)
            {
                FBScannerPublic.MyError.ErrorLog("Exception: " + ex);
            }
        }

        #endregion

        /// <summary>
        /// Assigning a value, even the same one, reruns On_GridViewStyle_AfterChange.
        /// </summary>
        public int GridViewStyle
        {
            get { return m_iGridViewStyle; }
            set
            {
                m_iGridViewStyle = value;
                On_GridViewStyle_AfterChange();
            }
        }

        /// <summary>
        /// Keeps the context menu and main menu checkmarks in line with the style, so exactly one
        /// item in each group is checked for a known style. The grid and the static
        /// ViewerManagerInstant setting are then updated.
        /// </summary>
        private void On_GridViewStyle_AfterChange()
        {
            // context menu
            toolStripMenuItemDatabaseAdministrator.Checked = (GridViewStyle == (int)FBScannerData.VIEW_STYLE.VIEW_STYLE_MONITORING);
            toolStripMenuItemDatabaseDeveloper.Checked = (GridViewStyle == (int)FBScannerData.VIEW_STYLE.VIEW_STYLE_DEVELOPMENT);
            toolStripMenuItemDatabaseDeveloperFull.Checked = (GridViewStyle == (int)FBScannerData.VIEW_STYLE.VIEW_STYLE_DEVELOPMENT_FULL);

            // main bar
            toolStripMainMenuItemViewStyleConnectionsOnly.Checked = (GridViewStyle == (int)FBScannerData.VIEW_STYLE.VIEW_STYLE_MONITORING);
            toolStripMainMenuItemViewStyleNoTrans.Checked = (GridViewStyle == (int)FBScannerData.VIEW_STYLE.VIEW_STYLE_DEVELOPMENT);
            toolStripMailMenuItemViewStyleFull.Checked = (GridViewStyle == (int)FBScannerData.VIEW_STYLE.VIEW_STYLE_DEVELOPMENT_FULL);

            dataGridView1.ViewStyle = m_iGridViewStyle;
            Refresh_Command();

            ViewerManagerInstant.SetGridViewStyle(m_iGridViewStyle);
        }

        /// <summary>
        /// Like GridViewStyle, each assignment pushes the value to the grid and to
        /// ViewerManagerInstant.SetCodePage.
        /// </summary>
        public int CodePage
        {
            get { return m_iCodePage; }
            set
            {
                m_iCodePage = value;
                On_CodePage_AfterChange();
            }
        }

        private void On_CodePage_AfterChange()
        {
            dataGridView1.CodePage = m_iCodePage;
            Refresh_Command();

            ViewerManagerInstant.SetCodePage(m_iCodePage);
        }

        private void toolStripMenuItemDatabaseDeveloperFull_Click(object sender, EventArgs e)
        {
            GridViewStyle = (int)FBScannerData.VIEW_STYLE.VIEW_STYLE_DEVELOPMENT_FULL;
        }

        private void toolStripButtonConnect_Click(object sender, EventArgs e)
        {
            Connect(toolStripComboBoxMainServer.Text);
        }

        private void toolStripButtonDisconnect_Click(object sender, EventArgs e)
        {
            Disconnect();
        }

        /// <summary>
        /// Sends the deny request with parameter 1. This handler and the allow handler only send;
        /// neither sets bDenyNewConnections.
        /// </summary>
        private void toolStripMenuItemDenyNewClientConnections_Click(object sender, EventArgs e)
        {
            ViewerManagerInstant oViewerManager = m_oViewerManager;

            if (oViewerManager == null)
                return;

            oViewerManager.SendData((int)FBScannerData.SPECIAL_OPERATION.SHUTDOWN_3, 1);
        }

        private void toolStripMenuItemAllowClientConnections_Click(object sender, EventArgs e)
        {
            ViewerManagerInstant oViewerManager = m_oViewerManager;

            if (oViewerManager == null)
                return;

            oViewerManager.SendData((int)FBScannerData.SPECIAL_OPERATION.SHUTDOWN_CANCEL_3, 1);
        }

        /// <summary>
        /// The setter always refreshes the menus, toolbar button and tray icon through
        /// OnDenyNewConnections_After.
        /// </summary>
        public bool bDenyNewConnections
        {
            get { return m_bDenyNewConnections; }
            set
            {
                m_bDenyNewConnections = value;
                OnDenyNewConnections_After();
            }
        }

        /// <summary>
        /// Exactly one of the allow and deny items is enabled, the one that would change the
        /// current state. The toolbar button's image, text and tooltip follow the state, and the
        /// tray icon's denied animation starts or stops with it. Toolbar access rules are applied
        /// last.
        /// </summary>
        private void OnDenyNewConnections_After()
        {
            // ContextMenu
            toolStripMenuItemAllowClientConnections.Enabled = m_bDenyNewConnections;
            toolStripMenuItemDenyNewClientConnections.Enabled = !m_bDenyNewConnections;

            // MainMenu
            if (!m_bDenyNewConnections)
            {
                m_MyTrayIcon.EndDeniedIcon();

                toolStripSplitButtonDenyNewConnections.Image = FBScannerViewer.Properties.Resources.AllowClientConnectionsG;
                toolStripSplitButtonDenyNewConnections.Text = Properties.Resources.toolstrip_NewConnections_Allowed;
                toolStripSplitButtonDenyNewConnections.ToolTipText = toolStripMenuItemAllowClientConnections.Text;
            }
            else
            {
                toolStripSplitButtonDenyNewConnections.Image = FBScannerViewer.Properties.Resources.DenyClientConnectionsRAnim;
                toolStripSplitButtonDenyNewConnections.Text = Properties.Resources.toolstrip_NewConnections_Denied;
                toolStripSplitButtonDenyNewConnections.ToolTipText = toolStripMenuItemDenyNewClientConnections.Text;

                m_MyTrayIcon.BeginDeniedIcon(ref notifyIcon1);
            }

            ToolStrip_Access_Apply();
        }

        private void toolStripMenuItemMainDatabaseAdministrator_Click(object sender, EventArgs e)
        {
            GridViewStyle = (int)FBScannerData.VIEW_STYLE.VIEW_STYLE_MONITORING;
        }

        private void toolStripMenuItemMainDatabaseDeveloperWithoutTransactions_Click(object sender, EventArgs e)
        {
            GridViewStyle = (int)FBScannerData.VIEW_STYLE.VIEW_STYLE_DEVELOPMENT;
        }

        private void toolStripMenuItemMainDatabaseDeveloperFull_Click(object sender, EventArgs e)
        {
            GridViewStyle = (int)FBScannerData.VIEW_STYLE.VIEW_STYLE_DEVELOPMENT_FULL;
        }

        private void toolStripButtonDisconnectSome_Click(object sender, EventArgs e)
        {
            FormDisconnectSome oForm = new FormDisconnectSome(this);
            oForm.ShowDialog(this);
        }

        /// <summary>
        /// Acts only when the form is minimized; it shows the form again and also restores any open
        /// query or locked-dependencies dialog.
        /// </summary>
        private void toolStripMenuItemForm_Restore_Click(object sender, EventArgs e)
        {
            if (WindowState != FormWindowState.Minimized)
                return;

            Show();
            WindowState = FormWindowState.Normal;
            if (formLatestQuery != null)
                formLatestQuery.WindowState = FormWindowState.Normal;
            if (formLockedDependencies != null)
                formLockedDependencies.WindowState = FormWindowState.Normal;

            // For system tray icon - form is shown again
            toolStripMenuItemForm_Restore.Visible = false;
        }

        private void toolStripMenuItemForm_Close_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Flips TopMost and mirrors the new value in the item's checkmark.
        /// </summary>
        private void toolStripMenuItemForm_TopMost_Click(object sender, EventArgs e)
        {
            TopMost = !TopMost;
            toolStripMenuItemForm_TopMost.Checked = TopMost;
        }

        private void toolStripMenuItemForm_DisconnectSome_Click(object sender, EventArgs e)
        {
            FormDisconnectSome oForm = new FormDisconnectSome(this);
            oForm.ShowDialog(this);
        }

        private void toolStripLabelMainOC_Click(object sender, EventArgs e)
        {
            OC_Click();
        }

        /// <summary>
        /// Moves the current cell to s_ColumnName in the given row, or to the row's first visible
        /// cell if that column is hidden. When no cell in the row is visible, the named column is
        /// made visible and then used. Errors are logged and leave the current cell unchanged.
        /// </summary>
        private void SetCurrentRow(FBScannerGridRow o_Row, string s_ColumnName)
        {
            try
            {
                DataGridViewCell oCell = o_Row.Cells[s_ColumnName];
                if (oCell.Visible)
                {
                    dataGridView1.CurrentCell = o_Row.Cells[s_ColumnName];
                }
                else
                {
                    bool bSet = false;
                    foreach (DataGridViewCell oCell2 in o_Row.Cells)
                    {
                        if (oCell2.Visible)
                        {
                            dataGridView1.CurrentCell = oCell2;
                            bSet = true;
                            break;
                        }
                    }
                    // if all cells of current row are hidden become visible column
                    // will be activated
                    if (bSet == false)
                    {
                        dataGridView1.Columns[s_ColumnName].Visible = true;

                        dataGridView1.CurrentCell = o_Row.Cells[s_ColumnName];
                    }
                }
            }
            catch (Exception ex)
            {
                MyError.ErrorLog(ex.ToString());
            }
        }

        /// <summary>
        /// Selects the visible top-level row (iLevel 0) with the earliest ColumnStart value. Rows
        /// whose value fails to convert to a date are skipped. The first parsable row is always
        /// taken, because oOldestRow is still null; after that a row replaces it only if strictly
        /// earlier, so ties keep the first row found.
        /// </summary>
        private void OC_Click()
        {
            FBScannerGridRow oOldestRow = null;
            DateTime oOldest = MyHelper.Now;

            // The scan and the selection run under mutexGrid.
            mutexGrid.WaitOne();

            foreach (FBScannerGridRow oRow in dataGridView1.Rows)
            {
                if (oRow.iLevel == 0 && oRow.Visible)
                {
                    DateTime dtRow = MyHelper.Now;
                    try
                    {
                        dtRow = Convert.ToDateTime(oRow.Cells["ColumnStart"].Value.ToString());
                    }
                    catch (Exception) { continue; }

                    if (oOldestRow == null || oOldest > dtRow)
                    {
                        oOldestRow = oRow;
                        oOldest = dtRow;
                    }
                }
            }

            if (oOldestRow != null)
            {
                SetCurrentRow(oOldestRow, "ColumnStart");
            }

            mutexGrid.ReleaseMutex();
        }

        private void OAT_Click()
        {
            OAT_Click_Full();
        }

        /// <summary>
        /// Same search as OC_Click, limited to top-level visible rows with iObjectType 8 and
        /// comparing ColumnOldestTransaction.
        /// </summary>
        private void OAT_Click_Community()
        {
            FBScannerGridRow oOldestRow = null;
            DateTime oOldest = MyHelper.Now;

            mutexGrid.WaitOne();

            foreach (FBScannerGridRow oRow in dataGridView1.Rows)
            {
                if (oRow.iLevel == 0 && oRow.iObjectType == 8 && oRow.Visible)
                {
                    DateTime dtRow = MyHelper.Now;
                    try
                    {
                        dtRow = Convert.ToDateTime(oRow.Cells["ColumnOldestTransaction"].Value.ToString());
                    }
                    catch (Exception) { continue; }

                    if (oOldestRow == null || oOldest > dtRow)
                    {
                        oOldestRow = oRow;
                        oOldest = dtRow;
                    }
                }
            }

            if (oOldestRow != null)
            {
                SetCurrentRow(oOldestRow, "ColumnOldestTransaction");
            }

            mutexGrid.ReleaseMutex();
        }

        /// <summary>
        /// Finds the earliest ColumnStart among rows with iLevel 1 and iObjectType 2 whose parent
        /// is null or visible. Read-only transactions are skipped, and so are rows whose start
        /// value cannot be parsed.
        /// </summary>
        private void OAT_Click_Full()
        {
            FBScannerGridRow oOldestRow = null;
            DateTime oOldest = MyHelper.Now;

            mutexGrid.WaitOne();

            foreach (FBScannerGridRow oRow in dataGridView1.Rows)
            {
                if (oRow.iLevel == 1 && oRow.iObjectType == 2)
                {
                    if (oRow.oParentRow == null || oRow.oParentRow.Visible)
                    {
                        DateTime dtRow = MyHelper.Now;
                        try
                        {
                            dtRow = Convert.ToDateTime(oRow.Cells["ColumnStart"].Value.ToString());
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        if (oRow.bTransactionReadOnly)
                            continue;

                        if (oOldestRow == null || oOldest > dtRow)
                        {
                            oOldestRow = oRow;
                            oOldest = dtRow;
                        }
                    }
                }
            }

            // Before selecting, the parent is marked opened and the row made visible, so
            // SetCurrentRow is not handed a hidden row. The ColumnTime cell becomes current.
            if (oOldestRow != null)
            {
                if (oOldestRow.oParentRow != null && !oOldestRow.oParentRow.bOpened)
                {
                    // client
                    oOldestRow.oParentRow.bOpened = true;
                }

                if (!oOldestRow.Visible)
                {
                    // transaction
                    oOldestRow.Visible = true;
                }

                SetCurrentRow(oOldestRow, "ColumnTime");
            }

            mutexGrid.ReleaseMutex();
        }

        private void toolStripLabelMainOAT_Click(object sender, EventArgs e)
        {
            OAT_Click();
        }

        /// <summary>
        /// The setter stores the count and refreshes the status label, possibly from a non-UI
        /// thread.
        /// </summary>
        public int iConnections
        {
            get { return m_iConnections; }
            set
            {
                m_iConnections = value;
                Connections_AfterChange();
            }
        }

        /// <summary>
        /// Off the UI thread this queues itself with BeginInvoke and returns at once. The queued
        /// call reads m_iConnections when it runs, so it shows the latest value. The label text is
        /// set only when it differs, which avoids needless redraws.
        /// </summary>
        public void Connections_AfterChange()
        {
            FormMonitor.Connections_AfterChangeDelegate oDelegate;
            
            if (this.InvokeRequired)
            {
                oDelegate = new Connections_AfterChangeDelegate(Connections_AfterChange);
                this.BeginInvoke(oDelegate);
                return;
            }

            string sData = Properties.Resources.systemTray_tooltip_MoreConnections + ": " + m_iConnections;
            if (toolStripStatusLabelConInfo.Text != sData)
                toolStripStatusLabelConInfo.Text = sData;
        }

        public int iTransactions
        {
            get { return m_iTransactions; }
            set
            {
                m_iTransactions = value;
                Transactions_AfterChange();
            }
        }

        /// <summary>
        /// Same marshalling and compare-before-set pattern as Connections_AfterChange, for the
        /// transaction counter.
        /// </summary>
        public void Transactions_AfterChange()
        {
            FormMonitor.Transactions_AfterChangeDelegate oDelegate;

            if (this.InvokeRequired)
            {
                oDelegate = new Transactions_AfterChangeDelegate(Transactions_AfterChange);
                this.BeginInvoke(oDelegate);
                return;
            }

            string sData = Properties.Resources.systemTray_tooltip_MoreTransactions + ": " + m_iTransactions;
            if (toolStripStatusLabelTrInfo.Text != sData)
                toolStripStatusLabelTrInfo.Text = sData;
        }

        public int iStatements
        {
            get { return m_iStatements; }
            set
            {
                m_iStatements = value;
                Statements_AfterChange();
            }
        }

        /// <summary>
        /// Same pattern again, for the statement counter.
        /// </summary>
        public void Statements_AfterChange()
        {
            FormMonitor.Statements_AfterChangeDelegate oDelegate;

            if (this.InvokeRequired)
            {
                oDelegate = new Statements_AfterChangeDelegate(Statements_AfterChange);
                this.BeginInvoke(oDelegate);
                return;
            }

            string sData = Properties.Resources.systemTray_tooltip_MoreStatements + ": " + m_iStatements;
            if (toolStripStatusLabelStInfo.Text != sData)
                toolStripStatusLabelStInfo.Text = sData;
        }

        /// <summary>
        /// In rows whose iLevel is not 0, the merged span acts as one cell for arrow keys and Tab.
        /// </summary>
        private void dataGridView1_KeyDown(object sender, KeyEventArgs e) 
        {
            FBScannerGridRow oRow = (FBScannerGridRow)dataGridView1.CurrentRow;
            if (oRow == null || oRow.iLevel == 0)
                return;

            DataGridViewCell oNext = null;

            string sMergedColumn_StartColumnName = m_sMergedColumn_StartColumnName;
            string sMergedColumn_EndColumnName = m_sMergedColumn_EndColumnName;
            int iMergedColumn_Start = dataGridView1.Columns[sMergedColumn_StartColumnName].Index;
            int iMergedColumn_End = dataGridView1.Columns[sMergedColumn_EndColumnName].Index;
            // These two loops narrow the span to its first and last visible columns.
            for (; iMergedColumn_Start <= iMergedColumn_End && !dataGridView1.Columns[iMergedColumn_Start].Visible; ++iMergedColumn_Start) ;
            for (; iMergedColumn_Start <= iMergedColumn_End && !dataGridView1.Columns[iMergedColumn_End].Visible; --iMergedColumn_End) ;

            if (iMergedColumn_Start == iMergedColumn_End && !dataGridView1.Columns[iMergedColumn_End].Visible)
                return;

            int iColumn = dataGridView1.CurrentCell.ColumnIndex;

            // Right or Tab before the span's last column jumps to the last column; Left or
            // Shift+Tab after the first column jumps to the first. Tab matches the first test even
            // with Shift held, but the second test then overrides it. With a span of 3 to 5 and
            // the current column 4, Shift+Tab first picks 5 and ends on 3.
            if (iMergedColumn_Start <= iColumn && iColumn <= iMergedColumn_End)
            {
                if (iColumn < iMergedColumn_End)
                {
                    if (e.KeyCode == Keys.Right || (e.KeyCode == Keys.Tab))
                    {
                        oNext = (dataGridView1.CurrentRow.Cells[iMergedColumn_End]);
                    }
                }
                if (iColumn > iMergedColumn_Start)
                {
                    if (e.KeyCode == Keys.Left || (e.KeyCode == Keys.Tab && e.Shift))
                    {
                        oNext = (dataGridView1.CurrentRow.Cells[iMergedColumn_Start]);
                    }
                }
            }
            if (oNext != null)
            {
                dataGridView1.CurrentCell = oNext;
            }
        }

        /// <summary>
        /// Text that fails to parse as an int, including empty or out-of-range text, sets CodePage
        /// to 1251; a valid number becomes the new code page.
        /// </summary>
        private void toolStripTextBoxMainCodePage_Validating(object sender, CancelEventArgs e)
        {
            ToolStripTextBox oControl = (ToolStripTextBox)sender;

            try
            {
                CodePage = Convert.ToInt32(oControl.Text);
            }
            catch (Exception)
            {
                CodePage = 1251;
            }
        }

        /// <summary>
        /// Enter applies the typed code page at once, with the same 1251 fallback as on validation.
        /// </summary>
        private void toolStripTextBoxMainCodePage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                ToolStripTextBox oControl = (ToolStripTextBox)sender;

                try
                {
                    CodePage = Convert.ToInt32(oControl.Text);
                }
                catch (Exception)
                {
                    CodePage = 1251;
                }
            }
        }

        /// <summary>
        /// Sends a locked-dependencies request for the right-clicked row's ID and shows the result
        /// dialog modally. The formLockedDependencies field blocks a second dialog and is cleared
        /// when it closes; unlike the query dialog, no close request is sent.
        /// </summary>
        private void toolStripMenuItemLockedDependencies_Click(object sender, EventArgs e)
        {
            if (iRMouseDown_Row < 0)
                return;

            ViewerManagerInstant oViewerManager = m_oViewerManager;

            if (oViewerManager == null)
                return;

            if (formLockedDependencies != null)
                return;

            try
            {
                string sName;
                long lID = GetID_OnRow(iRMouseDown_Row, out sName);
                if (lID != 0)
                {
                    if (oViewerManager != null)
                    {
                        oViewerManager.SendData((int)FBScannerData.SPECIAL_OPERATION.EMPLOYEE_GET_TRANSACTION_DELENCIES, lID);
                    }

                    formLockedDependencies = new FormLockedDependencies(this);
                    formLockedDependencies.ShowDialog(this);
                    formLockedDependencies = null;
                }
            }
            catch (Exception ex)
            {
                FBScannerPublic.MyError.ErrorLog("Exception: " + ex);
            }
        }

        #region Tray Icon

        // http://www.codeproject.com/Articles/2214/Adding-an-icon-to-the-System-Tray-using-NotifyIcon

        // http://www.dreamincode.net/forums/topic/35895-get-color-from-point/

        // https://www.codeproject.com/Articles/39128/Animated-System-Tray-Icon-for-NET

        private void toolStripSplitButtonDenyNewConnections_Click(object sender, EventArgs e)
        {
            // Clicking the button part opens the same drop-down as the arrow, where allow or deny
            // can be chosen.
            toolStripSplitButtonDenyNewConnections.ShowDropDown();
        }

        #endregion // Tray Icon

        #region Send to daemon

        /// <summary>
        /// Each SendCommand overload returns true only when a manager exists and SendData returns
        /// without throwing. Failures are logged and reported as false.
        /// </summary>
        public bool SendCommand(int i_Command, long i_ID)
        {
            ViewerManagerInstant oViewerManager = m_oViewerManager;

            if (oViewerManager == null)
                return false;

            try
            {
                oViewerManager.SendData(i_Command, i_ID);
                return true;
            }
            catch (Exception ex)
            {
                FBScannerPublic.MyError.ErrorLog("Exception: " + ex);
            }
            return false;
        }

        public bool SendCommand(int i_Command, long i_ID, string s_Data)
        {
            ViewerManagerInstant oViewerManager = m_oViewerManager;

            if (oViewerManager == null)
                return false;

            try
            {
                oViewerManager.SendData(i_Command, i_ID, s_Data);
                return true;
            }
            catch (Exception ex)
            {
                FBScannerPublic.MyError.ErrorLog("Exception: " + ex);
            }
            return false;
        }

        public bool SendCommand(int i_Command, long i_ID, long i_Param)
        {
            ViewerManagerInstant oViewerManager = m_oViewerManager;

            if (oViewerManager == null)
                return false;

            try
            {
                oViewerManager.SendData(i_Command, i_ID, i_Param);
                return true;
            }
            catch (Exception ex)
            {
                FBScannerPublic.MyError.ErrorLog("Exception: " + ex);
            }
            return false;
        }

        public bool SendCommand(int i_Command, long i_ID, byte[] ab_Data)
        {
            ViewerManagerInstant oViewerManager = m_oViewerManager;

            if (oViewerManager == null)
                return false;

            try
            {
                oViewerManager.SendData(i_Command, i_ID, ab_Data);
                return true;
            }
            catch (Exception ex)
            {
                FBScannerPublic.MyError.ErrorLog("Exception: " + ex);
            }
            return false;
        }

        #endregion // Send to daemon

        #region Ping

        private void toolStripMenuItemPingAll_Click(object sender, EventArgs e)
        {
            // ID 0 is sent for the ping-all operation.
            SendCommand((int)FBScannerData.SPECIAL_OPERATION.GET_PING_FROM_ALL_SERVER, 0);
        }

        /// <summary>
        /// Pings the server for the right-clicked row; only IDs above 0 are sent.
        /// </summary>
        private void toolStripMenuItemPingId_Click(object sender, EventArgs e)
        {

            if (iRMouseDown_Row < 0)
                return;

            ViewerManagerInstant oViewerManager = m_oViewerManager;

            if (oViewerManager == null)
                return;

            try
            {
                string sName;
                long lID = GetID_OnRow(iRMouseDown_Row, out sName);
                if (oViewerManager != null && lID > 0)
                {
                    oViewerManager.SendData((int)FBScannerData.SPECIAL_OPERATION.GET_PING_FROM_SERVER, lID);
                }
            }
            catch (Exception ex)
            {
                FBScannerPublic.MyError.ErrorLog("Exception: " + ex);
            }
        }

        #endregion // Ping

        #region Plugins

        /// <summary>
        /// Loads the plugin list and adds one menu item per plugin name. All items share one click
        /// handler, which finds the plugin by the item's Text. Item names get a fixed prefix so
        /// they stay distinct from the other menu items.
        /// </summary>
        private void LoadPlugins()
        {
            m_oPlugins.Load();
            foreach (string sPlugin in m_oPlugins.lsPlugins)
            {
                System.Windows.Forms.ToolStripMenuItem oNew = new System.Windows.Forms.ToolStripMenuItem();
                oNew.Name = "toolStripMenuItemPlugin_" + sPlugin;
                oNew.Size = new System.Drawing.Size(152, 22);
                oNew.Text = sPlugin;
                oNew.Click += new System.EventHandler(this.toolStripMenuItemPlugin_Click);
                toolStripMenuItemPlugins.DropDownItems.Add(oNew);
            }
        }

        /// <summary>
        /// Runs the chosen plugin with the right-clicked row's client data, but only when that
        /// object is a connection; other object types return without action.
        /// </summary>
        private void toolStripMenuItemPlugin_Click(object sender, EventArgs e)
        {
            if (iRMouseDown_Row < 0)
                return;

            try
            {
                System.Windows.Forms.ToolStripMenuItem oItem = (System.Windows.Forms.ToolStripMenuItem)sender;

                YaClientData oData = GetClientData_OnRow(iRMouseDown_Row);
                if (((YaClientDataObj)oData).iObjectType != (int)FBScannerData.OBJECT_TYPE.CONNECTION)
                    return;

                m_oPlugins.Click(oItem.Text, (YaClientData_Con)oData);
            }
            catch (System.Exception ex)
            {
                FBScannerPublic.MyError.ErrorLog("Exception: " + ex);
            }
        }

        #endregion // Plugins
    }
}
