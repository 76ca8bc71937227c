/*
 * Computes CRC-32 checksums from a 256-entry lookup table that is built once, when the class is
 * initialized, and defines the tag values of a Firebird status vector, where success and the end
 * tag share the value 0.
 */
namespace FBScannerPublic
{
	/// <summary>
	/// Standard CRC-32 (reflected polynomial 0xEDB88320, initial and final value 0xFFFFFFFF).
	/// </summary>
	public static class CRC32
	{
		private static readonly uint[] m_auiTable = MakeTable();

		private static uint[] MakeTable()
		{
			uint[] aui = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				aui[i] = c;
			}
			return aui;
		}

		public static uint CalculateCRC32(byte[] ab_)
		{
			uint c = 0xFFFFFFFF;
			foreach (byte b in ab_)
				c = m_auiTable[(c ^ b) & 0xFF] ^ (c >> 8);
			return c ^ 0xFFFFFFFF;
		}
	}

	/// <summary>
	/// Argument tags of a Firebird status vector.
	/// </summary>
	public enum ISC_STATUS
	{
		FB_SUCCESS = 0,
		isc_arg_end = 0,
		isc_arg_gds = 1,
		isc_arg_string = 2,
		isc_arg_cstring = 3,
		isc_arg_number = 4,
		isc_arg_interpreted = 5,
		isc_arg_vms = 6,
		isc_arg_unix = 7,
		isc_arg_domain = 8,
		isc_arg_dos = 9,
		isc_arg_mpexl = 10,
		isc_arg_mpexl_ipc = 11,
		isc_arg_next_mach = 15,
		isc_arg_netware = 16,
		isc_arg_win32 = 17,
		isc_arg_warning = 18,
		isc_arg_sql_state = 19
	}
}
