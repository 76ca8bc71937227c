/*
 * Tracks which database relations SQL statements touch, and profiles executed statements by
 * command text. LockedDependencies keeps LockedDep entries sorted by uppercased relation name.
 * ParseQuery strips comments, cuts the text into parenthesis-free sub-queries, splits each into
 * words and scans for INSERT INTO, UPDATE, EXECUTE PROCEDURE and FROM/JOIN targets, OR-ing a kind
 * bit into each relation it finds through DistinctAdd. Add merges another set into this one and
 * records per-source IDs and kinds, and GetBytes_ForIBE writes the whole set into a byte buffer.
 * StatementProfiler separately counts calls and CPU time per command while collection is switched
 * on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using FBScannerPublic;

namespace FBScanner
{
	/// <summary>
	/// One relation name with its combined kind bits, plus the parallel lists liID and liDepType
	/// that LockedDependencies.Add fills; index i of both lists describes the same source.
	/// </summary>
	public class LockedDep
	{
		private string m_sRelation = "";
		/// <summary>
		/// Bitmask that ParseQuery ORs into: 1 for a name after FROM/JOIN, 2 after INSERT INTO, 4
		/// after UPDATE, 8 for a FROM name when DELETE comes earlier in the sub-query, and 16 after
		/// EXECUTE PROCEDURE.
		/// </summary>
		private int m_iDepType;
		private List<int> m_liDepType = new List<int>();
        /// <summary>
        /// Must stay the same length as m_liDepType, because GetBytes_ForIBE reads m_liDepType at
        /// every index of this list.
        /// </summary>
        private List<long> m_liID = new List<long>();

		public string sRelation
		{
			get { return m_sRelation; }
            set { m_sRelation = value; }
		}

        public List<long> liID
		{
			get {return m_liID;}
		}

		public List<int> liDepType
		{
			get { return m_liDepType;}
		}

		public int iDepType
		{
			get {return m_iDepType;}
			set {m_iDepType = value;}
		}

        public LockedDep(string s_Relation)
        {
			m_sRelation = s_Relation;
		}

        /// <summary>
        /// Writes the size-prefixed name, the entry count as a 4-byte int, then for each entry an
        /// 8-byte ID and a 4-byte kind, all in BitConverter's machine byte order. i_Ofs and ab_Res
        /// go by ref to every helper call, so those calls can move the offset and replace the
        /// buffer.
        /// </summary>
        public void GetBytes_ForIBE(ref int i_Ofs, ref byte[] ab_Res)
        {
            int i_Count = m_liID.Count;
            MyHelper.GetBytes(MyHelper.GetBytesWithSize(m_sRelation), ref i_Ofs, ref ab_Res);
            MyHelper.GetBytes(BitConverter.GetBytes(i_Count), ref i_Ofs, ref ab_Res);
            for (int i = 0; i < m_liID.Count; i++)
            {
                long i_ID = m_liID[i];
                int i_DepType = m_liDepType[i];
                MyHelper.GetBytes(BitConverter.GetBytes(i_ID), ref i_Ofs, ref ab_Res);
                MyHelper.GetBytes(BitConverter.GetBytes(i_DepType), ref i_Ofs, ref ab_Res);
            }
        }
    }

    public class LockedDependencies
    {
        /// <summary>
        /// Guards m_loRelation. A System.Threading.Mutex can be acquired again by the thread that
        /// already owns it, so ParseQuery and Add can call DistinctAdd while holding it, as long as
        /// every WaitOne has its own ReleaseMutex.
        /// </summary>
        private Mutex m_mutexRelations = new Mutex();
        /// <summary>
        /// Kept in ascending CompareString order of sRelation, because DistinctAdd and IndexOf
        /// binary-search it; an entry inserted out of order elsewhere would make those searches
        /// miss.
        /// </summary>
        private List<LockedDep> m_loRelation = new List<LockedDep>();

        public List<LockedDep> loRelation
        {
            get { return m_loRelation; }
        }

        /// <summary>
        /// Culture-sensitive string.Compare; both searches switch on the results -1, 0 and 1.
        /// </summary>
        public int CompareString(string s_1, string s_2)
        {
            return string.Compare(s_1, s_2);
        }

        public LockedDependencies()
        {
        }

        /// <summary>
        /// Returns the existing entry for the uppercased name, or inserts a new one at its sorted
        /// place and returns that. Example with [A, C, E] and D: iM=1 gives C&lt;D, so iL becomes
        /// 1; iM=1 again moves iL to 2, which ends the loop; E&gt;D, so D is inserted at 2.
        /// </summary>
        public LockedDep DistinctAdd(string s_Relation)
        {
            s_Relation = s_Relation.ToUpper();
            m_mutexRelations.WaitOne();
            int iL = 0;
            int iH = m_loRelation.Count - 1;
            if (iH >= 0)
            {
                int iM;
                while (iL != iH)
                {
                    iM = (iH + iL) / 2;
                    bool bEqual = false;
                    switch (CompareString(m_loRelation[iM].sRelation, s_Relation))
                    {
                        case -1:
                            // When iH is iL+1, the midpoint equals iL, and the extra 1 keeps the
                            // loop from repeating the same midpoint forever.
                            iL = iM + (iL == iM ? 1 : 0);
                            break;
                        case 0:
                            iL = iM;
                            m_mutexRelations.ReleaseMutex();
                            return m_loRelation[iM];
                        case 1:
                            iH = iM;
                            break;
                    }
                    if (bEqual)
                    {
                        break;
                    }
                }
                // The loop stops when iL equals iH without testing that slot, so this comparison
                // either finds the match or moves the insert point past a smaller last element.
                switch (CompareString(m_loRelation[iL].sRelation, s_Relation))
                {
                    case -1:
                        iL++;
                        break;
                    case 0:
                        m_mutexRelations.ReleaseMutex();
                        return m_loRelation[iL];
                }
            }
            LockedDep pD = new LockedDep(s_Relation);
            m_loRelation.Insert(iL, pD);
            m_mutexRelations.ReleaseMutex();
            return pD;
        }

        /// <summary>
        /// Same search as DistinctAdd but returns the position or -1 and inserts nothing. The
        /// argument is not uppercased here, so it matches names stored by DistinctAdd only when
        /// passed in upper case.
        /// </summary>
        public int IndexOf(string s_Relation)
        {
            m_mutexRelations.WaitOne();
            int iL = 0;
            int iH = m_loRelation.Count - 1;
            if (iH >= 0)
            {
                int iM;
                while (iL != iH)
                {
                    iM = (iH + iL) / 2;
                    switch (CompareString(m_loRelation[iM].sRelation, s_Relation))
                    {
                        case -1:
                            iL = iM + (iL == iM ? 1 : 0);
                            break;
                        case 0:
                            m_mutexRelations.ReleaseMutex();
                            return iM;
                        case 1:
                            iH = iM;
                            break;
                    }
                }
                if (CompareString(m_loRelation[iL].sRelation, s_Relation) == 0)
                {
                    m_mutexRelations.ReleaseMutex();
                    return iL;
                }
            }
            m_mutexRelations.ReleaseMutex();
            return -1;
        }

        /// <summary>
        /// Holds the mutex for the whole parse, so the relations added for one query appear to
        /// other callers all at once.
        /// </summary>
        public void ParseQuery(string s_Query)
        {
            m_mutexRelations.WaitOne();
            try
            {
                string s_Del = ParseQuery_RemoveComment(s_Query);
                // Each parenthesized part becomes its own piece, so a nested SELECT is scanned
                // apart from the statement around it.
                List<string> loSubQuery = ParseQuery_ExtractSubQuery(s_Del);

                foreach (string s_Q in loSubQuery)
                {
                    List<string> ls_Words = new List<string>();
                    List<string> ls_WordsUpper = new List<string>();
                    // Words keep their original case for the names that get stored, and the
                    // uppercase copy is used for keyword matching.
                    ParseQuery_Split(s_Q, ref ls_Words, ref ls_WordsUpper);
                    ParseQuery_Insert(ls_Words, ls_WordsUpper);
                    ParseQuery_Update(ls_Words, ls_WordsUpper);
                    ParseQuery_Execute(ls_Words, ls_WordsUpper);
                    ParseQuery_FromJoin(ls_Words, ls_WordsUpper);
                }
            }
            finally
            {
                m_mutexRelations.ReleaseMutex();
            }
        }

        /// <summary>
        /// Records the table names in words i_S..i_E, the range after one FROM. The first word
        /// after each separator is taken, and the words that follow it, such as an alias or an ON
        /// clause, are skipped up to the next separator. For "orders o , customers c" this records
        /// ORDERS and CUSTOMERS.
        /// </summary>
        private void ParseQuery_FromJoin(List<string> ls_Words, List<string> ls_WordsUpper, int i_S, int i_E)
        {
            List<string> lsSelect = new List<string>(new string[] {",", "FROM", "LEFT", "RIGHT", "INNER", "OUTER", "JOIN"});
            int iDepType = 1;
            // Any DELETE before the range anywhere in the sub-query switches the bit from 1 to 8.
            for (int i = 0; i < i_S; i++)
            {
                if (ls_WordsUpper[i] == "DELETE")
                {
                    iDepType = 8;
                    break;
                }
            }
            for (int i = i_S; i <= i_E; i++)
            {
                if (lsSelect.IndexOf(ls_WordsUpper[i]) < 0)
                {
                    DistinctAdd(ls_Words[i]).iDepType |= iDepType;
                    // The outer loop's own i++ then steps past the separator where the inner loop
                    // stopped.
                    i++;
                    for (; i <= i_E; i++)
                    {
                        if (lsSelect.IndexOf(ls_WordsUpper[i]) >= 0)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each FROM, the range runs from the next word to just before WHERE, ORDER, GROUP or
        /// UNION, or to the last word. A FROM at the very end gives an empty range.
        /// </summary>
        private void ParseQuery_FromJoin(List<string> ls_Words, List<string> ls_WordsUpper)
        {
            int i = 0;
            while (i >= 0 && ((i = ls_WordsUpper.IndexOf("FROM", i)) >= 0))
            {
                // Moving past FROM also makes the next IndexOf search start after this occurrence.
                i++;
                int i1 = i;
                for (; i1 < ls_WordsUpper.Count; i1++)
                {
                    if (ls_WordsUpper[i1] == "WHERE" || ls_WordsUpper[i1] == "ORDER" || ls_WordsUpper[i1] == "GROUP" || ls_WordsUpper[i1] == "UNION")
                    {
                        break;
                    }
                }
                ParseQuery_FromJoin(ls_Words, ls_WordsUpper, i, i1 - 1);
            }
        }

        /// <summary>
        /// Only the word right after EXECUTE PROCEDURE is recorded, with bit 16; a bare EXECUTE
        /// adds nothing.
        /// </summary>
        private void ParseQuery_Execute(List<string> ls_Words, List<string> ls_WordsUpper)
        {
            int i = 0;
            while (i >= 0 && ((i = ls_WordsUpper.IndexOf("EXECUTE", i)) >= 0))
            {
                i++;
                if (i < ls_WordsUpper.Count && ls_WordsUpper[i] == "PROCEDURE")
                {
                    i++;
                    if (i < ls_Words.Count)
                    {
                        DistinctAdd(ls_Words[i]).iDepType |= 16;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the word after INSERT INTO with bit 2 and returns whether any was found.
        /// ParseQuery ignores the result.
        /// </summary>
        private bool ParseQuery_Insert(List<string> ls_Words, List<string> ls_WordsUpper)
        {
            bool b_Success = false;
            int i = 0;
            while (i >= 0 && ((i = ls_WordsUpper.IndexOf("INSERT", i)) >= 0))
            {
                i++;
                if (i < ls_WordsUpper.Count && ls_WordsUpper[i] == "INTO")
                {
                    i++;
                    if (i < ls_Words.Count)
                    {
                        DistinctAdd(ls_Words[i]).iDepType |= 2;
                        b_Success = true;
                    }
                }
            }
            return b_Success;
        }

        /// <summary>
        /// Takes the word right after each UPDATE without checking it, and marks it with bit 4.
        /// </summary>
        private bool ParseQuery_Update(List<string> ls_Words, List<string> ls_WordsUpper)
        {
            bool b_Success = false;
            int i = 0;
            while (i >= 0 && ((i = ls_WordsUpper.IndexOf("UPDATE", i)) >= 0))
            {
                i++;
                if (i < ls_Words.Count)
                {
                    DistinctAdd(ls_Words[i]).iDepType |= 4;
                    b_Success = true;
                }
            }
            return b_Success;
        }

        /// <summary>
        /// Splits on whitespace and the listed punctuation. Whitespace is dropped, while each other
        /// delimiter becomes its own word. "FROM t1,t2" gives FROM, t1, ",", t2; FromJoin needs
        /// that "," token as a separator. A dot is not a delimiter, so "dbo.t" stays one word.
        /// </summary>
        private void ParseQuery_Split(string s_Query, ref List<string> ls_Words, ref List<string> ls_WordsUpper)
        {
            char[] loDelimiters = { ' ', '\t', '\r', '\n', ',', ';', '<', '>', '[', ']', '(', ')' };
            int i = 0;
            int iFind;
            while (i >= 0 && ((iFind = s_Query.IndexOfAny(loDelimiters, i)) >= 0))
            {
                string s_Word = s_Query.Substring(i, iFind - i);
                if (s_Word.Length > 0)
                {
                    ls_Words.Add(s_Word);
                    ls_WordsUpper.Add(s_Word.ToUpper());
                }

                s_Word = s_Query.Substring(iFind, 1);
                if (s_Word != " " && s_Word != "\t" && s_Word != "\r" && s_Word != "\n")
                {
                    if (s_Word.Length > 0)
                    {
                        ls_Words.Add(s_Word);
                        ls_WordsUpper.Add(s_Word.ToUpper());
                    }
                }

                i = iFind + 1;
            }
            // Text after the last delimiter, or the whole string when there is none, is added as
            // the final word.
            if (i < s_Query.Length)
            {
                string s_Word = s_Query.Substring(i, s_Query.Length - i);
                if (s_Word.Length > 0)
                {
                    ls_Words.Add(s_Word);
                    ls_WordsUpper.Add(s_Word.ToUpper());
                }
            }
        }

        private string ParseQuery_RemoveComment(string s_Query)
        {
            string s_Res = s_Query;
            int i;
            while ((i = s_Res.IndexOf("/*", StringComparison.Ordinal)) >= 0)
            {
                int i2 = s_Res.IndexOf("*/", i + 2, StringComparison.Ordinal);
                if (i2 < 0)
                {
                    break;
                }
                s_Res = s_Res.Substring(0, i) + s_Res.Substring(i2 + 2);
            }
            while ((i = s_Res.IndexOf("--", StringComparison.Ordinal)) >= 0)
            {
                int i2 = s_Res.IndexOf("\n", i + 2, StringComparison.Ordinal);
                if (i2 < 0)
                {
                    s_Res = s_Res.Substring(0, i);
                    break;
                }
                s_Res = s_Res.Substring(0, i) + s_Res.Substring(i2);
            }
            return s_Res;
        }

        /// <summary>
        /// Takes out each outermost balanced parenthesized part, recurses into its contents, and
        /// puts a space in its place so the words on either side stay apart. Inner pieces come
        /// first and the remaining outer text last. "INSERT INTO t (a) VALUES (1)" yields "a", "1"
        /// and "INSERT INTO t   VALUES  ". An unmatched "(" stops extraction, and the rest of the
        /// text stays as it is.
        /// </summary>
        private List<string> ParseQuery_ExtractSubQuery(string s_Query)
        {
            List<string> loSubQuery = new List<string>();
            string s_Res = s_Query;
            int i;
            while ((i = s_Res.IndexOf("(", StringComparison.Ordinal)) >= 0)
            {
                int i2;
                int iL = 0;
                int iEnd = s_Res.Length;
                for (i2 = i + 1; i2 < iEnd; i2++)
                {
                    char chr = s_Res[i2];
                    if (chr == '(')
                    {
                        iL++;
                    }
                    if (chr == ')')
                    {
                        if (iL == 0)
                        {
                            break;
                        }
                        iL--;
                    }
                }
                if (i2 >= iEnd)
                {
                    break;
                }
                List<string> l_sSubSubQuery = ParseQuery_ExtractSubQuery(s_Res.Substring(i + 1, i2 - i - 1));
                loSubQuery.AddRange(l_sSubSubQuery);
                s_Res = s_Res.Substring(0, i) + " " + s_Res.Substring(i2 + 1);
            }
            if (s_Res.Length > 0)
            {
                loSubQuery.Add(s_Res);
            }
            return loSubQuery;
        }

        /// <summary>
        /// Snapshot of each name with its combined bits, taken under the mutex; the per-source
        /// lists are not copied.
        /// </summary>
        public virtual List<YaClientDataObj> GetClientData()
        {
            m_mutexRelations.WaitOne();
            List<YaClientDataObj> lo_Res = new List<YaClientDataObj>();
            foreach (LockedDep pDep in m_loRelation)
            {
                YaClientData_LockedDep oData = new YaClientData_LockedDep();
                oData.sRelation = pDep.sRelation;
                oData.iDepType = pDep.iDepType;
                lo_Res.Add(oData);
            }
            m_mutexRelations.ReleaseMutex();
            return lo_Res;
        }

        /// <summary>
        /// Writes the entry count and then every entry while holding the mutex, so the count
        /// written matches the entries that follow; returns that count.
        /// </summary>
        public int GetBytes_ForIBE(ref int i_Ofs, ref byte[] ab_Res)
        {
            m_mutexRelations.WaitOne();
            int i_Count = m_loRelation.Count;
            MyHelper.GetBytes(BitConverter.GetBytes(i_Count), ref i_Ofs, ref ab_Res);
            foreach (LockedDep pDep in m_loRelation)
            {
                pDep.GetBytes_ForIBE(ref i_Ofs, ref ab_Res);
            }
            m_mutexRelations.ReleaseMutex();
            return i_Count;
        }

        /// <summary>
        /// Merges the source set into this one. Each source relation is found or created here, and
        /// i_ID with the source's combined bits is appended to its parallel lists; this set's own
        /// iDepType is left unchanged. Takes this set's mutex first, then the source's.
        /// </summary>
        public void Add(LockedDependencies o_LD_From, long i_ID)
        {
            m_mutexRelations.WaitOne();
            o_LD_From.m_mutexRelations.WaitOne();
            foreach (LockedDep oDepFrom in o_LD_From.loRelation)
            {
                LockedDep oDepTo = DistinctAdd(oDepFrom.sRelation);
                oDepTo.liID.Add(i_ID);
                oDepTo.liDepType.Add(oDepFrom.iDepType);
            }
            o_LD_From.m_mutexRelations.ReleaseMutex();
            m_mutexRelations.ReleaseMutex();
        }

        /// <summary>
        /// Self-check of ParseQuery_RemoveComment against three fixed inputs; returns false at the
        /// first mismatch.
        /// </summary>
        public bool Test()
        {
            string s;
            string s_1 = ParseQuery_RemoveComment("123/*456*/789");
            string s_2 = ParseQuery_RemoveComment("123/*456*/ -- 789");
            string s_3 = ParseQuery_RemoveComment("123/*456*/ -- 789\r\nab");
            if ((s = "123789") != s_1)
            {
                return false;
            }
            if ((s = "123 ") != s_2)
            {
                return false;
            }
            if ((s = "123 \nab") != s_3)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Groups executed statements by command text, counting calls and summing CPU time. The table
    /// is trimmed when it grows large.
    /// </summary>
    public class StatementProfiler
    {
        private Mutex m_mutexItems = new Mutex();
        private Hashtable m_htItems = new Hashtable();
        private bool m_bCollectData;
        private YaServer m_oYaServer;
        private TimeSpan m_tsCPUTime_Priv_Total = new TimeSpan(0);
        private TimeSpan m_tsCPUTime_User_Total = new TimeSpan(0);

        public StatementProfiler(YaServer o_YaServer)
        {
            m_oYaServer = o_YaServer;
        }

        public bool bCollectData
        {
            get { return m_bCollectData; }
            set
            {
                m_bCollectData = value;
            }
        }

        /// <summary>
        /// Records only objects with iObjectType 3 that have command bytes, and only while
        /// collection is on.
        /// </summary>
        public void Add(YaClientData_Con o_Con, YaClientData o_Stmt)
        {
            if (!m_bCollectData)
            {
                return;
            }
            if(o_Stmt.iObjectType != 3)
            {
                return;
            }
            if (o_Stmt.abCommand == null)
            {
                return;
            }
            // Uses abCommandNoParam when present and otherwise the full command, as the grouping
            // key.
            byte[] ab_Command = o_Stmt.abCommandNoParam;
            if (ab_Command == null)
            {
                ab_Command = o_Stmt.abCommand;
            }
            string s_Command = MyHelper.GetString(ab_Command);

            // These running totals are updated before the mutex is taken and are not reset by
            // ClearData.
            m_tsCPUTime_Priv_Total = m_tsCPUTime_Priv_Total.Add(o_Stmt.tsCPUTime_Privileged);
            m_tsCPUTime_User_Total = m_tsCPUTime_User_Total.Add(o_Stmt.tsCPUTime_User);

            m_mutexItems.WaitOne();
            YaClientData_ProfilerItem oItem = (YaClientData_ProfilerItem)m_htItems[s_Command];
            if (oItem == null)
            {
                YaClientData_ProfilerItem oClone = new YaClientData_ProfilerItem(o_Con, o_Stmt);
                oClone.iCount = 1;
                oClone.CPUTime_Add(o_Stmt.tsCPUTime_User, o_Stmt.tsCPUTime_Privileged);
                // Stored under the item's own sCommand, which is also the key Hashtable_CheckSize
                // removes by.
                m_htItems[oClone.sCommand] = oClone;
                Hashtable_CheckSize();
            }
            else
            {
                oItem.iCount++;
                oItem.CPUTime_Add(o_Stmt.tsCPUTime_User, o_Stmt.tsCPUTime_Privileged);
            }
            m_mutexItems.ReleaseMutex();
        }

        /// <summary>
        /// Once 1000 or more items exist, it picks 10 and removes them, so an insert that reaches
        /// 1000 leaves 990. The first 10 values fill the list. Each later item replaces the first
        /// listed entry whose total CPU time is larger than its own, so mostly low-cost items go,
        /// and the item just added can be one of them.
        /// </summary>
        private void Hashtable_CheckSize()
        {
            if (m_htItems.Count < 1000)
            {
                return;
            }
            List<YaClientData_ProfilerItem> loMin = new List<YaClientData_ProfilerItem>();
            foreach (YaClientData_ProfilerItem oItem in m_htItems.Values)
            {
                if (loMin.Count < 10)
                {
                    loMin.Add(oItem);
                }
                else
                {
                    for (int i = 0; i < loMin.Count; i++)
                    {
                        YaClientData_ProfilerItem oIMin = loMin[i];
                        if (oIMin.iCPUTime_Total > oItem.iCPUTime_Total)
                        {
                            loMin[i] = oItem;
                            break;
                        }
                    }
                }
            }
            foreach (YaClientData_ProfilerItem oI in loMin)
            {
                m_htItems.Remove(oI.sCommand);
            }
        }

        /// <summary>
        /// Only the collect flag is taken from the configuration.
        /// </summary>
        public void Set(YaServerCFG o_CFG)
        {
            bCollectData = o_CFG.bProfilerCollectData;
        }

        /// <summary>
        /// Returns copies made under the mutex, so callers can read them while Add keeps changing
        /// the originals.
        /// </summary>
        public List<YaClientDataObj> GetResult()
        {
            List<YaClientDataObj> loRes = new List<YaClientDataObj>();

            m_mutexItems.WaitOne();
            foreach (YaClientData_ProfilerItem oItem in m_htItems.Values)
            {
                loRes.Add(oItem.MakeCopy());
            }
            m_mutexItems.ReleaseMutex();
            return loRes;
        }

        /// <summary>
        /// Empties the per-command table but keeps the collect flag and CPU totals.
        /// </summary>
        public void ClearData()
        {
            m_mutexItems.WaitOne();
            m_htItems.Clear();
            m_mutexItems.ReleaseMutex();
        }

        /// <summary>
        /// Reads the item count without taking the mutex.
        /// </summary>
        public string TraceInfo()
        {
            string s_Info = "";
            s_Info += "m_htItems = " + m_htItems.Count;
            return s_Info;
        }
    }
}
