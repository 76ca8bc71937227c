/*
 * Holds an ordered list of subnet entries that give an IP address a name, and reads and writes
 * them as plain text lines. A lookup returns the name of the first entry whose MatchIP succeeds,
 * or an empty string. LoadFromFile() clears the list and appends the contents of two files in
 * turn. SaveToFile() writes every entry, including those read from the second file, to the first
 * file only.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FBScannerPublic
{
	public class SubnetNameList
	{
		private List<SubnetName> m_loSubnetName = new List<SubnetName>();

		public List<SubnetName> loSubnetName
		{
			get { return m_loSubnetName; }
		}

		public string GetSubnetName(byte[] abIP)
		{
			foreach (SubnetName o_Item in m_loSubnetName)
			{
				string s_Name;
				if (o_Item.MatchIP(abIP, out s_Name))
				{
					return s_Name;
				}
			}

			return "";
		}

		public void SaveToFile()
		{
			SaveToFile("fbscanner.subnets");
		}

		public void LoadFromFile()
		{
			m_loSubnetName.Clear();
			LoadFromFile("fbscanner.subnets");
			LoadFromFile("csmon.subnets");
		}

		private void LoadFromFile_Line(String s_CFGLine)
		{
			m_loSubnetName.Add(new SubnetName(s_CFGLine));
		}

		public void LoadFromFile(String s_FileName)
		{
			FileStream o_FS = null;
			StreamReader o_Reader = null;

			try
			{
				// A missing file is silently ignored; other errors are logged, and any entries
				// added before the failure are kept.
				o_FS = new FileStream(s_FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				o_Reader = new StreamReader(o_FS);

				String s_Text = o_Reader.ReadToEnd();

				String s_Delim = "\r\n";
				char[] ac_Delim = s_Delim.ToCharArray();

				// Splitting on '\r' and '\n' separately turns each CRLF into an extra empty
				// string, which is skipped below, so both line endings load the same.
				String[] os_Lines = s_Text.Split(ac_Delim);

				foreach (String s_Line in os_Lines)
				{
					if (s_Line.Length > 0)
					{
						LoadFromFile_Line(s_Line);
					}
				}

				o_Reader.Close();
				o_FS.Close();
				o_Reader = null;
				o_FS = null;
			}
			catch (FileNotFoundException )
			{
			}
			catch (IOException o_ex1)
			{
				MyError.ErrorLog("IOException: " + o_ex1);
			}
			catch (Exception o_ex2)
			{
				MyError.ErrorLog("Exception: " + o_ex2);
			}
			finally
			{
				if (o_Reader != null)
				{
					o_Reader.Close();
				}
			}
		}

		/// <summary>
		/// Appends a space before padding to 40, so mask and name stay separated even for long
		/// masks: a 10-character mask becomes 40 characters and a 45-character one becomes 46.
		/// </summary>
		public static String Save_ParamName_Grow(String s_Param)
		{
			return (s_Param + " ").PadRight(40, ' ');
		}

		public void SaveToFile(String s_FileName)
		{
			FileStream o_FS = null;
			StreamWriter o_Writer = null;

			try
			{
				// FileMode.Create replaces any existing file.
				o_FS = new FileStream(s_FileName, FileMode.Create, FileAccess.Write, FileShare.Read);
				o_Writer = new StreamWriter(o_FS);

				foreach (SubnetName o_Item in m_loSubnetName)
				{
					o_Writer.WriteLine(
						Save_ParamName_Grow(o_Item.sMask) +
						o_Item.sName);
				}
			}
			catch (IOException o_ex1)
			{
				MyError.ErrorLog("IOException: " + o_ex1);
			}
			catch (Exception o_ex2)
			{
				MyError.ErrorLog("Exception: " + o_ex2);
			}
			finally
			{
				if (o_Writer != null)
				{
					o_Writer.Close();
				}
			}
		}

		public String TraceInfo()
		{
			string s_Res = "";

			s_Res += "m_loSubnetName = " + m_loSubnetName.Count;
			return s_Res;
		}
	}
}
