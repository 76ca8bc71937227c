/*
 * Each public LM or User method only chooses the root key and hands the call to a private helper
 * that takes the root. Key paths lose their trailing backslashes before use. Reads go through
 * Read, which yields the raw value. ReadString and ReadInt32 convert that value and leave the ref
 * argument unchanged whenever they answer false. Writes create the key if it is missing. Every
 * failure goes through Error, which logs to the error log.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FBScannerPublic
{
	/// <summary>
	/// Reads and writes values under HKEY_LOCAL_MACHINE (LM) and HKEY_CURRENT_USER (User). Each call
	/// answers false for a missing key or value, or on any error, and never throws; with
	/// bShowErrorInMeassgeBox set, an error is also shown to the user.
	/// </summary>
	public static class MyRegistry
	{
		/// <summary>
		/// Off by default, so an error only reaches the error log.
		/// </summary>
		public static bool bShowErrorInMeassgeBox = false;

		/// <summary>
		/// For example, "SOFTWARE\\App\\" becomes "SOFTWARE\\App". Every caller runs this inside
		/// its try block, so a null key is logged and answered as false.
		/// </summary>
		private static string Path(string s_Key) { return s_Key.TrimEnd('\\'); }

		private static void Error(Exception o_Ex_)
		{
			MyError.ErrorLog("Exception: " + o_Ex_);
			if (bShowErrorInMeassgeBox)
			{
				// A failure to show the message box is swallowed, so Error itself never throws out
				// of a caller's catch block.
				try { MessageBox.Show(o_Ex_.Message); } catch (Exception) { }
			}
		}

		/// <summary>
		/// With b_Create true, a missing key is created, which needs write access. With false, the
		/// call only tests whether the key exists. Either way the handle is disposed at once.
		/// </summary>
		private static bool CheckSubKey(RegistryKey o_Root, string s_Key, bool b_Create)
		{
			try
			{
				using (RegistryKey o_ = b_Create ? o_Root.CreateSubKey(Path(s_Key)) : o_Root.OpenSubKey(Path(s_Key)))
					return o_ != null;
			}
			catch (Exception o_Ex_) { Error(o_Ex_); }
			return false;
		}

		/// <summary>
		/// GetValue yields null for a missing value name, so a missing key and a missing value both
		/// answer false. So does an exception, with o_Value left null.
		/// </summary>
		private static bool Read(RegistryKey o_Root, string s_Key, string s_Name, out object o_Value)
		{
			o_Value = null;
			try
			{
				using (RegistryKey o_ = o_Root.OpenSubKey(Path(s_Key)))
				{
					if (o_ != null)
						o_Value = o_.GetValue(s_Name);
				}
			}
			catch (Exception o_Ex_) { Error(o_Ex_); }
			return o_Value != null;
		}

		/// <summary>
		/// Answers true only when CreateSubKey and SetValue both finish without an exception. The
		/// value is stored with the given kind, for example DWord for WriteRegKeyUser_Int32.
		/// </summary>
		private static bool Write(RegistryKey o_Root, string s_Key, string s_Name, object o_Value, RegistryValueKind e_Kind)
		{
			try
			{
				using (RegistryKey o_ = o_Root.CreateSubKey(Path(s_Key)))
					o_.SetValue(s_Name, o_Value, e_Kind);
				return true;
			}
			catch (Exception o_Ex_) { Error(o_Ex_); }
			return false;
		}

		/// <summary>
		/// Any stored kind is turned into text with ToString, so a DWORD 5 reads as "5". Callers
		/// preset s_Value as the default for a missing value.
		/// </summary>
		private static bool ReadString(RegistryKey o_Root, string s_Key, string s_Name, ref string s_Value)
		{
			object o_;
			if (!Read(o_Root, s_Key, s_Name, out o_)) return false;
			s_Value = o_.ToString();
			return true;
		}

		/// <summary>
		/// A string value "42" converts to 42. A value "abc" throws FormatException inside Convert,
		/// which is logged and answered as false with i_Value unchanged. A QWORD above
		/// Int32.MaxValue fails the same way with OverflowException.
		/// </summary>
		private static bool ReadInt32(RegistryKey o_Root, string s_Key, string s_Name, ref int i_Value)
		{
			object o_;
			if (!Read(o_Root, s_Key, s_Name, out o_)) return false;
			try { i_Value = Convert.ToInt32(o_); return true; }
			catch (Exception o_Ex_) { Error(o_Ex_); }
			return false;
		}

		public static bool RegKeyLM_CheckSubKey(string s_Key, bool b_Create) { return CheckSubKey(Registry.LocalMachine, s_Key, b_Create); }

		/// <summary>
		/// Answers an empty array, never null, for a missing key or on error. Callers can loop over
		/// the result without a check.
		/// </summary>
		public static string[] RegKeyLM_GetSubKeys(string s_Key)
		{
			try
			{
				using (RegistryKey o_ = Registry.LocalMachine.OpenSubKey(Path(s_Key)))
				{
					if (o_ != null)
						return o_.GetSubKeyNames();
				}
			}
			catch (Exception o_Ex_) { Error(o_Ex_); }
			return new string[0];
		}

		public static bool ReadRegKeyLM_String(string s_Key, string s_Name, ref string s_Value) { return ReadString(Registry.LocalMachine, s_Key, s_Name, ref s_Value); }
		public static bool ReadRegKeyLM_Int32(string s_Key, string s_Name, ref int i_Value) { return ReadInt32(Registry.LocalMachine, s_Key, s_Name, ref i_Value); }
		public static bool WriteRegKeyLM_String(string s_Key, string s_Name, string s_Value) { return Write(Registry.LocalMachine, s_Key, s_Name, s_Value, RegistryValueKind.String); }

		public static bool RegKeyUser_CheckSubKey(string s_Key, bool b_Create) { return CheckSubKey(Registry.CurrentUser, s_Key, b_Create); }
		public static bool ReadRegKeyUser_String(string s_Key, string s_Name, ref string s_Value) { return ReadString(Registry.CurrentUser, s_Key, s_Name, ref s_Value); }
		public static bool ReadRegKeyUser_Int32(string s_Key, string s_Name, ref int i_Value) { return ReadInt32(Registry.CurrentUser, s_Key, s_Name, ref i_Value); }
		public static bool WriteRegKeyUser_String(string s_Key, string s_Name, string s_Value) { return Write(Registry.CurrentUser, s_Key, s_Name, s_Value, RegistryValueKind.String); }
		public static bool WriteRegKeyUser_Int32(string s_Key, string s_Name, int i_Value) { return Write(Registry.CurrentUser, s_Key, s_Name, i_Value, RegistryValueKind.DWord); }
	}
}
