using System;
using System.Collections.Generic;

namespace FBScannerPublic
{
    public partial class YaClientRequest
    {
        /// <summary>
        /// Scratch buffer shared by every field of every row. Item.ReadSO may replace it with a
        /// larger array through ref.
        /// </summary>
        protected byte[] m_abSO_DataBuf = new byte[0x10];        // Временный массив для приема массивов байт из SO

        /// <summary>
        /// Читает одну строку данных из буфера по описанию из m_htMessage.
        /// lab_Data может быть null, в этом случае все поля пропускаются, т.е. они к нам не попали по условию выбора данных
        /// </summary>
        public void ReadSO(ClientAsyncObj.StateObject so_, YaClientProtocol o_Protocol, Int32 i_MessageNumber, Item.ErrorDelegate ed_)
        {
            ReadSO(so_, o_Protocol, i_MessageNumber, null, ed_);
        }

        public void ReadSO(ClientAsyncObj.StateObject so_, YaClientProtocol o_Protocol, Int32 i_MessageNumber, List<Byte[]> lab_Data, Item.ErrorDelegate ed_)
        {
            // Field alignment is measured from here, the start of the row.
            Int32 iStart = so_.iBufferOffsetOP;
            Message oMessage = (Message)m_htMessage[i_MessageNumber];
            // Hashtable returns null for a missing key, so an unknown message number throws here.
            if(oMessage == null) throw new Exception("ReadSO.i_MessageNumber = " + i_MessageNumber + "; m_htMessage.Count=" + m_htMessage.Count);
            Int32 lCount2 = oMessage.loItem.Count;
            Item o_Item;
            Item o_Item_Prev;
            for (Int32 iNum = 0; iNum < lCount2; iNum++)
            {
                o_Item = oMessage.loItem[iNum];
                // The previous item is needed because Yaffil padding depends on whether it was a
                // char or a varchar.
                o_Item_Prev = iNum == 0 ? null : oMessage.loItem[iNum - 1];
                o_Item.ReadSO(so_, o_Protocol, iStart, lab_Data, ref m_abSO_DataBuf, oMessage.loItem.eSubType, ed_, o_Item_Prev);
            } // end of for (Int32 iNum = 0; iNum < oMessage.loItem.Count; iNum++) {
            Int32 iPaddSize = 0x04;
            // Subtraction binds tighter than &, so this is (4 - offset) & 3. It uses the absolute
            // buffer offset, not the row start. Example: offset 13 gives 3.
            Int32 iPad = iPaddSize - so_.iBufferOffsetOP & iPaddSize - 1;     // добиваем выравнивание
            if (iPad != 0) so_.ReadBuffer(iPad);
        } // end of ReadSO
    } // end of class YaClientRequest
} // end of namespace FBScannerPublic
