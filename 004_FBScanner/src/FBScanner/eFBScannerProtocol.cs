namespace FBScanner
{
	/// <summary>
	/// Monitor command codes: the first Int32 of each request a monitor sends, and the codes the
	/// viewer sends under its own names (FBScannerData.SPECIAL_OPERATION, CONNECTION_COMMANDS,
	/// priority classes), so both sides must keep the same numbers. Admin-only commands take codes
	/// that ViewerClientObj.CheckAccess refuses to a read-only monitor, the others codes it allows.
	/// </summary>
	public enum eFBScannerProtocol
	{
		VIEW_FULLINFO = 16,
		SendUpdate = 4131,
		SendUpdateAfter = 4132,
		Disconnect_OnID = 4133,
		Disconnect_OnPID = 4134,
		SetLogType = 4135,
		KillProcess_OnPID = 4136,
		ServerStyle_Enable = 4137,
		Priority_OnPID_High = 4144,
		Priority_OnPID_AboveNormal = 4145,
		Priority_OnPID_Normal = 4146,
		Priority_OnPID_BelowNormal = 4147,
		LatestQuery_Get_Begin = 4148,
		LatestQuery_Get_Tail = 4149,
		LockedDependencies_Show = 4150,
		KillProcess_OnID = 4151,
		Ping = 4152,
		PingOID = 4153,
		Access = 4160,
		Profiler_Disable_OID = 4163,
		Profiler_Enable_OID = 4164,
		Profiler_GetResult = 4165,
		LockedDependencies_GetSnapshot = 4166,
		Priority_OnPID_Low = 4167,
		ServerStyle_Disable = 4168,
		SetServerCFG_ClientFlagsDefault = 4169,
		SetServerCFG_PerformanceRefreshTime = 4176,
		Subnets_Get_Begin = 4177,
		Subnets_Get_Tail = 4178,
		Subnets_Set = 4179,
		Subnets_Del = 4180,
		Profiler_ClearData = 4184,
		AdditionalMonitoredFiles = 4185,
		AutoPriority_Get_Begin = 4192,
		AutoPriority_Get_Tail = 4195,
		Restrictions_Get_Begin = 4196,
		Restrictions_Get_Tail = 4201,
		QueryReplacements_Get_Begin = 4208,
		QueryReplacements_Get_Tail = 4211,
		QueryReplacementSettings_Get_Begin = 4212,
		QueryReplacementSettings_Get_Tail = 4213,
		LogSettings_Get_Begin = 4214,
		LogSettings_Get_Tail = 4215,
		AutoPriority_Set = 256,
		AutoPriority_Del = 257,
		Restrictions_Set = 4224,
		Restrictions_Del = 4225,
		QueryReplacements_Set = 4226,
		QueryReplacements_Del = 4227,
		QueryReplacementSettings_Set = 4228,
		LogSettings_Set = 4229,
		LogSettings_Del = 4230,
		LogSettings_CreateDB = 4231,
		LogSettings_TestConnection = 4232,
		SendUpdate_Delete = 4240,
		StartOfStream = 0x46425331,
		StartOfStreamPlus = 0x46425332
	}

	/// <summary>
	/// A monitor's access level, as ViewerInstant sends it after the password check: admin password
	/// 21, read-only password 22, wrong password 20 (YaServerCFG.CheckPasswordHash).
	/// </summary>
	public enum eViewerAccessType
	{
		None = 19,
		Restricted = 20,
		SuperVisor = 21,
		Full = 22
	}
}
