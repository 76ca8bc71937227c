/*
 * Runs the monitor form's grid column filtering, the column-visibility menu and its registry
 * persistence, UI language switching, and the enabling and showing of menu and toolbar items.
 * Clicking a column header builds a filter popup by appending value items after its four fixed
 * items. Closing the popup trims it back to those four. Clicking an item edits that column's
 * filter list in FBScannerFilter, using the column index kept in m_iFilter_Show_Column, and then
 * calls CheckFilter. Column width and visibility are read from and written to a GridView registry
 * subkey. Context and main menu items are shown or hidden from the level-0 ancestor of the row
 * being used, and ToolStrip_Access_Apply enables them according to what the viewer manager
 * permits.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Globalization;
using System.Threading;

using Microsoft.Win32;


using FBScannerConnections;
using FBScannerPublic;
using FBScannerPublic.Connection;
using FBScannerGridStyleControls;

namespace FBScannerViewer
{
    public partial class FormMonitor : Form
    {

        /// <summary>
        /// Builds and opens the auto-filter popup under the clicked header. In a column's
        /// FBScannerFilter list, an empty list means no values are excluded, so the value items are
        /// checked against it and the item at index 2 is checked when the list is empty. Value
        /// items are always appended after the four fixed items, starting at index 4, which the
        /// ItemClicked and Closing handlers rely on.
        /// </summary>
        private void dataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {

            Int32 iFilter_X;
            Int32 i;

            // A negative index is the row-header column, which has no filter.
            if (e.ColumnIndex < 0) return;

            try
            {
                FBScannerGrid o_Grid = (FBScannerGrid)sender;
                FBScannerGridColumn o_Column = (FBScannerGridColumn)o_Grid.Columns[e.ColumnIndex];
                if (!o_Column.AutoFilterVisible) return;

                // Stores the column for contextMenuStripFilter_ItemClicked, because the menu item
                // events do not carry the column.
                m_iFilter_Show_Column = e.ColumnIndex;

                iFilter_X = 0;

                List<String> lo_Check = null;

                // This is the live list owned by the grid, not a copy, so clearing it below
                // changes the filter itself.
                lo_Check = o_Grid.FBScannerFilter[e.ColumnIndex];


                for (i = 0; (i < o_Column.Index && i < o_Grid.FirstDisplayedScrollingColumnIndex); i++)
                {
                    DataGridViewColumn o_C = o_Grid.Columns[i];
                    if (!o_C.Visible) continue;
                    if (!o_C.Frozen) break;
                    iFilter_X += o_C.Width;
                }

                // Adds visible columns from the first displayed scrolling column up to the clicked
                // one. For a frozen clicked column left of that point, this loop does not run.
                for (i = o_Grid.FirstDisplayedScrollingColumnIndex; i < e.ColumnIndex; i++)
                {
                    DataGridViewColumn o_C = o_Grid.Columns[i];
                    if (!o_C.Visible) continue;
                    iFilter_X += o_C.Width;
                }
                // Compensates for the part of the first scrolling column that is scrolled out of
                // view, but only when the clicked column lies in the scrolling area.
                if (e.ColumnIndex >= o_Grid.FirstDisplayedScrollingColumnIndex) iFilter_X -= o_Grid.FirstDisplayedScrollingColumnHiddenWidth;

                // Fixed layout the handlers assume: index 0 is a text box, index 2 is the item
                // that clears the filter, and index 3 is a separator before the value items.
                ToolStripTextBox subtool_Box = (ToolStripTextBox)contextMenuStripFilter.Items[0];

                ToolStripMenuItem subtool_Blank = (ToolStripMenuItem)contextMenuStripFilter.Items[2];
                ToolStripSeparator subtool_Separator = (ToolStripSeparator)contextMenuStripFilter.Items[3];

                subtool_Box.Text = "";

                // Column 0 offers the grid's filter statements rather than cell values, and hides
                // the clear item and its separator.
                if ( e.ColumnIndex == 0 )
                    {
                        List<String> l_Filters = dataGridView1.FilterStatements(false);
                    
                        subtool_Blank.Visible = false;
                        subtool_Separator.Visible = false;

                        foreach (String s_Filter in l_Filters)
                        {
                            ToolStripMenuItem oItem = (ToolStripMenuItem)contextMenuStripFilter.Items.Add(s_Filter);

                            if (lo_Check.IndexOf(s_Filter) >= 0) oItem.Checked = true;

                        }
                    
                    }
                else
                {

                    // Gathers the distinct cell texts of the column, with null shown as an empty
                    // string so blank cells can be filtered too.
                    List<String> l_Filters = new List<String>();

                    for (int ri = 0; ri < o_Grid.Rows.Count; ri++)
                        {
                        FBScannerGridRow o_Row = o_Grid.RowAt(ri);
                        
                        // For columns other than 0, only level-0 rows supply values, so child rows
                        // do not add entries.
                        if ( o_Row.iLevel != 0 && e.ColumnIndex > 0 ) continue;
                        if ( o_Row.iLevel != 2 && e.ColumnIndex == 0) continue;
                        Object o_Value = o_Row.Cells[e.ColumnIndex].Value; String s_Value;
                        s_Value = o_Value == null ? "" : o_Value.ToString();
                        if (l_Filters.IndexOf (s_Value) < 0) l_Filters.Add(s_Value);
                        }
                    // Numeric columns are sorted through CompareStringAsInt32 so that, for
                    // example, "9" can come before "10". Plain string sorting would put "10"
                    // first.
                    if (o_Column.AutoFilterSort == AutoFilterSortType.AsInt32)
                        {
                        l_Filters.Sort(FBScannerPublic. MyHelper.CompareStringAsInt32);
                        }
                    else l_Filters.Sort();

                    Boolean bAllChecked = true;

                    foreach (String s_Filter in l_Filters)
                        {
                        ToolStripMenuItem oItem = (ToolStripMenuItem)contextMenuStripFilter.Items.Add(s_Filter);

                        if (lo_Check.IndexOf(s_Filter) >= 0) oItem.Checked = true;
                        else bAllChecked = false;

                        } // foreach: items


                    // A list that contains every offered value excludes nothing, so it is reduced
                    // to the empty "no filter" form. For example, with values A and B and the list
                    // {A, B}, the list becomes empty and the clear item is shown checked.
                    if (bAllChecked) lo_Check.Clear();

                    subtool_Blank.Visible = true;
                    subtool_Blank.Checked = lo_Check.Count == 0;
                    subtool_Separator.Visible = true;

                    }// if <> 0

                // Shown relative to the grid, just below the header row, at the x offset computed
                // above.
                contextMenuStripFilter.Show((Control)sender, new Point (iFilter_X,o_Grid.ColumnHeadersHeight) );

            }
            catch (Exception ex)
            {
                FBScannerPublic.MyError.ErrorLog("Exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Removes the value items added when the popup was built, leaving the four fixed items, so
        /// the next header click starts again at index 4.
        /// </summary>
        private void contextMenuStripFilter_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            ContextMenuStrip oms = (ContextMenuStrip)sender;
            while (oms.Items.Count > 4) oms.Items.RemoveAt(oms.Items.Count - 1);
        }

        /// <summary>
        /// Updates the filter list of the column stored in m_iFilter_Show_Column from the clicked
        /// item and sets the column's AutoFilterIsSet flag to match, then reapplies the filter.
        /// </summary>
        private void contextMenuStripFilter_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

            ContextMenuStrip oms = (ContextMenuStrip)sender;
            ToolStripMenuItem oItem = (ToolStripMenuItem)e.ClickedItem;

            // Guards against a click before any header has opened the popup.
            if (m_iFilter_Show_Column < 0) return;
            List<String> lo_Check = dataGridView1.FBScannerFilter[m_iFilter_Show_Column];

            // The clear item empties the list, which shows every value again.
            if (oms.Items.IndexOf(e.ClickedItem) == 2)
                {
                    lo_Check.Clear();
                    ((FBScannerGridColumn)dataGridView1.Columns[m_iFilter_Show_Column]).AutoFilterIsSet = false;
                }
            else
                if (oItem.Checked)
                    {
                        // An empty list means every value is shown, so unchecking one value puts
                        // every other value item into the list. Example: with items A, B and C and
                        // an empty list, clicking checked B yields {A, C}.
                        if (lo_Check.Count == 0)
                            {
                            for (int i = 4; i < oms.Items.Count; i++)
                                {
                                if (oms.Items[i] != oItem)
                                    {
                                    lo_Check.Add(oms.Items[i].Text);
                                    ((FBScannerGridColumn)dataGridView1.Columns[m_iFilter_Show_Column]).AutoFilterIsSet = true;
                                    }
                                }
                            }
                        else
                            {
                            // Otherwise only this value is removed. When the list becomes empty,
                            // AutoFilterIsSet is turned off.
                            lo_Check.Remove(e.ClickedItem.Text);
                            ((FBScannerGridColumn)dataGridView1.Columns[m_iFilter_Show_Column]).AutoFilterIsSet = lo_Check.Count > 0;
                            }
                    }
                else
                    {
                    // A value that is already in the list is left unchanged, and only the filter
                    // is rechecked.
                    if (lo_Check.IndexOf(e.ClickedItem.Text) < 0)
                        {
                        // True while adding this value would still leave at least one offered
                        // value out. The offered values are the items past index 3, so their count
                        // is Items.Count - 4. Example: 3 values and a list of {A} gives 1 < 2, so
                        // B is added. A list of {A, B} gives 2 < 2, which is false.
                        Boolean bMark = lo_Check.Count < (oms.Items.Count - 4 - 1);

                        // For columns other than 0, a list that would cover every value is cleared
                        // instead, keeping the empty-list form. Column 0 adds the value anyway,
                        // and its flag then follows bMark.
                        if (bMark || m_iFilter_Show_Column == 0 )
                            {
                            lo_Check.Add(e.ClickedItem.Text);
                            ((FBScannerGridColumn)dataGridView1.Columns[m_iFilter_Show_Column]).AutoFilterIsSet = bMark;
                            }
                        else
                            {
                            lo_Check.Clear();
                            ((FBScannerGridColumn)dataGridView1.Columns[m_iFilter_Show_Column]).AutoFilterIsSet = false;
                            }

                        }
                    }
            // Runs after every click, including ones that changed nothing.
            dataGridView1.CheckFilter();
        }

        /// <summary>
        /// Reapplies localized resources to each control by its Name and then to its children,
        /// depth first. Errors for a control, such as a name with no matching resources, are
        /// swallowed so the remaining controls still get their resources.
        /// </summary>
        private void ChangeCulture_After(ComponentResourceManager resources, Control.ControlCollection lo_ctrl)
        {
            foreach (Control ctrl in lo_ctrl)
            {
                try
                {
                    resources.ApplyResources(ctrl, ctrl.Name);
                }
                catch { }
                if (ctrl.Controls.Count > 0)
                {
                    ChangeCulture_After(resources, ctrl.Controls);
                }
            }

        }


        private void ChangeCulture_After(Boolean b_FirstTime)
        {
            ApplyResources(b_FirstTime);
        }


        /// <summary>
        /// On startup (b_FirstTime true), switches the current thread's culture and UI culture and
        /// then applies resources. Later calls only pass the culture name to
        /// ViewerManagerInstant.SetUILanguage and tell the user a restart is needed, so the running
        /// form keeps its culture. A culture name that CultureInfo rejects throws, and the
        /// exception is logged here.
        /// </summary>
        private void ChangeCulture(String s_Culture, Boolean b_FirstTime)
        {
            try
            {

                if (!b_FirstTime)
                {
                    ViewerManagerInstant.SetUILanguage(s_Culture);
                    MessageBox.Show(this, FBScannerViewer.Properties.Resources.Message_NeedRestartApp, this.Text);
                }
                else
                {
                    System.Globalization.CultureInfo newCulture = new CultureInfo(s_Culture);

                    System.Threading.Thread.CurrentThread.CurrentCulture = newCulture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = newCulture;

                    ChangeCulture_After(b_FirstTime);

                }


            }
            catch (Exception oEx)
            {
                FBScannerPublic.MyError.ErrorLog("Exception: " + oEx.ToString());
            }

        }

        private CultureInfo[] GetSupportedCultureInfos()
        {
            ResourceManager rm = new ResourceManager(this.GetType());

            // Asks the manager for a neutral-culture resource before the invariant set is looked
            // up without creating it.
            object oo = rm.GetObject(toolStripComboBoxMainServer.Name, CultureInfo.InvariantCulture);

            System.Resources.ResourceSet defaultSet = rm.GetResourceSet(CultureInfo.InvariantCulture, false, false);

            ArrayList a = new ArrayList();

            foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures))
            {
                System.Resources.ResourceSet set = rm.GetResourceSet(ci, false, true);

                if (set != defaultSet) a.Add(ci);
            }

            // The loaded resource sets are released before returning, because this manager is used
            // only here.
            rm.ReleaseAllResources();

            return ((CultureInfo[])a.ToArray(typeof(CultureInfo)));
        }

        private void ApplyResources(Boolean b_FirstTime)
        {


        }


        /// <summary>
        /// The clicked item's Name is used as the culture name. The loop then checks only the
        /// language entry whose Name matches and unchecks the others.
        /// </summary>
        private void toolStripMenuItemLanguageItem_Click(object sender, EventArgs e)
        {

            ToolStripMenuItem oItem = (ToolStripMenuItem)sender;

            ChangeCulture(oItem.Name, false);

            foreach (ToolStripMenuItem oLanguage in toolStripMainMenuItemLanguage.DropDownItems)
                {
                    oLanguage.Checked = oLanguage.Name == oItem.Name;
                }

            
        }

        /// <summary>
        /// Clicking the button part of the split button opens the drop-down, the same as clicking
        /// its arrow.
        /// </summary>
        private void toolStripSplitButtonLanguage_Click(object sender, EventArgs e)
        {
            ToolStripSplitButton oButton = (ToolStripSplitButton)sender;
            oButton.ShowDropDown();
        }

        /// <summary>
        /// Gives other code access to the form's grid.
        /// </summary>
        public FBScannerGrid DataGridViewMain()
        {
            return this.dataGridView1;
        }

        private void toolStripLabelBuyNow_Click(object sender, EventArgs e)
        {
            // BUYNOW
            Navigate("https://secure.shareit.com/shareit/product.html?productid=YOUR_PRODUCT_ID");
        }

        /// <summary>
        /// Names of the columns that get no entry in the Columns menu. Any name not listed here
        /// returns false and receives an entry.
        /// </summary>
        public static Boolean Columns_FilterExcept(String s_ColumnName)
        {
            if (s_ColumnName == "ColumnPrepareTime") return true;
            if (s_ColumnName == "ColumnExecuteTime") return true;
            if (s_ColumnName == "ColumnCPUTime") return true;

            if (s_ColumnName == "ColumnLatestRetaining") return true;
            if (s_ColumnName == "ColumnRetainingTime") return true;
            if (s_ColumnName == "ColumnFetchCount") return true;
            if (s_ColumnName == "ColumnReceived") return true;
            if (s_ColumnName == "ColumnSended") return true;
            if (s_ColumnName == "ColumnIcon") return true;
            if (s_ColumnName == "ColumnID") return true;
            if (s_ColumnName == "ColumnPing") return true;
            if (s_ColumnName == "ColumnCustomName") return true;
            return false;
        }

        /// <summary>
        /// Adds one menu entry per column that is not excluded. The entry name is the column name
        /// with the "toolStripMenuItemColumn_" prefix, which toolStripMenuItemColumn_Click strips
        /// to find the column again. The checked state starts from the column's current visibility,
        /// so call this after visibility has been restored.
        /// </summary>
        private void Columns_FillMainMenu()
        {

            foreach (DataGridViewColumn oColumn in dataGridView1.Columns)
            {
                ToolStripMenuItem oNewItem = new ToolStripMenuItem();
                if (!Columns_FilterExcept(oColumn.Name))
                    {
                        oNewItem.Name = "toolStripMenuItemColumn_" + oColumn.Name;
                        oNewItem.Size = new System.Drawing.Size(152, 22);
                        oNewItem.Text = oColumn.HeaderText;
                        oNewItem.Checked = oColumn.Visible;
                        oNewItem.Click += new EventHandler(this.toolStripMenuItemColumn_Click);
                        toolStripMainMenuItemColumns.DropDownItems.Add(oNewItem);
                    }

            }

        }


        private void toolStripMenuItemColumn_Click(object sender, EventArgs e)
        {

            try
            {
                ToolStripMenuItem oColumn = (ToolStripMenuItem)sender;

                // Recovers the column name by removing the prefix that Columns_FillMainMenu added
                // to the entry's Name.
                String sColumnName = oColumn.Name.Replace("toolStripMenuItemColumn_", "");

                foreach (DataGridViewColumn oCell in dataGridView1.Columns)
                    {
                    if (oCell.Name != sColumnName) continue;
                    // Toggles the menu check and the column's visibility together, then saves the
                    // layout at once rather than waiting for the form to close.
                    oColumn.Checked = !oColumn.Checked;
                    oCell.Visible = oColumn.Checked;

                    Columns_ToRegistry();
                    }
            }
            catch (Exception oEx)
            {
                FBScannerPublic.MyError.ErrorLog("Exception: " + oEx.ToString());
            }
        }

        /// <summary>
        /// Columns returning false are always hidden, and their stored width and visibility are
        /// neither read nor written.
        /// </summary>
        private Boolean Columns_VisibleInBuild(String s_ColumnName)
        {
            if (s_ColumnName == "ColumnID") return false;
            if (s_ColumnName == "ColumnPrepareTime") return false;
            if (s_ColumnName == "ColumnExecuteTime") return false;
            if (s_ColumnName == "ColumnCPUTime") return false;

            if (s_ColumnName == "ColumnLatestRetaining") return false;
            if (s_ColumnName == "ColumnRetainingTime") return false;
            if (s_ColumnName == "ColumnFetchCount") return false;
            if (s_ColumnName == "ColumnReceived") return false;
            if (s_ColumnName == "ColumnSended") return false;

            return true;
        }

        /// <summary>
        /// Restores width and visibility from the per-user GridView subkey. A value is applied only
        /// when ReadRegKeyUser_Int32 reports success, so a missing entry keeps the designer
        /// default. The shared wValue is read only on success, so a leftover value from a previous
        /// column is never applied.
        /// </summary>
        private void Columns_FromRegistry()
        {
            String sRegKeyGrid = ViewerManagerInstant.sRegKeyUserMy + @"\GridView\";

            Int32 wValue=0;
            foreach (DataGridViewColumn oColumn in dataGridView1.Columns)
            {
                if (!Columns_VisibleInBuild(oColumn.Name))
                {
                    oColumn.Visible = false;
                    continue;
                }

                if (MyRegistry.ReadRegKeyUser_Int32(sRegKeyGrid, oColumn.Name + "_Width", ref wValue)) oColumn.Width = wValue;
                // Any stored value above 0 means visible, matching the 1 or 0 written by
                // Columns_ToRegistry.
                if (MyRegistry.ReadRegKeyUser_Int32(sRegKeyGrid, oColumn.Name + "_Visible", ref wValue)) oColumn.Visible = wValue > 0 ? true : false;
            }
            
        }

        /// <summary>
        /// Writes width and visibility for every column except those hidden by
        /// Columns_VisibleInBuild, using the same "&lt;column name&gt;_Width" and "_Visible" value
        /// names that Columns_FromRegistry reads.
        /// </summary>
        private void Columns_ToRegistry()
        {

            String sRegKeyGrid = ViewerManagerInstant.sRegKeyUserMy + @"\GridView\";
            // The GridView subkey is checked before the first write.
            MyRegistry.RegKeyUser_CheckSubKey(sRegKeyGrid, true);
            foreach (DataGridViewColumn oColumn in dataGridView1.Columns)
            {
                if (!Columns_VisibleInBuild(oColumn.Name)) continue;
                MyRegistry.WriteRegKeyUser_Int32(sRegKeyGrid, oColumn.Name + "_Width", oColumn.Width);
                MyRegistry.WriteRegKeyUser_Int32(sRegKeyGrid, oColumn.Name + "_Visible", oColumn.Visible ? 1 : 0);
            }

        }

        /// <summary>
        /// Saves the column layout before disconnecting.
        /// </summary>
        private void FormMonitor_FormClosing(object sender, FormClosingEventArgs e)
        {

            Columns_ToRegistry ();

            Disconnect();
            // Blocks until mutexGrid can be acquired and then releases it at once, so closing
            // cannot go ahead while another holder of the mutex is still using it.
            Boolean g = mutexGrid.WaitOne();
            mutexGrid.ReleaseMutex();

        }

        private void dataGridView1_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {

        }


        /// <summary>
        /// Prepares the grid context menu for the row under the last right-click. Every
        /// row-specific item is hidden first, so any early return leaves them hidden. The row found
        /// by the hit test is stored in iRMouseDown_Row, which handlers such as
        /// toolStripMenuItemPlanId_Click use later.
        /// </summary>
        private void ContextMenuGrid_SetVisibility()
        {
            if (mouseBtn != MouseButtons.Right) return;

            toolStripMenuItemPriority.Visible = false;
            toolStripSeparatorPriority.Visible = false;

            toolStripMenuItemDisconnect.Visible = false;
            toolStripMenuItemKillProcess.Visible = false;

            toolStripMenuItemLatestQuery.Visible = false;

            toolStripMenuItemPingId.Visible = false;
            toolStripMenuItemLockedDependencies.Visible = false;

            toolStripMenuItemPlanId.Visible = false;
            toolStripMainMenuItemExtractPlans.Visible = false;


            // Ping-all is only enabled when the grid has rows.
            if (dataGridView1.RowCount == 0)
                {
                    toolStripMenuItemPingAll.Enabled = false;
                }
            else
                {
                    toolStripMenuItemPingAll.Enabled = true;
                }

            viewStyleToolStripMenuItem.Visible = false;
            toolStripSeparator10.Visible = false;

            // mousePosition is in grid coordinates. Clicks on headers or empty space return here
            // with only the general items left visible.
            DataGridView.HitTestInfo oHTI = dataGridView1.HitTest(mousePosition.X, mousePosition.Y);
            if (oHTI.Type != DataGridViewHitTestType.Cell) return;
            iRMouseDown_Row = oHTI.RowIndex;


            FBScannerGridRow o_Row = (FBScannerGridRow)dataGridView1.RowAt(oHTI.RowIndex);
            FBScannerGridRow o_RowMaster = null;
            if (o_Row == null) return;



            // Row-specific actions act on the level-0 ancestor. From a child row, the parent chain
            // is walked up. If it ends at a row without a parent that is still not level 0, there
            // is no ancestor to act on and nothing more is shown.
            if (o_Row.iLevel == 0) o_RowMaster = o_Row;
            else
            {
                o_RowMaster = o_Row;
                while (o_RowMaster.iLevel != 0 && o_RowMaster.oParentRow != null) o_RowMaster = o_RowMaster.oParentRow;

                if (o_RowMaster.iLevel != 0) o_RowMaster = null;
            }

            if (o_RowMaster == null) return;
            ViewerManagerInstant  oVM = m_oViewerManager;
            if (oVM == null) return;

            // The locked-dependencies item appears only when the server snapshot has the
            // SS_LOCKED_DEPENDENCIES bit set in iServerStyle.
            if ((oVM.aoCDSnapShot.iServerStyle & (int)FBScannerConnections.CommGlobals.SERVER_STYLE.SS_LOCKED_DEPENDENCIES) > 0) toolStripMenuItemLockedDependencies.Visible = true;           
            toolStripMenuItemPlanId .Visible = false;
            toolStripMainMenuItemExtractPlans.Visible = false;
            toolStripMenuItemDisconnect.Visible = true;
            toolStripMenuItemLatestQuery.Visible = true;

            // Priority and kill need an ancestor with a process id above 0. Without one, the
            // latest-query item stays visible for any row. With one, it is shown only when the
            // clicked row is itself level 0.
            Int32 iPID = o_RowMaster.iPID;
            Boolean bAttachment = o_Row.iLevel == 0;

            if (iPID <= 0)
            {
                toolStripMenuItemPriority.Visible = false;
                toolStripSeparatorPriority.Visible = false;

                toolStripMenuItemKillProcess.Visible = false;
            }
            else
            {
                toolStripMenuItemPriority.Visible = true;
                toolStripSeparatorPriority.Visible = true;
                toolStripMenuItemKillProcess.Visible = true;

                toolStripMenuItemPriorityHigh.Checked = false;
                toolStripMenuItemPriorityAboveNormal.Checked = false;
                toolStripMenuItemPriorityNormal.Checked = false;
                toolStripMenuItemPriorityBelowNormal.Checked = false;
                toolStripMenuItemPriorityLow.Checked = false;

                toolStripMenuItemLatestQuery.Visible = bAttachment;
                toolStripMenuItemPlanId.Visible = false;
                toolStripMainMenuItemExtractPlans.Visible = false;
                // Checks the priority entry that matches the ancestor's iPriority. 08 and 06 are
                // plain decimal 8 and 6, because C# has no octal literals. Any other value leaves
                // all five entries unchecked.
                switch (o_RowMaster.iPriority)
                {
                    case 14: toolStripMenuItemPriorityHigh.Checked = true; break;
                    case 12: toolStripMenuItemPriorityAboveNormal.Checked = true; break;
                    case 10: toolStripMenuItemPriorityNormal.Checked = true; break;
                    case 08: toolStripMenuItemPriorityBelowNormal.Checked = true; break;
                    case 06: toolStripMenuItemPriorityLow.Checked = true; break;
                }
            }

            // An empty client address hides the ping item. Otherwise the address is put into the
            // item's text.
            String sClientIP = o_RowMaster.Cells["ColumnClient_IP"].Value.ToString();
            if (sClientIP.Length == 0)
            {
                toolStripMenuItemPingId.Visible = false;
            }
            else
            {
                toolStripMenuItemPingId.Visible = true;
                toolStripMenuItemPingId.Text = "Ping " + sClientIP;
            }

        }

        private void ContextMenuGrid_Access_Apply()
        {
            ToolStrip_Access_Apply();
        }

        /// <summary>
        /// Syncs the toolbar, menus and status bar with m_bConnected. When connected, a server
        /// address not yet in the server combo is added to both the combo and the stored address
        /// list, and it is recorded as the last address. When disconnected, the grid is cleared and
        /// the status texts are reset. Both paths reset bDenyNewConnections to false.
        /// </summary>
        private void ToolStrip_SetVisibility()
        {
            if (m_bConnected)
            {
                String sTo = m_sConnectedTo;

                if (toolStripComboBoxMainServer == null) return;
                if (toolStripComboBoxMainServer.Items == null) return;

                int i = toolStripComboBoxMainServer.Items.IndexOf(sTo);
                if (i < 0)
                {
                    ViewerManagerInstant.AddAddress(sTo);
                    toolStripComboBoxMainServer.Items.Add(sTo);
                }

                ViewerManagerInstant.SetLastAddress(sTo);

                toolStripStatusLabelLeft.Text = m_sConnectedTo;
                toolStripButtonDisconnect.Enabled = true;
                disconnectToolStripMenuItem.Enabled = true;
                comboBoxLog.Enabled = true;


                toolStripSplitButtonDenyNewConnections.Enabled = true;
                toolStripButtonMainDisconnectSome.Enabled = true;
                toolStripMenuItemDisconnectSome.Enabled = true;
                toolStripMenuItemForm_DisconnectSome.Enabled = true;
                toolStripLabelMainOC.Enabled = true;
                toolStripLabelMainOAT.Enabled = true;
                bDenyNewConnections = false;

            }
            else
            {

                ClearGrid();
                toolStripStatusLabelLeft.Text = FBScannerViewer.Properties.Resources.Viewer_Disconnected;
                toolStripButtonDisconnect.Enabled = false;
                disconnectToolStripMenuItem.Enabled = false;
                comboBoxLog.Enabled = false;

                toolStripSplitButtonDenyNewConnections.Enabled = false;
                toolStripButtonMainDisconnectSome.Enabled = false;
                toolStripMenuItemDisconnectSome.Enabled = false;
                toolStripMenuItemForm_DisconnectSome.Enabled = false;
                toolStripLabelMainOC.Enabled = false;
                toolStripLabelMainOAT.Enabled = false;

                toolStripStatusLabelConInfo.Text = "";
                toolStripStatusLabelTrInfo.Text = "";
                toolStripStatusLabelStInfo.Text = "";

                notifyIcon1.Text = "FBScanner\ndisconnected";
                
                bDenyNewConnections = false;

            }

        }
        
        private void ToolStrip_Access_Apply(ToolStripItem o_Item, Int32 i_Command)
        {
            ToolStrip_Access_Apply(o_Item, i_Command, 0 /* not used */);
        }

        /// <summary>
        /// Enables the item only if the viewer manager's CheckAccess allows the command and
        /// parameter. Without a manager, the item's state is left as it is.
        /// </summary>
        private void ToolStrip_Access_Apply(ToolStripItem o_Item, Int32 i_Command, Int64 i_Param)
        {
            ViewerManagerInstant oVM = m_oViewerManager;
            if (oVM == null) return;

            if (!oVM.CheckAccess(i_Command, i_Param))
            {
                o_Item.Enabled = false;
                return;
            }

            o_Item.Enabled = true;
        }

        /// <summary>
        /// Applies access rights to each context-menu and main-menu item in pairs. The priority
        /// items are checked using the priority class values as their command codes.
        /// </summary>
        private void ToolStrip_Access_Apply()
        {
            if (m_oViewerManager == null) return;

            ToolStrip_Access_Apply(toolStripMenuItemDisconnect, (int)CONNECTION_COMMANDS.CMD_DISCONNECT);
            ToolStrip_Access_Apply(toolStripMainMenuItemDisconnect, (int)CONNECTION_COMMANDS.CMD_DISCONNECT);

            ToolStrip_Access_Apply(toolStripMenuItemDisconnectSome, (int)CONNECTION_COMMANDS.CMD_DISCONNECT);
            ToolStrip_Access_Apply(toolStripMainMenuItemDisconnectAll, (int)CONNECTION_COMMANDS.CMD_DISCONNECT);
            ToolStrip_Access_Apply(toolStripButtonMainDisconnectSome, (int)CONNECTION_COMMANDS.CMD_DISCONNECT);

            ToolStrip_Access_Apply(toolStripMenuItemKillProcess, (int)CONNECTION_COMMANDS.CMD_KILL_ATTACHMENT);
            ToolStrip_Access_Apply(toolStripMainMenuItemKillProcess, (int)CONNECTION_COMMANDS.CMD_KILL_ATTACHMENT);

            ToolStrip_Access_Apply(toolStripMenuItemLatestQuery, (int)CONNECTION_COMMANDS.CMD_LATEST_QUERY);
            ToolStrip_Access_Apply(toolStripMainMenuItemLatestQuery, (int)CONNECTION_COMMANDS.CMD_LATEST_QUERY);

            ToolStrip_Access_Apply(toolStripMenuItemLockedDependencies, (int)CONNECTION_COMMANDS.CMD_LOCKED_DEPENDENCIES);

            ToolStrip_Access_Apply(toolStripMenuItemPingId, (int)CONNECTION_COMMANDS.CMD_PING);
            ToolStrip_Access_Apply(toolStripMainMenuItemPing, (int)CONNECTION_COMMANDS.CMD_PING);
            ToolStrip_Access_Apply(toolStripMenuItemPingAll, (int)CONNECTION_COMMANDS.CMD_PING_ALL);
            ToolStrip_Access_Apply(toolStripMainMenuItemPingAll, (int)CONNECTION_COMMANDS.CMD_PING_ALL);

            ToolStrip_Access_Apply(toolStripMenuItemPriorityHigh, (int)FBScannerPublic.ProcessInformations.PRIORITY_CLASS.HIGH_PRIORITY_CLASS);
            ToolStrip_Access_Apply(toolStripMainMenuItemPriorityHigh, (int)FBScannerPublic.ProcessInformations.PRIORITY_CLASS.HIGH_PRIORITY_CLASS);
            ToolStrip_Access_Apply(toolStripMenuItemPriorityAboveNormal, (int)FBScannerPublic.ProcessInformations.PRIORITY_CLASS.ABOVE_NORMAL_PRIORITY_CLASS);
            ToolStrip_Access_Apply(toolStripMainMenuItemPriorityAboveNormal, (int)FBScannerPublic.ProcessInformations.PRIORITY_CLASS.ABOVE_NORMAL_PRIORITY_CLASS);
            ToolStrip_Access_Apply(toolStripMenuItemPriorityNormal, (int)FBScannerPublic.ProcessInformations.PRIORITY_CLASS.NORMAL_PRIORITY_CLASS);
            ToolStrip_Access_Apply(toolStripMainMenuItemPriorityNormal, (int)FBScannerPublic.ProcessInformations.PRIORITY_CLASS.NORMAL_PRIORITY_CLASS);
            ToolStrip_Access_Apply(toolStripMenuItemPriorityBelowNormal, (int)FBScannerPublic.ProcessInformations.PRIORITY_CLASS.BELOW_NORMAL_PRIORITY_CLASS);
            ToolStrip_Access_Apply(toolStripMainMenuItemPriorityBelowNormal, (int)FBScannerPublic.ProcessInformations.PRIORITY_CLASS.BELOW_NORMAL_PRIORITY_CLASS);
            ToolStrip_Access_Apply(toolStripMenuItemPriorityLow, (int)FBScannerPublic.ProcessInformations.PRIORITY_CLASS.IDLE_PRIORITY_CLASS);
            ToolStrip_Access_Apply(toolStripMainMenuItemPriorityLow, (int)FBScannerPublic.ProcessInformations.PRIORITY_CLASS.IDLE_PRIORITY_CLASS);

            ToolStrip_Access_Apply(toolStripMenuItemDenyNewClientConnections, (int)CONNECTION_COMMANDS.CMD_ALLOW);
            ToolStrip_Access_Apply(toolStripMenuItemAllowClientConnections, (int)CONNECTION_COMMANDS.CMD_CLOSE);            
        
        }

        /// <summary>
        /// Reads whether profiling is currently on from the SS_PROFILER_ENABLED bit of the
        /// snapshot's iServerStyle, inverts it, and sends CMD_ALLOW to turn it on or CMD_CLOSE to
        /// turn it off, with ALLOW_PROFILER as the parameter.
        /// </summary>
        private void toolStripMenuItemProfilerCollectData_Click(object sender, EventArgs e)
        {
            ViewerManagerInstant oVM = m_oViewerManager;
            if (oVM == null) return;
            Boolean bEnabled = ((oVM.aoCDSnapShot.iServerStyle & (Int32)FBScannerConnections.CommGlobals.SERVER_STYLE.SS_PROFILER_ENABLED) > 0);
             bEnabled = !bEnabled;
            oVM.SendData(bEnabled ? (Int32)CONNECTION_COMMANDS.CMD_ALLOW : (Int32)CONNECTION_COMMANDS.CMD_CLOSE, (Int64)FBScannerConnections.CommGlobals.ALLOW_PROFILER);

        }

        private void toolStripMenuItemProfilerShowResult_Click(object sender, EventArgs e)
        {
            ViewerManagerInstant oVM = m_oViewerManager;
            if (oVM == null) return;
            
            // A non-null formProfilerResult means the result dialog is already open, so a second
            // request is ignored.
            if (formProfilerResult != null) return;

            try
            {
                // The profile request is sent before the modal dialog opens. The field is cleared
                // after ShowDialog returns, which allows the dialog to be opened again.
                if (oVM != null) oVM.SendData((Int32)CONNECTION_COMMANDS.CMD_PROFILE, 0 /* not used */);
                formProfilerResult = new FormProfilerResult(this);
                formProfilerResult.ShowDialog(this);
                formProfilerResult = null;
            }
            catch (Exception oEx)
            {
                FBScannerPublic.MyError.ErrorLog("Exception: " + oEx.ToString());
            }
        }

        private void toolStripMenuItemProfilerClearData_Click(object sender, EventArgs e)
        {
            // Nothing is sent unless the user answers Yes.
            if (System.Windows.Forms.DialogResult.Yes != MessageBox.Show(this, FBScannerViewer.Properties.Resources.Message_Profiler_ClearData_Question, this.Text, MessageBoxButtons.YesNo)) return;
            ViewerManagerInstant oVM = m_oViewerManager;
            if (oVM == null) return;
            oVM.SendData((Int32)CONNECTION_COMMANDS.CMD_PROFILE_CLEAR, 0 /* not used */);
        }

        private void toolStripMenuItemPlanId_Click(object sender, EventArgs e)
        {

            ViewerManagerInstant oVM = m_oViewerManager;
            if (oVM == null) return;

            // Uses the row stored by ContextMenuGrid_SetVisibility at the last right-click, not
            // the current selection.
            FBScannerGridRow o_Row = (FBScannerGridRow)GetConnect_OnRow(iRMouseDown_Row);
            if (o_Row == null) return;

            // Sends the on or off command according to the item's Checked state, together with the
            // row's iID.
            oVM.SendData(toolStripMenuItemPlanId .Checked ? (Int32)CONNECTION_COMMANDS.CMD_PLAN_INFORMATION_ON : (Int32)CONNECTION_COMMANDS.CMD_PLAN_INFORMATION_OFF, (Int64)(o_Row.iID), 1);

        }

        private void transactionsToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Each priority handler passes its priority class to menuItemPID_Click.
        /// </summary>
        private void belowAboveNormalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            menuItemPID_Click(sender, e, FBScannerPublic.ProcessInformations.PRIORITY_CLASS.BELOW_NORMAL_PRIORITY_CLASS);
        }

        private void highToolStripMenuItem_Click(object sender, EventArgs e)
        {
            menuItemPID_Click(sender, e, FBScannerPublic.ProcessInformations.PRIORITY_CLASS.HIGH_PRIORITY_CLASS);
        }

        private void aboveNormalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            menuItemPID_Click(sender, e, FBScannerPublic.ProcessInformations.PRIORITY_CLASS.ABOVE_NORMAL_PRIORITY_CLASS);
        }

        private void lowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            menuItemPID_Click(sender, e, FBScannerPublic.ProcessInformations.PRIORITY_CLASS.IDLE_PRIORITY_CLASS);
        }

        private void normalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            menuItemPID_Click(sender, e, FBScannerPublic.ProcessInformations.PRIORITY_CLASS.NORMAL_PRIORITY_CLASS);
        }

        /// <summary>
        /// Refreshes the main menu each time it is about to drop down, so it reflects the currently
        /// selected row.
        /// </summary>
        private void connectionsToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            MainMenu_SetVisibility();
        }



        /// <summary>
        /// Main-menu counterpart of ContextMenuGrid_SetVisibility, driven by CurrentRow rather than
        /// a hit test. It uses the same ancestor walk, process-id test and iPriority mapping, and
        /// applies no access checks.
        /// </summary>
        private void MainMenu_SetVisibility()
        {
            toolStripMainMenuItemLatestQuery .Visible = false;
            toolStripMainMenuItemPriority.Visible = false;

            FBScannerGridRow o_Row = (FBScannerGridRow)dataGridView1.CurrentRow;
            FBScannerGridRow o_RowMaster = null;
            if (o_Row == null) return;



            if (o_Row.iLevel == 0) o_RowMaster = o_Row;
            else
            {
                o_RowMaster = o_Row;
                while (o_RowMaster.iLevel != 0 && o_RowMaster.oParentRow != null) o_RowMaster = o_RowMaster.oParentRow;

                if (o_RowMaster.iLevel != 0) o_RowMaster = null;
            }

            if (o_RowMaster == null) return;

            ViewerManagerInstant oVM = m_oViewerManager;
            if (oVM == null) return;

            toolStripMainMenuItemLatestQuery.Visible = true;

            Int32 iPID = o_RowMaster.iPID;
            Boolean bAttachment = (o_Row.iLevel == 0);

            if (iPID > 0)
            {

                toolStripMainMenuItemPriority.Visible = true;
                toolStripMainMenuItemPriorityHigh.Checked = false;
                toolStripMainMenuItemPriorityAboveNormal.Checked = false;
                toolStripMainMenuItemPriorityNormal.Checked = false;
                toolStripMainMenuItemPriorityBelowNormal.Checked = false;
                toolStripMainMenuItemPriorityLow.Checked = false;

                toolStripMainMenuItemLatestQuery.Visible = bAttachment;
                switch (o_RowMaster.iPriority)
                {
                    case 14: toolStripMainMenuItemPriorityHigh.Checked = true; break;
                    case 12: toolStripMainMenuItemPriorityAboveNormal.Checked = true; break;
                    case 10: toolStripMainMenuItemPriorityNormal.Checked = true; break;
                    case 08: toolStripMainMenuItemPriorityBelowNormal.Checked = true; break;
                    case 06: toolStripMainMenuItemPriorityLow.Checked = true; break;
                }
            }
        }

        private void oATToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OAT_Click();
        }

        private void oldestConnectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OC_Click();
        }

        private void toolStripMainMenuItemAbout_Click(object sender, EventArgs e)
        {
            FormAbout oAbout = new FormAbout(this);
            oAbout.ShowDialog(this);
        }

        /// <summary>
        /// The three view-style handlers set GridViewStyle to 0, 1 and 2 respectively.
        /// </summary>
        private void toolStripMainMenuItemViewStyleConnectionsOnly_Click(object sender, EventArgs e)
        {
            GridViewStyle = 0;
            
        }

        private void toolStripMainMenuItemViewStyleNoTrans_Click(object sender, EventArgs e)
        {
            GridViewStyle = 1;

        }

        private void toolStripMailMenuItemViewStyleFull_Click(object sender, EventArgs e)
        {
            GridViewStyle = 2;
        }
        
    }
}
