/*
 * A text column whose cells and header cell are this grid's own types. Its two auto-filter flags
 * are stored locally and copied into the header cell every time they are set.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace FBScannerGridStyleControls
{
	public class FBScannerGridColumn : DataGridViewTextBoxColumn
	{
		private AutoFilterSortType m_eAutoFilterSortType;
		private Boolean m_bAutoFilterVisible;
		private Boolean m_bAutoFilterIsSet;

		[Category("Appearance"), DefaultValue(AutoFilterSortType.AsString)]
		public AutoFilterSortType AutoFilterSort
		{
			get
			{
				return this.m_eAutoFilterSortType;
			}
			set
			{
				this.m_eAutoFilterSortType = value;
			}
		}

		[Category("Appearance"), DefaultValue(false)]
		public Boolean AutoFilterVisible
		{
			get
			{
				return this.m_bAutoFilterVisible;
			}
			set
			{
				// The value is stored before the type check, so when the header is the wrong type
				// the flag stays changed even though the setter throws.
				m_bAutoFilterVisible = value;
				if (null != this.HeaderCell &&
		!this.HeaderCell.GetType().IsAssignableFrom(typeof(FBScannerGridColumnHeaderCell)))
				{
					throw new InvalidCastException("Must be a FBScannerGridColumnHeaderCell");
				}
				((FBScannerGridColumnHeaderCell)this.HeaderCell).AutoFilterVisible = value;
			}
		}

		public Boolean AutoFilterIsSet
		{
			get
			{
				return this.m_bAutoFilterIsSet;
			}
			set
			{
				this.m_bAutoFilterIsSet = value;
				if (null != this.HeaderCell &&
		!this.HeaderCell.GetType().IsAssignableFrom(typeof(FBScannerGridColumnHeaderCell)))
				{
					throw new InvalidCastException("Must be a FBScannerGridColumnHeaderCell");
				}
				((FBScannerGridColumnHeaderCell)this.HeaderCell).AutoFilterIsSet = value;
			}
		}

		public FBScannerGridColumn()
		{
			this.CellTemplate = new FBScannerGridCell();
			FBScannerGridColumnHeaderCell NewHeader = new FBScannerGridColumnHeaderCell();
			// Both flags are still false at this point, so the new header starts with auto-filter
			// hidden and not set.
			NewHeader.AutoFilterVisible = this.AutoFilterVisible;
			NewHeader.AutoFilterIsSet = this.AutoFilterIsSet;
			this.HeaderCell = NewHeader;
		}

		public override DataGridViewCell CellTemplate
		{
			get
			{
				return base.CellTemplate;
			}
			set
			{
				// Null is accepted. Any other template whose type fails the check throws
				// InvalidCastException, and the current template is kept.
				if (value != null &&
					!value.GetType().IsAssignableFrom(typeof(FBScannerGridCell)))
				{
					throw new InvalidCastException("Must be a FBScannerGridCell");
				}
				base.CellTemplate = value;
			}
		}
	}
}
