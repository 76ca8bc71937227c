/*
 * Writes monitoring records to a logging database through native wrapper calls, on top of the
 * Native_Connect base that holds the connection handle m_iConnect. Set parses a connection string
 * and picks the generator step and ID width. OpenConnect_Wrap opens the native connection, and
 * OpenConnect_After then checks or creates the log tables. SaveToDB routes each client-data object
 * by iObjectType to an attachment, transaction or statement writer, which inserts it on the first
 * call and updates it later, and Commit commits the work. The static m_bIsBigInt is shared by
 * every instance and selects 64-bit or 32-bit ID generation; each metadata check can reset it.
 */
using System;
using System.Text;
using FBScannerPublic.Properties;

namespace FBScannerPublic
{
    public class FBScannerLogNative_Connect : Native_Connect
    {
        /// <summary>
        /// Static, so it is shared by all instances. Set and both metadata checks write it, and
        /// GEN_ID reads it to choose the 64-bit or 32-bit generator call. The last writer wins, so
        /// a check on one connection changes the ID width for every other.
        /// </summary>
        public static bool m_bIsBigInt = true;

        /// <summary>
        /// Generator increment handed to the native connect call; it stays 1 until Set replaces it.
        /// </summary>
        private int m_iGEN_Step = 1;

        public FBScannerLogNative_Connect()
        {
        }

        /// <summary>
        /// The base step runs first, then the log schema is checked on the new handle;
        /// OpenConnect_CheckMetadata returns at once if the handle is negative.
        /// </summary>
        protected override void OpenConnect_After()
        {
            base.OpenConnect_After();
            OpenConnect_CheckMetadata();
        }

        protected override int OpenConnect_Wrap(ref string s_Error)
        {
            // Fixed 32000-character buffer for native error text; its Capacity is passed as the
            // buffer length so the native side knows how much it may write.
            StringBuilder sbError = new StringBuilder(32000);
            int iResult = FBScannerTALRERIO_Wrapper.FBScannerLogNative_Connect(m_sDatabase, m_sUserName, m_sUserPassword, m_iGEN_Step, m_iDllID, sbError, sbError.Capacity);
            // A negative result marks failure, and only then is the buffer copied into s_Error, so
            // on success s_Error keeps whatever the caller passed in. The raw result is returned
            // either way.
            if (iResult < 0)
            {
                s_Error = sbError.ToString();
            }
            return iResult;
        }

        public void Set(string s_ConnectionString, int i_GEN_Step, bool b_IsBigInt)
        {
            // Splits the connection string into the base fields for database, user, password,
            // dialect and library; they are used on the next open.
            FBScannerLogServer.NativeConnectionString_To_Params(s_ConnectionString, out m_sDatabase, out m_sUserName, out m_sUserPassword, out m_iDialect, out m_sDLL);
            m_iGEN_Step = i_GEN_Step;
            // Writes the static flag, so it affects every instance until a metadata check
            // overrides it.
            m_bIsBigInt = b_IsBigInt;
        }

        public void OpenConnect_CheckMetadata()
        {
            // A negative m_iConnect means no open connection, so the check is skipped.
            if (m_iConnect < 0)
            {
                return;
            }
            CheckMetadata_Log(m_iConnect);
        }

        public static void CheckMetadata_Log(int i_Connect)
        {
            // Result 1 marks a 32-bit log layout and 2 a 64-bit one. Any other value leaves
            // m_bIsBigInt untouched and skips the version table, transaction table and index
            // checks, though the version check at the end still runs.
            int iResult = FBScannerTALRERIO_Wrapper.FBScannerLogNative_CheckMetadata_Log(i_Connect, "FBSCANNER$LOG", Resources.SQL_LOGTABLE_64, Resources.SQL_LOGTABLE_32);
            switch (iResult)
            {
                case 1:
                    m_bIsBigInt = false;
                    FBScannerTALRERIO_Wrapper.FBScannerLogNative_CheckMetadata_Table(i_Connect, "FBSCANNER$VERSION", Resources.SQL_VERSIONTABLE_32);
                    break;
                case 2:
                    m_bIsBigInt = true;
                    FBScannerTALRERIO_Wrapper.FBScannerLogNative_CheckMetadata_Table(i_Connect, "FBSCANNER$VERSION", Resources.SQL_VERSIONTABLE_64);
                    break;
            }
            // The transaction-info table and its two indexes, on SAMPLE_TIME and DB_FILENAME, have
            // one layout for both widths, so they are checked only once the log result is 1 or 2.
            if (iResult == 1 || iResult == 2)
            {
                FBScannerTALRERIO_Wrapper.FBScannerLogNative_CheckMetadata_Table(i_Connect, "FBSCANNER$TRA", Resources.SQL_TRANSTABLE);
                FBScannerTALRERIO_Wrapper.FBScannerLogNative_CheckMetadata_Index(i_Connect, "FBSCANNER$TRA", "FBSCANNER$TRA_IDX_T", "SAMPLE_TIME");
                FBScannerTALRERIO_Wrapper.FBScannerLogNative_CheckMetadata_Index(i_Connect, "FBSCANNER$TRA", "FBSCANNER$TRA_IDX_DB", "DB_FILENAME");
            }
            // Runs whatever the log check returned and passes the running assembly version to the
            // native side.
            FBScannerTALRERIO_Wrapper.FBScannerLogNative_Check_FBSVersion(i_Connect, MyError.sAssemblyVersion);
        }

        public static void CheckMetadata(int i_Connect)
        {
            // The generator check comes first, so when both checks return 1 or 2, the log check's
            // setting of m_bIsBigInt is the one that stays.
            CheckMetadata_Gen_ID(i_Connect);
            CheckMetadata_Log(i_Connect);
        }

        public static void CheckMetadata_Gen_ID(int i_Connect)
        {
            int iResult = FBScannerTALRERIO_Wrapper.FBScannerLogNative_CheckMetadata_Gen_ID(i_Connect, "FBSCANNER$LOG_ID");
            // Same convention as the log check: 1 means 32-bit, 2 means 64-bit, and other results
            // leave the flag as it was.
            switch (iResult)
            {
                case 1:
                    m_bIsBigInt = false;
                    break;
                case 2:
                    m_bIsBigInt = true;
                    break;
            }
        }

        /// <summary>
        /// Returns the next log ID advanced by i_Step. The result is -1 when the connection cannot
        /// be opened, 0 after a deny-of-service exception or any other logged exception, and
        /// otherwise the native value.
        /// </summary>
        public long GEN_ID(int i_Step)
        {
            try
            {
                long iID = -1L;
                if (OpenConnect())
                {
                    // The static flag chooses between the 64-bit and 32-bit generator calls; the
                    // 32-bit result is widened to long.
                    if (m_bIsBigInt)
                    {
                        iID = FBScannerTALRERIO_Wrapper.FBScannerLogNative_GEN_ID(m_iConnect, i_Step);
                    }
                    else
                    {
                        iID = FBScannerTALRERIO_Wrapper.FBScannerLogNative_GEN_ID32(m_iConnect, i_Step);
                    }
                }
                return iID;
            }
            catch (Native_Connect.DenyOfServiceException)
            {
            }
            catch (Exception ex)
            {
                MyError.ErrorLog("Exception: " + ex);
            }
            return 0L;
        }

        /// <summary>
        /// Opens the connection if needed, then dispatches on iObjectType: 1 is an attachment, 2 a
        /// transaction, 3 a statement. Other types, and objects already marked saved, are ignored.
        /// </summary>
        public void SaveToDB(YaClientData o_CD)
        {
            if (o_CD.bState_ForLog_Saved)
            {
                return;
            }
            if (!OpenConnect())
            {
                return;
            }
            switch (o_CD.iObjectType)
            {
                case 1:
                    SaveToDB_Attachment(o_CD);
                    break;
                case 2:
                    SaveToDB_Transaction(o_CD);
                    break;
                case 3:
                    SaveToDB_Statement(o_CD);
                    break;
            }
        }

        /// <summary>
        /// Writes one attachment row. While bState_ForLog_Inserted is false the call inserts the
        /// row and sets both flags; later calls update the row and set Saved. It uses m_iConnect as
        /// is, so a direct caller must open the connection first; SaveToDB does that.
        /// </summary>
        public void SaveToDB_Attachment(YaClientData o_CD)
        {
            try
            {
                // The type check is repeated so that a direct call cannot cast a non-attachment to
                // YaClientData_Con below.
                if (o_CD.iObjectType != 1)
                {
                    return;
                }
                if (o_CD.bState_ForLog_Saved)
                {
                    return;
                }
                YaClientData_Con oCon = (YaClientData_Con)o_CD;
                if (!o_CD.bState_ForLog_Inserted)
                {
                    int iInsertResult = FBScannerTALRERIO_Wrapper.FBScannerLogNative_Con_Insert(m_iConnect, oCon.iID_ForLog, oCon.iPID, oCon.sClient_IP, oCon.sClient_Name, oCon.sCustomName, oCon.sSubnetName, oCon.sDatabase, oCon.sDBUser, oCon.sDBRole, oCon.iClientPID, oCon.sClientProcessName, FBScannerTALRERIO_Wrapper.DateTime2BytesTMSTRUCT(oCon.dtStart));
                    if (iInsertResult < 0)
                    {
                        DenyOfService();
                    }
                    o_CD.bState_ForLog_Inserted = true;
                    o_CD.bState_ForLog_Saved = true;
                }
                else
                {
                    byte[] abLatestRetaining = null;
                    // The retaining time is sent only when it is set (positive ticks) and differs
                    // from the start time; otherwise null goes to the native call.
                    if (o_CD.dtStart != o_CD.dtLatestRetaining && o_CD.dtLatestRetaining.Ticks > 0L)
                    {
                        abLatestRetaining = FBScannerTALRERIO_Wrapper.DateTime2BytesTMSTRUCT(o_CD.dtLatestRetaining);
                    }
                    byte[] abLastActivity = FBScannerTALRERIO_Wrapper.DateTime2BytesTMSTRUCT(oCon.dtLastActivity);
                    // TimeSpan ticks are 100 ns, so dividing by 10000 gives milliseconds: 2.5 s is
                    // 25,000,000 ticks, which gives 2500. The int cast holds up to about 24.8
                    // days.
                    int iCPUUser = (int)(oCon.tsCPUTime_User.Ticks / 10000L);
                    int iCPUPrivileged = (int)(oCon.tsCPUTime_Privileged.Ticks / 10000L);
                    int iPrepare = (int)(oCon.tsPrepareTime.Ticks / 10000L);
                    int iExecute = (int)(oCon.tsExecuteTime.Ticks / 10000L);
                    int iUpdateResult = FBScannerTALRERIO_Wrapper.FBScannerLogNative_Con_Update(m_iConnect, oCon.iID_ForLog, oCon.sClient_IP, oCon.sClient_Name, oCon.sCustomName, oCon.sSubnetName, oCon.sDatabase, oCon.sDBUser, oCon.sDBRole, oCon.iClientPID, oCon.sClientProcessName, abLastActivity, abLatestRetaining, iCPUUser, iCPUPrivileged, iPrepare, iExecute, oCon.iFetchCount, oCon.iTransferBytesIn, oCon.iTransferBytesOut, FBScannerTALRERIO_Wrapper.DateTime2BytesTMSTRUCT(oCon.dtLastActivity));
                    if (iUpdateResult < 0)
                    {
                        DenyOfService();
                    }
                    o_CD.bState_ForLog_Saved = true;
                }
            }
            catch (Native_Connect.DenyOfServiceException)
            {
            }
            catch (Exception ex)
            {
                // Other exceptions are only logged. If the throw happens before the flags are set,
                // they keep their old values, so the next call takes the same path again.
                MyError.ErrorLog("Exception: " + ex);
            }
        }

        public void SaveToDB_Transaction(YaClientData o_CD)
        {
            try
            {
                if (o_CD.iObjectType != 2)
                {
                    return;
                }
                if (o_CD.bState_ForLog_Saved)
                {
                    return;
                }
                byte[] abLatestRetaining = null;
                // Same retaining-time rule as for attachments: null unless it is set and differs
                // from dtStart.
                if (o_CD.dtStart != o_CD.dtLatestRetaining && o_CD.dtLatestRetaining.Ticks > 0L)
                {
                    abLatestRetaining = FBScannerTALRERIO_Wrapper.DateTime2BytesTMSTRUCT(o_CD.dtLatestRetaining);
                }
                int iCPUUser = (int)(o_CD.tsCPUTime_User.Ticks / 10000L);
                int iCPUPrivileged = (int)(o_CD.tsCPUTime_Privileged.Ticks / 10000L);
                int iPrepare = (int)(o_CD.tsPrepareTime.Ticks / 10000L);
                int iExecute = (int)(o_CD.tsExecuteTime.Ticks / 10000L);
                // Only the insert path sends the command text; updates send the changing times and
                // counters.
                if (!o_CD.bState_ForLog_Inserted)
                {
                    byte[] abCommand = null;
                    if (o_CD.abCommand != null)
                    {
                        // MyHelper turns the command bytes into a string and back into bytes
                        // before sending; a null command is sent as null with length 0.
                        abCommand = MyHelper.ToByte(MyHelper.TBP_GetString(o_CD.abCommand));
                    }
                    int iInsertResult = FBScannerTALRERIO_Wrapper.FBScannerLogNative_Tr_Insert(m_iConnect, o_CD.iID_ForLog, o_CD.iAttachmentID_ForLog, o_CD.iID_ForLog, o_CD.sCustomName, FBScannerTALRERIO_Wrapper.DateTime2BytesTMSTRUCT(o_CD.dtStart), abCommand, (uint)(abCommand == null ? 0 : abCommand.Length), FBScannerTALRERIO_Wrapper.DateTime2BytesTMSTRUCT(o_CD.dtLastActivity), abLatestRetaining, iCPUUser, iCPUPrivileged, iPrepare, iExecute, o_CD.iFetchCount, o_CD.iResult, FBScannerTALRERIO_Wrapper.DateTime2BytesTMSTRUCT(o_CD.dtLastActivity));
                    if (iInsertResult < 0)
                    {
                        DenyOfService();
                    }
                    o_CD.bState_ForLog_Inserted = true;
                    o_CD.bState_ForLog_Saved = true;
                }
                else
                {
                    int iUpdateResult = FBScannerTALRERIO_Wrapper.FBScannerLogNative_Tr_Update(m_iConnect, o_CD.iID_ForLog, o_CD.sCustomName, FBScannerTALRERIO_Wrapper.DateTime2BytesTMSTRUCT(o_CD.dtLastActivity), abLatestRetaining, iCPUUser, iCPUPrivileged, iPrepare, iExecute, o_CD.iFetchCount, o_CD.iResult, FBScannerTALRERIO_Wrapper.DateTime2BytesTMSTRUCT(o_CD.dtLastActivity));
                    if (iUpdateResult < 0)
                    {
                        DenyOfService();
                    }
                    o_CD.bState_ForLog_Saved = true;
                }
            }
            catch (Native_Connect.DenyOfServiceException)
            {
            }
            catch (Exception ex)
            {
                MyError.ErrorLog("Exception: " + ex);
            }
        }

        /// <summary>
        /// A statement row is written once. After the insert, a call with Saved cleared finds
        /// Inserted true and writes nothing.
        /// </summary>
        public void SaveToDB_Statement(YaClientData o_CD)
        {
            try
            {
                if (o_CD.iObjectType != 3)
                {
                    return;
                }
                if (o_CD.bState_ForLog_Saved)
                {
                    return;
                }
                if (!o_CD.bState_ForLog_Inserted)
                {
                    // Each length is 0 for a null buffer, matching the null that is passed beside
                    // it.
                    uint uiCommandLen = (uint)(o_CD.abCommand == null ? 0 : o_CD.abCommand.Length);
                    uint uiCommandNoParamLen = (uint)(o_CD.abCommandNoParam == null ? 0 : o_CD.abCommandNoParam.Length);
                    uint uiPlanLen = (uint)(o_CD.abPlan == null ? 0 : o_CD.abPlan.Length);
                    int iInsertResult = FBScannerTALRERIO_Wrapper.FBScannerLogNative_St_Insert(m_iConnect, o_CD.iAttachmentID_ForLog, o_CD.iTransactionID_ForLog, o_CD.sCustomName, FBScannerTALRERIO_Wrapper.DateTime2BytesTMSTRUCT(o_CD.dtStart), FBScannerTALRERIO_Wrapper.DateTime2BytesTMSTRUCT(o_CD.dtLastActivity), (int)(o_CD.tsCPUTime_User.Ticks / 10000L), (int)(o_CD.tsCPUTime_Privileged.Ticks / 10000L), (int)(o_CD.tsPrepareTime.Ticks / 10000L), (int)(o_CD.tsExecuteTime.Ticks / 10000L), o_CD.iFetchCount, o_CD.abCommand, uiCommandLen, o_CD.abCommandNoParam, uiCommandNoParamLen, o_CD.abPlan, uiPlanLen, o_CD.iResult, FBScannerTALRERIO_Wrapper.DateTime2BytesTMSTRUCT(o_CD.dtLastActivity), o_CD.iNumPerConnect);
                    if (iInsertResult < 0)
                    {
                        DenyOfService();
                    }
                    o_CD.bState_ForLog_Inserted = true;
                    o_CD.bState_ForLog_Saved = true;
                }
            }
            catch (Native_Connect.DenyOfServiceException)
            {
            }
            catch (Exception ex)
            {
                MyError.ErrorLog("Exception: " + ex);
            }
        }

        /// <summary>
        /// Inserts one transaction-counter sample for a database file. It does not open the
        /// connection itself, so the caller must do that first, for example through
        /// SaveToDB(YaClientData) or Commit.
        /// </summary>
        public void SaveToDB(TransInfoCollector.Data o_Data)
        {
            try
            {
                int iResult = FBScannerTALRERIO_Wrapper.FBScannerLogNative_TranInfo_Insert(m_iConnect, o_Data.sDBFileName, FBScannerTALRERIO_Wrapper.DateTime2BytesTMSTRUCT(o_Data.dtSampleTime), o_Data.iOIT, o_Data.iOST, o_Data.iOAT, o_Data.iNext, o_Data.iActive);
                if (iResult < 0)
                {
                    DenyOfService();
                }
            }
            catch (Native_Connect.DenyOfServiceException)
            {
            }
            catch (Exception ex)
            {
                MyError.ErrorLog("Exception: " + ex);
            }
        }

        /// <summary>
        /// Opens the connection if needed and commits the current transaction on m_iConnect; any
        /// failure is logged or swallowed, never thrown.
        /// </summary>
        public void Commit()
        {
            try
            {
                if (!OpenConnect())
                {
                    return;
                }
                FBScannerTALRERIO_Wrapper.FBClient_TransactionCommit(m_iConnect);
            }
            catch (Native_Connect.DenyOfServiceException)
            {
            }
            catch (Exception ex)
            {
                MyError.ErrorLog("Exception: " + ex);
            }
        }
    }
}
