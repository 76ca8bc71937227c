/*
 * Checks shared library pieces in isolation, with no server running: a connection record read back
 * from a length-prefixed buffer, a cfg saved and reloaded with its password checks, restriction
 * rules for IP ranges, databases and process names, copy equality, and the profiler's CPU bounds.
 */
using System;
using FBScannerPublic;
using Xunit;

namespace FBScanner.Tests
{
	public class SharedLibraryTests
	{
		[Fact]
		public void ConnectionRecordSurvivesSnapshotRoundTrip()
		{
			YaClientData_Con o_Con = new YaClientData_Con(77L);
			o_Con.sDatabase = "/data/test.fdb";
			o_Con.sDBUser = "SYSDBA";
			o_Con.sClient_IP = "127.0.0.1";
			o_Con.iPID = 4242;
			o_Con.dtStart = new DateTime(2026, 12, 14, 10, 0, 0);
			// A snapshot carries each record behind its own length, as ViewerInstant sends it.
			byte[] ab_Record = o_Con.MakeCopy(1).abBytes;
			// A 4-byte length followed by the record, so a record of N bytes gives a buffer of N +
			// 4.
			byte[] ab = new byte[4 + ab_Record.Length];
			BitConverter.GetBytes(ab_Record.Length).CopyTo(ab, 0);
			ab_Record.CopyTo(ab, 4);

			int i_Ofs = 0;
			// MakeFromBuffer reads at i_Ofs and moves it forward. The offset equals the full
			// length afterwards, which shows both the prefix and the whole record were consumed.
			YaClientDataObj o_Read = YaClientData.MakeFromBuffer(ab, ref i_Ofs);

			YaClientData_Con o_ = Assert.IsType<YaClientData_Con>(o_Read);
			Assert.Equal(ab.Length, i_Ofs);
			Assert.Equal(77L, o_.iID);
			Assert.Equal(1, o_.iAction);
			Assert.Equal("/data/test.fdb", o_.sDatabase);
			Assert.Equal("SYSDBA", o_.sDBUser);
			Assert.Equal("127.0.0.1", o_.sClient_IP);
			Assert.Equal(4242, o_.iPID);
			Assert.Equal(o_Con.dtStart, o_.dtStart);
		}
	
		private static string Hash(string s_Password)
		{
			// The same password hash the raw monitor login in ServerTests sends.
			return MyHelper.Bytes2String(HDW.Hash(MyHelper.GetBytesWithSize(s_Password)));
		}

		[Fact]
		public void ServerConfigSavedLoadsBackWithPortsAndPasswords()
		{
			// A fresh folder, with a trailing slash, is handed to MakeAndLoadCFG.
			string s_Dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fbs_cfg_" + Guid.NewGuid().ToString("N")) + "/";
			System.IO.Directory.CreateDirectory(s_Dir);
			YaServerCFG o_CFG = YaServerCFG.MakeAndLoadCFG(s_Dir);
			o_CFG.portClient = 3151;
			o_CFG.portYa = 3053;
			o_CFG.portMonitor = 30151;
			o_CFG.serverFb = "127.0.0.1";
			o_CFG.sPSW_Decrypted_Admin = "adminpw";
			o_CFG.sPSW_Decrypted_RO = "ropw";
			o_CFG.iLogType = YaClientData_LogSettings.TYPE_NATIVE;
			o_CFG.SaveCFG();

			YaServerCFG o_ = YaServerCFG.MakeAndLoadCFG(s_Dir);
			Assert.Equal(3151, o_.portClient);
			Assert.Equal(3053, o_.portYa);
			Assert.Equal(30151, o_.portMonitor);
			Assert.Equal("127.0.0.1", o_.serverFb);
			Assert.Equal(YaClientData_LogSettings.TYPE_NATIVE, o_.iLogType);
			// The saved file must not hold the admin password in plain text.
			Assert.DoesNotContain("adminpw", System.IO.File.ReadAllText(o_.sFileNameCFG));
			// A monitor sends the hash that ViewerClientObj(server, password) makes.
			Assert.Equal(21, o_.CheckPasswordHash(Hash("adminpw")));
			Assert.Equal(22, o_.CheckPasswordHash(Hash("ropw")));
			Assert.Equal(20, o_.CheckPasswordHash(Hash("wrong")));
		}

		[Fact]
		public void RestrictionRulesDecideIPDatabaseAndProcessName()
		{
			YaClientData_Restriction o_ = new YaClientData_Restriction();
			// With no IP range listed, any address passes.
			Assert.True(o_.CheckIP(new byte[] { 10, 1, 2, 3 }));
			YaClientData_Restriction.IPAccess o_IP = new YaClientData_Restriction.IPAccess();
			o_IP.sIPStart = "127.0.0.1";
			o_IP.sIPEnd = "127.0.0.9";
			o_.loIPAccess.Add(o_IP);
			// Once a range is listed, only addresses inside some listed range pass.
			Assert.True(o_.CheckIP(new byte[] { 127, 0, 0, 5 }));
			Assert.False(o_.CheckIP(new byte[] { 10, 1, 2, 3 }));
			// A range compares addresses as a whole, not part by part.
			YaClientData_Restriction.IPAccess o_Range = new YaClientData_Restriction.IPAccess();
			o_Range.sIPStart = "10.0.1.200";
			o_Range.sIPEnd = "10.0.2.50";
			o_.loIPAccess.Add(o_Range);
			Assert.True(o_.CheckIP(new byte[] { 10, 0, 1, 250 }));
			Assert.False(o_.CheckIP(new byte[] { 10, 0, 2, 60 }));

			o_.bDatabaseCaseSensitivity = false;
			YaClientData_Restriction.DatabaseAccess o_DB = new YaClientData_Restriction.DatabaseAccess();
			o_DB.m_sDatabase = "/data/secret.fdb";
			o_.loDatabaseAccess.Add(o_DB);
			// Compared without case, "/DATA/Secret.fdb" matches the listed database and is
			// refused. With case sensitivity it no longer matches and passes, as does any unlisted
			// database.
			Assert.False(o_.CheckDatabase("/DATA/Secret.fdb"));
			o_.bDatabaseCaseSensitivity = true;
			Assert.True(o_.CheckDatabase("/DATA/Secret.fdb"));
			Assert.True(o_.CheckDatabase("/data/other.fdb"));

			// With the default set to false, unlisted names are refused. The listed isql-fb is
			// allowed and matches ISQL-FB without case.
			o_.bClientProcessNameAccessDefault = false;
			o_.bClientProcessNameAccessCaseSensitivity = false;
			YaClientData_Restriction.ClientProcessNameAccess o_PN = new YaClientData_Restriction.ClientProcessNameAccess();
			o_PN.m_sClientProcessName = "isql-fb";
			o_PN.m_bAccess = true;
			o_.loClientProcessNameAccess.Add(o_PN);
			Assert.True(o_.CheckClientProcessName("ISQL-FB"));
			Assert.False(o_.CheckClientProcessName("other"));
		}

		[Fact]
		public void RestrictionAndQueryReplacementCompareEqualToTheirCopies()
		{
			YaClientData_Restriction o_R = new YaClientData_Restriction(5L);
			o_R.sDBUser = "SYSDBA";
			YaClientData_Restriction.IPAccess o_IP = new YaClientData_Restriction.IPAccess();
			o_IP.sIPStart = "127.0.0.1";
			o_IP.sIPEnd = "127.0.0.9";
			o_R.loIPAccess.Add(o_IP);
			// A copy compares equal, and a copy with a different sDBUser does not.
			Assert.Equal(o_R, o_R.MakeCopy());
			YaClientData_Restriction o_Other = new YaClientData_Restriction(o_R);
			o_Other.sDBUser = "OTHER";
			Assert.NotEqual(o_R, o_Other);

			YaClientData_QueryReplacement o_Q = new YaClientData_QueryReplacement(6L);
			o_Q.sOriginalQuery = "select 1 from rdb$database";
			o_Q.sReplacedQuery = "select 2 from rdb$database";
			// The == operator compares query replacements by value.
			Assert.True(o_Q == new YaClientData_QueryReplacement(o_Q));
		}

		[Fact]
		public void ProfilerItemKeepsLeastAndMostCPUTimeOfItsRuns()
		{
			YaClientData o_Stmt = new YaClientData(7L, YaClientData.OBJECT_TYPE__STATEMENT);
			o_Stmt.abCommand = MyHelper.ToByte("select 1 from rdb$database");
			// As LockedDependencies adds a statement's runs.
			YaClientData_ProfilerItem o_ = new YaClientData_ProfilerItem(new YaClientData_Con(8L), o_Stmt);
			// Each bound is kept on its own: user times 30 then 10 give min 10 and max 30, and
			// privileged times 20 then 40 give min 20 and max 40.
			o_.CPUTime_Add(TimeSpan.FromMilliseconds(30), TimeSpan.FromMilliseconds(20));
			o_.CPUTime_Add(TimeSpan.FromMilliseconds(10), TimeSpan.FromMilliseconds(40));
			Assert.Equal(TimeSpan.FromMilliseconds(10), o_.tsCPUTime_User_Min);
			Assert.Equal(TimeSpan.FromMilliseconds(30), o_.tsCPUTime_User_Max);
			Assert.Equal(TimeSpan.FromMilliseconds(20), o_.tsCPUTime_Priv_Min);
			Assert.Equal(TimeSpan.FromMilliseconds(40), o_.tsCPUTime_Priv_Max);
		}
	}
}
