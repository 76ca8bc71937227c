/*
 * Each test gets its own log database path in the temp folder under a fresh GUID name, drives the
 * native log module through FBScannerLogServer, FBScannerLogNative_Connect or TransInfoCollector,
 * and then checks the result with an ordinary Firebird client connection to the same file. Dispose
 * deletes that file after the test; File.Delete does not throw when a test never created it.
 * Errors from the native side arrive through the OnDenyOfService event or the collector's
 * callback, and the tests pass that text as the assertion message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FBScannerPublic;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace FBScanner.Tests
{
	/// <summary>The native log module (libFBScannerTALRERIO.so) through its C# callers, against the Firebird on 127.0.0.1:3053.</summary>
	public class NativeLogTests : IDisposable
	{
		private readonly string m_sFile = "/tmp/fbs_log_" + Guid.NewGuid().ToString("N") + ".fdb";

		public void Dispose()
		{
			System.IO.File.Delete(m_sFile);
		}

		private static string NativeCS(string s_File, string s_Password)
		{
			return "Database=127.0.0.1/3053:" + s_File + ";User=SYSDBA;Password=" + s_Password;
		}

		private static FbConnection Open(string s_File)
		{
			// Pooling is off, so disposing the connection detaches from the database rather than
			// keeping the attachment in a pool.
			FbConnection o = new FbConnection("DataSource=127.0.0.1;Port=3053;Database=" + s_File + ";User=SYSDBA;Password=masterkey;Pooling=false");
			o.Open();
			return o;
		}

		/// <summary>
		/// Returns the first column of the first row; a null transaction lets the command run
		/// outside an explicit transaction.
		/// </summary>
		private static object Scalar(FbConnection o_, FbTransaction o_Tr, string s_SQL)
		{
			using (FbCommand o_Cmd = new FbCommand(s_SQL, o_, o_Tr))
				return o_Cmd.ExecuteScalar();
		}

		private string CreateLogDB()
		{
			// The returned message is checked before the file is used, so a failed creation stops
			// the test here.
			Assert.StartsWith("Database log has been created.", new FBScannerLogServer().Native_CreateDB(NativeCS(m_sFile, "masterkey")));
			return m_sFile;
		}

		[Fact]
		public void CreateDBMakesLogTablesAndFindsThemAgain()
		{
			string s_File = CreateLogDB();
			using (FbConnection o = Open(s_File))
			{
				// The three log tables, the ID generator, the two indices on FBSCANNER$TRA and the
				// single version row must all exist after creation.
				Assert.Equal(3, Convert.ToInt32(Scalar(o, null, "SELECT COUNT(*) FROM RDB$RELATIONS WHERE RDB$RELATION_NAME IN ('FBSCANNER$LOG', 'FBSCANNER$VERSION', 'FBSCANNER$TRA')")));
				Assert.Equal(1, Convert.ToInt32(Scalar(o, null, "SELECT COUNT(*) FROM RDB$GENERATORS WHERE RDB$GENERATOR_NAME = 'FBSCANNER$LOG_ID'")));
				Assert.Equal(2, Convert.ToInt32(Scalar(o, null, "SELECT COUNT(*) FROM RDB$INDICES WHERE RDB$RELATION_NAME = 'FBSCANNER$TRA'")));
				Assert.Equal(1, Convert.ToInt32(Scalar(o, null, "SELECT COUNT(*) FROM FBSCANNER$VERSION")));
			}
			// A second creation on the same file must report the existing log rather than build it
			// again.
			Assert.StartsWith("Database log already exist.", new FBScannerLogServer().Native_CreateDB(NativeCS(s_File, "masterkey")));
		}

		[Fact]
		public void TestConnectionSucceedsAndReportsTheServersErrorForAWrongPassword()
		{
			FBScannerLogServer o_Log = new FBScannerLogServer();
			// More tests than the module has connection slots: each gives its slot back.
			for (int i = 0; i < 70; i++)
				Assert.Equal("Test connection succeeded.", o_Log.Native_TestConnection(NativeCS("test", "masterkey")));
			// A wrong password still returns a string rather than throwing, with the server's
			// error text after the two line breaks.
			string s_ = o_Log.Native_TestConnection(NativeCS("test", "wrong"));
			Assert.StartsWith("Test connection failed.\n\n", s_);
			Assert.Contains("user name and password are not defined", s_);
		}

		[Fact]
		public void ConnectionTransactionAndStatementRecordsAreWrittenToTheLog()
		{
			string s_File = CreateLogDB();
			FBScannerLogNative_Connect o_Log = new FBScannerLogNative_Connect();
			string s_Error = null;
			o_Log.OnDenyOfService += (o_, s_) => s_Error = s_;
			o_Log.Set(NativeCS(s_File, "masterkey"), 1000, true);
			// The first ID of the block, as GEN_ID__ForLog hands them out.
			long i_ID = o_Log.GEN_ID(1000) - 999;
			// When no IDs could be taken, the error text from OnDenyOfService becomes the failure
			// message. For example, GEN_ID(1000) returning 1000 gives a first ID of 1.
			Assert.True(i_ID > 0, s_Error);
			DateTime dt = new DateTime(2026, 3, 14, 10, 20, 30, 250);

			YaClientData_Con o_Con = new YaClientData_Con(5L);
			o_Con.iID_ForLog = i_ID;
			o_Con.sClient_IP = "127.0.0.1";
			o_Con.sDBUser = "SYSDBA";
			o_Con.sDatabase = "/data/тест.fdb";
			o_Con.dtStart = dt;
			// The transaction points back to the connection through its attachment ID, and the
			// statement below carries both IDs, so the rows read back can be matched.
			YaClientData o_Tr = new YaClientData(6L, YaClientData.OBJECT_TYPE__TRANSACTION);
			o_Tr.iID_ForLog = i_ID + 1;
			o_Tr.iAttachmentID_ForLog = i_ID;
			o_Tr.abCommand = new byte[] { 3, 9, 2, 6 };
			o_Tr.dtStart = dt;
			YaClientData o_St = new YaClientData(7L, YaClientData.OBJECT_TYPE__STATEMENT);
			o_St.iAttachmentID_ForLog = i_ID;
			o_St.iTransactionID_ForLog = i_ID + 1;
			o_St.abCommand = Encoding.ASCII.GetBytes("SELECT 1 FROM RDB$DATABASE");
			o_St.iNumPerConnect = 4;
			foreach (YaClientData o_CD in new YaClientData[] { o_Con, o_Tr, o_St })
			{
				o_CD.iAction = YaClientData.ACTION_INSERT;
				o_Log.SaveToDB(o_CD);
			}
			// A second save of the connection and the transaction updates their rows.
			o_Con.bState_ForLog_Saved = o_Tr.bState_ForLog_Saved = false;
			// The new fetch count of 12 only appears in the database if the second save updated
			// the rows.
			o_Con.iFetchCount = o_Tr.iFetchCount = 12;
			o_Log.SaveToDB(o_Con);
			o_Log.SaveToDB(o_Tr);
			o_Log.Commit();
			o_Log.Close();
			Assert.Null(s_Error);

			// ROW_TYPE orders the rows as connection (0), transaction (1) and statement (2), which
			// the reads below expect.
			using (FbConnection o = Open(s_File))
			using (FbCommand o_Cmd = new FbCommand("SELECT ROW_TYPE, ID, IDATTACHMENT, IDTRANSACTION, CLIENT_IP, DB_FILENAME, START_TIME, FETCH_COUNT, SQL_TEXT, STMT_NUM FROM FBSCANNER$LOG ORDER BY ROW_TYPE", o))
			using (FbDataReader o_R = o_Cmd.ExecuteReader())
			{
				Assert.True(o_R.Read());
				Assert.Equal(0, o_R.GetInt32(0));
				Assert.Equal(i_ID, o_R.GetInt64(1));
				Assert.Equal("127.0.0.1", o_R.GetString(4));
				Assert.Equal("/data/тест.fdb", o_R.GetString(5));
				Assert.Equal(dt, o_R.GetDateTime(6));
				Assert.Equal(12, o_R.GetInt32(7));
				Assert.True(o_R.Read());
				Assert.Equal(1, o_R.GetInt32(0));
				Assert.Equal(i_ID + 1, o_R.GetInt64(1));
				Assert.Equal(i_ID, o_R.GetInt64(2));
				Assert.Equal(12, o_R.GetInt32(7));
				Assert.Equal("isc_tpb_write, isc_tpb_concurrency, isc_tpb_wait", o_R.GetString(8));
				Assert.True(o_R.Read());
				Assert.Equal(2, o_R.GetInt32(0));
				Assert.Equal(i_ID + 1, o_R.GetInt64(3));
				Assert.Equal("SELECT 1 FROM RDB$DATABASE", o_R.GetString(8));
				Assert.Equal(4, o_R.GetInt32(9));
				Assert.False(o_R.Read());
			}
		}

		[Fact]
		public void TransInfoCollectorFollowsATransactionStartedAndCommitted()
		{
			string s_File = CreateLogDB();
			string s_Error = null;
			TransInfoCollector o_Coll = new TransInfoCollector((o_, s_) => s_Error = s_);
			o_Coll.Set("127.0.0.1/3053:" + s_File, "SYSDBA", "masterkey", "fbclient.dll");
			List<TransInfoCollector.Data> lo = null;
			int i_Tr;
			using (FbConnection o = Open(s_File))
			{
				FbTransaction o_Tr = o.BeginTransaction();
				i_Tr = Convert.ToInt32(Scalar(o, o_Tr, "SELECT CURRENT_TRANSACTION FROM RDB$DATABASE"));
				// One sample is taken while the transaction is open and one after its commit, so
				// two samples are expected and the active count drops by one.
				o_Coll.OnTimer_Collector(null);
				o_Tr.Commit();
				o_Coll.OnTimer_Collector(null);
			}
			o_Coll.Close();
			Assert.True(o_Coll.GetData(ref lo), s_Error);
			Assert.Equal(2, lo.Count);
			Assert.Equal("127.0.0.1/3053:" + s_File, lo[0].sDBFileName);
			// The open transaction's number must lie between the oldest active and the next
			// transaction, and at least one transaction is active.
			Assert.True(lo[0].iOAT <= i_Tr && lo[0].iNext >= i_Tr && lo[0].iActive >= 1);
			Assert.Equal(lo[0].iActive - 1, lo[1].iActive);

			// The log server writes each sample to FBSCANNER$TRA.
			FBScannerLogNative_Connect o_Log = new FBScannerLogNative_Connect();
			string s_LogError = null;
			o_Log.OnDenyOfService += (o_, s_) => s_LogError = s_;
			o_Log.Set(NativeCS(s_File, "masterkey"), 1000, true);
			Assert.True(o_Log.OpenConnect());
			// A sample the table refuses (a file name longer than its column) fails alone: the
			// connection opens again and the next sample is written.
			lo[1].sDBFileName = new string('x', 600);
			o_Log.SaveToDB(lo[1]);
			Assert.NotNull(s_LogError);
			Assert.True(o_Log.OpenConnect());
			o_Log.SaveToDB(lo[0]);
			o_Log.Commit();
			o_Log.Close();
			using (FbConnection o = Open(s_File))
				Assert.Equal(lo[0].iNext, Convert.ToInt32(Scalar(o, null, "SELECT NEXT FROM FBSCANNER$TRA")));
		}
	}
}
