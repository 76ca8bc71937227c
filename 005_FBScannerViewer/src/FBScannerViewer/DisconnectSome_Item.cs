/*
 * Holds string values keyed by column name, plus a list of long IDs with no repeats. SetValue and
 * GetValue read and write the values, and AddID merges in new IDs. Equals and GetHashCode look
 * only at the stored values, never at the IDs, title or column. GetRow flattens the item into an
 * object array: the first ID, the ID count, then the values in the owning list's column order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;

namespace FBScannerViewer
{
    class DisconnectSome_Item
    {
        /// <summary>
        /// The owning list, whose Columns order GetRow follows; the copy constructor shares it
        /// rather than copying it.
        /// </summary>
        private DisconnectSome_List m_oList;
        private System.Collections.Hashtable m_ht = new System.Collections.Hashtable();
        private List<long> m_liID = new List<long>();

        private string m_sColumn = "";
        private string m_sTitle = "";


        public DisconnectSome_Item(DisconnectSome_List o_List)
        {
            m_oList = o_List;
        }

        /// <summary>
        /// Copies the value table and the IDs into this item's own containers; sTitle and sColumn
        /// are not copied and stay empty.
        /// </summary>
        public DisconnectSome_Item(DisconnectSome_Item o_)
        {
            m_oList = o_.m_oList;

            //copy dict
            m_ht.Clear();
            foreach (DictionaryEntry de in o_.m_ht)
            {
                m_ht.Add(de.Key, de.Value);
            }

            //copy list
            m_liID.Clear();
            m_liID.AddRange(o_.m_liID);
            
        }

        public override int GetHashCode()
        {
            // Built from the stored values only, as Equals compares; null values are skipped
            // because a missing key and a null value compare equal.
            int h = 0;
            foreach (DictionaryEntry de in m_ht)
            {
                if (de.Value != null)
                    h ^= de.Key.GetHashCode() * 31 + de.Value.GetHashCode();
            }
            return h;
        }

        public string GetValue(string s_Column)
        {
            // A column that was never set reads as null, because Hashtable returns null for a
            // missing key.
            return (string)m_ht[s_Column];
        }

        public void SetValue(string s_Column, string s_Value)
        {
            m_ht[s_Column] = s_Value;
        }

        public List<long> liID
        {
            get { return m_liID; }
        }

        public void AddID(List<long> li_ID)
        {
            foreach (long l in li_ID)
            {
                AddID(l);
            }
        }

        /// <summary>
        /// IndexOf is a linear scan, so each ID is kept once, in the order it was first added.
        /// </summary>
        public void AddID(long i_ID)
        {
            if (m_liID.IndexOf(i_ID) < 0)
            {
                m_liID.Add(i_ID);
            }
        }

        public override bool Equals(object obj_)
        {
            if (object.ReferenceEquals(this, null))
            {
                if (object.ReferenceEquals(obj_, null)) return true;
                return false;
            }

            if (object.ReferenceEquals(obj_, null))
                return false;

            // A non-null argument of any other type makes this cast throw InvalidCastException.
            DisconnectSome_Item dsi = (DisconnectSome_Item)obj_;
            // Only keys in the other item's table are checked; a key missing from this table reads
            // as null here.
            foreach (DictionaryEntry de in dsi.m_ht)
            {
                if (!object.Equals(de.Value, m_ht[de.Key]))
                    return false;
            }            
            return true;            
        }

        public string sTitle
        {
            set
            {
                m_sTitle = value;
            }
            get
            {
                return m_sTitle;
            }
        }

        public string sColumn
        {
            set
            {
                m_sColumn = value;
            }
            get
            {
                return m_sColumn;
            }
        }

        public object[] GetRow()
        {
            // Two leading slots, then one slot per stored value. Filling assumes Columns has no
            // more entries than the table, and liID[0] needs at least one ID. Example: IDs {7, 9}
            // and columns A, B give [7, 2, A's value, B's value].
            object[] o = new object[m_ht.Count + 2];

            int idx = 0;

            //centric params
            o[idx++] = liID[0];
            o[idx++] = liID.Count;

            //order column 
            List<string> liCol = m_oList.Columns;
            foreach (string s_Col in liCol)
            {
                o[idx++] = m_ht[s_Col];
            }
            return o;
        }

    }
}
