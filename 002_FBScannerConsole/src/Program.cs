/*
 * Parses command-line switches into a list of commands and runs each query switch as a separate
 * viewer-client session against the server named by the connect switch. Run starts a query with
 * RunConsole, then blocks on a manual-reset event until a client callback stores a result or error
 * text in m_sConsole and sets the event, and then prints that text. m_oCmdCurrent tells the
 * callbacks which query is active. Query results come from the received snapshot: connection
 * entries are matched by server PID, client PID or client IP.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace FBScannerConsole
{
    class Program
    {
        static void Main(string[] args)
        {
            ProgramConsole o_Program = new ProgramConsole();
            o_Program.Run( args );
        }
    }

    class ProgramConsole
    {
        public class CMD
        {
            public enum TYPE { none, connect, on_server_pid, on_client_pid, on_client_ip, __last };

            /// <summary>
            /// Arguments for the command. The connect command always holds two slots, host then
            /// port. A query holds one value, or none when its switch was the last token.
            /// </summary>
            public List<String> lsArg = new List<string>();
            public CMD.TYPE eCMD;

            public CMD(CMD.TYPE e_CMD, String s_Arg)
            {
                eCMD = e_CMD;
                lsArg.Add( s_Arg );
            }

            public CMD(CMD.TYPE e_CMD)
            {
                eCMD = e_CMD;
            }
        }


        public class CMDList : List<CMD>
        {

            /// <summary>
            /// Linear search over the list; true when any command has the given type.
            /// </summary>
            public Boolean Exists(CMD.TYPE e_Type)
            {
                foreach( CMD o_Cmd in this )
                {
                    if( o_Cmd.eCMD == e_Type)
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Returns the first command of the given type, or null. Only one connect command is
            /// ever added, so this finds the shared host and port entry.
            /// </summary>
            public CMD At(CMD.TYPE e_Type)
            {
                foreach( CMD o_Cmd in this )
                {
                    if( o_Cmd.eCMD == e_Type)
                        return o_Cmd;
                }

                return null;
            }

        }

   

        /// <summary>
        /// Commands in command-line order. Run executes the queries in this order.
        /// </summary>
        private CMDList loCmd = new CMDList();
        private FBScannerPublic.ViewerClientInstant m_oClient;
        private CMD m_oCmdCurrent;
        private String m_sConsole;
        /// <summary>
        /// Starts unset. The error paths in RunConsole and every client callback set it to release
        /// Run's WaitOne.
        /// </summary>
        private System.Threading.ManualResetEvent m_whWait = new ManualResetEvent( false );
        

        /// <summary>
        /// Returns false without connecting when no query switch was given.
        /// </summary>
        public Boolean Run(String[] as_Args)
        {
            if( !ExtractArgs( as_Args))
                return false;

            Boolean b_Started = false;

            foreach( CMD o_Cmd in loCmd ) 
            {
                if( o_Cmd.eCMD == CMD.TYPE.on_server_pid ||
                     o_Cmd.eCMD == CMD.TYPE.on_client_pid ||
                     o_Cmd.eCMD == CMD.TYPE.on_client_ip )
                {
                    // Each query waits for the previous one to finish and prints its result.
                    if( b_Started )
                    {
                        m_whWait.WaitOne();
                        Console.WriteLine( m_sConsole );
                        m_sConsole = null;
                    }

                    RunConsole( o_Cmd );
                    b_Started = true;
                }
            }

            // Waits for the last query started in the loop, since the loop only waits before
            // starting the next one.
            m_whWait.WaitOne();
            
            Console.WriteLine( m_sConsole );

            m_whWait.Close();

            return true;
        }

        /// <summary>
        /// Switches are matched case-insensitively as prefixes, so "-port" counts as -P. Each known
        /// switch consumes the following token as its value whatever that token looks like. For
        /// example, "-c host -p 3050 -on_client_pid 1234" yields connect ["host","3050"] and
        /// on_client_pid ["1234"]. The result is true only when at least one query switch was seen.
        /// </summary>
        private Boolean ExtractArgs(String[] as_Args)
        {
            Boolean b_Result = false;

            for( Int32 i = 0; i < as_Args.Length; i++)
            {
                String s_Select = as_Args[i].ToUpper();

                if( s_Select.IndexOf("-C") == 0 )
                {
                    CMD o_Cmd = loCmd.At( CMD.TYPE.connect );
                    if( o_Cmd == null ) 
                    { 
                        o_Cmd = new CMD( CMD.TYPE.connect ); 
                        loCmd.Add( o_Cmd ); 
                    }
                    while( o_Cmd.lsArg.Count < 2) o_Cmd.lsArg.Add( "" );
                    if( i < as_Args.Length - 1 )    o_Cmd.lsArg[ 0 ] = as_Args[ ++i ];
                    else                            o_Cmd.lsArg[ 0 ] = "127.0.0.1";
                }

                if( s_Select.IndexOf("-P") == 0 )
                {
                    CMD o_Cmd = loCmd.At( CMD.TYPE.connect );
                    if( o_Cmd == null ) 
                    { 
                        o_Cmd = new CMD( CMD.TYPE.connect ); 
                        loCmd.Add( o_Cmd ); 
                    }
                    while( o_Cmd.lsArg.Count < 2) o_Cmd.lsArg.Add( "" );
                    // A trailing -P with no value leaves the port empty rather than failing here.
                    if( i < as_Args.Length - 1 )    o_Cmd.lsArg[ 1 ] = as_Args[ ++i ];
                    else                            o_Cmd.lsArg[ 1 ] = "";
                }


                if( s_Select.IndexOf("-ON_SERVER_PID") == 0 )
                {
                    CMD o_Cmd = new CMD( CMD.TYPE.on_server_pid );
                    // Without a following token the query gets no argument. RunConsole reports
                    // that case instead of connecting.
                    if( i < as_Args.Length - 1 )    o_Cmd.lsArg.Add( as_Args[ ++i ] );
                    loCmd.Add( o_Cmd );
                    b_Result = true;
                }

                if( s_Select.IndexOf("-ON_CLIENT_PID") == 0 )
                {
                    CMD o_Cmd = new CMD( CMD.TYPE.on_client_pid );
                    if( i < as_Args.Length - 1 )    o_Cmd.lsArg.Add( as_Args[ ++i ] );
                    loCmd.Add( o_Cmd );
                    b_Result = true;
                }
                
                if( s_Select.IndexOf("-ON_CLIENT_IP") == 0 )
                {
                    CMD o_Cmd = new CMD( CMD.TYPE.on_client_ip );
                    if( i < as_Args.Length - 1 )    o_Cmd.lsArg.Add( as_Args[ ++i ] );
                    loCmd.Add( o_Cmd );
                    b_Result = true;
                }
                
            }

            return b_Result;
        }

        /// <summary>
        /// Validates the query and its connection settings, then opens a fresh client for this
        /// query alone. Every failure path stores a message and sets the event, so Run's wait
        /// always has text to print.
        /// </summary>
        void RunConsole(CMD o_CMD)
        {
            if( o_CMD.lsArg.Count < 1 )
            {
                switch( o_CMD.eCMD )
                {
                    case CMD.TYPE.on_server_pid: m_sConsole = "\nPID argument is not a specified"; break;
                    case CMD.TYPE.on_client_pid: m_sConsole = "\nPID argument is not a specified"; break;
                    case CMD.TYPE.on_client_ip: m_sConsole = "\nclient IP address argument is not a specified"; break;
                }

                m_whWait.Set();
                return;
            }


            // The connect command is looked up again for each query, so every query uses the same
            // host and port.
            CMD o_CMDConnect = loCmd.At( CMD.TYPE.connect );
            if( o_CMDConnect == null )
            {
                m_sConsole = "\nconnect command is not a specified (1)";
                m_whWait.Set();
                return;
            }

            if( o_CMDConnect.lsArg.Count < 2)
            {
                m_sConsole = "\nconnect command is not a specified (2)";
                m_whWait.Set();
                return;
            }

            String s_ServerIP = o_CMDConnect.lsArg[0];
            String s_ServerPort = o_CMDConnect.lsArg[1];

            // Stored before connecting because the data callback reads it to decide how to filter
            // the snapshot.
            m_oCmdCurrent = o_CMD;
            m_oClient = new FBScannerPublic.ViewerClientInstant( s_ServerIP, s_ServerPort );
            m_oClient.OnReceiveData += new FBScannerPublic.ViewerClientObj.OnReceiveDataDelegate( Client_OnReceiveData );
            m_oClient.OnAccessDenied += new FBScannerPublic.ViewerClientObj.OnAccessDeniedDelegate( Client_OnAccessDenied );
            m_oClient.OnBadProtocolVersion += new FBScannerPublic.ViewerClientObj.OnBadProtocolVersionDelegate( Client_OnBadProtocolVersion );
            m_oClient.OnConnectError += new FBScannerPublic.ViewerClientObj.OnConnectErrorDelegate( Client_OnConnectError );

            // Clears the signal left by the previous query. Without this, Run's next WaitOne would
            // return at once and print stale or empty text.
            m_whWait.Reset();

            if( m_oClient.Connect() )
                m_oClient.Run();
        }

        /// <summary>
        /// Builds the message from the host, port and error text. It then drops the client and
        /// releases Run.
        /// </summary>
        void Client_OnConnectError(string s_Server, int i_Port, string s_Error)
        {
            m_sConsole = "\nCan`t connect to " + s_Server + ":" + i_Port + "\n" + s_Error;

            m_oClient.Disconnect();
            m_oClient = null;
            m_whWait.Set();
        }

        void Client_OnBadProtocolVersion(int i_ProtocolReceived)
        {
            m_sConsole = "\nIncompatible server version";

            m_oClient.Disconnect();
            m_oClient = null;
            m_whWait.Set();
        }

        void Client_OnAccessDenied()
        {
            m_sConsole = "\nAccess denied";

            m_oClient.Disconnect();
            m_oClient = null;
            m_whWait.Set();
        }

        void Client_OnReceiveData(FBScannerPublic.ViewerClientObj.Data o_Data)
        {
            // The cast assumes a ViewerClientInstant always delivers its own Data subtype.
            FBScannerPublic.ViewerClientInstant.Data o_Receive = ( FBScannerPublic.ViewerClientInstant.Data ) o_Data;

            if( ( m_oCmdCurrent.eCMD == CMD.TYPE.on_client_pid || m_oCmdCurrent.eCMD == CMD.TYPE.on_server_pid ) 
                 && m_oCmdCurrent.lsArg.Count > 0 )
            {
                Client_OnReceiveData_OnPID( o_Receive );
            }

            if( m_oCmdCurrent.eCMD == CMD.TYPE.on_client_ip
                && m_oCmdCurrent.lsArg.Count > 0 )
            {
                Client_OnReceiveData_OnIP( o_Receive );
            }
        }

        /// <summary>
        /// Disconnects before doing any work, so this snapshot is the only one handled for the
        /// query. A non-numeric argument such as "12a" makes Convert.ToInt32 throw. That is
        /// reported as "not a number" and nothing is searched.
        /// </summary>
        void Client_OnReceiveData_OnPID(FBScannerPublic.ViewerClientInstant.Data o_Data)
        {
            m_oClient.Disconnect();
            m_oClient = null;

            Int32 i_PID = 0;

            try
            {
                i_PID = Convert.ToInt32( m_oCmdCurrent.lsArg[ 0 ] );
            }
            catch
            {
                m_sConsole = "\nPID argument is not a number";
                m_whWait.Set();
                return;
            }

            Boolean b_Find = false;

            foreach( FBScannerPublic.YaClientData o_Element in o_Data.m_aoCDSnapShot.loClientData )
            {
                // Only entries with object type 1 are treated as connection records and cast to
                // YaClientData_Con.
                if( o_Element.iObjectType == 1 )
                {
                    FBScannerPublic.YaClientData_Con o_Info = ( FBScannerPublic.YaClientData_Con ) o_Element;
                    // on_server_pid compares against iPID, and on_client_pid compares against
                    // iClientPID. The first match wins and its info string replaces m_sConsole.
                    if( ( m_oCmdCurrent.eCMD == CMD.TYPE.on_server_pid && o_Info.iPID == i_PID )
                         || ( m_oCmdCurrent.eCMD == CMD.TYPE.on_client_pid && o_Info.iClientPID == i_PID ))
                    {
                        m_sConsole = o_Info.GetInfoString();
                        b_Find = true;
                        break;
                    }
                }
            }

            if( !b_Find )
                m_sConsole = "PID " + i_PID.ToString() + " not found";

            m_whWait.Set();
        }

        /// <summary>
        /// Unlike the PID search, every connection whose client IP matches is collected. The
        /// comparison is exact string equality.
        /// </summary>
        void Client_OnReceiveData_OnIP(FBScannerPublic.ViewerClientInstant.Data o_Data)
        {
            m_oClient.Disconnect();
            m_oClient = null;

            String s_IP = m_oCmdCurrent.lsArg[ 0 ];
            Boolean b_Find = false;

            foreach( FBScannerPublic.YaClientData o_Element in o_Data.m_aoCDSnapShot.loClientData )
            {
                if( o_Element.iObjectType == 1 )
                {
                    FBScannerPublic.YaClientData_Con o_Info = ( FBScannerPublic.YaClientData_Con ) o_Element;
                    if( o_Info.sClient_IP == s_IP )
                    {
                        // Separates consecutive matches with a blank line. The first append starts
                        // from the null that Run leaves in m_sConsole, which string concatenation
                        // treats as empty.
                        if( b_Find )
                            m_sConsole += "\r\n\r\n";

                        m_sConsole += o_Info.GetInfoString();
                        b_Find = true;
                    }
                }
            }

            // Replaces any text only when nothing matched, so the output is either the matches or
            // a single "not found" line.
            if( !b_Find )
                m_sConsole = "IP " + s_IP + " not found";

            m_whWait.Set();
        }
    }
}
