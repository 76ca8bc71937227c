using System;
using System.IO;
using System.Reflection;

namespace FBScannerPublic
{
	/// <summary>
	/// Appends timestamped lines to log files beside the program (or MyHelper.sCurrentPath when
	/// set). Logging never throws: a line that cannot be written is dropped.
	/// </summary>
	public static class MyError
	{
		private static readonly object m_oLock = new object();

		public static string sAssemblyVersion
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}

		public static void ErrorLog(string s_) { Write("FBScanner_Error.log", s_); }
		public static void Log(string s_) { Write("FBScanner.log", s_); }
		public static void TraceLog(string s_) { Write("FBScanner_Trace.log", s_); }
		public static void EventLog(string s_) { Write("FBScanner_Event.log", s_); }

		private static void Write(string s_File, string s_)
		{
			try
			{
				string s_Dir = MyHelper.sCurrentPath;
				if (string.IsNullOrEmpty(s_Dir))
					s_Dir = AppDomain.CurrentDomain.BaseDirectory;
				lock (m_oLock)
				{
					File.AppendAllText(Path.Combine(s_Dir, s_File), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + s_ + Environment.NewLine);
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
