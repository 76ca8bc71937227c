/* FBScannerTALRERIO: the project's native module for FBScannerTALRERIO_Wrapper.cs, written in C
 * over the Firebird client library (libfbclient, ISC API from ibase.h). Exports exactly the entry
 * points the wrapper's DllImports declare (cdecl; strings UTF-8 except FBClient_LoadDLL, UTF-16).
 * Handles are indexes into a small table of attachments; negative results mean an error, whose
 * Firebird status text goes to the caller's buffer and stays readable via GetLastErrorString.
 * Each handle keeps one current transaction for the log writes, ended by TransactionCommit;
 * metadata checks and GEN_ID run in their own short transactions. Time arguments are 40-byte
 * blocks of 10 int32 (struct tm fields, then a fraction in 1/10000 s); NULL stores NULL. */
#include <ibase.h>
#include <dlfcn.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <uchar.h>

#define API __attribute__((visibility("default")))
#define MAXCON 64
#define MAXDLL 16
#define ERRLEN 2048

typedef struct {
	int used, dialect, dll;
	isc_db_handle db;
	isc_tr_handle tr;
	char *dbname, *user, *pwd;
	char err[ERRLEN];
} Conn;

static Conn g_con[MAXCON];
static void *g_dll[MAXDLL];
static char g_err[ERRLEN];   /* error text for calls without a valid handle */
static pthread_mutex_t g_mx = PTHREAD_MUTEX_INITIALIZER;
static const char g_tpb[] = { isc_tpb_version3, isc_tpb_write, isc_tpb_concurrency, isc_tpb_wait };

static Conn *get(int h) { return (h >= 0 && h < MAXCON && g_con[h].used) ? &g_con[h] : NULL; }

static void copy_out(char *buf, int size, const char *s)
{
	if (buf && size > 0) { strncpy(buf, s, size - 1); buf[size - 1] = 0; }
}

/* Status vector -> text (fb_interpret lines joined by "\n") into the handle's error and buf. */
static int fail(Conn *c, const ISC_STATUS *st, char *buf, int size)
{
	char *e = c ? c->err : g_err, line[1024];
	const ISC_STATUS *p = st;
	size_t n = 0;
	e[0] = 0;
	while (fb_interpret(line, sizeof line, &p) > 0 && n + strlen(line) + 2 < ERRLEN)
		n += sprintf(e + n, "%s%s", n ? "\n" : "", line);
	copy_out(buf, size, e);
	return -1;
}

static char *add_str(char *d, char tag, const char *s)
{
	size_t n = s ? strlen(s) : 0;
	if (n > 255) n = 255;
	*d++ = tag; *d++ = (char)n; memcpy(d, s, n);
	return d + n;
}

static char *add_int(char *d, char tag, int v)
{
	*d++ = tag; *d++ = 4;
	for (int i = 0; i < 4; i++) *d++ = (char)(v >> (8 * i));
	return d;
}

static int attach(Conn *c, ISC_STATUS *st, int create)
{
	char dpb[1024], *d = dpb, item = isc_info_db_sql_dialect, res[16];
	*d++ = isc_dpb_version1;
	d = add_str(d, isc_dpb_user_name, c->user);
	d = add_str(d, isc_dpb_password, c->pwd);
	d = add_str(d, isc_dpb_lc_ctype, "UTF8");
	if (create) {
		d = add_str(d, isc_dpb_set_db_charset, "UTF8");
		d = add_int(d, isc_dpb_page_size, 16384);
		d = add_int(d, isc_dpb_sql_dialect, 3);
	}
	c->db = 0; c->tr = 0;
	if (create ? isc_create_database(st, 0, c->dbname, &c->db, (short)(d - dpb), dpb, 0)
	           : isc_attach_database(st, 0, c->dbname, &c->db, (short)(d - dpb), dpb))
		return -1;
	c->dialect = 3;
	if (!isc_database_info(st, &c->db, 1, &item, sizeof res, res) && res[0] == item)
		c->dialect = isc_vax_integer(res + 3, (short)isc_vax_integer(res + 1, 2));
	return 0;
}

static int new_conn(const char *db, const char *user, const char *pwd, int dll)
{
	int h = -1;
	pthread_mutex_lock(&g_mx);
	for (int i = 0; i < MAXCON && h < 0; i++)
		if (!g_con[i].used) {
			h = i;
			memset(&g_con[i], 0, sizeof(Conn));
			g_con[i].used = 1;
			g_con[i].dll = dll;
			g_con[i].dbname = strdup(db ? db : "");
			g_con[i].user = strdup(user ? user : "");
			g_con[i].pwd = strdup(pwd ? pwd : "");
		}
	pthread_mutex_unlock(&g_mx);
	if (h < 0) strcpy(g_err, "Too many connections.");
	return h;
}

API void FBClient_Free(int h)
{
	Conn *c = get(h);
	ISC_STATUS_ARRAY st;
	if (!c) return;
	if (c->tr) isc_rollback_transaction(st, &c->tr);
	if (c->db) isc_detach_database(st, &c->db);
	free(c->dbname); free(c->user); free(c->pwd);
	pthread_mutex_lock(&g_mx);
	c->used = 0;
	pthread_mutex_unlock(&g_mx);
}

static int connect_to(const char *db, const char *user, const char *pwd, int dll, char *err, int size)
{
	ISC_STATUS_ARRAY st;
	int h = new_conn(db, user, pwd, dll);
	copy_out(err, size, "");
	if (h < 0) { copy_out(err, size, g_err); return -1; }
	if (attach(&g_con[h], st, 0)) {
		fail(NULL, st, err, size);
		FBClient_Free(h);
		return -1;
	}
	return h;
}

/* ---- client library ---- */

API int FBClient_LoadDLL(const char16_t *path)
{
	char name[1024];
	size_t n = 0;
	/* UTF-16 -> UTF-8 */
	for (; path && *path && n < sizeof name - 5; path++) {
		uint32_t u = *path;
		if (u >= 0xD800 && u < 0xDC00 && path[1] >= 0xDC00 && path[1] < 0xE000)
			u = 0x10000 + ((u - 0xD800) << 10) + (*++path - 0xDC00);
		if (u < 0x80) name[n++] = (char)u;
		else if (u < 0x800) { name[n++] = 0xC0 | u >> 6; name[n++] = 0x80 | (u & 63); }
		else if (u < 0x10000) { name[n++] = 0xE0 | u >> 12; name[n++] = 0x80 | (u >> 6 & 63); name[n++] = 0x80 | (u & 63); }
		else { name[n++] = 0xF0 | u >> 18; name[n++] = 0x80 | (u >> 12 & 63); name[n++] = 0x80 | (u >> 6 & 63); name[n++] = 0x80 | (u & 63); }
	}
	name[n] = 0;
	/* The module is linked against libfbclient; the Windows default name maps to it. */
	const char *base = strrchr(name, '/') ? strrchr(name, '/') + 1 : strrchr(name, '\\') ? strrchr(name, '\\') + 1 : name;
	void *lib = dlopen(!*name || !strcasecmp(base, "fbclient.dll") ? "libfbclient.so.2" : name, RTLD_NOW | RTLD_GLOBAL);
	if (!lib) { snprintf(g_err, ERRLEN, "%s", dlerror()); return -1; }
	pthread_mutex_lock(&g_mx);
	int id = -1;
	for (int i = 0; i < MAXDLL && id < 0; i++)
		if (!g_dll[i]) { g_dll[i] = lib; id = i; }
	pthread_mutex_unlock(&g_mx);
	if (id < 0) dlclose(lib);
	return id;
}

/* Also gives back the slots of connections made under this id and already closed
 * (the create and test commands close their connection, then free the library). */
API int FBClient_FreeDLL(int dll)
{
	if (dll < 0 || dll >= MAXDLL || !g_dll[dll]) return -1;
	for (int i = 0; i < MAXCON; i++)
		if (g_con[i].used && g_con[i].dll == dll && !g_con[i].db) FBClient_Free(i);
	dlclose(g_dll[dll]);
	g_dll[dll] = NULL;
	return 0;
}

API int FBClient_Connect(const char *db, const char *user, const char *pwd, int dll, char *err, int size)
{
	return connect_to(db, user, pwd, dll, err, size);
}

API int FBClient_Open(int h)
{
	ISC_STATUS_ARRAY st;
	Conn *c = get(h);
	if (!c) return -1;
	if (c->db) return 0;
	return attach(c, st, 0) ? fail(c, st, NULL, 0) : 0;
}

API int FBClient_TransactionCommit(int h)
{
	ISC_STATUS_ARRAY st, st2;
	Conn *c = get(h);
	if (!c) return -1;
	if (c->tr && isc_commit_transaction(st, &c->tr)) {
		fail(c, st, NULL, 0);
		isc_rollback_transaction(st2, &c->tr);
		c->tr = 0;
		return -1;
	}
	return 0;
}

API int FBClient_Close(int h)
{
	ISC_STATUS_ARRAY st;
	Conn *c = get(h);
	if (!c) return -1;
	if (!c->db) return 0;
	int r = FBClient_TransactionCommit(h);
	if (isc_detach_database(st, &c->db)) return fail(c, st, NULL, 0);
	c->db = 0;
	return r;
}

API int FBClient_TransactionCheck(int h)
{
	Conn *c = get(h);
	return c ? c->tr != 0 : -1;
}

API int FBClient_DBInfo_TrCounters(int h, int *oit, int *ost, int *oat, int *next, int *active)
{
	ISC_STATUS_ARRAY st;
	char items[] = { isc_info_oldest_transaction, isc_info_oldest_active, isc_info_oldest_snapshot,
	                 isc_info_next_transaction, isc_info_active_tran_count, isc_info_end };
	char res[256];
	Conn *c = get(h);
	*oit = *ost = *oat = *next = *active = 0;
	if (!c) return -1;
	if (isc_database_info(st, &c->db, sizeof items, items, sizeof res, res)) return fail(c, st, NULL, 0);
	for (char *p = res; p < res + sizeof res - 3 && *p != isc_info_end;) {
		short len = (short)isc_vax_integer(p + 1, 2);
		int v = isc_vax_integer(p + 3, len);
		switch ((unsigned char)*p) {
		case isc_info_oldest_transaction: *oit = v; break;
		case isc_info_oldest_active: *oat = v; break;
		case isc_info_oldest_snapshot: *ost = v; break;
		case isc_info_next_transaction: *next = v; break;
		case isc_info_active_tran_count: *active = v; break;
		default: return -1;   /* isc_info_truncated / isc_info_error */
		}
		p += 3 + len;
	}
	return 0;
}

API int FBClient_StatusVector_GetString(const uint8_t *sv, int n, char *buf, int size, int dll)
{
	ISC_STATUS_ARRAY st = { 0 };
	(void)dll;
	if (!sv || n <= 0) return -1;
	memcpy(st, sv, (size_t)n < sizeof st ? (size_t)n : sizeof st);
	fail(NULL, st, buf, size);
	return g_err[0] ? 0 : -1;
}

API int FBClient_GetLastErrorString(char *buf, int size, int h)
{
	Conn *c = get(h);
	const char *e = c ? c->err : g_err;
	if (!e[0]) return 1;
	copy_out(buf, size, e);
	return 0;
}

/* ---- SQL helper ----
 * Runs sql with parameters described by fmt: 'i' int, 'l' int64, 's' UTF-8 char* (NULL = NULL),
 * 't' 40-byte tm block, 'b' bytes + uint32 length (a blob; NULL or 0 = NULL). With out set, the
 * first column of the first row is returned there as int64 (0 if NULL or no row). own = 1 runs in a
 * transaction of its own, committed at the end; else in the handle's current transaction. */
typedef union { ISC_LONG i; ISC_INT64 l; ISC_TIMESTAMP ts; ISC_QUAD q; } Val;

static void tm_to_ts(const int32_t *b, ISC_TIMESTAMP *ts)
{
	struct tm t = { 0 };
	t.tm_sec = b[0]; t.tm_min = b[1]; t.tm_hour = b[2]; t.tm_mday = b[3]; t.tm_mon = b[4];
	t.tm_year = b[5]; t.tm_wday = b[6]; t.tm_yday = b[7]; t.tm_isdst = b[8];
	isc_encode_timestamp(&t, ts);
	ts->timestamp_time += (ISC_TIME)b[9];
}

static int put_blob(Conn *c, ISC_STATUS *st, isc_tr_handle *tr, ISC_QUAD *id, const char *p, unsigned len)
{
	isc_blob_handle b = 0;
	if (isc_create_blob2(st, &c->db, tr, &b, id, 0, NULL)) return -1;
	for (unsigned o = 0; o < len; o += 32768)
		if (isc_put_segment(st, &b, (unsigned short)(len - o < 32768 ? len - o : 32768), p + o)) {
			ISC_STATUS_ARRAY st2;
			isc_cancel_blob(st2, &b);
			return -1;
		}
	return isc_close_blob(st, &b) ? -1 : 0;
}

static int run(Conn *c, int own, const char *sql, ISC_INT64 *out, const char *fmt, ...)
{
	ISC_STATUS_ARRAY st, st2;
	isc_tr_handle ltr = 0, *tr = own ? &ltr : &c->tr;
	isc_stmt_handle s = 0;
	int n = (int)strlen(fmt), r = -1;
	Val v[24], ov;
	short nul[24], onul = 0;
	XSQLDA *in = calloc(1, XSQLDA_LENGTH(n ? n : 1)), *od = calloc(1, XSQLDA_LENGTH(1));
	va_list ap;
	va_start(ap, fmt);
	in->version = od->version = SQLDA_VERSION1;
	in->sqln = (short)n; od->sqln = 1;
	if (!*tr && isc_start_transaction(st, tr, 1, &c->db, (unsigned short)sizeof g_tpb, g_tpb)) goto done;
	if (isc_dsql_allocate_statement(st, &c->db, &s)
	 || isc_dsql_prepare(st, tr, &s, 0, sql, (unsigned short)c->dialect, out ? od : NULL)
	 || (n && isc_dsql_describe_bind(st, &s, 1, in))) goto done;
	for (int i = 0; i < n; i++) {
		XSQLVAR *x = &in->sqlvar[i];
		x->sqlind = &nul[i]; x->sqldata = (char *)&v[i]; x->sqlscale = fmt[i] == 'b' ? x->sqlscale : 0;
		nul[i] = 0;
		switch (fmt[i]) {
		case 'i': x->sqltype = SQL_LONG + 1; x->sqllen = 4; v[i].i = va_arg(ap, int); break;
		case 'l': x->sqltype = SQL_INT64 + 1; x->sqllen = 8; v[i].l = va_arg(ap, long long); break;
		case 's': {
			const char *p = va_arg(ap, const char *);
			x->sqltype = SQL_TEXT + 1; x->sqldata = (char *)p; x->sqllen = p ? (short)strlen(p) : 0;
			nul[i] = p ? 0 : -1;
			break;
		}
		case 't': {
			const int32_t *p = va_arg(ap, const int32_t *);
			x->sqltype = SQL_TIMESTAMP + 1; x->sqllen = 8;
			if (p) tm_to_ts(p, &v[i].ts); else nul[i] = -1;
			break;
		}
		case 'b': {
			const char *p = va_arg(ap, const char *);
			unsigned len = va_arg(ap, unsigned);
			x->sqltype = SQL_BLOB + 1; x->sqllen = 8;
			if (!p || !len) nul[i] = -1;
			else if (put_blob(c, st, tr, &v[i].q, p, len)) goto done;
			break;
		}
		}
	}
	if (out) {
		od->sqlvar[0].sqltype = SQL_INT64 + 1; od->sqlvar[0].sqllen = 8; od->sqlvar[0].sqlscale = 0;
		od->sqlvar[0].sqldata = (char *)&ov; od->sqlvar[0].sqlind = &onul;
		ov.l = 0;
	}
	if (isc_dsql_execute(st, tr, &s, 1, n ? in : NULL)) goto done;
	if (out) {
		ISC_STATUS f = isc_dsql_fetch(st, &s, 1, od);
		if (f && f != 100) goto done;
		*out = (f || onul) ? 0 : ov.l;
	}
	r = 0;
done:
	va_end(ap);
	if (r) fail(c, st, NULL, 0);
	if (s) isc_dsql_free_statement(st2, &s, DSQL_drop);
	if (own && ltr) {
		if (!r && isc_commit_transaction(st, &ltr)) r = fail(c, st, NULL, 0);
		if (ltr) isc_rollback_transaction(st2, &ltr);
	}
	free(in); free(od);
	return r;
}

/* DDL in its own transaction, committed so the new object can be used at once. */
static int ddl(Conn *c, const char *sql)
{
	ISC_STATUS_ARRAY st, st2;
	isc_tr_handle t = 0;
	if (isc_start_transaction(st, &t, 1, &c->db, (unsigned short)sizeof g_tpb, g_tpb)
	 || isc_dsql_execute_immediate(st, &c->db, &t, 0, sql, (unsigned short)c->dialect, NULL)
	 || isc_commit_transaction(st, &t)) {
		fail(c, st, NULL, 0);
		if (t) isc_rollback_transaction(st2, &t);
		return -1;
	}
	return 0;
}

/* 0 = existed, 1 = created by ddl_sql, -1 = error */
static int ensure(Conn *c, const char *check_sql, const char *name, const char *ddl_sql)
{
	ISC_INT64 n = 0;
	if (run(c, 1, check_sql, &n, "s", name)) return -1;
	if (n > 0) return 0;
	return ddl(c, ddl_sql) ? -1 : 1;
}

static const char SQL_REL[] = "SELECT COUNT(*) FROM RDB$RELATIONS WHERE RDB$RELATION_NAME = ?";

/* ---- log database ---- */

API int FBScannerLogNative_Connect(const char *db, const char *user, const char *pwd, int genStep, int dll, char *err, int size)
{
	(void)genStep;
	return connect_to(db, user, pwd, dll, err, size);
}

API int FBScannerLogNative_CreateDB(int *outH, const char *db, const char *user, const char *pwd, int dll, char *err, int size)
{
	ISC_STATUS_ARRAY st;
	*outH = -1;
	copy_out(err, size, "");
	int h = new_conn(db, user, pwd, dll);
	if (h < 0) { copy_out(err, size, g_err); return 0; }
	if (!attach(&g_con[h], st, 0)) { *outH = h; return 1; }
	if (!attach(&g_con[h], st, 1)) { *outH = h; return 2; }
	fail(NULL, st, err, size);
	FBClient_Free(h);
	return 0;
}

API int FBScannerLogNative_Con_Insert(int h, int64_t id, int pid, const char *ip, const char *name, const char *custom,
	const char *subnet, const char *dbfile, const char *dbuser, const char *dbrole, int clientPid, const char *procName,
	const int32_t *start)
{
	Conn *c = get(h);
	if (!c) return -1;
	return run(c, 0, "INSERT INTO FBSCANNER$LOG (ID, IDATTACHMENT, IDTRANSACTION, PID, ROW_TYPE, CLIENT_IP, CLIENT_NAME,"
		" CUSTOM_NAME, SUBNET_NAME, DB_FILENAME, DB_USER, DB_ROLE, CLIENT_PID, CLIENT_PROCESS_NAME, START_TIME)"
		" VALUES (?, ?, 0, ?, 0, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", NULL, "llisssssssist",
		(long long)id, (long long)id, pid, ip, name, custom, subnet, dbfile, dbuser, dbrole, clientPid, procName, start);
}

API int FBScannerLogNative_Con_Update(int h, int64_t id, const char *ip, const char *name, const char *custom,
	const char *subnet, const char *dbfile, const char *dbuser, const char *dbrole, int clientPid, const char *procName,
	const int32_t *lastAct, const int32_t *lastRet, int cpuUser, int cpuPriv, int prepare, int execute, int fetch,
	int64_t netSend, int64_t netRecv, const int32_t *end)
{
	Conn *c = get(h);
	if (!c) return -1;
	return run(c, 0, "UPDATE FBSCANNER$LOG SET CLIENT_IP = ?, CLIENT_NAME = ?, CUSTOM_NAME = ?, SUBNET_NAME = ?,"
		" DB_FILENAME = ?, DB_USER = ?, DB_ROLE = ?, CLIENT_PID = ?, CLIENT_PROCESS_NAME = ?, LAST_ACTIVITY = ?,"
		" LAST_RETAINING = ?, CPU_TIME_USER = ?, CPU_TIME_PRIVILEGED = ?, PREPARE_TIME = ?, EXECUTE_TIME = ?,"
		" FETCH_COUNT = ?, NET_SEND = ?, NET_RECEIVE = ?, END_TIME = ? WHERE ID = ?", NULL, "sssssssisttiiiiilltl",
		ip, name, custom, subnet, dbfile, dbuser, dbrole, clientPid, procName, lastAct, lastRet,
		cpuUser, cpuPriv, prepare, execute, fetch, (long long)netSend, (long long)netRecv, end, (long long)id);
}

API int FBScannerLogNative_Tr_Insert(int h, int64_t id, int64_t att, int64_t tr, const char *custom, const int32_t *start,
	const uint8_t *text, uint32_t textLen, const int32_t *lastAct, const int32_t *lastRet, int cpuUser, int cpuPriv,
	int prepare, int execute, int fetch, int result, const int32_t *end)
{
	Conn *c = get(h);
	if (!c) return -1;
	return run(c, 0, "INSERT INTO FBSCANNER$LOG (ID, IDATTACHMENT, IDTRANSACTION, ROW_TYPE, CUSTOM_NAME, START_TIME,"
		" SQL_TEXT, LAST_ACTIVITY, LAST_RETAINING, CPU_TIME_USER, CPU_TIME_PRIVILEGED, PREPARE_TIME, EXECUTE_TIME,"
		" FETCH_COUNT, RESULT_CODE, END_TIME) VALUES (?, ?, ?, 1, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", NULL,
		"lllstbttiiiiiit", (long long)id, (long long)att, (long long)tr, custom, start, text, textLen, lastAct, lastRet,
		cpuUser, cpuPriv, prepare, execute, fetch, result, end);
}

API int FBScannerLogNative_Tr_Update(int h, int64_t id, const char *custom, const int32_t *lastAct, const int32_t *lastRet,
	int cpuUser, int cpuPriv, int prepare, int execute, int fetch, int result, const int32_t *end)
{
	Conn *c = get(h);
	if (!c) return -1;
	return run(c, 0, "UPDATE FBSCANNER$LOG SET CUSTOM_NAME = ?, LAST_ACTIVITY = ?, LAST_RETAINING = ?, CPU_TIME_USER = ?,"
		" CPU_TIME_PRIVILEGED = ?, PREPARE_TIME = ?, EXECUTE_TIME = ?, FETCH_COUNT = ?, RESULT_CODE = ?, END_TIME = ?"
		" WHERE ID = ?", NULL, "sttiiiiiitl", custom, lastAct, lastRet, cpuUser, cpuPriv, prepare, execute, fetch,
		result, end, (long long)id);
}

API int FBScannerLogNative_St_Insert(int h, int64_t att, int64_t tr, const char *custom, const int32_t *start,
	const int32_t *lastAct, int cpuUser, int cpuPriv, int prepare, int execute, int fetch, const uint8_t *sql,
	uint32_t sqlLen, const uint8_t *sql2, uint32_t sql2Len, const uint8_t *plan, uint32_t planLen, int result,
	const int32_t *end, int num)
{
	Conn *c = get(h);
	if (!c) return -1;
	return run(c, 0, "INSERT INTO FBSCANNER$LOG (ID, IDATTACHMENT, IDTRANSACTION, ROW_TYPE, CUSTOM_NAME, START_TIME,"
		" LAST_ACTIVITY, CPU_TIME_USER, CPU_TIME_PRIVILEGED, PREPARE_TIME, EXECUTE_TIME, FETCH_COUNT, SQL_TEXT,"
		" SQL_TEXT2, SQL_PLAN, RESULT_CODE, END_TIME, STMT_NUM) VALUES (GEN_ID(FBSCANNER$LOG_ID, 1), ?, ?, 2, ?, ?,"
		" ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", NULL, "llsttiiiiibbbiti", (long long)att, (long long)tr, custom, start,
		lastAct, cpuUser, cpuPriv, prepare, execute, fetch, sql, sqlLen, sql2, sql2Len, plan, planLen, result, end, num);
}

API int FBScannerLogNative_TranInfo_Insert(int h, const char *dbfile, const int32_t *sample, int oit, int ost, int oat,
	int next, int active)
{
	Conn *c = get(h);
	if (!c) return -1;
	return run(c, 0, "INSERT INTO FBSCANNER$TRA (DB_FILENAME, SAMPLE_TIME, OIT, OST, OAT, NEXT, ACTIVE)"
		" VALUES (?, ?, ?, ?, ?, ?, ?)", NULL, "stiiiii", dbfile, sample, oit, ost, oat, next, active);
}

API int64_t FBScannerLogNative_GEN_ID(int h, int step)
{
	ISC_INT64 v = -1;
	Conn *c = get(h);
	if (!c || run(c, 1, "SELECT GEN_ID(FBSCANNER$LOG_ID, CAST(? AS INTEGER)) FROM RDB$DATABASE", &v, "i", step)) return -1;
	return v;
}

API int FBScannerLogNative_GEN_ID32(int h, int step)
{
	return (int)FBScannerLogNative_GEN_ID(h, step);
}

/* 1 = 32-bit ids (dialect 1 database), 2 = 64-bit; the generator is created if missing. */
API int FBScannerLogNative_CheckMetadata_Gen_ID(int h, const char *name)
{
	char sql[300];
	Conn *c = get(h);
	if (!c) return -1;
	snprintf(sql, sizeof sql, "CREATE GENERATOR %s", name);
	if (ensure(c, "SELECT COUNT(*) FROM RDB$GENERATORS WHERE RDB$GENERATOR_NAME = ?", name, sql) < 0) return -1;
	return c->dialect == 1 ? 1 : 2;
}

/* Creates the table if missing (64-bit script, 32-bit one in a dialect 1 database); returns the
 * width of its ID column: 1 = INTEGER, 2 = BIGINT. */
API int FBScannerLogNative_CheckMetadata_Log(int h, const char *table, const char *ddl64, const char *ddl32)
{
	ISC_INT64 type = 0;
	Conn *c = get(h);
	if (!c || ensure(c, SQL_REL, table, c->dialect == 1 ? ddl32 : ddl64) < 0) return -1;
	if (run(c, 1, "SELECT F.RDB$FIELD_TYPE FROM RDB$RELATION_FIELDS R JOIN RDB$FIELDS F ON F.RDB$FIELD_NAME ="
		" R.RDB$FIELD_SOURCE WHERE R.RDB$RELATION_NAME = ? AND R.RDB$FIELD_NAME = 'ID'", &type, "s", table)) return -1;
	return type == blr_long ? 1 : 2;
}

API int FBScannerLogNative_CheckMetadata_Table(int h, const char *table, const char *script)
{
	Conn *c = get(h);
	return c ? ensure(c, SQL_REL, table, script) : -1;
}

API int FBScannerLogNative_CheckMetadata_Index(int h, const char *table, const char *index, const char *field)
{
	char sql[400];
	Conn *c = get(h);
	if (!c) return -1;
	snprintf(sql, sizeof sql, "CREATE INDEX %s ON %s (%s)", index, table, field);
	return ensure(c, "SELECT COUNT(*) FROM RDB$INDICES WHERE RDB$INDEX_NAME = ?", index, sql);
}

/* Records each program version once, with the time and the generator value it started at:
 * 0 = already recorded, 1 = recorded now, -1 = error. */
API int FBScannerLogNative_Check_FBSVersion(int h, const char *version)
{
	ISC_INT64 n = 0;
	Conn *c = get(h);
	if (!c || run(c, 1, "SELECT COUNT(*) FROM FBSCANNER$VERSION WHERE FBS_VERSION = ?", &n, "s", version)) return -1;
	if (n > 0) return 0;
	return run(c, 1, "INSERT INTO FBSCANNER$VERSION (FBS_VERSION, START_TIME, LOG_ID) SELECT ?, CURRENT_TIMESTAMP,"
		" GEN_ID(FBSCANNER$LOG_ID, 0) FROM RDB$DATABASE", NULL, "s", version) ? -1 : 1;
}
