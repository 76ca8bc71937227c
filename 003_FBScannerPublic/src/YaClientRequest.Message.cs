/*
 * Holds the field list of one numbered message and the size of one row. RowSizeCalc must run after
 * the list is filled; until then iRowSize is -1.
 */
using System;

namespace FBScannerPublic
{
    public partial class YaClientRequest
    {
        /// <summary>
        /// Описание одного сообщения: номер и лист описаний параметров сообщения
        /// </summary>
        public class Message
        {
            private Int32 m_iMessageNumber = -1;
            private Int32 m_iRowSize = -1;
            public ItemList loItem = new ItemList();
            public Message(Int32 i_MessageNumber)
            {
                m_iMessageNumber = i_MessageNumber;
            }
            /// <summary>
            /// Размер одной строки в сообщении, с учетом выравнивания
            /// </summary>
            public int iRowSize { get { return m_iRowSize; } }
            public virtual void RowSizeCalc(YaClientProtocol o_Protocol)
            {
                Int32 iOffset = 0;
                foreach (var o_Item in this.loItem)
                {
                    Int32 iPad = o_Item.GetPadSize(true, o_Protocol);
                    // Alignment uses the symmetric-layout steps from GetPadSize, whatever the
                    // protocol.
                    Int32 iPadSize = (iPad - iOffset) & (iPad - 1);
                    if (iPadSize != 0) iOffset += iPadSize;
                    switch (o_Item.eSQL_Type)
                    {
                        case SQL_TYPE.SQL_VARYING:
                        case SQL_TYPE.SQL_VARYING_NULLABLE:
                            // Varying fields take 2 extra bytes besides their declared length.
                            iOffset += 2;
                            break;
                    }
                    iOffset += o_Item.iSQL_Len;
                } // end of foreach (YaClientRequest.Item o_Item in this.loItem)
                // The row ends on a 4-byte boundary. A short of length 2 followed by a varying of
                // length 5 outside Yaffil reaches 9, then (4 - 9) & 3 = 3 more bytes give 12.
                Int32 iPad_ = 4;
                Int32 iPadSize_ = (iPad_ - iOffset) & (iPad_ - 1);
                if (iPadSize_ != 0) iOffset += iPadSize_;
                m_iRowSize = iOffset;
            }
        }
    }
}
