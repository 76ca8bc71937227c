/*
 * Declares the native entry points of FBScannerTALRERIO.dll and packs calendar times into the byte
 * layout those entry points take. The declarations pass two kinds of integer handle. i_DllID is
 * taken by the loading, connecting and status-string calls and by FBClient_FreeDLL. i_Connect is
 * taken by the per-connection, transaction, logging and metadata calls, and
 * FBScannerLogNative_CreateDB hands one out through an out parameter. Every time argument named
 * ptm_ is a raw Byte[], which TM2Bytes or DateTime2BytesTMSTRUCT fill as ten consecutive 4-byte
 * integers in TMSTRUCT_MS field order.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FBScannerPublic
{
	public class FBScannerTALRERIO_Wrapper
	{
		/// <summary>
		/// Holds the same library name as every DllImport literal below, but those attributes do
		/// not read it, so changing this value alone does not change which library is loaded.
		/// </summary>
		public const string sDLLPath = "FBScannerTALRERIO.dll";

		/// <summary>
		/// CharSet.Unicode sends c_BasePath as a UTF-16 string, while the imports that give no
		/// CharSet use the DllImport default of ANSI for their plain string parameters.
		/// </summary>
		[DllImport("FBScannerTALRERIO.dll"
		, SetLastError=true
		, CharSet=CharSet.Unicode
		)]
		public static extern int FBClient_LoadDLL(string c_BasePath);
		/// <summary>
		/// SetLastError=true on each import lets the caller read the native error code with
		/// Marshal.GetLastWin32Error right after the call, before another call overwrites it.
		/// </summary>
		[DllImport("FBScannerTALRERIO.dll"
		, SetLastError=true
		)]
		public static extern int FBClient_FreeDLL(int i_DllID);

		/// <summary>
		/// sb_Error is an output buffer marshalled as an ANSI string; give the StringBuilder a
		/// capacity of at least i_ErrorSize before the call, because the marshaller sizes the
		/// native buffer from that capacity.
		/// </summary>
		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBClient_Connect(string s_BasePath, string s_UserName, string s_UserPassword,
			int i_DllID,
			[MarshalAs(UnmanagedType.LPStr)] StringBuilder sb_Error, int i_ErrorSize
			);

		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern void FBClient_Free(int i_Connect);

		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBClient_Open(int i_Connect);

		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBClient_Close(int i_Connect);

		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBClient_TransactionCheck(int i_Connect);

		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBClient_TransactionCommit(int i_Connect);

		/// <summary>
		/// The five transaction counters come back through out parameters, separate from the int
		/// the function itself returns.
		/// </summary>
		[DllImport("FBScannerTALRERIO.dll", 
		  CharSet = CharSet.Auto,
		  SetLastError=true
		)]
		public static extern int FBClient_DBInfo_TrCounters(int i_Connect,
			out int i_OIT, out int i_OST, out int i_OAT, out int i_Next, out int i_Active);

		/// <summary>
		/// ab_StatusVector crosses as a pointer to its first byte, so i_StatusVectorSize must give
		/// its real length; the resulting text is written into sb_HostName, which needs a capacity
		/// of at least i_HostNameSize, as with sb_Error.
		/// </summary>
		[DllImport("FBScannerTALRERIO.dll"
		, SetLastError=true
		, CharSet = CharSet.Auto
		)]
		public static extern int FBClient_StatusVector_GetString(Byte[] ab_StatusVector, int i_StatusVectorSize, 
			[MarshalAs(UnmanagedType.LPStr)] StringBuilder sb_HostName, int i_HostNameSize, 
			int i_DllID);

		[DllImport("FBScannerTALRERIO.dll" 
		, CharSet = CharSet.Auto
		, SetLastError=true
		)]
		public static extern int FBClient_GetLastErrorString([MarshalAs(UnmanagedType.LPStr)] StringBuilder sb_Error, int i_ErrorSize, int i_Connect);


		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBScannerLogNative_Connect(
			string s_BasePath, string s_UserName, string s_UserPassword,
			int i_GEN_Step,
			int i_DllID,
			[MarshalAs(UnmanagedType.LPStr)] StringBuilder sb_Error, int i_ErrorSize
			);

		/// <summary>
		/// Unlike FBClient_Connect, this call writes its i_Connect value through an out parameter,
		/// so the caller gets both a handle and a separate int result.
		/// </summary>
		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBScannerLogNative_CreateDB(out int i_Connect, string s_BasePath, string s_UserName, string s_UserPassword,
			int i_DllID,
			[MarshalAs(UnmanagedType.LPStr)] StringBuilder sb_Error, int i_ErrorSize);

		/// <summary>
		/// Strings cross as ANSI, and ptm_StartTime is one of the 40-byte buffers built by the
		/// helpers at the bottom of this class; a null Byte[], which DateTime2BytesTMSTRUCT returns
		/// for an out-of-range DateTime, reaches native code as a null pointer.
		/// </summary>
		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBScannerLogNative_Con_Insert(
			int i_Connect
			, Int64 i64_ID
			, int i_PID
			, string s_ClientIP
			, string s_ClientName
			, string s_CustomName
			, string s_SubnetName
			, string s_DBFileName
			, string s_DBUser
			, string s_DBRole
			, int i_ClientPID
			, string s_ClientProcessName
			, Byte[] ptm_StartTime
			);

		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBScannerLogNative_Con_Update(
			int i_Connect
			, Int64 i64_ID
			, string s_ClientIP
			, string s_ClientName
			, string s_CustomName
			, string s_SubnetName
			, string s_DBFileName
			, string s_DBUser
			, string s_DBRole
			, int i_ClientPID
			, string s_ClientProcessName
			, Byte[] ptm_Last_Activity
			, Byte[] ptm_Last_Retaining
			, int i_CPU_Time_User
			, int i_CPU_Time_Privileged
			, int i_Prepare_Time
			, int i_Execute_Time
			, int i_Fetch_Count
			, Int64 i64_Net_Send
			, Int64 i64_Net_Receive
			, Byte[] ptm_EndTime
			);


		/// <summary>
		/// Each pb_ buffer is followed by an explicit UInt32 length because a Byte[] crosses as a
		/// bare pointer and carries no length of its own; keep each length no larger than its
		/// array.
		/// </summary>
		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBScannerLogNative_Tr_Insert(
			int i_Connect
			, Int64 i64_ID
			, Int64 i64_Attachment
			, Int64 i64_Transaction
			, string s_CustomName
			, Byte[] ptm_StartTime
			, Byte[] pb_Text, UInt32 ul_TextLen
			, Byte[] ptm_Last_Activity
			, Byte[] ptm_Last_Retaining
			, int i_CPU_Time_User
			, int i_CPU_Time_Privileged
			, int i_Prepare_Time
			, int i_Execute_Time
			, int i_Fetch_Count
			, int i_Result
			, Byte[] ptm_EndTime
			);

		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBScannerLogNative_Tr_Update(
			int i_Connect
			, Int64 i64_ID
			, string s_CustomName
			, Byte[] ptm_Last_Activity
			, Byte[] ptm_Last_Retaining
			, int i_CPU_Time_User
			, int i_CPU_Time_Privileged
			, int i_Prepare_Time
			, int i_Execute_Time
			, int i_Fetch_Count
			, int i_Result
			, Byte[] ptm_EndTime
			);


		/// <summary>
		/// Three buffer and length pairs travel here (text, second text, plan); when changing a
		/// caller, keep each length matched to its own array.
		/// </summary>
		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBScannerLogNative_St_Insert(
			int i_Connect
			, Int64 i64_Attachment
			, Int64 i64_Transaction
			, string s_CustomName
			, Byte[] ptm_StartTime
			, Byte[] ptm_Last_Activity
			, int i_CPU_Time_User
			, int i_CPU_Time_Privileged
			, int i_Prepare_Time
			, int i_Execute_Time
			, int i_Fetch_Count
			, Byte[] pb_Text, UInt32 ul_TextLen
			, Byte[] pb_Text2, UInt32 ul_TextLen2
			, Byte[] pb_Plan, UInt32 ul_PlanLen
			, int i_Result
			, Byte[] ptm_EndTime
			, int i_Num
			);

		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBScannerLogNative_TranInfo_Insert(
			int i_Connect
			, string s_DB_FileName
			, Byte[] ptm_SampleTime
			, int i_OIT
			, int i_OST
			, int i_OAT
			, int i_Next
			, int i_Active
			);


		/// <summary>
		/// Returns a 64-bit value, while FBScannerLogNative_GEN_ID32 below takes the same arguments
		/// and returns a 32-bit int.
		/// </summary>
		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern Int64 FBScannerLogNative_GEN_ID(int i_Connect, int i_Step);

		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBScannerLogNative_GEN_ID32(int i_Connect, int i_Step);


		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBScannerLogNative_CheckMetadata_Gen_ID(int i_Connect, string s_GeneratorName);

		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBScannerLogNative_CheckMetadata_Log(int i_Connect, string s_TableName, string s_TableScript_Int64, string s_TableScript_Int32);

		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBScannerLogNative_CheckMetadata_Table(int i_Connect, string s_TableName, string s_TableScript);

		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBScannerLogNative_CheckMetadata_Index(int i_Connect, string s_TableName, string s_IndexName, string s_IndexField);

		[DllImport("FBScannerTALRERIO.dll", 
		  SetLastError=true
		)]
		public static extern int FBScannerLogNative_Check_FBSVersion(int i_Connect, string s_FBSVersion);


		/// <summary>
		/// TM2Bytes writes these ten int fields at offsets 0, 4, up to 36, in declaration order, so
		/// the packed buffer is always 40 bytes.
		/// </summary>
		public struct TMSTRUCT_MS
		{
		   public int tm_sec;	/* seconds after the minute - [0,59] */
		   public int tm_min;	/* minutes after the hour - [0,59] */
		   public int tm_hour;	/* hours since midnight - [0,23] */
		   public int tm_mday;	/* day of the month - [1,31] */
		   public int tm_mon;	/* months since January - [0,11] */
		   public int tm_year;	/* years since 1900 */
		   public int tm_wday;	/* days since Sunday - [0,6] */
		   public int tm_yday;	/* days since January 1 - [0,365] */
		   public int tm_isdst;	/* daylight savings time flag */
		   /// <summary>
		   /// Tenths of a millisecond within the second, 0 to 9999, in the form
		   /// DateTime2BytesTMSTRUCT computes it.
		   /// </summary>
		   public int millisecond10;
		};

		public static Byte[] TM2Bytes(TMSTRUCT_MS tm_)
		{
			// Ten 4-byte slots, 40 bytes in all; each BitConverter.GetBytes result is copied in
			// the machine's byte order into the next slot, so tm_min lands at offset 4 and
			// millisecond10 at offset 36.
			Byte[] ab_ = new Byte[4 * 10];

			int i = 0;
			Array.Copy(BitConverter.GetBytes(tm_.tm_sec), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(tm_.tm_min), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(tm_.tm_hour), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(tm_.tm_mday), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(tm_.tm_mon), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(tm_.tm_year), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(tm_.tm_wday), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(tm_.tm_yday), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(tm_.tm_isdst), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(tm_.millisecond10), 0, ab_, i, 4);
			i += 4;

			return ab_;
		}

		public static Byte[] DateTime2BytesTMSTRUCT(DateTime dt_)
		{
			// The buffer is allocated before the range check; for out-of-range input it is dropped
			// and null is returned instead.
			Byte[] ab_ = new Byte[4 * 10];

			// Ticks of 0 is DateTime.MinValue, which is also default(DateTime); DateTime.MaxValue
			// is rejected too, so only values strictly inside the range are packed.
			if ( (dt_.Ticks <= 0) || (dt_ <= DateTime.MinValue) || (dt_ >= DateTime.MaxValue) )
				return null;

			// IsDaylightSavingTime depends on the value's Kind: a Utc value always gives 0 here,
			// while a Local or Unspecified value is judged by the local time zone.
			int i_isdst = (dt_.IsDaylightSavingTime() == true ? 1 : 0);

			// DayOfWeek is mapped case by case onto 0 for Sunday through 6 for Saturday; every
			// enum member has a case, so the initial 0 is only a default.
			int tm_wday = 0;
			switch (dt_.DayOfWeek)
			{
				case DayOfWeek.Sunday: tm_wday = 0; break;
				case DayOfWeek.Monday: tm_wday = 1; break;
				case DayOfWeek.Tuesday: tm_wday = 2; break;
				case DayOfWeek.Wednesday: tm_wday = 3; break;
				case DayOfWeek.Thursday: tm_wday = 4; break;
				case DayOfWeek.Friday: tm_wday = 5; break;
				case DayOfWeek.Saturday: tm_wday = 6; break;
			}

			int i = 0;
			Array.Copy(BitConverter.GetBytes(dt_.Second), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(dt_.Minute), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(dt_.Hour), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(dt_.Day), 0, ab_, i, 4);
			i += 4;
			// DateTime months are 1-based, so March is written as 2; the year is written as years
			// since 1900.
			Array.Copy(BitConverter.GetBytes(dt_.Month-1), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(dt_.Year-1900), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(tm_wday), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(dt_.DayOfYear), 0, ab_, i, 4);
			i += 4;
			Array.Copy(BitConverter.GetBytes(i_isdst), 0, ab_, i, 4);
			i += 4;

			// Ticks % 10000000 keeps the 100-ns ticks inside the current second, and *10/10000
			// turns them into tenths of a millisecond. For example, half a second is 5,000,000
			// ticks, and 5,000,000*10/10000 = 5000. The arithmetic runs in long, so the largest
			// value, 9,999,999*10, cannot overflow before the division.
			int i_Millisecond = (int)(dt_.Ticks % 10000000 * 10 / 10000);
			Array.Copy(BitConverter.GetBytes(i_Millisecond), 0, ab_, i, 4);
			i += 4;

			return ab_;
		}
}
}
