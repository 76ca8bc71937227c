/*
 * Holds the counters, timestamps, names and command and plan bytes of one monitored object, and
 * turns them into a flat byte record and back. GetBytes_Fill writes the fields at a running offset
 * through the base GetBytes, and SetBytes_Fill reads the same sequence with the MyHelper readers.
 * Any field added, removed or reordered in one must change in the other. MakeFromBuffer reads the
 * type code of a stored record, picks the matching class and lets SetBytes parse the rest.
 * CopyFrom assigns strings and byte arrays by reference, so a copy shares them with its source.
 */
using System;
using System.Xml.Serialization;

namespace FBScannerPublic
{
	/// <summary>
	/// Record of one attachment, transaction, statement or other monitored object. Connections
	/// (YaClientData_Con) add their own fields; every other type travels with the base fields
	/// below, written by GetBytes_Fill and read back in the same order by SetBytes_Fill.
	/// </summary>
	public class YaClientData : YaClientDataObj
	{
		/// <summary>
		/// Record type codes. MakeFromBuffer maps TConnect (1) to YaClientData_Con.
		/// </summary>
		public enum EInfoType { TConnect = 1, TService = 7, TEvent_Connect = 8 }
		/// <summary>
		/// Also record type codes. MakeFromBuffer maps 10 to YaClientData_SimpleConnect and 18 to
		/// YaClientData_QueryReplacement.
		/// </summary>
		public enum EObjectType { ConnectInfo_Simple = 10, QueryReplacement = 18 }

		public const int OBJECT_TYPE__ATTACHMENT = 1;
		public const int OBJECT_TYPE__TRANSACTION = 2;
		public const int OBJECT_TYPE__STATEMENT = 3;

		/// <summary>
		/// Values for the action given to MakeCopy(int). TraceInfo prints it as "Action=".
		/// </summary>
		public const int ACTION_INSERT = 1;
		public const int ACTION_UPDATE = 2;
		public const int ACTION_DELETE = 3;

		protected int m_iAttachment;
		protected int m_iTransaction;
		protected int m_iStatement;
		/// <summary>
		/// Copied by CopyFrom but not written to the byte record, so an object read back from a
		/// buffer keeps 0 here.
		/// </summary>
		protected int m_iNumber;
		protected long m_iAttachmentID;
		protected long m_iTransactionID;
		/// <summary>
		/// The five ForLog fields are also absent from the byte record. CopyFrom can leave them out
		/// with b_ExcludeForLogFields.
		/// </summary>
		protected long m_iID_ForLog;
		protected long m_iAttachmentID_ForLog;
		protected long m_iTransactionID_ForLog;
		protected bool m_bState_ForLog_Inserted;
		protected bool m_bState_ForLog_Saved;
		protected int m_iPrivilegedProcessorTimeProc;
		protected int m_iUserProcessorTimeProc;
		protected int m_iResult;
		protected int m_iFetchCount;
		protected int m_iWaitClock;
		protected int m_iNumPerConnect;
		protected string m_sCustomName;
		protected string m_sCursorName;
		protected char m_cStatementState;
		/// <summary>
		/// Held as a byte, 0 or 1, so that GetBytes_Fill writes it as a single byte. bConnected
		/// turns it into a bool.
		/// </summary>
		protected byte m_bConnected;
		protected DateTime m_dtStart;
		protected DateTime m_dtLatestRetaining;
		protected DateTime m_dtLastActivityIn;
		protected DateTime m_dtLastActivityOut;
		protected TimeSpan m_tsCPUTime_Privileged;
		protected TimeSpan m_tsCPUTime_User;
		protected TimeSpan m_tsPrepareTime;
		protected TimeSpan m_tsExecuteTime;
		protected byte[] m_abCommand;
		protected byte[] m_abCommandNoParam;
		protected byte[] m_abPlan;

		/// <summary>
		/// The only constructor that draws a fresh ID from FBScannerLogServer.GEN_ID__Mem. The
		/// others take the ID they are given.
		/// </summary>
		public YaClientData(int i_Attachment, int i_ObjectType) : base(FBScannerLogServer.GEN_ID__Mem(), i_ObjectType)
		{
			m_iAttachment = i_Attachment;
		}
		/// <summary>
		/// MakeFromBuffer passes 0L here. SetBytes_Fill then overwrites m_iID with the stored ID.
		/// </summary>
		public YaClientData(long i_ID, int i_ObjectType) : base(i_ID, i_ObjectType) { }
		public YaClientData(YaClientData o_) : base(o_) { }

		/// <summary>
		/// Returns a copy tagged with i_Action, for example ACTION_UPDATE. The source object's
		/// action is left as it was.
		/// </summary>
		public override YaClientDataObj MakeCopy(int i_Action)
		{
			YaClientData o_ = new YaClientData(this);
			o_.iAction = i_Action;
			return o_;
		}
		public override YaClientDataObj MakeCopy() { return new YaClientData(this); }

		/// <summary>
		/// A YaClientData source brings all of its fields. Any other YaClientDataObj brings only
		/// the base class fields.
		/// </summary>
		public override void CopyFrom(YaClientDataObj o_)
		{
			if (o_ is YaClientData) CopyFrom((YaClientData)o_);
			else base.CopyFrom(o_);
		}
		public virtual void CopyFrom(YaClientData o_) { CopyFrom_Base(o_, false, false); }
		/// <summary>
		/// With b_ExcludeForLogFields true, the target keeps its own five ForLog values. With
		/// b_ExcludeParams true, the target keeps its own m_abCommand but still takes
		/// m_abCommandNoParam.
		/// </summary>
		public virtual void CopyFrom(YaClientData o_, bool b_ExcludeForLogFields, bool b_ExcludeParams)
		{
			CopyFrom_Base(o_, b_ExcludeForLogFields, b_ExcludeParams);
		}
		private void CopyFrom_Base(YaClientData o_, bool b_ExcludeForLogFields, bool b_ExcludeParams)
		{
			// The base fields come first, so the target also takes the source's ID and type.
			base.CopyFrom(o_);
			m_iAttachment = o_.m_iAttachment;
			m_iTransaction = o_.m_iTransaction;
			m_iStatement = o_.m_iStatement;
			m_iNumber = o_.m_iNumber;
			m_iAttachmentID = o_.m_iAttachmentID;
			m_iTransactionID = o_.m_iTransactionID;
			if (!b_ExcludeForLogFields)
			{
				m_iID_ForLog = o_.m_iID_ForLog;
				m_iAttachmentID_ForLog = o_.m_iAttachmentID_ForLog;
				m_iTransactionID_ForLog = o_.m_iTransactionID_ForLog;
				m_bState_ForLog_Inserted = o_.m_bState_ForLog_Inserted;
				m_bState_ForLog_Saved = o_.m_bState_ForLog_Saved;
			}
			m_iPrivilegedProcessorTimeProc = o_.m_iPrivilegedProcessorTimeProc;
			m_iUserProcessorTimeProc = o_.m_iUserProcessorTimeProc;
			m_iResult = o_.m_iResult;
			m_iFetchCount = o_.m_iFetchCount;
			m_iWaitClock = o_.m_iWaitClock;
			m_iNumPerConnect = o_.m_iNumPerConnect;
			m_sCustomName = o_.m_sCustomName;
			m_sCursorName = o_.m_sCursorName;
			m_cStatementState = o_.m_cStatementState;
			m_bConnected = o_.m_bConnected;
			m_dtStart = o_.m_dtStart;
			m_dtLatestRetaining = o_.m_dtLatestRetaining;
			m_dtLastActivityIn = o_.m_dtLastActivityIn;
			m_dtLastActivityOut = o_.m_dtLastActivityOut;
			m_tsCPUTime_Privileged = o_.m_tsCPUTime_Privileged;
			m_tsCPUTime_User = o_.m_tsCPUTime_User;
			m_tsPrepareTime = o_.m_tsPrepareTime;
			m_tsExecuteTime = o_.m_tsExecuteTime;
			// These arrays are shared by reference. Writing into one array's bytes shows up in
			// both objects, while assigning a new array to one does not.
			m_abCommandNoParam = o_.m_abCommandNoParam;
			m_abPlan = o_.m_abPlan;
			if (!b_ExcludeParams) m_abCommand = o_.m_abCommand;
		}

		/// <summary>
		/// Reads one snapshot record at i_Ofs ([Int32 length][record]) into an object of the class
		/// its type names, and moves i_Ofs past it.
		/// </summary>
		public static YaClientDataObj MakeFromBuffer(byte[] ab_, ref int i_Ofs)
		{
			// A record starts with an Int32 length, and the type code is read 8 bytes in, that is
			// 4 bytes into the record itself. For i_Ofs = 100 the length is at 100–103, the type
			// at 108–111, and SetBytes starts at 104.
			int i_Len = BitConverter.ToInt32(ab_, i_Ofs);
			int i_Type = BitConverter.ToInt32(ab_, i_Ofs + 8);
			YaClientDataObj o_;
			// Any code not listed falls to a plain YaClientData that keeps i_Type. The literal
			// codes 6, 15, 16 and 19 select their classes directly.
			switch (i_Type)
			{
				case (int)EInfoType.TConnect: o_ = new YaClientData_Con(0L); break;
				case (int)EObjectType.ConnectInfo_Simple: o_ = new YaClientData_SimpleConnect(0L); break;
				case 6: o_ = new YaClientData_ProfilerItem(); break;
				case 15: o_ = new YaClientData_Restriction(); break;
				case 16: o_ = new YaClientData_Message(); break;
				case 19: o_ = new YaClientData_QueryReplacementSettings(); break;
				case (int)EObjectType.QueryReplacement: o_ = new YaClientData_QueryReplacement(); break;
				case CLIENTDATATYPE_LOGSETTINGS: o_ = new YaClientData_LogSettings(0L); break;
				case CLIENTDATATYPE_LOCKEDDEP: o_ = new YaClientData_LockedDep(); break;
				default: o_ = new YaClientData(0L, i_Type); break;
			}
			// SetBytes gets a copy of the offset, not a ref. The advance below therefore comes
			// only from the stored length, whatever SetBytes consumed.
			o_.SetBytes(ab_, i_Ofs + 4);
			// For i_Len = 300 at offset 0, the next record starts at 304.
			i_Ofs += 4 + i_Len;
			return o_;
		}

		/// <summary>
		/// Always answers true. Only Ticks are written for dates and time spans, so DateTime.Kind
		/// is not carried. Strings and byte arrays go through GetBytesWithSize, which lets the
		/// reader find where each one ends.
		/// </summary>
		public override bool GetBytes_Fill(int i_ObjectType, ref int i_Ofs)
		{
			GetBytes(BitConverter.GetBytes(m_iID), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_iAttachment), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_iTransaction), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_iStatement), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_iAttachmentID), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_iTransactionID), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_iPrivilegedProcessorTimeProc), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_iUserProcessorTimeProc), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_iResult), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_iFetchCount), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_iWaitClock), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_iNumPerConnect), ref i_Ofs);
			GetBytes(MyHelper.GetBytesWithSize(m_sCustomName), ref i_Ofs);
			GetBytes(MyHelper.GetBytesWithSize(m_sCursorName), ref i_Ofs);
			GetBytes(MyHelper.GetBytes(m_cStatementState), ref i_Ofs);
			GetBytes(MyHelper.GetBytes(m_bConnected), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_dtStart.Ticks), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_dtLatestRetaining.Ticks), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_dtLastActivityIn.Ticks), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_dtLastActivityOut.Ticks), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_tsCPUTime_Privileged.Ticks), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_tsCPUTime_User.Ticks), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_tsPrepareTime.Ticks), ref i_Ofs);
			GetBytes(BitConverter.GetBytes(m_tsExecuteTime.Ticks), ref i_Ofs);
			GetBytes(MyHelper.GetBytesWithSize(m_abCommand), ref i_Ofs);
			GetBytes(MyHelper.GetBytesWithSize(m_abCommandNoParam), ref i_Ofs);
			GetBytes(MyHelper.GetBytesWithSize(m_abPlan), ref i_Ofs);
			return true;
		}

		/// <summary>
		/// Reads exactly the order GetBytes_Fill writes. m_iNumber and the ForLog fields are not
		/// read, so they keep whatever the object already held.
		/// </summary>
		public override void SetBytes_Fill(int i_ObjectType, byte[] ab_, ref int i_Ofs)
		{
			m_iID = MyHelper.GetBytes_Int64(ab_, ref i_Ofs);
			m_iAttachment = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
			m_iTransaction = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
			m_iStatement = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
			m_iAttachmentID = MyHelper.GetBytes_Int64(ab_, ref i_Ofs);
			m_iTransactionID = MyHelper.GetBytes_Int64(ab_, ref i_Ofs);
			m_iPrivilegedProcessorTimeProc = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
			m_iUserProcessorTimeProc = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
			m_iResult = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
			m_iFetchCount = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
			m_iWaitClock = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
			m_iNumPerConnect = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
			m_sCustomName = MyHelper.GetBytes_String(ab_, ref i_Ofs);
			m_sCursorName = MyHelper.GetBytes_String(ab_, ref i_Ofs);
			m_cStatementState = MyHelper.GetBytes_Char(ab_, ref i_Ofs);
			m_bConnected = MyHelper.GetBytes_Byte(ab_, ref i_Ofs);
			m_dtStart = MyHelper.GetBytes_DateTime(ab_, ref i_Ofs);
			m_dtLatestRetaining = MyHelper.GetBytes_DateTime(ab_, ref i_Ofs);
			m_dtLastActivityIn = MyHelper.GetBytes_DateTime(ab_, ref i_Ofs);
			m_dtLastActivityOut = MyHelper.GetBytes_DateTime(ab_, ref i_Ofs);
			m_tsCPUTime_Privileged = MyHelper.GetBytes_TimeSpan(ab_, ref i_Ofs);
			m_tsCPUTime_User = MyHelper.GetBytes_TimeSpan(ab_, ref i_Ofs);
			m_tsPrepareTime = MyHelper.GetBytes_TimeSpan(ab_, ref i_Ofs);
			m_tsExecuteTime = MyHelper.GetBytes_TimeSpan(ab_, ref i_Ofs);
			m_abCommand = MyHelper.GetBytes_Bytes(ab_, ref i_Ofs);
			m_abCommandNoParam = MyHelper.GetBytes_Bytes(ab_, ref i_Ofs);
			m_abPlan = MyHelper.GetBytes_Bytes(ab_, ref i_Ofs);
		}

		/// <summary>
		/// The base version answers four zero bytes, an Int32 0. Subclasses may override it.
		/// </summary>
		public virtual byte[] GetBytes_ForIBE() { return BitConverter.GetBytes((Int32)0); }

		/// <summary>
		/// Each line starts with CRLF and two spaces, so the text can follow a heading in a log.
		/// sCommand is virtual, so subclasses decide the command text.
		/// </summary>
		public virtual string GetInfoString()
		{
			return "\r\n  ID             = " + m_iID + "\r\n  Type           = " + m_iObjectType + "\r\n  Command        = " + sCommand;
		}

		/// <summary>
		/// Replaces only the ID, taking it from the same generator the first constructor uses. All
		/// other fields stay as they are.
		/// </summary>
		public void RecreateID() { m_iID = FBScannerLogServer.GEN_ID__Mem(); }

		public string TraceInfo()
		{
			return "ID=" + m_iID + " Type=" + m_iObjectType + " Action=" + m_iAction + " Att=" + m_iAttachment + " Tr=" + m_iTransaction + " St=" + m_iStatement;
		}

		/// <summary>
		/// Gives a rough memory size: the base size plus 200 for the fixed fields, each array's
		/// length, and 2 bytes per char of the two names. With a 1000-byte command, no other arrays
		/// and names "abc" and "", the result is base + 1206.
		/// </summary>
		public override long GetSize()
		{
			return base.GetSize() + 200
				+ (m_abCommand == null ? 0 : m_abCommand.Length)
				+ (m_abCommandNoParam == null ? 0 : m_abCommandNoParam.Length)
				+ (m_abPlan == null ? 0 : m_abPlan.Length)
				+ 2 * ((m_sCustomName == null ? 0 : m_sCustomName.Length) + (m_sCursorName == null ? 0 : m_sCursorName.Length));
		}

		/// <summary>
		/// m_iNumber, the two long IDs, the ForLog fields, m_iNumPerConnect and m_abCommandNoParam
		/// are not compared. Commands and plans are compared as decoded text. Because "as" also
		/// accepts subclasses, their extra fields are ignored.
		/// </summary>
		public override bool Equals(object obj_)
		{
			YaClientData o_ = obj_ as YaClientData;
			if (o_ == null) return false;
			return m_iID == o_.m_iID && m_iObjectType == o_.m_iObjectType
				&& m_iAttachment == o_.m_iAttachment && m_iTransaction == o_.m_iTransaction && m_iStatement == o_.m_iStatement
				&& m_iPrivilegedProcessorTimeProc == o_.m_iPrivilegedProcessorTimeProc && m_iUserProcessorTimeProc == o_.m_iUserProcessorTimeProc
				&& m_iResult == o_.m_iResult && m_iFetchCount == o_.m_iFetchCount && m_iWaitClock == o_.m_iWaitClock
				&& m_sCustomName == o_.m_sCustomName && m_sCursorName == o_.m_sCursorName
				&& m_cStatementState == o_.m_cStatementState && m_bConnected == o_.m_bConnected
				&& m_dtStart == o_.m_dtStart && m_dtLatestRetaining == o_.m_dtLatestRetaining
				&& m_dtLastActivityIn == o_.m_dtLastActivityIn && m_dtLastActivityOut == o_.m_dtLastActivityOut
				&& m_tsCPUTime_Privileged == o_.m_tsCPUTime_Privileged && m_tsCPUTime_User == o_.m_tsCPUTime_User
				&& m_tsPrepareTime == o_.m_tsPrepareTime && m_tsExecuteTime == o_.m_tsExecuteTime
				&& MyHelper.GetString(m_abCommand) == MyHelper.GetString(o_.m_abCommand)
				&& MyHelper.GetString(m_abPlan) == MyHelper.GetString(o_.m_abPlan);
		}
		/// <summary>
		/// Mixes only fields that Equals also compares, so two objects that are equal always give
		/// the same hash.
		/// </summary>
		public override int GetHashCode()
		{
			return m_iID.GetHashCode() ^ m_iObjectType ^ m_iAttachment ^ m_iTransaction ^ m_iStatement;
		}

		/// <summary>
		/// XmlIgnore keeps every one of these properties out of XmlSerializer output.
		/// </summary>
		[XmlIgnore] public int iAttachment { get { return m_iAttachment; } set { m_iAttachment = value; } }
		[XmlIgnore] public int iTransaction { get { return m_iTransaction; } set { m_iTransaction = value; } }
		[XmlIgnore] public int iStatement { get { return m_iStatement; } set { m_iStatement = value; } }
		[XmlIgnore] public int iNumber { get { return m_iNumber; } set { m_iNumber = value; } }
		[XmlIgnore] public long iAttachmentID { get { return m_iAttachmentID; } set { m_iAttachmentID = value; } }
		[XmlIgnore] public long iTransactionID { get { return m_iTransactionID; } set { m_iTransactionID = value; } }
		[XmlIgnore] public long iID_ForLog { get { return m_iID_ForLog; } set { m_iID_ForLog = value; } }
		[XmlIgnore] public long iAttachmentID_ForLog { get { return m_iAttachmentID_ForLog; } set { m_iAttachmentID_ForLog = value; } }
		[XmlIgnore] public long iTransactionID_ForLog { get { return m_iTransactionID_ForLog; } set { m_iTransactionID_ForLog = value; } }
		[XmlIgnore] public bool bState_ForLog_Inserted { get { return m_bState_ForLog_Inserted; } set { m_bState_ForLog_Inserted = value; } }
		[XmlIgnore] public bool bState_ForLog_Saved { get { return m_bState_ForLog_Saved; } set { m_bState_ForLog_Saved = value; } }
		[XmlIgnore] public int iPrivilegedProcessorTimeProc { get { return m_iPrivilegedProcessorTimeProc; } set { m_iPrivilegedProcessorTimeProc = value; } }
		[XmlIgnore] public int iUserProcessorTimeProc { get { return m_iUserProcessorTimeProc; } set { m_iUserProcessorTimeProc = value; } }
		[XmlIgnore] public int iResult { get { return m_iResult; } set { m_iResult = value; } }
		[XmlIgnore] public int iFetchCount { get { return m_iFetchCount; } set { m_iFetchCount = value; } }
		[XmlIgnore] public int iWaitClock { get { return m_iWaitClock; } set { m_iWaitClock = value; } }
		[XmlIgnore] public int iNumPerConnect { get { return m_iNumPerConnect; } set { m_iNumPerConnect = value; } }
		[XmlIgnore] public string sCustomName { get { return m_sCustomName; } set { m_sCustomName = value; } }
		[XmlIgnore] public string sCursorName { get { return m_sCursorName; } set { m_sCursorName = value; } }
		[XmlIgnore] public char cStatementState { get { return m_cStatementState; } set { m_cStatementState = value; } }
		/// <summary>
		/// Any nonzero stored byte reads as true. Setting it stores exactly 1 or 0.
		/// </summary>
		[XmlIgnore] public bool bConnected { get { return m_bConnected != 0; } set { m_bConnected = (byte)(value ? 1 : 0); } }
		[XmlIgnore] public DateTime dtStart { get { return m_dtStart; } set { m_dtStart = value; } }
		[XmlIgnore] public DateTime dtLatestRetaining { get { return m_dtLatestRetaining; } set { m_dtLatestRetaining = value; } }
		[XmlIgnore] public DateTime dtLastActivityIn { get { return m_dtLastActivityIn; } set { m_dtLastActivityIn = value; } }
		[XmlIgnore] public DateTime dtLastActivityOut { get { return m_dtLastActivityOut; } set { m_dtLastActivityOut = value; } }
		/// <summary>
		/// Answers the later of the two times, and m_dtLastActivityOut when they are equal. It is
		/// read-only, since it is derived.
		/// </summary>
		[XmlIgnore] public DateTime dtLastActivity { get { return m_dtLastActivityIn > m_dtLastActivityOut ? m_dtLastActivityIn : m_dtLastActivityOut; } }
		[XmlIgnore] public TimeSpan tsCPUTime_User { get { return m_tsCPUTime_User; } set { m_tsCPUTime_User = value; } }
		[XmlIgnore] public TimeSpan tsCPUTime_Privileged { get { return m_tsCPUTime_Privileged; } set { m_tsCPUTime_Privileged = value; } }
		[XmlIgnore] public TimeSpan tsPrepareTime { get { return m_tsPrepareTime; } set { m_tsPrepareTime = value; } }
		[XmlIgnore] public TimeSpan tsExecuteTime { get { return m_tsExecuteTime; } set { m_tsExecuteTime = value; } }
		[XmlIgnore] public byte[] abCommand { get { return m_abCommand; } set { m_abCommand = value; } }
		[XmlIgnore] public byte[] abCommandNoParam { get { return m_abCommandNoParam; } set { m_abCommandNoParam = value; } }
		[XmlIgnore] public byte[] abPlan { get { return m_abPlan; } set { m_abPlan = value; } }
		/// <summary>
		/// Decodes m_abCommand on each read through MyHelper.GetString. Subclasses may override it.
		/// </summary>
		[XmlIgnore] public virtual string sCommand { get { return MyHelper.GetString(m_abCommand); } }
	}

	/// <summary>
	/// LOCKEDDEPENDENCIES has the same value as CLIENTDATATYPE_LOCKEDDEP, the code that
	/// MakeFromBuffer maps to YaClientData_LockedDep.
	/// </summary>
	public enum eYaClientDataObjType { LOCKEDDEPENDENCIES = YaClientDataObj.CLIENTDATATYPE_LOCKEDDEP, LATESTQUERY = 12 }
}
