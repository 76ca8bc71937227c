/*
 * Holds an on/off flag and a list of SQL query replacements, keeps them in an XML file in the
 * realtime config directory, and answers lookups for incoming SQL text. Load reads the file into
 * this same object, gives every entry a fresh in-memory ID, then rebuilds a hashtable that groups
 * entries by their CRC hash. Process takes the CRC32 of the raw query bytes, picks that bucket and
 * compares full strings. Add and Del change the list and the hashtable together and save at once.
 * While the hashtable is being changed, a ManualResetEvent stays reset so Load and Process wait,
 * and AutoLoadRegister reloads the file a second after it changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Threading;

namespace FBScannerPublic
{
    /// <summary>
    /// XmlSerializer writes only the public read-write members, ibEnabled and loQueryReplacement;
    /// the hashtable, watcher and event are private and never reach the file, and the get-only
    /// sLogType is skipped.
    /// </summary>
    [XmlRoot("QueryReplacementSettings")]
    public class YaClientData_QueryReplacementSettings : YaClientDataObj
    {
        /// <summary>
        /// The two known values of ibEnabled; any other value makes Process return null and
        /// sLogType return "0".
        /// </summary>
        public const int DISABLED = 0;
        public const int ENABLED = 1;

        #region Fields

        [XmlElement("Enabled", typeof(Int32))]
        public Int32 ibEnabled;

        /// <summary>
        /// This is only a file name; MyHelper resolves it against the config directory. Being
        /// static, every instance reads and writes the same file.
        /// </summary>
        private static string m_sFileName = "FBScanner_QueryReplacement.xml";
        /// <summary>
        /// Created by AutoLoadRegister, and disposed and replaced when it is called again.
        /// </summary>
        private FileSystemWatcher m_oWatcher = null;

        [XmlElement("QueryReplacements", typeof(YaClientData_QueryReplacementList))]
        public YaClientData_QueryReplacementList loQueryReplacement = new YaClientData_QueryReplacementList();

        /// <summary>
        /// Maps a UInt32 CRC hash to a List of the entries with that hash. Several entries may
        /// share one CRC, so Process still compares the full text. It must match loQueryReplacement
        /// at all times, which Add, Del and RecomputeHash ensure.
        /// </summary>
        private Hashtable m_ht = new Hashtable();

        /// <summary>
        /// Starts signaled, so Process and Load do not block before any edit; Add, Del and
        /// RecomputeHash reset it while they change the hashtable.
        /// </summary>
        private ManualResetEvent m_whProcess = new ManualResetEvent(true);

        #endregion

        #region constructors

        /// <summary>
        /// 19 is the object type code that CopyFrom and the binary fill methods check for.
        /// </summary>
        public YaClientData_QueryReplacementSettings(Int64 i_ID)
            : base(i_ID, 19)
        {
        }

        public YaClientData_QueryReplacementSettings()
            : base(0, 19)
        {
        }

        /// <summary>
        /// The base copy may bring a different type code, so it is forced back to 19 here.
        /// </summary>
        public YaClientData_QueryReplacementSettings(YaClientData_QueryReplacementSettings o_)
            : base(o_)
        {
            this.m_iObjectType = 19;
        }

        #endregion

        /// <summary>
        /// Deep copy: each entry is rebuilt through its copy constructor, so the two lists share no
        /// entry objects. m_ht is not touched, so RecomputeHash has to follow, as Load does.
        /// </summary>
        public virtual void CopyFrom(YaClientData_QueryReplacementSettings o_)
        {
            this.ibEnabled = o_.ibEnabled;

            this.loQueryReplacement.Clear();
            foreach (YaClientData_QueryReplacement i in o_.loQueryReplacement)
            {
                this.loQueryReplacement.Add(new YaClientData_QueryReplacement(i));
            }
        }

        /// <summary>
        /// Copies only the flag and leaves the replacement list as it is.
        /// </summary>
        public virtual void CopyFrom_OnlyHeader(YaClientData_QueryReplacementSettings o_)
        {
            this.ibEnabled = o_.ibEnabled;
        }

        public virtual bool Equals_OnlyHeader(YaClientData_QueryReplacementSettings o_)
        {
            if (this.ibEnabled != o_.ibEnabled) { return false; }

            return true;
        }

        #region Base Functions

        /// <summary>
        /// Copies the base part for any type; the flag and list are copied only when the type code
        /// is 19.
        /// </summary>
        public override void CopyFrom(YaClientDataObj o_)
        {
            base.CopyFrom(o_);

            switch (o_.iObjectType)
            {
                case 19: { this.CopyFrom((YaClientData_QueryReplacementSettings)o_); return; }
            }
        }

        public override YaClientDataObj MakeCopy(Int32 i_Action)
        {
            YaClientData_QueryReplacementSettings o = new YaClientData_QueryReplacementSettings(this);
            o.iAction = i_Action;
            return o;
        }

        public override YaClientDataObj MakeCopy()
        {
            return new YaClientData_QueryReplacementSettings(this);
        }

        /// <summary>
        /// Compares the flag, then the counts, then looks up each entry of this list anywhere in
        /// the other list, so order does not matter. The cast throws InvalidCastException when obj_
        /// is another type.
        /// </summary>
        public override bool Equals(Object obj_)
        {
            if (Object.ReferenceEquals(this, null))
            {
                if (Object.ReferenceEquals(obj_, null)) { return true; }
                return false;
            }

            if (Object.ReferenceEquals(obj_, null)) { return false; }

            YaClientData_QueryReplacementSettings o_ = (YaClientData_QueryReplacementSettings)obj_;

            //Header
            if (ibEnabled != o_.ibEnabled) { return false; }
            if (loQueryReplacement.Count != o_.loQueryReplacement.Count) { return false; }

            Boolean bFound;
            foreach (YaClientData_QueryReplacement o1 in loQueryReplacement)
            {
                bFound = false;
                foreach (YaClientData_QueryReplacement o2 in o_.loQueryReplacement)
                {
                    if (o1.Equals(o2)) { bFound = true; break; }
                }

                if (bFound == false) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Two nulls are equal and one null is unequal; otherwise the work goes to Equals.
        /// </summary>
        public static bool operator == (YaClientData_QueryReplacementSettings left, YaClientData_QueryReplacementSettings right)
        {
            if (Object.ReferenceEquals(right, null))
            {
                if (Object.ReferenceEquals(left, null)) { return true; }
                return false;
            }

            if (Object.ReferenceEquals(left, null)) { return false; }

            return left.Equals(right);
        }

        /// <summary>
        /// Mirrors operator ==: it returns the negation of that operator's result in every case.
        /// </summary>
        public static bool operator != (YaClientData_QueryReplacementSettings left, YaClientData_QueryReplacementSettings right)
        {
            if (Object.ReferenceEquals(right, null))
            {
                if (Object.ReferenceEquals(left, null)) { return false; }
                return true;
            }

            if (Object.ReferenceEquals(left, null)) { return true; }

            return (left.Equals(right) == false);
        }

        /// <summary>
        /// Built from the base hash and the flag only, so objects whose lists differ can still
        /// share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^
                ibEnabled.GetHashCode();
        }
        #endregion Base Functions

        #region Serialization
        /// <summary>
        /// Binary form for type 19: the 8-byte ID then the 4-byte flag, with i_Ofs moved past each
        /// one. The replacement list is not written. It returns false for any other type code.
        /// </summary>
        public override Boolean GetBytes_Fill(Int32 i_ObjectType, ref Int32 i_Ofs)
        {
            if (i_ObjectType == 19)
            {
                GetBytes(BitConverter.GetBytes(m_iID), ref i_Ofs);
                GetBytes(BitConverter.GetBytes(this.ibEnabled), ref i_Ofs);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the fields back in the same order GetBytes_Fill wrote them, ID first and then
        /// flag.
        /// </summary>
        public override void SetBytes_Fill(Int32 i_ObjectType, Byte[] ab_, ref Int32 i_Ofs)
        {
            if (i_ObjectType == 19)
            {
                m_iID = MyHelper.GetBytes_Int64(ab_, ref i_Ofs);
                this.ibEnabled = MyHelper.GetBytes_Int32(ab_, ref i_Ofs);
            }
        }
        #endregion Serialization

        
        #region QueryReplacementSettings

        /// <summary>
        /// "1" only when the flag is ENABLED and "0" for every other value.
        /// </summary>
        public String sLogType
        {
            get
            {
                switch (ibEnabled)
                {
                    case DISABLED: { return "0"; }
                    case ENABLED: { return "1"; }
                }

                return "0";
            }
        }

        /// <summary>
        /// Returns a message for each known flag value and a general "changed" message for any
        /// other value.
        /// </summary>
        public String GetInfo()
        {
            switch (ibEnabled)
            {
                case DISABLED: { return "SQL Query Replacement is diabled"; }
                case ENABLED: { return "SQL Query Replacement is enabled"; }
            }

            return "SQL Query Replacement setting was changed";
        }

        public void Save() { Save(true); }

        /// <summary>
        /// Pass false when the caller already holds lock(this), as Add and Del do; pass true to
        /// take that lock here.
        /// </summary>
        public void Save(Boolean b_Mutex)
        {
            if (b_Mutex)
            {
                lock (this) { try { Save(MyHelper.RealtimeConfigPathCheck(m_sFileName)); } catch (Exception ex) { MyError.ErrorLog("Exception: " + ex); } }
            }
            else
            {
                try { Save(MyHelper.RealtimeConfigPathCheck(m_sFileName)); } catch (Exception ex) { MyError.ErrorLog("Exception: " + ex); }
            }
        }

        /// <summary>
        /// Serializes the whole object, flag and list, and overwrites the file. Errors are logged,
        /// not thrown.
        /// </summary>
        public void Save(String s_FimeName)
        {
            try
            {
                XmlSerializer xml_ser = new XmlSerializer(typeof(YaClientData_QueryReplacementSettings));
                using (TextWriter txt_wri = new StreamWriter(s_FimeName))
                {
                    xml_ser.Serialize(txt_wri, this);
                    txt_wri.Close();
                }
            }
            catch (Exception ex) { MyError.ErrorLog("Exception: " + ex); }
        }

        /// <summary>
        /// Runs under lock(this) with the path from RealtimeConfigPathGet, and returns false on any
        /// failure.
        /// </summary>
        public Boolean Load()
        {
            Boolean bRC = false;
            try { lock (this) { bRC = Load(MyHelper.RealtimeConfigPathGet(m_sFileName)); } } catch (Exception ex) { MyError.ErrorLog("Exception: " + ex); }
            return bRC;
        }

        /// <summary>
        /// Returns true only when the file was read and the index rebuilt. It returns false on a
        /// missing file or directory without logging, and on any other error after logging it.
        /// </summary>
        public Boolean Load(String s_FimeName)
        {
            try
            {
                // Blocks while an edit has the event reset, so a reload does not start in the
                // middle of a hashtable change.
                m_whProcess.WaitOne();

                //base section
                XmlSerializer xml_ser = new XmlSerializer(typeof(YaClientData_QueryReplacementSettings));
                using (FileStream fs_file = new FileStream(s_FimeName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    XmlTextReader xrd = new XmlTextReader(fs_file);
                    // With a null resolver, external DTDs and entities are never fetched while the
                    // file is parsed.
                    xrd.XmlResolver = null;
                    xrd.Normalization = false;
                    // The data is read into a temporary object and then copied in, so this
                    // instance keeps its own watcher, event and hashtable.
                    this.CopyFrom((YaClientData_QueryReplacementSettings)xml_ser.Deserialize(xrd));
                    fs_file.Close();
                }

                // IDs are never read from the file; each load hands out new ones. A later Add or
                // Del that uses an ID from before the reload finds nothing.
                this.iID = FBScannerLogServer.GEN_ID__Mem();

                foreach (YaClientData_QueryReplacement ibv in loQueryReplacement)
                {
                    ibv.iID = FBScannerLogServer.GEN_ID__Mem();
                }

                // CopyFrom replaced every entry object, so the buckets must be rebuilt from the
                // new list.
                this.RecomputeHash();
            }
            catch (FileNotFoundException) { return false; }
            catch (DirectoryNotFoundException) { return false; }
            catch (Exception ex) { MyError.ErrorLog("Exception: " + ex); return false; }

            return true;
        }

        #endregion QueryReplacementSettings

        #region AutoLoadRegister
        /// <summary>
        /// Watches only this file name in the config directory for changes to attributes, size or
        /// last-write time. It returns false when the watcher cannot be set up, and logs the error
        /// unless it is an ArgumentException.
        /// </summary>
        public Boolean AutoLoadRegister()
        {
            String s_DirectoryInfo = MyHelper.RealtimeConfigDirectoryGet();

            // Disposes any earlier watcher so that one file change never triggers two reloads.
            if (m_oWatcher != null) { m_oWatcher.Dispose(); }

            try
            {
                m_oWatcher = new FileSystemWatcher(s_DirectoryInfo, m_sFileName);
                m_oWatcher.NotifyFilter = NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite;
                m_oWatcher.IncludeSubdirectories = false;
                m_oWatcher.Changed += new FileSystemEventHandler(AutoLoad_OnChanged);
                m_oWatcher.EnableRaisingEvents = true;
            }
            catch (ArgumentException)
            {
                if (m_oWatcher != null) { m_oWatcher.Dispose(); m_oWatcher = null; }
                return false;
            }
            catch (Exception ex) { MyError.ErrorLog("Exception: " + ex); if (m_oWatcher != null) { m_oWatcher.Dispose(); m_oWatcher = null; } return false; }

            return true;
        }
        #endregion AutoLoadRegister

        private void AutoLoad_OnChanged(Object source, FileSystemEventArgs e)
        {
            // Waits a second before reloading on the watcher thread. Changed can fire several
            // times for one write, and each time causes its own reload.
            Thread.Sleep(1000);

            this.Load();
        }

        /// <summary>
        /// Returns a new list that holds the same entry objects, taken under the list lock. If an
        /// error occurs it is logged, and the entries gathered so far are returned.
        /// </summary>
        public YaCDList GetCDList() {
            YaCDList saCD = new YaCDList();

            try
            {
                lock (loQueryReplacement)
                {
                    foreach (YaClientData_QueryReplacement i_O in loQueryReplacement) { saCD.Add(i_O); }
                }
            }
            catch (Exception ex) { MyError.ErrorLog("Exception: " + ex); }

            return saCD;
        }

        /// <summary>
        /// When i_ID is negative, a copy of o_ is added with a new ID. Otherwise the entry with
        /// that ID is replaced by o_ itself and moved to the bucket for its CRC. An unknown ID
        /// changes nothing and is not saved. Locks are taken in the order this, then the list, the
        /// same order RecomputeHash uses.
        /// </summary>
        public void Add(Int64 i_ID, YaClientData_QueryReplacement o_)
        {
            lock (this)
            {
                m_whProcess.Reset();

                lock (this.loQueryReplacement)
                {
                    if (i_ID < 0)
                    {
                        YaClientData_QueryReplacement o = new YaClientData_QueryReplacement(o_);

                        o.iID = FBScannerLogServer.GEN_ID__Mem();
                        loQueryReplacement.Add(o);

                        // The bucket is created on first use, so every CRC key always maps to a
                        // list that is not null.
                        UInt32 ui_CRC = o.CRCHash;
                        List<YaClientData_QueryReplacement> lo = (List<YaClientData_QueryReplacement>)m_ht[ui_CRC];
                        if (lo == null) { lo = new List<YaClientData_QueryReplacement>(); m_ht[ui_CRC] = lo; }
                        lo.Add(o);

                        this.Save(false);
                    }
                    else
                    {
                        for (Int32 i = 0; i < loQueryReplacement.Count; i++)
                        {
                            YaClientData_QueryReplacement ibv = loQueryReplacement[i];
                            if (ibv.iID == i_ID)
                            {
                                //remove from old HB
                                List<YaClientData_QueryReplacement> lo = (List<YaClientData_QueryReplacement>)m_ht[ibv.CRCHash];
                                if (lo != null) { lo.Remove(ibv); }

                                //add to new
                                UInt32 ui_CRC = o_.CRCHash;
                                lo = (List<YaClientData_QueryReplacement>)m_ht[ui_CRC];
                                if (lo == null) { lo = new List<YaClientData_QueryReplacement>(); m_ht[ui_CRC] = lo; }
                                lo.Add(o_);

                                // The caller's object itself is stored, not a copy, so later
                                // changes to o_ change the stored entry too.
                                loQueryReplacement[i] = o_;
                                this.Save(false);

                                break;
                            }
                        }
                    }
                }

                m_whProcess.Set();
            }
        }

        /// <summary>
        /// Negative IDs are ignored. Only the first entry with a matching ID is removed, from its
        /// bucket and from the list, and then the file is saved. If no ID matches, nothing changes.
        /// </summary>
        public void Del(Int64 i_ID)
        {
            if (i_ID < 0) { return; }

            lock (this)
            {
                m_whProcess.Reset();

                lock (this.loQueryReplacement)
                {
                    for (Int32 i = 0; i < loQueryReplacement.Count; i++)
                    {
                        YaClientData_QueryReplacement o = loQueryReplacement[i];
                        if (o.iID == i_ID)
                        {
                            {
                                //remove from old HB
                                List<YaClientData_QueryReplacement> lo = (List<YaClientData_QueryReplacement>)m_ht[o.CRCHash];
                                if (lo != null) { lo.Remove(o); }
                            }

                            loQueryReplacement.RemoveAt(i);
                            this.Save(false);

                            break;
                        }
                    }
                }

                m_whProcess.Set();
            }
        }

        /// <summary>
        /// Returns null when the flag is not ENABLED, when no bucket has this CRC32, or when no
        /// entry's sOriginalQuery matches the decoded text exactly. Otherwise it returns
        /// GetReplacedQuery of the first match in bucket order.
        /// </summary>
        public YaClientData_QueryReplacement.Result Process(Byte[] ab_SQL)
        {
            if (ibEnabled != ENABLED) { return null; }

            m_whProcess.WaitOne();

            UInt32 ui_CRC = CRC32.CalculateCRC32(ab_SQL);
            lock (this.loQueryReplacement)
            {
                List<YaClientData_QueryReplacement> lo = (List<YaClientData_QueryReplacement>)m_ht[ui_CRC];

                if (lo == null) { return null; }

                // The whole query is decoded only once a bucket exists, because a CRC match alone
                // can come from different text.
                String s_Q = MyHelper.GetString(ab_SQL, 0, ab_SQL.Length);

                foreach (YaClientData_QueryReplacement o in lo)
                {
                    if (o.sOriginalQuery == s_Q)
                    {
                        return o.GetReplacedQuery();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Clears and rebuilds every bucket from the current list, with the event reset so Process
        /// and Load wait until the rebuild is done.
        /// </summary>
        private void RecomputeHash()
        {
            lock (this)
            {
                m_whProcess.Reset();

                m_ht.Clear();

                lock (this.loQueryReplacement)
                {
                    foreach (YaClientData_QueryReplacement o in loQueryReplacement)
                    {
                        UInt32 ui_CRC = o.CRCHash;
                        List<YaClientData_QueryReplacement> lo = (List<YaClientData_QueryReplacement>)m_ht[ui_CRC];
                        if (lo == null) { lo = new List<YaClientData_QueryReplacement>(); m_ht[ui_CRC] = lo; }
                        lo.Add(o);
                    }
                }

                m_whProcess.Set();
            }
        }
    }
}
