/*
 * Holds one installed server's startup command line, read from a registry value, and splits it
 * into the executable path and its arguments. It finds the listen port in those arguments and
 * rebuilds the command line for a new port. Setting sStartupFilePath runs the parsing chain, and
 * setting iNewPort rebuilds the new line from the segments that chain left in the fields.
 * SetNewPort writes the rebuilt line to the registry, keeps the first original values under the
 * installer key, and restarts the affected services. RestoreOldStartup and CheckReinstall use
 * those saved values to put the original line back, and to reapply the changed line after a quick
 * reinstall.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;
using Microsoft.Win32;
using System.IO;
using FBScannerPublic;
namespace FBScannerCFG
{
	public class CSInstalledServer
	{
		/// <summary>
		/// Key and value name under the local machine hive that hold the startup command line; set
		/// through SetRegName and used by SetNewPort for both reading and writing.
		/// </summary>
		private string m_sRegKey;
		private string m_sRegName;
		private string m_sDescritption;
		private string m_sStartupType;
		private string m_sStartupMode;
		private string m_sStartupFilePath;
		private string m_sFilePath;
		private string m_sFileArguments;
		private string m_sNewStartupFilePath;
		/// <summary>
		/// Argument segments around the port, filled by ExtractPortNumberFromArguments;
		/// MakeNewStartupPath joins them as before + port switch + new port + after.
		/// </summary>
		private string m_sArgsPortBefore;
		private string m_sArgsPort;
		private string m_sArgsPortAfter;
		private string m_sServiceName;
		private int m_iPort = DEFAULT_PORT;
		/// <summary>
		/// Differs from DEFAULT_PORT, so a parsed line whose port differs from 3053 gets a rebuilt
		/// new path even before iNewPort is set.
		/// </summary>
		private int m_iNewPort = 3053;
		private int m_iStartupType;
		/// <summary>
		/// Zero unless the two-argument constructor supplied it or DetectServerType filled it; it
		/// selects which argument syntax the port parser expects.
		/// </summary>
		private int m_iServerType;
		private bool m_bIsClassic = true;
		public const int AUTOMATIC = 2;
        public const int MANUAL = 3;
        public const int DISABLED = 4;
		public const int AUTOMATIC_GUARDIAN = 5;
		public const int DEFAULT_PORT = 3050;
		/// <summary>
		/// Installer key where SetNewPort saves the original startup values and RestoreOldStartup
		/// records the uninstall state that CheckReinstall reads.
		/// </summary>
		public static string sInstallerRegKeyRoot = "SOFTWARE\\GardaVex";
		static public string sInstallerMySubKey = "FBScanner";
		static public string sInstallerRegKeyMy = sInstallerRegKeyRoot + "\\" + sInstallerMySubKey;
		//=============
		//constructors
		//=============
		public CSInstalledServer(string s_Descritption, int i_ServerType)
		{
			sDescritption = s_Descritption;
			m_iServerType = i_ServerType;

			m_iPort = DEFAULT_PORT;
		}
		//-----------
		public CSInstalledServer(string s_Descritption)
		{
			sDescritption = s_Descritption;
			m_iPort = DEFAULT_PORT;
		}
		//-----------
		public void SetRegName(string s_RegKey, string s_RegName)
		{
		    m_sRegKey = s_RegKey;
			m_sRegName = s_RegName;
		}
		//-----------
		public CSInstalledServer(CSInstalledServer o_)
		{
			m_sRegKey = o_.m_sRegKey;
			m_sRegName = o_.m_sRegName;
			m_sDescritption = o_.m_sDescritption;
			m_sStartupType = o_.m_sStartupType;
			m_sStartupMode = o_.m_sStartupMode;
			m_sStartupFilePath = o_.m_sStartupFilePath;
			m_sFilePath = o_.m_sFilePath;
			m_sFileArguments = o_.m_sFileArguments;
			m_sNewStartupFilePath = o_.m_sNewStartupFilePath;
			m_sArgsPortBefore = o_.m_sArgsPortBefore;
			m_sArgsPort = o_.m_sArgsPort;
			m_sArgsPortAfter = o_.m_sArgsPortAfter;
			m_sServiceName = o_.m_sServiceName;
			m_iPort = o_.m_iPort;
			m_iStartupType = o_.m_iStartupType;
			m_iServerType = o_.m_iServerType;
			m_iNewPort = o_.m_iNewPort;
		}
		//-----------
		//-----------
		public string sServiceName
		{
			get
			{
				return m_sServiceName;
			}
			set
			{
					m_sServiceName = value;
			}
		}
		//-----------
		public string sDescritption
		{
			get
			{
				return m_sDescritption;
			}
			set 
			{
				m_sDescritption = value;
			}
		}
		//-----------
		public string sStartupMode
		{
			get
			{
				return m_sStartupMode;
			}
			set 
			{
				m_sStartupMode = value;
			}
		}
		//-----------
		public string sStartupType
		{
			get
			{
				return m_sStartupType;
			}
		}
		//-----------
		public string sStartupFilePath
		{
			get
			{
				return m_sStartupFilePath;
			}
			set //also extracts arguments
			{
				// The order matters: the path split feeds type detection, the type picks the port
				// syntax, and the new path needs the port segments.
				m_sStartupFilePath = value;
				ExtractArguments_Before();
				DetectServerType();
				ExtractArguments_After();
				MakeNewStartupPath();
			}
		}
		//-----------
		public string sNewStartupFilePath
		{
			get
			{
				return m_sNewStartupFilePath;
			}
			set
			{
				m_sNewStartupFilePath = value;
			}
		}
		//-----------
		public string sFilePath
		{
			get
			{
				return m_sFilePath;
			}
		}
		//-----------
		//-----------
		public bool bIsClassic
		{
			get
			{
				return m_bIsClassic;
			}
			set
			{
				m_bIsClassic = value;
			}
		}
		//-----------
		public string sFileArguments
		{
			get
			{
				return m_sFileArguments;
			}
		}
		//-----------
		public int iPort
		{
			get
			{
				return m_iPort;
			}
			set
			{
				m_iPort = value;
			}
		}

		//-----------
		public int iNewPort
		{
			get
			{
				return m_iNewPort;
			}
			set
			{
				m_iNewPort = value;
				// The stored new command line is kept in step with the chosen port.
				MakeNewStartupPath();
			}
		}
		//-----------
		public int iServerType
		{
			get
			{
				return m_iServerType;
			}
		}
		//-----------
		public int iStartupType
		{
			get
			{
				return m_iStartupType;
			}
			set
			{
				m_iStartupType = value;

				// Values other than the four constants leave the previous text in place.
				switch (m_iStartupType)
				{
				case AUTOMATIC:
					m_sStartupType = "Automatic";
					break;
				case MANUAL:
					m_sStartupType = "Manual";
					break;
				case DISABLED:
					m_sStartupType = "Disabled";
					break;
				case AUTOMATIC_GUARDIAN:
					m_sStartupType = "with Guardian";
					break;
				}
			}
		}
		//===============
		//=============================
		protected void ExtractArguments_Before()
		{
			// Splits m_sStartupFilePath at the end of the ".exe" name into m_sFilePath and
			// m_sFileArguments; a null or empty path leaves both fields unchanged.
			if(m_sStartupFilePath == null)
				return;
			if(m_sStartupFilePath.Length == 0)
				return;

			string s = m_sStartupFilePath;
			// delta is the length of ".exe" when the text already contains it; otherwise AddExe
			// supplies it and the cut falls where the added ".exe" begins.
			int delta = 4;
			if(s.ToLower().IndexOf(".exe") < 0)
			{
				s = YaServerCFG.AddExe(s);
				delta = 0;
			}

			int n = s.ToLower().LastIndexOf(".exe");
			// A closing quote right after ".exe" is kept in the path by moving the cut one
			// character on.
			if(n + delta < m_sStartupFilePath.Length)
			{
				if(m_sStartupFilePath[n + delta] == '\"')
					n++;
			}

			// Example: "C:\s\x.exe -p 3051" cuts after "x.exe", giving path "C:\s\x.exe" and
			// arguments "-p 3051" (the separating space is skipped by the +1 below).
			m_sFilePath = m_sStartupFilePath.Substring(0, n + delta);

			if(n + delta + 1 < m_sStartupFilePath.Length)
				m_sFileArguments = m_sStartupFilePath.Substring(n + delta + 1);
			else
				m_sFileArguments = "";
		}
		//============
		protected void ExtractArguments_After()
		{
			// Also refills the three port segments as a side effect.
			m_iPort = ExtractPortNumberFromArguments();
		}
		//============
		protected void DetectServerType()
		{
			// A type given to the constructor is never overwritten by detection.
			if(m_iServerType > 0)
				return;
			if(m_sFilePath == null)
				return;
			if(m_sFilePath.Length <= 0)
				return;
			m_iServerType = YaServerCFG.DetectServerType(m_sFilePath);
		}
		//============
		protected void MakeNewStartupPath()
		{
			// Type 7 never gets a rewritten command line.
			if(iServerType == 7)
			{
				m_sNewStartupFilePath = m_sStartupFilePath;
				return;
			}
			// Without a split path and a non-empty argument list there is nothing to rebuild, so
			// the new line equals the current one.
			if(m_sFilePath == null || m_sFileArguments == null)
			{
				m_sNewStartupFilePath = m_sStartupFilePath;
				return;
			}
			if(m_sFilePath.Length == 0 || m_sFileArguments.Length == 0)
			{
				m_sNewStartupFilePath = m_sStartupFilePath;
				return;			
			}
			if(m_iPort == m_iNewPort)
			{
				m_sNewStartupFilePath = m_sStartupFilePath;
				return;
			}
			// Choosing the default port drops the port switch entirely, e.g. "x.exe -a -b" from
			// "x.exe -a -p 3051 -b".
			if(m_iNewPort == DEFAULT_PORT)
			{
				m_sNewStartupFilePath = m_sFilePath + " " + m_sArgsPortBefore + m_sArgsPortAfter;
				return;
			}
			// Example: segments "-a", " -p ", " -b" with new port 3052 give "x.exe -a -p 3052 -b";
			// with no port in the input, before is "-a -p " and port is empty, giving "x.exe -a -p
			// 3052".
			m_sNewStartupFilePath =
				m_sFilePath + " " + 
				m_sArgsPortBefore + 
				m_sArgsPort + m_iNewPort + 
				m_sArgsPortAfter;
		}
		//============
		public int ExtractPortNumberFromArguments()
		{
			// Returns DEFAULT_PORT whenever no valid positive port is found; an empty argument
			// list returns early and leaves the segment fields as they were.
			int iPort = DEFAULT_PORT;

			if(m_sFileArguments == null || m_sFileArguments.Length == 0)
				return iPort;

			// Splits on single spaces, so repeated spaces yield empty tokens.
			string[] strArray = m_sFileArguments.Split(' ');
			bool bPortFound = false;

			m_sArgsPortBefore = "";
			m_sArgsPort = "";
			m_sArgsPortAfter = "";
			string s;
			int i;
			int n;
			switch (m_iServerType)
			{
			case 2:
			case 3:
			case 4:
			case 5:
			case 6:
				//--------------------------------------
				for (i = 0; i < strArray.Length; ++i)
				{
					s = strArray[i];

					// Types 2 to 6 take the port as the token after "-p"; tokens before it go to
					// the before segment.
					if(s.ToLower() == "-p")
					{
						if(i + 1 >= strArray.Length)
							break;
						if(i > 0)
							m_sArgsPort = " " + s + " ";
						else
							m_sArgsPort = s + " ";
						s = strArray[i + 1];
						try
						{
							n = Convert.ToInt32(s);
							if(n > 0)
							{
								bPortFound = true;
								iPort = n;
								// Skips "-p" and its value, then copies the rest into the after
								// segment and ends the outer loop.
								i += 2;
								for(; i < strArray.Length; i++)
								{
									if(i > 0)
										m_sArgsPortAfter += " " + strArray[i];
									else
										m_sArgsPortAfter += strArray[i];
								}
							}
						}
						catch
						{}
						if(!bPortFound)
						{
							// A "-p" whose value is not a positive integer is dropped along with
							// that value.
							m_sArgsPort = "";
							i += 2;
						}
						break;
					}
					if(i > 0)
						m_sArgsPortBefore += " " + s;
					else
						m_sArgsPortBefore += s;
				}

				// Copies any tokens left after a break; after a successful match i is already past
				// the end, so nothing is added twice.
				for (; i < strArray.Length; ++i)
				{
					if(i > 0)
						m_sArgsPortAfter += " " + strArray[i];
					else
						m_sArgsPortAfter += strArray[i];
				}
				// When no port was found, the switch is appended to the before segment so that a
				// rebuilt line can supply a port.
				if(!bPortFound)
				{
					m_sArgsPortBefore += " -p ";
				}
				break;

			// Type 1 expects "-i" followed by "/port", e.g. "-i /3051" gives port 3051, before
			// "-i" and port " /".
			case 1: 
					for (i = 0; i < strArray.Length; ++i)
					{
						s = strArray[i];
						if(i > 0)
							m_sArgsPortBefore += " " + s;
						else
							m_sArgsPortBefore += s;
						if(s.ToLower() == "-i")
						{
							if(i + 1 >= strArray.Length)
								break;
							s = strArray[i + 1];
							// A value not starting with '/' skips the parse, so bPortFound stays
							// false and the switch is removed.
							if('/' == s[0])
							try
							{
								n = Convert.ToInt32(s.Substring(1));
								if(n > 0)
								{
									bPortFound = true;
									iPort = n;
									m_sArgsPort += " /";
									i += 2;
									for(; i < strArray.Length; i++)
									{
										if(i > 0)
											m_sArgsPortAfter += " " + strArray[i];
										else
											m_sArgsPortAfter += strArray[i];
									}
								}
							}
							catch
							{}
							// A value that is not a port is dropped together with its switch.
							if(!bPortFound)
							{
								// Removes "-i" and its leading space from the before segment; at
								// this point i still indexes the switch.
								m_sArgsPortBefore = m_sArgsPortBefore.Substring(0, m_sArgsPortBefore.Length - strArray[i].Length - (i > 0 ? 1 : 0));
								i += 2;
							}
							break;
						}
					}

					for (; i < strArray.Length; ++i)
					{
						if(i > 0)
							m_sArgsPortAfter += " " + strArray[i];
						else
							m_sArgsPortAfter += strArray[i];
					}
					if(!bPortFound)
					{
						m_sArgsPortBefore += " -i /";
					}
					break;
				default:
					break;
			}

			return iPort;
		}

		//============
		public void SetNewPort()
		{
			// Nothing is written or restarted when no new line was built or it equals the current
			// one.
			if(m_sNewStartupFilePath == null)
				return;
			if(m_sStartupFilePath == m_sNewStartupFilePath)
				return;

			string oldPathName = "";
			string oldPathNameMy = "";
			// Everything, including the service restart, depends on the current registry value
			// being readable.
			if(MyRegistry.ReadRegKeyLM_String(m_sRegKey, m_sRegName, ref oldPathName))
			{
				//save into My key,if not set already
				MyRegistry.RegKeyLM_CheckSubKey(sInstallerRegKeyMy, true);
				// The original values are saved only once, so repeated port changes still keep the
				// first original line for restore.
				if(!MyRegistry.ReadRegKeyLM_String(sInstallerRegKeyMy, "Old_Startup_PathName", ref oldPathNameMy))
				{
					MyRegistry.WriteRegKeyLM_String(sInstallerRegKeyMy, "Old_Startup_RegKey", m_sRegKey);
					MyRegistry.WriteRegKeyLM_String(sInstallerRegKeyMy, "Old_Startup_RegName", m_sRegName);
					MyRegistry.WriteRegKeyLM_String(sInstallerRegKeyMy, "Old_Startup_PathName", oldPathName);
					MyRegistry.WriteRegKeyLM_String(sInstallerRegKeyMy, "Old_Startup_ServiceName", sServiceName);
				}
				MyRegistry.WriteRegKeyLM_String(m_sRegKey, m_sRegName, m_sNewStartupFilePath);
				// The object now treats the written line as its current startup line.
				m_sStartupFilePath = m_sNewStartupFilePath;
				if(sServiceName != null && sServiceName.Length > 0)
					RestartServices(new string[]{sServiceName, "FBScannerService"});
				else
					RestartServices(new string[]{"FBScannerService"});
			}
		}
		//============
		public static string GetGuardianName(string s_ServiceName)
		{
			// Maps the two known server service names to their guardian services; any other name
			// gets an empty string, meaning no guardian.
			if(s_ServiceName == "FirebirdServerDefaultInstance")
				return "FirebirdGuardianDefaultInstance";
			else 
				if(s_ServiceName == "InterBaseServer")
				return "InterBaseGuardian";
			return "";
		}
		//============
		public static void RestartServices(string[] as_ServiceName)
		{
			int i;
			// Slots stay aligned with the input names; a null slot means the final loop will not
			// start that service.
			ServiceController[] osct = new ServiceController[as_ServiceName.Length];
			ServiceController oscg = null;
			List<ServiceController> loscg_ForStart = new List<ServiceController>();
			//------------------
			for(i = 0; i < as_ServiceName.Length; ++i)
			{
				// Empty names are skipped.
				if(as_ServiceName[i].Length == 0)
				{
					osct[i] = null;
					continue;
				}
				try
				{
					string sServer = as_ServiceName[i];
					string sGuardian = GetGuardianName(sServer);
					oscg = null;
					//------
					if(sGuardian.Length > 0)
					{
						try
						{
							oscg = new ServiceController(sGuardian);
						}
						catch (Exception)
						{
							oscg = null;
						}
					}
					//------
					osct[i] = new ServiceController(sServer);
			
					// A running server is stopped after its guardian; the guardian is queued so it
					// can be started again before the servers.
					if(!osct[i].Status.Equals(ServiceControllerStatus.Stopped) )
					{
						//------
						try
						{
							if(oscg != null && !oscg.Status.Equals(ServiceControllerStatus.Stopped))
							{
								loscg_ForStart.Add(oscg);
								oscg.Stop();
								oscg.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 3));
							}
						}
						catch (Exception)
						{
							oscg = null;
						}
						//------
						osct[i].Stop();
						try
						{
							osct[i].WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 3));
						}
						catch (System.ServiceProcess.TimeoutException)
						{
							// After a three-second timeout the stop waits with no limit.
							osct[i].WaitForStatus(ServiceControllerStatus.Stopped);
						}
					}
					else if(as_ServiceName[i] != "FBScannerService")
					{
						// A server that was already stopped stays stopped, but the scanner service
						// is kept so it is started below.
						osct[i].Dispose();
						osct[i] = null;
					}
					//======================
				}
				catch (Exception)
				{
					// Any failure while opening or stopping a service, other than a slow stop, drops
					// it, so the final loop will not try to start it.
					osct[i].Dispose();
					osct[i] = null;
				}
			}
			//==============
			foreach(ServiceController sc in loscg_ForStart)
			{
				try
				{
					// Guardians come back up before the servers they were stopped with.
					sc.Start();
					sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 3));
					sc.Dispose();
				}
				catch (Exception)
				{
				}
			}
			//==============
			foreach(ServiceController sc in osct)
			{
				if(sc == null) continue;
				try
				{
					// Each kept controller is started only if not already running, then disposed.
					if(!sc.Status.Equals(ServiceControllerStatus.Running) )
					{
						sc.Start();
						sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 3));
					}
					sc.Dispose();
				}
				catch (Exception)
				{
				}
			}
		}
		//============
		public static void RestoreOldStartup()
		{
			string oldPathName = "";
			string oldPathNameMy = "";
			string regkey = "";
			string regname = "";
			string oldService = "";
			// Restore needs the saved original line, its key and value name, and a readable
			// current value; any missing piece ends it without change.
			if(!MyRegistry.ReadRegKeyLM_String(sInstallerRegKeyMy, "Old_Startup_PathName", ref oldPathNameMy))
				return;
			if(!MyRegistry.ReadRegKeyLM_String(sInstallerRegKeyMy, "Old_Startup_RegKey", ref regkey))
				return;
			if(!MyRegistry.ReadRegKeyLM_String(sInstallerRegKeyMy, "Old_Startup_RegName", ref regname))
				return;
			if(!MyRegistry.ReadRegKeyLM_String(regkey, regname, ref oldPathName))
				return;
			if(!MyRegistry.ReadRegKeyLM_String(sInstallerRegKeyMy, "Old_Startup_ServiceName", ref oldService))
				oldService = "";
			// Puts the original line back and records the replaced line and the time, which
			// CheckReinstall reads to undo this restore.
			MyRegistry.WriteRegKeyLM_String(regkey, regname, oldPathNameMy);
			MyRegistry.WriteRegKeyLM_String(sInstallerRegKeyMy, "New_Startup_PathName", oldPathName);
			MyRegistry.WriteRegKeyLM_String(sInstallerRegKeyMy, "Uninstall_Time", DateTime.Now.ToString());
			if(oldService.Length > 0)
				RestartServices(new string[]{oldService});
		}
		//============
		public static bool CheckReinstall()
		{
			string regkey = "", regname = "";
			string regPathName="", oldPathName="", oldPathNameMy="";
			string lastUninstallTime = "";
			string oldService = "";
			if(!MyRegistry.ReadRegKeyLM_String(sInstallerRegKeyMy, "Uninstall_Time", ref lastUninstallTime))
				return false; //no previous uninstall
			// The time was written with DateTime.ToString and is parsed back with the current
			// culture.
			DateTime lastDate = Convert.ToDateTime(lastUninstallTime);
			//----------
			DateTime nowDate = DateTime.Now;
			// Ticks are 100 ns, so dividing by 10,000,000 gives seconds; an uninstall 240 seconds
			// ago passes, one 301 seconds ago does not.
			if((nowDate - lastDate).Ticks / 10000000 > 300) //300 second interval
				return false; //previous uninstall was long ago
			//reinstall
			//restore old Path from key data
			//----------		
			if(!MyRegistry.ReadRegKeyLM_String(sInstallerRegKeyMy, "Old_Startup_RegKey", ref regkey))
				return false;
			if(!MyRegistry.ReadRegKeyLM_String(sInstallerRegKeyMy, "Old_Startup_RegName", ref regname))
				return false;
			if(!MyRegistry.ReadRegKeyLM_String(sInstallerRegKeyMy, "Old_Startup_PathName", ref oldPathName))
				return false;

			if(!MyRegistry.ReadRegKeyLM_String(sInstallerRegKeyMy, "New_Startup_PathName", ref oldPathNameMy))
				return false;

			if(!MyRegistry.ReadRegKeyLM_String(regkey, regname, ref regPathName))
				return false;
			// The line is reapplied only if the registry still holds the original line restored at
			// uninstall.
			if(regPathName != oldPathName)
				return false;
			//restore old service
			if(!MyRegistry.ReadRegKeyLM_String(sInstallerRegKeyMy, "Old_Startup_ServiceName", ref oldService))
				oldService = "";
			// Writes back the line that was in place before the uninstall, then restarts the saved
			// service and the scanner service.
			MyRegistry.WriteRegKeyLM_String(regkey, regname, oldPathNameMy);
			if(oldService.Length > 0)
				RestartServices(new string[]{oldService, "FBScannerService"});
			else
				RestartServices(new string[]{"FBScannerService"});
			return true;
		}
	}
}
