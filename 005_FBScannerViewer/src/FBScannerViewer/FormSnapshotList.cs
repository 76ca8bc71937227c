using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FBScannerPublic;

namespace FBScannerViewer
{
	/// <summary>
	/// A dialog with one read-only grid that ViewerManagerInstant feeds with each snapshot's
	/// records (LoadGridFrom, called on the receiving thread and passed on to the UI thread).
	/// </summary>
	public abstract class FormSnapshotList : Form
	{
		protected FormMonitor m_oFormMonitor;
		protected DataGridView m_oGrid = new DataGridView();

		protected FormSnapshotList(FormMonitor o_FormMonitor, string s_Title, params string[] as_Columns)
		{
			m_oFormMonitor = o_FormMonitor;
			Text = s_Title;
			Size = new System.Drawing.Size(760, 400);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			m_oGrid.Dock = DockStyle.Fill;
			m_oGrid.ReadOnly = true;
			m_oGrid.AllowUserToAddRows = false;
			m_oGrid.AllowUserToDeleteRows = false;
			m_oGrid.RowHeadersVisible = false;
			m_oGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			foreach (string s_Column in as_Columns)
				m_oGrid.Columns.Add(s_Column, s_Column);
			m_oGrid.Columns[as_Columns.Length - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			Controls.Add(m_oGrid);
		}

		public void LoadGridFrom(List<YaClientDataObj> lo_CD)
		{
			if (lo_CD == null)
				return;
			if (m_oFormMonitor != null && m_oFormMonitor.InvokeRequired)
			{
				m_oFormMonitor.BeginInvoke(new Action<List<YaClientDataObj>>(LoadGridFrom), lo_CD);
				return;
			}
			LoadRows(lo_CD);
		}

		protected abstract void LoadRows(List<YaClientDataObj> lo_CD);

		/// <summary>
		/// Replaces the rows with the records of the given type when the snapshot brings any (the
		/// server sends such a result once and deletes it in the next snapshot).
		/// </summary>
		protected void ReplaceRows(List<YaClientDataObj> lo_CD, int i_ObjectType, Func<YaClientDataObj, object[]> f_Row)
		{
			List<object[]> lo_Rows = new List<object[]>();
			foreach (YaClientDataObj o_ in lo_CD)
				if (o_.iObjectType == i_ObjectType && o_.iAction != 3)
					lo_Rows.Add(f_Row(o_));
			if (lo_Rows.Count == 0)
				return;
			m_oGrid.Rows.Clear();
			foreach (object[] ao_ in lo_Rows)
				m_oGrid.Rows.Add(ao_);
		}
	}

	/// <summary>The latest statements of one connection, while the dialog is open.</summary>
	public class FormLatestQuery : FormSnapshotList
	{
		public FormLatestQuery(FormMonitor o_FormMonitor, string s_Title)
			: base(o_FormMonitor, "Latest queries:" + s_Title, "ID", "Start", "Prepare", "Execute", "Fetched", "Query")
		{
			m_oGrid.Columns[0].Visible = false;
		}

		protected override void LoadRows(List<YaClientDataObj> lo_CD)
		{
			foreach (YaClientDataObj o_ in lo_CD)
			{
				if (o_.iObjectType != (int)eYaClientDataObjType.LATESTQUERY || o_.iAction == 3)
					continue;
				YaClientData o_Q = (YaClientData)o_;
				object[] ao_ = new object[] { o_Q.iID, o_Q.dtStart, o_Q.tsPrepareTime, o_Q.tsExecuteTime, o_Q.iFetchCount, o_Q.sCommand };
				DataGridViewRow o_Row = null;
				foreach (DataGridViewRow o_R in m_oGrid.Rows)
					if (Convert.ToInt64(o_R.Cells[0].Value) == o_Q.iID)
						o_Row = o_R;
				if (o_Row == null)
					m_oGrid.Rows.Add(ao_);
				else
					o_Row.SetValues(ao_);
			}
		}
	}

	/// <summary>The tables one connection's statements lock.</summary>
	public class FormLockedDependencies : FormSnapshotList
	{
		public FormLockedDependencies(FormMonitor o_FormMonitor)
			: base(o_FormMonitor, "Locked dependencies", "Dependency type", "Relation")
		{
		}

		protected override void LoadRows(List<YaClientDataObj> lo_CD)
		{
			ReplaceRows(lo_CD, YaClientDataObj.CLIENTDATATYPE_LOCKEDDEP, o_ =>
				new object[] { ((YaClientData_LockedDep)o_).iDepType, ((YaClientData_LockedDep)o_).sRelation });
		}
	}

	/// <summary>The profiler's statements with their counts and processor times.</summary>
	public class FormProfilerResult : FormSnapshotList
	{
		public FormProfilerResult(FormMonitor o_FormMonitor)
			: base(o_FormMonitor, "Profiler result", "Count", "CPU total", "CPU user min", "CPU user max", "Database", "Query")
		{
		}

		protected override void LoadRows(List<YaClientDataObj> lo_CD)
		{
			ReplaceRows(lo_CD, 6, o_ =>
			{
				YaClientData_ProfilerItem o_P = (YaClientData_ProfilerItem)o_;
				return new object[] { o_P.iCount, new TimeSpan(o_P.iCPUTime_Total), o_P.tsCPUTime_User_Min, o_P.tsCPUTime_User_Max, o_P.sDatabase, o_P.sCommand };
			});
		}
	}
}
