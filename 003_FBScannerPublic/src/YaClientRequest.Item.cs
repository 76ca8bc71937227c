/*
 * Describes one message field by its SQL type, scale, sub-type and declared byte length, and
 * decides the alignment the field needs. GetPadSize forces 4-byte alignment for every field when
 * the layout is not symmetric. Otherwise it picks the step from the type, and the Yaffil protocol
 * aligns varying and default types to 4.
 */
using System;

namespace FBScannerPublic
{
    public partial class YaClientRequest
    {
        public partial class Item
        {
            /// <summary>
            /// The flag is passed true for the unrecognised BLR code report in
            /// SetBytes_ItemFromBLR.
            /// </summary>
            public delegate void ErrorDelegate(String s_, Boolean b_Must);

            public SQL_TYPE eSQL_Type;
            public Int16 iSQL_Scale;
            public Int16 iSQL_Sub_Type;
            public UInt16 iSQL_Len;

            /// <summary>
            /// A new item has no type yet and a length of 4 until a BLR description fills it in.
            /// </summary>
            public Item()
            {
                this.eSQL_Type = SQL_TYPE.NOT_SET;
                this.iSQL_Scale = 0;
                this.iSQL_Sub_Type = 0;
                this.iSQL_Len = 4;
            }

            /// <summary>
            /// Copies all four descriptor fields from the given item.
            /// </summary>
            public Item(YaClientRequest.Item o_)
            {
                this.eSQL_Type = o_.eSQL_Type;
                this.iSQL_Scale = o_.iSQL_Scale;
                this.iSQL_Sub_Type = o_.iSQL_Sub_Type;
                this.iSQL_Len = o_.iSQL_Len;
            }

            /// <summary>
            /// Returns the alignment step in bytes. Text aligns to 2, and outside Yaffil a varying
            /// field also aligns to 2.
            /// </summary>
            public virtual Int32 GetPadSize(Boolean b_SymmetricProtocol, YaClientProtocol o_Protocol)
            {
                if (!b_SymmetricProtocol)
                    return 4;
                Int32 iPad = 1;        // значение выравнивания 
                switch (eSQL_Type)
                {
                    case SQL_TYPE.SQL_TEXT:
                    case SQL_TYPE.SQL_TEXT_NULLABLE:
                        iPad = 2;
                        break;
                    case SQL_TYPE.SQL_VARYING:
                    case SQL_TYPE.SQL_VARYING_NULLABLE:
                        if(o_Protocol.bIsYaffilProtocol)
                            iPad = 4;
                        else
                            iPad = 2;
                        break;
                    case SQL_TYPE.SQL_QUAD:
                    case SQL_TYPE.SQL_QUAD_NULLABLE:
                    case SQL_TYPE.SQL_BLOB:
                    case SQL_TYPE.SQL_BLOB_NULLABLE:
                    case SQL_TYPE.SQL_ARRAY:
                    case SQL_TYPE.SQL_ARRAY_NULLABLE:
                    case SQL_TYPE.SQL_TIMESTAMP:
                    case SQL_TYPE.SQL_TIMESTAMP_NULLABLE:
                        iPad = 4;
                        break;
                    case SQL_TYPE.SQL_SHORT:
                    case SQL_TYPE.SQL_SHORT_NULLABLE:
                        // A short aligns to its own length, which is 2 both for plain shorts and
                        // for IB booleans described as shorts.
                        iPad = this.iSQL_Len;
                        break;
                    default:
                        if (o_Protocol.bIsYaffilProtocol)
                            iPad = 4;
                        else
                            iPad = this.iSQL_Len;
                        break;
                } // end of switch (eSQL_Type)
                return iPad;
            }
        }
    }
}
