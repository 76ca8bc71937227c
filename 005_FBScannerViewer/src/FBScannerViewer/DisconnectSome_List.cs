/*
 * Collects the top-level rows of a scanner grid into items that hold the values of a fixed set of
 * column names, then regroups them by the value of one chosen column. Load reads every listed
 * column plus ColumnID while holding the shared FormMonitor.mutexGrid lock. GetList_OnColumn
 * returns a fresh list with one item per distinct value, and each item carries the IDs of the
 * items that share that value. The Remove_OnID overloads, CopyFrom and MoveFrom shift items
 * between such lists. FillCombo and FillGridColumns build a column chooser and a second grid from
 * the same column list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace FBScannerViewer
{
    /// <summary>
    /// Отключить немногих.
    /// </summary>
    class DisconnectSome_List : List<DisconnectSome_Item>
    {


        /// <summary>
        /// Every new list, including each one GetList_OnColumn creates, fills its own column set
        /// here, and the order of these calls is the order that Load, the combo and the right-hand
        /// grid follow.
        /// </summary>
        public DisconnectSome_List()
        {
            ColumnAdd("ColumnDatabase");
            ColumnAdd("ColumnClient_IP");
            ColumnAdd("ColumnClient_Name");
            ColumnAdd("ColumnTime");
            ColumnAdd("ColumnInactiveTime");
            ColumnAdd("ColumnUser");
            ColumnAdd("ColumnRole");
            ColumnAdd("ColumnSubnetName");
            ColumnAdd("ColumnPing");
            ColumnAdd("ColumnCustomName");

        }

        /// <summary>
        /// Добавить колонку.
        /// </summary>
        /// <param name="s_Column">Название колонки.</param>
        void ColumnAdd(string s_Column) 
        {
            // A column for which FormMonitor.Columns_FilterExcept returns true is left out
            // entirely, so Load never reads it and no combo entry or grid column is built for it.
            if (FormMonitor.Columns_FilterExcept(s_Column))
            {
                return;
            }

            m_lsColumns.Add(s_Column); 
        }


        /// <summary>
        /// Holds grid column names, not header texts, in the order they were added; row cells and
        /// grid columns are looked up by these names.
        /// </summary>
        List<string> m_lsColumns = new List<string>();
        /// <summary>
        /// Список колонок.
        /// </summary>
        public List<string> Columns
        {
            get { return m_lsColumns; }
        }

        /// <summary>
        /// Загрузить список.
        /// </summary>
        /// <param name="o_FBScannerGrid">Таблица.</param>
        public void Load(FBScannerGridStyleControls.FBScannerGrid o_FBScannerGrid)
        {
            // One item instance is refilled for each row and passed to AddItem, which appends an
            // item constructed from it rather than the instance itself.
            DisconnectSome_Item o_Item = new DisconnectSome_Item(this);
            // Rows are read while holding the shared grid mutex; each row's failure is caught
            // inside the loop, so the release after the loop is still reached.
            FormMonitor.mutexGrid.WaitOne();
            foreach (FBScannerGridStyleControls.FBScannerGridRow r in o_FBScannerGrid.Rows)
            {
                // Only level-0 rows are collected; rows at any other level are ignored.
                if (r.iLevel == 0)
                {
                    try
                    {
                        foreach (string i_Column in m_lsColumns)
                        {
                            // A null cell becomes an empty string, so every listed column gets a
                            // value for each row.
                            object o_ = r.Cells[i_Column].Value;
                            if (o_ != null)
                            {

                                o_Item.SetValue(i_Column,
                                     o_.ToString());

                            }
                            else
                            {
                                o_Item.SetValue(i_Column, "");
                            }

                        }

                        // Convert.ToInt64 turns a null cell into 0; a value that cannot be
                        // converted throws, the exception is logged below and that row is not
                        // added.
                        long i_ID = Convert.ToInt64(r.Cells["ColumnID"].Value);
                        // Clearing first leaves exactly one ID, the current row's, on the reused
                        // item.
                        o_Item.liID.Clear();
                        o_Item.liID.Add(i_ID);

                        AddItem(o_Item);


                    }
                    catch (Exception e)
                    {
                        FBScannerPublic.MyError.ErrorLog("Exception: " + e.ToString());
                    }
                }
            }
            FormMonitor.mutexGrid.ReleaseMutex();
        }


        /// <summary>
        /// Добавление элемента. 
        /// Если такой уже есть, то идентификаторы добавляются в существующий элемент.
        /// </summary>
        public void AddItem(DisconnectSome_Item o_)
        {
            // The object casts force a reference comparison, so a match happens only when this
            // very instance is already in the list; its IDs are then merged through AddID and no
            // new entry is added.
            foreach (DisconnectSome_Item o1 in this)
            {
                if ((object)o_ == (object)o1)
                {
                    o1.AddID(o_.liID);
                    return;
                }
            }

            // When there is no match, a new item constructed from o_ is appended.
            Add(new DisconnectSome_Item(o_));
        }

        /// <summary>
        /// Получение списка по значениям из колонки.
        /// </summary>
        public DisconnectSome_List GetList_OnColumn(int i_Column)
        {
            DisconnectSome_List lo_Return = new DisconnectSome_List();
            // An index outside the column range gives an empty list instead of an exception.
            if (i_Column < 0 || i_Column >= m_lsColumns.Count) { return lo_Return; }
            string s_Column = m_lsColumns[i_Column];

            foreach (DisconnectSome_Item o_i in this)
            {
                bool b_ = false; 
                string s_ = o_i.GetValue(s_Column);
                // This is a linear search over the groups built so far; when there are no groups
                // yet, b_ stays false and a new group is created.
                foreach (DisconnectSome_Item o1 in lo_Return)
                {
                    b_ = s_ == o1.sTitle;
                    if (b_)
                    {
                        o1.AddID(o_i.liID);
                        break;
                    }
                }
                if (!b_)
                {
                    // Example: items whose values in the chosen column are A, B and A give two
                    // groups titled A and B, and the A group receives the ID lists of the first
                    // and third items.
                    DisconnectSome_Item o_1 = new DisconnectSome_Item(this);
                    o_1.sColumn = s_Column;
                    o_1.sTitle = s_;
                    o_1.AddID(o_i.liID);
                    lo_Return.Add(o_1);

                }
            }

            return lo_Return;
        }

        /// <summary>
        /// Копирование.
        /// </summary>
        public void CopyFrom(DisconnectSome_List lo_)
        {
            // Existing items are discarded, then an item constructed from each source item is
            // added in source order.
            this.Clear();
            foreach (DisconnectSome_Item o_i in lo_)
            {
                this.Add(new DisconnectSome_Item(o_i));
            }
        }

        /// <summary>
        /// Перемещение
        /// </summary>
        public void MoveFrom(DisconnectSome_List lo_)
        {
            // The same instances are appended without being rebuilt, and the source is emptied
            // afterward, so each item ends up in only one of the two lists.
            foreach (DisconnectSome_Item o_i in lo_)
            {
                this.Add(o_i);
            }
            lo_.Clear();
        }

        /// <summary>
        /// Удаление записи на основании идентификатора.
        /// </summary>
        public DisconnectSome_Item Remove_OnID(long i_ID)
        {
            // Only the first ID of each item is compared, so every item needs at least one ID.
            // Scanning from the end removes and returns the last matching item, or returns null
            // when none matches.
            for (int i_ = this.Count -1; i_ >= 0; i_--) 
            {
                DisconnectSome_Item o_i = this[i_];
                if (o_i.liID[0] == i_ID)
                {
                    this.RemoveAt(i_);
                    return o_i;
                }
            }
            return null;
        }

        /// <summary>
        /// Удаление записей, чьи IDs есть в o_.
        /// </summary>
        public DisconnectSome_List Remove_OnID(DisconnectSome_Item o_)
        {
            DisconnectSome_List lo_Return = new DisconnectSome_List();
            foreach (long i_ID in o_.liID)
            {
                // Scanning backward keeps the indexes valid after RemoveAt. Every item containing
                // the ID is removed, and a removed item cannot match a later ID, so no item
                // appears twice in the result.
                for (int i_ = Count - 1; i_ >= 0; i_--)
                {
                    DisconnectSome_Item o_i = this[i_];
                    if (o_i.liID.IndexOf(i_ID) >= 0)
                    {
                        this.RemoveAt(i_);
                        lo_Return.Add(o_i);
                    }
                }
            }

            return lo_Return;
        }

        /// <summary>
        /// Заполнить комбобокс.
        /// </summary>
        /// <param name="o_Grid">Таблица, где лежат настройки колонок.</param>
        /// <param name="_toolStripComboBox">ref. комбобокс.</param>
        public void FillCombo(FBScannerGridStyleControls.FBScannerGrid o_Grid, ref ToolStripComboBox _toolStripComboBox)
        {
            // With no columns the method returns before clearing, so the combo keeps its previous
            // items.
            if (m_lsColumns.Count == 0)
            {
                return;
            }
            _toolStripComboBox.Items.Clear();
            foreach (string s_Column in m_lsColumns)
            {
                // Entries are the grid's header texts in column-list order; a name that is not
                // found in the grid gets no entry.
                FBScannerGridStyleControls.FBScannerGridColumn o_Column = (FBScannerGridStyleControls.FBScannerGridColumn)o_Grid.Columns[s_Column];
                if (o_Column != null)
                {
                    _toolStripComboBox.Items.Add(o_Column.HeaderText);
                }
            }

        }

        /// <summary>
        /// Заполнить колонки.
        /// </summary>
        /// <param name="s_Count_Title">Подпись для колонки объединения.</param>
        public void FillGridColumns(FBScannerGridStyleControls.FBScannerGrid o_Grid, ref DataGridView o_GridRight, string s_Count_Title)
        {
            o_GridRight.Columns.Clear();
            // Column 0 holds the hidden ID and column 1 holds the count, so the listed columns
            // start at index 2.
            o_GridRight.Columns.Add("Column_ID", "" );
            o_GridRight.Columns[0].Visible = false;
            o_GridRight.Columns.Add("Column_Count", s_Count_Title);
            o_GridRight.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;

            foreach (string s_Column in m_lsColumns)
            {
                // Each listed column found in the source grid is added under the same name and
                // header text, with the source width and a minimum width of 50.
                FBScannerGridStyleControls.FBScannerGridColumn o_Column = (FBScannerGridStyleControls.FBScannerGridColumn)o_Grid.Columns[s_Column];
                if (o_Column != null)
                {
                    o_GridRight.Columns.Add(s_Column, o_Column.HeaderText);
                    o_GridRight.Columns[o_GridRight.Columns.Count - 1].MinimumWidth = 50;
                    o_GridRight.Columns[o_GridRight.Columns.Count - 1].Width = o_Column.Width;
                }
            }


        }




    }
}
