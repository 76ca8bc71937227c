/*
 * Runs a proxy server in this process through ServerFixture, placed in front of a Firebird started
 * by a script. Tests use it in two ways: as a Firebird client over FbConnection on the client
 * port, and as a monitor through MonitorClient on the monitor port. MonitorClient merges every
 * monitor reply into a map of live records, and tests poll that map with WaitFor until an expected
 * record appears or goes. Some tests send protocol commands with SendData and read the snapshots
 * that follow. Others call the server object directly. xUnit shares one fixture across the class,
 * and the Classic test builds a second one on other ports.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FBScanner;
using FBScannerPublic;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace FBScanner.Tests
{
	/// <summary>
	/// The server as the service starts it, on the first free ports of 3150-3159 (clients) and
	/// 30150-30159 (monitors), in front of the Firebird of stubs/firebird/start.
	/// </summary>
	public class ServerFixture : IDisposable
	{
		/// <summary>
		/// The running server. Dispose stops it.
		/// </summary>
		public readonly YaServer oServer;
		/// <summary>
		/// Chosen by FreePort before the server starts, so the cfg and every client connection
		/// string use the same number.
		/// </summary>
		public readonly int iClientPort;
		public readonly int iMonitorPort;
		/// <summary>
		/// The folder that holds stubs/firebird/start. The Classic test reuses it to start a second
		/// Firebird.
		/// </summary>
		public readonly string sRepo;

		/// <summary>
		/// The fixture xUnit builds for the class. It probes ports from 3150 and 30150 upward.
		/// </summary>
		public ServerFixture() : this(3150, 30150)
		{
		}

		/// <summary>
		/// A further server from the given ports on, with more cfg lines (key and value).
		/// </summary>
		internal ServerFixture(int i_ClientFrom, int i_MonitorFrom, params string[] as_CFG)
		{
			// Ports are probed in ascending order from the given start. The Classic test's fixture
			// therefore starts at 3170 and 30170, out of the default range 3150-3159.
			iClientPort = FreePort(i_ClientFrom);
			iMonitorPort = FreePort(i_MonitorFrom);
			// Starts at the test binary's folder; the loop climbs one parent at a time until the
			// Firebird start script is found there.
			sRepo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(sRepo, "stubs/firebird/start"))) sRepo = Path.GetDirectoryName(sRepo.TrimEnd('/'));
			Process.Start("bash", Path.Combine(sRepo, "stubs/firebird/start")).WaitForExit();
			// A fresh folder per fixture, so two fixtures never share a cfg file.
			string s_Dir = Path.Combine(Path.GetTempPath(), "fbs_server_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(s_Dir);
			string s_CFG = "";
			// Each key is padded by SaveCFG_ParamName_Grow and followed by its value, one line per
			// key. Any extra as_CFG lines come after these defaults; for the Classic test these
			// are "IS_CLASSIC 1" and "IB_PORT 3054".
			foreach (string[] as_ in new string[][] { new[] { "IS_CLASSIC", "0" }, new[] { "IB_SERVER", "127.0.0.1" }, new[] { "IB_PORT", "3053" },
				new[] { "CLIENT_INTERFACE", "127.0.0.1" }, new[] { "CLIENT_PORT", iClientPort.ToString() }, new[] { "MONITOR_INTERFACE", "127.0.0.1" },
				new[] { "MONITOR_PORT", iMonitorPort.ToString() }, new[] { "VIEWER_REFRESH_TIME", "300" } })
				s_CFG += YaServerCFG.SaveCFG_ParamName_Grow(as_[0]) + as_[1] + "\n";
			File.WriteAllText(Path.Combine(s_Dir, "FBScannerSVC.cfg"), s_CFG + string.Join("\n", as_CFG));
			// Starts the service in this process from the folder that holds the cfg written above.
			oServer = FBScannerSVC.FBScannerSVCApp.Start(s_Dir);
			// Connects straight to Firebird on 3053, not through the proxy. The count check lets a
			// second fixture, or a rerun against the same database, skip the create.
			using (FbConnection c = new FbConnection("DataSource=127.0.0.1;Port=3053;Database=test;User=SYSDBA;Password=masterkey;Pooling=false"))
			{
				c.Open();
				if (Convert.ToInt32(new FbCommand("select count(*) from rdb$relations where rdb$relation_name = 'FBS_SERVER_T'", c).ExecuteScalar()) == 0)
					new FbCommand("create table FBS_SERVER_T (ID integer, NAME varchar(20))", c).ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Tries ports upward from i_From by binding loopback with exclusive use and releasing it
		/// at once, and returns the first one that binds. Once i reaches i_From + 9, a
		/// SocketException is rethrown, so at most ten ports are tried. For example, with 3150 and
		/// 3151 busy it returns 3152.
		/// </summary>
		private static int FreePort(int i_From)
		{
			for (int i = i_From; ; i++)
			{
				try
				{
					TcpListener o = new TcpListener(IPAddress.Loopback, i);
					o.ExclusiveAddressUse = true;
					o.Start();
					o.Stop();
					return i;
				}
				catch (SocketException) { if (i >= i_From + 9) throw; }
			}
		}

		public void Dispose()
		{
			oServer.Stop();
		}
	}

	/// <summary>
	/// A monitor logged in through ViewerClientInstant. Every received record is kept (All), and
	/// the delta snapshots are applied to the current state (Current).
	/// </summary>
	public class MonitorClient : IDisposable
	{
		public readonly ViewerClientInstant oClient;
		/// <summary>
		/// The most recent reply, set under the lock. Tests take its being non-null as the sign
		/// that the first snapshot has arrived.
		/// </summary>
		public ViewerClientInstant.Data oLast;
		/// <summary>
		/// Live records keyed by iID, built from full and delta snapshots.
		/// </summary>
		private Dictionary<long, YaClientDataObj> m_dCurrent = new Dictionary<long, YaClientDataObj>();
		/// <summary>
		/// Every record received, removals included, in arrival order.
		/// </summary>
		private List<YaClientDataObj> m_loAll = new List<YaClientDataObj>();

		/// <summary>
		/// The reply handler is attached before Connect and Run.
		/// </summary>
		public MonitorClient(int i_Port)
		{
			oClient = new ViewerClientInstant("127.0.0.1:" + i_Port, "masterkey");
			oClient.OnReply += (o_Data, b_Ok) =>
			{
				// The handler and the test's accessors (Current, All, ClearAll) share these
				// collections, so both take the same lock.
				lock (this)
				{
					// SSID 0 marks a full snapshot, which replaces the map. For example, a full
					// snapshot holding connection 5 gives Current {5}; a later delta with action 3
					// for 5 empties it.
					if (o_Data.m_iSSID == 0) m_dCurrent.Clear();
					foreach (YaClientDataObj o in o_Data.m_aoCDSnapShot.loClientData)
					{
						// Action 3 removes a record; any other action adds it or replaces the
						// earlier version with the same id.
						if (o.iAction == 3) m_dCurrent.Remove(o.iID);
						else m_dCurrent[o.iID] = o;
					}
					m_loAll.AddRange(o_Data.m_aoCDSnapShot.loClientData);
					oLast = o_Data;
				}
				// The reply is passed to SendReplyToService after the lock is released.
				oClient.SendReplyToService(o_Data, b_Ok);
			};
			// Connect must succeed before Run starts handling replies.
			Assert.True(oClient.Connect());
			oClient.Run();
		}

		/// <summary>
		/// Both properties return copies, so callers can enumerate them without holding the lock
		/// while replies keep arriving.
		/// </summary>
		public List<YaClientDataObj> Current { get { lock (this) return m_dCurrent.Values.ToList(); } }
		public List<YaClientDataObj> All { get { lock (this) return m_loAll.ToList(); } }
		/// <summary>
		/// Empties only the history, so a test can check what arrives from now on. Current is left
		/// as it is.
		/// </summary>
		public void ClearAll() { lock (this) m_loAll.Clear(); }

		/// <summary>Sends a command (with its data, as SendData does) so that the server gets its first i_First bytes in one read and the rest in the next.</summary>
		public void SendInTwoReads(eFBScannerProtocol e_Command, long i_ID, byte[] ab_Data, int i_First)
		{
			// The frame is a 4-byte command, an 8-byte id and an 8-byte zero, followed by the data
			// with its size prefix when data is given. Without data that makes 20 bytes, and a
			// split at 10 cuts the id in half.
			byte[] ab = ServerTests.Bytes(BitConverter.GetBytes((int)e_Command), BitConverter.GetBytes(i_ID), BitConverter.GetBytes(0L), ab_Data == null ? new byte[0] : MyHelper.GetBytesWithSize(ab_Data));
			// Reads the private stream of ClientObj by reflection so the two halves can be written
			// separately.
			NetworkStream o_Stream = (NetworkStream)typeof(ClientObj).GetField("streamClient", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(oClient);
			// Holding mutexSendData keeps other sends on this client from landing between the two
			// writes.
			oClient.mutexSendData.WaitOne();
			o_Stream.Write(ab, 0, i_First);
			// The pause lets the first part arrive and be read on its own before the rest is sent.
			Thread.Sleep(500);
			o_Stream.Write(ab, i_First, ab.Length - i_First);
			oClient.mutexSendData.ReleaseMutex();
		}

		/// <summary>
		/// Polls Current, or All when b_All is set, for the first T that f accepts, and returns
		/// null after WaitFor's limit. All is needed for one-shot replies and for records that may
		/// already be removed.
		/// </summary>
		public T Find<T>(Func<T, bool> f, bool b_All = false) where T : YaClientDataObj
		{
			return ServerTests.WaitFor(() => (b_All ? All : Current).OfType<T>().FirstOrDefault(f));
		}

		public void Dispose()
		{
			oClient.Disconnect();
		}
	}

	public partial class ServerTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture m_oFx;

		public ServerTests(ServerFixture o_Fx)
		{
			m_oFx = o_Fx;
		}

		/// <summary>
		/// Calls f up to 150 times, 100 ms apart (about 15 s plus f's own time), and returns its
		/// first non-null result, or null.
		/// </summary>
		public static T WaitFor<T>(Func<T> f) where T : class
		{
			for (int i = 0; i < 150; i++)
			{
				T o = f();
				if (o != null) return o;
				Thread.Sleep(100);
			}
			return null;
		}

		public static bool WaitFor(Func<bool> f)
		{
			// Maps true to an empty string (non-null) and false to null, so the generic loop's
			// timing applies.
			return WaitFor(() => f() ? "" : null) != null;
		}

		private FbConnection Open(string s_Database = "test", ServerFixture o_Fx = null)
		{
			// Goes through the proxy's client port of the given fixture, or of the class fixture.
			// Pooling=false makes each Open a new attachment and each Dispose a real close, which
			// the disconnect checks rely on.
			FbConnection c = new FbConnection("DataSource=127.0.0.1;Port=" + (o_Fx ?? m_oFx).iClientPort + ";Database=" + s_Database + ";User=SYSDBA;Password=masterkey;Pooling=false");
			c.Open();
			return c;
		}

		private static object Scalar(FbConnection c, string s_SQL, FbTransaction t = null, params object[] ao_Params)
		{
			FbCommand o = new FbCommand(s_SQL, c, t);
			// Parameters are named @p0, @p1 and so on, by position, to match the SQL texts in the
			// tests.
			for (int i = 0; i < ao_Params.Length; i++) o.Parameters.Add("@p" + i, ao_Params[i]);
			return o.ExecuteScalar();
		}

		/// <summary>
		/// Opens a client through the proxy and finds its connection record: ids only grow.
		/// </summary>
		private FbConnection Open(MonitorClient m, out YaClientData_Con o_Con, string s_Database = "test", ServerFixture o_Fx = null)
		{
			// Read before opening. A connection record still present from an earlier test has an
			// id no larger than this, so it can't be mistaken for the new one.
			long i_After = FBScannerLogServer.GEN_ID__Mem();
			FbConnection c = Open(s_Database, o_Fx);
			o_Con = m.Find<YaClientData_Con>(o => o.iObjectType == 1 && o.iID > i_After && o.bConnected);
			Assert.NotNull(o_Con);
			return c;
		}

		private YaClientData Frozen(YaClientData_Con o_Con, string s_Text)
		{
			// Asks the server for this connection's latest queries, with -1 as the second
			// argument. Single throws if no query, or more than one, contains s_Text.
			return m_oFx.oServer.LatestQuery_Frozen_OnID(o_Con.iID, -1).Cast<YaClientData>().Single(o => Has(o, s_Text));
		}

		private static bool Has(YaClientData o, string s_Text)
		{
			// A null command text counts as no match.
			return o.sCommand != null && o.sCommand.Contains(s_Text);
		}

		[Fact]
		public void QueryThroughProxyReturnsServerRows()
		{
			using (FbConnection c = Open())
				Assert.Equal("RDB$DATABASE", ((string)Scalar(c, "select rdb$relation_name from rdb$relations where rdb$relation_id = 1")).Trim());
		}

		[Fact]
		public void MonitorSnapshotHoldsConnectionUntilClientDisconnects()
		{
			using (MonitorClient m = new MonitorClient(m_oFx.iMonitorPort))
			{
				YaClientData_Con o_Con;
				using (FbConnection c = Open(m, out o_Con))
				{
					Assert.Equal("SYSDBA", o_Con.sDBUser);
					Assert.Equal("test", o_Con.sDatabase);
					Assert.Equal("127.0.0.1", o_Con.sClient_IP);
					// The record's PID names a process that is running under the name firebird.
					Assert.Equal("firebird", Process.GetProcessById(o_Con.iPID).ProcessName);
				}
				// Once the client is disposed, a delta removes its record from Current.
				Assert.True(WaitFor(() => !m.Current.Any(o => o.iID == o_Con.iID)));
			}
		}

		[Fact]
		public void EachConnectionCarriesItsOwnNumberToItsTransactions()
		{
			// The viewer's tree hangs transactions under the connection with the same iAttachment.
			YaClientData_Con o_Con1, o_Con2;
			using (MonitorClient m = new MonitorClient(m_oFx.iMonitorPort))
			using (FbConnection c1 = Open(m, out o_Con1))
			using (FbConnection c2 = Open(m, out o_Con2))
			using (FbTransaction t = c2.BeginTransaction())
			{
				// A statement inside t makes the transaction exist, so its record appears for c2.
				Scalar(c2, "select count(*) from rdb$database", t);
				// The transaction is tied to the connection by iAttachmentID, which equals the
				// connection record's id.
				YaClientData o_Tr = m.Find<YaClientData>(o => o.iObjectType == 2 && o.iAttachmentID == o_Con2.iID);
				Assert.NotEqual(o_Con1.iAttachment, o_Con2.iAttachment);
				Assert.Equal(o_Con2.iAttachment, o_Tr.iAttachment);
			}
		}

		[Fact]
		public void ConsoleFindsConnectionOnClientIPAndReportsMissingPID()
		{
			// Runs FBScannerConsole.exe under mono against the monitor port with the given
			// arguments, and returns its standard output after it exits.
			Func<string, string> Console_ = s_Args =>
			{
				ProcessStartInfo o = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FBScannerConsole.exe")
					+ " -c 127.0.0.1:" + m_oFx.iMonitorPort + " " + s_Args);
				o.UseShellExecute = false;
				o.RedirectStandardOutput = true;
				using (Process p = Process.Start(o)) { string s = p.StandardOutput.ReadToEnd(); p.WaitForExit(); return s; }
			};
			YaClientData_Con o_Con;
			using (MonitorClient m = new MonitorClient(m_oFx.iMonitorPort))
			using (FbConnection c = Open(m, out o_Con))
			{
				string s_Out = Console_("-on_client_ip 127.0.0.1");
				Assert.Contains("User           = SYSDBA", s_Out);
				Assert.Contains("Database       = test", s_Out);
				// 999999 serves as a PID that no process is expected to have.
				Assert.Contains("PID 999999 not found", Console_("-on_client_pid 999999"));
				// Several queries on one command line each print their answer.
				s_Out = Console_("-on_client_pid 999999 -on_client_ip 127.0.0.1");
				Assert.Contains("PID 999999 not found", s_Out);
				Assert.Contains("User           = SYSDBA", s_Out);
			}
		}

		[Fact]
		public void SnapshotShowsTransactionAndStatementWithParameterValuesUntilCommit()
		{
			using (MonitorClient m = new MonitorClient(m_oFx.iMonitorPort))
			using (FbConnection c = Open())
			{
				FbTransaction t = c.BeginTransaction();
				// The snapshot shows the statement with its parameters in place, so @p0 = 41 and
				// @p1 = 'abc' appear as values (41, 'abc').
				Scalar(c, "insert into FBS_SERVER_T (ID, NAME) values (@p0, @p1)", t, 41, "abc");
				YaClientData o_St = m.Find<YaClientData>(o => o.iObjectType == 3 && Has(o, "values (41, 'abc')"));
				Assert.NotNull(o_St);
				// The transaction is found through the statement's iTransactionID.
				YaClientData o_Tr = m.Find<YaClientData>(o => o.iObjectType == 2 && o.iID == o_St.iTransactionID);
				Assert.NotNull(o_Tr);
				t.Commit();
				// After the commit, both the transaction and the statement leave Current.
				Assert.True(WaitFor(() => !m.Current.Any(o => o.iID == o_Tr.iID || o.iID == o_St.iID)));
			}
		}

		[Fact]
		public void RolledBackTransactionLeavesSnapshotAndItsRow()
		{
			using (MonitorClient m = new MonitorClient(m_oFx.iMonitorPort))
			using (FbConnection c = Open())
			{
				FbTransaction t = c.BeginTransaction();
				Scalar(c, "insert into FBS_SERVER_T (ID, NAME) values (@p0, 'rb')", t, 42);
				YaClientData o_St = m.Find<YaClientData>(o => o.iObjectType == 3 && Has(o, "values (42, 'rb')"));
				Assert.NotNull(o_St);
				t.Rollback();
				// The rolled-back transaction leaves Current.
				Assert.True(WaitFor(() => !m.Current.Any(o => o.iID == o_St.iTransactionID)));
				// Checks that the row was not kept after the rollback.
				Assert.Equal(0, Convert.ToInt32(Scalar(c, "select count(*) from FBS_SERVER_T where ID = 42")));
			}
		}

		[Fact]
		public void PreparedStatementRunTwiceRecordsBothValuesAndRejectedStatementItsError()
		{
			// No monitor is used here; the server's records are read directly, and this id marks
			// where the new connection's ids begin.
			long i_After = FBScannerLogServer.GEN_ID__Mem();
			using (FbConnection c = Open())
			{
				FbCommand o = new FbCommand("select count(*) from FBS_SERVER_T where ID = @p0", c);
				o.Parameters.Add("@p0", 0);
				o.Prepare();
				// One prepared command run twice. Each run must be recorded with its own value,
				// 1001 and 1002.
				foreach (int i in new[] { 1001, 1002 }) { o.Parameters[0].Value = i; o.ExecuteScalar(); }
				Assert.Throws<FbException>(() => Scalar(c, "select * from FBS_NO_SUCH_TABLE"));
				// The newest SYSDBA connection; the next assertion confirms it was opened by this
				// test.
				long i_ID = m_oFx.oServer.GetConnections_On_DBUser("SYSDBA").Max(o_ => o_.iID);
				Assert.True(i_ID > i_After);
				List<YaClientData> lo = m_oFx.oServer.LatestQuery_Frozen_OnID(i_ID, -1).Cast<YaClientData>().ToList();
				Assert.Contains(lo, o_ => Has(o_, "ID = 1001"));
				Assert.Contains(lo, o_ => Has(o_, "ID = 1002"));
				// The failed statement is recorded together with the result code the server
				// reported for it.
				Assert.Contains(lo, o_ => Has(o_, "FBS_NO_SUCH_TABLE") && o_.iResult == 335544569);
			}
		}

		[Fact]
		public void PingAndPingOIDFillPingSamples()
		{
			YaClientData_Con o_1, o_2;
			using (MonitorClient m = new MonitorClient(m_oFx.iMonitorPort))
			using (FbConnection c1 = Open(m, out o_1))
			{
				using (FbConnection c2 = Open(m, out o_2))
				{
					// PingOID for o_1 is split after 10 bytes, so the server must join a command
					// spread over two reads.
					m.SendInTwoReads(eFBScannerProtocol.PingOID, o_1.iID, null, 10);
					Assert.NotNull(m.Find<YaClientData_Con>(o => o.iID == o_1.iID && o.aiPing != null && o.aiPing.Length > 0));
					// Pinging one connection leaves the other without samples.
					Assert.Empty(m.Current.OfType<YaClientData_Con>().Single(o => o.iID == o_2.iID).aiPing ?? new int[0]);
					// Ping with id 0 has samples appear for o_2 as well.
					m.oClient.SendData((int)eFBScannerProtocol.Ping, 0L, 0L);
					Assert.NotNull(m.Find<YaClientData_Con>(o => o.iID == o_2.iID && o.aiPing != null && o.aiPing.Length > 0));
				}
			}
		}

		[Fact]
		public void LatestQueryBeginReturnsLastStatementsAndTailStops()
		{
			YaClientData_Con o_Con;
			using (MonitorClient m = new MonitorClient(m_oFx.iMonitorPort))
			using (FbConnection c = Open(m, out o_Con))
			{
				Scalar(c, "select count(*) from FBS_SERVER_T where ID = 1077");
				// Asks for the connection's latest statements. They arrive as records of type 12,
				// which may be short-lived, so All is searched.
				m.oClient.SendData((int)eFBScannerProtocol.LatestQuery_Get_Begin, o_Con.iID, 0L);
				Assert.NotNull(m.Find<YaClientData>(o => o.iObjectType == 12 && Has(o, "ID = 1077"), true));
				m.oClient.SendData((int)eFBScannerProtocol.LatestQuery_Get_Tail, 0L, 0L);
				// The pause lets any replies already in flight arrive before the history is
				// cleared.
				Thread.Sleep(1000);
				m.ClearAll();
				Scalar(c, "select count(*) from FBS_SERVER_T where ID = 1078");
				// After the tail stop, a new statement must bring no type-12 record within this
				// wait.
				Thread.Sleep(1500);
				Assert.DoesNotContain(m.All, o => o.iObjectType == 12);
			}
		}

		[Fact]
		public void LockedDependenciesShowAndSnapshotListTablesOfRunningStatement()
		{
			YaClientData_Con o_Con;
			using (MonitorClient m = new MonitorClient(m_oFx.iMonitorPort))
			using (FbConnection c = Open(m, out o_Con))
			using (FbDataReader r = new FbCommand("select ID from FBS_SERVER_T", c).ExecuteReader())
			// A running statement whose bracketed text ends in EXECUTE or INSERT is parsed too.
			using (FbDataReader r2 = new FbCommand("select '(execute)', '(insert)' from RDB$DATABASE", c).ExecuteReader())
			{
				// Reading one row keeps each statement open and running while the dependencies are
				// requested.
				r.Read();
				r2.Read();
				m.oClient.SendData((int)eFBScannerProtocol.LockedDependencies_Show, o_Con.iID, 0L);
				// Searches All because the dependency list comes as a reply, not as a live record.
				Assert.NotNull(m.Find<YaClientData_LockedDep>(o => o.sRelation == "FBS_SERVER_T", true));

				// The snapshot for an outside consumer: raw request after the password, raw reply.
				using (TcpClient o_Raw = new TcpClient("127.0.0.1", m_oFx.iMonitorPort))
				{
					NetworkStream s = o_Raw.GetStream();
					// The hash is taken over the size-prefixed password, in the same way as in the
					// shared library test's Hash.
					string s_Hash = MyHelper.Bytes2String(HDW.Hash(MyHelper.GetBytesWithSize("masterkey")));
					// Each raw frame is a 4-byte command, 16 zero bytes, and a size-prefixed
					// payload. Access with the hash is sent first, then GetSnapshot with an empty
					// string.
					foreach (byte[] ab in new[] {
						MyHelper.Merge(MyHelper.Merge(BitConverter.GetBytes((int)eFBScannerProtocol.Access), new byte[16], false), MyHelper.GetBytesWithSize(s_Hash), false),
						MyHelper.Merge(MyHelper.Merge(BitConverter.GetBytes((int)eFBScannerProtocol.LockedDependencies_GetSnapshot), new byte[16], false), MyHelper.GetBytesWithSize(""), false) })
					{
						s.Write(ab, 0, ab.Length);
						// Gives the server time to handle the login before the next request.
						Thread.Sleep(300);
					}
					byte[] ab_Reply = new byte[64 * 1024];
					int i_Read = 0;
					o_Raw.ReceiveTimeout = 10000;
					// Reads until the text holds the table name with a zero after each letter, or
					// Read returns 0. Read also returns 0 once the 64 KiB buffer is full. i starts
					// at 1 only so the loop is entered.
					for (int i = 1; i > 0 && !MyHelper.GetString(ab_Reply, 0, i_Read).Contains("F\0B\0S\0_\0S\0E\0R\0V\0E\0R\0_\0T"); i_Read += i)
						i = s.Read(ab_Reply, i_Read, ab_Reply.Length - i_Read);
					Assert.Contains("F\0B\0S\0_\0S\0E\0R\0V\0E\0R\0_\0T", MyHelper.GetString(ab_Reply, 0, i_Read));
					// The raw reply begins with StartOfStream as an unsigned 32-bit value.
					Assert.Equal((uint)eFBScannerProtocol.StartOfStream, BitConverter.ToUInt32(ab_Reply, 0));
				}
			}
		}

		[Fact]
		public void ProfilerCollectsReturnsAndClearsStatementFiguresAndPlans()
		{
			YaClientData_Con o_Con;
			using (MonitorClient m = new MonitorClient(m_oFx.iMonitorPort))
			using (FbConnection c = Open(m, out o_Con))
			{
				// Sets server style bit 64, the bit the viewer test checks after collecting
				// profiler data. Then profiling is turned on for this connection with flag 1.
				m.oClient.SendData((int)eFBScannerProtocol.ServerStyle_Enable, 64L, 0L);
				m.oClient.SendData((int)eFBScannerProtocol.Profiler_Enable_OID, o_Con.iID, 1L);
				Assert.NotNull(m.Find<YaClientData_Con>(o => o.iID == o_Con.iID && o.iClientFlags == 1));
				Scalar(c, "select count(*) from FBS_SERVER_T where ID = 1091");
				// While profiling is on, the frozen query carries a plan.
				Assert.Contains("PLAN", MyHelper.GetString(Frozen(o_Con, "ID = 1091").abPlan));
				m.oClient.SendData((int)eFBScannerProtocol.Profiler_GetResult, 0L, 0L);
				YaClientData_ProfilerItem o_Item = m.Find<YaClientData_ProfilerItem>(o => Has(o, "ID = 1091"), true);
				// One run of the statement gives a count of 1.
				Assert.Equal(1, o_Item.iCount);

				m.oClient.SendData((int)eFBScannerProtocol.Profiler_Disable_OID, o_Con.iID, 1L);
				Assert.NotNull(m.Find<YaClientData_Con>(o => o.iID == o_Con.iID && o.iClientFlags == 0));
				Scalar(c, "select count(*) from FBS_SERVER_T where ID = 1092");
				// With the flag cleared, later statements carry no plan.
				Assert.Null(Frozen(o_Con, "ID = 1092").abPlan);

				m.oClient.SendData((int)eFBScannerProtocol.Profiler_ClearData, 0L, 0L);
				m.oClient.SendData((int)eFBScannerProtocol.ServerStyle_Disable, 64L, 0L);
				// The pause lets clear and disable take effect, and lets their replies arrive,
				// before the history is cleared.
				Thread.Sleep(1000);
				m.ClearAll();
				m.oClient.SendData((int)eFBScannerProtocol.Profiler_GetResult, 0L, 0L);
				Thread.Sleep(1500);
				// After clearing, GetResult brings no type-6 record other than removals (action
				// 3).
				Assert.DoesNotContain(m.All, o => o.iObjectType == 6 && o.iAction != 3);
			}
		}

		[Fact]
		public void PriorityOnPIDSetsProcessPriorityClass()
		{
			using (MonitorClient m = new MonitorClient(m_oFx.iMonitorPort))
			using (Process p = Process.Start("sleep", "30"))
			{
				// Waits for the first snapshot so the monitor is logged in before commands are
				// sent.
				Assert.NotNull(WaitFor(() => m.oLast));
				// The PID goes in the id field of the command.
				m.oClient.SendData((int)eFBScannerProtocol.Priority_OnPID_BelowNormal, p.Id, 0L);
				Assert.True(WaitFor(() => { p.Refresh(); return p.PriorityClass == ProcessPriorityClass.BelowNormal; }));
				p.Kill();
			}
		}

		[Fact]
		public void ServerCFGClientFlagsDefaultAndRefreshTimeReachLaterSnapshots()
		{
			using (MonitorClient m = new MonitorClient(m_oFx.iMonitorPort))
			{
				Assert.NotNull(WaitFor(() => m.oLast));
				// Client flags default 2 and refresh time 7 must show both on the client and in
				// the next snapshot.
				m.oClient.SendData((int)eFBScannerProtocol.SetServerCFG_ClientFlagsDefault, 0L, 2L);
				m.oClient.SendData((int)eFBScannerProtocol.SetServerCFG_PerformanceRefreshTime, 0L, 7L);
				Assert.True(WaitFor(() => m.oClient.iClientFlagsDefault == 2 && m.oLast.m_iClientTimeout == 7));
				// Sets both back to 0 for the tests that follow.
				m.oClient.SendData((int)eFBScannerProtocol.SetServerCFG_ClientFlagsDefault, 0L, 0L);
				m.oClient.SendData((int)eFBScannerProtocol.SetServerCFG_PerformanceRefreshTime, 0L, 0L);
				Assert.True(WaitFor(() => m.oClient.iClientFlagsDefault == 0 && m.oLast.m_iClientTimeout == 0));
			}
		}

		[Fact]
		public void ServerStyleBlocksAndAllowsNewConnectionsAfterServerClosedAClient()
		{
			YaClientData_Con o_Con;
			using (MonitorClient m = new MonitorClient(m_oFx.iMonitorPort))
			{
				// The server closes this connection itself: its socket waits (FIN_WAIT, TIME_WAIT) on the client port.
				FbConnection c = Open(m, out o_Con);
				// The server drops the client itself; the test waits until the record is gone.
				m.oClient.SendData((int)eFBScannerProtocol.Disconnect_OnID, o_Con.iID, 0L);
				Assert.True(WaitFor(() => !m.Current.Any(o => o.iID == o_Con.iID)));
				// Style bit 1 refuses new connections; the test waits until a snapshot reports the
				// bit.
				m.oClient.SendData((int)eFBScannerProtocol.ServerStyle_Enable, 1L, 0L);
				Assert.True(WaitFor(() => (m.oLast.m_iServerStyle & 1) != 0));
				// Gives the server a moment to close its listener.
				Thread.Sleep(500);
				Assert.ThrowsAny<Exception>(() => Open().Dispose());
				m.oClient.SendData((int)eFBScannerProtocol.ServerStyle_Disable, 1L, 0L);
				// Retried until a connection opens, because the listener comes back only after a
				// short delay.
				Assert.True(WaitFor(() => { try { using (FbConnection c2 = Open()) return Scalar(c2, "select 1 from rdb$database") != null; } catch (Exception) { return false; } }));
				// Disposing a connection the server has already closed may throw, and that is
				// ignored.
				try { c.Dispose(); } catch (Exception) { }
			}
		}

		[Fact]
		public void ClassicConnectionsCarryTheirOwnProcessAndKillProcessEndsOnlyThatOne()
		{
			// A Classic Firebird beside the default one; it stays up for later runs (run-tests.sh stops it).
			ProcessStartInfo o_Start = new ProcessStartInfo("bash", Path.Combine(m_oFx.sRepo, "stubs/firebird/start")) { UseShellExecute = false };
			// A state folder, port 3054 and Classic mode, all separate from the default Firebird.
			o_Start.EnvironmentVariables["FB_STATE"] = "/tmp/fbscanner-fb-classic";
			o_Start.EnvironmentVariables["FB_PORT"] = "3054";
			o_Start.EnvironmentVariables["FB_SERVER_MODE"] = "Classic";
			Process.Start(o_Start).WaitForExit();
			// Ports from 3170 and 30170 keep this fixture apart from the class fixture's.
			using (ServerFixture o_Fx = new ServerFixture(3170, 30170, "IS_CLASSIC 1", "IB_PORT 3054"))
			using (MonitorClient m = new MonitorClient(o_Fx.iMonitorPort))
			{
				YaClientData_Con o_1, o_2;
				FbConnection c1 = Open(m, out o_1, "test", o_Fx);
				using (FbConnection c2 = Open(m, out o_2, "test", o_Fx))
				{
					int i_Listener;
					// The PID of the process listening on 3054.
					YaIPHlpApi.GetPID_OnListenerPort(3054, out i_Listener);
					Assert.True(o_1.iPID > 0 && o_2.iPID > 0);
					// Three distinct PIDs: the listener and each connection run in processes of
					// their own.
					Assert.Equal(3, new HashSet<int> { i_Listener, o_1.iPID, o_2.iPID }.Count);
					// The viewer's Kill process sends KillProcess_OnID.
					m.oClient.SendData((int)eFBScannerProtocol.KillProcess_OnID, o_1.iID, 0L);
					// c1 fails once its process has been killed.
					Assert.True(WaitFor(() => { try { Scalar(c1, "select 1 from rdb$database"); return false; } catch (Exception) { return true; } }));
					try { c1.Dispose(); } catch (Exception) { }
					// c2 runs in another process, so it still answers.
					Assert.Equal(1, Convert.ToInt32(Scalar(c2, "select 1 from rdb$database")));
				}
			}
		}

		[Fact]
		public void DisconnectOnIDDropsClient()
		{
			YaClientData_Con o_Con;
			using (MonitorClient m = new MonitorClient(m_oFx.iMonitorPort))
			{
				FbConnection c = Open(m, out o_Con);
				m.oClient.SendData((int)eFBScannerProtocol.Disconnect_OnID, o_Con.iID, 0L);
				// Polls until a statement on c fails, which shows that the server has closed it.
				Assert.True(WaitFor(() => { try { Scalar(c, "select 1 from rdb$database"); return false; } catch (Exception) { return true; } }));
				try { c.Dispose(); } catch (Exception) { }
			}
		}
	}
}
