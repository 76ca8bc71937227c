/*
 * Defines three byte-based enums of Firebird client codes: database parameter block tags, SQL info
 * request items, and BLR data-type and message codes. Each member's value is the byte itself, so a
 * member can be cast to byte and written straight into a buffer. None carries a Flags attribute,
 * and two of the enums hold members that share a value.
 */
namespace FBScannerPublic
{
	public enum ISC_DPB : byte
	{
		/// <summary>
		/// isc_dpb_version1 and isc_dpb_cdd_pathname share the value 1, so they compare equal, and
		/// converting 1 back to a name may yield either one.
		/// </summary>
		isc_dpb_version1 = 1,
		isc_dpb_cdd_pathname = 1
		, isc_dpb_allocation = 2
		, isc_dpb_journal = 3
		, isc_dpb_page_size = 4
		, isc_dpb_num_buffers = 5
		, isc_dpb_buffer_length = 6
		, isc_dpb_debug = 7
		, isc_dpb_garbage_collect = 8
		, isc_dpb_verify = 9
		, isc_dpb_sweep = 10
		, isc_dpb_enable_journal = 11
		, isc_dpb_disable_journal = 12
		, isc_dpb_dbkey_scope = 13
		, isc_dpb_number_of_users = 14
		, isc_dpb_trace = 15
		, isc_dpb_no_garbage_collect = 16
		, isc_dpb_damaged = 17
		, isc_dpb_license = 18
		, isc_dpb_sys_user_name = 19
		, isc_dpb_encrypt_key = 20
		, isc_dpb_activate_shadow = 21
		, isc_dpb_sweep_interval = 22
		, isc_dpb_delete_shadow = 23
		, isc_dpb_force_write = 24
		, isc_dpb_begin_log = 25
		, isc_dpb_quit_log = 26
		, isc_dpb_no_reserve = 27
		, isc_dpb_user_name = 28
		, isc_dpb_password = 29
		, isc_dpb_password_enc = 30
		, isc_dpb_sys_user_name_enc = 31
		, isc_dpb_interp = 32
		, isc_dpb_online_dump = 33
		, isc_dpb_old_file_size = 34
		, isc_dpb_old_num_files = 35
		, isc_dpb_old_file = 36
		, isc_dpb_old_start_page = 37
		, isc_dpb_old_start_seqno = 38
		, isc_dpb_old_start_file = 39
		, isc_dpb_drop_walfile = 40
		, isc_dpb_old_dump_id = 41
		, isc_dpb_wal_backup_dir = 42
		, isc_dpb_wal_chkptlen = 43
		, isc_dpb_wal_numbufs = 44
		, isc_dpb_wal_bufsize = 45
		, isc_dpb_wal_grp_cmt_wait = 46
		, isc_dpb_lc_messages = 47
		, isc_dpb_lc_ctype = 48
		, isc_dpb_cache_manager = 49
		, isc_dpb_shutdown = 50
		, isc_dpb_online = 51
		, isc_dpb_shutdown_delay = 52
		, isc_dpb_reserved = 53
		, isc_dpb_overwrite = 54
		, isc_dpb_sec_attach = 55
		, isc_dpb_disable_wal = 56
		, isc_dpb_connect_timeout = 57
		, isc_dpb_dummy_packet_interval = 58
		, isc_dpb_gbak_attach = 59
		, isc_dpb_sql_role_name = 60
		, isc_dpb_set_page_buffers = 61
		, isc_dpb_working_directory = 62
		, isc_dpb_sql_dialect = 63
		, isc_dpb_set_db_readonly = 64
		, isc_dpb_set_db_sql_dialect = 65
		, isc_dpb_gfix_attach = 66
		, isc_dpb_gstat_attach = 67
		, isc_dpb_set_db_charset = 68
		, isc_dpb_gsec_attach = 69
		, isc_dpb_address_path = 70
		, isc_dpb_process_id = 71
		, isc_dpb_no_db_triggers = 72
		, isc_dpb_trusted_auth = 73
		, isc_dpb_process_name = 74
		, isc_dpb__LAST = 75
	}

	/// <summary>
	/// Members are not declared in value order: the general items 1 to 3, 126 and 127 come first,
	/// then the SQL-specific items 4 through 26.
	/// </summary>
	public enum ISC_INFO_SQL : byte
	{
		isc_info_end = 1,
		isc_info_truncated = 2,
		isc_info_error = 3,
		isc_info_length = 126,
		isc_info_flag_end = 127,

		/// <summary>
		/// isc_info_sql__last at 26 sits one past the highest real item, 25, so it can serve as an
		/// exclusive upper bound for range checks.
		/// </summary>
		isc_info_sql_select = 4,
		isc_info_sql_bind = 5,
		isc_info_sql_num_variables = 6,
		isc_info_sql_describe_vars = 7,
		isc_info_sql_describe_end = 8,
		isc_info_sql_sqlda_seq = 9,
		isc_info_sql_message_seq = 10,
		isc_info_sql_type = 11,
		isc_info_sql_sub_type = 12,
		isc_info_sql_scale = 13,
		isc_info_sql_length = 14,
		isc_info_sql_null_ind = 15,
		isc_info_sql_field = 16,
		isc_info_sql_relation = 17,
		isc_info_sql_owner = 18,
		isc_info_sql_alias = 19,
		isc_info_sql_sqlda_start = 20,
		isc_info_sql_stmt_type = 21,
		isc_info_sql_get_plan = 22,
		isc_info_sql_records = 23,
		isc_info_sql_batch_fetch = 24,
		isc_info_sql_relation_alias = 25,
		isc_info_sql__last = 26
	}
	/// <summary>
	/// Also not in value order, and blr_version4 shares 4 with blr_message, so a switch over this
	/// enum cannot have separate case labels for both.
	/// </summary>
	public enum BLR_CODE : byte
	{
		blr_text = 14,
		blr_text2 = 15,
		blr_short = 7,
		blr_long = 8,
		blr_quad = 9,
		blr_float = 10,
		blr_double = 27,
		blr_d_float = 11,
		blr_timestamp = 35,
		blr_varying = 37,
		blr_varying2 = 38,
		blr_cstring = 40,
		blr_cstring2 = 41,
		blr_blob_id = 45,
		blr_sql_date = 12,
		blr_sql_time = 13,
		blr_int64 = 16,
		/// <summary>
		/// A single member stands for 17, so code reading this byte gets one enum value whichever
		/// of the two meanings joined in the name applies.
		/// </summary>
		blr_blob2__or__IB_BOOLEAN = 17,
		blr_domain_name = 18,
		blr_domain_name2 = 19,
		blr_not_nullable = 20,
		blr_version4 = 4,
		blr_message = 4,
		blr_version5 = 5,
		blr_eoc = 76,
		/// <summary>
		/// blr_end is 255, the largest value a byte-based enum can hold.
		/// </summary>
		blr_end = 255,
		blr_begin = 2
	} 
}
