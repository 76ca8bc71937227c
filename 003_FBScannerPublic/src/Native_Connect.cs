/*
 * Manages one Firebird client connection through a native wrapper. OpenConnect loads the client
 * library once, connects with the stored database, user and password, and keeps the returned
 * handle in m_iConnect; Close closes and frees that handle. Every open failure goes through
 * DenyOfService, which reports the error text to OnDenyOfService subscribers and then throws
 * DenyOfServiceException, so callers see failure as an exception rather than a false return.
 * Subclasses can replace the connect call, the error reporting and the post-open setup through the
 * virtual methods.
 */
#region Using directives

using System;
using System.Text;

#endregion

namespace FBScannerPublic
{
    public class Native_Connect
    {
        /// <summary>
        /// Native connection handle; -1 means none is allocated, and both Close and the failed
        /// reopen path put it back to -1.
        /// </summary>
        protected int m_iConnect = -1;
        /// <summary>
        /// Identifier of the loaded client library; Close leaves it set, so the library is loaded
        /// only once per instance.
        /// </summary>
        protected int m_iDllID = -1;
        protected string m_sDatabase = "";
        protected string m_sUserName = "";
        protected string m_sUserPassword = "";
        protected string m_sDLL = "fbclient.dll";
        protected int m_iDialect = 3; // = SQL_DIALECT_V6
        /// <summary>
        /// Set only by OpenConnect once a handle exists; while true, OpenConnect returns at once
        /// without touching the handle.
        /// </summary>
        protected bool m_bOpened = false;

        public delegate void DenyOfServiceEventHandler(object o_Sender, string s_Error);

        public event DenyOfServiceEventHandler OnDenyOfService;

        protected virtual void DenyOfService()
        {
            DenyOfService("");
        }

        /// <summary>
        /// An empty s_Error means the text is fetched from the library for the current handle.
        /// m_bOpened is cleared only when a handler is attached, but the exception is thrown either
        /// way, so this method never returns normally.
        /// </summary>
        protected virtual void DenyOfService(string s_Error)
        {
            if (OnDenyOfService != null)
            {
                string sError;

                if (s_Error.Length > 0)
                {
                    sError = s_Error;
                }
                else
                {
                    sError = GetLastError();
                }

                OnDenyOfService(this, sError);
                m_bOpened = false;
            }
            throw new DenyOfServiceException();
        }

        /// <summary>
        /// Returns an empty string when the wrapper reports a non-zero status or throws, logging
        /// the exception instead of passing it on.
        /// </summary>
        protected virtual string GetLastError()
        {
            try
            {
                StringBuilder s_Error = new StringBuilder(32000);
                int iRet = FBScannerTALRERIO_Wrapper.FBClient_GetLastErrorString(s_Error, s_Error.Capacity, m_iConnect);
                if (iRet != 0)
                {
                    return "";
                }
                return s_Error.ToString();
            }
            catch (Exception e)
            {
                MyError.ErrorLog(e.ToString());
            }
            return "";
        }

        /// <summary>
        /// A second call does nothing to the handle, since it is then -1.
        /// </summary>
        public void Close()
        {
            if (m_bOpened)
            {
                m_bOpened = false;
            }
            if (m_iConnect >= 0)
            {
                FBScannerTALRERIO_Wrapper.FBClient_Close(m_iConnect);
                FBScannerTALRERIO_Wrapper.FBClient_Free(m_iConnect);
                m_iConnect = -1;
            }
        }

        public class DenyOfServiceException : Exception
        {
            public DenyOfServiceException()
            {
            }
        }

        /// <summary>
        /// Returns true only with a usable handle; every failure path ends in DenyOfService and
        /// throws. For example, if the library cannot be loaded, m_iDllID stays negative and the
        /// exception follows a message naming m_sDLL.
        /// </summary>
        public bool OpenConnect()
        {
            if (m_bOpened)
            {
                return true;
            }

            // Passed on when the wrapper supplies no message, such as when the connect call
            // throws.
            string s_Error = "unknown error";

            // An existing handle is reopened rather than connecting again; on failure it is freed
            // and reset to -1.
            if (m_iConnect >= 0)
            {
                int iRet = FBScannerTALRERIO_Wrapper.FBClient_Open(m_iConnect);
                if (iRet < 0)
                {
                    try
                    {
                        {
                            StringBuilder sb_Error = new StringBuilder(32000);
                            int iRet2 = FBScannerTALRERIO_Wrapper.FBClient_GetLastErrorString(sb_Error, sb_Error.Capacity, m_iConnect);
                            if (iRet2 == 0)
                            {
                                s_Error = sb_Error.ToString();
                            }
                        }
                        FBScannerTALRERIO_Wrapper.FBClient_Free(m_iConnect);
                    }
                    catch (Exception e)
                    {
                        MyError.ErrorLog(e.ToString());
                    }
                    finally
                    {
                        // Close() is not used here because the handle was already freed above and
                        // Close would close and free it a second time. The handle is reset before
                        // DenyOfService, which throws.
                        m_iConnect = -1;
                        DenyOfService(s_Error); // cannot use Close() here!
                    }
                }
            }
            else
            {
                // Load the C-DLL
                if (m_iDllID < 0)
                {
                    m_iDllID = FBScannerTALRERIO_Wrapper.FBClient_LoadDLL(m_sDLL);
                }
                if (m_iDllID < 0)
                {
                    DenyOfService("Could not load the " + m_sDLL + " library.");
                }
                else
                {
                    // Connect to the database
                    try
                    {
                        {
                            // If this throws, the exception is only logged; m_iConnect is still -1
                            // in this branch, so the finally block reports the failure.
                            m_iConnect = OpenConnect_Wrap(ref s_Error);
                        }
                    }
                    catch (Exception e)
                    {
                        MyError.ErrorLog(e.ToString());
                    }
                    finally
                    {
                        if (m_iConnect < 0)
                        {
                            DenyOfService(s_Error);
                        }
                    }
                }
            }

            m_bOpened = (m_iConnect >= 0);
            if (m_bOpened)
            {
                OpenConnect_After();
            }
            return m_bOpened;
        }

        /// <summary>
        /// s_Error is overwritten only when the handle is negative, so otherwise the caller's
        /// default text stays.
        /// </summary>
        protected virtual int OpenConnect_Wrap(ref string s_Error)
        {
            StringBuilder oErrText = new StringBuilder(32000);
            int iConnect;

            iConnect = FBScannerTALRERIO_Wrapper.FBClient_Connect(
                    m_sDatabase, m_sUserName, m_sUserPassword, 
                    m_iDllID, oErrText, oErrText.Capacity
                   );
            if (iConnect < 0)
            {
                s_Error = oErrText.ToString();
            }

            return iConnect;
        }

        /// <summary>
        /// Empty hook; runs after each successful open, but not when OpenConnect returns early
        /// because the connection is already open.
        /// </summary>
        protected virtual void OpenConnect_After()
        {
        }
    }
}
