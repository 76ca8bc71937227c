using System;
using System.Net;
using System.Runtime.InteropServices;

namespace FBScannerPublic
{
	public static class Constants
	{
		public const int AF_INET = 2;
		public const int DW_SIZE = 4;
		public const int TRUE = 1;
	}

	public enum TCP_TABLE_CLASS
	{
		TCP_TABLE_OWNER_PID_LISTENER = 3,
		TCP_TABLE_OWNER_PID_ALL = 5
	}

	/// <summary>
	/// A row of the owner-PID TCP table: state, local and remote address and port, owning process.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct MIB_EXTCPROW
	{
		public int dwState;
		public int dwLocalAddr;
		public int dwLocalPort;
		public int dwRemoteAddr;
		public int dwRemotePort;
		public int dwProcessId;
	}

	public static class IPHlpAPI32Wrapper
	{
		/// <summary>
		/// Fills ab_Table with the TCP table: a DWORD row count, then MIB_EXTCPROW rows. Answers
		/// 122 with i_Length set to the size needed when the buffer is too small.
		/// </summary>
		[DllImport("iphlpapi.dll", SetLastError = true)]
		public static extern int GetExtendedTcpTable(byte[] ab_Table, out int i_Length, bool b_Sort, int i_IPVersion, TCP_TABLE_CLASS e_TableClass, int i_Reserved);
	}

	public static class Utils
	{
		/// <summary>
		/// Reads a DWORD address and a DWORD port (network order in its low 16 bits) and moves
		/// i_Ofs past both.
		/// </summary>
		public static IPEndPoint BufferToIPEndPoint(byte[] ab_, ref int i_Ofs, bool b_Remote)
		{
			IPAddress o_Address = new IPAddress(BitConverter.ToUInt32(ab_, i_Ofs));
			int i_Port = (ab_[i_Ofs + 4] << 8) + ab_[i_Ofs + 5];
			i_Ofs += 2 * Constants.DW_SIZE;
			return new IPEndPoint(o_Address, i_Port);
		}

		public static int BufferToInt(byte[] ab_, ref int i_Ofs)
		{
			int i = BitConverter.ToInt32(ab_, i_Ofs);
			i_Ofs += Constants.DW_SIZE;
			return i;
		}
	}
}

namespace FBScannerPublic
{
	public static class NetBiosHelper
	{
		/// <summary>
		/// The NetBIOS-style name of a machine: the first label of its DNS host name, upper case.
		/// </summary>
		public static string GetMachineNetBiosDomain(string s_Server)
		{
			string s_ = System.Net.Dns.GetHostEntry(s_Server).HostName;
			int i = s_.IndexOf('.');
			return (i > 0 ? s_.Substring(0, i) : s_).ToUpperInvariant();
		}
	}
}
