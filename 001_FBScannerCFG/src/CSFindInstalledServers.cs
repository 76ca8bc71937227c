/*
 * Builds a list of installed database-server entries from the Windows registry through MyRegistry,
 * and can also list the machine's IP addresses. FindServers_InRegistry scans every subkey under
 * the services key. It keeps those whose ImagePath contains one of a fixed set of executable
 * names. FindServers_InRegistry_OnUninstalInfo instead probes four fixed uninstall keys and the
 * service or Run-key values tied to them. Both fill a list owned by the caller through
 * FindServers_CheckAdd, which drops an entry whose startup path is already listed, so the earliest
 * entry for a path wins and later ones only extend its description.
 */
using Microsoft.Win32;

using System.Collections.Generic;
using System.Windows.Forms;

using System.Collections;

using FBScannerPublic;

namespace FBScannerCFG
{
    /// <summary>
    /// Holds only static helpers; the empty constructor keeps no state, so nothing has to be
    /// created before calling them.
    /// </summary>
    public class CSFindInstalledServers
    {
        public CSFindInstalledServers()
        {

        }

        /// <summary>
        /// Returns a new list filled only by the services scan, so each call reflects the registry
        /// at that moment.
        /// </summary>
        public static List<CSInstalledServer> FindServers_InRegistry()
        {
            List<CSInstalledServer> lo_Res = new List<CSInstalledServer>();
            FindServers_InRegistry_OnServicesImage(ref lo_Res);
            return lo_Res;

        }

        /// <summary>
        /// Searches the list in order by sStartupFilePath, using ordinal, case-sensitive string
        /// equality. Paths that differ only in letter case are therefore kept as separate entries,
        /// and two entries whose paths are both null count as the same. On a match the new entry is
        /// discarded, but a differing description is appended to the kept one: existing "A" plus
        /// new "B" gives "A (B)". Returns true only when the entry was added.
        /// </summary>
        public static bool FindServers_CheckAdd(ref List<CSInstalledServer> lo_Res, CSInstalledServer o_)
        {
            foreach (CSInstalledServer o in lo_Res)
            {                
                if (o.sStartupFilePath == o_.sStartupFilePath)
                {
                    // Equal descriptions are not appended, so adding the same entry twice leaves
                    // the text unchanged.
                    if (o.sDescritption != o_.sDescritption)
                    {
                        o.sDescritption = o.sDescritption + " (" + o_.sDescritption + ")";
                    }

                    //İlk açılanlar hakim, duplicate kabul edilmesin.
                    return false;
                }
            }
            lo_Res.Add(o_);
            return true;
        }

        /// <summary>
        /// Appends one entry for each service subkey that has three things: DisplayName and
        /// ImagePath strings, an ImagePath matching a fragment in lo_Listeligeri, and an Int32
        /// Start value. Subkeys that fail any of these are skipped without notice.
        /// </summary>
        public static void FindServers_InRegistry_OnServicesImage(ref List<CSInstalledServer> lo_Res) 
        {
            // Cleared for the length of the scan and set back to true at the end, because most
            // service subkeys fail at least one read below and each such failure is handled here
            // by skipping the key.
            MyRegistry.bShowErrorInMeassgeBox = false;

            string s_RegPath;

            // Fragments are matched against the lower-cased ImagePath, so they must stay lower
            // case. The leading separator makes the executable name start right after a path
            // separator, so "c:\x\myfbserver.exe" does not match "\fbserver.exe".
            List<string> lo_Listeligeri = new List<string>();
            lo_Listeligeri.Add("\\ibremote.exe");
            lo_Listeligeri.Add("\\ibremote");
            lo_Listeligeri.Add("\\fb_inet_server.exe");
            lo_Listeligeri.Add("\\fbserver.exe");
            lo_Listeligeri.Add("/ibremote");
            lo_Listeligeri.Add("\\ibserver.exe");
            lo_Listeligeri.Add("\\ibserver");

            s_RegPath = @"SYSTEM\CurrentControlSet\Services";
            string[] lo_SubKeys = MyRegistry.RegKeyLM_GetSubKeys(s_RegPath);
            foreach (string s_SubKey in lo_SubKeys)
            {
                // Reset for every subkey so a value from the previous key cannot carry over if a
                // read leaves its ref argument untouched.
                string s_Basligi = null, s_StartUpFilePath = null;

                if ((MyRegistry.ReadRegKeyLM_String(s_RegPath + "\\" + s_SubKey, "DisplayName", ref s_Basligi)) &&
                    (MyRegistry.ReadRegKeyLM_String(s_RegPath + "\\" + s_SubKey, "ImagePath", ref s_StartUpFilePath)))
                {                    
                    // Name of a second service subkey whose Start value is checked further down;
                    // an empty string skips that check.
                    string s_GuaardianName = CSInstalledServer.GetGuardianName(s_SubKey);
                    // Lower-cased with the invariant culture so mixed-case paths still match, e.g.
                    // "C:\FB\BIN\FBSERVER.EXE" becomes "c:\fb\bin\fbserver.exe".
                    string s_StartupFileLowerCase = s_StartUpFilePath.ToLowerInvariant();
                    bool b_Add = false;
                    foreach (string s in lo_Listeligeri)
                    {
                        if (s_StartupFileLowerCase.IndexOf(s) >= 0)
                        {
                            b_Add = true;
                            break;
                        }
                    }

                    int iService_Start = 0;
                    // The short-circuit means Start is read only for matching keys. Windows keeps
                    // a service's start type here (2 automatic, 3 manual, 4 disabled), and a key
                    // without a readable Int32 Start is skipped even when its path matched.
                    if ((b_Add) && (MyRegistry.ReadRegKeyLM_Int32(s_RegPath + "\\" + s_SubKey, "Start", ref iService_Start)))
                    {
                        CSInstalledServer o = new CSInstalledServer(s_Basligi);
                        o.sStartupFilePath = s_StartUpFilePath;
                        o.sStartupMode = "Service";
                        o.sServiceName = s_SubKey;
                        o.SetRegName(s_RegPath + "\\" + s_SubKey, "ImagePath");
                        o.iStartupType = iService_Start;

                        // The checks below only ever set bIsClassic to false; other paths, such as
                        // a plain ibremote path, keep the value the constructor gave.
                        if (s_StartupFileLowerCase.IndexOf("fbserver.exe") >= 0)
                        {
                            o.bIsClassic = false;
                        }

                        if (s_StartupFileLowerCase.IndexOf("ibserver.exe") >= 0)
                        {
                            o.bIsClassic = false;
                        }

                        if (s_StartupFileLowerCase.IndexOf("ibserver") >= 0)
                        {
                            o.bIsClassic = false;
                        }

                        // fb_inet_server.exe counts as non-classic only when the path also holds "
                        // -m" with its leading space, e.g. "...\fb_inet_server.exe -m"; without it
                        // the flag is left alone.
                        if ((s_StartupFileLowerCase.IndexOf("fb_inet_server.exe") >= 0) && (s_StartupFileLowerCase.IndexOf(" -m") >= 0))
                        {
                            o.bIsClassic = false;
                        }

                        if (s_GuaardianName.Length > 0)
                        {
                            int iGuardian_Start = 0;
                            // When the second service's Start is 2 (automatic), the entry's
                            // startup type becomes 5 in place of the value read above. Any other
                            // value, or a failed read, leaves it unchanged.
                            if ((MyRegistry.ReadRegKeyLM_Int32(s_RegPath + "\\" + s_GuaardianName, "Start", ref iGuardian_Start)) && (iGuardian_Start == 2))
                            {
                                o.iStartupType = 5;
                            }
                        }


                        // Return value ignored. A later service with an already listed ImagePath
                        // only adds its DisplayName to the first entry's description.
                        FindServers_CheckAdd(ref lo_Res, o);                        
                    }


                }
            }

            MyRegistry.bShowErrorInMeassgeBox = true;

        }


        /// <summary>
        /// Probes four fixed uninstall keys in order. For each DisplayName found, it creates one
        /// entry with constructor argument 1 to 4 and adds DisplayVersion to its description. It
        /// then fills startup details from a related service key, and for the last three keys also
        /// from the Run key. Order matters because FindServers_CheckAdd keeps the first entry for
        /// each startup path.
        /// </summary>
        public static void FindServers_InRegistry_OnUninstalInfo(ref List<CSInstalledServer> lo_Res)
        {

            string s_RegPath;
            s_RegPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{9DF2210C-C855-4723-B3E9-C3A13FE8FF63}";

            // Both are reused as scratch for each read below; s_StartUpFilePath carries version
            // and description text as well as paths.
            string s_Basligi = null;
            string s_StartUpFilePath = null;

            if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "DisplayName", ref s_Basligi))
            {
                CSInstalledServer o = new CSInstalledServer(s_Basligi, 1);

                if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "DisplayVersion", ref s_StartUpFilePath))
                {
                    o.sDescritption = o.sDescritption + " " + s_StartUpFilePath;
                }

                // Tries the (CS) service first and the (SS) service only when the first has no
                // Description; only the (SS) branch clears bIsClassic.
                s_RegPath = "SYSTEM\\CurrentControlSet\\Services\\YaffilSQLServer(CS)";
                if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "Description", ref s_StartUpFilePath))
                {
                    o.sDescritption = o.sDescritption + " " + s_StartUpFilePath;
                }
                else
                {
                    s_RegPath = "SYSTEM\\CurrentControlSet\\Services\\YaffilSQLServer(SS)";
                    if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "Description", ref s_StartUpFilePath))
                    {
                        o.sDescritption = o.sDescritption + " " + s_StartUpFilePath;
                        o.bIsClassic = false;
                    }
                }

                int iService_Start = 0;

                // s_RegPath still names whichever service key was set last: the (CS) key when its
                // Description was found, otherwise the (SS) key, even if that one had no
                // Description either.
                if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "ImagePath", ref s_StartUpFilePath))
                {
                    o.sStartupFilePath = s_StartUpFilePath;
                    o.sStartupMode = "Service";
                    o.sServiceName = o.bIsClassic ? "YaffilSQLServer(CS)" : "YaffilSQLServer(SS)";
                    o.SetRegName(s_RegPath, "ImagePath");

                    if (MyRegistry.ReadRegKeyLM_Int32(s_RegPath, "Start", ref iService_Start))
                    {
                        o.iStartupType = iService_Start;
                    }
                }

                // Added even when no ImagePath was found, in which case its startup fields keep
                // what the constructor set.
                FindServers_CheckAdd(ref lo_Res, o);
            }

            s_RegPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\FBDBServer1_is1";
            if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "DisplayName", ref s_Basligi))
            {
                CSInstalledServer o = new CSInstalledServer(s_Basligi, 2);

                if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "DisplayVersion", ref s_StartUpFilePath))
                {
                    o.sDescritption = o.sDescritption + " " + s_StartUpFilePath;
                }

                // A Start of 2 (automatic) read here makes the Run-key lookup below be skipped.
                s_RegPath = "SYSTEM\\CurrentControlSet\\Services\\InterBaseServer";
                int iService_Start = 0;
                if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "ImagePath", ref s_StartUpFilePath))
                {
                    o.sStartupFilePath = s_StartUpFilePath;
                    o.sStartupMode = "Service";
                    o.sServiceName = "InterBaseServer";
                    o.SetRegName(s_RegPath, "ImagePath");

                    if (MyRegistry.ReadRegKeyLM_Int32(s_RegPath, "Start", ref iService_Start))
                    {
                        o.iStartupType = iService_Start;
                    }
                }

                // Unless the service starts automatically, a Run-key value overrides path, mode
                // and registry name, and the type is set to 2. For example, a service Start of 3
                // plus a Run value gives mode Application and type 2.
                if (o.iStartupType != 2)
                {
                    s_RegPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
                    if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "Firebird", ref s_StartUpFilePath))
                    {
                        o.sStartupFilePath = s_StartUpFilePath;
                        o.sStartupMode = "Application";
                        o.iStartupType = 2;
                        o.SetRegName(s_RegPath, "Firebird");
                    }
                }



                FindServers_CheckAdd(ref lo_Res, o);

            }

            s_RegPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\FBDBServer_1_5_is1";
            if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "DisplayName", ref s_Basligi))
            {
                CSInstalledServer o = new CSInstalledServer(s_Basligi, 3);

                if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "DisplayVersion", ref s_StartUpFilePath))
                {
                    o.sDescritption = o.sDescritption + " " + s_StartUpFilePath;
                }

                // The same service key is read by the next block. If both uninstall keys exist and
                // both entries get the same ImagePath, this entry is kept and the later
                // DisplayName text is appended in parentheses.
                s_RegPath = "SYSTEM\\CurrentControlSet\\Services\\FirebirdServerDefaultInstance";
                int iService_Start = 0;
                if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "ImagePath", ref s_StartUpFilePath))
                {
                    o.sStartupFilePath = s_StartUpFilePath;
                    o.sStartupMode = "Service";
                    o.sServiceName = "FirebirdServerDefaultInstance";
                    o.SetRegName(s_RegPath, "ImagePath");
                    if (MyRegistry.ReadRegKeyLM_Int32(s_RegPath, "Start", ref iService_Start))
                    {
                        o.iStartupType = iService_Start;
                    }
                }

                // Same fallback as above: the Run value replaces the service details only when the
                // type read is not 2.
                if (o.iStartupType != 2)
                {
                    s_RegPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
                    if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "Firebird", ref s_StartUpFilePath))
                    {
                        o.sStartupFilePath = s_StartUpFilePath;
                        o.sStartupMode = "Application";
                        o.iStartupType = 2;
                        o.SetRegName(s_RegPath, "Firebird");
                    }
                }


                FindServers_CheckAdd(ref lo_Res, o);

            }


            s_RegPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\FBDBServer_2_0_is1";
            if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "DisplayName", ref s_Basligi))
            {
                CSInstalledServer o = new CSInstalledServer(s_Basligi, 4);

                if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "DisplayVersion", ref s_StartUpFilePath))
                {
                    o.sDescritption = o.sDescritption + " " + s_StartUpFilePath;
                }

                s_RegPath = "SYSTEM\\CurrentControlSet\\Services\\FirebirdServerDefaultInstance";
                int iService_Start = 0;
                if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "ImagePath", ref s_StartUpFilePath))
                {
                    o.sStartupFilePath = s_StartUpFilePath;
                    o.sStartupMode = "Service";
                    o.sServiceName = "FirebirdServerDefaultInstance";
                    o.SetRegName(s_RegPath, "ImagePath");
                    if (MyRegistry.ReadRegKeyLM_Int32(s_RegPath, "Start", ref iService_Start))
                    {
                        o.iStartupType = iService_Start;
                    }
                }

                if (o.iStartupType != 2)
                {
                    s_RegPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
                    if (MyRegistry.ReadRegKeyLM_String(s_RegPath, "Firebird", ref s_StartUpFilePath))
                    {
                        o.sStartupFilePath = s_StartUpFilePath;
                        o.sStartupMode = "Application";
                        o.iStartupType = 2;
                        o.SetRegName(s_RegPath, "Firebird");
                    }
                }


                FindServers_CheckAdd(ref lo_Res, o);

            }


        }



        /// <summary>
        /// Resolves this machine's own host name and returns every address DNS reports for it as
        /// text, IPv4 and IPv6 alike. Any exception ends the lookup and returns whatever was
        /// collected before it.
        /// </summary>
        public static string[] GetLocalAddress()
        {
            ArrayList al_IPAdresses = new ArrayList();
            try
            {
                // Getting Ip address of local machine...
                // First get the host name of local machine.
                string strHostName = System.Net.Dns.GetHostName();
                // Then using host name, get the IP address list..
                System.Net.IPHostEntry ipEntry = System.Net.Dns.GetHostEntry(strHostName);
                System.Net.IPAddress[] addr = ipEntry.AddressList;
                
                for (int i = 0; i < addr.Length; i++)
                {
                    al_IPAdresses.Add(addr[i].ToString());
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
            }
            catch (System.ArgumentNullException)
            {
            }
            catch (System.Exception)
            {
            }
            // Copied into a typed array for callers; after a failed lookup this is a zero-length
            // array, never null.
            string[] sAddresses = new string[al_IPAdresses.Count];
            al_IPAdresses.CopyTo(sAddresses);
            return sAddresses;
        }

    }
}
