/*
 * Maps IP addresses to subnet names using a text mask that is either a dotted pattern with '*'
 * wildcards or a 'start-end' range. Setting sMask runs SetMask, which strips whitespace and parses
 * the text through ParseMask into either m_aiMask or the start and end arrays, and clears the
 * other form. The config-line constructor first splits a line into mask and name. MatchIP then
 * tests address bytes against whichever form is filled and returns the name on a match.
 * ConvertToCD moves the ID, mask and name to and from a YaClientData record.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

using System.Windows.Forms;

namespace FBScannerPublic
{
    public class SubnetName
    {
        long m_iID;
        string m_sName = "";
        string m_sMask = "";
        int[] m_aiMask = new int[0];
        int[] m_aiBetweenStart = new int[0];
        int[] m_aiBetweenEnd = new int[0];
        /// <summary>
        /// Shared scratch buffer for ParseMask. It caps a parsed mask at 8 parts, and each parse
        /// copies its result out of it.
        /// </summary>
        int[] m_aiBufParseMask = new int[8];

        public SubnetName(long i_ID, string s_Mask, string s_Name)
        {
            m_iID = i_ID;
            sMask = s_Mask;
            sName = s_Name;
        }

        public SubnetName(string s_Mask, string s_Name)
        {
            m_iID = FBScannerLogServer.GEN_ID__Mem();
            sMask = s_Mask;
            sName = s_Name;
        }

        public SubnetName(string s_CFGLine)
        {
            // For a line like '192.168.1.* Office LAN' the mask becomes '192.168.1.*' and the name
            // 'Office LAN'. A line with no space or tab leaves both empty, because the result of
            // ParseCFGLine is not checked.
            m_iID = FBScannerLogServer.GEN_ID__Mem();
            String s1;
            String s2;
            ParseCFGLine(s_CFGLine, out s1, out s2);
            sMask = DropSpace(s1);
            sName = s2;
        }

        public SubnetName(SubnetName o_)
        {
            m_iID = o_.m_iID;
            m_sName = o_.m_sName;
            m_sMask = o_.m_sMask;
            m_aiMask = MyHelper.CopyArray(o_.m_aiMask);
            m_aiBetweenEnd = MyHelper.CopyArray(o_.m_aiBetweenEnd);
            m_aiBetweenStart = MyHelper.CopyArray(o_.m_aiBetweenStart);
            m_aiBufParseMask = MyHelper.CopyArray(o_.m_aiBufParseMask);
        }

        public override bool Equals(Object obj_)
        {
            if(Object.ReferenceEquals(this, null))
            {
                if (Object.ReferenceEquals(obj_, null)) return true;
                return false;
            }

            if(Object.ReferenceEquals(obj_, null)) return false;

            SubnetName o = (SubnetName)obj_;

            // Compares every field, including all parsed arrays, through MyHelper.Compare.
            if (m_iID != o.m_iID) return false;
            if (m_sName != o.m_sName) return false;
            if (m_sMask != o.m_sMask) return false;
            if (!MyHelper.Compare(m_aiMask, o.m_aiMask)) return false;
            if (!MyHelper.Compare(m_aiBetweenEnd, o.m_aiBetweenEnd)) return false;
            if (!MyHelper.Compare(m_aiBetweenStart, o.m_aiBetweenStart)) return false;
            if (!MyHelper.Compare(m_aiBufParseMask, o.m_aiBufParseMask)) return false;

            return true;
        }

        public static bool Compare(List<SubnetName> o_1, List<SubnetName> o_2)
        {
            // Order matters: the lists are equal only if the items at each index are equal, and
            // Object.Equals treats two null items as equal.
            if (o_1.Count != o_2.Count) return false;

            for (int i = 0; i < o_1.Count; i++)
            {
                if (!Object.Equals(o_1[i], o_2[i])) return false;
            }

            return true;
        }

        public long iID
        {
            get { return m_iID; }
        }

        public string sName
        {
            get { return m_sName; }
            set { m_sName = value; }
        }

        public string sMask
        {
            get { return m_sMask; }
            set { SetMask(value); }
        }

        public YaClientData ConvertToCD
        {
            get
            {
                YaClientData d1 = new YaClientData(m_iID, 9);
                d1.sCursorName = this.sMask;
                d1.sCustomName = this.sName;
                return d1;
            }
            set
            {
                m_iID = value.iID;
                // Assigning through sMask reparses the text, so the parsed arrays follow the new
                // mask.
                this.sMask = value.sCursorName;
                this.sName = value.sCustomName;
            }
        }

        public string DropSpace(string s_)
        {
            string s1 = s_;

            s1 = s1.Replace(" ", "");
            s1 = s1.Replace("\t", "");
            s1 = s1.Replace("\r", "");
            s1 = s1.Replace("\n", "");

            return s1;
        }

        public int ToInt32(string s_)
        {
            try
            {
                // Any '*' in the part gives -1, the wildcard that MatchIP skips. Text that is
                // empty, non-numeric or out of range gives 0, which must then match a zero byte.
                if (s_.IndexOf('*') >= 0) return -1;
                int i1 = Convert.ToInt32(s_);
                return i1;
            }
            catch (System.Exception)
            {
            }

            return 0;
        }

        public int[] ParseMask(string s_Mask)
        {
            // Splits on dots and fills the shared buffer with up to 8 parts, then handles the
            // trailing piece after the last dot. For '192.168.*.1' the loop takes 192, 168 and -1,
            // the tail adds 1, and a new 4-element array is returned. An empty string returns an
            // empty array.
            int i_1 = 0;
            int i_2;
            int i_3 = 0;
            for (; (i_3 < 8) && (i_1 >= 0) && ((i_2 = s_Mask.IndexOf(".", i_1)) >= 0); i_1 = i_2 + 1, i_3++)
            {
                m_aiBufParseMask[i_3] = ToInt32(s_Mask.Substring(i_1, i_2 - i_1));
            }
            if ((i_3 < 8) && (i_1 < s_Mask.Length))
            {
                m_aiBufParseMask[i_3] = ToInt32(s_Mask.Substring(i_1, s_Mask.Length - i_1));
                i_3++;
            }

            int[] ai_1 = new int[i_3];
            Array.Copy(m_aiBufParseMask, ai_1, i_3);
            return ai_1;
        }

        public void SetMask(string s_Mask)
        {
            String s1 = this.DropSpace(s_Mask);
            m_sMask = s1;

            // A '-' selects range mode. Only one of the two forms is kept non-empty, and MatchIP
            // tries pattern mode first.
            int i0 = s1.IndexOf("-");

            if (i0 < 0)
            {
                if(m_aiBetweenStart.Length > 0) m_aiBetweenStart = new int[0];
                if (m_aiBetweenEnd.Length > 0) m_aiBetweenEnd = new int[0];
                m_aiMask = this.ParseMask(s1);
            }
            else
            {
                if (m_aiMask.Length > 0) m_aiMask = new int[0];
                m_aiBetweenStart = this.ParseMask(s1.Substring(0, i0));
                m_aiBetweenEnd = this.ParseMask(s1.Substring(i0+1, s1.Length - i0 - 1));
            }
        }

        bool ParseCFGLine(string s_CFGLine, out string s_Mask, out string s_Name)
        {
            s_Mask = "";
            s_Name = "";

            String s1 = s_CFGLine;
            int i1 = s1.IndexOfAny(new char[2] { ' ', '\t' });
            if (i1 < 0) return false;

            s_Mask = DropSpace(s_CFGLine.Substring(0, i1));
            // The name keeps everything after the first space or tab, with only the leading blanks
            // trimmed.
            s_Name = s_CFGLine.Substring(i1, s_CFGLine.Length - i1).TrimStart(new char[2] { ' ', '\t' });
                
            return true;
        }

        public bool MatchIP(byte[] ab_IP, out string s_Res)
        {
            s_Res = "";

            // The address must have no more bytes than the parsed mask has parts, so a 3-part mask
            // never matches a 4-byte address.
            if((m_aiMask.Length > 0) && (ab_IP.Length <= m_aiMask.Length))
            {
                for (int i = 0; i < ab_IP.Length; i++)
                {
                    if ((m_aiMask[i] >= 0) && (Convert.ToInt32(ab_IP[i]) != m_aiMask[i]))
                    {
                        return false;
                    }
                }

                s_Res = this.sName;
                return true;
            }

            // Both bounds must have the same number of parts, so a mask ending in '-' leaves the
            // end empty and disables range matching.
            if( (m_aiBetweenStart.Length > 0) &&
                (m_aiBetweenEnd.Length > 0) &&
                (m_aiBetweenStart.Length == m_aiBetweenEnd.Length) &&
                (ab_IP.Length <= m_aiBetweenStart.Length))
            {
                bool bAboveStart = false;
                bool bBelowEnd = false;
                for (int i = 0; i < ab_IP.Length; i++)
                {
                    int i1 = Convert.ToInt32(ab_IP[i]);

                    if (!bAboveStart)
                    {
                        if (i1 < m_aiBetweenStart[i]) return false;
                        if (i1 > m_aiBetweenStart[i]) bAboveStart = true;
                    }
                    if (!bBelowEnd)
                    {
                        if (i1 > m_aiBetweenEnd[i]) return false;
                        if (i1 < m_aiBetweenEnd[i]) bBelowEnd = true;
                    }
                }

                s_Res = this.sName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Built from the ID, name and mask, so equal copies hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            return m_iID.GetHashCode() ^ m_sName.GetHashCode() ^ m_sMask.GetHashCode();
        }
    }
}
