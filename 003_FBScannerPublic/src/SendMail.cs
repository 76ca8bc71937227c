/*
 * Static helpers that snapshot text into the system temp folder: MakeFileTemp writes a string, and
 * CopyFileTemp copies a file's lines through LocalFile_Read, which drops lines starting with any
 * excluded prefix and keeps only the last i_MaxLineCount. Both return the temp path, or an empty
 * string when there was nothing to write, and log I/O failures instead of throwing; DeleteFile and
 * ConvertToString are the matching cleanup and join helpers.
 */
namespace FBScannerPublic
{
	public class SendMail
	{
		static System.Threading.Mutex m_mutex = new System.Threading.Mutex();

		/// <summary>
		/// Overwrites any existing file of that name; the path is returned even if the write then
		/// fails.
		/// </summary>
		private static string MakeFileTemp(string s_TempName, string s_Data)
		{
			string sFileName = "";
			if (s_Data.Length > 0)
			{
				System.IO.FileStream fs_ = null;
				sFileName = GetTempPath() + s_TempName;
				System.IO.StreamWriter fsw = null;
				try
				{
					fs_ = new System.IO.FileStream(sFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
					fsw = new System.IO.StreamWriter(fs_);
					fsw.Write(s_Data);
				}
				catch (System.IO.IOException ee)
				{
					MyError.ErrorLog("IOException: " + ee);
				}
				catch (System.Exception ee)
				{
					MyError.ErrorLog("Exception: " + ee);
				}
				finally
				{
					if (fsw != null) fsw.Close();
				}
			}
			return sFileName;
		}
		/// <summary>
		/// A missing file yields an empty list; other errors are logged and return the lines read
		/// so far.
		/// </summary>
		private static System.Collections.Generic.List<string> LocalFile_Read(string s_Source, string[] as_ExceptLines, int i_MaxLineCount)
		{
			System.IO.FileStream fs_ = null;
			System.IO.StreamReader fsr = null;
			System.Collections.Generic.List<string> ls_ = new System.Collections.Generic.List<string>();
			try
			{
				fs_ = new System.IO.FileStream(s_Source, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
				fsr = new System.IO.StreamReader(fs_);
				string sLine = fsr.ReadLine();
				while (sLine != null)
				{
					bool bExcepted = false;
					if (null != as_ExceptLines)
					{
						foreach (string sExceptLine in as_ExceptLines)
						{
							// IndexOf == 0 is a culture-sensitive prefix test; an empty exclude
							// string matches every line.
							if (sLine.IndexOf(sExceptLine) == 0)
							{
								bExcepted = true;
								break;
							}
						}
					}
					if (false == bExcepted)
					{
						ls_.Add(sLine);
						// Sliding window: once the list exceeds the limit the oldest line drops,
						// so a limit of 3 over lines a to e leaves c, d, e; 0 or less keeps all.
						if (i_MaxLineCount > 0 && ls_.Count > i_MaxLineCount)
							ls_.RemoveAt(0);
					}
					sLine = fsr.ReadLine();
				}
				fsr.Close();
				fs_.Close();
			}
			catch (System.IO.FileNotFoundException)
			{
				ls_.Clear();
				// nothing
			}
			catch (System.IO.IOException ee)
			{
				MyError.ErrorLog("IOException: " + ee);
			}
			catch (System.Exception ee)
			{
				MyError.ErrorLog("Exception: " + ee);
			}
			finally
			{
				if (fsr != null) fsr.Close();
			}
			return ls_;
		}

		private static string CopyFileTemp(string s_Source, string s_TempName, int i_MaxLineCount)
		{
			return CopyFileTemp(s_Source, s_TempName, null, i_MaxLineCount);
		}
		private static string CopyFileTemp(string s_Source, string s_TempName, string[] as_ExceptLines, int i_MaxLineCount)
		{
			string sFileName = "";
			var ls_ = LocalFile_Read(s_Source, as_ExceptLines, i_MaxLineCount);
			if (ls_.Count > 0)
			{
				System.IO.FileStream fs_ = null;
				sFileName = GetTempPath() + s_TempName;
				System.IO.StreamWriter fsw = null;
				try
				{
					fs_ = new System.IO.FileStream(sFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
					fsw = new System.IO.StreamWriter(fs_);
					foreach (string sLine in ls_)
					{
						fsw.WriteLine(sLine);
					}
				}
				catch (System.IO.IOException ee)
				{
					MyError.ErrorLog("IOException: " + ee);
				}
				catch (System.Exception ee)
				{
					MyError.ErrorLog("Exception: " + ee);
				}
				finally
				{
					if (fsw != null) fsw.Close();
				}
			}
			return sFileName;
		}

		private static void DeleteFile(string s_FilePath)
		{
			if (s_FilePath != null && s_FilePath.Length > 0)
				try
				{
					System.IO.File.Delete(s_FilePath);
				}
				catch
				{
					// nothing
				}
		}

		/// <summary>
		/// Joins with CRLF and no trailing separator; an empty list gives an empty string.
		/// </summary>
		private static string ConvertToString(System.Collections.Generic.List<string> ls_)
		{
			string sReturn = "";
			bool bFirst = true;
			foreach (string s in ls_)
			{
				if (false == bFirst)
					sReturn += "\r\n" + s;
				else
				{
					sReturn = s;
					bFirst = false;
				}
			}
			return sReturn;
		}

		private static string GetTempPath()
		{
			return System.IO.Path.GetTempPath();
		}
	} // class SendMail
} // namespace FBScannerPublic
