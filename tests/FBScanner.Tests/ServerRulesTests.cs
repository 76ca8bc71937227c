/*
 * Each test sends one rule or setting to the shared server through a MonitorClient and then polls
 * with WaitFor until a Firebird connection through the server shows its effect. Rules reach the
 * server as SendData calls with a protocol code, an ID and a serialized payload. The dump test
 * instead starts its own ServerFixture on other ports with extra configuration lines. Because that
 * fixture can change the process's working folder, the test puts it back afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FBScannerPublic;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace FBScanner.Tests
{
	/// <summary>
	/// The rules a monitor sets are saved beside the server under relative names, and other test
	/// classes move the shared working folder: the server's tests run alone.
	/// </summary>
	[CollectionDefinition("Server", DisableParallelization = true)]
	public class ServerCollection
	{
	}

	/// <summary>
	/// Restrictions, query replacement, subnets, auto-priority, the event channel and traffic dumps.
	/// </summary>
	[Collection("Server")]
	public partial class ServerTests
	{
		/// <summary>
		/// A new database beside the server, created on Firebird itself.
		/// </summary>
		private static string NewDatabase()
		{
			// The GUID name gives each call a new file, and the path is absolute under the current
			// folder.
			string s_Path = Path.Combine(Directory.GetCurrentDirectory(), Guid.NewGuid().ToString("N") + ".fdb");
			FbConnection.CreateDatabase("DataSource=127.0.0.1;Port=3053;Database=" + s_Path + ";User=SYSDBA;Password=masterkey;Pooling=false");
			return s_Path;
		}

		/// <summary>
		/// A monitor that has its access level, so that CheckAccess lets its commands through.
		/// </summary>
		private MonitorClient Monitor()
		{
			MonitorClient m = new MonitorClient(m_oFx.iMonitorPort);
			// Commands are sent only after the monitor has received a first message.
			Assert.NotNull(WaitFor(() => m.oLast));
			return m;
		}

		internal static byte[] Bytes(params byte[][] aab)
		{
			// The arrays are merged from left to right, so Bytes(a, b, c) is Merge(Merge(a, b),
			// c). With no arguments, Aggregate throws.
			return aab.Aggregate((a, b) => MyHelper.Merge(a, b, false));
		}

		[Fact]
		public void RestrictionSetByMonitorRefusesDatabaseWithItsMessageAndLetsOthersConnect()
		{
			string s_Refused = NewDatabase();
			YaClientData_Restriction o_R = new YaClientData_Restriction();
			o_R.sDBUser = "SYSDBA";
			o_R.loDatabaseAccess.Add(new YaClientData_Restriction.DatabaseAccess { m_sDatabase = s_Refused, m_bAccess = false });
			using (MonitorClient m = Monitor())
			{
				m.oClient.SendData((int)eFBScannerProtocol.Restrictions_Set, -1L, o_R.abBytes);
				// The lambda returns null while the database still opens, so polling continues
				// until the restriction takes effect and its error message is returned.
				string s_Error = WaitFor(() => { try { Open(s_Refused).Dispose(); return null; } catch (FbException e) { return e.Message; } });
				Assert.Equal("Restriction for user SYSDBA: database " + s_Refused + " is not allowed", s_Error);
				// A connection to another database must still work while the restriction is
				// active.
				using (FbConnection c = Open())
					Assert.Equal(1, Convert.ToInt32(Scalar(c, "select 1 from rdb$database")));
			}
		}

		[Fact]
		public void QueryReplacementRuleMakesMatchingQueryReturnReplacementRows()
		{
			YaClientData_QueryReplacement o_Q = new YaClientData_QueryReplacement();
			o_Q.sOriginalQuery = "select 'original' from rdb$database";
			o_Q.sReplacedQuery = "select 'replaced' from rdb$database";
			using (MonitorClient m = Monitor())
			using (FbConnection c = Open())
			{
				// Replacement is enabled before the rule itself is sent.
				m.oClient.SendData((int)eFBScannerProtocol.QueryReplacementSettings_Set, 0L, new YaClientData_QueryReplacementSettings { ibEnabled = 1 }.abBytes);
				m.oClient.SendData((int)eFBScannerProtocol.QueryReplacements_Set, -1L, o_Q.abBytes);
				Assert.True(WaitFor(() => (string)Scalar(c, o_Q.sOriginalQuery) == "replaced"));
				// A query that does not match the rule's text runs unchanged.
				Assert.Equal("other", Scalar(c, "select 'other' from rdb$database"));
			}
		}

		[Fact]
		public void SubnetNamesNewConnection()
		{
			using (MonitorClient m = Monitor())
			{
				// The rule's data reaches the server in two reads.
				m.SendInTwoReads(eFBScannerProtocol.Subnets_Set, -1L, Bytes(MyHelper.GetBytesWithSize("127.0.0.*"), MyHelper.GetBytesWithSize("loopback net")), 30);
				YaClientData_Con o_Con = null;
				Assert.True(WaitFor(() => { using (Open(m, out o_Con)) return o_Con.sSubnetName == "loopback net"; }));
			}
		}

		[Fact]
		public void AutoPriorityRuleOnDatabaseSetsNewConnectionsPriority()
		{
			string s_Database = NewDatabase();
			using (MonitorClient m = Monitor())
			{
				// The payload is the rule type as an int, the database path with its size prefix,
				// and the priority class as an int.
				m.oClient.SendData((int)eFBScannerProtocol.AutoPriority_Set, -1L, Bytes(BitConverter.GetBytes((int)AutoPriorityItem.AutoPriorityType.DataBaseCaseSensitive),
					MyHelper.GetBytesWithSize(s_Database), BitConverter.GetBytes((int)ProcessPriorityClass.AboveNormal)));
				YaClientData_Con o_Con = null;
				Assert.True(WaitFor(() => { using (Open(m, out o_Con, s_Database)) return o_Con.PriorityClass == ProcessPriorityClass.AboveNormal; }));
				// A connection to the default database does not match the rule and keeps Normal
				// priority.
				using (Open(m, out o_Con))
					Assert.Equal(ProcessPriorityClass.Normal, o_Con.PriorityClass);
			}
		}

		/// <summary>
		/// Firebird's own event port is on loopback too: the connection's trace shows that the
		/// event came through the server's relay (EV_).
		/// </summary>
		[Fact]
		public void EventPostedByAnotherTransactionReachesClientWaitingThroughProxy()
		{
			// Tracing is switched on only for this test; the finally block switches it off even
			// when an assertion fails.
			m_oFx.oServer.bTraceOut = true;
			try
			{
				using (FbConnection c = Open())
				using (FbRemoteEvent o_Event = new FbRemoteEvent(c.ConnectionString))
				using (ManualResetEvent wh = new ManualResetEvent(false))
				{
					string s_Got = null;
					o_Event.RemoteEventCounts += (o, e) => { s_Got = e.Name + " " + e.Counts; wh.Set(); };
					o_Event.Open();
					o_Event.QueueEvents(new[] { "FBS_RULES_EVENT" });
					Scalar(c, "execute block as begin post_event 'FBS_RULES_EVENT'; end");
					Assert.True(wh.WaitOne(15000));
					Assert.Equal("FBS_RULES_EVENT 1", s_Got);
					Assert.Contains(Directory.GetFiles("ClientLogs", "Trace_*.txt"), s => File.ReadAllText(s).Contains("EV_R"));
				}
			}
			finally
			{
				m_oFx.oServer.bTraceOut = false;
			}
		}

		[Fact]
		public void TCPDumpSettingsWriteDumpOfEachConnection()
		{
			string s_Dir = Directory.GetCurrentDirectory();
			try
			{
				using (ServerFixture o_Fx = new ServerFixture(3160, 30160, "DEBUG_TCP_DUMP_PER_CONNECT 100000", "DEBUG_TCP_DUMP_SAVE_ALL ON"))
				{
					// The working folder is read after the fixture starts, since that is where the
					// dump files are written.
					string s_DumpDir = Directory.GetCurrentDirectory();
					using (FbConnection c = Open("test", o_Fx))
						Scalar(c, "select 'dumped' from rdb$database");
					string s_File = WaitFor(() => Directory.GetFiles(s_DumpDir, "FBScannerSVC?.fbs_dmp2").FirstOrDefault());
					Assert.NotNull(s_File);
					TCPDump o_Dump = new TCPDump();
					// The dump must load and contain an outgoing item (bIn false) that carries the
					// query's literal text.
					Assert.True(WaitFor(() => o_Dump.LoadFromFile(s_File) && o_Dump.loItems.Any(o => !o.bIn && MyHelper.GetString(o.abData).Contains("dumped"))));
					Assert.Contains("DEBUG_TCP_DUMP_PER_CONNECT", o_Dump.sConfig);
				}
			}
			finally
			{
				// Both the helper's stored path and the process's working folder are restored, so
				// later tests resolve relative names as before.
				MyHelper.sCurrentPath = s_Dir;
				Directory.SetCurrentDirectory(s_Dir);
			}
		}
	}
}
