/*
 * Buffers monitored attachment, transaction and statement records in memory and flushes them on a
 * timer into the FBSCANNER$LOG table. The rows go either through a native client wrapper or
 * through OLE DB/ODBC connections that use cached, prepared, parameterized commands. AddLog queues
 * or merges records; every 2040 ms OnTimer_Write runs WriteLog, which snapshots unsaved records,
 * resolves parent log IDs by saving parents first, executes the per-type SQL and copies the
 * assigned IDs back into the live queue. Log IDs come from blocks of 1000 reserved from a database
 * generator. When the queue grows too large or the native client reports overload, logging is
 * switched off, the queue is dropped and a five-minute timer restores it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.Common;

namespace FBScannerPublic
{
    /// <summary>
    /// Owns the in-memory queue (m_loClientData), the active destination type in m_iType and the
    /// connections and transactions used for writing. Close, Make_Connection, Make_Command,
    /// SaveToLogDB and CommitTransaction all branch on m_iType, so changing the type without
    /// closing or remaking connections leaves them out of step.
    /// </summary>
    public class FBScannerLogServer
    {
        #region types of destination for logging 

        /// <summary>
        /// Destination kinds stored in m_iType. OFF makes AddLog and the save paths return early,
        /// NATIVE routes through m_oNativeConnect, and OLEDB/ODBC use DbConnection objects built
        /// from m_sConnectionString.
        /// </summary>
        public const int LOGSERVER_TYPE__OFF = 0;
        public const int LOGSERVER_TYPE__NATIVE = 1;
        public const int LOGSERVER_TYPE__OLEDB = 2;
        public const int LOGSERVER_TYPE__ODBC = 3;

        #endregion

        #region types of parameters 

        /// <summary>
        /// Parameter kinds taken by Check_Parameter and mapped there to an OleDbType or OdbcType;
        /// BLOB maps to LongVarBinary or VarBinary.
        /// </summary>
        public const int LOGSERVER_PARAMTYPE__INTEGER = 1;
        public const int LOGSERVER_PARAMTYPE__BIGINT = 2;
        public const int LOGSERVER_PARAMTYPE__VARCHAR = 3;
        public const int LOGSERVER_PARAMTYPE__BLOB = 4;
        public const int LOGSERVER_PARAMTYPE__TIMESTAMP = 5;

        #endregion

        #region main settings

        /// <summary>
        /// Current destination. OnDenyOfServiceLog sets it to OFF and OnTimer_DenyOfServiceLog puts
        /// the saved value back.
        /// </summary>
        private int m_iType = LOGSERVER_TYPE__OFF;
        private string m_sConnectionString;
        /// <summary>
        /// Stamped with DateTime.Now by Check_Connection and Check_Transaction each time they run.
        /// </summary>
        private DateTime m_dtLastActivity;
        /// <summary>
        /// m_connect and m_transaction carry the log writes. The *_GEN_ID pair is a second
        /// connection and transaction; commands on it are made only by GEN_ID_FromDB_ODB, so
        /// reading the generator does not go through the transaction that holds pending log rows.
        /// </summary>
        private DbConnection m_connect;
        private DbTransaction m_transaction;
        private DbConnection m_connectGEN_ID;
        private DbTransaction m_transactionGEN_ID;
        private System.Threading.Timer m_timerWrite;
        /// <summary>
        /// Chooses CAST ... AS BIGINT or AS INTEGER in the generator query and the matching
        /// unboxing cast; it is also handed to the native client in Make_Connection.
        /// </summary>
        private bool m_bID_IsBigInt = true;
        /// <summary>
        /// Live queue keyed by record ID. Statements are appended once per event, while attachments
        /// and transactions are merged into one entry each (see ClientData_Add).
        /// </summary>
        private YaCDHashedList m_loClientData = new YaCDHashedList();

        /// <summary>
        /// Native client wrapper; its Set, SaveToDB, Commit, Close and GEN_ID calls make up the
        /// NATIVE path.
        /// </summary>
        private FBScannerLogNative_Connect m_oNativeConnect = new FBScannerLogNative_Connect();
        private TransInfoServer m_oTransInfoServer = new TransInfoServer();

        #endregion

        #region GEN_ID (new)
        /// <summary>
        /// Process-wide counter that starts at 2, so the first GEN_ID__Mem call returns 3.
        /// Interlocked.Increment makes concurrent calls get distinct values without taking the pool
        /// lock.
        /// </summary>
        private static long m_iGEN_ID__Mem = 2;
        public static long GEN_ID__Mem()
        {
            return System.Threading.Interlocked.Increment(ref m_iGEN_ID__Mem);
        }

        /// <summary>
        /// Current block of reserved log IDs. m_iGEN_ID is the last ID handed out and m_iLast the
        /// end of the block, and both are read and written only under a lock on this object. The
        /// block is used up once m_iGEN_ID reaches m_iLast; the initial values 2 and 0 force the
        /// first call to refill.
        /// </summary>
        private class Pool_ID
        {
            /// <summary>
            /// Block size: each refill advances the database generator by 1000.
            /// </summary>
            public const int iSize = 1000;
            public long m_iLast = 0;
            public long m_iGEN_ID = 2;
        }
        private Pool_ID m_oPool_ID = new Pool_ID();
        /// <summary>
        /// Hands out the next log ID, reserving a new block from the database when needed. The ID
        /// goes into the ID columns of attachment and transaction rows.
        /// </summary>
        public long GEN_ID__ForLog()
        {
            return GEN_ID__ForLog(false);
        }
        /// <summary>
        /// With b_OnlyCheck false, returns the next ID of the block, refilling it first if it is
        /// used up. Example: a fresh pool (2, 0) is used up, so the generator is advanced by 1000
        /// and returns 1000; m_iLast becomes 1000 and 1 is returned. Later calls return 2 to 1000,
        /// and the call after that refills. With b_OnlyCheck true, only a used-up pool reaches the
        /// database, with step 0, and the pool is left unchanged.
        /// </summary>
        private long GEN_ID__ForLog(bool b_OnlyCheck)
        {
            // Returned unchanged when nothing is handed out, which happens only in check-only
            // mode.
            long e = -115;

            lock (m_oPool_ID)
            {
                // The test is strictly less, so the ID equal to m_iLast is still handed out by the
                // increment, and the following call refills.
                if (m_oPool_ID.m_iGEN_ID < m_oPool_ID.m_iLast)
                {
                    if (!b_OnlyCheck)
                    {
                        m_oPool_ID.m_iGEN_ID++;
                        e = m_oPool_ID.m_iGEN_ID;
                    }
                }
                else
                {
                    // obtain new pack of IDs
                    // into m_oPool_ID.m_iGEN_ID and m_oPool_ID.m_iLast

                    int i_Step = b_OnlyCheck ? 0 : Pool_ID.iSize;
                    // GEN_ID increments the generator by the step and returns its new value, so
                    // the reserved block runs from idFromDB - i_Step + 1 up to idFromDB.
                    long idFromDB = GEN_ID_FromDB(i_Step);

                    // recheck returned value since GEN_ID can return uknown value
                    while (m_oPool_ID.m_iLast > 0 && m_oPool_ID.m_iLast > (idFromDB - i_Step))
                    {
                        // The loop runs while the new block would start at or below the end of the
                        // previous one. Example: previous end 1000, step 1000, generator returns
                        // 1500. Then dif = 1000 - 500 = 500, the generator is advanced by 500 to
                        // 2000, and the recheck 1000 > 1000 fails, giving the block 1001..2000. On
                        // the first refill m_iLast is 0, so the loop is skipped.
                        long dif = m_oPool_ID.m_iLast - (idFromDB - i_Step);
                        // GEN_ID_FromDB takes an int step, so a gap above int.MaxValue is consumed
                        // in int.MaxValue chunks first. The remainder, now at most int.MaxValue,
                        // then fits Convert.ToInt32.
                        for (; dif > int.MaxValue; dif -= int.MaxValue)
                        {
                            GEN_ID_FromDB(int.MaxValue);
                        }

                        idFromDB = GEN_ID_FromDB(Convert.ToInt32(dif));
                    }

                    // In check-only mode the step is 0 and the pool is left untouched; the loop
                    // above has only moved the generator past m_iLast.
                    if (!b_OnlyCheck)
                    {
                        m_oPool_ID.m_iLast = idFromDB;
                        m_oPool_ID.m_iGEN_ID = m_oPool_ID.m_iLast - i_Step + 1;
                        e = m_oPool_ID.m_iGEN_ID;
                    }
                }
            }
            return e;
        }
        /// <summary>
        /// Routes to the native client for NATIVE and also for OFF, and to SQL through
        /// m_connectGEN_ID for every other type.
        /// </summary>
        protected long GEN_ID_FromDB(int i_Step)
        {
            if (m_iType == LOGSERVER_TYPE__NATIVE || m_iType == LOGSERVER_TYPE__OFF)
            {
                return GEN_ID_FromDB_Native(i_Step);
            }
            else
            {
                return GEN_ID_FromDB_ODB(i_Step);
            }
        }

        protected long GEN_ID_FromDB_Native(int i_Step)
        {
            long idFromDB = m_oNativeConnect.GEN_ID(i_Step);

            return idFromDB;
        }

        /// <summary>
        /// Reads the generator through a one-row SELECT from RDB$DATABASE. Any failure, including a
        /// null command when no connection could be opened, is logged and yields 0.
        /// </summary>
        protected long GEN_ID_FromDB_ODB(int i_Step)
        {
            long idFromDB = 0;
            string s_Command = "SELECT CAST(GEN_ID(FBSCANNER$LOG_ID, " + i_Step;
            if (m_bID_IsBigInt) s_Command += ") AS BIGINT) FROM RDB$DATABASE";
            else s_Command += ") AS INTEGER) FROM RDB$DATABASE";
            try
            {
                DbCommand command = Make_Command(ref m_connectGEN_ID, ref m_transactionGEN_ID, s_Command);
                // The SQL CAST fixes the scalar's runtime type so that the unboxing cast below
                // matches it. Unboxing a boxed Int64 as int, or a boxed int as Int64, throws
                // InvalidCastException.
                if (m_bID_IsBigInt)
                {
                    idFromDB = (Int64)command.ExecuteScalar();
                }
                else
                {
                    idFromDB = (int)command.ExecuteScalar();
                }
            }
            catch (OleDbException ex)
            {
                ErrorLog(ex, s_Command);
                MyError.ErrorLog("OleDbException: " + ex);
            }
            catch (OdbcException ex)
            {
                ErrorLog(ex, s_Command);
                MyError.ErrorLog("OleDbException: " + ex);
            }
            catch (Exception ex)
            {
                MyError.ErrorLog("Exception: " + ex);
            }
            return idFromDB;
        }

        /// <summary>
        /// Marks the block as used up, so the next GEN_ID__ForLog reserves a fresh block and runs
        /// its recheck. Close calls this so that IDs are not drawn from a block reserved before a
        /// reconnect or a change of type.
        /// </summary>
        public void GEN_ID__ForLog_DropPool()
        {
            lock (m_oPool_ID)
            {
                m_oPool_ID.m_iGEN_ID = m_oPool_ID.m_iLast;
            }
        }
        #endregion


        /// <summary>
        /// One CachedCommand per pair of action and object type, searched linearly by
        /// Check_CachedCommand.
        /// </summary>
        private List<CachedCommand> m_loCachedCommand = new List<CachedCommand>();
        /// <summary>
        /// Held by OnTimer_Write so that overlapping timer ticks do not run WriteLog at the same
        /// time.
        /// </summary>
        private System.Threading.Mutex m_mutexTimer_Write = new System.Threading.Mutex();

        /// <summary>
        /// Type saved when logging is switched off for deny of service; OnTimer_DenyOfServiceLog
        /// restores it.
        /// </summary>
        private int m_iDenyOfService_Type = LOGSERVER_TYPE__OFF;
        private System.Threading.Timer m_timerDenyOfServiceLog;

        /// <summary>
        /// Handler for overload reports, raised by the native client and by
        /// WriteLog__CheckTotalSize. Close runs while m_iType still holds the real type, so the
        /// right connections are closed, and passing true drops the queued records. The type is
        /// then saved and set to OFF, and a timer is started for 5 * 60 * 1000 = 300000 ms, which
        /// is five minutes.
        /// </summary>
        public void OnDenyOfServiceLog(object o_Sender, string s_Error)
        {
            MyError.Log("\tSQL-log has been automaticaly disabled. Deny of service." + "\n\n" + s_Error);
            Close(true);

            m_iDenyOfService_Type = m_iType;
            m_iType = LOGSERVER_TYPE__OFF;

            int i_MilliSec = 5 * 60 * 1000;
            // The timer is periodic, but its callback disposes it on the first tick, so logging is
            // restored only once.
            m_timerDenyOfServiceLog = new System.Threading.Timer(
                                                                    new System.Threading.TimerCallback(OnTimer_DenyOfServiceLog),
                                                                    null,
                                                                    i_MilliSec,
                                                                    i_MilliSec
                                                                 );
        }
        private void OnTimer_DenyOfServiceLog(object state)
        {
            // Restores the type and recreates the OLE DB/ODBC connections released by Close.
            // Connections are opened again on demand by Check_Connection or by the native client.
            m_iType = m_iDenyOfService_Type;
            if (m_iType == LOGSERVER_TYPE__OLEDB || m_iType == LOGSERVER_TYPE__ODBC)
            {
                // Check_Transaction begins a transaction only when the field is null. The
                // transactions that belonged to the closed connections are therefore cleared
                // before Make_Connection installs new, still closed, connections.
                m_transaction = null;
                m_transactionGEN_ID = null;
                Make_Connection();
            }
            MyError.Log("\tSQL-log has been automaticaly enabled.");

            m_timerDenyOfServiceLog.Dispose();
            m_timerDenyOfServiceLog = null;
        }

        private System.Threading.Timer m_timerDenyOfServiceTransInfo;

        /// <summary>
        /// Pauses either the single TransInfoCollector that reported the overload or the whole
        /// TransInfoServer. The sender is passed as timer state, so OnTimer_DenyOfServiceTransInfo
        /// resumes that same object five minutes later.
        /// </summary>
        public void OnDenyOfServiceTransInfo(object o_Sender, string s_Error)
        {
            if (o_Sender is TransInfoCollector)
            {
                TransInfoCollector oTICollector = (TransInfoCollector)o_Sender;
                MyError.Log("\tTransaction info collector has been automaticaly disabled. Deny of service.\n\tDatabase:  "
                        + oTICollector.sDatabase + "\n\tLogin:     " + m_oTransInfoServer.sUserName + "\n\n" + s_Error);
                oTICollector.Pause();
            }
            else
            {
                MyError.Log("\tTransaction info collector has been automaticaly disabled. Deny of service." + "\n\n" + s_Error);
                m_oTransInfoServer.Pause();
            }

            int i_MilliSec = 5 * 60 * 1000;
            m_timerDenyOfServiceTransInfo = new System.Threading.Timer(
                                                                    new System.Threading.TimerCallback(OnTimer_DenyOfServiceTransInfo),
                                                                    o_Sender,
                                                                    i_MilliSec,
                                                                    i_MilliSec
                                                                 );
        }
        /// <summary>
        /// Disposes the timer first, so the periodic timer acts only once, then resumes the object
        /// chosen from the state that OnDenyOfServiceTransInfo passed in.
        /// </summary>
        private void OnTimer_DenyOfServiceTransInfo(object state)
        {
            m_timerDenyOfServiceTransInfo.Dispose();
            m_timerDenyOfServiceTransInfo = null;
            if (state is TransInfoCollector)
            {
                TransInfoCollector oTICollector = (TransInfoCollector)state;
                oTICollector.Resume();
                MyError.Log("\tTransaction info collector has been automaticaly enabled.\n\tDatabase:  "
                        + oTICollector.sDatabase + "\n\tLogin:     " + m_oTransInfoServer.sUserName);
            }
            else
            {
                m_oTransInfoServer.Resume();
                MyError.Log("\tTransaction info collector has been automaticaly enabled.");
            }
        }


        /// <summary>
        /// constructor
        /// </summary>
        public FBScannerLogServer()
        {
            // Write timer: the first tick comes after 2040 ms and then every 2040 ms, each running
            // OnTimer_Write. While m_iType is OFF, AddLog queues nothing, so these ticks return at
            // WriteLog's empty-queue check.
            m_timerWrite = new System.Threading.Timer(
                                                        new System.Threading.TimerCallback(OnTimer_Write),
                                                        this,
                                                        2040,
                                                        2040
                                                     );
            // Both sources report overload through the same delegate type. The native client's
            // reports switch the SQL log off; the transaction-info reports pause collection.
            m_oNativeConnect.OnDenyOfService += new Native_Connect.DenyOfServiceEventHandler(OnDenyOfServiceLog);
            m_oTransInfoServer.SetDenyOfService(new Native_Connect.DenyOfServiceEventHandler(OnDenyOfServiceTransInfo));
        }

        /// <summary>
        /// Resets the destination to OFF with an empty connection string and 64-bit IDs, then calls
        /// Make_Connection, which does nothing for OFF. WriteLog follows this call with
        /// Close(false).
        /// </summary>
        public void Set(YaClientData_LogSettings o_LogSettings)
        {
            m_iType = LOGSERVER_TYPE__OFF;
            m_sConnectionString = "";
            m_bID_IsBigInt = true;

            // make connection
            Make_Connection();
        }
        /// <summary>
        /// Builds a "Key=Value;" string, leaving out empty strings and a dialect of 0 or less.
        /// Example: database "a.fdb", user "u", empty password, dialect 3 and an empty DLL give
        /// "Database=a.fdb;User=u;Dialect=3;". NativeConnectionString_To_Params reads this form
        /// back.
        /// </summary>
        public static string Params_To_NativeConnectionString(string s_Database, string s_User, string s_Password, int i_Dialect, string s_DLL)
        {
            string s_ConnectionString = "";
            if (s_Database.Length > 0) s_ConnectionString += "Database=" + s_Database + ";";
            if (s_User.Length > 0) s_ConnectionString += "User=" + s_User + ";";
            if (s_Password.Length > 0) s_ConnectionString += "Password=" + s_Password + ";";
            if (i_Dialect > 0) s_ConnectionString += "Dialect=" + i_Dialect + ";";
            if (s_DLL.Length > 0) s_ConnectionString += "DLL=" + s_DLL + ";";
            return s_ConnectionString;
        }
        /// <summary>
        /// Defaults are dialect 3 and DLL fbclient.dll when a key is absent. Split uses both ';'
        /// and '=', so the tokens alternate name and value: "Database=a.fdb;User=u;" gives
        /// [Database, a.fdb, User, u, ""], and pairs are read at indexes 0 and 2. Values therefore
        /// must not contain ';' or '='. Names match case-insensitively through ToUpper, unknown
        /// names are skipped, and a trailing name with no value is ignored.
        /// </summary>
        public static void NativeConnectionString_To_Params(string s_ConnectionString, out string s_Database, out string s_User, out string s_Password, out int i_Dialect, out string s_DLL)
        {
            s_Database = "";
            s_User = "";
            s_Password = "";
            i_Dialect = 3;
            s_DLL = "fbclient.dll";

            string[] lsParse = s_ConnectionString.Split(new Char[] { ';', '=' });
            for (int i = 0; i < lsParse.Length - 1; i += 2)
            {
                string s_Name = lsParse[i].ToUpper();
                string s_Value = lsParse[i + 1];

                switch (s_Name)
                {
                    case "DATABASE":
                        {
                            s_Database = s_Value;
                            break;
                        }
                    case "USER":
                        {
                            s_User = s_Value;
                            break;
                        }
                    case "PASSWORD":
                        {
                            s_Password = s_Value;
                            break;
                        }
                    case "DLL":
                        {
                            s_DLL = s_Value;
                            break;
                        }
                    case "DIALECT":
                        {
                            try
                            {
                                i_Dialect = Convert.ToInt32(s_Value);
                            }
                            catch
                            {
                                // A non-numeric or out-of-range dialect makes Convert.ToInt32
                                // throw, and the value falls back to 3.
                                i_Dialect = 3;
                            }
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Writes the exception together with the SQL or step that failed, then the message, native
        /// code, source and SQL state of each error the provider attached.
        /// </summary>
        protected void ErrorLog(OleDbException ex_, string s_Command)
        {
            MyError.ErrorLog("OleDbException:  " + ex_ + "\n\n" + s_Command);

            foreach (OleDbError eError in ex_.Errors)
            {
                MyError.ErrorLog("Message:      " + eError.Message);
                MyError.ErrorLog("Native Error: " + eError.NativeError);
                MyError.ErrorLog("Source:       " + eError.Source);
                MyError.ErrorLog("SQL State:    " + eError.SQLState);
            }
        }
        /// <summary>
        /// ODBC counterpart of the overload above, with the same output layout.
        /// </summary>
        protected void ErrorLog(OdbcException ex_, string s_Command)
        {
            MyError.ErrorLog("OdbcException:  " + ex_ + "\n\n" + s_Command);

            foreach (OdbcError eError in ex_.Errors)
            {
                MyError.ErrorLog("Message:      " + eError.Message);
                MyError.ErrorLog("Native Error: " + eError.NativeError);
                MyError.ErrorLog("Source:       " + eError.Source);
                MyError.ErrorLog("SQL State:    " + eError.SQLState);
            }
        }
        /// <summary>
        /// Flushes the queue one last time, then closes the native client; the OLE DB and ODBC
        /// cases do nothing here.
        /// </summary>
        public void Stop()
        {
            WriteLog();

            switch(m_iType)
            {
                case LOGSERVER_TYPE__OFF:
                    {
                        break;
                    }
                case LOGSERVER_TYPE__NATIVE:
                    {
                        m_oNativeConnect.Close();
                        break;
                    }
                case LOGSERVER_TYPE__OLEDB:
                case LOGSERVER_TYPE__ODBC:
                    {
                    }
                    break;
            }
        }
        /// <summary>
        /// Closes the current destination's connections and invalidates the ID block. It then
        /// either drops the queue (b_ClearCache) or keeps the queue and resets its log IDs, so
        /// every record is written again under new IDs. It relies on m_iType still naming the type
        /// whose connections are open.
        /// </summary>
        private void Close(bool b_ClearCache)
        {
            switch (m_iType)
            {
                case LOGSERVER_TYPE__NATIVE:
                {
                    m_oNativeConnect.Close();
                    break;
                }
                case LOGSERVER_TYPE__OLEDB:
                case LOGSERVER_TYPE__ODBC:
                {
                        Close_Connection(ref m_connect);
                        Close_Connection(ref m_connectGEN_ID);
                        break;
                    }
                default: 
                    {
                        break;
                    }
            }
            GEN_ID__ForLog_DropPool();
            if (b_ClearCache)
            {
                ClearCache();
            }
            else
            {
                Close_Clear_ID_ForLog();
            }
        }
        private void Close_Clear_ID_ForLog()
        {
            m_loClientData.ForEach(Close_Clear_ID_ForLog_ForEach, null);
        }
        /// <summary>
        /// Sets the three log IDs to -123 and clears both flags. The cleared saved flag makes the
        /// next WriteLog snapshot the record again. The cleared inserted flag keeps
        /// Check_CachedCommand from turning its INSERT into UPDATE. SaveToLogDB_CheckFK treats the
        /// negative IDs like missing ones. Always returns false.
        /// </summary>
        private bool Close_Clear_ID_ForLog_ForEach(YaClientData o_CD, object o_Param, int i_Idx, int i_Cnt)
        {
            if (o_CD == null)
            {
                return false;
            }
            o_CD.iID_ForLog = -123;
            o_CD.iAttachmentID_ForLog = -123;
            o_CD.iTransactionID_ForLog = -123;
            o_CD.bState_ForLog_Inserted = false;
            o_CD.bState_ForLog_Saved = false;
            return false;
        }
        /// <summary>
        /// Commits the transaction that belongs to the passed field before closing, then nulls the
        /// field through ref. Null, closed or broken connections are skipped. Any exception is
        /// swallowed, and the field then keeps its reference. Because con_ is the field itself
        /// passed by ref, the equality checks tell which pair is being closed.
        /// </summary>
        protected void Close_Connection(ref DbConnection con_)
        {
            if (con_ == null)
            {
                return;
            }
            if (con_.State == ConnectionState.Closed)
            {
                return;
            }
            if (con_.State == ConnectionState.Broken)
            {
                return;
            }
            try
            {
                if (con_ == m_connect)
                {
                    m_transaction.Commit();
                }
                if (con_ == m_connectGEN_ID)
                {
                    m_transactionGEN_ID.Commit();
                }
                con_.Close();
                con_ = null;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Closes and commits the old pair before storing the new, unopened connections; they open
        /// on first use in Check_Connection.
        /// </summary>
        protected void Make_Connection(DbConnection con_, DbConnection con_GEN_ID)
        {
            Close_Connection(ref m_connect);
            Close_Connection(ref m_connectGEN_ID);
            m_connect = con_;
            m_connectGEN_ID = con_GEN_ID;
        }
        /// <summary>
        /// Creates connections for the current type. The native client gets the connection string,
        /// a block size of 1000 and the ID width; OLE DB and ODBC get two provider connections
        /// built from the same string. An unrecognized type throws.
        /// </summary>
        protected void Make_Connection()
        {
            switch (m_iType)
            {
                case LOGSERVER_TYPE__OFF:
                    {
                        break;
                    }
                case LOGSERVER_TYPE__NATIVE:
                    {
                        m_oNativeConnect.Set(m_sConnectionString, 1000, m_bID_IsBigInt);
                        break;
                    }
                case LOGSERVER_TYPE__OLEDB:
                    {
                        Make_Connection(new OleDbConnection(m_sConnectionString), new OleDbConnection(m_sConnectionString));
                        break;
                    }
                case LOGSERVER_TYPE__ODBC:
                    {
                        Make_Connection(new OdbcConnection(m_sConnectionString), new OdbcConnection(m_sConnectionString));
                        break;
                    }
                default:
                    {
                        throw new Exception("error in Make_Connection");
                    }
            }
        }
        protected DbTransaction Make_Transaction(DbConnection con_)
        {
            if (con_ != null)
            {
                return con_.BeginTransaction(IsolationLevel.RepeatableRead);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Opens the connection and begins a transaction on demand, then builds a provider command
        /// bound to both. It returns null when the connection field is null and throws for any type
        /// other than OLE DB or ODBC.
        /// </summary>
        protected DbCommand Make_Command(ref DbConnection con_, ref DbTransaction tr_, string s_Query)
        {
            Check_Connection(ref con_);
            Check_Transaction(ref con_, ref tr_);
            if (con_ == null)
            {
                return null;
            }

            switch (m_iType)
            {
                case LOGSERVER_TYPE__OLEDB:
                    {
                        return new OleDbCommand(s_Query, (OleDbConnection)con_, (OleDbTransaction)tr_);
                    }
                case LOGSERVER_TYPE__ODBC:
                    {
                        return new OdbcCommand(s_Query, (OdbcConnection)con_, (OdbcTransaction)tr_);
                    }
                default:
                    {
                        throw new Exception("error in Make_Command");
                    }
            }
        }
        /// <summary>
        /// Opens a connection that is not in the Open state. Provider and other errors are logged
        /// and null is returned, but the field passed by ref keeps its object, so a later call
        /// tries to open it again.
        /// </summary>
        protected DbConnection Check_Connection(ref DbConnection con_)
        {
            try
            {
                m_dtLastActivity = DateTime.Now;
                if (con_ == null)
                {
                    return null;
                }
                if (con_.State != ConnectionState.Open)
                {
                    con_.Open();
                }
            }
            catch (OleDbException ex)
            {
                ErrorLog(ex, "m_connect.Open()");
                MyError.ErrorLog("OleDbException: " + ex);
                return null;
            }
            catch (OdbcException ex)
            {
                ErrorLog(ex, "m_connect.Open()");
                MyError.ErrorLog("OleDbException: " + ex);
                return null;
            }
            catch (Exception ex)
            {
                MyError.ErrorLog("Exception: " + ex);
                return null;
            }

            return con_;
        }
        /// <summary>
        /// Begins a transaction only when none is held. CommitTransaction replaces the reference
        /// after each commit, so this branch mainly runs on first use and after a reconnect has
        /// cleared the field. Errors are logged and null is returned without changing the field.
        /// </summary>
        protected DbTransaction Check_Transaction(ref DbConnection con_, ref DbTransaction tr_)
        {
            try
            {
                m_dtLastActivity = DateTime.Now;
                if (tr_ == null)
                {
                    // we do not have to check transaction state
                    // connection state has been checked early

                    tr_ = Make_Transaction(con_);
                }
            }
            catch (OleDbException ex)
            {
                ErrorLog(ex, "Make_Transaction");
                MyError.ErrorLog("OleDbException: " + ex);
                return null;
            }
            catch (OdbcException ex)
            {
                ErrorLog(ex, "Make_Transaction");
                MyError.ErrorLog("OleDbException: " + ex);
                return null;
            }
            catch (Exception ex)
            {
                MyError.ErrorLog("Exception: " + ex);
                return null;
            }

            return tr_;
        }
        /// <summary>
        /// Queues a monitored object with the action to log; nothing is queued while logging is OFF
        /// or for null input. A statement is added as a MakeCopy result with RecreateID applied and
        /// both flags cleared, so each call becomes its own entry. An attachment or transaction is
        /// merged into the entry with the same iID, which is marked unsaved and takes the new
        /// action; if there is none, a MakeCopy result is added.
        /// </summary>
        public void AddLog(YaClientData o_CD, int i_Action)
        {
            if (m_iType == LOGSERVER_TYPE__OFF)
            {
                return;
            }
            if (o_CD == null)
            {
                return;
            }
            if (o_CD.iObjectType == YaClientData.OBJECT_TYPE__STATEMENT)
            {
                byte[] ab_SQL = o_CD.abCommand;
                if (ab_SQL != null)
                {
                    string s_SQL = MyHelper.GetString(ab_SQL, 0, ab_SQL.Length);
                    // Statements whose text contains FBSCANNER$LOG, the table and generator name
                    // this class writes to, are not queued, so statements against the log itself
                    // are not logged.
                    if (s_SQL.IndexOf("FBSCANNER$LOG") >= 0)
                    {
                        return;
                    }
                }
            }

            DateTime dtNow = MyHelper.Now;

            if (o_CD.iObjectType == YaClientData.OBJECT_TYPE__STATEMENT)
            {
                YaClientData o_CD_New = (YaClientData)o_CD.MakeCopy();
                o_CD_New.RecreateID();
                o_CD_New.iAction = i_Action;
                o_CD_New.bState_ForLog_Inserted = false;
                o_CD_New.bState_ForLog_Saved = false;
                ClientData_Add(o_CD_New);
            }
            else
            {
                // CopyFrom updates the queued entry, and clearing bState_ForLog_Saved makes the
                // next WriteLog snapshot it again. bState_ForLog_Inserted is not touched here, so
                // Check_CachedCommand turns a repeated INSERT for an inserted entry into an
                // UPDATE.
                YaClientData o_CD_Exist = ClientData_OnID(o_CD.iID);
                if (o_CD_Exist != null)
                {
                    o_CD_Exist.CopyFrom(o_CD, true, false);
                    o_CD_Exist.bState_ForLog_Saved = false;
                    o_CD_Exist.iAction = i_Action;
                }
                else
                {
                    YaClientData o_CD_New = (YaClientData)o_CD.MakeCopy();
                    o_CD_New.iAction = i_Action;
                    ClientData_Add(o_CD_New);
                }
            }
            return;
        }
        /// <summary>
        /// Callback for m_loClientData.Add when an entry with the same key already exists: the
        /// incoming data is copied onto the existing entry.
        /// </summary>
        public void ClientData_Add_OnExistsItem(ref YaClientData o_Exist, YaClientData o_Param)
        {
            o_Exist.CopyFrom(o_Param, true, false);
        }
        /// <summary>
        /// Statements go in with a plain Add. Attachments and transactions pass
        /// ClientData_Add_OnExistsItem, which merges into an existing entry.
        /// </summary>
        private void ClientData_Add(YaClientData o_CD)
        {
            if (o_CD.iObjectType == YaClientData.OBJECT_TYPE__STATEMENT)
            {
                m_loClientData.Add(o_CD);
            }
            else
            {
                m_loClientData.Add(o_CD, ClientData_Add_OnExistsItem);
            }
        }
        protected YaClientData ClientData_OnID(long i_ID)
        {
            return m_loClientData.AtOnID(i_ID);
        }

        /// <summary>
        /// Accumulator shared by CalcTotalSize and this callback; CalcTotalSize resets it to 0
        /// before each pass.
        /// </summary>
        private long m_iSizeTotal = 0;
        private bool WriteLog__CalcTotalSize_ForEach(YaClientData o_CD, object o_Param, int i_Idx, int i_Cnt)
        {
            m_iSizeTotal += o_CD.GetSize();
            return false;
        }

        #region WriteLog
        /// <summary>
        /// Adds the MakeCopy result of each entry not yet saved to the list passed as o_Param. The
        /// writes then work on this snapshot, and m_loClientData is updated only afterwards, by
        /// WriteLog__ForLogBackAndDelete_ForEach.
        /// </summary>
        private bool WriteLog__MakeList_ForEach(YaClientData o_CD, object o_Param, int i_Idx, int i_Cnt)
        {
            if (o_CD == null)
            {
                return false;
            }
            if (o_CD.bState_ForLog_Saved == false)
            {
                YaCDHashedList lo_ClientData = (YaCDHashedList)o_Param;
                lo_ClientData.Add((YaClientData)o_CD.MakeCopy());
            }
            return false;
        }

        /// <summary>
        /// Pending settings handed from the viewer to the write path. WriteLog reads the reference
        /// and clears the field before applying it, so each handed-over object is applied once.
        /// </summary>
        private YaClientData_LogSettings m_oLogSettings_New = null;
        public void SetLogSettingsFromViewer(YaClientData_LogSettings o_)
        {
            // store new log settings from viewer
            // it called from viewer's thread

            m_oLogSettings_New = o_;
        }

        /// <summary>
        /// One flush pass, run from OnTimer_Write and Stop. The order is: apply pending settings,
        /// stop on an empty queue, snapshot unsaved records, check the queue size (which may switch
        /// logging off), then save transaction info. Next it writes the snapshot, which commits
        /// itself, and copies IDs back into the queue. A separate commit happens only when
        /// transaction info was saved and no snapshot write followed.
        /// </summary>
        public void WriteLog()
        {
            // Set runs before Close(false), so Close works with the type Set leaves. The queue is
            // kept, but its log IDs are reset so everything is written again.
            YaClientData_LogSettings o_LogSettings_New = m_oLogSettings_New;
            m_oLogSettings_New = null;
            if (o_LogSettings_New != null)
            {
                Set(o_LogSettings_New);
                Close(false);
            }

            if (m_loClientData.Count == 0)
            {
                return;
            }

            YaCDHashedList lo_ClientData = new YaCDHashedList();
            m_loClientData.ForEach(WriteLog__MakeList_ForEach, lo_ClientData);

            // Runs after the snapshot is taken. If it switches logging off, the queue is cleared,
            // and WriteLog(lo_ClientData) below returns early because the type is then OFF.
            WriteLog__CheckTotalSize();

            bool bNeedCommit = false;
            if (m_oTransInfoServer != null)
            {
                List<TransInfoCollector.Data> lo_Data = null;
                // Transaction info is written only by the native path, since SaveToLogDB ignores
                // it for other types; bNeedCommit records that a commit is still owed for it.
                if (m_oTransInfoServer.GetData(ref lo_Data))
                {
                    foreach (TransInfoCollector.Data oTID in lo_Data)
                    {
                        SaveToLogDB(oTID);
                    }
                    bNeedCommit = true;
                }
            }

            if (lo_ClientData.Count > 0)
            {
                // Draws one ID and discards it. When the block is used up or was dropped by Close,
                // the refill and its generator recheck happen here, before any record is written.
                GEN_ID__ForLog();

                WriteLog(lo_ClientData);
                bNeedCommit = false;

                // Walks the live queue with the written snapshot as the parameter, copying
                // assigned log IDs and flags back by iID. The callback returns true for
                // snapshotted statements and for snapshotted objects whose live action is DELETE.
                m_loClientData.ForEach(WriteLog__ForLogBackAndDelete_ForEach, lo_ClientData);
            }
            if (bNeedCommit)
            {
                CommitTransaction(ref m_connect, ref m_transaction);
            }
        }

        private long CalcTotalSize()
        {
            m_iSizeTotal = 0;
            m_loClientData.ForEach(WriteLog__CalcTotalSize_ForEach, null);
            return m_iSizeTotal;
        }

        /// <summary>
        /// Drops every queued record and then runs GC.Collect; exceptions from the collection are
        /// ignored.
        /// </summary>
        private void ClearCache()
        {
            m_loClientData.Clear();
            try
            {
                GC.Collect();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sums GetSize over all queued records. At 50000000 or more, logging is switched off
        /// through OnDenyOfServiceLog, which also clears the queue. Example: a sum of 49999999
        /// passes, while 50000000 triggers it.
        /// </summary>
        private void WriteLog__CheckTotalSize()
        {
            if (CalcTotalSize() < 50000000)
            {
                return;
            }

            OnDenyOfServiceLog(this, "Overflow queue for write. Data recording is too slow.");
        }

        /// <summary>
        /// o_Param is the written snapshot. A statement found there gets true. An attachment or
        /// transaction found there gets true if its live action is DELETE; otherwise it takes the
        /// snapshot's log IDs where its own are 0, and the snapshot's saved and inserted flags
        /// where its own are false. Entries not in the snapshot get false and are not changed.
        /// </summary>
        private bool WriteLog__ForLogBackAndDelete_ForEach(YaClientData o_CD, object o_Param, int i_Idx, int i_Cnt)
        {
            YaCDHashedList lo_ClientData = (YaCDHashedList)o_Param;
            YaClientData o_CD_Exist = lo_ClientData.AtOnID(o_CD.iID);

            if (o_CD.iObjectType == YaClientData.OBJECT_TYPE__STATEMENT)
            {
                if (o_CD_Exist != null)
                {
                    return true;
                }
            }
            else if (o_CD_Exist != null) 
            { 
                if (o_CD.iAction == YaClientData.ACTION_DELETE)
                {
                    return true;
                }
                else
                {
                    // copy log IDs
                    // it will be helpfully later when we will store the SQL statement
                    if (o_CD.iID_ForLog == 0 && o_CD_Exist.iID_ForLog > 0)
                    {
                        o_CD.iID_ForLog = o_CD_Exist.iID_ForLog;
                    }
                    if (o_CD.iAttachmentID_ForLog == 0 && o_CD_Exist.iAttachmentID_ForLog > 0)
                    {
                        o_CD.iAttachmentID_ForLog = o_CD_Exist.iAttachmentID_ForLog;
                    }
                    if (o_CD.iTransactionID_ForLog == 0 && o_CD_Exist.iTransactionID_ForLog > 0)
                    {
                        o_CD.iTransactionID_ForLog = o_CD_Exist.iTransactionID_ForLog;
                    }

                    // copy information about previous save
                    if (o_CD.bState_ForLog_Inserted == false && o_CD_Exist.bState_ForLog_Inserted == true)
                    {
                        o_CD.bState_ForLog_Inserted = o_CD_Exist.bState_ForLog_Inserted;
                    }
                    if (o_CD.bState_ForLog_Saved == false && o_CD_Exist.bState_ForLog_Saved == true)
                    {
                        o_CD.bState_ForLog_Saved = o_CD_Exist.bState_ForLog_Saved;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Waits at most 100 ms for the mutex and skips this tick if another pass still holds it.
        /// Exceptions from WriteLog are logged instead of leaving the timer callback, and the mutex
        /// is released in finally.
        /// </summary>
        protected void OnTimer_Write(object state)
        {
            if (!m_mutexTimer_Write.WaitOne(100, false))
            {
                return;
            }
            try
            {
                WriteLog();
            }
            catch (Exception ex)
            {
                MyError.ErrorLog("Exception: " + ex);
            }
            finally
            {
                m_mutexTimer_Write.ReleaseMutex();
            }
        }

        /// <summary>
        /// Saves one snapshot record; the parent lookups in SaveToLogDB_CheckFK search the same
        /// list. Each index that is a positive multiple of 5000 (5000, 10000, ...) triggers a
        /// commit, so a large snapshot is split across transactions; WriteLog(YaCDHashedList)
        /// commits the rest.
        /// </summary>
        private bool WriteLog__SaveToLogDB_ForEach(YaClientData o_CD, object o_Param, int i_Idx, int i_Cnt)
        {
            YaCDHashedList lo_ClientData = (YaCDHashedList)o_Param;
            string s_0 = "";
            SaveToLogDB(ref lo_ClientData, o_CD, ref s_0, 0);
            if (i_Idx > 0 && i_Idx % 5000 == 0)
            {
                CommitTransaction(ref m_connect, ref m_transaction);
            }
            return false;
        }
        /// <summary>
        /// Writes the snapshot; it is skipped for a null list or while OFF. An exception is logged
        /// and ends the pass. Records not reached keep their live entries unsaved, so they are
        /// snapshotted again on the next pass.
        /// </summary>
        protected void WriteLog(YaCDHashedList lo_ClientData)
        {
            if (lo_ClientData == null)
            {
                return;
            }
            if (m_iType == LOGSERVER_TYPE__OFF)
            {
                return;
            }
            YaClientData oCD = null;
            string s_Command = "";
            try
            {
                lo_ClientData.ForEach(WriteLog__SaveToLogDB_ForEach, lo_ClientData);
                CommitTransaction(ref m_connect, ref m_transaction);
            }
            catch (OleDbException ex)
            {
                MyError.ErrorLog("OleDbException: " + ex);
                ErrorLog(ex, s_Command + (oCD == null ? ", oCD == null" : ", iObjectType=" + oCD.iObjectType));
                MyError.ErrorLog("OleDbException: " + ex);
            }
            catch (OdbcException ex)
            {
                ErrorLog(ex, s_Command + (oCD == null ? ", oCD == null" : ", iObjectType=" + oCD.iObjectType));
                MyError.ErrorLog("OleDbException: " + ex);
            }
            catch (Exception ex)
            {
                MyError.ErrorLog("Exception: " + ex);
            }
        }
        #endregion WriteLog

        #region SaveToLogDB

        /// <summary>
        /// A size of 0 selects the provider's default, and for BLOB parameters 128 * 1024 = 131072
        /// bytes.
        /// </summary>
        protected DbParameter Check_Parameter(DbCommand command_, string s_ParamName, int i_Type)
        {
            return Check_Parameter(command_, s_ParamName, i_Type, 0);
        }
        /// <summary>
        /// Reuses a parameter already on the command, found by name, so a cached command keeps one
        /// parameter per name and each save only overwrites its Value. Otherwise it adds a typed
        /// parameter for OLE DB or ODBC. It returns null for other destination types or an unknown
        /// i_Type.
        /// </summary>
        protected DbParameter Check_Parameter(DbCommand command_, string s_ParamName, int i_Type, int i_Size)
        {
            int i_Idx = command_.Parameters.IndexOf(s_ParamName);
            if (i_Idx >= 0
                && i_Idx < command_.Parameters.Count
            )
            {
                return command_.Parameters[i_Idx];
            }

            // The OLE DB provider binds parameters by position. The first save of each command
            // must therefore add them in the order the placeholders appear in the MakeQuery SQL,
            // and the SetParams_* methods follow that order.
            if (m_iType == LOGSERVER_TYPE__OLEDB)
            {
                OleDbParameterCollection loParams = (OleDbParameterCollection)command_.Parameters;
                switch (i_Type)
                {
                    case LOGSERVER_PARAMTYPE__INTEGER:
                        {
                            return loParams.Add(s_ParamName, OleDbType.Integer);
                        }
                    case LOGSERVER_PARAMTYPE__BIGINT:
                        {
                            return loParams.Add(s_ParamName, OleDbType.BigInt);
                        }
                    case LOGSERVER_PARAMTYPE__VARCHAR:
                        {
                            return loParams.Add(s_ParamName, OleDbType.VarChar, i_Size);
                        }
                    case LOGSERVER_PARAMTYPE__BLOB:
                        {
                            return loParams.Add(s_ParamName, OleDbType.LongVarBinary, i_Size == 0 ? 128 * 1024 : i_Size);
                        }
                    case LOGSERVER_PARAMTYPE__TIMESTAMP:
                        {
                            return loParams.Add(s_ParamName, OleDbType.DBTimeStamp);
                        }
                }
            }
            if (m_iType == LOGSERVER_TYPE__ODBC)
            {
                OdbcParameterCollection loParams = (OdbcParameterCollection)command_.Parameters;
                switch (i_Type)
                {
                    case LOGSERVER_PARAMTYPE__INTEGER:
                        {
                            return loParams.Add(s_ParamName, OdbcType.Int, 4);
                        }
                    case LOGSERVER_PARAMTYPE__BIGINT:
                        {
                            return loParams.Add(s_ParamName, OdbcType.BigInt, 8);
                        }
                    case LOGSERVER_PARAMTYPE__VARCHAR:
                        {
                            return loParams.Add(s_ParamName, OdbcType.VarChar, i_Size);
                        }
                    case LOGSERVER_PARAMTYPE__BLOB:
                        {
                            return loParams.Add(s_ParamName, OdbcType.VarBinary, i_Size == 0 ? 128 * 1024 : i_Size);
                        }
                    case LOGSERVER_PARAMTYPE__TIMESTAMP:
                        {
                            return loParams.Add(s_ParamName, OdbcType.Timestamp, 8);
                        }
                }
            }
            

            return null;
        }

        /// <summary>
        /// Dispatches on object type; any other type sets no parameters.
        /// </summary>
        protected void SetParams(DbCommand command_, YaClientData o_CD)
        {
            switch (o_CD.iObjectType)
            {
                case YaClientData.OBJECT_TYPE__ATTACHMENT:
                    {
                        SetParams_Attachment(command_, o_CD);
                        break;
                    }
                case YaClientData.OBJECT_TYPE__TRANSACTION:
                    {
                        SetParams_Transaction(command_, o_CD);
                        break;
                    }
                case YaClientData.OBJECT_TYPE__STATEMENT:
                    {
                        SetParams_Statement(command_, o_CD);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

        }

        /// <summary>
        /// Fills parameters for the attachment SQL of the same action. INSERT assigns a log ID when
        /// it is 0 and uses it for both ID and IDATTACHMENT, so an attachment row refers to itself.
        /// UPDATE and DELETE select the row by ID.
        /// </summary>
        protected void SetParams_Attachment(DbCommand command_, YaClientData o_CD)
        {
            if(o_CD.iObjectType != YaClientData.OBJECT_TYPE__ATTACHMENT)
            {
                return;
            }
            // The cast runs for every action, so an attachment record must be a YaClientData_Con.
            YaClientData_Con o_CD_Con = (YaClientData_Con)o_CD;

            if (o_CD.iAction == YaClientData.ACTION_INSERT)
            {
                long i_ID_ForLog = o_CD.iID_ForLog;
                if (i_ID_ForLog == 0)
                {
                    i_ID_ForLog = GEN_ID__ForLog();
                    o_CD.iID_ForLog = i_ID_ForLog;
                }

                Check_Parameter(command_, "ID", LOGSERVER_PARAMTYPE__BIGINT).Value = o_CD_Con.iID_ForLog;
                Check_Parameter(command_, "IDATTACHMENT", LOGSERVER_PARAMTYPE__BIGINT).Value = o_CD_Con.iID_ForLog;
                Check_Parameter(command_, "PID", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD_Con.iPID;
                Check_Parameter(command_, "CLIENT_IP", LOGSERVER_PARAMTYPE__VARCHAR, 24).Value = o_CD_Con.sClient_IP;
                Check_Parameter(command_, "CLIENT_NAME", LOGSERVER_PARAMTYPE__VARCHAR, 256).Value = o_CD_Con.sClient_Name;
                Check_Parameter(command_, "CUSTOM_NAME", LOGSERVER_PARAMTYPE__VARCHAR, 256).Value = o_CD_Con.sCustomName;
                Check_Parameter(command_, "SUBNET_NAME", LOGSERVER_PARAMTYPE__VARCHAR, 256).Value = o_CD_Con.sSubnetName;
                Check_Parameter(command_, "DB_FILENAME", LOGSERVER_PARAMTYPE__VARCHAR, 512).Value = o_CD_Con.sDatabase;
                Check_Parameter(command_, "DB_USER", LOGSERVER_PARAMTYPE__VARCHAR, 512).Value = o_CD_Con.sDBUser;
                Check_Parameter(command_, "DB_ROLE", LOGSERVER_PARAMTYPE__VARCHAR, 512).Value = o_CD_Con.sDBRole;
                Check_Parameter(command_, "CLIENT_PID", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD_Con.iClientPID;
                Check_Parameter(command_, "CLIENT_PROCESS_NAME", LOGSERVER_PARAMTYPE__VARCHAR, 400).Value = o_CD_Con.sClientProcessName;
                Check_Parameter(command_, "START_TIME", LOGSERVER_PARAMTYPE__TIMESTAMP).Value = o_CD_Con.dtStart;
            }
            if (o_CD.iAction == YaClientData.ACTION_UPDATE)
            {
                Check_Parameter(command_, "CLIENT_IP", LOGSERVER_PARAMTYPE__VARCHAR, 24).Value = o_CD_Con.sClient_IP;
                Check_Parameter(command_, "CLIENT_NAME", LOGSERVER_PARAMTYPE__VARCHAR, 256).Value = o_CD_Con.sClient_Name;
                Check_Parameter(command_, "CUSTOM_NAME", LOGSERVER_PARAMTYPE__VARCHAR, 256).Value = o_CD_Con.sCustomName;
                Check_Parameter(command_, "SUBNET_NAME", LOGSERVER_PARAMTYPE__VARCHAR, 256).Value = o_CD_Con.sSubnetName;
                Check_Parameter(command_, "DB_FILENAME", LOGSERVER_PARAMTYPE__VARCHAR, 512).Value = o_CD_Con.sDatabase;
                Check_Parameter(command_, "DB_USER", LOGSERVER_PARAMTYPE__VARCHAR, 512).Value = o_CD_Con.sDBUser;
                Check_Parameter(command_, "DB_ROLE", LOGSERVER_PARAMTYPE__VARCHAR, 512).Value = o_CD_Con.sDBRole;
                Check_Parameter(command_, "CLIENT_PID", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD_Con.iClientPID;
                Check_Parameter(command_, "CLIENT_PROCESS_NAME", LOGSERVER_PARAMTYPE__VARCHAR, 400).Value = o_CD_Con.sClientProcessName;
                Check_Parameter(command_, "LAST_ACTIVITY", LOGSERVER_PARAMTYPE__TIMESTAMP).Value = o_CD_Con.dtLastActivity;
                Check_Parameter(command_, "LAST_RETAINING", LOGSERVER_PARAMTYPE__TIMESTAMP).Value = o_CD_Con.dtLatestRetaining;
                // TimeSpan ticks are 100 ns each, so Ticks/10000 gives milliseconds; for example,
                // 1.5 s is 15000000 ticks, which gives 1500.
                Check_Parameter(command_, "CPU_TIME_USER", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD_Con.tsCPUTime_User.Ticks/10000;
                Check_Parameter(command_, "CPU_TIME_PRIVILEGED", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD_Con.tsCPUTime_Privileged.Ticks/10000;
                Check_Parameter(command_, "PREPARE_TIME", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD_Con.tsPrepareTime.Ticks/10000;
                Check_Parameter(command_, "EXECUTE_TIME", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD_Con.tsExecuteTime.Ticks/10000;
                Check_Parameter(command_, "FETCH_COUNT", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD_Con.iFetchCount;
                Check_Parameter(command_, "ID", LOGSERVER_PARAMTYPE__BIGINT).Value = o_CD_Con.iID_ForLog;
            }
            if (o_CD.iAction == YaClientData.ACTION_DELETE)
            {
                Check_Parameter(command_, "CUSTOM_NAME", LOGSERVER_PARAMTYPE__VARCHAR, 256).Value = o_CD_Con.sCustomName;
                Check_Parameter(command_, "LAST_ACTIVITY", LOGSERVER_PARAMTYPE__TIMESTAMP).Value = o_CD_Con.dtLastActivity;
                Check_Parameter(command_, "LAST_RETAINING", LOGSERVER_PARAMTYPE__TIMESTAMP).Value = o_CD_Con.dtLatestRetaining;
                Check_Parameter(command_, "CPU_TIME_USER", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD_Con.tsCPUTime_User.Ticks/10000;
                Check_Parameter(command_, "CPU_TIME_PRIVILEGED", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD_Con.tsCPUTime_Privileged.Ticks/10000;
                Check_Parameter(command_, "PREPARE_TIME", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD_Con.tsPrepareTime.Ticks/10000;
                Check_Parameter(command_, "EXECUTE_TIME", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD_Con.tsExecuteTime.Ticks/10000;
                Check_Parameter(command_, "FETCH_COUNT", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD_Con.iFetchCount;
                Check_Parameter(command_, "ID", LOGSERVER_PARAMTYPE__BIGINT).Value = o_CD_Con.iID_ForLog;
            }

        }
        /// <summary>
        /// INSERT sets ID and IDTRANSACTION to the transaction's own log ID and IDATTACHMENT to the
        /// parent attachment's ID, which SaveToLogDB_CheckFK resolved; the statement text goes into
        /// SQL_TEXT as a BLOB. UPDATE and DELETE write the running counters by ID.
        /// </summary>
        protected void SetParams_Transaction(DbCommand command_, YaClientData o_CD)
        {
            if (o_CD.iObjectType != YaClientData.OBJECT_TYPE__TRANSACTION)
            {
                return;
            }

            if (o_CD.iAction == YaClientData.ACTION_INSERT)
            {
                long i_ID_ForLog = o_CD.iID_ForLog;
                if (i_ID_ForLog == 0)
                {
                    i_ID_ForLog = GEN_ID__ForLog();
                    o_CD.iID_ForLog = i_ID_ForLog;
                }

                Check_Parameter(command_, "ID", LOGSERVER_PARAMTYPE__BIGINT).Value = o_CD.iID_ForLog;
                Check_Parameter(command_, "IDATTACHMENT", LOGSERVER_PARAMTYPE__BIGINT).Value = o_CD.iAttachmentID_ForLog;
                Check_Parameter(command_, "IDTRANSACTION", LOGSERVER_PARAMTYPE__BIGINT).Value = o_CD.iID_ForLog;
                Check_Parameter(command_, "CUSTOM_NAME", LOGSERVER_PARAMTYPE__VARCHAR, 256).Value = o_CD.sCustomName;
                Check_Parameter(command_, "START_TIME", LOGSERVER_PARAMTYPE__TIMESTAMP).Value = o_CD.dtStart;
                Check_Parameter(command_, "SQL_TEXT", LOGSERVER_PARAMTYPE__BLOB).Value = MyHelper.ToByte(MyHelper.TBP_GetString(o_CD.abCommand));
            }
            if (o_CD.iAction == YaClientData.ACTION_UPDATE)
            {
                Check_Parameter(command_, "CUSTOM_NAME", LOGSERVER_PARAMTYPE__VARCHAR, 256).Value = o_CD.sCustomName;
                Check_Parameter(command_, "LAST_ACTIVITY", LOGSERVER_PARAMTYPE__TIMESTAMP).Value = o_CD.dtLastActivity;
                Check_Parameter(command_, "LAST_RETAINING", LOGSERVER_PARAMTYPE__TIMESTAMP).Value = o_CD.dtLatestRetaining;
                Check_Parameter(command_, "CPU_TIME_USER", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD.tsCPUTime_User.Ticks/10000;
                Check_Parameter(command_, "CPU_TIME_PRIVILEGED", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD.tsCPUTime_Privileged.Ticks/10000;
                Check_Parameter(command_, "PREPARE_TIME", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD.tsPrepareTime.Ticks/10000;
                Check_Parameter(command_, "EXECUTE_TIME", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD.tsExecuteTime.Ticks/10000;
                Check_Parameter(command_, "FETCH_COUNT", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD.iFetchCount;
                Check_Parameter(command_, "ID", LOGSERVER_PARAMTYPE__BIGINT).Value = o_CD.iID_ForLog;
            }
            if (o_CD.iAction == YaClientData.ACTION_DELETE)
            {
                Check_Parameter(command_, "CUSTOM_NAME", LOGSERVER_PARAMTYPE__VARCHAR, 256).Value = o_CD.sCustomName;
                Check_Parameter(command_, "LAST_ACTIVITY", LOGSERVER_PARAMTYPE__TIMESTAMP).Value = o_CD.dtLastActivity;
                Check_Parameter(command_, "LAST_RETAINING", LOGSERVER_PARAMTYPE__TIMESTAMP).Value = o_CD.dtLatestRetaining;
                Check_Parameter(command_, "CPU_TIME_USER", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD.tsCPUTime_User.Ticks/10000;
                Check_Parameter(command_, "CPU_TIME_PRIVILEGED", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD.tsCPUTime_Privileged.Ticks/10000;
                Check_Parameter(command_, "PREPARE_TIME", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD.tsPrepareTime.Ticks/10000;
                Check_Parameter(command_, "EXECUTE_TIME", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD.tsExecuteTime.Ticks/10000;
                Check_Parameter(command_, "FETCH_COUNT", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD.iFetchCount;
                Check_Parameter(command_, "ID", LOGSERVER_PARAMTYPE__BIGINT).Value = o_CD.iID_ForLog;
            }
        }
        /// <summary>
        /// A statement is written once, when its DELETE is logged. The row carries the parent IDs
        /// resolved by SaveToLogDB_CheckFK, the timings and fetch count, both SQL texts and the
        /// plan as BLOBs. Other actions set nothing.
        /// </summary>
        protected void SetParams_Statement(DbCommand command_, YaClientData o_CD)
        {
            if (o_CD.iObjectType != YaClientData.OBJECT_TYPE__STATEMENT)
            {
                return;
            }

            if (o_CD.iAction == YaClientData.ACTION_DELETE)
            {
                Check_Parameter(command_, "IDATTACHMENT", LOGSERVER_PARAMTYPE__BIGINT).Value = o_CD.iAttachmentID_ForLog;
                Check_Parameter(command_, "IDTRANSACTION", LOGSERVER_PARAMTYPE__BIGINT).Value = o_CD.iTransactionID_ForLog;
                Check_Parameter(command_, "CUSTOM_NAME", LOGSERVER_PARAMTYPE__VARCHAR, 256).Value = o_CD.sCustomName;
                Check_Parameter(command_, "START_TIME", LOGSERVER_PARAMTYPE__TIMESTAMP).Value = o_CD.dtStart;
                Check_Parameter(command_, "LAST_ACTIVITY", LOGSERVER_PARAMTYPE__TIMESTAMP).Value = o_CD.dtLastActivity;
                Check_Parameter(command_, "CPU_TIME_USER", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD.tsCPUTime_User.Ticks/10000;
                Check_Parameter(command_, "CPU_TIME_PRIVILEGED", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD.tsCPUTime_Privileged.Ticks/10000;
                Check_Parameter(command_, "PREPARE_TIME", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD.tsPrepareTime.Ticks/10000;
                Check_Parameter(command_, "EXECUTE_TIME", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD.tsExecuteTime.Ticks/10000;
                Check_Parameter(command_, "FETCH_COUNT", LOGSERVER_PARAMTYPE__INTEGER).Value = o_CD.iFetchCount;
                Check_Parameter(command_, "SQL_TEXT", LOGSERVER_PARAMTYPE__BLOB).Value = o_CD.abCommand;
                Check_Parameter(command_, "SQL_TEXT2", LOGSERVER_PARAMTYPE__BLOB).Value = o_CD.abCommandNoParam;
                Check_Parameter(command_, "SQL_PLAN", LOGSERVER_PARAMTYPE__BLOB).Value = o_CD.abPlan;
            }
        }
        #endregion SaveToLogDB

        #region MakeQuery
        /// <summary>
        /// Picks SQL by object type and action. The native destination and unknown types get an
        /// empty string, which leaves CachedCommand without a DbCommand.
        /// </summary>
        protected string MakeQuery(YaClientData o_CD)
        {
            if (m_iType == LOGSERVER_TYPE__NATIVE)
            {
                return "";
            }

            switch (o_CD.iObjectType)
            {
                case YaClientData.OBJECT_TYPE__ATTACHMENT:
                    {
                        return MakeQuery_Attachment(o_CD);
                    }
                case YaClientData.OBJECT_TYPE__TRANSACTION:
                    {
                        return MakeQuery_Transaction(o_CD);
                    }
                case YaClientData.OBJECT_TYPE__STATEMENT:
                    {
                        return MakeQuery_Statement(o_CD);
                    }
                default:
                    {
                        return "";
                    }
            }
        }
        /// <summary>
        /// INSERT writes ROW_TYPE 0 and IDTRANSACTION 0. UPDATE refreshes the descriptive columns
        /// and counters, while DELETE rewrites only CUSTOM_NAME and the counters of the existing
        /// row. Both updates select the row by ID, and any other action returns an empty string.
        /// </summary>
        protected string MakeQuery_Attachment(YaClientData o_CD)
        {
            string s_Command;
            if (o_CD.iAction == YaClientData.ACTION_INSERT)
            {
                s_Command =
                    "INSERT INTO FBSCANNER$LOG"
                    + "("
                    + "ID"
                    + ", " + "IDATTACHMENT"
                    + ", " + "IDTRANSACTION"
                    + ", " + "PID"
                    + ", " + "ROW_TYPE"
                    + ", " + "CLIENT_IP"
                    + ", " + "CLIENT_NAME"
                    + ", " + "CUSTOM_NAME"
                    + ", " + "SUBNET_NAME"
                    + ", " + "DB_FILENAME"
                    + ", " + "DB_USER"
                    + ", " + "DB_ROLE"
                    + ", " + "CLIENT_PID"
                    + ", " + "CLIENT_PROCESS_NAME"
                    + ", " + "START_TIME"
                    + ") VALUES ("
                    + ":ID"
                    + ", " + ":IDATTACHMENT"
                    + ", " + "0"
                    + ", " + ":PID"
                    + ", " + "0"
                    + ", " + ":CLIENT_IP"
                    + ", " + ":CLIENT_NAME"
                    + ", " + ":CUSTOM_NAME"
                    + ", " + ":SUBNET_NAME"
                    + ", " + ":DB_FILENAME"
                    + ", " + ":DB_USER"
                    + ", " + ":DB_ROLE"
                    + ", " + ":CLIENT_PID"
                    + ", " + ":CLIENT_PROCESS_NAME"
                    + ", " + ":START_TIME"
                    + ")";
                return s_Command;
            }
            if (o_CD.iAction == YaClientData.ACTION_UPDATE)
            {
                s_Command =
                    "UPDATE FBSCANNER$LOG SET"
                    + " CLIENT_IP        = :CLIENT_IP"
                    + ", CLIENT_NAME         = :CLIENT_NAME"
                    + ", CUSTOM_NAME         = :CUSTOM_NAME"
                    + ", SUBNET_NAME         = :SUBNET_NAME"
                    + ", DB_FILENAME         = :DB_FILENAME"
                    + ", DB_USER             = :DB_USER"
                    + ", DB_ROLE             = :DB_ROLE"
                    + ", CLIENT_PID          = :CLIENT_PID"
                    + ", CLIENT_PROCESS_NAME = :CLIENT_PROCESS_NAME"
                    + ", LAST_ACTIVITY       = :LAST_ACTIVITY"
                    + ", LAST_RETAINING      = :LAST_RETAINING"
                    + ", CPU_TIME_USER       = :CPU_TIME_USER"
                    + ", CPU_TIME_PRIVILEGED = :CPU_TIME_PRIVILEGED"
                    + ", PREPARE_TIME        = :PREPARE_TIME"
                    + ", EXECUTE_TIME        = :EXECUTE_TIME"
                    + ", FETCH_COUNT         = :FETCH_COUNT"
                    + " WHERE ID=:ID";
                return s_Command;
            }
            if (o_CD.iAction == YaClientData.ACTION_DELETE)
            {
                s_Command =
                    "UPDATE FBSCANNER$LOG SET"
                    + " CUSTOM_NAME      = :CUSTOM_NAME"
                    + ", LAST_ACTIVITY       = :LAST_ACTIVITY"
                    + ", LAST_RETAINING      = :LAST_RETAINING"
                    + ", CPU_TIME_USER       = :CPU_TIME_USER"
                    + ", CPU_TIME_PRIVILEGED = :CPU_TIME_PRIVILEGED"
                    + ", PREPARE_TIME        = :PREPARE_TIME"
                    + ", EXECUTE_TIME        = :EXECUTE_TIME"
                    + ", FETCH_COUNT         = :FETCH_COUNT"
                    + " WHERE ID=:ID";
                return s_Command;
            }

            return "";
        }
        /// <summary>
        /// Transaction rows use ROW_TYPE 1. UPDATE and DELETE build identical SQL but get separate
        /// cache entries, because the cache key includes the action.
        /// </summary>
        protected string MakeQuery_Transaction(YaClientData o_CD)
        {
            string s_Command;
            if (o_CD.iAction == YaClientData.ACTION_INSERT)
            {
                s_Command =
                    "INSERT INTO FBSCANNER$LOG"
                    + "("
                    + "ID"
                    + ", IDATTACHMENT"
                    + ", IDTRANSACTION"
                    + ", ROW_TYPE"
                    + ", CUSTOM_NAME"
                    + ", START_TIME"
                    + ", SQL_TEXT"
                    + ") VALUES ("
                    + ":ID"
                    + ", :IDATTACHMENT"
                    + ", :IDTRANSACTION"
                    + ", 1"
                    + ", :CUSTOM_NAME"
                    + ", :START_TIME"
                    + ", :SQL_TEXT"
                    + ")";
                return s_Command;
            }
            if (o_CD.iAction == YaClientData.ACTION_UPDATE)
            {
                s_Command =
                    "UPDATE FBSCANNER$LOG SET"
                    + " CUSTOM_NAME      = :CUSTOM_NAME"
                    + ", LAST_ACTIVITY       = :LAST_ACTIVITY"
                    + ", LAST_RETAINING      = :LAST_RETAINING"
                    + ", CPU_TIME_USER       = :CPU_TIME_USER"
                    + ", CPU_TIME_PRIVILEGED = :CPU_TIME_PRIVILEGED"
                    + ", PREPARE_TIME        = :PREPARE_TIME"
                    + ", EXECUTE_TIME        = :EXECUTE_TIME"
                    + ", FETCH_COUNT         = :FETCH_COUNT"
                    + " WHERE ID=:ID";
                return s_Command;
            }
            if (o_CD.iAction == YaClientData.ACTION_DELETE)
            {
                s_Command =
                    "UPDATE FBSCANNER$LOG SET"
                    + " CUSTOM_NAME      = :CUSTOM_NAME"
                    + ", LAST_ACTIVITY       = :LAST_ACTIVITY"
                    + ", LAST_RETAINING      = :LAST_RETAINING"
                    + ", CPU_TIME_USER       = :CPU_TIME_USER"
                    + ", CPU_TIME_PRIVILEGED = :CPU_TIME_PRIVILEGED"
                    + ", PREPARE_TIME        = :PREPARE_TIME"
                    + ", EXECUTE_TIME        = :EXECUTE_TIME"
                    + ", FETCH_COUNT         = :FETCH_COUNT"
                    + " WHERE ID=:ID";
                return s_Command;
            }
            return "";
        }
        /// <summary>
        /// A statement becomes one row, inserted at its DELETE with ROW_TYPE 2. Its ID comes from
        /// GEN_ID(FBSCANNER$LOG_ID, 1) inside the INSERT, not from the ID block. Other actions
        /// return an empty string, so no command runs for them and the record is not marked saved.
        /// </summary>
        protected string MakeQuery_Statement(YaClientData o_CD)
        {
            string s_Command;
            if (o_CD.iAction == YaClientData.ACTION_DELETE)
            {
                s_Command =
                    "INSERT INTO FBSCANNER$LOG"
                    + "("
                    + "ID"
                    + ", IDATTACHMENT"
                    + ", IDTRANSACTION"
                    + ", ROW_TYPE"
                    + ", CUSTOM_NAME"
                    + ", START_TIME"
                    + ", LAST_ACTIVITY"
                    + ", CPU_TIME_USER"
                    + ", CPU_TIME_PRIVILEGED"
                    + ", PREPARE_TIME"
                    + ", EXECUTE_TIME"
                    + ", FETCH_COUNT"
                    + ", SQL_TEXT"
                    + ", SQL_TEXT2"
                    + ", SQL_PLAN"
                    + ") VALUES ("
                    + "GEN_ID(FBSCANNER$LOG_ID, 1)"
                    + ", :IDATTACHMENT"
                    + ", :IDTRANSACTION"
                    + ", 2"
                    + ", :CUSTOM_NAME"
                    + ", :START_TIME"
                    + ", :LAST_ACTIVITY"
                    + ", :CPU_TIME_USER"
                    + ", :CPU_TIME_PRIVILEGED"
                    + ", :PREPARE_TIME"
                    + ", :EXECUTE_TIME"
                    + ", :FETCH_COUNT"
                    + ", :SQL_TEXT"
                    + ", :SQL_TEXT2"
                    + ", :SQL_PLAN"
                    + ")";
                return s_Command;
            }
            return "";
        }
        #endregion MakeQuery

        #region working with the cache

        /// <summary>
        /// Cache entry for one pair of action and object type, holding the SQL text and the command
        /// built for it. The command is created on the connection and transaction current at
        /// construction; Check_CachedCommand rebinds it on each reuse.
        /// </summary>
        public class CachedCommand
        {
            public int iAction;
            public int iObjectType;
            public string sCommand;

            public DbCommand dbCommand;
            public bool bPrepared;

            /// <summary>
            /// Builds the SQL through MakeQuery and, when it is non-empty, a command via
            /// Make_Command. dbCommand stays null when the SQL is empty or no connection was
            /// available.
            /// </summary>
            public CachedCommand(FBScannerLogServer o_Log, YaClientData o_CD)
            {
                this.iAction = o_CD.iAction;
                this.iObjectType = o_CD.iObjectType;
                this.sCommand = o_Log.MakeQuery(o_CD);
                
                if (this.sCommand.Length > 0)
                {
                    dbCommand = o_Log.Make_Command(ref o_Log.m_connect, ref o_Log.m_transaction, this.sCommand);
                }
            }

            /// <summary>
            /// Prepares only once; later calls, and calls without a command, return immediately.
            /// </summary>
            public void Prepare()
            {
                if (bPrepared)
                {
                    return;
                }

                if (dbCommand == null)
                {
                    return;
                }
                dbCommand.Prepare();

                bPrepared = true;
            }
        }
        /// <summary>
        /// Finds or creates the cached command for the record's action and type. An INSERT for a
        /// record already inserted is looked up as UPDATE, and a BugCheck line is logged. On reuse
        /// the connection is checked and the command is moved to the current m_connect and
        /// m_transaction, because CommitTransaction begins a new transaction after each commit.
        /// Example: after the commit at index 5000, a cached INSERT would otherwise still point at
        /// the committed transaction.
        /// </summary>
        protected CachedCommand Check_CachedCommand(YaClientData o_CD)
        {
            CachedCommand oC = null;

            int i_Action = o_CD.iAction;
            if (
                    i_Action == YaClientData.ACTION_INSERT
                    && o_CD.bState_ForLog_Inserted == true
               )
            {
                // it can be actualy only for residual objects
                i_Action = YaClientData.ACTION_UPDATE;
                MyError.ErrorLog("[BugCheck] - iAction = YaClientData.ACTION_UPDATE;");
            }

            for (int j = 0; j < m_loCachedCommand.Count; j++)
            {
                oC = m_loCachedCommand[j];
                if (
                    oC.iAction == i_Action
                    && oC.iObjectType == o_CD.iObjectType
                )
                {
                    if (oC.dbCommand != null)
                    {
                        Check_Connection(ref m_connect);
                        Check_Transaction(ref m_connect, ref m_transaction);
                        oC.dbCommand.Connection = m_connect;
                        oC.dbCommand.Transaction = m_transaction;
                    }
                    return oC;
                }
            }

            oC = new CachedCommand(this, o_CD);
            m_loCachedCommand.Add(oC);

            return oC;
        }

        #endregion working with the cache

        /// <summary>
        /// Looks in the snapshot first, then in the live queue, and returns null when the ID is in
        /// neither.
        /// </summary>
        public YaClientData GetOnID(ref YaCDHashedList lo_ClientData, long i_ID)
        {
            YaClientData oCD = lo_ClientData.AtOnID(i_ID);
            if (oCD != null)
            {
                return oCD;
            }
            oCD = m_loClientData.AtOnID(i_ID);
            if (oCD != null)
            {
                return oCD;
            }

            return null;
        }
        /// <summary>
        /// Transaction info is written only through the native client; for OLE DB and ODBC nothing
        /// is done.
        /// </summary>
        public void SaveToLogDB(TransInfoCollector.Data o_Data)
        {
            if (m_iType == LOGSERVER_TYPE__OFF)
            {
                return;
            }

            if (m_iType == LOGSERVER_TYPE__NATIVE)
            {
                m_oNativeConnect.SaveToDB(o_Data);
            }
        }
        /// <summary>
        /// Ensures a record and its parents have log IDs before the record is written. Attachments
        /// and transactions get their own ID when it is 0 or negative. Transactions and statements
        /// take the parent attachment's ID, and statements also take the parent transaction's ID
        /// when iTransactionID is positive. A parent without a log ID is saved first, so its row
        /// exists before the child's; a parent that is not found leaves 0.
        /// </summary>
        public void SaveToLogDB_CheckFK(ref YaCDHashedList lo_ClientData, ref YaClientData o_CD, int i_Level)
        {
            // SaveToLogDB adds 1 before calling here and this method adds 1 again for each nested
            // save, so every parent level costs 2. The check therefore throws after 20 nested
            // saves.
            if (i_Level > 40)
            {
                throw new Exception("SaveToLogDB_CheckFK.i_Level > 40");
            }

            if (
                    o_CD.iObjectType == YaClientData.OBJECT_TYPE__ATTACHMENT
                    || o_CD.iObjectType == YaClientData.OBJECT_TYPE__TRANSACTION
               )
            {
                if (o_CD.iID_ForLog <= 0)
                {
                    o_CD.iID_ForLog = GEN_ID__ForLog();
                }
            }
            if (
                    o_CD.iObjectType == YaClientData.OBJECT_TYPE__TRANSACTION
                    || o_CD.iObjectType == YaClientData.OBJECT_TYPE__STATEMENT
               )
            {
                if (o_CD.iAttachmentID_ForLog <= 0)
                {
                    // Example: a statement whose attachment A and transaction T have no log IDs
                    // yet. A is saved first and gets an ID from the block, say 1001. T is then
                    // saved, draws its own ID 1002 and reads 1001 from A. The statement finally
                    // takes 1001 and 1002.
                    YaClientData oAtt = GetOnID(ref lo_ClientData, o_CD.iAttachmentID);
                    if (oAtt != null)
                    {
                        if (oAtt.iID_ForLog <= 0)
                        {
                            string s_0 = "";
                            SaveToLogDB(ref lo_ClientData, oAtt, ref s_0, i_Level + 1);
                        }
                        o_CD.iAttachmentID_ForLog = oAtt.iID_ForLog;
                    }
                    else
                    {
                        // attachment is not found
                        // fill by zero

                        o_CD.iAttachmentID_ForLog = 0;
                    }
                }
            }
            if (
                    o_CD.iObjectType == YaClientData.OBJECT_TYPE__STATEMENT
               )
            {
                if (o_CD.iTransactionID_ForLog <= 0
                    && o_CD.iTransactionID > 0
                   )
                {
                    YaClientData oTran = GetOnID(ref lo_ClientData, o_CD.iTransactionID);
                    if (oTran != null)
                    {
                        if (oTran.iID_ForLog <= 0)
                        {
                            string s_0 = "";
                            SaveToLogDB(ref lo_ClientData, oTran, ref s_0, i_Level + 1);
                        }
                        o_CD.iTransactionID_ForLog = oTran.iID_ForLog;
                    }
                    else
                    {
                        // transaction is not found
                        // fill by zero

                        o_CD.iTransactionID_ForLog = 0;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Writes one record after SaveToLogDB_CheckFK has run. NATIVE hands the record to the
        /// native client. OLE DB and ODBC fill and run the cached command, then mark the record
        /// saved, and inserted for an INSERT; the inserted flag is what later turns a repeated
        /// INSERT into UPDATE. s_Command receives the SQL used.
        /// </summary>
        public void SaveToLogDB(ref YaCDHashedList lo_ClientData, YaClientData o_CD, ref string s_Command, int i_Level)
        {
            if (m_iType == LOGSERVER_TYPE__OFF)
            {
                return;
            }

            SaveToLogDB_CheckFK(ref lo_ClientData, ref o_CD, i_Level + 1);

            // well, we have to check the type again - it can be changed after the call SaveToLogDB_CheckFK
            if (m_iType == LOGSERVER_TYPE__OFF)
            {
                return;
            }

            if (m_iType == LOGSERVER_TYPE__NATIVE)
            {
                m_oNativeConnect.SaveToDB(o_CD);
            }
            else
            {
                if (m_iType == LOGSERVER_TYPE__OFF)
                {
                    return;
                }
                if (m_iType == LOGSERVER_TYPE__ODBC || m_iType == LOGSERVER_TYPE__OLEDB)
                {
                    CachedCommand oChCom = Check_CachedCommand(o_CD);

                    if (oChCom == null)
                    {
                        return;
                    }
                    s_Command = oChCom.sCommand;

                    // A null command, from empty SQL or a missing connection, leaves the record
                    // unsaved, so it is snapshotted again on the next pass.
                    if (oChCom.dbCommand != null)
                    {
                        SetParams(oChCom.dbCommand, o_CD);
                        oChCom.Prepare();
                        oChCom.dbCommand.ExecuteNonQuery();
                        o_CD.bState_ForLog_Saved = true;
                        if (o_CD.iAction == YaClientData.ACTION_INSERT)
                        {
                            o_CD.bState_ForLog_Inserted = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// NATIVE commits in the native client. OLE DB and ODBC commit and then begin a new
        /// transaction on the same connection, so the next command has one. OFF does nothing.
        /// </summary>
        public void CommitTransaction(ref DbConnection con_, ref DbTransaction tr_)
        {
            if (m_iType == LOGSERVER_TYPE__NATIVE)
            {
                m_oNativeConnect.Commit();
            }
            else if (m_iType == LOGSERVER_TYPE__ODBC || m_iType == LOGSERVER_TYPE__OLEDB)
            {
                tr_.Commit();
                tr_ = Make_Transaction(con_);
            }
        }

        /// <summary>
        /// Diagnostic line with the cache and queue counts, the GetSize total and the list's own
        /// trace text; computing the total makes CalcTotalSize walk the whole queue.
        /// </summary>
        public string TraceInfo()
        {
            string s_Info = "";
            s_Info = s_Info + "m_loCachedCommand = " + m_loCachedCommand.Count;
            s_Info = s_Info + "; m_loClientData = " + m_loClientData.Count;
            s_Info = s_Info + "; TotalSize = " + CalcTotalSize();
            s_Info = s_Info + "; Size=" + m_loClientData.TraceInfo();
            return s_Info;
        }

        /// <summary>
        /// Creates the log database through the native wrapper and reports the outcome as text. The
        /// DLL named in the connection string is loaded first, and a negative handle returns
        /// "Cannot load ...". Result 0 means failure, 1 an existing database and 2 a new one; for 1
        /// and 2 the metadata is checked and the client closed. Native error text is appended after
        /// a blank line, and the DLL is freed before returning.
        /// </summary>
        public string Native_CreateDB(string s_ConnectionString)
        {
            string s_Database;
            string s_User;
            string s_Password;
            int i_Dialect;
            string s_DLL;
            NativeConnectionString_To_Params(
                                                s_ConnectionString,
                                                out s_Database,
                                                out s_User,
                                                out s_Password,
                                                out i_Dialect,
                                                out s_DLL
                                            );

            int i_DLL = FBScannerTALRERIO_Wrapper.FBClient_LoadDLL(s_DLL);
            if (i_DLL < 0) return "Cannot load " + s_DLL;

            string s_ErrorCErrorClass = "";
            int i_Result = 0;
            // If the call throws, i_Result stays 0 and the message is "Cannot create database
            // log."; a result other than 0, 1 or 2 leaves the message empty.
            int i_Client = -1;
            try
            {
                StringBuilder s_CErrorBuilder = new StringBuilder(32000);
                i_Result = FBScannerTALRERIO_Wrapper.FBScannerLogNative_CreateDB(
                                out i_Client,
                                s_Database,
                                s_User,
                                s_Password,
                                i_DLL,
                                s_CErrorBuilder,
                                s_CErrorBuilder.Capacity
                            );
                s_ErrorCErrorClass = s_CErrorBuilder.ToString();
            }
            catch (Exception ex)
            {
                MyError.ErrorLog(ex.ToString());
            }
            string s_ErrorResult = "";
            switch (i_Result)
            {
                case 0: s_ErrorResult = "Cannot create database log."; break;
                case 1:
                    {
                        FBScannerLogNative_Connect.CheckMetadata(i_Client);
                        FBScannerTALRERIO_Wrapper.FBClient_Close(i_Client);
                        s_ErrorResult = "Database log already exist.";
                        break;
                    }
                case 2: 
                    {
                        FBScannerLogNative_Connect.CheckMetadata(i_Client);
                        FBScannerTALRERIO_Wrapper.FBClient_Close(i_Client);
                        s_ErrorResult = "Database log has been created.";
                        break;
                    }
            }
            if (
                    s_ErrorCErrorClass.Length > 0
               )
            {
                s_ErrorResult += "\n\n" + s_ErrorCErrorClass;
            }
            FBScannerTALRERIO_Wrapper.FBClient_FreeDLL(i_DLL);
            return s_ErrorResult;
        }
        /// <summary>
        /// Parses and loads the DLL the same way as Native_CreateDB but only connects. A negative
        /// client handle means failure, and the error buffer is read only in that case; on success
        /// the client is closed right away.
        /// </summary>
        public string Native_TestConnection(string s_ConnectionString)
        {
            string s_Database;
            string s_User;
            string s_Password;
            int i_Dialect;
            string s_DLL;
            NativeConnectionString_To_Params(
                                                s_ConnectionString,
                                                out s_Database,
                                                out s_User,
                                                out s_Password,
                                                out i_Dialect,
                                                out s_DLL
                                            );

            int i_DLL = FBScannerTALRERIO_Wrapper.FBClient_LoadDLL(s_DLL);
            if (i_DLL < 0) return "Cannot load " + s_DLL;

            string s_ErrorCErrorClass = "";
            int i_Client = -1;
            try
            {
                StringBuilder s_CErrorBuilder = new StringBuilder(32000);
                i_Client = FBScannerTALRERIO_Wrapper.FBClient_Connect(
                                s_Database,
                                s_User,
                                s_Password,
                                i_DLL,
                                s_CErrorBuilder,
                                s_CErrorBuilder.Capacity
                            );
                if (i_Client < 0)
                {
                    s_ErrorCErrorClass = s_CErrorBuilder.ToString();
                }
            }
            catch (Exception ex)
            {
                MyError.ErrorLog(ex.ToString());
            }
            string s_ResultMessage;
            if (i_Client < 0)
            {
                s_ResultMessage = "Test connection failed.";
            }
            else
            {
                FBScannerTALRERIO_Wrapper.FBClient_Close(i_Client);
                s_ResultMessage = "Test connection succeeded.";
            }
            FBScannerTALRERIO_Wrapper.FBClient_FreeDLL(i_DLL);
            if (
                    s_ErrorCErrorClass.Length > 0
               )
            {
                s_ResultMessage += "\n\n" + s_ErrorCErrorClass;
            }
            return s_ResultMessage;
        }

        /// <summary>
        /// Transaction-info collection follows client attachments and detachments only when the
        /// destination is native; the database name is passed on to the TransInfoServer.
        /// </summary>
        public void TransInfo_OnClientAttach(string s_Database)
        {
            if (m_iType != LOGSERVER_TYPE__NATIVE)
            {
                return;
            }
            m_oTransInfoServer.CheckOn_Database(s_Database);
        }

        public void TransInfo_OnClientDetach(string s_Database)
        {
            if (m_iType != LOGSERVER_TYPE__NATIVE)
            {
                return;
            }
            m_oTransInfoServer.RemoveOn_Database(s_Database);
        }
    }
}
