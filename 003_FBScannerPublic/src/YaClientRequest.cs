/*
 * Builds the field layout of each message from a BLR byte string and keeps the layouts keyed by
 * message number for the row readers. SetBytesFromBLR_Base checks the version word, then reads
 * each message block in turn: its number, its field count, and one descriptor per field from
 * SetBytes_ItemFromBLR. That method maps a BLR type code and its operands to an Item and advances
 * the shared position. Each message is then marked by whether it holds a varying field, its row
 * size is computed, and it is stored. Truncated or unexpected input returns false at once.
 */
using System;
using System.Collections;

namespace FBScannerPublic
{
    public partial class YaClientRequest
    {
        /// <summary>
        /// Keys are message numbers read from single bytes, so they range from 0 to 255. Looking up
        /// a number that is not present yields null.
        /// </summary>
        private Hashtable m_htMessage = new Hashtable();                // Описание параметров разных сообщений. Ключ номер сообщения. Значени это структура со списком элементов о данных

        /// <summary>
        /// Устанавливает BLR для параметров запроса из буфера
        /// </summary>
        public virtual Boolean SetBytesFromBLR_Base(byte[] ab_CString, Int32 i_Size, Int32 i_Offset, YaClientProtocol o_Protocol, Item.ErrorDelegate ed_)
        {
            // An empty BLR counts as success and leaves the existing table untouched.
            if (i_Size == 0) return true;
            Int32 iPos = i_Offset + 0;
            // iEnd is clipped to the array, so a size running past the buffer is shortened to the
            // bytes actually present.
            Int32 iEnd = Math.Min(i_Offset + i_Size, ab_CString.Length);    // граница данных BLR
            // At least the two version bytes must be present.
            if (i_Offset < 0 || iPos + 2 > iEnd) return false;
            UInt16 iBlrVersion = MyHelper.GetBytes_UInt16(ab_CString, ref iPos);
            if (iBlrVersion != 516 && iBlrVersion != 517)   // 516 - dsc_version5, 517 - dsc_version6
                return false;
            // The table is cleared only after the version is accepted; a failure later leaves the
            // messages parsed so far in it.
            m_htMessage.Clear();
            // Последовательность описаний BLR
            while (true)
            {
                if (iPos >= iEnd) break;                                    // данные BLR закончились
                byte cStreamType = ab_CString[iPos++];
                // Any byte other than blr_message ends the sequence, and that byte has already
                // been consumed.
                if (cStreamType != (byte)BLR_CODE.blr_message) break;       // не message, значит кончились сообщения, выходим
                // Three bytes cover the one-byte message number and the 16-bit field count.
                if (iPos + 3 > iEnd) return false;                          // номер сообщения и число описаний не помещаются в буфер
                int iMessageNumber = ab_CString[iPos++];
                // Начали разбор сообщения
                Message oMessage = new Message(iMessageNumber);
                oMessage.loItem.eSubType = ItemList.SUB_TYPE.NOT_SET;    // по умолчанию
                // A zero or negative count yields a message with no fields, which is then marked
                // as having no varying field.
                Int16 iNumber = MyHelper.GetBytes_Int16(ab_CString, ref iPos);   // число описаний параметра в сообщении
                for (int iItemNum = 0; iItemNum < iNumber; iItemNum++)
                {
                    Item oItem = SetBytes_ItemFromBLR(ab_CString, iEnd, ref iPos, ed_, o_Protocol.bIsIBServer);
                    // A null item means truncated input or an end marker where a field was
                    // expected; either way the whole parse fails.
                    if (oItem == null) return false;
                    // устанавливаем признак
                    switch (oItem.eSQL_Type)
                    {
                        case SQL_TYPE.SQL_VARYING:
                        case SQL_TYPE.SQL_VARYING_NULLABLE:
                            oMessage.loItem.eSubType =  ItemList.SUB_TYPE.VARCHAR_EXISTS;       // для интерпретации данных нужен будет знак полей
                            break;
                    }
                    oMessage.loItem.Add(oItem);
                }
                // Messages without a varying field get VARCHAR_NOT_EXISTS, which ToAB uses to
                // treat IB data as symmetric.
                if (oMessage.loItem.eSubType == ItemList.SUB_TYPE.NOT_SET) oMessage.loItem.eSubType = ItemList.SUB_TYPE.VARCHAR_NOT_EXISTS;        // значит было установки в цикле
                oMessage.RowSizeCalc(o_Protocol);
                // Hashtable.Add throws if the same message number appears twice in one BLR.
                m_htMessage.Add(iMessageNumber, oMessage);      // Запоминаем описание параметров
                // Есть продолжение блока - смотрим следующий тип хранимого потока
            } // end of while (true) {
            // Success requires at least one message.
            return (m_htMessage.Count > 0);
        }

        /// <summary>
        /// Устанавливает описание одного параметра из BLR данных
        /// </summary>
        protected virtual Item SetBytes_ItemFromBLR(Byte[] ab_CString, Int32 i_EndPos, ref Int32 i_Ofs, Item.ErrorDelegate ed_, Boolean b_ServerIB)
        {
            // At least four bytes must remain, which also keeps the end-marker test below within
            // the array.
            if (i_Ofs + 4 > i_EndPos)   // четыре "обязательных" байта
                return null;
            BLR_CODE eBLRType = (BLR_CODE)ab_CString[i_Ofs++];
            // The pair blr_end, blr_eoc consumes both bytes and returns null, which the caller
            // treats as failure.
            if (eBLRType == BLR_CODE.blr_end && ab_CString[i_Ofs] == (byte)BLR_CODE.blr_eoc)           // blr_end, blr_eoc - признак конца списка данных
            {
                i_Ofs += 1;
                return null;
            } // end of if (eBLRType == BLR_CODE.blr_end && ab_CString[i_Ofs] == (byte)BLR_CODE.blr_eoc)
            Item o_Item = new Item();
            switch (eBLRType)
            {
                case BLR_CODE.blr_long:
                    o_Item.eSQL_Type = SQL_TYPE.SQL_LONG;
                    o_Item.iSQL_Len = 4;
                    // The scale byte is read as signed, so 0xFE becomes -2, which ToAB turns into
                    // two decimal places.
                    o_Item.iSQL_Scale = (SByte)ab_CString[i_Ofs];
                    i_Ofs += 1;
                    break;
                case BLR_CODE.blr_timestamp:
                    o_Item.eSQL_Type = SQL_TYPE.SQL_TIMESTAMP;
                    o_Item.iSQL_Len = 8;
                    break;
                case BLR_CODE.blr_short:
                    o_Item.eSQL_Type = SQL_TYPE.SQL_SHORT;
                    o_Item.iSQL_Len = 2;
                    o_Item.iSQL_Scale = (SByte)ab_CString[i_Ofs];
                    i_Ofs += 1;
                    break;
                case BLR_CODE.blr_int64:
                    o_Item.eSQL_Type = SQL_TYPE.SQL_INT64;
                    o_Item.iSQL_Len = 8;
                    o_Item.iSQL_Scale = (SByte)ab_CString[i_Ofs];
                    i_Ofs += 1;
                    break;
                case BLR_CODE.blr_double:
                    o_Item.eSQL_Type = SQL_TYPE.SQL_DOUBLE;
                    o_Item.iSQL_Len = 8;
                    break;
                case BLR_CODE.blr_float:
                    o_Item.eSQL_Type = SQL_TYPE.SQL_FLOAT;
                    o_Item.iSQL_Len = 4;
                    break;
                case BLR_CODE.blr_text:
                    o_Item.eSQL_Type = SQL_TYPE.SQL_TEXT;
                    // Character lengths are 16-bit values read by GetBytes_UInt16, which also
                    // advances i_Ofs.
                    o_Item.iSQL_Len = MyHelper.GetBytes_UInt16(ab_CString, ref i_Ofs);
                    break;
                case BLR_CODE.blr_text2:
                    o_Item.eSQL_Type = SQL_TYPE.SQL_TEXT;
                    // In the "2" variants the extra 16-bit operand before the length is stored in
                    // iSQL_Scale.
                    o_Item.iSQL_Scale = MyHelper.GetBytes_Int16(ab_CString, ref i_Ofs);
                    o_Item.iSQL_Len = MyHelper.GetBytes_UInt16(ab_CString, ref i_Ofs);
                    break;
                case BLR_CODE.blr_varying:
                    o_Item.eSQL_Type = SQL_TYPE.SQL_VARYING;
                    o_Item.iSQL_Len = MyHelper.GetBytes_UInt16(ab_CString, ref i_Ofs);
                    break;
                case BLR_CODE.blr_varying2:
                    o_Item.eSQL_Type = SQL_TYPE.SQL_VARYING;
                    o_Item.iSQL_Scale = MyHelper.GetBytes_Int16(ab_CString, ref i_Ofs);
                    o_Item.iSQL_Len = MyHelper.GetBytes_UInt16(ab_CString, ref i_Ofs);
                    break;
                case BLR_CODE.blr_cstring:
                    // C strings are described as varying fields, so they get varying padding and
                    // reading.
                    o_Item.eSQL_Type = SQL_TYPE.SQL_VARYING;
                    o_Item.iSQL_Len = MyHelper.GetBytes_UInt16(ab_CString, ref i_Ofs);
                    break;
                case BLR_CODE.blr_cstring2:
                    o_Item.eSQL_Type = SQL_TYPE.SQL_VARYING;
                    o_Item.iSQL_Scale = MyHelper.GetBytes_Int16(ab_CString, ref i_Ofs);
                    o_Item.iSQL_Len = MyHelper.GetBytes_UInt16(ab_CString, ref i_Ofs);
                    break;
                case BLR_CODE.blr_quad:
                    o_Item.eSQL_Type = SQL_TYPE.SQL_QUAD;
                    o_Item.iSQL_Len = 8;
                    o_Item.iSQL_Scale = (SByte)ab_CString[i_Ofs];
                    i_Ofs += 1;
                    break;
                case BLR_CODE.blr_sql_date:
                    o_Item.eSQL_Type = SQL_TYPE.SQL_TYPE_DATE;
                    o_Item.iSQL_Len = 4;
                    break;
                case BLR_CODE.blr_sql_time:
                    o_Item.eSQL_Type = SQL_TYPE.SQL_TYPE_TIME;
                    o_Item.iSQL_Len = 4;
                    break;
                case BLR_CODE.blr_blob2__or__IB_BOOLEAN:
                    // On an IB server this code is a boolean, read as a 2-byte short with scale 0;
                    // otherwise it is an 8-byte blob. Either way one operand byte is skipped.
                    if (b_ServerIB)
                    {
                        o_Item.eSQL_Type = SQL_TYPE.SQL_SHORT;  // BOOLEAN - short
                        o_Item.iSQL_Len = 2;                    // BOOLEAN - short
                        o_Item.iSQL_Scale = 0;
                    }
                    else
                    {
                        o_Item.eSQL_Type = SQL_TYPE.SQL_BLOB;
                        o_Item.iSQL_Len = 8;
                    }
                    i_Ofs += 1;
                    break;
                default:
                    // An unknown code is reported but still returns an Item of type NOT_SET and
                    // length 4. None of its operand bytes are consumed, so parsing continues at
                    // the next byte.
                    if (ed_ != null) 
                        ed_("[BUGCHECK] SetBytes_ParamFromBLR.default; eBLRType=" + eBLRType.ToString(), true);
                    MyError.ErrorLog("[BUGCHECK] SetBytes_ParamFromBLR.default; eBLRType=" + eBLRType.ToString());
                    break;
            } // end of switch (eBLRType)
            return o_Item;
        } // end of SetBytes_ItemFromBLR
    } // end of class YaClientRequest
} // end of namespace FBScannerPublic
