/*
 * Turns the raw bytes of one field into the text used in SQL output. Numbers become decimal
 * strings with a period separator, dates and times become quoted strings, and character data
 * becomes a quoted byte run. Byte order is swapped first unless the protocol is symmetric or
 * Yaffil; the IB protocol also counts as symmetric for messages with no varying field. Scaled
 * integers are multiplied by a power of ten from NumericPow, and character values are cut at their
 * first zero byte by ToAB_CheckRealSize_Char before quoting. Unsupported types and days outside
 * the DateTime range yield null.
 */
using System;

namespace FBScannerPublic
{
    public partial class YaClientRequest
    {
        public partial class Item
        {
            /// <summary>
            /// Конвертирует данные из ab_ по описанию из oData и bSymmetric
            /// </summary>
            /// <returns>Даты возвращаем здесь как '' строку</returns>
            public Byte[] ToAB(Byte[] ab_, YaClientProtocol o_Protocol, ItemList.SUB_TYPE e_SubType, Item.ErrorDelegate ed_)
            {
                String sRet = null;
                UInt32 uiMicroSeconds;
                DateTime d;
                // iOffsetIn starts as the declared length, clipped to the array size, and is the
                // count of bytes copied for the character types.
                Int32 iOffsetIn = this.iSQL_Len;
                Boolean bSymmetric = o_Protocol.bIsSymmetricProtocol || o_Protocol.bIsYaffilProtocol ||
                    (o_Protocol.bIsIBProtocol && e_SubType == ItemList.SUB_TYPE.VARCHAR_NOT_EXISTS);
                if (iOffsetIn > ab_.Length) 
                    iOffsetIn = ab_.Length;
                switch (this.eSQL_Type)
                {
                    case SQL_TYPE.SQL_SHORT:
                    case SQL_TYPE.SQL_SHORT_NULLABLE:
                        if (!bSymmetric) MyHelper.InverseBytes_B2(2, ref ab_);
                        // The 16-bit value is read from bytes 2 and 3 of the buffer. NumericPow
                        // applies the scale, so scale -2 with a stored 1234 gives 12.34.
                        Double dNumericShortVal = NumericPow(this.iSQL_Scale) * BitConverter.ToInt16(ab_, 2);
                        // Replacing the comma gives a period decimal separator in any current
                        // culture.
                        sRet = dNumericShortVal.ToString().Replace(",", ".");
                        return MyHelper.StringToByte(sRet);
                    case SQL_TYPE.SQL_DOUBLE:
                    case SQL_TYPE.SQL_DOUBLE_NULLABLE:
                        if (!bSymmetric) MyHelper.InverseBytes_B8(0, ref ab_);
                        Double d_ = BitConverter.ToDouble(ab_, 0);
                        sRet = d_.ToString();
                        // Spaces are removed, and ".0" is added when there is no period, so 3
                        // becomes "3.0" and "2,5" from a comma culture becomes "2.5".
                        sRet = sRet.Replace(',', '.');
                        sRet = sRet.Replace(" ", "");
                        if (sRet.IndexOf('.') < 0) sRet += ".0";
                        return MyHelper.StringToByte(sRet);
                    case SQL_TYPE.SQL_FLOAT:
                    case SQL_TYPE.SQL_FLOAT_NULLABLE:
                        if (!bSymmetric) MyHelper.InverseBytes_B4(0, ref ab_);
                        Single fsng = BitConverter.ToSingle(ab_, 0);
                        return MyHelper.StringToByte(fsng.ToString());
                    case SQL_TYPE.SQL_LONG:
                    case SQL_TYPE.SQL_LONG_NULLABLE:
                        if (!bSymmetric) MyHelper.InverseBytes_B4(0, ref ab_);
                        Double dNumericVal = NumericPow(this.iSQL_Scale) * BitConverter.ToInt32(ab_, 0);
                        sRet = dNumericVal.ToString().Replace(",", ".");
                        return MyHelper.StringToByte(sRet);
                    case SQL_TYPE.SQL_INT64:
                    case SQL_TYPE.SQL_INT64_NULLABLE:
                        if (!bSymmetric) MyHelper.InverseBytes_B8(0, ref ab_);
                        Double dNumericVal2 = NumericPow(this.iSQL_Scale) * BitConverter.ToInt64(ab_, 0);
                        sRet = dNumericVal2.ToString().Replace(",", ".");
                        return MyHelper.StringToByte(sRet);
                    case SQL_TYPE.SQL_QUAD:
                    case SQL_TYPE.SQL_QUAD_NULLABLE:
                        if (!bSymmetric) MyHelper.InverseBytes_B8(0, ref ab_);
                        // Quad values are converted like scaled 64-bit integers.
                        sRet = (NumericPow(iSQL_Scale) * BitConverter.ToInt64(ab_, 0)).ToString().Replace(",", ".");
                        return  MyHelper.StringToByte(sRet);
                    case SQL_TYPE.SQL_TYPE_DATE:
                    case SQL_TYPE.SQL_TYPE_DATE_NULLABLE:
                        Int32 iDateDays = BitConverter.ToInt32(ab_, 0);
                        if (!bSymmetric) iDateDays = MyHelper.InverseBytes_Int32(iDateDays);
                        // Day counts run from the Modified Julian Date epoch built here, so day 0
                        // is the epoch itself and a negative count moves back from it.
                        d = new DateTime(1858, 11, 17);
                        // AddDays throws when the result leaves the DateTime range; the field then
                        // converts to null instead of failing the row.
                        try { d = d.AddDays(iDateDays); }
                        catch (Exception ex)
                        {
                            return null;
                        }
                        return MyHelper.StringToByte("'" + MyHelper.Date2String(d) + "'");
                    case SQL_TYPE.SQL_TIMESTAMP:
                    case SQL_TYPE.SQL_TIMESTAMP_NULLABLE:
                        Int32 iDateDays_;
                        UInt32 iTimeTenMilliSeconds;
                        iDateDays_ = BitConverter.ToInt32(ab_, 0);
                        // A timestamp is two 32-bit words: days at offset 0 and the time of day at
                        // offset 4, in units that are divided by 10 to give milliseconds.
                        iTimeTenMilliSeconds = BitConverter.ToUInt32(ab_, 4);
                        if (!bSymmetric)
                        {
                            iDateDays_ = MyHelper.InverseBytes_Int32(iDateDays_);
                            iTimeTenMilliSeconds = MyHelper.InverseBytes_UInt32(iTimeTenMilliSeconds);
                        }
                        d = new DateTime(1858, 11, 17);
                        try { d = d.AddDays(iDateDays_); }
                        catch (Exception ex) { return null; }
                        if (iTimeTenMilliSeconds != 0)
                            d = d.AddMilliseconds(iTimeTenMilliSeconds / 10);
                        return MyHelper.StringToByte("'" + MyHelper.DateTimeWms2String(d, 3) + "'");
                    case SQL_TYPE.SQL_TYPE_TIME:
                    case SQL_TYPE.SQL_TYPE_TIME_NULLABLE:
                        iTimeTenMilliSeconds = BitConverter.ToUInt32(ab_, 0);
                        if (!bSymmetric) iTimeTenMilliSeconds = MyHelper.InverseBytes_UInt32(iTimeTenMilliSeconds);
                        // A default DateTime is the base, so only the time-of-day part reaches the
                        // formatter.
                        d = new DateTime();
                        d = d.AddMilliseconds(iTimeTenMilliSeconds / 10);
                        return MyHelper.StringToByte("'" + MyHelper.TimeWms2String(d, 3) + "'");
                    case SQL_TYPE.SQL_VARYING:
                    case SQL_TYPE.SQL_VARYING_NULLABLE:
                        // The value ends at the first zero byte or at the declared length,
                        // whichever comes first.
                        Boolean bChecked = this.ToAB_CheckRealSize_Char(ab_, ref iOffsetIn);
                        Byte[] av = new Byte[iOffsetIn + 2];
                        // Byte 39 is the single quote, so the two bytes ab become the four bytes
                        // 'ab'.
                        av[0] = (Byte)39;
                        av[av.Length - 1] = (Byte)39;
                        Array.Copy(ab_, 0, av, 1, iOffsetIn);
                        return av;
                    case SQL_TYPE.SQL_TEXT:
                    case SQL_TYPE.SQL_TEXT_NULLABLE:
                        ToAB_CheckRealSize_Char(ab_, ref iOffsetIn);
                        Byte[] ab = new Byte[iOffsetIn + 2];
                        ab[0] = (Byte)39;
                        ab[ab.Length - 1] = (Byte)39;
                        Array.Copy(ab_, 0, ab, 1, iOffsetIn);
                        return ab;
                    default:
                        MyError.ErrorLog("[INFO] ToAB default this.eSQL_Type=" + this.eSQL_Type);
                        return null;
                }
            } // end of ToAB
            /// <summary>
            /// Shortens i_Len to the index of the first zero byte among the first i_Len bytes and
            /// returns true, or leaves it unchanged and returns false when there is none. With
            /// bytes a, b, 0, x and i_Len 4 it sets 2.
            /// </summary>
            private Boolean ToAB_CheckRealSize_Char(Byte[] ab_, ref Int32 i_Len)
            {
                for(Int32 iOfs = 0; iOfs < i_Len; iOfs++)
                {
                    if (ab_[iOfs] == 0)
                    {
                        i_Len = iOfs;
                        return true;
                    }
                } // end of cycle
                return false;
            }
            /// <summary>
            /// Only a negative scale has an effect: -2 gives 0.01, while zero or a positive scale
            /// multiplies by 1.
            /// </summary>
            private Double NumericPow(Int32 i_Scale)
            {
                if (i_Scale < 0) return Math.Pow(10, i_Scale);
                return 1;
            }
        }
    }
}
