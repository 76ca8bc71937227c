using System;
using System.IO;

namespace FBScannerPublic
{
	/// <summary>
	/// Reads a key/value file as MyHelper.SaveCFG_ParamName_Grow writes it: the key, blanks up to
	/// the value column, then the value. Lines starting with ### are comments. Each other line
	/// goes to LoadCFG_Line, which subclasses override for their keys.
	/// </summary>
	public class YaCFGLoader
	{
		private string m_sFileNameCFG;

		public YaCFGLoader(string s_FileNameCFG)
		{
			m_sFileNameCFG = s_FileNameCFG;
		}

		public string sFileNameCFG { get { return m_sFileNameCFG; } set { m_sFileNameCFG = value; } }

		public bool bFileExists { get { return File.Exists(m_sFileNameCFG); } }

		/// <summary>
		/// A missing file is no error: the values keep their defaults.
		/// </summary>
		public virtual void LoadCFG()
		{
			if (!bFileExists)
				return;
			foreach (string s in File.ReadAllLines(m_sFileNameCFG))
			{
				string s_ = s.Trim();
				if (s_.Length == 0 || s_.StartsWith("###"))
					continue;
				LoadCFG_Line(s_);
			}
		}

		public virtual void LoadCFG_Line(string s_)
		{
		}

		/// <summary>
		/// The value is the rest of the line after the key, trimmed; it may itself hold blanks and '='.
		/// </summary>
		protected string LoadCFG_Line_GetValue(string s_)
		{
			int i = s_.IndexOfAny(new char[] { ' ', '\t' });
			return i < 0 ? "" : s_.Substring(i).Trim();
		}

		protected int LoadCFG_Line_GetValue_Int32(string s_)
		{
			int i;
			return int.TryParse(LoadCFG_Line_GetValue(s_), out i) ? i : 0;
		}

		protected long LoadCFG_Line_GetValue_Int64(string s_)
		{
			long i;
			return long.TryParse(LoadCFG_Line_GetValue(s_), out i) ? i : 0;
		}
	}
}
