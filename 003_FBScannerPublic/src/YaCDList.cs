/*
 * Keeps a list of client-data objects behind a lock on the inner List, so callers on several
 * threads can add, search, visit and remove entries. Add can merge into an existing item with the
 * same iID through a callback instead of appending. ForEach visits every item and, after the pass,
 * deletes those the callback marks. At and the ID helpers return the first match. Several methods
 * log exceptions through MyError and return null or nothing instead of throwing; the indexer and
 * null callbacks throw.
 */
namespace FBScannerPublic
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class YaCDList
    {
        /// <summary>
        /// Also serves as the lock object for every locked member. Because _list hands it out,
        /// outside code that locks _list shares the same monitor.
        /// </summary>
        private List<YaClientDataObj> m_lo = new List<YaClientDataObj>();

        public virtual void Add(YaClientDataObj o_CD)
        {
            this.Add(o_CD, null);
        }

        /// <summary>
        /// When b_UseMutex is false the item is added without the lock; the one-argument and
        /// callback-only overloads always lock.
        /// </summary>
        public virtual void Add(YaClientDataObj o_CD, bool b_UseMutex)
        {
            this.Add(o_CD, null, b_UseMutex);
        }

        public virtual void Add(YaClientDataObj o_CD, OnExistsItem d_)
        {
            this.Add(o_CD, d_, true);
        }

        public virtual void Add(YaClientDataObj o_CD, OnExistsItem d_, bool b_UseMutex)
        {
            if (b_UseMutex)
            {
                lock (m_lo)
                {
                    AddWOMutex(o_CD, d_);
                }
            }
            else
            {
                AddWOMutex(o_CD, d_);
            }
        }

        /// <summary>
        /// Without a callback no duplicate check is made, so two items with the same iID can both
        /// be added. With a callback, the first item whose iID matches is passed to it, and o_CD is
        /// not added.
        /// </summary>
        private void AddWOMutex(YaClientDataObj o_CD, OnExistsItem d_)
        {
            bool bExists = false;
            if (d_ != null)
            {
                for (int iIdx = 0; iIdx < m_lo.Count; iIdx++)
                {
                    YaClientDataObj oItem = this.m_lo[iIdx];
                    if (oItem.iID == o_CD.iID)
                    {
                        // oItem is a local copy of the reference, so assigning o_Exist inside the
                        // callback does not replace the list entry; only changes made to the
                        // existing object remain.
                        d_(ref oItem, o_CD);
                        bExists = true;
                        break;
                    }
                }
            }
            if (!bExists)
            {
                m_lo.Add(o_CD);
            }
        }

        public virtual object ForEach(ForEachItem d_, object o_Param)
        {
            return this.ForEach(d_, null, o_Param);
        }

        /// <summary>
        /// Calls d_ on each item with its index and the count taken at the start; a true result
        /// marks the item for deletion. It returns o_Param so the callback can gather results in
        /// it.
        /// </summary>
        public virtual object ForEach(ForEachItem d_, ForEachItem_AfterDelete d_AfterDelete, object o_Param)
        {
            // A null callback throws before the lock is taken.
            if (d_ == null)
            {
                throw new ArgumentException();
            }
            try
            {
                int iCount;
                int iIdx;
                List<YaClientDataObj> loToDelete;
                int iCountBefore;
                lock (m_lo)
                {
                    iCount = m_lo.Count;
                    iIdx = 0;
                    loToDelete = new List<YaClientDataObj>();
                    foreach (YaClientDataObj oItem in m_lo)
                    {
                        if (d_(oItem, o_Param, iIdx, iCount))
                        {
                            loToDelete.Add(oItem);
                        }
                        iIdx++;
                    }
                    // Removal waits until after the pass, because changing a List while foreach
                    // enumerates it throws InvalidOperationException.
                    foreach (YaClientDataObj oDeleted in loToDelete)
                    {
                        iCountBefore = m_lo.Count;
                        m_lo.Remove(oDeleted);
                        // An unchanged count means List.Remove found no equal item, and this is
                        // logged as a bug check; d_AfterDelete is still called.
                        if (iCountBefore == m_lo.Count)
                        {
                            MyError.ErrorLog("BUGCHECK: YaCDList.ForEach");
                        }
                        if (d_AfterDelete != null)
                        {
                            d_AfterDelete(oDeleted, o_Param);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the callbacks are logged and swallowed. Deletions made before
                // the failure remain, and o_Param is still returned.
                MyError.ErrorLog("Exception: " + ex);
            }
            return o_Param;
        }

        /// <summary>
        /// Returns the first item for which d_ returns true, or null when nothing matches or an
        /// exception is logged.
        /// </summary>
        public YaClientDataObj At(AtItem d_, object o_Param)
        {
            if (d_ == null)
            {
                throw new ArgumentException();
            }
            YaClientDataObj obj1 = null;
            try
            {
                int iCount;
                int iIdx;
                lock (m_lo)
                {
                    iCount = m_lo.Count;
                    iIdx = 0;
                    foreach (YaClientDataObj o_CD in m_lo)
                    {
                        if (d_(o_CD, o_Param, iIdx, iCount))
                        {
                            obj1 = o_CD;
                            break;
                        }
                        iIdx++;
                    }
                }
            }
            catch (Exception exception)
            {
                MyError.ErrorLog("Exception: " + exception);
            }
            return obj1;
        }

        public static bool AtItem_FirstOn_AttachmentID(YaClientDataObj o_CD, object o_Param, int i_Idx, int i_Cnt)
        {
            // o_Param must box a long, because unboxing a boxed int throws InvalidCastException.
            // At logs that exception and returns null. An item that is not a YaClientData fails
            // the same way.
            return (((YaClientData)o_CD).iAttachmentID == ((long)o_Param));
        }

        public static bool AtItem_FirstOn_TransactionID(YaClientDataObj o_CD, object o_Param, int i_Idx, int i_Cnt)
        {
            return (((YaClientData)o_CD).iTransactionID == ((long)o_Param));
        }

        public void Clear()
        {
            lock (m_lo)
            {
                m_lo.Clear();
            }
        }

        /// <summary>
        /// Replaces the contents with MakeCopy copies of each entry in lo_New, holding this list's
        /// lock and then lo_New's. An exception during copying is logged and can leave the list
        /// partly filled.
        /// </summary>
        public void CopyFrom(YaCDList lo_New)
        {
            try
            {
                lock (m_lo)
                {
                    try
                    {
                        lock (lo_New._list)
                        {
                            m_lo.Clear();
                            foreach (YaClientDataObj dataObj1 in lo_New._list)
                            {
                                m_lo.Add(dataObj1.MakeCopy());
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        MyError.ErrorLog("Exception: " + exception);
                    }
                }
            }
            catch (Exception exception2)
            {
                MyError.ErrorLog("Exception: " + exception2);
            }
        }

        /// <summary>
        /// Reads without the lock; CountUseMutex reads under it.
        /// </summary>
        public int Count
        {
            get
            {
                return m_lo.Count;
            }
        }

        public int CountUseMutex
        {
            get
            {
                int iCount = 0;
                lock (m_lo)
                {
                    iCount = m_lo.Count;
                }
                return iCount;
            }
        }

        public List<YaClientDataObj> _list
        {
            get
            {
                return m_lo;
            }
        }

        public YaClientDataObj AtOnID(long i_ID)
        {
            YaClientDataObj obj1 = null;
            lock (m_lo)
            {
                foreach (YaClientDataObj o_CD in m_lo)
                {
                    if (o_CD.iID == i_ID)
                    {
                        obj1 = o_CD;
                        break;
                    }
                }
            }
            return obj1;
        }

        public YaClientData At_FirstOn_AttachmentID(long i_AttachmentID)
        {
            return (YaClientData)this.At(new AtItem(YaCDList.AtItem_FirstOn_AttachmentID), i_AttachmentID);
        }

        public YaClientData At_FirstOn_TransactionID(long i_TransactionID)
        {
            return (YaClientData)this.At(new AtItem(YaCDList.AtItem_FirstOn_TransactionID), i_TransactionID);
        }

        /// <summary>
        /// An out-of-range index is logged and yields null instead of throwing.
        /// </summary>
        public YaClientDataObj RemoveAt(int i_)
        {
            YaClientDataObj obj1 = null;
            try
            {
                lock (m_lo)
                {
                    obj1 = this.m_lo[i_];
                    m_lo.RemoveAt(i_);
                }
            }
            catch (Exception exception)
            {
                MyError.ErrorLog("Exception: " + exception);
            }
            return obj1;
        }

        /// <summary>
        /// Removes only the first item with i_ID and returns it, or null if there is none.
        /// </summary>
        public YaClientDataObj RemoveOnID(long i_ID)
        {
            YaClientDataObj obj1 = null;
            try
            {
                int iIdx;
                YaClientDataObj oItem;
                lock (m_lo)
                {
                    for (iIdx = 0; iIdx < m_lo.Count; iIdx++)
                    {
                        oItem = this.m_lo[iIdx];
                        if (oItem.iID == i_ID)
                        {
                            obj1 = oItem;
                            m_lo.RemoveAt(iIdx);
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MyError.ErrorLog("Exception: " + exception);
            }
            return obj1;
        }

        public void RemoveAllOnID(long i_ID)
        {
            try
            {
                int iIdx;
                YaClientDataObj oItem;
                lock (m_lo)
                {
                    // Walking from the end keeps the indexes not yet visited valid after RemoveAt
                    // shifts later items down.
                    for (iIdx = m_lo.Count - 1; iIdx >= 0; iIdx--)
                    {
                        oItem = this.m_lo[iIdx];
                        if (oItem.iID == i_ID)
                        {
                            m_lo.RemoveAt(iIdx);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MyError.ErrorLog("Exception: " + exception);
            }
        }

        public void RemoveAllOnNumber(int i_Number)
        {
            try
            {
                int iIdx;
                YaClientData oItem;
                lock (m_lo)
                {
                    for (iIdx = m_lo.Count - 1; iIdx >= 0; iIdx--)
                    {
                        // Each item is cast to YaClientData. An item of another type throws, the
                        // error is logged, and items at lower indexes are left unchecked.
                        oItem = (YaClientData) this.m_lo[iIdx];
                        if (oItem.iNumber == i_Number)
                        {
                            m_lo.RemoveAt(iIdx);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MyError.ErrorLog("Exception: " + exception);
            }
        }

        public YaClientDataObj this[int i_]
        {
            get
            {
                YaClientDataObj obj1 = null;
                try
                {
                    lock (m_lo)
                    {
                        obj1 = this.m_lo[i_];
                    }
                }
                catch (Exception exception)
                {
                    MyError.ErrorLog("Exception: " + exception);
                    // The new exception carries only the index and count as text. The original is
                    // logged but not attached, and this count is read after the lock has been
                    // released.
                    throw new Exception("i_=" + i_.ToString() + "\tCount=" + this.m_lo.Count.ToString());
                }
                return obj1;
            }
        }

        /// <summary>
        /// True marks the match that At returns.
        /// </summary>
        public delegate bool AtItem(YaClientDataObj o_CD, object o_Param, int i_Idx, int i_Cnt);

        /// <summary>
        /// True marks the item for deletion after the pass; i_Idx and i_Cnt give its position and
        /// the count at the start.
        /// </summary>
        public delegate bool ForEachItem(YaClientDataObj o_CD, object o_Param, int i_Idx, int i_Cnt);

        public delegate void ForEachItem_AfterDelete(YaClientDataObj o_CD, object o_Param);

        /// <summary>
        /// Add calls this when an item with the same iID exists: o_Exist is that item and o_Param
        /// is the new one.
        /// </summary>
        public delegate void OnExistsItem(ref YaClientDataObj o_Exist, YaClientDataObj o_Param);
    }
}
