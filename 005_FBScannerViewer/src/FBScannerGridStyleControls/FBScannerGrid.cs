/*
 * Shows the objects in each batch as a three-level tree inside a flat DataGridView. Level 0 holds
 * attachment, ping and attachment-info rows, level 1 holds transaction and status rows, and level
 * 2 holds event rows. FillGrid first inserts or updates every object through FillRow and
 * AddRow_OnCD, then removes the deleted ones through RemoveRow_OnCD, then hides the ping column if
 * it is empty. A child is always inserted directly after its parent, so row order carries the
 * tree. Each row's visibility comes from ViewStyle, the Visible and bOpened flags of its
 * ancestors, and the per-column value lists in m_llsFilter.
 */
using FBScannerPublic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FBScannerGridStyleControls
{
	/// <summary>
	/// Every row must be an FBScannerGridRow, because most loops here cast each element of Rows to
	/// that type.
	/// </summary>
	public class FBScannerGrid : DataGridView
	{
		/// <summary>
		/// ViewStyle takes three values. 0 collapses attachment rows and hides levels 1 and 2. 1
		/// shows level 2 but not level 1. 2 shows both levels.
		/// </summary>
		private int m_iViewStyle;
		/// <summary>
		/// Pushed into the shared MyHelper.iCodePage only when the CodePage setter runs, so this
		/// default on its own does not reach the rows.
		/// </summary>
		private int m_iCodePage = 1251;

		/// <summary>
		/// Written on each FillGrid call and exposed read-only through iFBProtocolVersionMax.
		/// </summary>
		private int m_iFBProtocolVersionMax;
		private IContainer components;
		private Image iconCollapse;
		private Image iconRL;
		private Image iconRH;
		private Image iconLL;
		private Image iconLH;
		private Image iconAttention;
		private Image iconLightning;
		private Image iconExpand;
		private Image iconConnect;

		/// <summary>
		/// One list of allowed display values per column, indexed by column index. An empty list
		/// means that column does not filter. InitFilter rebuilds it to match Columns.Count.
		/// </summary>
		private List<List<string>> m_llsFilter = new List<List<string>>();

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}


		public FBScannerGrid()
		{
			this.InitializeComponent();
			// AddRow_OnCD clones this template, so every row the grid creates is an
			// FBScannerGridRow bound to this grid, with a height of 14.
			base.RowTemplate = new FBScannerGridRow(this);
			base.RowTemplate.Height = 14;
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new DataGridViewRow RowTemplate
		{
			get { return base.RowTemplate; }
		}

		[Category("Appearance")]
		public Image CollapseIcon
		{
			get { return this.iconCollapse; }
			set { this.iconCollapse = value; }
		}

		[Category("Appearance")]
		public Image IconRL
		{
			get { return this.iconRL; }
			set { this.iconRL = value; }
		}

		[Category("Appearance")]
		public Image IconRH
		{
			get { return this.iconRH; }
			set { this.iconRH = value; }
		}

		[Category("Appearance")]
		public Image IconLL
		{
			get { return this.iconLL; }
			set { this.iconLL = value; }
		}

		[Category("Appearance")]
		public Image IconLH
		{
			get { return this.iconLH; }
			set { this.iconLH = value; }
		}

		[Category("Appearance")]
		public Image AttentionIcon
		{
			get { return this.iconAttention; }
			set { this.iconAttention = value; }
		}

		[Category("Appearance")]
		public Image LightningIcon
		{
			get { return this.iconLightning; }
			set { this.iconLightning = value; }
		}

		[Category("Appearance")]
		public int ViewStyle
		{
			get { return this.m_iViewStyle; }
			set
			{
				this.m_iViewStyle = value;
				this.On_ViewType_AfterChange();
			}
		}

		[Category("Appearance")]
		public int CodePage
		{
			get { return this.m_iCodePage; }
			set
			{
				this.m_iCodePage = value;
				this.On_CodePage_AfterChange();
			}
		}

		[Category("Appearance")]
		public Image ExpandIcon
		{
			get { return this.iconExpand; }
			set { this.iconExpand = value; }
		}

		[Category("Appearance")]
		public Image ConnectIcon
		{
			get { return this.iconConnect; }
			set { this.iconConnect = value; }
		}

		/// <summary>
		/// Both Sort overloads do nothing, so the row order that places children right after their
		/// parent stays intact.
		/// </summary>
		public override void Sort(System.Collections.IComparer comparer)
		{
		}

		public override void Sort(DataGridViewColumn dataGridViewColumn, ListSortDirection direction)
		{
		}

		protected override void OnCellBeginEdit(DataGridViewCellCancelEventArgs e)
		{
			base.OnCellBeginEdit(e);
		}

		protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
		{
			// Header cells (row index -1) take the custom drawing path and return early, so the
			// base handler and the CellPainting event are not raised for them.
			if (e.RowIndex < 0)
			{
				OnCellPainting_ColumnHeader(e);
				return;
			}

			base.OnCellPainting(e);
		}

		private void OnCellPainting_ColumnHeader(DataGridViewCellPaintingEventArgs e)
		{
			DataGridViewElementStates con = e.State;
			try
			{
				// Only visible header cells of columns 1 through 10 get the extra lines. Column 0
				// and the row-header column (index -1) are skipped.
				if (e.ColumnIndex <= 0)
				{
					return;
				}
				if (e.ColumnIndex > 10)
				{
					return;
				}
				DataGridViewColumn tmpCol = this.Columns[e.ColumnIndex];
				if (tmpCol.Visible == false)
				{
					return;
				}

				Pen NewPen = new Pen(Color.Black);
				e.Graphics.DrawLine(NewPen, e.CellBounds.Bottom - 10, e.CellBounds.Right - 10, e.CellBounds.Bottom - 10, e.CellBounds.Right - 6);
				e.Graphics.DrawLine(NewPen, e.CellBounds.Bottom - 9, e.CellBounds.Right - 9, e.CellBounds.Bottom - 9, e.CellBounds.Right - 7);
				e.Graphics.DrawLine(NewPen, e.CellBounds.Bottom - 8, e.CellBounds.Right - 8, e.CellBounds.Bottom - 8, e.CellBounds.Right - 8);
				e.Graphics.DrawLine(NewPen, e.CellBounds.Top, e.CellBounds.Left, e.CellBounds.Bottom, e.CellBounds.Right);
				NewPen.Dispose();
			}
			catch (Exception Ex)
			{
				// Drawing errors are logged and swallowed so that one failure does not stop
				// painting the grid.
				FBScannerPublic.MyError.ErrorLog("Exception: " + Ex);
			}
		}

		protected override void OnCellDoubleClick(DataGridViewCellEventArgs e)
		{
			base.OnCellDoubleClick(e);
		}

		protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e)
		{
			// A click toggles bOpened only when it lands on the icon in column 0 of a level-0 row
			// of object type 1. Clicks anywhere else pass straight to the base handler.
			if (e.ColumnIndex == 0)
			{
				if (e.RowIndex >= 0)
				{
					if (e.RowIndex < RowCount)
					{
						FBScannerGridRow fbRow = (FBScannerGridRow)Rows[e.RowIndex];
						if (fbRow.iLevel == 0)
						{
							if (fbRow.iObjectType == 1)
							{
								if (fbRow.IsIconHit(e))
								{
									fbRow.bOpened = !fbRow.bOpened;
								}
							}
						}
					}
				}
			}
			base.OnCellMouseDown(e);
		}

		#region Отрисовка

		public int iFBProtocolVersionMax
		{
			get { return this.m_iFBProtocolVersionMax; }
		}

		public void FillGrid(List<YaClientDataObj> lo_, DateTime dt_Now, bool b_Clear, int i_FBProtocolVerMax)
		{
			try
			{
				// The two loops below skip null entries and object types 4, 17 and 5. The first
				// pass handles every object whose action is not 3, and the second handles only
				// action 3.
				this.m_iFBProtocolVersionMax = i_FBProtocolVerMax;
				if (b_Clear)
				{
					// When b_Clear is false, the rows already in the grid are kept and matched by
					// ID, so the same object is updated in place rather than added twice.
					this.Rows.Clear();
				}
				foreach (YaClientDataObj tmpOD in lo_)
				{
					if (tmpOD != null)
					{
						if (tmpOD.iObjectType != 4)
						{
							if (tmpOD.iObjectType != 17)
							{
								if (tmpOD.iObjectType != 5)
								{
									if (tmpOD.iAction != 3)
									{
										FillRow(tmpOD, dt_Now);
									}
								}
							}
						}
					}
				}
				// Removal runs only after all inserts and updates in the batch. Children added in
				// the same batch therefore already exist when their parent is removed, and they
				// get moved up a level.
				foreach (YaClientDataObj tmpOD in lo_)
				{
					if (tmpOD != null)
					{
						if (tmpOD.iObjectType != 4)
						{
							if (tmpOD.iObjectType != 17)
							{
								if (tmpOD.iObjectType != 5)
								{
									if (tmpOD.iAction == 3)
									{
										RemoveRow_OnCD(tmpOD);
									}
								}
							}
						}
					}
				}
				// Not reached if the batch throws. The exception is logged and swallowed, the rows
				// processed before it stay changed, and the ping column keeps its previous
				// visibility.
				this.FillGrid_After();
			}
			catch (Exception Ex)
			{
				FBScannerPublic.MyError.ErrorLog("Exception: " + Ex);
			}
		}

		/// <summary>
		/// Rows at any level other than 0, 1 or 2 are not counted, so the three totals can add up
		/// to less than Rows.Count.
		/// </summary>
		public void RowCounts(out int i_Level0, out int i_Level1, out int i_Level2)
		{
			i_Level0 = 0;
			i_Level1 = 0;
			i_Level2 = 0;
			foreach (FBScannerGridRow tmpRow in Rows)
			{
				switch (tmpRow.iLevel)
				{
					case 0:
						i_Level0++;
						break;
					case 1:
						i_Level1++;
						break;
					case 2:
						i_Level2++;
						break;
				}
			}
		}

		private void FillGrid_After()
		{
			// Прячем колонку "Пинг", если пингов нет; shown again once a connection has one
			this.Columns["ColumnPing"].Visible = !this.Column_AutoHideWhenEmpty("ColumnPing", 0);
		}

		/// <summary>
		/// A negative i_RowLevel checks every row. Any other value checks only rows at that level.
		/// The method returns false at the first non-empty displayed value; otherwise it hides the
		/// column and returns true.
		/// </summary>
		private bool Column_AutoHideWhenEmpty(string s_ColumnName, int i_RowLevel)
		{
			bool bResult;
			DataGridViewColumn tmpColumn = this.Columns[s_ColumnName];
			DataGridViewCell tmpCell;
			foreach (FBScannerGridRow tmpRow in Rows)
			{
				tmpCell = tmpRow.Cells[s_ColumnName];
				if (i_RowLevel < 0)
				{
					if (tmpCell.Value != null)
					{
						if (tmpCell.Value.ToString().Length > 0)
						{
							return false;
						}
					}
				}
				else
				{
					if (tmpRow.iLevel == i_RowLevel)
					{
						if (tmpCell.Value != null)
						{
							if (tmpCell.Value.ToString().Length > 0)
							{
								bResult = false;
								return bResult;
							}
						}
					}
				}
			}
			tmpColumn.Visible = false;
			return true;
		}

		private void RemoveRow_OnCD(YaClientDataObj o_YaCD)
		{
			try
			{
				// An ID with no matching row is ignored.
				FBScannerGridRow tmpRow = GetRow_OnID(o_YaCD.iID);
				if (tmpRow != null)
				{
					List<FBScannerGridRow> lRowChild = new List<FBScannerGridRow>();
					// Ищем дочерние элементы
					foreach (FBScannerGridRow gridRow in this.Rows)
					{
						// Only direct children of the removed row are re-parented to its own
						// parent. A child ends up in lRowChild only when that grandparent exists;
						// children of a top-level row just become parentless and stay where they
						// are.
						if (gridRow.oParentRow == tmpRow)
						{
							if (gridRow.oParentRow != tmpRow.oParentRow)
							{
								// перенесли в меньший уровень
								gridRow.oParentRow = tmpRow.oParentRow;
								if (gridRow.oParentRow != null)
								{
									// сохранили для дальнейшего перемещения в соответствии с новым уровнем
									lRowChild.Add(gridRow);
								}
							}
						}
					}
					// удаляем выбранный Row
					// Mono's grid keeps its current cell address when the row at or above it goes, so
					// the current cell is dropped first and set again afterwards if its row stays.
					DataGridViewCell oCurrent = (this.CurrentCell != null && this.CurrentCell.RowIndex >= tmpRow.Index) ? this.CurrentCell : null;
					if (oCurrent != null)
					{
						this.CurrentCell = null;
					}
					this.Rows.Remove(tmpRow);
					if (oCurrent != null && oCurrent.OwningRow != tmpRow)
					{
						this.CurrentCell = oCurrent;
					}
					// разбираемся с дочерними строками
					lRowChild.Remove(tmpRow);
					// Each moved child is taken out and re-inserted right after its new parent.
					// Because every insert goes to parent index + 1, the moved children end up in
					// reverse of their original order.
					foreach (FBScannerGridRow tmpRowChild in lRowChild)
					{
						this.Rows.Remove(tmpRowChild);
						this.Rows.Insert(tmpRowChild.oParentRow.Index + 1, tmpRowChild);
					}
				}
			}
			catch (Exception Ex)
			{
				FBScannerPublic.MyError.ErrorLog("Exception: " + Ex);
			}
		}

		/// <summary>
		/// Counts only direct children, meaning rows whose oParentRow is this exact row.
		/// Grandchildren are not counted.
		/// </summary>
		private int GetCountChild(FBScannerGridRow o_Row)
		{
			int Result = 0;
			foreach (FBScannerGridRow tmpRow in this.Rows)
			{
				if (tmpRow.oParentRow == o_Row)
				{
					Result++;
				}
			}
			return (Result);
		}

		/// <summary>
		/// Returns null for any index outside 0 to Rows.Count - 1 instead of throwing.
		/// </summary>
		public FBScannerGridRow RowAt(int i_RowIndex)
		{
			if (i_RowIndex < 0)
			{
				return null;
			}
			if (i_RowIndex >= this.Rows.Count)
			{
				return null;
			}
			return (FBScannerGridRow)(this.Rows[i_RowIndex]);
		}

		private void FillRow(YaClientDataObj o_yaCD, DateTime dt_Now)
		{
			// Works as an upsert keyed by iID. A new ID creates a row, and an existing one is
			// refilled in place. Either way, the filter and the parent link are then checked
			// again.
			FBScannerGridRow tmpRow = GetRow_OnID(o_yaCD.iID);
			if (tmpRow == null)
			{
				// AddRow_OnCD returns null for object types it does not build, such as 4 or 6, so
				// those objects get no row.
				tmpRow = AddRow_OnCD(o_yaCD, dt_Now);
			}
			else
			{
				tmpRow.FillRow(o_yaCD, dt_Now);
			}
			if (tmpRow != null)
			{
				CheckFilter(tmpRow, true);
				CheckRow_Parent(o_yaCD, tmpRow);
			}
		}

		/// <summary>
		/// A linear scan that returns the first row with this ID, or null if there is none. It
		/// costs one pass over Rows for each object in a batch.
		/// </summary>
		public FBScannerGridRow GetRow_OnID(long i_ID)
		{
			foreach (FBScannerGridRow row in this.Rows)
			{
				if (row.iID == i_ID)
				{
					return row;
				}
			}
			return null;
		}

		public void CheckRow_Parent(YaClientDataObj o_yaCD, FBScannerGridRow o_Row)
		{
			// Проверяем соответствие родителя - создается при выполнении транзакции
			// если это событие, то родителем может быть либо:
			// a) проведенная транзакция, созданная по этому же присоединению,
			// б) транзакция, созданная по этому же присоединению (без проведения),
			// в) соединение по этой БД
			if (o_yaCD.iObjectType != 3)
			{
				return;
			}
			if (o_Row.iLevel != 2)
			{
				return;
			}
			YaClientData yaCD = (YaClientData)o_yaCD;
			// With no transaction, the parent must be the level-0 row whose iNum equals the
			// attachment. For example, an event with attachment 5 already under level-0 row 5
			// returns here unchanged.
			if (yaCD.iTransaction <= 0)
			{
				if (o_Row.oParentRow != null)
				{
					if (o_Row.oParentRow.iLevel == 0)
					{
						if (o_Row.oParentRow.iNum == yaCD.iAttachment)
						{
							return;
						}
					}
				}
				foreach (FBScannerGridRow oParent0 in Rows)
				{
					if (oParent0.iLevel == 0)
					{
						if (oParent0.iNum == yaCD.iAttachment)
						{
							o_Row.oParentRow = oParent0;
							Rows.Remove(o_Row);
							Rows.Insert(o_Row.oParentRow.Index + 1, o_Row);
						}
					}
				}
			}
			else
			{
				// With a transaction, the parent must be the level-1 row with that transaction
				// number, and that row must itself sit under the level-0 row of the same
				// attachment.
				if (o_Row.oParentRow != null)
				{
					if ((o_Row.oParentRow.iLevel == 1) && (o_Row.oParentRow.iNum == yaCD.iTransaction))
					{
						if ((o_Row.oParentRow.oParentRow != null) && (o_Row.oParentRow.oParentRow.iLevel == 0) && (o_Row.oParentRow.oParentRow.iNum == yaCD.iAttachment))
						{
							return;
						}
					}
				}
				foreach (FBScannerGridRow oParent1 in Rows)
				{
					if ((oParent1.iLevel == 1) && (oParent1.iNum == yaCD.iTransaction))
					{
						if ((oParent1.oParentRow != null) && (oParent1.oParentRow.iLevel == 0) && (oParent1.oParentRow.iNum == yaCD.iAttachment))
						{
							o_Row.oParentRow = oParent1;
							Rows.Remove(o_Row);
							Rows.Insert(o_Row.oParentRow.Index + 1, o_Row);
						}
					}
				}
			}
		}

		public string GetDetailInfo(FBScannerGridRow o_Row)
		{
			return o_Row.sCommand;
		}

		#region OnXXX ****************************************************************************

		/// <summary>
		/// Applies a change in row_'s Visible or bOpened to its level-1 children and to the level-2
		/// rows under it or under one of its children. Each of these is shown only if row_ is
		/// visible and open and the row passes TestFilter.
		/// </summary>
		public void On_RowOpened_AfterChange(FBScannerGridRow row_)
		{
			foreach (FBScannerGridRow r in Rows)
			{
				switch (r.iLevel)
				{
					case 1:
						if (r.oParentRow == row_)
						{
							r.Visible = (row_.Visible && row_.bOpened && TestFilter(r));
						}
						break;
					case 2:
						if ((r.oParentRow == row_) || ((r.oParentRow != null) && (r.oParentRow.oParentRow == row_)))
						{
							r.Visible = (row_.Visible && row_.bOpened && TestFilter(r));
						}
						break;
				}
			}
		}

		public void On_CodePage_AfterChange()
		{
			// The code page is global through MyHelper, so it also affects any other code that
			// reads MyHelper.iCodePage.
			FBScannerPublic.MyHelper.iCodePage = m_iCodePage;
			foreach (FBScannerGridRow r in Rows)
			{
				r.Update_FromBuffer();
			}
		}

		public void On_ViewType_AfterChange()
		{
			// Скрываем и показываем строки в зависимости от стиля отображения
			int iRow = -1;
			int iCol = -1;
			// The current cell's row and column are saved because hiding that row below may leave
			// the focus on an invisible row.
			if (this.CurrentCell != null)
			{
				iRow = this.CurrentCell.RowIndex;
				iCol = this.CurrentCell.ColumnIndex;
			}
			bool bVisible;
			foreach (FBScannerGridRow r in Rows)
			{
				bVisible = true;
				switch (r.iLevel)
				{
					case 0:
						if (r.iObjectType == 1)
						{
							// Style 0 gives attachment rows of type 1 a height of 18 and closes
							// them. Styles 1 and 2 give them a height of 24 and open them.
							r.Height = (ViewStyle == 0) ? 18 : 24;
							r.bOpened = !(ViewStyle == 0);
						}
						break;
					case 1:
						// транзакция
						bVisible = true;
						if (r.oParentRow != null)
						{
							if (!r.oParentRow.Visible)
							{
								bVisible = false;
							}
						}
						if (bVisible)
						{
							if (!TestFilter(r))
							{
								bVisible = false;
							}
						}
						// A transaction row is visible only in style 2, and only if its parent is
						// visible and it passes the filter.
						r.Visible = (bVisible && (ViewStyle == 2));
						break;
					case 2:
						// событие / протокол
						bVisible = true;
						if (r.oParentRow != null)
						{
							if (r.oParentRow.oParentRow != null)
							{
								if (r.oParentRow.oParentRow.iLevel == 0)
								{
									if (!r.oParentRow.oParentRow.Visible)
									{
										bVisible = false;
									}
								}
							}
							if (r.oParentRow.iLevel == 0)
							{
								if (!r.oParentRow.Visible)
								{
									bVisible = false;
								}
							}
						}
						if (bVisible)
						{
							if (!TestFilter(r))
							{
								bVisible = false;
							}
						}
						// An event row is hidden in style 0. Otherwise it is hidden when its
						// level-0 parent or level-0 grandparent is hidden, or when it fails the
						// filter.
						r.Visible = (bVisible && (ViewStyle != 0));
						break;
				}
			}
			// Показать ранее скрытую текущую строку
			if (iCol >= 0)
			{
				// Walks up from the old current row to the nearest visible row and moves the focus
				// there. If no row at or above it is visible, the current cell is left alone.
				for (int ii = iRow; ii >= 0; ii--)
				{
					if (this.Rows[ii].Visible)
					{
						if (ii != iRow)
						{
							this.CurrentCell = this.Rows[ii].Cells[iCol];
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Re-applies the filter to every row and propagates each visibility change to that row's
		/// descendants. This is needed after the contents of FBScannerFilter change.
		/// </summary>
		public void CheckFilter()
		{
			// бежим по всем записям
			foreach (FBScannerGridRow fbRow in Rows)
			{
				CheckFilter(fbRow, true);
			}
		}

		public void CheckFilter(FBScannerGridRow o_Row, bool b_UpdateChild)
		{
			// Проверяем, что строка отображается в соответствии с текущим фильтром
			bool testVisible = this.TestFilter(o_Row);
			bool bChange = false;
			if (o_Row.Visible != testVisible)
			{
				o_Row.Visible = testVisible;
				bChange = true;
			}
			// Children are updated only when this row's visibility actually changed. AddRow_OnCD
			// passes false because a row that has not been added yet has no children.
			if (bChange)
			{
				if (b_UpdateChild)
				{
					On_RowOpened_AfterChange(o_Row);
				}
			}
		}

		/// <summary>
		/// Returns whether a row should be shown. A null row returns false, and rows at levels
		/// other than 0, 1 and 2 always pass.
		/// </summary>
		public bool TestFilter(FBScannerGridRow o_Row)
		{
			if (o_Row == null)
			{
				return false;
			}
			int ii;
			string cellValue;
			switch (o_Row.iLevel)
			{
				case 0:
					// Level-0 rows are filtered by displayed value on every column except 0. A
					// null cell value counts as an empty string.
					for (ii = 1; ii < this.m_llsFilter.Count; ii++)
					{
						List<string> filterS = (List<string>)this.m_llsFilter[ii];
						if (filterS.Count > 0)
						{
							cellValue = Convert.ToString(o_Row.Cells[ii].Value);
							if (filterS.IndexOf(cellValue) < 0)
							{
								return false;
							}
						}
					}
					break;
				case 1:
					// событие / транзакция
					FBScannerGridRow p = o_Row.oParentRow;
					// A level-1 row with a parent needs that parent visible and open, and is
					// hidden in style 1. A level-1 row without a parent is shown only in style 2.
					if (p != null)
					{
						if (p.Visible == false)
						{
							return false;
						}
						if (p.bOpened == false)
						{
							return false;
						}
						if (ViewStyle == 1)
						{
							return false;
						}
					}
					else if (ViewStyle != 2)
					{
						return false;
					}
					break;
				case 2:
					// Событие / Протокол
					p = o_Row.oParentRow;
					// находим родителя нулевого уровня (вершина - присоединение)
					while (p != null)
					{
						if (p.oParentRow == null)
						{
							break;
						}
						p = p.oParentRow;
					}
					if (p != null)
					{
						if (p.Visible == false)
						{
							return false;
						}
						if (p.bOpened == false)
						{
							return false;
						}
						// The level-2 check runs only for column 0 and compares the cell's
						// ToolTipText rather than its value. m_llsFilter must already hold at
						// least one list, which InitFilter ensures.
						for (ii = 0; ii < 1; ii++)
						{
							List<string> filterS = (List<string>)this.m_llsFilter[ii];
							if (filterS.Count > 0)
							{
								cellValue = o_Row.Cells[ii].ToolTipText;
								if (filterS.IndexOf(cellValue) < 0)
								{
									return false;
								}
							}
						}
					}
					break;
			}
			return true;
		}

		/// <summary>
		/// Builds and places a new row by object type. Types 1 and 8 and ping rows (type 14) go at
		/// level 0, types 2 and 7 at level 1, and type 3 at level 2. Any other type returns null.
		/// </summary>
		public FBScannerGridRow AddRow_OnCD(YaClientDataObj o_yaCD, DateTime dt_Now)
		{
			FBScannerGridRow nRow = null;
			if (o_yaCD.iObjectType == 1)
			{
				YaClientData yaCD = (YaClientData)o_yaCD;
				nRow = (FBScannerGridRow)RowTemplate.Clone();
				nRow.iID = yaCD.iID;
				nRow.iNum = yaCD.iAttachment;
				nRow.iLevel = 0;
				nRow.iObjectType = yaCD.iObjectType;
				// A new attachment row starts open unless the style is 0, so it matches what
				// On_ViewType_AfterChange would set.
				nRow.bOpened = !(ViewStyle == 0);
				nRow.FillRow(yaCD, dt_Now);
				CheckFilter(nRow, false);
				Rows.Add(nRow);
				nRow.On_AfterAdd();
			}
			else if (o_yaCD.iObjectType == 2)
			{
				// Транзакция
				YaClientData yaCD = (YaClientData)o_yaCD;
				nRow = (FBScannerGridRow)RowTemplate.Clone();
				nRow.iID = yaCD.iID;
				nRow.iNum = yaCD.iTransaction;
				nRow.iLevel = 1;
				nRow.iObjectType = yaCD.iObjectType;
				nRow.oParentRow = GetRow_Parent(yaCD);
				nRow.FillRow(o_yaCD, dt_Now);
				// A transaction whose attachment row is not in the grid yet is appended at the
				// end. It is hidden unless the style is 2, and CheckRow_Parent handles only
				// events, so such a transaction stays where it is.
				if (nRow.oParentRow == null)
				{
					if (ViewStyle != 2)
					{
						nRow.Visible = false;
					}
					Rows.Add(nRow);
				}
				else
				{
					// Inserting at parent index + 1 places the newest child first under its
					// parent.
					if ((nRow.oParentRow.Visible == false) ||
							(nRow.oParentRow.bOpened == false) ||
							(ViewStyle != 2)
						)
					{
						nRow.Visible = false;
					}
					// А это уже "детский" уровень - вставка ПОСЛЕ родителя
					Rows.Insert(nRow.oParentRow.Index + 1, nRow);
				}
				nRow.On_AfterAdd();
			}
			else if (o_yaCD.iObjectType == 3)
			{
				// Событие / Протокол
				YaClientData yaCD = (YaClientData)o_yaCD;
				nRow = (FBScannerGridRow)RowTemplate.Clone();
				nRow.iID = yaCD.iID;
				nRow.iNum = yaCD.iStatement;
				nRow.iLevel = 2;
				nRow.iObjectType = yaCD.iObjectType;
				nRow.oParentRow = GetRow_Parent(yaCD);
				nRow.FillRow(o_yaCD, dt_Now);
				if (nRow.oParentRow == null)
				{
					// An orphan event is appended at the end. Its visibility then depends only on
					// TestFilter, which passes any level-2 row without ancestors.
					if (TestFilter(nRow) == false)
					{
						nRow.Visible = false;
					}
					Rows.Add(nRow);
				}
				else
				{
					bool bRowVisible = true;
					// The parent found may be the attachment row itself or a transaction row under
					// it. Both cases are checked so that an event is hidden whenever its level-0
					// ancestor is hidden or closed.
					if (nRow.oParentRow.iLevel == 0)
					{
						if ((nRow.oParentRow.Visible == false) ||
								(nRow.oParentRow.bOpened == false)
							)
						{
							bRowVisible = false;
						}
					}
					if (nRow.oParentRow.oParentRow != null)
					{
						if (nRow.oParentRow.oParentRow.iLevel == 0)
						{
							if ((nRow.oParentRow.oParentRow.Visible == false) ||
									(nRow.oParentRow.oParentRow.bOpened == false)
								)
							{
								bRowVisible = false;
							}
						}
					}
					if (bRowVisible)
					{
						if (TestFilter(nRow) == false)
						{
							bRowVisible = false;
						}
					}
					if (bRowVisible == false)
					{
						nRow.Visible = false;
					}
					Rows.Insert(nRow.oParentRow.Index + 1, nRow);
				}
				nRow.On_AfterAdd();
			}
			else if (o_yaCD.iObjectType == 8)
			{
				// Информация о присоединении
				YaClientData yaCD = (YaClientData)o_yaCD;
				nRow = (FBScannerGridRow)RowTemplate.Clone();
				nRow.iID = yaCD.iID;
				nRow.iNum = yaCD.iAttachment;
				nRow.iLevel = 0;
				nRow.iObjectType = yaCD.iObjectType;
				// Attachment-info rows start closed and get their visibility from the level-0
				// filter, like type-1 rows.
				nRow.bOpened = false;
				nRow.FillRow(o_yaCD, dt_Now);
				CheckFilter(nRow, false);
				Rows.Add(nRow);
				nRow.On_AfterAdd();
			}
			else if (o_yaCD.iObjectType == 14)
			{
				// Пинг
				nRow = (FBScannerGridRow)RowTemplate.Clone();
				// Ping rows get no iNum and no filter check, so they start visible whatever
				// filters are set.
				nRow.iID = o_yaCD.iID;
				nRow.iLevel = 0;
				nRow.iObjectType = o_yaCD.iObjectType;
				nRow.FillRow(o_yaCD, dt_Now);
				Rows.Add(nRow);
				nRow.On_AfterAdd();
			}
			else if (o_yaCD.iObjectType == 7)
			{
				// Статус
				nRow = (FBScannerGridRow)RowTemplate.Clone();
				nRow.iID = o_yaCD.iID;
				nRow.iLevel = 1;
				nRow.iObjectType = o_yaCD.iObjectType;
				nRow.oParentRow = GetRow_Parent(o_yaCD);
				nRow.FillRow(o_yaCD, dt_Now);
				// A status row whose attachment row is missing is always hidden, whatever the
				// style.
				if (nRow.oParentRow == null)
				{
					nRow.Visible = false;
					Rows.Add(nRow);
				}
				else
				{
					if ((nRow.oParentRow.Visible == false) ||
							(nRow.oParentRow.bOpened == false)
						)
					{
						nRow.Visible = false;
					}
					// А это уже "детский" уровень - вставка ПОСЛЕ родителя
					Rows.Insert(nRow.oParentRow.Index + 1, nRow);
				}
				nRow.On_AfterAdd();
			}
			return (nRow);
		}

		/// <summary>
		/// Finds the parent by number only, never by position. Types 2 and 7 look for the first
		/// level-0 row with the same attachment. Type 1 and any type other than 2, 3 or 7 get null.
		/// </summary>
		public FBScannerGridRow GetRow_Parent(YaClientDataObj o_YaCD)
		{
			// Получение родительской строки ДЛЯ НОВОЙ СТРОКИ - поиск должен осуществляться статичным, т.е. ТОЛЬКО совпадение ID
			if (o_YaCD.iObjectType == 1)
			{
				return null;
			}
			YaClientData yaCD = (YaClientData)o_YaCD;
			FBScannerGridRow oRowFound = null;
			if ((yaCD.iObjectType == 2) ||
					(yaCD.iObjectType == 7)
				)
			{
				// ищем по номеру присоединения
				foreach (FBScannerGridRow fbRowO in Rows)
				{
					if (fbRowO.iLevel == 0)
					{
						if (fbRowO.iNum == yaCD.iAttachment)
						{
							oRowFound = fbRowO;
							break;
						}
					}
				}
			}
			else if (yaCD.iObjectType == 3)
			{
				// ищем по номеру присоединения И транзакции
				if (yaCD.iTransaction > 0)
				{
					foreach (FBScannerGridRow fbRowV in Rows)
					{
						if ((fbRowV.iLevel == 1) && (fbRowV.iNum == yaCD.iTransaction))
						{
							if ((fbRowV.oParentRow != null) && (fbRowV.oParentRow.iLevel == 0) && (fbRowV.oParentRow.iNum == yaCD.iAttachment))
							{
								oRowFound = fbRowV;
								break;
							}
						}
					}
				}
				if (oRowFound == null)
				{
					foreach (FBScannerGridRow fbRowO in Rows)
					{
						if (fbRowO.iLevel == 0)
						{
							if (fbRowO.iNum == yaCD.iAttachment)
							{
								oRowFound = fbRowO;
								break;
							}
						}
					}
				}
				return (oRowFound);
			}
			return (oRowFound);
		}

		/// <summary>
		/// Returns the live list, so callers edit filter values in place and then call CheckFilter
		/// to apply them.
		/// </summary>
		public List<List<string>> FBScannerFilter
		{
			get { return this.m_llsFilter; }
		}

		/// <summary>
		/// Lists the full names of transaction states for a filter. Passing true leaves out state
		/// 'C', so a default filter excludes those rows.
		/// </summary>
		public List<string> FilterStatements(bool b_Default)
		{
			List<string> loStatement = new List<string>();
			// Состояния транзакции
			loStatement.Add(FBScannerGridRow.Statement_GetFullState('A'));
			loStatement.Add(FBScannerGridRow.Statement_GetFullState('P'));
			loStatement.Add(FBScannerGridRow.Statement_GetFullState('E'));
			if (!b_Default)
			{
				loStatement.Add(FBScannerGridRow.Statement_GetFullState('C'));
			}
			loStatement.Add(FBScannerGridRow.Statement_GetFullState('c'));
			loStatement.Add(FBScannerGridRow.Statement_GetFullState('F'));
			loStatement.Add(FBScannerGridRow.Statement_GetFullState('f'));
			return (loStatement);
		}

		public void InitFilter()
		{
			// Must be called after the columns exist, because it makes one empty list per column.
			// Any filter values set earlier are thrown away.
			m_llsFilter = new List<List<string>>(this.Columns.Count);
			for (int ii = 0; ii < this.Columns.Count; ii++)
			{
				m_llsFilter.Add(new List<string>());
			}
		}

		#endregion
		#endregion
	}
}
