/*
 * Holds one traced client message: its direction flag, a private copy of its bytes and the text
 * that MyHelper.GetString makes of them.
 */
using System;
using System.Text;
using FBScannerPublic;


namespace FBScanner
{
    public class YaClientTrace
    {
        #region Variables
        private bool m_bIn;
        private byte[] m_abData;
        private string m_sCommand;
        #endregion Variables

        public YaClientTrace(bool b_In, byte[] ab_Data, int i_Size)
        {
            m_bIn = b_In;
            // Copies only the first i_Size bytes, so the caller can reuse its buffer; Array.Copy
            // throws if i_Size exceeds the length of ab_Data.
            m_abData = new byte[i_Size];
            Array.Copy(ab_Data, m_abData, i_Size);

            m_sCommand = MyHelper.GetString(m_abData, 0, i_Size);
        }

        public string sCommand
        {
            get
            {
                return m_sCommand;
            }
        }

        public byte[] abData
        {
            get
            {
                return m_abData;
            }
        }

        public bool bIn
        {
            get
            {
                return m_bIn;
            }
        }
    }// YaClientTrace
}// FBScanner
