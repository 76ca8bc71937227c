/*
 * Drives the viewer window FormMonitor against a server that runs as its own mono-service process.
 * WaitFor pumps the message loop. Windows Forms timers (Answer, Fill, FillAsk, DialogShows) handle
 * dialogs the viewer opens while a handler runs. Menu handlers and private fields are reached by
 * reflection, as a click would reach them. The server tests share one fixture through the Viewer
 * collection, and ViewerGridTests feed FillGrid with hand-made records and no server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FBScannerGridStyleControls;
using FBScannerPublic;
using FBScannerViewer;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace FBScanner.Tests
{
	/// <summary>
	/// The server as its own process (mono-service FBScannerSVC.exe in a folder of its own), on
	/// the first free ports of 3250-3259 (clients) and 30250-30259 (monitors).
	/// </summary>
	public class ViewerServerFixture : IDisposable
	{
		public readonly int iClientPort, iMonitorPort;
		/// <summary>
		/// The mono-service process. Dispose kills it and waits for it to exit.
		/// </summary>
		private readonly Process m_oServer;
		/// <summary>
		/// Holds the copied binaries. Dispose deletes it once the process has exited.
		/// </summary>
		private readonly string m_sDir;

		public ViewerServerFixture()
		{
			string s_Repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(s_Repo, "stubs/firebird/start"))) s_Repo = Path.GetDirectoryName(s_Repo.TrimEnd('/'));
			Process.Start("bash", Path.Combine(s_Repo, "stubs/firebird/start")).WaitForExit();
			// Ports are chosen after Firebird has started and before the cfg is written.
			iClientPort = FreePort(3250);
			iMonitorPort = FreePort(30250);
			string s_Dir = m_sDir = Path.Combine(Path.GetTempPath(), "fbs_viewer_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(s_Dir);
			// Copies the service's build output, so the service runs from a folder with its own
			// cfg and lock file.
			foreach (string s_File in Directory.GetFiles(Path.Combine(s_Repo, "004_FBScanner/bin/Debug")))
				File.Copy(s_File, Path.Combine(s_Dir, Path.GetFileName(s_File)));
			string s_CFG = "";
			foreach (string[] as_ in new string[][] { new[] { "IS_CLASSIC", "0" }, new[] { "IB_SERVER", "127.0.0.1" }, new[] { "IB_PORT", "3053" },
				new[] { "CLIENT_INTERFACE", "127.0.0.1" }, new[] { "CLIENT_PORT", iClientPort.ToString() }, new[] { "MONITOR_INTERFACE", "127.0.0.1" },
				new[] { "MONITOR_PORT", iMonitorPort.ToString() }, new[] { "VIEWER_REFRESH_TIME", "300" } })
				s_CFG += YaServerCFG.SaveCFG_ParamName_Grow(as_[0]) + as_[1] + "\n";
			File.WriteAllText(Path.Combine(s_Dir, "FBScannerSVC.cfg"), s_CFG);
			// The lock file svc.lock lives in the working folder.
			ProcessStartInfo o_PSI = new ProcessStartInfo("mono-service", "--debug -l:svc.lock FBScannerSVC.exe") { WorkingDirectory = s_Dir, UseShellExecute = false };
			// Makes Mono resolve file paths without regard to case or backslashes.
			o_PSI.EnvironmentVariables["MONO_IOMAP"] = "all";
			m_oServer = Process.Start(o_PSI);
			// The service counts as up once its monitor port accepts a TCP connection. The probe
			// connection is closed at once.
			Assert.True(ViewerTests.WaitFor(() => { try { new TcpClient("127.0.0.1", iMonitorPort).Close(); return true; } catch (SocketException) { return false; } }));
		}

		/// <summary>
		/// Tries ten ports from i_From and throws if none binds.
		/// </summary>
		private static int FreePort(int i_From)
		{
			for (int i = i_From; i < i_From + 10; i++)
			{
				try
				{
					TcpListener o = new TcpListener(System.Net.IPAddress.Loopback, i);
					o.Start();
					o.Stop();
					return i;
				}
				catch (SocketException) { }
			}
			throw new Exception("no free port from " + i_From);
		}

		public void Dispose()
		{
			m_oServer.Kill();
			m_oServer.WaitForExit();
			// Deleting only after WaitForExit means the folder's files are no longer in use by the
			// service.
			Directory.Delete(m_sDir, true);
		}
	}

	/// <summary>The viewer's tests change the working folder (FormMonitor does): none runs beside them.</summary>
	[CollectionDefinition("Viewer", DisableParallelization = true)]
	public class ViewerCollection : ICollectionFixture<ViewerServerFixture>
	{
	}

	[Collection("Viewer")]
	public class ViewerTests
	{
		private readonly ViewerServerFixture m_oFx;

		public ViewerTests(ViewerServerFixture o_Fx)
		{
			m_oFx = o_Fx;
		}

		/// <summary>Runs the window's message loop until f holds (15 s at most).</summary>
		public static bool WaitFor(Func<bool> f)
		{
			for (int i = 0; i < 300; i++)
			{
				Application.DoEvents();
				if (f()) return true;
				Thread.Sleep(50);
			}
			return false;
		}

		/// <summary>While it lives, answers dialogs: the password form gets masterkey, then OK or Yes.</summary>
		private static System.Windows.Forms.Timer Answer()
		{
			// Ticks every 200 ms, including while a modal dialog runs its own loop. Disposing the
			// timer stops the answers.
			System.Windows.Forms.Timer o_Timer = new System.Windows.Forms.Timer { Interval = 200 };
			o_Timer.Tick += (o_, e_) =>
			{
				// Works on a copy, because clicking closes forms and changes OpenForms.
				foreach (Form o_Form in Application.OpenForms.Cast<Form>().ToList())
				{
					if (o_Form.IsDisposed) continue;
					if (o_Form is FormPassword) ((FormPassword)o_Form).sPassword = "masterkey";
					// An ampersand is stripped, so "&OK" and "&Yes" match as well.
					Button o_Button = o_Form.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "OK" || b.Text.Replace("&", "") == "Yes");
					// The main window is skipped, so its own buttons are never pressed.
					if (o_Button != null && !(o_Form is FormMonitor)) o_Button.PerformClick();
				}
			};
			o_Timer.Start();
			return o_Timer;
		}

		private static object Call(object o_, string s_Method, params object[] ao_)
		{
			// Finds public and non-public instance methods, so private handlers can be called.
			return o_.GetType().GetMethod(s_Method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o_, ao_);
		}

		private static T Field<T>(object o_, string s_Field)
		{
			return (T)o_.GetType().GetField(s_Field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o_);
		}

		private static void Click(object o_, string s_Handler)
		{
			// Calls a handler with a null sender, as an event would with EventArgs.Empty.
			Call(o_, s_Handler, null, EventArgs.Empty);
		}

		private FbConnection Open()
		{
			FbConnection c = new FbConnection("DataSource=127.0.0.1;Port=" + m_oFx.iClientPort + ";Database=test;User=SYSDBA;Password=masterkey;Pooling=false");
			c.Open();
			return c;
		}

		/// <summary>
		/// A shown window; Dispose disconnects first and waits until the window has heard of it
		/// (the reading thread reports the close to the window).
		/// </summary>
		private sealed class Viewer : IDisposable
		{
			public readonly FormMonitor oForm = new FormMonitor();

			public Viewer()
			{
				oForm.Show();
			}

			public void Dispose()
			{
				oForm.Disconnect();
				WaitFor(() => !oForm.bConnected);
				oForm.Dispose();
			}
		}

		/// <summary>A window connected to the server, after the password prompt.</summary>
		private Viewer Connected()
		{
			Viewer o_ = new Viewer();
			using (Answer())
			{
				// Connect brings up the password prompt, which the Answer timer fills.
				o_.oForm.Connect("127.0.0.1:" + m_oFx.iMonitorPort);
				// Waits for the first snapshot as well as the connection, so callers find rows to
				// work on.
				Assert.True(WaitFor(() => o_.oForm.bConnected && o_.oForm.oMonitorClient.aoCDSnapShot != null));
			}
			return o_;
		}

		/// <summary>The last grid row f accepts, once there is one.</summary>
		private static FBScannerGridRow Row(FormMonitor o_Form, Func<FBScannerGridRow, bool> f)
		{
			FBScannerGridRow o_Row = null;
			// Waits for the last matching row; after WaitFor's limit the result is null.
			WaitFor(() => (o_Row = o_Form.DataGridViewMain().Rows.Cast<FBScannerGridRow>().LastOrDefault(f)) != null);
			return o_Row;
		}

		private static void RightClickRow(FormMonitor o_Form, FBScannerGridRow o_Row)
		{
			// Sets the row index that a right mouse-down would record.
			o_Form.GetType().GetField("iRMouseDown_Row", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o_Form, o_Row.Index);
			// The current cell must be a visible one, so ColumnPID is used when ColumnDatabase is
			// hidden.
			o_Form.DataGridViewMain().CurrentCell = o_Row.Cells["ColumnDatabase"].Visible ? o_Row.Cells["ColumnDatabase"] : o_Row.Cells["ColumnPID"];
		}

		[Fact]
		public void ConnectDialogAndPasswordShowClientsConnectionTransactionAndStatement()
		{
			// The transaction and the open reader exist before the viewer connects, so its first
			// snapshot already has a statement.
			using (FbConnection c = Open())
			using (FbTransaction t = c.BeginTransaction())
			using (FbDataReader r = new FbCommand("select rdb$relation_name from rdb$relations", c, t).ExecuteReader())
			using (Viewer v = new Viewer())
			{
				FormMonitor o_Form = v.oForm;
				r.Read();
				Field<ToolStripComboBox>(o_Form, "toolStripComboBoxMainServer").Text = "127.0.0.1:" + m_oFx.iMonitorPort;
				using (Answer())
				{
					Click(o_Form, "connectToolStripMenuItem_Click");
					Assert.True(WaitFor(() => o_Form.bConnected));
				}
				// Switches to the view with connection, transaction and statement levels.
				Click(o_Form, "toolStripMenuItemDatabaseDeveloperFull_Click");
				FBScannerGridRow o_St = Row(o_Form, o => o.iLevel == 2 && o.sCommand.Contains("rdb$relations") && o.Visible);
				Assert.NotNull(o_St);
				Assert.Equal(1, o_St.oParentRow.iLevel);
				Assert.True(o_St.oParentRow.Visible);
				// Two levels up from the statement is the connection row, which shows the
				// database.
				Assert.Equal("test", o_St.oParentRow.oParentRow.Cells["ColumnDatabase"].Value);
				// The server address the test typed is remembered by ViewerManagerInstant.
				Assert.Contains("127.0.0.1:" + m_oFx.iMonitorPort, ViewerManagerInstant.GetAddress());
			}
		}

		[Fact]
		public void DisconnectFromContextMenuRemovesTheClient()
		{
			using (FbConnection c = Open())
			using (Viewer v = Connected())
			{
				FormMonitor o_Form = v.oForm;
				FBScannerGridRow o_Row = Row(o_Form, o => o.iLevel == 0 && o.bConnected);
				long i_ID = o_Row.iID;
				RightClickRow(o_Form, o_Row);
				using (Answer())
					Click(o_Form, "toolStripMenuItemDisconnect_Click");
				// The row leaves the grid once the server has dropped the client.
				Assert.True(WaitFor(() => o_Form.DataGridViewMain().GetRow_OnID(i_ID) == null));
				// Using the dropped connection must fail.
				Assert.ThrowsAny<Exception>(() => new FbCommand("select 1 from rdb$database", c).ExecuteScalar());
			}
		}

		[Fact]
		public void DisconnectSomeDisconnectsTheChosenGroup()
		{
			using (FbConnection c1 = Open())
			using (FbConnection c2 = Open())
			using (Viewer v = Connected())
			{
				FormMonitor o_Form = v.oForm;
				Assert.True(WaitFor(() => o_Form.DataGridViewMain().Rows.Cast<FBScannerGridRow>().Count(o => o.iLevel == 0 && o.bConnected) >= 2));
				using (FormDisconnectSome o_Some = new FormDisconnectSome(o_Form))
				{
					// The first group row is chosen, selected through Select_Click, and
					// disconnected after the confirmation that Answer accepts.
					Field<DataGridView>(o_Some, "dataGridViewGroups").Rows[0].Selected = true;
					Call(o_Some, "Select_Click");
					using (Answer())
						Call(o_Some, "Disconnect_Click");
				}
				// No client row remains once the group is disconnected.
				Assert.True(WaitFor(() => !o_Form.DataGridViewMain().Rows.Cast<FBScannerGridRow>().Any(o => o.iLevel == 0)));
			}
		}

		[Fact]
		public void PingOneThenAllFillsPingColumnWhichShowsWhileARowHasOne()
		{
			using (Viewer v = Connected())
			{
				FormMonitor o_Form = v.oForm;
				// The ping column stays hidden while no row has a ping value.
				DataGridViewColumn o_Column = o_Form.DataGridViewMain().Columns["ColumnPing"];
				using (FbConnection c1 = Open())
				using (FbConnection c2 = Open())
				{
					// Exactly two client rows, the two connections opened here.
					Assert.True(WaitFor(() => o_Form.DataGridViewMain().Rows.Cast<FBScannerGridRow>().Count(o => o.iLevel == 0) == 2));
					Assert.False(o_Column.Visible);
					List<FBScannerGridRow> lo_ = o_Form.DataGridViewMain().Rows.Cast<FBScannerGridRow>().Where(o => o.iLevel == 0).ToList();
					FBScannerGridRow o_1 = lo_[0], o_2 = lo_[1];
					RightClickRow(o_Form, o_1);
					Click(o_Form, "toolStripMenuItemPingId_Click");
					Assert.True(WaitFor(() => o_1.Cells["ColumnPing"].Value.ToString().Length > 0 && o_Column.Visible));
					// Pinging one row leaves the other row's cell empty.
					Assert.Equal("", o_2.Cells["ColumnPing"].Value);
					Click(o_Form, "toolStripMenuItemPingAll_Click");
					Assert.True(WaitFor(() => o_2.Cells["ColumnPing"].Value.ToString().Length > 0));
				}
				// Once both connections close, their rows go and the column is hidden again.
				Assert.True(WaitFor(() => !o_Form.DataGridViewMain().Rows.Cast<FBScannerGridRow>().Any(o => o.iLevel == 0) && !o_Column.Visible));
			}
		}

		[Fact]
		public void PriorityMenuSetsPriorityOfRowsProcess()
		{
			using (FbConnection c = Open())
			using (Viewer v = Connected())
			using (Process p = Process.Start("sleep", "60"))
			{
				FormMonitor o_Form = v.oForm;
				FBScannerGridRow o_Row = Row(o_Form, o => o.iLevel == 0);
				// A process of the test's own stands in for the row's server process.
				o_Row.Cells["ColumnPID"].Value = p.Id;
				RightClickRow(o_Form, o_Row);
				Click(o_Form, "toolStripMenuItemPriorityBelowNormal_Click");
				Assert.True(WaitFor(() => { p.Refresh(); return p.PriorityClass == ProcessPriorityClass.BelowNormal; }));
				p.Kill();
			}
		}

		[Fact]
		public void DenyThenAllowNewConnections()
		{
			using (Viewer v = Connected())
			{
				FormMonitor o_Form = v.oForm;
				Click(o_Form, "toolStripMenuItemDenyNewClientConnections_Click");
				// Waits for the window to report the denied state before probing.
				Assert.True(WaitFor(() => o_Form.bDenyNewConnections));
				// The server closes its listener within a moment; a client then meets no listener.
				Thread.Sleep(600);
				Assert.ThrowsAny<Exception>(() => Open().Dispose());
				Click(o_Form, "toolStripMenuItemAllowClientConnections_Click");
				Assert.True(WaitFor(() => !o_Form.bDenyNewConnections));
				// The server opens its listener again within a moment.
				Assert.True(WaitFor(() => { try { Open().Dispose(); return true; } catch (FbException) { return false; } }));
			}
		}

		/// <summary>Opens a dialog through its handler and closes it once f holds on its grid.</summary>
		private static bool DialogShows(FormMonitor o_Form, string s_Handler, string s_FormField, Func<DataGridView, bool> f, int i_Seconds = 15)
		{
			// b_Shown stays true once f has held, and the dialog is closed on the same tick, or
			// once the time is up.
			bool b_Shown = false;
			System.Windows.Forms.Timer o_Timer = new System.Windows.Forms.Timer { Interval = 200 };
			DateTime dt_End = DateTime.Now.AddSeconds(i_Seconds);
			o_Timer.Tick += (o_, e_) =>
			{
				// The form's field stays null until the dialog is open, and the tick waits for it.
				Form o_Dialog = Field<Form>(o_Form, s_FormField);
				if (o_Dialog == null) return;
				b_Shown = b_Shown || f(Field<DataGridView>(o_Dialog, "m_oGrid"));
				if (b_Shown || DateTime.Now > dt_End) o_Dialog.Close();
			};
			o_Timer.Start();
			Click(o_Form, s_Handler);
			o_Timer.Dispose();
			return b_Shown;
		}

		private static bool Has(DataGridView o_Grid, string s_Text)
		{
			// Prefixing "" turns a null cell value into empty text instead of throwing.
			return o_Grid.Rows.Cast<DataGridViewRow>().Any(r => r.Cells.Cast<DataGridViewCell>().Any(x => ("" + x.Value).Contains(s_Text)));
		}

		[Fact]
		public void LatestQueryDialogListsTheClientsStatementsWithRowsFetched()
		{
			using (FbConnection c = Open())
			using (Viewer v = Connected())
			{
				FormMonitor o_Form = v.oForm;
				// Ids below 3 give the three rows the test expects, and 4711 matches none. The
				// dialog must therefore show the query with 4711 and Fetched 3.
				using (FbDataReader r = new FbCommand("select rdb$relation_id from rdb$relations where rdb$relation_id < 3 or rdb$relation_id = 4711", c).ExecuteReader())
					while (r.Read()) { }
				RightClickRow(o_Form, Row(o_Form, o => o.iLevel == 0));
				Assert.True(DialogShows(o_Form, "toolStripMenuItemLatestQuery_Click", "formLatestQuery",
					g => g.Rows.Cast<DataGridViewRow>().Any(r => ("" + r.Cells["Query"].Value).Contains("4711") && "3" == "" + r.Cells["Fetched"].Value)));
			}
		}

		[Fact]
		public void LockedDependenciesDialogListsTablesOfRunningStatement()
		{
			using (FbConnection c = Open())
			using (FbDataReader r = new FbCommand("select RDB$RELATION_NAME from RDB$RELATIONS", c).ExecuteReader())
			using (Viewer v = Connected())
			{
				FormMonitor o_Form = v.oForm;
				r.Read();
				RightClickRow(o_Form, Row(o_Form, o => o.iLevel == 0));
				// The server sends the list in one snapshot only; a viewer that skipped it opens the dialog again.
				Assert.True(Enumerable.Range(0, 3).Any(i => DialogShows(o_Form, "toolStripMenuItemLockedDependencies_Click", "formLockedDependencies", g => Has(g, "RDB$RELATIONS"), 5)));
			}
		}

		[Fact]
		public void ProfilerCollectsShowsAndClears()
		{
			using (FbConnection c = Open())
			using (Viewer v = Connected())
			{
				FormMonitor o_Form = v.oForm;
				// The handler toggles collection. The first call sets bit 64 and the second, after
				// clearing, unsets it.
				Click(o_Form, "toolStripMenuItemProfilerCollectData_Click");
				Assert.True(WaitFor(() => (o_Form.oMonitorClient.aoCDSnapShot.iServerStyle & 64) != 0));
				new FbCommand("select count(*) from rdb$relations where rdb$relation_id = 4712", c).ExecuteScalar();
				Assert.True(Enumerable.Range(0, 3).Any(i => DialogShows(o_Form, "toolStripMenuItemProfilerShowResult_Click", "formProfilerResult", g => Has(g, "4712"), 5)));
				using (Answer())
					Click(o_Form, "toolStripMenuItemProfilerClearData_Click");
				Click(o_Form, "toolStripMenuItemProfilerCollectData_Click");
				Assert.True(WaitFor(() => (o_Form.oMonitorClient.aoCDSnapShot.iServerStyle & 64) == 0));
				// The pause lets the clear and the stop take effect before the results are shown
				// again.
				Thread.Sleep(1000);
				Assert.False(DialogShows(o_Form, "toolStripMenuItemProfilerShowResult_Click", "formProfilerResult", g => Has(g, "4712"), 3));
			}
		}

		[Fact]
		public void OldestConnectionAndOldestActiveTransactionSelectTheirRows()
		{
			using (FbConnection c1 = Open())
			using (FbTransaction t1 = c1.BeginTransaction())
			{
				// A statement in t1 makes its transaction active before the viewer looks.
				new FbCommand("select 1 from rdb$database", c1, t1).ExecuteScalar();
				// Over a second between the two connections, so c1 is the older one.
				Thread.Sleep(1100);
				using (FbConnection c2 = Open())
				using (Viewer v = Connected())
				{
					FormMonitor o_Form = v.oForm;
					FBScannerGrid o_Grid = o_Form.DataGridViewMain();
					Assert.True(WaitFor(() => o_Grid.Rows.Cast<FBScannerGridRow>().Count(o => o.iLevel == 0) == 2));
					FBScannerGridRow o_Old = o_Grid.Rows.Cast<FBScannerGridRow>().First(o => o.iLevel == 0), o_New = o_Grid.Rows.Cast<FBScannerGridRow>().Last(o => o.iLevel == 0);
					// Starts on the newer row, so the oldest-connection click must move the
					// selection.
					o_Grid.CurrentCell = o_New.Cells["ColumnDatabase"];
					Click(o_Form, "toolStripLabelMainOC_Click");
					Assert.Same(o_Old, o_Grid.CurrentRow);
					Click(o_Form, "toolStripLabelMainOAT_Click");
					// The oldest active transaction is a level-1 row under the old connection.
					Assert.Equal(1, ((FBScannerGridRow)o_Grid.CurrentRow).iLevel);
					Assert.Same(o_Old, ((FBScannerGridRow)o_Grid.CurrentRow).oParentRow);
				}
			}
		}

		[Fact]
		public void TrayMenuRestoresMinimizedWindowAndSetsTopMost()
		{
			using (FormMonitor o_Form = new FormMonitor())
			{
				o_Form.Show();
				o_Form.WindowState = FormWindowState.Minimized;
				Click(o_Form, "toolStripMenuItemForm_Restore_Click");
				Assert.Equal(FormWindowState.Normal, o_Form.WindowState);
				Click(o_Form, "toolStripMenuItemForm_TopMost_Click");
				Assert.True(o_Form.TopMost);
			}
		}

		[Fact]
		public void ColumnsMenuHidesColumnAndKeepsItForNextStart()
		{
			using (FormMonitor o_Form = new FormMonitor())
			{
				ToolStripMenuItem o_Item = Field<ToolStripMenuItem>(o_Form, "toolStripMainMenuItemColumns").DropDownItems.OfType<ToolStripMenuItem>().Single(o => o.Name == "toolStripMenuItemColumn_ColumnRole");
				bool b_Visible = o_Form.DataGridViewMain().Columns["ColumnRole"].Visible;
				// The menu item toggles the column, and a new window reads the changed setting.
				Call(o_Form, "toolStripMenuItemColumn_Click", o_Item, EventArgs.Empty);
				Assert.Equal(!b_Visible, o_Form.DataGridViewMain().Columns["ColumnRole"].Visible);
				using (FormMonitor o_Next = new FormMonitor())
					Assert.Equal(!b_Visible, o_Next.DataGridViewMain().Columns["ColumnRole"].Visible);
				// Toggles again so the saved setting is as it was before the test.
				Call(o_Form, "toolStripMenuItemColumn_Click", o_Item, EventArgs.Empty);
			}
		}

		[Fact]
		public void PluginStartsItsProgramWithRowsValues()
		{
			string s_Dir = Path.Combine(Path.GetTempPath(), "fbs_plugins_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(s_Dir, "Plugins"));
			// The arguments carry the placeholders %DBUser and %Database. The expected file
			// SYSDBA_test shows they are replaced with the row's user and database.
			File.WriteAllText(Path.Combine(s_Dir, "Plugins", "touch.cfg"), YaServerCFG.SaveCFG_ParamName_Grow("TITLE") + "Touch\n"
				+ YaServerCFG.SaveCFG_ParamName_Grow("PROGRAM") + "touch\n" + YaServerCFG.SaveCFG_ParamName_Grow("ARGUMENTS") + s_Dir + "/%DBUser_%Database\n");
			string s_Path = MyHelper.sCurrentPath;
			// The viewer is built inside the try, after the path is switched, so it finds the
			// test's Plugins folder. The finally restores the path.
			MyHelper.sCurrentPath = s_Dir;
			try
			{
				using (FbConnection c = Open())
				using (Viewer v = Connected())
				{
					FormMonitor o_Form = v.oForm;
					RightClickRow(o_Form, Row(o_Form, o => o.iLevel == 0));
					ToolStripMenuItem o_Item = Field<ToolStripMenuItem>(o_Form, "toolStripMenuItemPlugins").DropDownItems.OfType<ToolStripMenuItem>().Single(o => o.Text == "Touch");
					Call(o_Form, "toolStripMenuItemPlugin_Click", o_Item, EventArgs.Empty);
					Assert.True(WaitFor(() => File.Exists(Path.Combine(s_Dir, "SYSDBA_test"))));
				}
			}
			finally
			{
				MyHelper.sCurrentPath = s_Path;
				Directory.Delete(s_Dir, true);
			}
		}
		/// <summary>While it lives, fills the first open dialog that f_Is picks with d_Fill and presses its OK.</summary>
		private static System.Windows.Forms.Timer Fill(Func<Form, bool> f_Is, Action<Form> d_Fill)
		{
			System.Windows.Forms.Timer o_Timer = new System.Windows.Forms.Timer { Interval = 200 };
			o_Timer.Tick += (o_, e_) =>
			{
				// Only visible forms count. While the timer lives, a dialog that comes up again is
				// filled again.
				Form o_Form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f_Is(f));
				if (o_Form == null) return;
				d_Fill(o_Form);
				((Button)o_Form.AcceptButton ?? (Button)o_Form.Controls.Find("buttonOk", true)[0]).PerformClick();
			};
			o_Timer.Start();
			return o_Timer;
		}

		/// <summary>Answers FormOptions' question titled s_Title with the given texts, in order.</summary>
		private static System.Windows.Forms.Timer FillAsk(string s_Title, params string[] as_Values)
		{
			return Fill(f => f.Text == s_Title, f =>
			{
				// The text and combo boxes of the dialog's first control, in order, get the values
				// one by one.
				List<Control> lo_ = f.Controls[0].Controls.Cast<Control>().Where(o => o is TextBox || o is ComboBox).ToList();
				for (int i = 0; i < as_Values.Length; i++) lo_[i].Text = as_Values[i];
			});
		}

		/// <summary>Options, fed by the window's snapshots as the menu's dialog is.</summary>
		private static FormOptions Options(FormMonitor o_Form)
		{
			FormOptions o_Options = new FormOptions(o_Form);
			// Registered as the window's formOptions so snapshots reach it, and cleared on
			// Disposed so the field never holds a disposed form.
			o_Options.Disposed += (o_, e_) => o_Form.formOptions = null;
			o_Options.Show();
			return o_Form.formOptions = o_Options;
		}

		/// <summary>Deletes the first item of a list page with its Delete button.</summary>
		private static void DeleteFirst(FormOptions o_Options, string s_Grid)
		{
			DataGridView o_Grid = Field<DataGridView>(o_Options, s_Grid);
			// A cell is made current so the Delete button has a row to act on. The button lives in
			// the single ToolStrip beside the grid.
			o_Grid.CurrentCell = o_Grid.Rows[0].Cells[1];
			o_Grid.Parent.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(o => o.Text == "Delete").PerformClick();
			Assert.True(WaitFor(() => o_Grid.Rows.Count == 0));
		}

		[Fact]
		public void OptionsRestrictionRefusesNextMatchingClient()
		{
			using (FbConnection c = Open())
			using (Viewer v = Connected())
			using (FormOptions o_Options = Options(v.oForm))
			{
				// A restriction of one connection for SYSDBA. c is already open, so the next Open
				// must be refused with that message.
				using (Fill(f => f is FormRestriction, f => { Field<TextBox>(f, "tbUsername").Text = "SYSDBA"; Field<NumericUpDown>(f, "numConnections").Value = 1; }))
					Call(o_Options, "Restriction_Edit", (object)null);
				Assert.True(WaitFor(() => Field<DataGridView>(o_Options, "dataGridViewRestrictions").Rows.Count == 1));
				try
				{
					Assert.Contains("more than 1 connections", Assert.ThrowsAny<FbException>(() => Open()).Message);
				}
				finally
				{
					// Removed in finally so later tests can connect again.
					DeleteFirst(o_Options, "dataGridViewRestrictions");
				}
			}
		}

		[Fact]
		public void OptionsSubnetNamesConnectionsFromIt()
		{
			using (Viewer v = Connected())
			using (FormOptions o_Options = Options(v.oForm))
			{
				using (FillAsk("Subnet", "127.0.0.*", "Loopback"))
					Call(o_Options, "Subnet_Edit", (object)null);
				Assert.True(WaitFor(() => Field<DataGridView>(o_Options, "dataGridViewSubnets").Rows.Count == 1));
				try
				{
					using (FbConnection c = Open())
						Assert.NotNull(Row(v.oForm, o => o.iLevel == 0 && "Loopback".Equals(o.Cells["ColumnSubnetName"].Value)));
				}
				finally
				{
					DeleteFirst(o_Options, "dataGridViewSubnets");
				}
			}
		}

		[Fact]
		public void OptionsQueryReplacementIsListedUntilDeleted()
		{
			using (Viewer v = Connected())
			using (FormOptions o_Options = Options(v.oForm))
			{
				using (FillAsk("Query replacement", "select 1 from rdb$database", "select 2 from rdb$database"))
					Call(o_Options, "QueryReplacement_Edit", (object)null);
				DataGridView o_Grid = Field<DataGridView>(o_Options, "dataGridViewQueryReplacements");
				// Column 2 of the list holds the replacement query.
				Assert.True(WaitFor(() => o_Grid.Rows.Count == 1 && "select 2 from rdb$database".Equals(o_Grid.Rows[0].Cells[2].Value)));
				DeleteFirst(o_Options, "dataGridViewQueryReplacements");
			}
		}

		[Fact]
		public void OptionsRefreshTimeShowsInNextSnapshots()
		{
			using (Viewer v = Connected())
			using (FormOptions o_Options = Options(v.oForm))
			{
				NumericUpDown o_Time = Field<NumericUpDown>(o_Options, "numericUpDownRefreshTime");
				// The old value is kept and set back afterwards, so later tests see the same
				// refresh time.
				long i_Old = v.oForm.oMonitorClient.iClientTimeout;
				o_Time.Value = 7;
				Call(o_Options, "Server_Apply");
				Assert.True(WaitFor(() => v.oForm.oMonitorClient.iClientTimeout == 7));
				o_Time.Value = i_Old;
				Call(o_Options, "Server_Apply");
				Assert.True(WaitFor(() => v.oForm.oMonitorClient.iClientTimeout == i_Old));
			}
		}

		[Fact]
		public void OptionsCreatesLogDatabaseAndTestsConnection()
		{
			string s_File = "/tmp/fbs_opt_" + Guid.NewGuid().ToString("N") + ".fdb";
			using (Viewer v = Connected())
			using (FormOptions o_Options = Options(v.oForm))
			{
				TextBox o_CS = Field<TextBox>(o_Options, "textBoxNativeConnection"), o_Messages = Field<TextBox>(o_Options, "textBoxMessages");
				Func<int, string, string> f_Send = (i_Command, s_Password) =>
				{
					o_Messages.Clear();
					o_CS.Text = "Database=127.0.0.1/3053:" + s_File + ";User=SYSDBA;Password=" + s_Password;
					Call(o_Options, "LogSettings_Send", i_Command);
					WaitFor(() => o_Messages.Text.Length > 0);
					return o_Messages.Text;
				};
				try
				{
					// Command 4231 is expected to create the log database and 4232 to test the
					// connection, as the message texts show.
					Assert.StartsWith("Database log has been created.", f_Send(4231, "masterkey"));
					using (FbConnection o = new FbConnection("DataSource=127.0.0.1;Port=3053;Database=" + s_File + ";User=SYSDBA;Password=masterkey;Pooling=false"))
					using (FbCommand o_Cmd = new FbCommand("SELECT COUNT(*) FROM RDB$RELATIONS WHERE RDB$RELATION_NAME IN ('FBSCANNER$LOG', 'FBSCANNER$VERSION', 'FBSCANNER$TRA')", o))
					{
						o.Open();
						// The created database holds the three log tables.
						Assert.Equal(3, Convert.ToInt32(o_Cmd.ExecuteScalar()));
					}
					Assert.StartsWith("Test connection succeeded.", f_Send(4232, "masterkey"));
					string s_Failed = f_Send(4232, "wrong");
					Assert.StartsWith("Test connection failed.", s_Failed);
					// The failure message names the password as its cause.
					Assert.Contains("password", s_Failed);
				}
				finally
				{
					File.Delete(s_File);
				}
			}
		}

		[Fact]
		public void AboutShowsVersion()
		{
			using (Viewer v = Connected())
			{
				string s_Text = null;
				// Reads the label text while the dialog is open, then presses OK.
				using (Fill(f => f is FormAbout, f => s_Text = f.Controls["labelInfo"].Text))
					Click(v.oForm, "toolStripMainMenuItemAbout_Click");
				Assert.Contains("Version " + typeof(FormAbout).Assembly.GetName().Version, s_Text);
				Assert.Contains("Licensed to", s_Text);
			}
		}
	}

	[Collection("Viewer")]
	public class ViewerGridTests
	{
		private static YaClientDataObj Rec(int i_Type, long i_ID, int i_Att, int i_Tr, int i_Action)
		{
			// Type 1 builds a connection record and any other type a plain record. Only statements
			// (type 3) get a statement number, 7. The tests use action 1 to add, 2 for a record
			// already shown and 3 to remove.
			YaClientData o_ = i_Type == 1 ? new YaClientData_Con(i_ID) : new YaClientData(i_ID, i_Type);
			o_.iAttachment = i_Att;
			o_.iTransaction = i_Tr;
			o_.iStatement = i_Type == 3 ? 7 : 0;
			o_.iAction = i_Action;
			return o_;
		}

		[Fact]
		public void GridHangsStatementUnderItsTransactionAndBackUnderTheConnection()
		{
			using (FormMonitor o_Form = new FormMonitor())
			{
				FBScannerGrid o_Grid = o_Form.DataGridViewMain();
				// ViewStyle 2 shows three levels: connection, transaction and statement.
				o_Grid.ViewStyle = 2;
				// The statement comes before its transaction: it hangs under the connection.
				o_Grid.FillGrid(new List<YaClientDataObj> { Rec(1, 10, 1, 0, 1), Rec(3, 30, 1, 5, 1) }, DateTime.Now, true, 0);
				FBScannerGridRow o_Con = o_Grid.GetRow_OnID(10), o_St = o_Grid.GetRow_OnID(30);
				Assert.Same(o_Con, o_St.oParentRow);
				Assert.Equal(2, o_St.iLevel);

				// A delta brings transaction 5 on attachment 1. The statement is updated under it,
				// and the rows line up as 0, 1, 2.
				o_Grid.FillGrid(new List<YaClientDataObj> { Rec(2, 20, 1, 5, 1), Rec(3, 30, 1, 5, 2) }, DateTime.Now, false, 0);
				FBScannerGridRow o_Tr = o_Grid.GetRow_OnID(20);
				Assert.Same(o_Con, o_Tr.oParentRow);
				Assert.Same(o_Tr, o_St.oParentRow);
				Assert.Equal(new[] { 0, 1, 2 }, new[] { o_Con.Index, o_Tr.Index, o_St.Index });

				// The transaction ends: its statement moves back under the connection.
				o_Grid.FillGrid(new List<YaClientDataObj> { Rec(2, 20, 1, 5, 3) }, DateTime.Now, false, 0);
				Assert.Null(o_Grid.GetRow_OnID(20));
				Assert.Same(o_Con, o_St.oParentRow);
				Assert.Equal(1, o_St.Index);
			}
		}

		[Fact]
		public void GridKeepsAValidCurrentCellWhenItsRowOrARowAboveGoesInCompactView()
		{
			using (FormMonitor o_Form = new FormMonitor())
			{
				FBScannerGrid o_Grid = o_Form.DataGridViewMain();
				// ViewStyle 0 is the compact view, in which the later comment speaks of hidden
				// rows.
				o_Grid.ViewStyle = 0;
				o_Grid.FillGrid(new List<YaClientDataObj> { Rec(1, 10, 1, 0, 1), Rec(2, 20, 1, 5, 1), Rec(1, 11, 2, 0, 1), Rec(2, 21, 2, 6, 1) }, DateTime.Now, true, 0);
				// The second client commits and leaves while its row is current.
				o_Grid.CurrentCell = o_Grid.GetRow_OnID(11).Cells["ColumnPID"];
				// Both of client 11's records go while its row is current. Rows 10 and 20 remain,
				// and row 0 can still be made current.
				o_Grid.FillGrid(new List<YaClientDataObj> { Rec(2, 21, 2, 6, 3), Rec(1, 11, 2, 0, 3) }, DateTime.Now, false, 0);
				Assert.Equal(new long[] { 10, 20 }, o_Grid.Rows.Cast<FBScannerGridRow>().Select(o_ => o_.iID));
				o_Grid.CurrentCell = o_Grid.Rows[0].Cells["ColumnPID"];
				Assert.Equal(0, o_Grid.CurrentCellAddress.Y);

				// A hidden row above the current last row goes: the current cell stays on its row.
				o_Grid.FillGrid(new List<YaClientDataObj> { Rec(1, 12, 3, 0, 1) }, DateTime.Now, false, 0);
				FBScannerGridRow o_Last = o_Grid.GetRow_OnID(12);
				o_Grid.CurrentCell = o_Last.Cells["ColumnPID"];
				o_Grid.FillGrid(new List<YaClientDataObj> { Rec(2, 20, 1, 5, 3) }, DateTime.Now, false, 0);
				Assert.Equal(o_Last.Index, o_Grid.CurrentCellAddress.Y);
				o_Grid.CurrentCell = o_Grid.Rows[0].Cells["ColumnPID"];
				// A full fill with an empty list clears every row.
				o_Grid.FillGrid(new List<YaClientDataObj>(), DateTime.Now, true, 0);
				Assert.Equal(0, o_Grid.Rows.Count);
			}
		}

		[Fact]
		public void GridFilterHidesOtherValuesWithTheirStatements()
		{
			using (FormMonitor o_Form = new FormMonitor())
			{
				FBScannerGrid o_Grid = o_Form.DataGridViewMain();
				o_Grid.ViewStyle = 2;
				YaClientData_Con o_A = (YaClientData_Con)Rec(1, 10, 1, 0, 1), o_B = (YaClientData_Con)Rec(1, 11, 2, 0, 1);
				o_A.sDatabase = "a.fdb";
				o_B.sDatabase = "b.fdb";
				// Statement 31 is on attachment 2, so it belongs to the connection with b.fdb.
				o_Grid.FillGrid(new List<YaClientDataObj> { o_A, o_B, Rec(3, 31, 2, 0, 1) }, DateTime.Now, true, 0);
				Assert.True(o_Grid.GetRow_OnID(31).Visible);

				// Allows only a.fdb in the database column's filter. CheckFilter hides the other
				// connection together with its statement.
				o_Grid.FBScannerFilter[o_Grid.Columns["ColumnDatabase"].Index].Add("a.fdb");
				o_Grid.CheckFilter();
				Assert.True(o_Grid.GetRow_OnID(10).Visible);
				Assert.False(o_Grid.GetRow_OnID(11).Visible);
				Assert.False(o_Grid.GetRow_OnID(31).Visible);

				// A column's filter marks may be set before it is added to the grid, as designer code does.
				FBScannerGridColumn o_Column = new FBScannerGridColumn();
				o_Column.AutoFilterVisible = true;
				o_Column.AutoFilterIsSet = true;
				// Passes if Add raises no exception for a column whose marks were set beforehand.
				o_Grid.Columns.Add(o_Column);
			}
		}
	}
}
