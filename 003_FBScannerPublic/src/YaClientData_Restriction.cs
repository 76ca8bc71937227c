/*
 * Holds one client restriction record with type tag 15: a database user, CPU and connection
 * limits, default-access and case-sensitivity flags, and three ordered rule lists for database
 * names, IP ranges and client process names. The record travels as XML through the serializer
 * attributes and as a flat byte stream through GetBytes_Fill and SetBytes_Fill, which must write
 * and read the same fields in the same order. CopyFrom and the list setters copy each rule entry
 * instead of sharing it. The Check methods answer access questions. For databases and process
 * names, the first matching rule decides and the default flag applies when none matches. An IP is
 * allowed when the range list is empty or any range contains it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace FBScannerPublic
{
  /// <summary>
  /// The stored XML names come from the XmlType and XmlElement attributes, so renaming a C# member
  /// keeps the format but editing an attribute string changes it.
  /// </summary>
  [XmlType("Client")]
  public class YaClientData_Restriction : YaClientDataObj
  {
    /// <summary>
    /// One database rule: a name plus an allow or deny flag, looked up by CheckDatabase in list
    /// order.
    /// </summary>
    public class DatabaseAccess
    {
      /// <summary>
      /// XmlIgnore keeps this out of XML and GetBytes_Fill never writes it, so entries rebuilt from
      /// either form hold 0 here, yet Equals still compares it.
      /// </summary>
      [XmlIgnore]
      public Int64 m_iID;
      [XmlElement("Database", typeof(string))]
      public string m_sDatabase = "";
      [XmlElement("Access", typeof(Boolean))]
      public bool m_bAccess;

      public DatabaseAccess()
      {
      }

      /// <summary>
      /// Used wherever a rule enters an owner's list, so the list holds its own instance and not
      /// the caller's.
      /// </summary>
      public DatabaseAccess(DatabaseAccess o_)
      {
        m_iID = o_.m_iID;
        m_sDatabase = o_.m_sDatabase;
        m_bAccess = o_.m_bAccess;
      }

      /// <summary>
      /// Names compare ordinally and with case here, whatever the owner's bDatabaseCaseSensitivity
      /// says.
      /// </summary>
      public override bool Equals(object obj_)
      {
        if (Object.ReferenceEquals(this, null))
        {
          if (Object.ReferenceEquals(obj_, null))
          {
            return true;
          }
          else
          {
            return false;
          }
        }
        if (Object.ReferenceEquals(obj_, null))
        {
          return false;
        }
        if (obj_.GetType() != GetType())
        {
          return false;
        }
        // The cast assumes the type check above already rejected objects of another type.
        DatabaseAccess o = (DatabaseAccess)obj_;
        if (m_iID != o.m_iID)
        {
          return false;
        }
        if (m_bAccess != o.m_bAccess)
        {
          return false;
        }
        if (m_sDatabase != o.m_sDatabase)
        {
          return false;
        }
        return true;
      }

      public override int GetHashCode()
      {
        // Throws if m_sDatabase has been set to null; it starts as an empty string.
        return m_iID.GetHashCode() ^ m_sDatabase.GetHashCode() ^ m_bAccess.GetHashCode();
      }
    }

    /// <summary>
    /// One inclusive address range kept as start and end text, with the parsed bytes cached on
    /// first use.
    /// </summary>
    public class IPAccess
    {
      [XmlIgnore]
      public Int64 m_iID;
      /// <summary>
      /// Parsed caches; null means not parsed yet, and a null parse result is not cached, so it is
      /// retried on every read.
      /// </summary>
      private byte[] m_abIPStart;
      private byte[] m_abIPEnd;

      public IPAccess()
      {
      }

      /// <summary>
      /// Copies the ID and text only; the caches stay null and the copy parses its own bytes when
      /// first checked.
      /// </summary>
      public IPAccess(IPAccess o_)
      {
        m_iID = o_.m_iID;
        m_sIPStart = o_.m_sIPStart;
        m_sIPEnd = o_.m_sIPEnd;
      }

      private string m_sIPStart = "";
      [XmlElement("IPStart", typeof(string))]
      public string sIPStart
      {
        get
        {
          return m_sIPStart;
        }
        set
        {
          m_sIPStart = value;
          // Dropping the cache keeps abIPStart in step with the text; otherwise a changed start
          // would still be tested against the old bytes.
          m_abIPStart = null;
        }
      }
      private string m_sIPEnd = "";
      [XmlElement("IPEnd", typeof(string))]
      public string sIPEnd
      {
        get
        {
          return m_sIPEnd;
        }
        set
        {
          m_sIPEnd = value;
          // Same reason as for the start: the end bytes are parsed again from the new text on next
          // read.
          m_abIPEnd = null;
        }
      }

      /// <summary>
      /// Compares the text, not the parsed bytes, plus the ID.
      /// </summary>
      public override bool Equals(object obj_)
      {
        if (Object.ReferenceEquals(this, null))
        {
          if (Object.ReferenceEquals(obj_, null))
          {
            return true;
          }
          else
          {
            return false;
          }
        }
        if (Object.ReferenceEquals(obj_, null))
        {
          return false;
        }
        if (obj_.GetType() != GetType())
        {
          return false;
        }
        IPAccess o = (IPAccess)obj_;
        if (m_iID != o.m_iID)
        {
          return false;
        }
        if (m_sIPStart != o.m_sIPStart)
        {
          return false;
        }
        if (m_sIPEnd != o.m_sIPEnd)
        {
          return false;
        }
        return true;
      }

      public override int GetHashCode()
      {
        return m_iID.GetHashCode() ^ m_sIPStart.GetHashCode() ^ m_sIPEnd.GetHashCode();
      }

      /// <summary>
      /// Parses m_sIPStart through MyHelper.String2IP on first read and keeps the result until the
      /// setter clears it.
      /// </summary>
      [XmlIgnore]
      public byte[] abIPStart
      {
        get
        {
          if (m_abIPStart == null)
          {
            m_abIPStart = MyHelper.String2IP(m_sIPStart);
          }
          return m_abIPStart;
        }
      }

      [XmlIgnore]
      public byte[] abIPEnd
      {
        get
        {
          if (m_abIPEnd == null)
          {
            m_abIPEnd = MyHelper.String2IP(m_sIPEnd);
          }
          return m_abIPEnd;
        }
      }

      public bool Check(byte[] ab_IP)
      {
        byte[] aa = abIPStart;
        // A bound that parses to null makes this rule match nothing.
        if (aa == null)
        {
          return false;
        }
        byte[] ab = abIPEnd;
        if (ab == null)
        {
          return false;
        }
        // Only the common prefix of the three arrays is compared; a 4-byte address against 16-byte
        // bounds checks just the first 4 bytes.
        int i_Len = ab_IP.Length;
        if (i_Len > aa.Length)
        {
          i_Len = aa.Length;
        }
        if (i_Len > ab.Length)
        {
          i_Len = ab.Length;
        }
        // Once a byte is strictly above the start, later bytes no longer need to stay above it;
        // bBelowEnd does the same for the end.
        bool bAboveStart = false;
        bool bBelowEnd = false;
        for (int i = 0; i < i_Len; i++)
        {
          // While still level with the start, a smaller byte rejects and a larger one frees the
          // address from the start bound.
          if (!bAboveStart)
          {
            if (aa[i] > ab_IP[i])
            {
              return false;
            }
            if (aa[i] < ab_IP[i])
            {
              bAboveStart = true;
            }
          }
          // While still level with the end, a larger byte rejects and a smaller one frees the
          // address from the end bound.
          if (!bBelowEnd)
          {
            if (ab[i] < ab_IP[i])
            {
              return false;
            }
            if (ab[i] > ab_IP[i])
            {
              bBelowEnd = true;
            }
          }
        }
        // Reaching here means no bound was crossed, so an address equal to the start or the end is
        // accepted.
        return true;
      }
    }

    /// <summary>
    /// One process-name rule, used by CheckClientProcessName; it has the same shape and ID handling
    /// as DatabaseAccess.
    /// </summary>
    public class ClientProcessNameAccess
    {
      [XmlIgnore]
      public Int64 m_iID;
      [XmlElement("ClientProcessName", typeof(string))]
      public string m_sClientProcessName = "";
      [XmlElement("Access", typeof(Boolean))]
      public bool m_bAccess;

      public ClientProcessNameAccess()
      {
      }

      public ClientProcessNameAccess(ClientProcessNameAccess o_)
      {
        m_iID = o_.m_iID;
        m_sClientProcessName = o_.m_sClientProcessName;
        m_bAccess = o_.m_bAccess;
      }

      /// <summary>
      /// Like DatabaseAccess.Equals, names compare with case regardless of the owner's
      /// case-sensitivity flag.
      /// </summary>
      public override bool Equals(object obj_)
      {
        if (Object.ReferenceEquals(this, null))
        {
          if (Object.ReferenceEquals(obj_, null))
          {
            return true;
          }
          else
          {
            return false;
          }
        }
        if (Object.ReferenceEquals(obj_, null))
        {
          return false;
        }
        if (obj_.GetType() != GetType())
        {
          return false;
        }
        ClientProcessNameAccess o = (ClientProcessNameAccess)obj_;
        if (m_iID != o.m_iID)
        {
          return false;
        }
        if (m_bAccess != o.m_bAccess)
        {
          return false;
        }
        if (m_sClientProcessName != o.m_sClientProcessName)
        {
          return false;
        }
        return true;
      }

      public override int GetHashCode()
      {
        return m_iID.GetHashCode() ^ m_sClientProcessName.GetHashCode() ^ m_bAccess.GetHashCode();
      }
    }

    /// <summary>
    /// Both limits start at 0. Here they are only stored, copied, compared and serialized; no check
    /// in this class reads them.
    /// </summary>
    protected int m_iMaxCPUUsage;
    protected int m_iMaxConnections;
    /// <summary>
    /// 15 is the type tag that CopyFrom, GetBytes_Fill and SetBytes_Fill test before touching
    /// restriction fields.
    /// </summary>
    public YaClientData_Restriction( Int64 i_ID ) : base( i_ID, 15 )
    {
    }
    public YaClientData_Restriction() : base( 0, 15 )
    {
    }
    /// <summary>
    /// The body only sets the type tag to 15 after base construction; it copies no restriction
    /// fields itself.
    /// </summary>
    public YaClientData_Restriction( YaClientData_Restriction o_ ) : base( o_ )
    {
      m_iObjectType = 15;
    }
    /// <summary>
    /// Assigns through the properties, so the list setters clear this object's lists and add copies
    /// of each source rule. The ID and other base fields are not touched here.
    /// </summary>
    public virtual void CopyFrom( YaClientData_Restriction o_ )
    {
      sDBUser = o_.m_sDBUser;
      iMaxConnections = o_.m_iMaxConnections;
      iMaxCPUUsage = o_.m_iMaxCPUUsage;
      bDatabaseAccessDefault = o_.m_bDatabaseAccessDefault;
      bDatabaseCaseSensitivity = o_.m_bDatabaseCaseSensitivity;
      bClientProcessNameAccessDefault = o_.m_bClientProcessNameAccessDefault;
      bClientProcessNameAccessCaseSensitivity = o_.m_bClientProcessNameAccessCaseSensitivity;
      loDatabaseAccess = o_.m_loDatabaseAccess;
      loClientProcessNameAccess = o_.m_loClientProcessNameAccess;
      loIPAccess = o_.m_loIPAccess;
    }

    /// <summary>
    /// The base part is copied first. Restriction fields follow only when the source carries tag
    /// 15; for any other tag they keep their current values.
    /// </summary>
    public override void CopyFrom(YaClientDataObj o_)
    {
      base.CopyFrom(o_);
      switch (o_.iObjectType)
      {
        case 15:
          CopyFrom((YaClientData_Restriction)o_);
          return;
      }
    }
    /// <summary>
    /// Same copy as MakeCopy(), with iAction set to the given value.
    /// </summary>
    public override YaClientDataObj MakeCopy(int i_Action)
    {
      YaClientData_Restriction o = new YaClientData_Restriction(this);
      o.iAction = i_Action;
      return o;
    }
    public override YaClientDataObj MakeCopy()
    {
      return new YaClientData_Restriction(this);
    }

    /// <summary>
    /// Lists compare element by element in order, so the same rules in a different order make the
    /// records unequal.
    /// </summary>
    public override bool Equals(object obj_)
    {
      if (Object.ReferenceEquals(this, null))
      {
        if (Object.ReferenceEquals(obj_, null))
        {
          return true;
        }
        else
        {
          return false;
        }
      }
      if (Object.ReferenceEquals(obj_, null))
      {
        return false;
      }
      // The base class has no Equals of its own (Object's compares references), so
      // the base step checks the type alone.
      if (obj_.GetType() != GetType())
      {
        return false;
      }
      YaClientData_Restriction o = (YaClientData_Restriction)obj_;
      if (sDBUser != o.sDBUser)
      {
        return false;
      }
      if (iMaxCPUUsage != o.iMaxCPUUsage)
      {
        return false;
      }
      if (iMaxConnections != o.iMaxConnections)
      {
        return false;
      }
      if (bDatabaseAccessDefault != o.bDatabaseAccessDefault)
      {
        return false;
      }
      if (bClientProcessNameAccessDefault != o.bClientProcessNameAccessDefault)
      {
        return false;
      }
      if (bClientProcessNameAccessCaseSensitivity != o.bClientProcessNameAccessCaseSensitivity)
      {
        return false;
      }
      // Counts are compared first so the index loops below stay in range on both lists.
      if (loDatabaseAccess.Count != o.loDatabaseAccess.Count)
      {
        return false;
      }
      for (int i = 0; i < m_loDatabaseAccess.Count; i++)
      {
        if (!m_loDatabaseAccess[i].Equals(o.loDatabaseAccess[i]))
        {
          return false;
        }
      }
      if(loIPAccess.Count != o.loIPAccess.Count)
      {
        return false;
      }
      for (int i = 0; i < m_loIPAccess.Count; i++)
      {
        if (!m_loIPAccess[i].Equals(o.loIPAccess[i]))
        {
          return false;
        }
      }
      if (loClientProcessNameAccess.Count != o.loClientProcessNameAccess.Count)
      {
        return false;
      }
      for (int i = 0; i < loClientProcessNameAccess.Count; i++)
      {
        if (!loClientProcessNameAccess[i].Equals(o.loClientProcessNameAccess[i]))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Null is handled here so that comparing against null never calls Equals on a null reference:
    /// two nulls are equal, one null is unequal.
    /// </summary>
    public static bool operator ==(YaClientData_Restriction left, YaClientData_Restriction right)
    {
      if (Object.ReferenceEquals(right, null))
      {
        if (Object.ReferenceEquals(left, null))
        {
          return true;
        }
        else
        {
          return false;
        }
      }
      if (Object.ReferenceEquals(left, null))
      {
        return false;
      }
      return left.Equals(right);
    }

    /// <summary>
    /// Mirrors operator == with the results inverted.
    /// </summary>
    public static bool operator !=(YaClientData_Restriction left, YaClientData_Restriction right)
    {
      if (Object.ReferenceEquals(right, null))
      {
        if (Object.ReferenceEquals(left, null))
        {
          return false;
        }
        else
        {
          return true;
        }
      }
      if (Object.ReferenceEquals(left, null))
      {
        return true;
      }
      return !left.Equals(right);
    }

    public override int GetHashCode()
    {
      // Throws if m_sDBUser has been set to null through sDBUser.
      return base.GetHashCode() ^ m_sDBUser.GetHashCode();
    }

    /// <summary>
    /// For tag 15 it writes, in this order: Int64 ID, sized user string, Int32 CPU limit, Int32
    /// connection limit, four one-byte flags, then each list as an Int32 count followed by its
    /// entries. Nested rule IDs are not written. For any other tag it writes nothing and returns
    /// false.
    /// </summary>
    public override bool GetBytes_Fill(int i_ObjectType, ref int i_Ofs)
    {
      if (i_ObjectType == 15)
      {
        GetBytes(BitConverter.GetBytes(m_iID), ref i_Ofs);
        GetBytes(MyHelper.GetBytesWithSize(m_sDBUser), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(m_iMaxCPUUsage), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(m_iMaxConnections), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(m_bDatabaseAccessDefault), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(m_bDatabaseCaseSensitivity), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(m_bClientProcessNameAccessDefault), ref i_Ofs);
        GetBytes(BitConverter.GetBytes(m_bClientProcessNameAccessCaseSensitivity), ref i_Ofs);
        // The count goes first so SetBytes_Fill knows how many database entries follow.
        GetBytes(BitConverter.GetBytes(m_loDatabaseAccess.Count), ref i_Ofs);
        foreach (DatabaseAccess i in m_loDatabaseAccess)
        {
          GetBytes(MyHelper.GetBytesWithSize(i.m_sDatabase), ref i_Ofs);
          GetBytes(BitConverter.GetBytes(i.m_bAccess), ref i_Ofs);
        }
        GetBytes(BitConverter.GetBytes(m_loIPAccess.Count), ref i_Ofs);
        foreach (IPAccess i in m_loIPAccess)
        {
          // An IP entry is two sized strings, the raw text rather than the parsed bytes.
          GetBytes(MyHelper.GetBytesWithSize(i.sIPStart), ref i_Ofs);
          GetBytes(MyHelper.GetBytesWithSize(i.sIPEnd), ref i_Ofs);
        }
        GetBytes(BitConverter.GetBytes(m_loClientProcessNameAccess.Count), ref i_Ofs);
        foreach (ClientProcessNameAccess i in m_loClientProcessNameAccess)
        {
          GetBytes(MyHelper.GetBytesWithSize(i.m_sClientProcessName), ref i_Ofs);
          GetBytes(BitConverter.GetBytes(i.m_bAccess), ref i_Ofs);
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Reads the exact layout GetBytes_Fill writes; changing the order on either side alone shifts
    /// every later field. It does nothing for tags other than 15.
    /// </summary>
    public override void SetBytes_Fill(int i_ObjectType, byte[] ab_, ref int i_Ofs)
    {
      if (i_ObjectType == 15)
      {
        m_iID = MyHelper.GetBytes_Int64(ab_, ref i_Ofs);
        m_sDBUser = MyHelper.GetBytes_String(ab_, ref i_Ofs);
        m_iMaxCPUUsage = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
        m_iMaxConnections = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
        m_bDatabaseAccessDefault = MyHelper.GetBytes_Boolean(ab_, ref i_Ofs);
        m_bDatabaseCaseSensitivity = MyHelper.GetBytes_Boolean(ab_, ref i_Ofs);
        m_bClientProcessNameAccessDefault = MyHelper.GetBytes_Boolean(ab_, ref i_Ofs);
        m_bClientProcessNameAccessCaseSensitivity = MyHelper.GetBytes_Boolean(ab_, ref i_Ofs);
        int i_Count;
        {
          // One scratch object is refilled per entry and a copy is added; adding the scratch
          // itself would leave every list slot pointing at one instance holding the last values.
          DatabaseAccess o = new DatabaseAccess();
          i_Count = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
          // Clearing first makes a repeated read replace the rules instead of appending. A count
          // of 0 or less leaves the list empty.
          m_loDatabaseAccess.Clear();
          for (int i = 0; i < i_Count; i++)
          {
            o.m_sDatabase = MyHelper.GetBytes_String(ab_, ref i_Ofs);
            o.m_bAccess = MyHelper.GetBytes_Boolean(ab_, ref i_Ofs);
            m_loDatabaseAccess.Add(new DatabaseAccess(o));
          }
        }
        {
          IPAccess o = new IPAccess();
          i_Count = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
          m_loIPAccess.Clear();
          for (int i = 0; i < i_Count; i++)
          {
            // Setting through the properties also drops any cached bytes on the scratch object.
            o.sIPStart = MyHelper.GetBytes_String(ab_, ref i_Ofs);
            o.sIPEnd = MyHelper.GetBytes_String(ab_, ref i_Ofs);
            m_loIPAccess.Add(new IPAccess(o));
          }
        }
        {
          ClientProcessNameAccess o = new ClientProcessNameAccess();
          i_Count = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
          m_loClientProcessNameAccess.Clear();
          for (int i = 0; i < i_Count; i++)
          {
            o.m_sClientProcessName = MyHelper.GetBytes_String(ab_, ref i_Ofs);
            o.m_bAccess = MyHelper.GetBytes_Boolean(ab_, ref i_Ofs);
            m_loClientProcessNameAccess.Add(new ClientProcessNameAccess(o));
          }
        }
      }
    }

    /// <summary>
    /// The user string is part of equality and of the hash.
    /// </summary>
    [XmlElement("User", typeof(string))]
    public string sDBUser
    {
      get
      {
        return m_sDBUser;
      }
      set
      {
        m_sDBUser = value;
      }
    }
    [XmlElement("MaxCPUUsage", typeof(int))]
    public int iMaxCPUUsage
    {
      get
      {
        return m_iMaxCPUUsage;
      }
      set
      {
        m_iMaxCPUUsage = value;
      }
    }
    [XmlElement("MaxConnections", typeof(int))]
    public int iMaxConnections
    {
      get
      {
        return m_iMaxConnections;
      }
      set
      {
        m_iMaxConnections = value;
      }
    }
    [XmlElement("DatabaseAccessDefault", typeof(bool))]
    public bool bDatabaseAccessDefault
    {
      get
      {
        return m_bDatabaseAccessDefault;
      }
      set
      {
        m_bDatabaseAccessDefault = value;
      }
    }
    [XmlElement("ClientProcessNameAccessDefault", typeof(bool))]
    public bool bClientProcessNameAccessDefault
    {
      get
      {
        return m_bClientProcessNameAccessDefault;
      }
      set
      {
        m_bClientProcessNameAccessDefault = value;
      }
    }
    [XmlElement("DatabaseCaseSensitivity", typeof(bool))]
    public bool bDatabaseCaseSensitivity
    {
      get
      {
        return m_bDatabaseCaseSensitivity;
      }
      set
      {
        m_bDatabaseCaseSensitivity = value;
      }
    }
    [XmlElement("ClientProcessNameAccessCaseSensitivity", typeof(bool))]
    public bool bClientProcessNameAccessCaseSensitivity
    {
      get
      {
        return m_bClientProcessNameAccessCaseSensitivity;
      }
      set
      {
        m_bClientProcessNameAccessCaseSensitivity = value;
      }
    }

    /// <summary>
    /// The getter returns the live list, so changes to it alter this record. The setter replaces
    /// the contents with copies of the given rules, and null just empties it.
    /// </summary>
    [XmlElement("DatabaseAccessList", typeof(List<DatabaseAccess>))]
    public List<DatabaseAccess> loDatabaseAccess
    {
      get
      {
        return m_loDatabaseAccess;
      }
      set
      {
        // Clearing comes before copying, so the old rules never mix with the new ones.
        m_loDatabaseAccess.Clear();
        if (value != null)
        {
          foreach (DatabaseAccess i in value)
          {
            m_loDatabaseAccess.Add(new DatabaseAccess(i));
          }
        }
      }
    }
    [XmlElement("IPAccessList", typeof(List<IPAccess>))]
    public List<IPAccess> loIPAccess
    {
      get
      {
        return m_loIPAccess;
      }
      set
      {
        m_loIPAccess.Clear();
        if (value != null)
        {
          foreach (IPAccess i in value)
          {
            m_loIPAccess.Add(new IPAccess(i));
          }
        }
      }
    }
    [XmlElement("ClientProcessNameAccessList", typeof(List<ClientProcessNameAccess>))]
    public List<ClientProcessNameAccess> loClientProcessNameAccess
    {
      get
      {
        return m_loClientProcessNameAccess;
      }
      set
      {
        m_loClientProcessNameAccess.Clear();
        if (value != null)
        {
          foreach (ClientProcessNameAccess i in value)
          {
            m_loClientProcessNameAccess.Add(new ClientProcessNameAccess(i));
          }
        }
      }
    }

    /// <summary>
    /// Returns the flag of the first rule whose name matches, else bDatabaseAccessDefault. Example:
    /// case-insensitive with rules [("SALES", deny)]: "sales" becomes "SALES", matches, and returns
    /// false, while "hr" matches nothing and returns the default.
    /// </summary>
    public bool CheckDatabase(string s_Database)
    {
      // The input is uppercased once, and each rule name is uppercased at comparison time; ToUpper
      // follows the current culture.
      String sDatabase = bDatabaseCaseSensitivity ? s_Database : s_Database.ToUpper();
      for (int i = 0; i < m_loDatabaseAccess.Count; i++)
      {
        DatabaseAccess o = m_loDatabaseAccess[i];
        if (bDatabaseCaseSensitivity)
        {
          if (o.m_sDatabase == sDatabase)
          {
            return o.m_bAccess;
          }
        }
        else
        {
          if (o.m_sDatabase.ToUpper() == sDatabase)
          {
            return o.m_bAccess;
          }
        }
      }
      // With an empty list, every database gets the default.
      return bDatabaseAccessDefault;
    }

    /// <summary>
    /// Unlike the name checks there is no default flag here: an empty list allows every address,
    /// and a non-empty list allows only addresses inside some range.
    /// </summary>
    public bool CheckIP(byte[] ab_IP)
    {
      if (m_loIPAccess.Count == 0)
      {
        return true;
      }
      for (int i = 0; i < m_loIPAccess.Count; i++)
      {
        IPAccess o = m_loIPAccess[i];
        if (o.Check(ab_IP))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Same first-match rule as CheckDatabase, using the process-name list, its case flag and its
    /// default.
    /// </summary>
    public bool CheckClientProcessName(string s_ClientProcessName)
    {
      String sClientProcessName = bClientProcessNameAccessCaseSensitivity ? s_ClientProcessName : s_ClientProcessName.ToUpper();
      for (int i = 0; i < m_loClientProcessNameAccess.Count; i++)
      {
        ClientProcessNameAccess o = m_loClientProcessNameAccess[i];
        if (bClientProcessNameAccessCaseSensitivity)
        {
          if (o.m_sClientProcessName == sClientProcessName)
          {
            return o.m_bAccess;
          }
        }
        else
        {
          if (o.m_sClientProcessName.ToUpper() == sClientProcessName)
          {
            return o.m_bAccess;
          }
        }
      }
      return bClientProcessNameAccessDefault;
    }

    /// <summary>
    /// A fresh record allows every database and process name and matches names with case.
    /// </summary>
    protected string m_sDBUser = "";
    protected bool m_bDatabaseAccessDefault = true;
    protected bool m_bDatabaseCaseSensitivity = true;
    protected bool m_bClientProcessNameAccessDefault = true;
    protected bool m_bClientProcessNameAccessCaseSensitivity = true;
    /// <summary>
    /// The lists are created once here and the setters only clear and refill them, so the
    /// references stay stable for the object's life within this class.
    /// </summary>
    protected List<DatabaseAccess> m_loDatabaseAccess = new List<DatabaseAccess>();
    protected List<IPAccess> m_loIPAccess = new List<IPAccess>();
    protected List<ClientProcessNameAccess> m_loClientProcessNameAccess = new List<ClientProcessNameAccess>();
  }
}
