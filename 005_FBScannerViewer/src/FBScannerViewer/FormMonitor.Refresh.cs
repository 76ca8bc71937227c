/*
 * Keeps the monitor grid's live columns current from any thread. Both refresh methods repost
 * themselves to the UI thread with BeginInvoke when called from another thread, then walk every
 * grid row while holding mutexGrid. One repaints activity-icon cells whose state changed, and the
 * other rewrites the elapsed-time columns. Dispose disconnects and drops m_oViewerManager, after
 * which both refresh methods return without touching the grid.
 */
using FBScannerGridStyleControls;
using FBScannerPublic;
using System;
using System.Windows.Forms;

namespace FBScannerViewer
{
    public partial class FormMonitor : System.Windows.Forms.Form
    {
        public void RefreshActivityIcon()
        {
            if (this.InvokeRequired)
            {
                try
                {
                    RefreshActivityIconDelegate d = new RefreshActivityIconDelegate(RefreshActivityIcon);
                    // BeginInvoke queues the call without waiting; on a disposed form it throws,
                    // and that exception is ignored so late calls after closing do nothing.
                    this.BeginInvoke(d);
                }
                catch (ObjectDisposedException)
                {

                }
            }
            else
            {
                if (m_oViewerManager == null)
                    return;
                mutexGrid.WaitOne();
                for (int i = 0; i < dataGridView1.Rows.Count; i++)
                {
                    FBScannerGridRow r = dataGridView1.RowAt(i);
                    bool bApp = (r.iObjectType == (int)EnumObjType.OT_APPLICATION);
                    // Only top-level rows and application rows show an activity icon, in column 2
                    // for applications and column 0 otherwise.
                    if (r.iLevel == 0 || bApp)
                    {
                        // The cell is repainted only when a stored flag differs from the freshly
                        // computed one.
                        if (r.bLastActivityR != LastActivityRow(r, true) ||
                            r.bLastActivityL != LastActivityRow(r, false))
                            dataGridView1.InvalidateCell(bApp ? 2 : 0, i);
                    }
                }
                mutexGrid.ReleaseMutex();
            }
        }

        public void RefreshTime()
        {
            if (this.InvokeRequired)
            {
                RefreshTimeDelegate d = new RefreshTimeDelegate(RefreshTime);
                this.BeginInvoke(d);
            }
            else
            {
                if (m_oViewerManager == null)
                    return;
                // Shifts the clock back by m_tsDeltaTime: with a 5 s delta, a row started 65 s ago
                // by MyHelper.Now shows 60 s.
                DateTime now = MyHelper.Now.Subtract(m_tsDeltaTime);
                mutexGrid.WaitOne();
                for (int i = 0; i < dataGridView1.Rows.Count; i++)
                {
                    FBScannerGridRow r = dataGridView1.RowAt(i);
                    if (r.iLevel == 0)
                        dataGridView1.InvalidateCell(0, i);
                    DateTime dt = r.dtStart;
                    // Zero ticks means the timestamp was never set, so that cell keeps its
                    // previous value.
                    if (dt.Ticks > 0)
                        dataGridView1["ColumnTime", i].Value = TimeSpanToString(now.Subtract(r.dtStart));
                    DateTime dtLast = r.dtLastActivity;
                    if (dtLast.Ticks > 0)
                        dataGridView1["ColumnInactiveTime", i].Value = TimeSpanToString(now.Subtract(r.dtLastActivity));
                    if (r.dtLatestRetaining.Ticks > 0)
                        dataGridView1["ColumnRetainingTime", i].Value = TimeSpanToString(now.Subtract(r.dtLatestRetaining));
                }
                mutexGrid.ReleaseMutex();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (m_oViewerManager != null)
                {
                    m_oViewerManager.Disconnect();
                    m_oViewerManager = null;
                }

                if(components != null)
                {
                    components.Dispose();
                }
            }
            // The base Form cleanup runs whether or not disposing is true.
            base.Dispose( disposing );
        }
    }
}
