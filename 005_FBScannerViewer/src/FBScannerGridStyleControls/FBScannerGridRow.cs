using FBScannerPublic;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FBScannerGridStyleControls
{
	public class FBScannerGridCell : DataGridViewTextBoxCell
	{
	}

	/// <summary>
	/// Grid view styles: 0 connections only, 1 connections and statements, 2 also transactions.
	/// </summary>
	public static class FBScannerViewStyle
	{
		public const int ConnectionAndTransactions = 2;
	}

	/// <summary>
	/// One row of the grid's tree: a connection (level 0), a transaction (level 1) or a statement
	/// (level 2), filled from the record the server sent.
	/// </summary>
	public class FBScannerGridRow : DataGridViewRow
	{
		public static Font fontBold = new Font("Tahoma", 8F, FontStyle.Bold);
		public static Font fontNormal = new Font("Tahoma", 8F);

		private FBScannerGrid m_oGrid;
		private bool m_bOpened;
		private YaClientData m_oCD;

		public long iID;
		public int iNum;
		public int iLevel;
		public int iObjectType;
		public int iPID;
		public int iPriority;
		public int iTransactionCount;
		public FBScannerGridRow oParentRow;
		public bool bConnected;
		public bool bLastActivityL;
		public bool bLastActivityR;
		public bool bTransactionReadOnly;
		public DateTime dtStart;
		public DateTime dtLastActivity;
		public DateTime dtLastActivityIn;
		public DateTime dtLastActivityOut;
		public DateTime dtLatestRetaining;
		public string sCommand = "";

		public FBScannerGridRow()
		{
		}

		public FBScannerGridRow(FBScannerGrid o_Grid)
		{
			m_oGrid = o_Grid;
		}

		public override object Clone()
		{
			FBScannerGridRow o_ = (FBScannerGridRow)base.Clone();
			o_.m_oGrid = m_oGrid;
			return o_;
		}

		/// <summary>An opened connection shows its transactions and statements.</summary>
		public bool bOpened
		{
			get { return m_bOpened; }
			set
			{
				m_bOpened = value;
				if (m_oGrid != null)
					m_oGrid.On_RowOpened_AfterChange(this);
			}
		}

		/// <summary>Transaction states a statement row shows (and its filter lists).</summary>
		public static string Statement_GetFullState(char c_State)
		{
			switch (c_State)
			{
				case 'A': return "Allocated";
				case 'P': return "Prepared";
				case 'E': return "Executed";
				case 'C': return "Closed";
				case 'c': return "Cursor closed";
				case 'F': return "Fetching";
				case 'f': return "Fetched";
			}
			return "";
		}

		private static string Span(DateTime dt_Now, DateTime dt_)
		{
			if (dt_.Ticks <= 0)
				return "";
			TimeSpan ts_ = dt_Now.Subtract(dt_);
			return new TimeSpan(ts_.Days, ts_.Hours, ts_.Minutes, ts_.Seconds).ToString();
		}

		private static string Time(DateTime dt_)
		{
			return dt_.Ticks > 0 ? dt_.ToString() : "";
		}

		private void Set(string s_Column, object o_Value)
		{
			Cells[m_oGrid.Columns[s_Column].Index].Value = o_Value;
		}

		/// <summary>
		/// Fills the row's columns from the record. Works before the row joins the grid: cells are
		/// made from the grid's columns and found by the column's index.
		/// </summary>
		public void FillRow(YaClientDataObj o_yaCD, DateTime dt_Now)
		{
			if (Cells.Count == 0)
			{
				CreateCells(m_oGrid);
				foreach (DataGridViewCell o_Cell in Cells)
					o_Cell.Value = "";
			}
			YaClientData o_ = o_yaCD as YaClientData;
			if (o_ == null)
				return;
			m_oCD = o_;

			bConnected = o_.bConnected;
			dtStart = o_.dtStart;
			dtLastActivity = o_.dtLastActivity;
			dtLastActivityIn = o_.dtLastActivityIn;
			dtLastActivityOut = o_.dtLastActivityOut;
			dtLatestRetaining = o_.dtLatestRetaining;

			Set("ColumnID", iID);
			Set("ColumnCustomName", o_.sCustomName ?? "");
			Set("ColumnStart", Time(o_.dtStart));
			Set("ColumnTime", Span(dt_Now, o_.dtStart));
			Set("ColumnLastActivity", Time(o_.dtLastActivity));
			Set("ColumnInactiveTime", Span(dt_Now, o_.dtLastActivity));
			Set("ColumnLatestRetaining", Time(o_.dtLatestRetaining));
			Set("ColumnRetainingTime", Span(dt_Now, o_.dtLatestRetaining));
			Set("ColumnCPUTime", (o_.tsCPUTime_User + o_.tsCPUTime_Privileged).ToString());
			Set("ColumnPrepareTime", o_.tsPrepareTime.ToString());
			Set("ColumnExecuteTime", o_.tsExecuteTime.ToString());
			Set("ColumnFetchCount", o_.iFetchCount);

			YaClientData_Con o_Con = o_ as YaClientData_Con;
			if (o_Con != null)
			{
				iPID = o_Con.iPID;
				iPriority = o_Con.iPriority;
				iTransactionCount = o_Con.iTransactionCount;
				Set("ColumnTransactionCount", iTransactionCount);
				Set("ColumnPID", iPID);
				Set("ColumnClient_IP", o_Con.sClient_IP ?? "");
				Set("ColumnPing", o_Con.sPing);
				Set("ColumnClient_Name", o_Con.sClient_Name ?? "");
				Set("ColumnClient_ProcessName", o_Con.sClientProcessName ?? "");
				Set("ColumnClient_PID", o_Con.iClientPID);
				Set("ColumnSubnetName", o_Con.sSubnetName ?? "");
				Set("ColumnPriority", o_Con.sPriorityClass);
				Set("ColumnDatabase", o_Con.sDatabase ?? "");
				Set("ColumnUser", o_Con.sDBUser ?? "");
				Set("ColumnRole", o_Con.sDBRole ?? "");
				Set("ColumnReceived", o_Con.iTransferBytesIn);
				Set("ColumnSended", o_Con.iTransferBytesOut);
				Set("ColumnProtocol", o_Con.sFBProtocolVersion);
				Set("ColumnClientVersion", o_Con.sClientVersion ?? "");
			}
			if (iLevel == 2)
				Cells[0].ToolTipText = Statement_GetFullState(o_.cStatementState);
			Update_FromBuffer();
		}

		/// <summary>Decodes the command text again with the current code page.</summary>
		public void Update_FromBuffer()
		{
			if (m_oCD == null)
				return;
			if (iLevel == 0)
			{
				sCommand = m_oCD.GetInfoString();
				return;
			}
			sCommand = m_oCD.sCommand ?? "";
			if (iLevel == 1)
			{
				bTransactionReadOnly = (", " + sCommand + ",").Contains(", isc_tpb_read,");
				Set("ColumnPID", "Transaction " + m_oCD.iTransaction + "  " + sCommand);
			}
			else
				Set("ColumnPID", sCommand);
		}

		/// <summary>
		/// Row height follows the view style as the grid sets it on a style change; child rows are
		/// made high enough for one line of the grid's font.
		/// </summary>
		public void On_AfterAdd()
		{
			if (iLevel == 0 && iObjectType == 1)
				Height = (m_oGrid.ViewStyle == 0) ? 18 : 24;
			else
				Height = Math.Max(Height, m_oGrid.Font.Height + 4);
		}

		/// <summary>The expand/collapse icon is drawn 4 px from the cell's left, 11 px wide.</summary>
		public bool IsIconHit(DataGridViewCellMouseEventArgs e)
		{
			return e.X >= 4 && e.X < 4 + 11;
		}
	}
}
