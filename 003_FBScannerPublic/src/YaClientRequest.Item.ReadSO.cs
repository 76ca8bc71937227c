/*
 * Reads one field of a row from a state object's receive buffer. It first skips alignment padding,
 * then either converts the field's bytes to text through ToAB and appends them to a list, or only
 * moves past them when no list is given. The row reader calls ReadSO once per item in list order.
 * It passes the previous item and the offset where the message began, because padding is measured
 * from that start and, under the Yaffil protocol, depends on the type of the field before. The
 * shared scratch buffer passed by reference is grown here when a fixed-size field does not fit,
 * and the larger array goes back to the caller.
 */
using System;
using System.Collections.Generic;

namespace FBScannerPublic
{
    public partial class YaClientRequest
    {
        public partial class Item
        {
            /// <summary>
            /// Compact layout applies when the protocol is symmetric, Yaffil or IB. The sub-type
            /// argument does not enter the result here, though a derived class may override the
            /// method.
            /// </summary>
            public virtual Boolean IsCompact(YaClientProtocol o_Protocol, ItemList.SUB_TYPE e_SubType)
            {
                Boolean bCompact = o_Protocol.bIsSymmetricProtocol || o_Protocol.bIsYaffilProtocol 
                    || o_Protocol.bIsIBProtocol;
                return bCompact;
            }

            /// <summary>
            /// мы определились только с char(YAffil) и varchar. Для остальных полей определимся позже
            /// </summary>
            /// <returns></returns>
            private Int32 GetPadSize_Ya_AfterCharAndVarchar()
            {
                // Alignment used only for the field after a Yaffil CHAR or VARCHAR. Text aligns to
                // 2; varying, quad, blob, array and timestamp align to 4; every other type aligns
                // to its own declared length, so a 4-byte long aligns to 4 and an 8-byte double to
                // 8.
                Int32 iPad = 1;        // значение выравнивания 
                switch (eSQL_Type)
                {
                    case SQL_TYPE.SQL_TEXT:
                    case SQL_TYPE.SQL_TEXT_NULLABLE:
                        iPad = 2;
                        break;
                    case SQL_TYPE.SQL_VARYING:
                    case SQL_TYPE.SQL_VARYING_NULLABLE:
                        iPad = 4;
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
                    default:
                        iPad = this.iSQL_Len;
                        break;
                } // end of switch (eSQL_Type)
                return iPad;
            }

            /// <summary>
            /// Skips the padding in front of this field and returns how many bytes were skipped.
            /// Positions are taken relative to i_MessageOffset, so the alignment is of the position
            /// inside the message, not inside the whole buffer.
            /// </summary>
            private Int32 ReadSO_Padding(ClientAsyncObj.StateObject so_, YaClientProtocol o_Protocol, Int32 i_MessageOffset, YaClientRequest.ItemList.SUB_TYPE e_SubType, Item o_Item_Prev)
            {
                Boolean bCompact = IsCompact(o_Protocol, e_SubType);
                // After a Yaffil VARYING, the gap also subtracts the previous field's declared
                // length and 2, and is masked with pad minus 2. For pad 4, position 7 and previous
                // length 3 that is (4 - 7 - 3 - 2) & 2 = -8 & 2 = 0, so nothing is skipped.
                if (o_Protocol.bIsYaffilProtocol && o_Item_Prev != null)
                    if (o_Item_Prev.eSQL_Type == SQL_TYPE.SQL_VARYING || o_Item_Prev.eSQL_Type == SQL_TYPE.SQL_VARYING_NULLABLE)
                    {
                        Int32 i_PadSizeYaAfterCharAndVarchar = GetPadSize_Ya_AfterCharAndVarchar();
                        Int32 i_YaAfterCharAndVarchar = (i_PadSizeYaAfterCharAndVarchar - (so_.iBufferOffsetOP - i_MessageOffset) - o_Item_Prev.iSQL_Len - 2 /* 0 1 */) & (i_PadSizeYaAfterCharAndVarchar - 1 - 1);
                        if (i_YaAfterCharAndVarchar > 0) 
                            so_.ReadBuffer(i_YaAfterCharAndVarchar);
                        return i_YaAfterCharAndVarchar;
                    }
                // After a Yaffil CHAR, the gap is the plain distance to the next multiple of the
                // step from GetPadSize_Ya_AfterCharAndVarchar.
                if (o_Protocol.bIsYaffilProtocol && o_Item_Prev != null)
                    if (o_Item_Prev.eSQL_Type == SQL_TYPE.SQL_TEXT || o_Item_Prev.eSQL_Type == SQL_TYPE.SQL_TEXT_NULLABLE)
                    {
                        Int32 i_PadSizeYaAfterCharAndVarchar = GetPadSize_Ya_AfterCharAndVarchar();
                        Int32 i_YaAfterCharAndVarchar = (i_PadSizeYaAfterCharAndVarchar - (so_.iBufferOffsetOP - i_MessageOffset) /* 0 1 */) & (i_PadSizeYaAfterCharAndVarchar - 1 /*0 1 2 3*/);
                        if (i_YaAfterCharAndVarchar > 0)
                            so_.ReadBuffer(i_YaAfterCharAndVarchar);
                        return i_YaAfterCharAndVarchar;
                    }
                Int32 iPadSize = GetPadSize(bCompact, o_Protocol);
                // For a power-of-two pad, (pad - pos) & (pad - 1) is the distance to the next
                // multiple. Pad 4 at position 5 gives -1 & 3 = 3, ending at 8; at position 8 it
                // gives 0.
                Int32 iPad = (iPadSize - (so_.iBufferOffsetOP - i_MessageOffset) /* 0 1 */) & (iPadSize - 1 /*0 1 2 3*/);
                if (iPad != 0)
                    so_.ReadBuffer(iPad);
                return iPad;
            }

            /// <summary>
            /// Обрабатывает поле из буфера в соответствии с Protocol
            /// </summary>
            public virtual void ReadSO(ClientAsyncObj.StateObject so_, YaClientProtocol o_Protocol, Int32 i_MessageOffset, List<Byte[]> lab_Data, ref Byte[] ab_TempBuf, ItemList.SUB_TYPE e_SubType, Item.ErrorDelegate ed_, Item o_Item_Prev)
            {
                Boolean bCompact = IsCompact(o_Protocol, e_SubType);
                // Padding must be consumed before the field, otherwise the field's value would
                // start inside the pad bytes.
                ReadSO_Padding(so_, o_Protocol, i_MessageOffset, e_SubType, o_Item_Prev);
                switch (this.eSQL_Type)
                {
                    case SQL_TYPE.SQL_VARYING:
                    case SQL_TYPE.SQL_VARYING_NULLABLE:
                        // A null list means the field is not wanted. The bytes are still consumed
                        // so the next field starts at the right position, but nothing is
                        // converted.
                        if (lab_Data != null)
                        {
                            if (o_Protocol.bIsYaffilProtocol)
                            {
                                // Yaffil varying values are read as a C string into a fresh array
                                // for each value, which ToAB then quotes.
                                Byte[] ab__ = so_.ReadCString_Alloc(bCompact, this.iSQL_Len);        // YAffil
                                lab_Data.Add(ToAB(ab__, o_Protocol, e_SubType, ed_));
                            }
                            else if (bCompact)
                            {
                                // In the other compact protocols a varying value occupies exactly
                                // its declared length, and ToAB cuts it at the first zero byte.
                                var ab2 = new Byte[this.iSQL_Len];
                                so_.ReadBuffer(this.iSQL_Len, ref ab2);
                                lab_Data.Add(ToAB(ab2, o_Protocol, e_SubType, ed_));
                            }
                            else
                            {
                                Byte[] ab__ = so_.ReadCString_Alloc(bCompact, this.iSQL_Len);        // YAffil
                                lab_Data.Add(ToAB(ab__, o_Protocol, e_SubType, ed_));
                                if (bCompact && (this.iSQL_Len > ab__.Length))
                                    so_.ReadBuffer((this.iSQL_Len - ab__.Length));
                            }
                        } else        // Пропускаем
                        {
                            if (o_Protocol.bIsYaffilProtocol)
                            {
                                // Skipping mirrors the reading branches above for each protocol;
                                // if the two differ, every later field in the row is read from the
                                // wrong position.
                                so_.ReadCString(false);                                         // YAffil
                            } else if (bCompact)
                            {
                                so_.ReadBuffer(this.iSQL_Len);
                            } else
                            {
                                so_.ReadCString(false);
                            }
                        }
                        break;
                    case SQL_TYPE.NOT_SET:
                        // An unset type reads nothing, so the stream position stays where the
                        // padding ended.
                        MyError.ErrorLog("[INFO] ParseOne_ReadRowData SQL_TYPE.NOT_SET ");
                        break;
                    default:
                        // iLnR is the number of bytes the field takes in the buffer, normally its
                        // declared length.
                        Int32 iLnR = this.iSQL_Len;
                        if (!bCompact && (eSQL_Type == SQL_TYPE.SQL_SHORT || eSQL_Type == SQL_TYPE.SQL_SHORT_NULLABLE)) iLnR = 4;    // XDR short: 4 bytes
                        if (ab_TempBuf != null)
                        {
                            // The scratch buffer only grows. Because it is passed by reference,
                            // the enlarged array replaces the caller's and is reused for later
                            // fields, and bytes past iLnR keep whatever earlier fields left there.
                            if (ab_TempBuf.Length < iLnR) ab_TempBuf = new Byte[iLnR];  // realloc
                            so_.ReadBuffer(iLnR, ref ab_TempBuf);
                            if (lab_Data != null)
                            {
                                // ToAB receives the whole scratch buffer, which can be longer than
                                // this field. Numeric cases read at fixed offsets, and text cases
                                // clip to the declared length.
                                lab_Data.Add(ToAB(ab_TempBuf, o_Protocol, e_SubType, ed_));
                            }
                        } else
                        {
                            // Without a scratch buffer the field is only skipped, even when a list
                            // was given.
                            so_.ReadBuffer(iLnR);
                        }
                        break;
                }
                return;
            }
        }
    }
}
