using System;
using System.Runtime.InteropServices;
using System.Net;
using System.ServiceProcess;
using System.Management;


#pragma warning disable 1591
namespace FBScannerPublic
{
    #region IP Helper

    public struct MIB_TCPTABLE_OWNER_MODULE
    {
        public uint dwNumEntries;
        /// <summary>
        /// SizeConst = 1 only gives the array a declared one-element shape; the real row count is
        /// dwNumEntries, so rows past the first must be read from memory at successive row offsets,
        /// not from this field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public MIB_TCPROW_OWNER_MODULE[] table;
    }

    /// <summary>
    /// This row holds IPEndPoint objects and managed arrays, so it cannot be blitted straight from
    /// a native table; the endpoints must be built from the raw row fields when the table is read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MIB_TCPROW_OWNER_MODULE
    {
        /// <summary>
        /// OwningModuleInfo holds this many ulong values, and the marshaller needs the count fixed
        /// at compile time.
        /// </summary>
        public const int TCPIP_OWNING_MODULE_SIZE = 16;

        public uint dwState;
        public IPEndPoint Local;
        public IPEndPoint Remote;
        public uint dwOwningPid;
        /// <summary>
        /// As declared this is a uint, so a timestamp wider than 32 bits would not fit in it
        /// unchanged.
        /// </summary>
        public uint liCreateTimestamp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = TCPIP_OWNING_MODULE_SIZE)]
        public ulong[] OwningModuleInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MIB_TCPROW_OWNER_PID
    {
        /// <summary>
        /// Only the numeric TCP state is compared; State below holds its display text and has to be
        /// kept in step with it when a row is filled.
        /// </summary>
        public int dwState;
        public IPEndPoint Local;
        public IPEndPoint Remote;
        public int dwOwningPid;
        /// <summary>
        /// State and ProcessName are added for display and have no native counterpart, so this
        /// struct is a view model rather than a marshalling layout.
        /// </summary>
        public string State;
        public string ProcessName;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MIB_TCPTABLE_OWNER_PID
    {
        public int dwNumEntries;
        /// <summary>
        /// Same one-element placeholder as in the module table; dwNumEntries gives the real length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public MIB_TCPROW_OWNER_PID[] table;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MIB_TCPROW
    {
        /// <summary>
        /// StrgState is the text for iState and is not filled by the marshaller.
        /// </summary>
        public string StrgState;
        public int iState;

        public IPEndPoint Local;
        public IPEndPoint Remote;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MIB_TCPTABLE
    {
        public int dwNumEntries;
        /// <summary>
        /// Same one-element placeholder; walk dwNumEntries rows.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public MIB_TCPROW[] table;
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct MIB_EXTCPTABLE
    {
        /// <summary>
        /// Same one-element placeholder; walk dwNumEntries rows.
        /// </summary>
        public int dwNumEntries;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public MIB_EXTCPROW[] table;
    }

    #endregion

    /// <summary>
    ///Параметры транзакции
    /// </summary>
    public enum ISC_TPB : byte
    {
        /// <summary>
        /// The version values share numbers with the parameter codes below (isc_tpb_version3 and
        /// isc_tpb_shared are both 3). A byte's meaning therefore depends on where it sits: the
        /// version comes first in the buffer and the parameters follow. Casting a byte to this enum
        /// cannot tell them apart, and ToString may return either name.
        /// </summary>
        isc_tpb_version1 = 1,
        isc_tpb_version3 = 3,

        /// <summary>
        /// Parameter codes begin again at 1, after the version byte.
        /// </summary>
        isc_tpb_consistency = 1,
        isc_tpb_concurrency = 2,
        isc_tpb_shared = 3,
        isc_tpb_protected = 4,
        isc_tpb_exclusive = 5,
        isc_tpb_wait = 6,
        isc_tpb_nowait = 7,
        isc_tpb_read = 8,
        isc_tpb_write = 9,
        isc_tpb_lock_read = 10,
        isc_tpb_lock_write = 11,
        isc_tpb_verb_time = 12,
        isc_tpb_commit_time = 13,
        isc_tpb_ignore_limbo = 14,
        isc_tpb_read_committed = 15,
        isc_tpb_autocommit = 16,
        isc_tpb_rec_version = 17,
        isc_tpb_no_rec_version = 18,
        isc_tpb_restart_requests = 19,
        isc_tpb_no_auto_undo = 20,
        /// <summary>
        /// isc_tpb_lock_timeout carries a value after it in the buffer, so a parser reading one
        /// byte per item has to skip that value.
        /// </summary>
        isc_tpb_lock_timeout = 21,
        /// <summary>
        /// isc_tpb__LAST is one past the highest code and serves as a bound, not as a parameter.
        /// </summary>
        isc_tpb__LAST = 22,
    }

    /// <summary>
    /// Архитектура
    /// </summary>
    public enum P_ARCH : ulong
    {
        /// <summary>
        /// The underlying type is ulong, so a raw value must be cast from a ulong-compatible type
        /// before it is compared with these names.
        /// </summary>
        arch_generic = 1,
        arch_apollo = 2,		/* Domain/OS */
        arch_sun = 3,		/* SunOS */
        arch_vms = 4,		/* VAX VMS */
        arch_ultrix = 5,		/* DEC ULTRIX */
        arch_alliant = 6,		/* Alliant FX */
        arch_msdos = 7,		/* MSDOS */
        arch_sun4 = 8,		/* SunOS 4.x */
        arch_sunx86 = 9,		/* SunOS 4.x for i386/i486 */
        arch_hpux = 10,		/* 800, 300 */
        arch_hpmpexl = 11,		/* HP MPE/XL */
        arch_mac = 12,		/* Macintosh */
        arch_macaux = 13,		/* Macintosh A/UX */
        arch_rt = 14,		/* IBM RT */
        arch_mips_ultrix = 15,	/* MIPS with a BSD V4.3 environment */
        arch_hpux_68k = 16,	/* HP-UX for 68K machines */
        arch_xenix = 17,		/* IBM PC XENIX */
        arch_aviion = 18,		/* CLIX for Data General AViiON 88k */
        arch_sgi = 19,		/* SGI Iris workstations running IRIX */
        arch_apollo_dn10k = 20,	/* Apollo DN10000 */
        arch_cray = 21,		/* CRAY Y/MP running UNICOS */
        arch_imp = 22,		/* Acorn Risc Machine */
        arch_delta = 23,		/* Intel Touchstone Delta running OS/2 */
        arch_sco = 24,		/* SCO Unix, ODT 2.0 */
        arch_next = 25,		/* NeXT */
        arch_next_386 = 26,		/* NeXT (80386 based)*/
        arch_m88k = 27,		/* Data General Aviion */
        arch_unixware = 28,		/* UnixWare */
        arch_intel_32 = 29,		/* iRMX */
        arch_epson = 30,		/* Epson Unix/386 based. */
        arch_decosf = 31,		/* Dec OSF/1 */
        arch_ncr3000 = 32,		/* NCR 3000 (Intel ix86 based, SVR4 UNIX) */
        arch_nt_ppc = 33,		/* Windows NT for Power PC MPC601 */
        arch_dg_x86 = 34,		/* Data General ix86 */
        arch_sco_ev = 35,		/* SCO Unix - Everest */
        arch_linux = 36,		/* Linux */
        arch_freebsd = 37,		/* FreeBSD */
        arch_netbsd = 38,		/* NetBSD */
        arch_darwin_ppc = 39,		/* Darwin for PowerPC */
        arch_winnt_64 = 40,		/* Windows NT for AMD64 and EM64T */
        arch_darwin_64 = 41,	/* Darwin for EM64T */
        /// <summary>
        /// arch_max is one past the highest code and serves as a bound for range checks.
        /// </summary>
        arch_max = 42,
    }

    /// <summary>
    /// Тип операции протокола взаимодействия API Firebird и сервера Firebird
    /// </summary>
    public enum P_OP : int
    {
        /// <summary>
        /// The codes carry no explicit values, so each one is its position in the list, starting
        /// from op_void = 0. Inserting or reordering a member shifts every code after it and breaks
        /// decoding of captured packets.
        /// </summary>
        op_void,
        op_connect,
        op_exit,
        op_accept,
        op_reject,
        op_protocol,
        op_disconnect,
        op_credit,
        op_continuation,
        op_response,
        op_open_file,
        op_create_file,
        op_close_file,
        op_read_page,
        op_write_page,
        op_lock,
        op_convert_lock,
        op_release_lock,
        op_blocking,
        op_attach,
        op_create,
        op_detach,
        op_compile,
        op_start,
        op_start_and_send,
        op_send,
        op_receive,
        op_unwind,
        op_release,
        op_transaction,
        op_commit,
        op_rollback,
        op_prepare,
        op_reconnect,
        op_create_blob,
        op_open_blob,
        op_get_segment,
        op_put_segment,
        op_cancel_blob,
        op_close_blob,
        op_info_database,
        op_info_request,
        op_info_transaction,
        op_info_blob,
        op_batch_segments,
        op_mgr_set_affinity,
        op_mgr_clear_affinity,
        op_mgr_report,
        op_que_events,
        op_cancel_events,
        op_commit_retaining,
        op_prepare2,
        op_event,
        op_connect_request,
        op_aux_connect,
        op_ddl,
        op_open_blob2,
        op_create_blob2,
        op_get_slice,
        op_put_slice,
        op_slice,
        op_seek_blob,
        op_allocate_statement,
        op_execute,
        op_exec_immediate,
        op_fetch,
        op_fetch_response,
        op_free_statement,
        op_prepare_statement,
        op_set_cursor,
        op_info_sql,
        op_dummy,
        op_response_piggyback,
        op_start_and_receive,
        op_start_send_and_receive,
        op_exec_immediate2,
        op_execute2,
        op_insert,
        op_sql_response,
        op_transact,
        op_transact_response,
        op_drop_database,
        op_service_attach,
        op_service_detach,
        op_service_info,
        op_service_start,
        op_rollback_retaining,
        op_update_account_info,
        op_authenticate_user,
        op_partial,
        op_trusted_auth,
        op_cancel,
        /// <summary>
        /// op_max is one past the last code; a value at or above it is not a known operation.
        /// </summary>
        op_max
    }

    /// <summary>
    /// Типы данных SQL
    /// </summary>
    public enum SQL_TYPE : short
    {
        /// <summary>
        /// Тип данных не установлен
        /// </summary>
        NOT_SET = 0,

        /// <summary>
        /// The base codes are even. A nullable column is reported as the code + 1, so masking off
        /// the low bit (type &amp; ~1) gives the base type; for example 453 &amp; ~1 = 452, which
        /// is SQL_TEXT.
        /// </summary>
        SQL_TEXT = 452 /* Array of char */ ,
        SQL_VARYING = 448,
        SQL_SHORT = 500 /* 16 bit numeric */ ,
        SQL_LONG = 496 /* 32 bit numeric */ ,
        SQL_FLOAT = 482 /* 32 bit real */ ,
        SQL_DOUBLE = 480 /* 64 bit real */ ,
        SQL_D_FLOAT = 530 /* d_float */ ,
        SQL_TIMESTAMP = 510 /* Timestamp data type */ ,
        SQL_BLOB = 520 /* Blob datatype */ ,
        SQL_ARRAY = 540 /* Array datatype */ ,
        SQL_QUAD = 550 /* Quad word (64 bit) */ ,
        /// <summary>
        /// SQL_DATE below is an alias for SQL_TIMESTAMP (510). It is not SQL_TYPE_DATE (570), which
        /// holds a date only.
        /// </summary>
        SQL_TYPE_TIME = 560 /* Time (SQL_TYPE_TIME if client understands SQL DATE and TIME datatypes) */ ,
        SQL_TYPE_DATE = 570 /* Date (SQL_TYPE_DATE if client understands SQL DATE and TIME datatypes) */ ,
        SQL_INT64 = 580 /* 64 bit integer (INT64 if client understands SQL DATE and TIME datatypes) */ ,

        /// <summary>
        /// Nullable SQL_TEXT data type
        /// </summary>
        SQL_TEXT_NULLABLE = SQL_TEXT + 1 ,

        /// <summary>
        /// Nullable SQL_VARYING data type
        /// </summary>
        SQL_VARYING_NULLABLE = SQL_VARYING + 1,

        /// <summary>
        /// Nullable SQL_SHORT data type
        /// </summary>
        SQL_SHORT_NULLABLE = SQL_SHORT + 1,

        /// <summary>
        /// Nullable SQL_LONG data type
        /// </summary>
        SQL_LONG_NULLABLE = SQL_LONG + 1,

        /// <summary>
        /// Nullable SQL_FLOAT data type
        /// </summary>
        SQL_FLOAT_NULLABLE = SQL_FLOAT + 1,

        /// <summary>
        /// Nullable SQL_DOUBLE data type
        /// </summary>
        SQL_DOUBLE_NULLABLE = SQL_DOUBLE + 1,

        /// <summary>
        /// Nullable SQL_D_FLOAT data type
        /// </summary>
        SQL_D_FLOAT_NULLABLE = SQL_D_FLOAT + 1,

        /// <summary>
        /// Nullable SQL_TIMESTAMP data type
        /// </summary>
        SQL_TIMESTAMP_NULLABLE = SQL_TIMESTAMP + 1,

        /// <summary>
        /// Nullable SQL_BLOB data type
        /// </summary>
        SQL_BLOB_NULLABLE = SQL_BLOB + 1,

        /// <summary>
        /// Nullable SQL_ARRAY data type
        /// </summary>
        SQL_ARRAY_NULLABLE = SQL_ARRAY + 1,

        /// <summary>
        /// Nullable SQL_QUAD data type
        /// </summary>
        SQL_QUAD_NULLABLE = SQL_QUAD + 1,

        /// <summary>
        /// Nullable SQL_TYPE_TIME data type
        /// </summary>
        SQL_TYPE_TIME_NULLABLE = SQL_TYPE_TIME + 1,

        /// <summary>
        /// Nullable SQL_TYPE_DATE data type
        /// </summary>
        SQL_TYPE_DATE_NULLABLE = SQL_TYPE_DATE + 1,

        /// <summary>
        /// Nullable SQL_INT64 data type
        /// </summary>
        SQL_INT64_NULLABLE = SQL_INT64 + 1,

        /// <summary>
        /// SQL_TIMESTAMP data type
        /// </summary>
        SQL_DATE = SQL_TIMESTAMP,

        /// <summary>
        /// Nullable SQL_TIMESTAMP data type
        /// </summary>
        SQL_DATE_NULLABLE = SQL_TIMESTAMP + 1
    }

}
