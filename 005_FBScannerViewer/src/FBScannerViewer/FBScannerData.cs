namespace FBScannerViewer
{
	/// <summary>
	/// The viewer's names for the monitor commands and object types. The command numbers are the
	/// server's (FBScanner.eFBScannerProtocol); ViewerClientObj.CheckAccess knows each of them.
	/// </summary>
	public static class FBScannerData
	{
		public enum SPECIAL_OPERATION
		{
			EMPLOYEE_SHUTDOWN_AND_REMOVE_ = 4133,		// Disconnect_OnID
			SHUTDOWN_3 = 4137,							// ServerStyle_Enable: sets the style bits given
			EMPLOYEE_GET_QUERY = 4148,					// LatestQuery_Get_Begin
			EMPLOYEE_GET_QUERY_CLOSE = 4149,			// LatestQuery_Get_Tail
			EMPLOYEE_GET_TRANSACTION_DELENCIES = 4150,	// LockedDependencies_Show
			OPERATION_KILL_PROCESS = 4151,				// KillProcess_OnID
			GET_PING_FROM_ALL_SERVER = 4152,			// Ping
			GET_PING_FROM_SERVER = 4153,				// PingOID
			SHUTDOWN_CANCEL_3 = 4168					// ServerStyle_Disable: clears the style bits given
		}

		/// <summary>Priority commands; the process id goes as the command's id.</summary>
		public enum INSTANCE_PRIORITY_CLASS
		{
			HIGH_PRIORITY_CLASS = 4144,
			ABOVE_NORMAL_PRIORITY_CLASS = 4145,
			NORMAL_PRIORITY_CLASS = 4146,
			BELOW_NORMAL_PRIORITY_CLASS = 4147,
			IDLE_PRIORITY_CLASS = 4167
		}

		public enum OBJECT_TYPE { CONNECTION = 1 }

		public enum VIEW_STYLE { VIEW_STYLE_MONITORING = 0, VIEW_STYLE_DEVELOPMENT = 1, VIEW_STYLE_DEVELOPMENT_FULL = 2 }
	}

	/// <summary>Object types of the grid's rows.</summary>
	public enum YATransactionObjectType { OT_Connection = 1, OT_Transaction = 2, OT_Statement = 3, OT_MainTreeNode = 8, OT_IP = 14 }

	/// <summary>An object type no record carries.</summary>
	public enum EnumObjType { OT_APPLICATION = 20 }

	public enum YASessionDataType { SDT_PASSWORD = 4160 }
}

namespace FBScannerPublic.Connection
{
	/// <summary>Commands whose access the window checks before enabling its items.</summary>
	public enum CONNECTION_COMMANDS
	{
		CMD_DISCONNECT = 4133,
		CMD_ALLOW = 4137,					// ServerStyle_Enable
		CMD_LATEST_QUERY = 4148,
		CMD_LOCKED_DEPENDENCIES = 4150,
		CMD_KILL_ATTACHMENT = 4151,
		CMD_PING_ALL = 4152,
		CMD_PING = 4153,
		CMD_PLAN_INFORMATION_OFF = 4163,	// Profiler_Disable_OID: clears client flags
		CMD_PLAN_INFORMATION_ON = 4164,		// Profiler_Enable_OID: sets client flags
		CMD_PROFILE = 4165,					// Profiler_GetResult
		CMD_CLOSE = 4168,					// ServerStyle_Disable
		CMD_PROFILE_CLEAR = 4184
	}
}

namespace FBScannerPublic
{
	public static class ProcessInformations
	{
		/// <summary>The priority commands (FBScannerData.INSTANCE_PRIORITY_CLASS) as numbers.</summary>
		public static class PRIORITY_CLASS
		{
			public const int HIGH_PRIORITY_CLASS = 4144;
			public const int ABOVE_NORMAL_PRIORITY_CLASS = 4145;
			public const int NORMAL_PRIORITY_CLASS = 4146;
			public const int BELOW_NORMAL_PRIORITY_CLASS = 4147;
			public const int IDLE_PRIORITY_CLASS = 4167;
		}
	}
}

namespace FBScannerConnections
{
	public static class CommGlobals
	{
		/// <summary>Bits of the server style a snapshot carries.</summary>
		public enum SERVER_STYLE
		{
			SS_LOCKED_DEPENDENCIES = 8,		// the server parses statements (PARSER_ENABLE)
			SS_PROFILER_ENABLED = 64		// the profiler collects data
		}

		public const long ALLOW_PROFILER = 64;
	}
}
