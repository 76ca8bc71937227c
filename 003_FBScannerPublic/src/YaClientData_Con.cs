/*
 * Holds the data for one monitored client connection: process ids, client address, ping samples,
 * resolved host name, database, user, role, priority, protocol version, transaction count, traffic
 * counters and flags. The CopyFrom overloads and CopyConnectionInfo move these fields between
 * instances, and MakeCopy builds a copy through the copy constructor. GetBytes_Fill and
 * SetBytes_Fill write and read the fields in one fixed order, and GetBytes_ForIBE packs a smaller
 * subset behind a length prefix. DNS_BeginRequestClientName starts an asynchronous reverse lookup
 * whose callback stores either the host name or an error text in the client name, then runs and
 * clears the handlers queued through DNS_AddEventHandler. Equality, hashing and the mappings
 * between ProcessPriorityClass, the numeric 6..14 priority scale and display labels complete the
 * type.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Net;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;

namespace FBScannerPublic { 
  public class YaClientData_Con : YaClientData { 

    /// <summary>
    /// Takes no arguments, so a handler reads sClient_Name on this instance to get the result of
    /// the lookup.
    /// </summary>
    public delegate void DNS_EndClient_Name_Delegate();

    protected int m_iPID;
    /// <summary>
    /// Ping samples; sPing shows them with a " ms" suffix and counts a negative value as a missed
    /// sample.
    /// </summary>
    protected int[] m_aiPing;
    protected string m_sClient_Name;
    protected string m_sSubnetName;
    /// <summary>
    /// Raw address bytes; sClient_IP can only format them when IPAddress accepts the length (4 or
    /// 16 bytes).
    /// </summary>
    protected byte[] m_abClient_IP;
    /// <summary>
    /// Starts as an empty string, so display code can read it without a null check until something
    /// assigns null.
    /// </summary>
    protected string m_sClientVersion = "";
    protected string m_sDatabase;
    protected string m_sDBUser;
    protected string m_sDBRole;
    /// <summary>
    /// Uses the numeric scale of GetPriority: 6, 8, 10, 12 or 14, with 10 meaning Normal.
    /// </summary>
    protected int m_iPriority = 10;
    /// <summary>
    /// The low 15 bits hold the version number; bits 0x8000 and 0x10000 choose the "FB " or "Ya "
    /// prefix in sFBProtocolVersion.
    /// </summary>
    protected uint m_uiFBProtocolVersion;
    protected int m_iTransactionCount;

    protected long m_iTransferBytesIn;
    protected long m_iTransferBytesOut;

    protected long m_iClientFlags;

    protected int m_iClientPID;
    /// <summary>
    /// Starts empty because GetInfoString reads Length on it.
    /// </summary>
    protected string m_sClientProcessName = "";
    /// <summary>
    /// Handlers waiting for the current reverse lookup; this list is also the object that
    /// DNS_AddEventHandler and DNS_OnComplette lock on.
    /// </summary>
    private System.Collections.Generic.List<DNS_EndClient_Name_Delegate> m_ldDNS_Delegate = new System.Collections.Generic.List<DNS_EndClient_Name_Delegate>();
    /// <summary>
    /// Sets the default priority 10, which PriorityClass maps to Normal.
    /// </summary>
    public YaClientData_Con(int i_Attachment, int i_ObjectType) : base(i_Attachment, i_ObjectType) { m_iPriority = 10; }
    public YaClientData_Con(int i_Attachment) : this(i_Attachment, (int)EInfoType.TConnect) {}
    public YaClientData_Con(long i_ID) : this(i_ID, (int)EInfoType.TConnect) {}

    /// <summary>
    /// After the base constructor runs, the object type becomes TConnect and the attachment,
    /// transaction and statement ids are reset to zero.
    /// </summary>
    public YaClientData_Con(long i_ID, int i_ObjectType) : base(i_ID, i_ObjectType) 
    {
      m_iID = i_ID;
      m_iObjectType = (int)EInfoType.TConnect;
      m_iAttachment = 0;
      m_iTransaction = 0;
      m_iStatement = 0;
    }
    /// <summary>
    /// Forces the TConnect type on the new copy, whatever type the source carried.
    /// </summary>
    public YaClientData_Con(YaClientData_Con o_) : base(o_) 
    {
      m_iObjectType = (int)EInfoType.TConnect;
    }
    /// <summary>
    /// aiPing and abClient_IP are assigned through their setters, which copy the array contents, so
    /// the two objects never share those arrays. A null source array stays null. Every other field
    /// is a plain assignment.
    /// </summary>
    public virtual void CopyFrom(YaClientData_Con o_)
    {
      m_iPID = o_.m_iPID;
      aiPing = o_.m_aiPing;
      abClient_IP = o_.m_abClient_IP;
      m_sClient_Name = o_.m_sClient_Name;
      m_sSubnetName = o_.m_sSubnetName;
      m_sClientVersion = o_.m_sClientVersion;
      m_sDatabase = o_.m_sDatabase;
      m_sDBUser = o_.m_sDBUser;
      m_sDBRole = o_.m_sDBRole;
      m_iPriority = o_.m_iPriority;
      m_uiFBProtocolVersion = o_.m_uiFBProtocolVersion;
      m_iTransactionCount = o_.m_iTransactionCount;

      m_iTransferBytesIn = o_.m_iTransferBytesIn;
      m_iTransferBytesOut = o_.m_iTransferBytesOut;

      m_iClientFlags = o_.m_iClientFlags;

      m_iClientPID = o_.m_iClientPID;
      m_sClientProcessName = o_.m_sClientProcessName;
    }
    /// <summary>
    /// Base fields are always copied. Connection fields are copied only when the source is a
    /// TConnect or TService object; for any other type only the base part changes.
    /// </summary>
    public override void CopyFrom(YaClientData o_)
    {
      base.CopyFrom(o_);

      switch (o_.iObjectType)
      {
        case (int)EInfoType.TConnect:
        case (int)EInfoType.TService:
          // The cast makes overload resolution pick CopyFrom(YaClientData_Con). Without the cast
          // the call would resolve back to this override and recurse.
          CopyFrom((YaClientData_Con)o_);
        break;
      }
    }
    /// <summary>
    /// The exclusion flags reach only the base copy. When the type matches, the connection fields
    /// below are copied in full, whatever the flags say.
    /// </summary>
    public override void CopyFrom(YaClientData o_, bool b_ExcludeForLogFields, bool b_ExcludeParams)
    {
      base.CopyFrom(o_, b_ExcludeForLogFields, b_ExcludeParams);

      switch (o_.iObjectType)
      {
        case (int)EInfoType.TConnect:
        case (int)EInfoType.TService:
          CopyFrom((YaClientData_Con)o_);
        break;
      }
    }
    /// <summary>
    /// Builds the copy through the copy constructor and then stamps the given action on it; the
    /// source keeps its own action.
    /// </summary>
    public override YaClientDataObj MakeCopy(int i_Action)
    {
      YaClientData_Con o_ = new YaClientData_Con(this);
      
      o_.iAction     = i_Action;

      return o_;
    }
    public override YaClientDataObj MakeCopy()
    {
      return new YaClientData_Con(this);
    }
    /// <summary>
    /// Copies in the opposite direction from CopyFrom: from this instance into o_. It includes some
    /// base fields such as start time, processor times, attachment and result. The client PID and
    /// client process name are not part of this set. The arrays go through o_'s setters, so o_
    /// receives its own copies.
    /// </summary>
    public void CopyConnectionInfo(YaClientData_Con o_)
    {
      o_.iPID = iPID;
      o_.iAttachment = iAttachment;
      o_.abClient_IP = m_abClient_IP;
      o_.aiPing = m_aiPing;
      o_.m_sClient_Name = m_sClient_Name;
      o_.sCustomName = sCustomName;
      o_.sSubnetName = sSubnetName;
      o_.sClientVersion = sClientVersion;
      o_.sDatabase = sDatabase;
      o_.sDBUser = sDBUser;
      o_.sDBRole = sDBRole;
      o_.dtStart = dtStart;
      o_.iUserProcessorTimeProc = iUserProcessorTimeProc;
      o_.iPrivilegedProcessorTimeProc = iPrivilegedProcessorTimeProc;
      o_.iPriority = iPriority;
      o_.m_uiFBProtocolVersion = m_uiFBProtocolVersion;
      o_.m_iTransactionCount = m_iTransactionCount;
 
      o_.m_iTransferBytesIn = m_iTransferBytesIn;
      o_.m_iTransferBytesOut = m_iTransferBytesOut;

      o_.m_iClientFlags = m_iClientFlags;

      o_.iResult = iResult;
    }
    /// <summary>
    /// Sum of the user and privileged processor-time values held in the base class.
    /// </summary>
    public int iProcessorTimeProc { get { return m_iUserProcessorTimeProc + m_iPrivilegedProcessorTimeProc; } }
    public long iClientFlags
    {
      get { return m_iClientFlags; }
      set { m_iClientFlags = value; }
    }
    public int iPID
    {
      get { return m_iPID; }
      set { m_iPID = value; }
    }
    public long iTransferBytesIn
    {
      get { return m_iTransferBytesIn; }
      set { m_iTransferBytesIn = value; }
    }
    public long iTransferBytesOut
    {
      get { return m_iTransferBytesOut; }
      set { m_iTransferBytesOut = value; }
    }
    /// <summary>
    /// Gives the text form of the address only for connect, service and connect-event objects;
    /// every other case gives "".
    /// </summary>
    public string sClient_IP
    {
      get { 
        if (m_iObjectType != (int)EInfoType.TConnect && m_iObjectType != (int)EInfoType.TService && m_iObjectType != (int)EInfoType.TEvent_Connect) return "";
        if (m_abClient_IP == null) return "";
        try {
          // IPAddress rejects byte arrays that are not 4 or 16 bytes long; that exception is
          // logged below and "" is returned.
          IPAddress addr = new IPAddress(m_abClient_IP);
          return addr.ToString();
        } catch (Exception o_Ex_) { MyError.ErrorLog("Exception: " + o_Ex_); }
        return "";
      }
      set { 
        string[] ais = value.Split('.');
        byte[] ab = new byte[ais.Length];
        for ( int ii = 0; ii < ais.Length; ii++ )
        {
          try {
            ab[ii] = Convert.ToByte(ais[ii]);
          } catch (Exception) {
            ab[ii] = 0;
          }
        }
        m_abClient_IP = ab;
      }
    }
    public byte[] abClient_IP
    {
      get { return m_abClient_IP; }
      // A null value clears the field. Otherwise the contents are copied into a buffer of the same
      // length, and the existing buffer is reused when its length already matches.
      set { 
        if ( value == null ) { m_abClient_IP = null; return; }
        if ( m_abClient_IP == null || m_abClient_IP.Length != value.Length ) { m_abClient_IP = new byte[value.Length]; }
        Array.Copy(value,m_abClient_IP,value.Length);
      }
    }
    /// <summary>
    /// The handler runs once, on the thread of the next completed lookup, and is then dropped.
    /// </summary>
    public void DNS_AddEventHandler(DNS_EndClient_Name_Delegate d_)
    {
      System.Collections.Generic.List<DNS_EndClient_Name_Delegate> lo_Lock = m_ldDNS_Delegate;
      Monitor.Enter(lo_Lock);
      try {
        m_ldDNS_Delegate.Add(d_);
      }
      finally
      {
        Monitor.Exit(lo_Lock);
      }
    }
    /// <summary>
    /// Runs every queued handler while holding the list lock. Each handler's exception is logged on
    /// its own, so one failing handler does not stop the rest. The list is then cleared so the
    /// handlers fire only once. A thread adding a handler meanwhile waits until the list has been
    /// cleared. The outer catch swallows any remaining failure.
    /// </summary>
    private void DNS_OnComplette()
    {
      try {
      System.Collections.Generic.List<DNS_EndClient_Name_Delegate> lo_Lock = m_ldDNS_Delegate;
      Monitor.Enter(lo_Lock);
      try {
        foreach ( DNS_EndClient_Name_Delegate d_ in m_ldDNS_Delegate ) 
        {
          try {
            d_();
          } catch (Exception o_Ex_) { MyError.ErrorLog("Exception: " + o_Ex_); }
        }
        m_ldDNS_Delegate.Clear();
      }
      finally
      {
        Monitor.Exit(lo_Lock);
      }
      } catch { }
    }
    /// <summary>
    /// Passes this instance as the async state so the static callback can find it. If there is no
    /// address, or the lookup cannot be started, no callback happens and the queued handlers keep
    /// waiting.
    /// </summary>
    public void DNS_BeginRequestClientName()
    {
      try {
        byte[] ab = abClient_IP;
        if ( ab != null )
        {
          Dns.BeginGetHostEntry(new IPAddress(ab),new AsyncCallback(DNS_GetHostEntryCallback),this);
        }
      } catch (Exception o_Ex_) { MyError.ErrorLog("Exception: " + o_Ex_); }
    }

    /// <summary>
    /// Returns true with the name from NetBiosHelper, or false with an empty name after logging the
    /// exception.
    /// </summary>
    private static bool DNS_GetNetBiosName(string s_Server, out string s_NetBiosName)
    {
      s_NetBiosName = "";
      try {
        s_NetBiosName = NetBiosHelper.GetMachineNetBiosDomain(s_Server);
        return true;
      } catch (System.ComponentModel.Win32Exception o_Ex_) { MyError.ErrorLog("Win32Exception: " + o_Ex_); } 
        catch (Exception o_Ex_) { MyError.ErrorLog("Exception: " + o_Ex_); }
      return false;
    }
    /// <summary>
    /// Completes the lookup started by DNS_BeginRequestClientName. A host name is accepted only
    /// when it is non-empty and differs from the address text. If the state cast fails, btcn stays
    /// null, so nothing is stored and no handlers run.
    /// </summary>
    public static void DNS_GetHostEntryCallback(IAsyncResult o_)
    {
      YaClientData_Con btcn = null;
      string s = "";
      string s_Err = "";
      bool bResult = false;
      try {
        btcn = (YaClientData_Con)o_.AsyncState;
        IPHostEntry o_IPHostEntry = Dns.EndGetHostEntry (o_);
        if ( o_IPHostEntry != null && o_IPHostEntry.HostName.Length > 0 && btcn != null && o_IPHostEntry.HostName != btcn.sClient_IP )
        {
          s = o_IPHostEntry.HostName;
          bResult = true;
        }
        else
        {
          s = "";
        }
      } catch ( System.Net.Sockets.SocketException o_Ex_ ) {
        s_Err = o_Ex_.Message;
      } catch (Exception o_Ex_) {
        s_Err = o_Ex_.Message;
      }
      if ( btcn != null )
      {
        try {
          // On success the host name is stored. If the lookup threw, the exception message is
          // stored instead. If the lookup returned but the name was rejected, s_Err is still ""
          // and the client name becomes empty. Handlers then run in every one of these cases.
          btcn.m_sClient_Name = bResult ? s : s_Err;
          btcn.DNS_OnComplette();
        } catch ( Exception o_Ex_ ) { MyError.ErrorLog("Exception: " + o_Ex_); }
      }
    }
    public string sClient_Name
    {
      get { 
        return m_sClient_Name; 
      }
      set { m_sClient_Name = value; }
    }

    public override bool Equals(Object obj_)
    {
      // If both are null, or both are same instance, return true.
      if (System.Object.ReferenceEquals(this, null))
      {
        if (System.Object.ReferenceEquals(obj_, null))
          return true;
        return false;
      }

      // If one is null, but not both, return false.
      if (System.Object.ReferenceEquals(obj_, null))
      {
        return false;
      }
      // Base fields are compared first; the connection fields below are checked only once those
      // match.
      if (!base.Equals(obj_))
        return false;

      // obj_ must be a YaClientData_Con at this point; any other type makes the cast throw
      // InvalidCastException.
      YaClientData_Con o_ = (YaClientData_Con)obj_;

      if (this.iClientFlags != o_.iClientFlags)
        return false;

      if (this.iTransferBytesIn != o_.iTransferBytesIn)
        return false;

      if (this.iTransferBytesOut != o_.iTransferBytesOut)
        return false;

      if (this.tsCPUTime_User != o_.tsCPUTime_User)
        return false;

      if (this.tsCPUTime_Privileged != o_.tsCPUTime_Privileged)
        return false;

      // Arrays are compared through MyHelper.Compare rather than by reference, because the setters
      // give each instance its own array copies.
      if (!MyHelper.Compare(this.m_abClient_IP, o_.m_abClient_IP))
        return false;

      if (!MyHelper.Compare(this.m_aiPing,o_.m_aiPing))
        return false;

      if (this.iPID != o_.iPID)
        return false;

      if (this.iPriority != o_.iPriority)
        return false;

      if (this.uiFBProtocolVersion != o_.uiFBProtocolVersion)
        return false;

      if (this.iTransactionCount != o_.iTransactionCount)
        return false;
      // strings

      if (this.sClient_Name != o_.sClient_Name)
        return false;

      if (this.sDatabase != o_.sDatabase)
        return false;

      if (this.sDBRole != o_.sDBRole)
        return false;

      if (this.sDBUser != o_.sDBUser)
        return false;

      if (this.iClientPID != o_.iClientPID)
        return false;
      if (this.sClientProcessName != o_.sClientProcessName)
        return false;

      if (this.sSubnetName != o_.sSubnetName)
        return false;

      if (this.sClientVersion != o_.sClientVersion)
        return false;

      return true;
    }

    /// <summary>
    /// Null checks use ReferenceEquals; writing left == null here would call this operator again
    /// and recurse.
    /// </summary>
    public static bool operator ==(YaClientData_Con left, YaClientData_Con right)
    {
      // If both are null, or both are same instance, return true.
      if (System.Object.ReferenceEquals(right, null))
      {
        if (System.Object.ReferenceEquals(left, null))
          return true;
        return false;
      }

      // If one is null, but not both, return false.
      if (System.Object.ReferenceEquals(left, null))
      {
        return false;
      }

      return left.Equals(right);
    }

    public static bool operator !=(YaClientData_Con left, YaClientData_Con right)
    {
      // If both are null, or both are same instance, return false.
      if (System.Object.ReferenceEquals(right, null))
      {
        if (System.Object.ReferenceEquals(left, null))
          return false;
        return true;
      }

      // If one is null, but not both, return true.
      if (System.Object.ReferenceEquals(left, null))
      {
        return true;
      }

      return !left.Equals(right);
    }

    /// <summary>
    /// Mixes the same connection fields that Equals compares; the byte and ping arrays contribute
    /// hashes of their contents.
    /// </summary>
    public override int GetHashCode()
    {
      // The fields are XOR-combined, so two fields with equal hashes cancel out. Null strings hash
      // like "" even though Equals tells null and "" apart, which only causes collisions. The
      // CPU-time spans that Equals checks are left out of the hash, which keeps equal objects on
      // equal hashes.
      int h = base.GetHashCode();
      h ^= HashContents(m_abClient_IP);
      h ^= HashContents(m_aiPing);

      h ^= m_iPID.GetHashCode();
      h ^= m_iPriority.GetHashCode();
      h ^= m_uiFBProtocolVersion.GetHashCode();
      h ^= m_iTransactionCount.GetHashCode();

      h ^= (m_sClient_Name ?? "").GetHashCode();
      h ^= (m_sDatabase ?? "").GetHashCode();
      h ^= (m_sDBRole ?? "").GetHashCode();
      h ^= (m_sDBUser ?? "").GetHashCode();
      h ^= (m_sSubnetName ?? "").GetHashCode();
      h ^= (m_sClientVersion ?? "").GetHashCode();

      h ^= m_iTransferBytesIn.GetHashCode();
      h ^= m_iTransferBytesOut.GetHashCode();

      h ^= m_iClientFlags.GetHashCode();

      h ^= m_iClientPID.GetHashCode();
      h ^= (m_sClientProcessName ?? "").GetHashCode();

      return h;
    }
    /// <summary>
    /// Polynomial hash of the element hashes; a null sequence gives 0. For example, bytes
    /// {10,0,0,1} give ((10·31+0)·31+0)·31+1 = 297911, because a byte's hash is its value.
    /// </summary>
    private static int HashContents(System.Collections.IEnumerable a_)
    {
      int h = 0;
      if (a_ != null) foreach (object o in a_) h = h * 31 + o.GetHashCode();
      return h;
    }
    //----------------------------------------------------------------------------------------------
    public override byte[] GetBytes_ForIBE()
    {
      // Fields are packed into a 1024-byte scratch buffer first, because the final length is known
      // only once all of them have been appended.
      byte[] ab_out = new byte[1024]; 
      int ii_Ofs_b = 0;
      GetBytes(BitConverter.GetBytes(this.m_iID),ref ii_Ofs_b,ref ab_out);
      GetBytes(BitConverter.GetBytes(this.m_iPID),ref ii_Ofs_b,ref ab_out);
      GetBytes(MyHelper.GetBytesWithSize(this.m_abClient_IP),ref ii_Ofs_b,ref ab_out);
      GetBytes(MyHelper.GetBytesWithSize(this.m_sClient_Name),ref ii_Ofs_b,ref ab_out);
      GetBytes(MyHelper.GetBytesWithSize(this.m_sDatabase),ref ii_Ofs_b,ref ab_out);
      GetBytes(MyHelper.GetBytesWithSize(this.m_sDBUser),ref ii_Ofs_b,ref ab_out);
      GetBytes(MyHelper.GetBytesWithSize(this.m_sDBRole),ref ii_Ofs_b,ref ab_out);
      // The result is a 4-byte length followed by that many data bytes. For example, 60 data bytes
      // give a 64-byte array that starts with 60 in host byte order.
      int i_DataLength = ii_Ofs_b;
      int ii_SizeOfInt = Marshal.SizeOf(i_DataLength); // 4
      byte[] ab = new byte[i_DataLength+ii_SizeOfInt];
      int ii_Ofs = 0;
      GetBytes(System.BitConverter.GetBytes(i_DataLength),ref ii_Ofs,ref ab);
      Array.Copy(ab_out, 0, ab, ii_Ofs, i_DataLength);
      return ab;
    }
    /// <summary>
    /// Writes the TConnect fields in exactly the order SetBytes_Fill reads them. Adding, removing
    /// or reordering a field here breaks reading unless SetBytes_Fill changes at the same position.
    /// For any other type nothing is written and false is returned.
    /// </summary>
    public override bool GetBytes_Fill(int i_ObjectType, ref int i_Ofs)
    {
      if (i_ObjectType == (int)EInfoType.TConnect)
      {
        GetBytes(BitConverter.GetBytes(this.m_iID),ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_iPID),ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_iPrivilegedProcessorTimeProc),ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_iUserProcessorTimeProc),ref i_Ofs);
        GetBytes(MyHelper.GetBytesWithSize(this.m_abClient_IP),ref i_Ofs);
        GetBytes(MyHelper.GetBytesWithSize(this.m_aiPing),ref i_Ofs);
        GetBytes(MyHelper.GetBytesWithSize(this.m_sCustomName),ref i_Ofs);
        GetBytes(MyHelper.GetBytesWithSize(this.m_sClient_Name),ref i_Ofs);
        GetBytes(MyHelper.GetBytesWithSize(this.m_sSubnetName),ref i_Ofs);
        GetBytes(MyHelper.GetBytesWithSize(this.m_sClientVersion),ref i_Ofs);
        GetBytes(MyHelper.GetBytesWithSize(this.m_sDatabase),ref i_Ofs);
        GetBytes(MyHelper.GetBytesWithSize(this.m_sDBUser),ref i_Ofs);
        GetBytes(MyHelper.GetBytesWithSize(this.m_sDBRole),ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_iClientPID),ref i_Ofs);
        GetBytes(MyHelper.GetBytesWithSize(this.m_sClientProcessName),ref i_Ofs);
        // Statement state and connected flag come before the four start and activity timestamps,
        // which are stored as DateTime ticks.
        GetBytes(MyHelper.GetBytes(this.m_cStatementState),ref i_Ofs);
        GetBytes(MyHelper.GetBytes(this.m_bConnected),ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_dtStart.Ticks), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_dtLatestRetaining.Ticks), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_dtLastActivityIn.Ticks), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_dtLastActivityOut.Ticks), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_iPriority), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_uiFBProtocolVersion), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_iTransactionCount), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_iAttachment), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_iResult),ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_iWaitClock),ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_iTransferBytesIn),ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_iTransferBytesOut),ref i_Ofs);
        // CPU, prepare and execute times are written as TimeSpan ticks and read back by
        // GetBytes_TimeSpan.
        GetBytes(BitConverter.GetBytes(this.m_tsCPUTime_Privileged.Ticks), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_tsCPUTime_User.Ticks), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_tsPrepareTime.Ticks), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_tsExecuteTime.Ticks), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(this.m_iClientFlags),ref i_Ofs);

        return true;
      } //  if (i_ObjectType == (int)EInfoType.TConnect)
      return false;
    } //  public override bool GetBytes_Fill(int i_ObjectType, ref int i_Ofs)
    /// <summary>
    /// Reads the layout written by GetBytes_Fill and advances i_Ofs past each field. Arrays are
    /// assigned directly here rather than through the copying setters. For any other type nothing
    /// is read and i_Ofs does not move.
    /// </summary>
    public override void SetBytes_Fill(int i_ObjectType, byte[] ab_, ref int i_Ofs)
    {
      if (i_ObjectType == (int)EInfoType.TConnect)
      {
        this.m_iID = MyHelper.GetBytes_Int64(ab_,ref i_Ofs);
        this.m_iPID = MyHelper.GetBytes_Int32(ab_,ref i_Ofs);
        this.m_iPrivilegedProcessorTimeProc = MyHelper.GetBytes_Int32(ab_,ref i_Ofs);
        this.m_iUserProcessorTimeProc = MyHelper.GetBytes_Int32(ab_,ref i_Ofs);
        this.m_abClient_IP = MyHelper.GetBytes_Bytes(ab_,ref i_Ofs);
        this.m_aiPing = MyHelper.GetBytes_AInt32(ab_,ref i_Ofs);
        this.m_sCustomName = MyHelper.GetBytes_String(ab_,ref i_Ofs);
        this.m_sClient_Name = MyHelper.GetBytes_String(ab_,ref i_Ofs);
        this.m_sSubnetName = MyHelper.GetBytes_String(ab_,ref i_Ofs);
        this.m_sClientVersion = MyHelper.GetBytes_String(ab_,ref i_Ofs);
        this.m_sDatabase = MyHelper.GetBytes_String(ab_,ref i_Ofs);
        this.m_sDBUser = MyHelper.GetBytes_String(ab_,ref i_Ofs);
        this.m_sDBRole = MyHelper.GetBytes_String(ab_,ref i_Ofs);
        this.m_iClientPID = MyHelper.GetBytes_Int32(ab_,ref i_Ofs);
        this.m_sClientProcessName = MyHelper.GetBytes_String(ab_,ref i_Ofs);
        this.m_cStatementState = MyHelper.GetBytes_Char(ab_,ref i_Ofs);
        this.m_bConnected = MyHelper.GetBytes_Byte(ab_,ref i_Ofs);
        this.m_dtStart = MyHelper.GetBytes_DateTime(ab_,ref i_Ofs);
        this.m_dtLatestRetaining = MyHelper.GetBytes_DateTime(ab_, ref i_Ofs);
        this.m_dtLastActivityIn = MyHelper.GetBytes_DateTime(ab_, ref i_Ofs);
        this.m_dtLastActivityOut = MyHelper.GetBytes_DateTime(ab_, ref i_Ofs);
        this.m_iPriority = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
        this.m_uiFBProtocolVersion = MyHelper.GetBytes_UInt32(ab_, ref i_Ofs);
        this.m_iTransactionCount = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
        this.m_iAttachment = MyHelper.GetBytes_Int32(ab_,ref i_Ofs);
        this.m_iResult = MyHelper.GetBytes_Int32(ab_,ref i_Ofs);
        this.m_iWaitClock = MyHelper.GetBytes_Int32(ab_,ref i_Ofs);
        this.m_iTransferBytesIn = MyHelper.GetBytes_Int64(ab_,ref i_Ofs);
        this.m_iTransferBytesOut = MyHelper.GetBytes_Int64(ab_,ref i_Ofs);


        // Values written as ticks are rebuilt in the same order: privileged, user, prepare,
        // execute.
        this.m_tsCPUTime_Privileged = MyHelper.GetBytes_TimeSpan(ab_, ref i_Ofs);
        this.m_tsCPUTime_User = MyHelper.GetBytes_TimeSpan(ab_, ref i_Ofs);
        this.m_tsPrepareTime = MyHelper.GetBytes_TimeSpan(ab_, ref i_Ofs);
        this.m_tsExecuteTime = MyHelper.GetBytes_TimeSpan(ab_, ref i_Ofs);
        this.m_iClientFlags = MyHelper.GetBytes_Int64(ab_,ref i_Ofs);
      } //  if (i_ObjectType == (int)EInfoType.TConnect)
    } //  public override void SetBytes_Fill(int i_ObjectType, byte[] ab_, ref int i_Ofs)
    public int[] aiPing
    {
      get { return m_aiPing; }
      // Same copy-on-assign rule as abClient_IP: null clears, and the buffer is reused when the
      // length matches.
      set { 
        if ( value == null ) { m_aiPing = null; return; }
        if ( m_aiPing == null || m_aiPing.Length != value.Length ) { m_aiPing = new int[value.Length]; }
        Array.Copy(value,m_aiPing,value.Length);
      }
    }
    /// <summary>
    /// Sums only the non-negative samples but divides by the full sample count, using integer
    /// division. Examples: {4,-1,2} gives 6/3 = 2, shown as "2 ms". {1,0} averages to 0 with a
    /// valid sample, shown as "&lt;1 ms". {-1,-1} has no valid sample, shown as "*".
    /// </summary>
    public string sPing
    {
      get {
        if ( m_aiPing == null ) return "";
        if ( m_aiPing.Length == 0 ) return "";
        int i = 0;
        bool b = false;
        foreach ( int i1 in m_aiPing ) if ( i1 >= 0 ) { i+= i1; b = true; }
        int i_Average = i / m_aiPing.Length;
        return i_Average == 0 ? (b ? "<1 ms" : "*") : i_Average.ToString() + " ms";
      }
    }
    public string sSubnetName
    {
      get { return m_sSubnetName; }
      set { m_sSubnetName = value; }
    }
    public string sClientVersion
    {
      get { return m_sClientVersion; }
      set { m_sClientVersion = value; }
    }

    public string sDatabase
    {
      get { return m_sDatabase; }
      set { m_sDatabase = value; }
    }
    public string sDBUser
    {
      get { return m_sDBUser; }
      set { m_sDBUser = value; }
    }
    public string sDBRole
    {
      get { return m_sDBRole; }
      set { m_sDBRole = value; }
    }
    public int iClientPID
    {
      get { return m_iClientPID; }
      set { m_iClientPID = value;}
    }
    public string sClientProcessName
    {
      get { return m_sClientProcessName; }
      set { m_sClientProcessName = value; }
    }
    /// <summary>
    /// Maps the five classes to 6, 8, 10, 12 and 14. Any other value, such as RealTime, falls back
    /// to 10.
    /// </summary>
    public static int GetPriority(ProcessPriorityClass _PriorityClass)  
    {
      switch (_PriorityClass)
      {
        case ProcessPriorityClass.Idle:
          return 6;
        case  ProcessPriorityClass.BelowNormal:
          return 8;
        case  ProcessPriorityClass.Normal: 
          return 10;
        case ProcessPriorityClass.AboveNormal:
          return 12;
        case ProcessPriorityClass.High:
          return 14;

        default:
          return 10;
      }
    }
    public int SetPriorityClass(ProcessPriorityClass _PriorityClass) 
    {
      this.m_iPriority = GetPriority(_PriorityClass);
      return this.m_iPriority;
    }
    /// <summary>
    /// Inverse of GetPriority; a number off the scale, such as 7, reads as Normal.
    /// </summary>
    public ProcessPriorityClass PriorityClass
    {
      get
      {
        switch (m_iPriority)
        {
          case 6:
            return ProcessPriorityClass.Idle;
          case 8:
            return ProcessPriorityClass.BelowNormal;
          case 10:
            return ProcessPriorityClass.Normal;
          case 12:
            return ProcessPriorityClass.AboveNormal;
          case 14:
            return ProcessPriorityClass.High;

          default:
            return ProcessPriorityClass.Normal;
        }
      }
    }
    /// <summary>
    /// Static form of PriorityClass for any priority number, with the same Normal fallback.
    /// </summary>
    public static ProcessPriorityClass GetPriorityClass(int i_Priority) 
    {
      switch (i_Priority)
      {
        case 6:
          return ProcessPriorityClass.Idle;
        case 8:
          return ProcessPriorityClass.BelowNormal;
        case 10:
          return ProcessPriorityClass.Normal;
        case 12:
          return ProcessPriorityClass.AboveNormal;
        case 14:
          return ProcessPriorityClass.High;

        default:
          return ProcessPriorityClass.Normal;
      }
    }
    /// <summary>
    /// Passing an int selects the GetPriority overload that returns a display label.
    /// </summary>
    public string sPriorityClass
    {
      get { return GetPriority(this.m_iPriority);}
    }
    /// <summary>
    /// Idle's 6 is labelled "Low". Numbers off the scale give "".
    /// </summary>
    public static string GetPriority(int i_Priority)  
    {
      switch (i_Priority)
      {
        case 6:
          return "Low";
        case  8:
          return "Below Normal";
        case  10: 
          return "Normal";
        case 12:
          return "Above Normal";
        case 14:
          return "High";
      }
      return "";
    }
    public int iPriority
    {
      get { return this.m_iPriority; }
      set { this.m_iPriority = value;}
    }
    public uint uiFBProtocolVersion
    {
      get { return this.m_uiFBProtocolVersion; }
      set { this.m_uiFBProtocolVersion = value;}
    }
    /// <summary>
    /// Returns "" for 0. Otherwise the prefix comes from the flag bits, with 0x8000 checked first,
    /// followed by the low 15 bits. For example, 0x800D gives "FB 13", 0x1000C gives "Ya 12", and
    /// 0x0005 gives "5".
    /// </summary>
    public string sFBProtocolVersion
    {
      get 
      {
        if (this.m_uiFBProtocolVersion == 0)
          return "";

        string s;
        if ((this.m_uiFBProtocolVersion & 0x8000) != 0)
          s =  "FB ";
        else
        if ((this.m_uiFBProtocolVersion & 0x10000) != 0)
          s = "Ya ";
        else
          s =  "";

        s += (this.m_uiFBProtocolVersion & 0x7FFF).ToString();
        return s;
      }
    }
    public int iTransactionCount
    {
      get { return this.m_iTransactionCount; }
      set { this.m_iTransactionCount = value;}
    }
    /// <summary>
    /// Builds a script-style connect line. For server "host1", database "/data/a.fdb" and user
    /// "u1", the result is CONNECT 'host1:/data/a.fdb' USER 'u1';.
    /// </summary>
    public string GetLogFileConnectString(string s_Server)
    {
      string s = "CONNECT '" + s_Server + ":" + this.m_sDatabase + "' USER '" + this.m_sDBUser + "';";
      return s;
    }
    /// <summary>
    /// The server argument is not used; the disconnect line is the same for every connection.
    /// </summary>
    public string GetLogFileDisconnectString(string s_Server)
    {
      return "EXIT;";
    }
    /// <summary>
    /// Each line starts with CRLF and two spaces. IP and name are always listed. Tag, subnet,
    /// database, user and role appear only when they are non-empty. The process line appears when a
    /// PID above 0 or a process name is known.
    /// </summary>
    public override string GetInfoString()
    {
      string s = "";
      s += "\r\n  Client IP      = " + sClient_IP;
      s += "\r\n  Client Name    = " + sClient_Name;
      String s1 = this.sCustomName;
      if (s1!=null && s1.Length > 0) 
      {
        s += "\r\n  Tag            = " + s1;
      }
      s1 = this.sSubnetName;
      if (s1!=null && s1.Length>0) 
      {
        s += "\r\n  Subnet Name    = " + s1;
      }
      if (this.iClientPID > 0 || this.sClientProcessName.Length > 0)
      {
        s += "\r\n  Client Process (by fbclient) = " + this.sClientProcessName + " [" + this.iClientPID.ToString() + "]";
      }
      s1 = this.sDatabase;
      if (s1!=null && s1.Length>0) s += "\r\n  Database       = " + s1;
      s1 = this.sDBUser;
      if (s1!=null && s1.Length>0) s += "\r\n  User           = " + s1;
      s1 = this.sDBRole;
      if (s1!=null && s1.Length>0) s += "\r\n  Role           = " + s1;
    return s;
    } //    public string GetInfoString()
  }; // public class YaClientData_Con : YaClientData { 
}
