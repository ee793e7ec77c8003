/*
 * Stand-in for Windows Installer's msi.dll (Linux/Mono). Mono's dllmap in each program's
 * <assembly>.exe.config points DllImport("msi.dll") here. The real work is done by Debian's
 * libmsi (msitools); this file only maps the Msi* calls the programs make onto it:
 * databases, views, records, summary information. MsiViewModify has no libmsi counterpart, so
 * its modes 3 (Assign) and 4 (Replace) become SQL INSERT/DELETE/UPDATE with parameter records
 * on the view's table. Handles are small numbers from a table, as in msi.dll.
 * Names: the W entry points take UTF-16 (CharSet.Unicode + ExactSpelling); the plain summary
 * entry points take UTF-8 (CharSet.Auto is ANSI on Mono and looks up the plain name).
 * libmsi-dev in Debian does not bring glib's headers, so the few libmsi/glib declarations
 * needed are written out below. MSI_STUB_DEBUG=1 in the environment prints libmsi's errors and
 * the SQL that MsiViewModify runs to stderr.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <pthread.h>

typedef int gboolean;
typedef char gchar;
typedef uint16_t gunichar2;
typedef struct { uint32_t domain; int code; char *message; } GError;
typedef struct _LibmsiDatabase LibmsiDatabase;
typedef struct _LibmsiQuery LibmsiQuery;
typedef struct _LibmsiRecord LibmsiRecord;
typedef struct _LibmsiSummaryInfo LibmsiSummaryInfo;

enum { LIBMSI_DB_FLAGS_READONLY = 1, LIBMSI_DB_FLAGS_CREATE = 2, LIBMSI_DB_FLAGS_TRANSACT = 4 };
enum { LIBMSI_PROPERTY_TYPE_EMPTY, LIBMSI_PROPERTY_TYPE_INT, LIBMSI_PROPERTY_TYPE_STRING, LIBMSI_PROPERTY_TYPE_FILETIME };
enum { LIBMSI_COL_INFO_NAMES, LIBMSI_COL_INFO_TYPES };

LibmsiDatabase *libmsi_database_new(const gchar *path, unsigned flags, const char *persist, GError **error);
LibmsiRecord *libmsi_database_get_primary_keys(LibmsiDatabase *db, const char *table, GError **error);
gboolean libmsi_database_commit(LibmsiDatabase *db, GError **error);
LibmsiQuery *libmsi_query_new(LibmsiDatabase *db, const gchar *query, GError **error);
LibmsiRecord *libmsi_query_fetch(LibmsiQuery *query, GError **error);
gboolean libmsi_query_execute(LibmsiQuery *query, LibmsiRecord *rec, GError **error);
gboolean libmsi_query_close(LibmsiQuery *query, GError **error);
LibmsiRecord *libmsi_query_get_column_info(LibmsiQuery *query, int info, GError **error);
LibmsiRecord *libmsi_record_new(unsigned count);
unsigned libmsi_record_get_field_count(const LibmsiRecord *rec);
gboolean libmsi_record_is_null(const LibmsiRecord *rec, unsigned field);
gboolean libmsi_record_set_int(LibmsiRecord *rec, unsigned field, int val);
int libmsi_record_get_int(const LibmsiRecord *rec, unsigned field);
gboolean libmsi_record_set_string(LibmsiRecord *rec, unsigned field, const gchar *val);
gchar *libmsi_record_get_string(const LibmsiRecord *rec, unsigned field);
gboolean libmsi_record_load_stream(LibmsiRecord *rec, unsigned field, const gchar *filename);
LibmsiSummaryInfo *libmsi_summary_info_new(LibmsiDatabase *db, unsigned update_count, GError **error);
int libmsi_summary_info_get_property_type(LibmsiSummaryInfo *si, int prop, GError **error);
const gchar *libmsi_summary_info_get_string(LibmsiSummaryInfo *si, int prop, GError **error);
int libmsi_summary_info_get_int(LibmsiSummaryInfo *si, int prop, GError **error);
uint64_t libmsi_summary_info_get_filetime(LibmsiSummaryInfo *si, int prop, GError **error);
gboolean libmsi_summary_info_set_string(LibmsiSummaryInfo *si, int prop, const gchar *value, GError **error);
gboolean libmsi_summary_info_set_int(LibmsiSummaryInfo *si, int prop, int value, GError **error);
gboolean libmsi_summary_info_set_filetime(LibmsiSummaryInfo *si, int prop, uint64_t value, GError **error);
gboolean libmsi_summary_info_persist(LibmsiSummaryInfo *si, GError **error);
void g_object_unref(void *obj);
void g_free(void *mem);
void g_error_free(GError *error);
gchar *g_utf16_to_utf8(const gunichar2 *str, long len, long *read, long *written, GError **error);
gunichar2 *g_utf8_to_utf16(const gchar *str, long len, long *read, long *written, GError **error);

#define ERROR_SUCCESS 0u
#define ERROR_INVALID_HANDLE 6u
#define ERROR_INVALID_PARAMETER 87u
#define ERROR_OPEN_FAILED 110u
#define ERROR_MORE_DATA 234u
#define ERROR_NO_MORE_ITEMS 259u
#define ERROR_BAD_QUERY_SYNTAX 1615u
#define ERROR_FUNCTION_FAILED 1627u
#define ERROR_DATATYPE_MISMATCH 1629u
#define ERROR_CALL_NOT_IMPLEMENTED 120u

#define VT_EMPTY 0u
#define VT_I2 2u
#define VT_I4 3u
#define VT_LPSTR 30u
#define VT_FILETIME 64u
#define MSI_NULL_INTEGER ((int)0x80000000)

typedef uintptr_t MSIHANDLE;
typedef struct { uint32_t low, high; } FILETIME;

enum kind { K_FREE, K_DB, K_VIEW, K_REC, K_SUMMARY };

struct view {
    LibmsiDatabase *db;
    LibmsiQuery *query;
    char *table;          /* table named after FROM */
    char *where;          /* the view's own WHERE condition, or NULL */
};

struct rec {
    LibmsiRecord *rec;
    LibmsiRecord *fetched; /* values as fetched, to find the row again in Replace */
};

struct handle { enum kind kind; void *obj; };
static struct handle *handles;
static size_t nhandles;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static MSIHANDLE new_handle(enum kind kind, void *obj)
{
    size_t i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < nhandles; i++)
        if (handles[i].kind == K_FREE)
            break;
    if (i == nhandles) {
        size_t n = nhandles ? nhandles * 2 : 64;
        struct handle *h = realloc(handles, n * sizeof *h);
        if (!h) { pthread_mutex_unlock(&lock); return 0; }
        memset(h + nhandles, 0, (n - nhandles) * sizeof *h);
        handles = h;
        nhandles = n;
    }
    handles[i].kind = kind;
    handles[i].obj = obj;
    pthread_mutex_unlock(&lock);
    return (MSIHANDLE)(i + 1);
}

static void *get(MSIHANDLE h, enum kind kind)
{
    void *obj = NULL;
    pthread_mutex_lock(&lock);
    if (h != 0 && h <= nhandles && handles[h - 1].kind == kind)
        obj = handles[h - 1].obj;
    pthread_mutex_unlock(&lock);
    return obj;
}

static unsigned fail(GError *err, unsigned code)
{
    if (err) {
        if (getenv("MSI_STUB_DEBUG")) fprintf(stderr, "msi stand-in: %s\n", err->message);
        g_error_free(err);
    }
    return code;
}

static char *utf8(const gunichar2 *s)
{
    return s ? g_utf16_to_utf8(s, -1, NULL, NULL, NULL) : NULL;
}

/* Copies text into a caller buffer the way msi.dll does: *pcch is the buffer size in
 * characters on entry and the text length on return; too small a buffer gives ERROR_MORE_DATA. */
static unsigned put_w(const char *text, gunichar2 *buf, uint32_t *pcch)
{
    long len = 0;
    gunichar2 *w = g_utf8_to_utf16(text ? text : "", -1, NULL, &len, NULL);
    unsigned r = ERROR_SUCCESS;
    if (!w) return ERROR_FUNCTION_FAILED;
    if (buf && pcch) {
        if ((long)*pcch > len) {
            memcpy(buf, w, (len + 1) * sizeof *w);
        } else {
            if (*pcch > 0) { memcpy(buf, w, (*pcch - 1) * sizeof *w); buf[*pcch - 1] = 0; }
            r = ERROR_MORE_DATA;
        }
    }
    if (pcch) *pcch = (uint32_t)len;
    g_free(w);
    return r;
}

static unsigned put_a(const char *text, char *buf, uint32_t *pcch)
{
    size_t len = strlen(text ? text : "");
    unsigned r = ERROR_SUCCESS;
    if (buf && pcch) {
        if (*pcch > len) {
            memcpy(buf, text ? text : "", len + 1);
        } else {
            if (*pcch > 0) { memcpy(buf, text, *pcch - 1); buf[*pcch - 1] = 0; }
            r = ERROR_MORE_DATA;
        }
    }
    if (pcch) *pcch = (uint32_t)len;
    return r;
}

/* ---- databases ---- */

static unsigned open_database(const char *path, uintptr_t persist, MSIHANDLE *phdb)
{
    GError *err = NULL;
    unsigned flags;
    LibmsiDatabase *db;
    /* MSIDBOPEN_READONLY 0, TRANSACT 1, DIRECT 2, CREATE 3, CREATEDIRECT 4 */
    switch ((uint32_t)persist) {
    case 0: flags = LIBMSI_DB_FLAGS_READONLY; break;
    case 1: case 2: flags = LIBMSI_DB_FLAGS_TRANSACT; break;
    case 3: case 4: flags = LIBMSI_DB_FLAGS_CREATE | LIBMSI_DB_FLAGS_TRANSACT; break;
    default: return ERROR_INVALID_PARAMETER;
    }
    if (!path || !phdb) return ERROR_INVALID_PARAMETER;
    db = libmsi_database_new(path, flags, NULL, &err);
    if (!db) return fail(err, ERROR_OPEN_FAILED);
    *phdb = new_handle(K_DB, db);
    return ERROR_SUCCESS;
}

unsigned MsiOpenDatabaseW(const gunichar2 *path, uintptr_t persist, MSIHANDLE *phdb)
{
    char *p = utf8(path);
    unsigned r = open_database(p, persist, phdb);
    g_free(p);
    return r;
}

unsigned MsiDatabaseCommit(MSIHANDLE hdb)
{
    GError *err = NULL;
    LibmsiDatabase *db = get(hdb, K_DB);
    if (!db) return ERROR_INVALID_HANDLE;
    if (!libmsi_database_commit(db, &err)) return fail(err, ERROR_FUNCTION_FAILED);
    return ERROR_SUCCESS;
}

/* ---- views ---- */

/* Finds the table after FROM and the condition after WHERE in the view's SELECT. */
static void parse_select(const char *sql, char **table, char **where)
{
    const char *p = sql, *s;
    *table = *where = NULL;
    for (; *p; p++) {
        if (*p == '\'') { p = strchr(p + 1, '\''); if (!p) return; continue; }
        if (strncasecmp(p, "FROM", 4) == 0 && (p == sql || isspace((unsigned char)p[-1]) || p[-1] == '`')
            && (isspace((unsigned char)p[4]) || p[4] == '`'))
            break;
    }
    if (!*p) return;
    p += 4;
    while (isspace((unsigned char)*p)) p++;
    if (*p == '`') {
        s = ++p;
        while (*p && *p != '`') p++;
    } else {
        s = p;
        while (*p && (isalnum((unsigned char)*p) || *p == '_' || *p == '.')) p++;
    }
    *table = strndup(s, p - s);
    if (*p == '`') p++;
    for (; *p; p++) {
        if (*p == '\'') { p = strchr(p + 1, '\''); if (!p) return; continue; }
        if (strncasecmp(p, "WHERE", 5) == 0 && isspace((unsigned char)p[-1]) && isspace((unsigned char)p[5])) {
            *where = strdup(p + 6);
            return;
        }
    }
}

unsigned MsiDatabaseOpenViewW(MSIHANDLE hdb, const gunichar2 *query, MSIHANDLE *phview)
{
    GError *err = NULL;
    LibmsiDatabase *db = get(hdb, K_DB);
    struct view *v;
    char *sql;
    if (!db) return ERROR_INVALID_HANDLE;
    if (!query || !phview) return ERROR_INVALID_PARAMETER;
    sql = utf8(query);
    v = calloc(1, sizeof *v);
    v->query = libmsi_query_new(db, sql, &err);
    if (!v->query) { g_free(sql); free(v); return fail(err, ERROR_BAD_QUERY_SYNTAX); }
    v->db = db;
    parse_select(sql, &v->table, &v->where);
    g_free(sql);
    *phview = new_handle(K_VIEW, v);
    return ERROR_SUCCESS;
}

unsigned MsiViewExecute(MSIHANDLE hview, MSIHANDLE hrec)
{
    GError *err = NULL;
    struct view *v = get(hview, K_VIEW);
    struct rec *r = hrec ? get(hrec, K_REC) : NULL;
    if (!v || (hrec && !r)) return ERROR_INVALID_HANDLE;
    if (!libmsi_query_execute(v->query, r ? r->rec : NULL, &err)) return fail(err, ERROR_FUNCTION_FAILED);
    return ERROR_SUCCESS;
}

static int is_int_type(const char *t) { return t && (*t == 'i' || *t == 'I' || *t == 'j' || *t == 'J'); }
static int is_binary_type(const char *t) { return t && (*t == 'v' || *t == 'V'); }

/* Copies field `from` of src into field `to` of dst by the column type (binary fields are left out). */
static void copy_field(LibmsiRecord *dst, unsigned to, const LibmsiRecord *src, unsigned from, const char *type)
{
    if (libmsi_record_is_null(src, from) || is_binary_type(type)) return;
    if (is_int_type(type)) {
        libmsi_record_set_int(dst, to, libmsi_record_get_int(src, from));
    } else {
        gchar *s = libmsi_record_get_string(src, from);
        libmsi_record_set_string(dst, to, s);
        g_free(s);
    }
}

unsigned MsiViewFetch(MSIHANDLE hview, MSIHANDLE *phrec)
{
    GError *err = NULL;
    struct view *v = get(hview, K_VIEW);
    LibmsiRecord *rec, *types;
    struct rec *r;
    unsigned i, n;
    if (!phrec) return ERROR_INVALID_PARAMETER;
    *phrec = 0;
    if (!v) return ERROR_INVALID_HANDLE;
    rec = libmsi_query_fetch(v->query, &err);
    if (!rec) return fail(err, ERROR_NO_MORE_ITEMS);
    r = calloc(1, sizeof *r);
    r->rec = rec;
    n = libmsi_record_get_field_count(rec);
    r->fetched = libmsi_record_new(n);
    types = libmsi_query_get_column_info(v->query, LIBMSI_COL_INFO_TYPES, NULL);
    for (i = 1; i <= n; i++) {
        gchar *t = types ? libmsi_record_get_string(types, i) : NULL;
        copy_field(r->fetched, i, rec, i, t);
        g_free(t);
    }
    if (types) g_object_unref(types);
    *phrec = new_handle(K_REC, r);
    return ERROR_SUCCESS;
}

static void append(char **buf, size_t *len, const char *s)
{
    size_t n = strlen(s);
    *buf = realloc(*buf, *len + n + 1);
    memcpy(*buf + *len, s, n + 1);
    *len += n;
}

static unsigned run(LibmsiDatabase *db, const char *sql, LibmsiRecord *params, LibmsiRecord **first)
{
    GError *err = NULL;
    LibmsiQuery *q = libmsi_query_new(db, sql, &err);
    unsigned r = ERROR_SUCCESS;
    if (first) *first = NULL;
    if (getenv("MSI_STUB_DEBUG")) fprintf(stderr, "msi stand-in: %s\n", sql);
    if (!q) return fail(err, ERROR_BAD_QUERY_SYNTAX);
    if (!libmsi_query_execute(q, params, &err)) r = fail(err, ERROR_FUNCTION_FAILED);
    else if (first) *first = libmsi_query_fetch(q, NULL);
    libmsi_query_close(q, NULL);
    g_object_unref(q);
    return r;
}

static int name_in(LibmsiRecord *list, const char *name)
{
    unsigned i, n = list ? libmsi_record_get_field_count(list) : 0;
    for (i = 1; i <= n; i++) {
        gchar *s = libmsi_record_get_string(list, i);
        int same = s && strcmp(s, name) == 0;
        g_free(s);
        if (same) return (int)i;
    }
    return 0;
}

/* A key column changed: the row (found by `where`) is deleted and inserted again with the
 * view's columns taken from the record, as MSIMODIFY_REPLACE does for a new primary key. */
static unsigned reinsert_row(struct view *v, struct rec *r, LibmsiRecord *names, LibmsiRecord *types,
                             const char *where, LibmsiRecord *wherep)
{
    GError *err = NULL;
    char *sql = NULL;
    size_t len = 0;
    LibmsiQuery *q;
    LibmsiRecord *row = NULL, *rownames = NULL;
    unsigned i, n = libmsi_record_get_field_count(names), res = ERROR_FUNCTION_FAILED;
    append(&sql, &len, "SELECT * FROM `"); append(&sql, &len, v->table); append(&sql, &len, "` WHERE "); append(&sql, &len, where);
    if (getenv("MSI_STUB_DEBUG")) fprintf(stderr, "msi stand-in: %s\n", sql);
    q = libmsi_query_new(v->db, sql, &err);
    if (!q) { free(sql); return fail(err, ERROR_BAD_QUERY_SYNTAX); }
    if (libmsi_query_execute(q, wherep, &err)) {
        row = libmsi_query_fetch(q, NULL);
        rownames = libmsi_query_get_column_info(q, LIBMSI_COL_INFO_NAMES, NULL);
    } else fail(err, 0);
    libmsi_query_close(q, NULL);
    g_object_unref(q);
    if (row && rownames) {
        for (i = 1; i <= n; i++) {
            gchar *name = libmsi_record_get_string(names, i), *type = libmsi_record_get_string(types, i);
            int j = name_in(rownames, name);
            if (j && libmsi_record_is_null(r->rec, i)) libmsi_record_set_string(row, j, NULL);
            else if (j) copy_field(row, j, r->rec, i, type);
            g_free(name); g_free(type);
        }
        len = 0;
        append(&sql, &len, "DELETE FROM `"); append(&sql, &len, v->table); append(&sql, &len, "` WHERE "); append(&sql, &len, where);
        res = run(v->db, sql, wherep, NULL);
        if (res == ERROR_SUCCESS) {
            n = libmsi_record_get_field_count(rownames);
            len = 0;
            append(&sql, &len, "INSERT INTO `"); append(&sql, &len, v->table); append(&sql, &len, "` (");
            for (i = 1; i <= n; i++) {
                gchar *name = libmsi_record_get_string(rownames, i);
                append(&sql, &len, i > 1 ? ", `" : "`"); append(&sql, &len, name); append(&sql, &len, "`");
                g_free(name);
            }
            append(&sql, &len, ") VALUES (");
            for (i = 1; i <= n; i++) append(&sql, &len, i > 1 ? ", ?" : "?");
            append(&sql, &len, ")");
            res = run(v->db, sql, row, NULL);
        }
    }
    if (row) g_object_unref(row);
    if (rownames) g_object_unref(rownames);
    free(sql);
    return res;
}

/* MSIMODIFY_REPLACE: writes the record back to the row it was fetched from, found by the
 * fetched values of the view's columns and by the view's own condition. Changed columns are
 * updated; when a primary key column changed, the row is deleted and inserted anew. As in
 * msi.dll, it fails when the view lacks a primary key column of its table. */
static unsigned modify_replace(struct view *v, struct rec *r, LibmsiRecord *names, LibmsiRecord *types)
{
    unsigned n = libmsi_record_get_field_count(names), i, p = 0, w = 0, nset = 0, res;
    char *sql = NULL, *where = NULL;
    size_t len = 0, wlen = 0;
    int key_changed = 0;
    LibmsiRecord *params, *wherep, *keys;
    if (!r->fetched) return ERROR_FUNCTION_FAILED;
    keys = libmsi_database_get_primary_keys(v->db, v->table, NULL);
    for (i = 1; keys && i <= libmsi_record_get_field_count(keys); i++) {
        gchar *key = libmsi_record_get_string(keys, i);
        int in_view = key && name_in(names, key);
        g_free(key);
        if (!in_view) { g_object_unref(keys); return ERROR_FUNCTION_FAILED; }
    }
    params = libmsi_record_new(2 * n);
    wherep = libmsi_record_new(n);
    append(&sql, &len, "UPDATE `"); append(&sql, &len, v->table); append(&sql, &len, "` SET ");
    for (i = 1; i <= n; i++) {
        gchar *name = libmsi_record_get_string(names, i), *type = libmsi_record_get_string(types, i);
        int changed;
        if (is_binary_type(type)) { g_free(name); g_free(type); continue; }
        if (libmsi_record_is_null(r->rec, i) || libmsi_record_is_null(r->fetched, i))
            changed = libmsi_record_is_null(r->rec, i) != libmsi_record_is_null(r->fetched, i);
        else if (is_int_type(type))
            changed = libmsi_record_get_int(r->rec, i) != libmsi_record_get_int(r->fetched, i);
        else {
            gchar *a = libmsi_record_get_string(r->rec, i), *b = libmsi_record_get_string(r->fetched, i);
            changed = strcmp(a ? a : "", b ? b : "") != 0;
            g_free(a); g_free(b);
        }
        if (changed) {
            if (nset++) append(&sql, &len, ", ");
            append(&sql, &len, "`"); append(&sql, &len, name); append(&sql, &len, "` = ?");
            copy_field(params, ++p, r->rec, i, type);
            if (name_in(keys, name)) key_changed = 1;
        }
        g_free(name); g_free(type);
    }
    for (i = 1; i <= n; i++) {
        gchar *name = libmsi_record_get_string(names, i), *type = libmsi_record_get_string(types, i);
        if (!is_binary_type(type)) {
            append(&where, &wlen, wlen ? " AND `" : "`"); append(&where, &wlen, name);
            if (libmsi_record_is_null(r->fetched, i)) {
                append(&where, &wlen, "` IS NULL");
            } else {
                append(&where, &wlen, "` = ?");
                copy_field(params, ++p, r->fetched, i, type);
                copy_field(wherep, ++w, r->fetched, i, type);
            }
        }
        g_free(name); g_free(type);
    }
    if (v->where) { append(&where, &wlen, wlen ? " AND (" : "("); append(&where, &wlen, v->where); append(&where, &wlen, ")"); }
    if (nset == 0) res = ERROR_SUCCESS;
    else if (key_changed) res = reinsert_row(v, r, names, types, where, wherep);
    else {
        append(&sql, &len, " WHERE ");
        append(&sql, &len, where);
        res = run(v->db, sql, params, NULL);
    }
    if (res == ERROR_SUCCESS) {
        /* the row now holds the record's values */
        for (i = 1; i <= n; i++) {
            gchar *type = libmsi_record_get_string(types, i);
            if (libmsi_record_is_null(r->rec, i)) libmsi_record_set_string(r->fetched, i, NULL);
            else copy_field(r->fetched, i, r->rec, i, type);
            g_free(type);
        }
    }
    free(sql); free(where);
    if (keys) g_object_unref(keys);
    g_object_unref(params);
    g_object_unref(wherep);
    return res;
}

/* MSIMODIFY_ASSIGN: inserts the record, or replaces the row that has the same primary key. */
static unsigned modify_assign(struct view *v, struct rec *r, LibmsiRecord *names, LibmsiRecord *types)
{
    unsigned n = libmsi_record_get_field_count(names), nkeys, i, j, res;
    char *sql = NULL, *where = NULL, *cols = NULL;
    size_t len = 0, wlen = 0, clen = 0;
    LibmsiRecord *keys = libmsi_database_get_primary_keys(v->db, v->table, NULL), *params, *found = NULL;
    nkeys = keys ? libmsi_record_get_field_count(keys) : 0;
    params = libmsi_record_new(n);
    /* key columns of the view; a table without key information (_Storages, _Streams) is keyed on the first column */
    for (i = 1, j = 0; i <= n; i++) {
        gchar *name = libmsi_record_get_string(names, i), *type = libmsi_record_get_string(types, i);
        int key = nkeys == 0 ? i == 1 : 0;
        unsigned k;
        for (k = 1; k <= nkeys && !key; k++) {
            gchar *kn = libmsi_record_get_string(keys, k);
            key = kn && strcmp(kn, name) == 0;
            g_free(kn);
        }
        if (key) {
            append(&where, &wlen, wlen ? " AND `" : "`"); append(&where, &wlen, name); append(&where, &wlen, "` = ?");
            append(&cols, &clen, clen ? ", `" : "`"); append(&cols, &clen, name); append(&cols, &clen, "`");
            copy_field(params, ++j, r->rec, i, type);
        }
        g_free(name); g_free(type);
    }
    if (keys) g_object_unref(keys);
    if (!where) { g_object_unref(params); return ERROR_FUNCTION_FAILED; }
    append(&sql, &len, "SELECT "); append(&sql, &len, cols); append(&sql, &len, " FROM `"); append(&sql, &len, v->table); append(&sql, &len, "` WHERE "); append(&sql, &len, where);
    res = run(v->db, sql, params, &found);
    if (res == ERROR_SUCCESS && found) {
        g_object_unref(found);
        len = 0;
        append(&sql, &len, "DELETE FROM `"); append(&sql, &len, v->table); append(&sql, &len, "` WHERE "); append(&sql, &len, where);
        res = run(v->db, sql, params, NULL);
    }
    if (res == ERROR_SUCCESS) {
        len = 0;
        append(&sql, &len, "INSERT INTO `"); append(&sql, &len, v->table); append(&sql, &len, "` (");
        for (i = 1; i <= n; i++) {
            gchar *name = libmsi_record_get_string(names, i);
            append(&sql, &len, i > 1 ? ", `" : "`"); append(&sql, &len, name); append(&sql, &len, "`");
            g_free(name);
        }
        append(&sql, &len, ") VALUES (");
        for (i = 1; i <= n; i++) append(&sql, &len, i > 1 ? ", ?" : "?");
        append(&sql, &len, ")");
        /* the record itself gives the values, streams included */
        res = run(v->db, sql, r->rec, NULL);
    }
    free(sql); free(where); free(cols);
    g_object_unref(params);
    return res;
}

unsigned MsiViewModify(MSIHANDLE hview, int mode, MSIHANDLE hrec)
{
    struct view *v = get(hview, K_VIEW);
    struct rec *r = get(hrec, K_REC);
    LibmsiRecord *names, *types;
    unsigned res;
    if (!v || !r) return ERROR_INVALID_HANDLE;
    if (!v->table) return ERROR_FUNCTION_FAILED;
    if (mode != 3 && mode != 4) return ERROR_CALL_NOT_IMPLEMENTED;
    names = libmsi_query_get_column_info(v->query, LIBMSI_COL_INFO_NAMES, NULL);
    types = libmsi_query_get_column_info(v->query, LIBMSI_COL_INFO_TYPES, NULL);
    if (!names || !types) res = ERROR_FUNCTION_FAILED;
    else if (mode == 4) res = modify_replace(v, r, names, types);
    else res = modify_assign(v, r, names, types);
    if (names) g_object_unref(names);
    if (types) g_object_unref(types);
    return res;
}

unsigned MsiViewClose(MSIHANDLE hview)
{
    struct view *v = get(hview, K_VIEW);
    if (!v) return ERROR_INVALID_HANDLE;
    libmsi_query_close(v->query, NULL);
    return ERROR_SUCCESS;
}

/* ---- records ---- */

MSIHANDLE MsiCreateRecord(unsigned count)
{
    struct rec *r = calloc(1, sizeof *r);
    r->rec = libmsi_record_new(count);
    return new_handle(K_REC, r);
}

unsigned MsiRecordGetStringW(MSIHANDLE hrec, unsigned field, gunichar2 *buf, uint32_t *pcch)
{
    struct rec *r = get(hrec, K_REC);
    gchar *s;
    unsigned res;
    if (!r) return ERROR_INVALID_HANDLE;
    s = libmsi_record_get_string(r->rec, field);
    res = put_w(s, buf, pcch);
    g_free(s);
    return res;
}

unsigned MsiRecordSetStringW(MSIHANDLE hrec, unsigned field, const gunichar2 *value)
{
    struct rec *r = get(hrec, K_REC);
    char *s;
    gboolean ok;
    if (!r) return ERROR_INVALID_HANDLE;
    s = utf8(value);
    ok = libmsi_record_set_string(r->rec, field, s && *s ? s : NULL);
    g_free(s);
    return ok ? ERROR_SUCCESS : ERROR_INVALID_PARAMETER;
}

int MsiRecordGetInteger(MSIHANDLE hrec, unsigned field)
{
    struct rec *r = get(hrec, K_REC);
    if (!r || libmsi_record_is_null(r->rec, field)) return MSI_NULL_INTEGER;
    return libmsi_record_get_int(r->rec, field);
}

unsigned MsiRecordSetInteger(MSIHANDLE hrec, unsigned field, int value)
{
    struct rec *r = get(hrec, K_REC);
    if (!r) return ERROR_INVALID_HANDLE;
    return libmsi_record_set_int(r->rec, field, value) ? ERROR_SUCCESS : ERROR_INVALID_PARAMETER;
}

unsigned MsiRecordSetStreamW(MSIHANDLE hrec, unsigned field, const gunichar2 *path)
{
    struct rec *r = get(hrec, K_REC);
    char *p;
    gboolean ok;
    if (!r) return ERROR_INVALID_HANDLE;
    p = utf8(path);
    ok = p && libmsi_record_load_stream(r->rec, field, p);
    g_free(p);
    return ok ? ERROR_SUCCESS : ERROR_INVALID_PARAMETER;
}

/* ---- summary information ---- */

static unsigned summary_open(MSIHANDLE hdb, unsigned update_count, MSIHANDLE *phsi)
{
    GError *err = NULL;
    LibmsiDatabase *db = get(hdb, K_DB);
    LibmsiSummaryInfo *si;
    if (!db) return ERROR_INVALID_HANDLE;
    if (!phsi) return ERROR_INVALID_PARAMETER;
    si = libmsi_summary_info_new(db, update_count, &err);
    if (!si) return fail(err, ERROR_FUNCTION_FAILED);
    *phsi = new_handle(K_SUMMARY, si);
    return ERROR_SUCCESS;
}

unsigned MsiGetSummaryInformationW(MSIHANDLE hdb, const gunichar2 *path, unsigned update_count, MSIHANDLE *phsi)
{
    (void)path; /* with a database handle the path is not used */
    return summary_open(hdb, update_count, phsi);
}

unsigned MsiGetSummaryInformation(MSIHANDLE hdb, const char *path, unsigned update_count, MSIHANDLE *phsi)
{
    (void)path;
    return summary_open(hdb, update_count, phsi);
}

/* Reads a property; text is handed to put (UTF-16 or UTF-8 copy). */
static unsigned summary_get(MSIHANDLE hsi, unsigned pid, unsigned *type, int *ival, FILETIME *ft,
                            unsigned (*put)(const char *, void *, uint32_t *), void *buf, uint32_t *pcch)
{
    GError *err = NULL;
    LibmsiSummaryInfo *si = get(hsi, K_SUMMARY);
    int t;
    if (!si) return ERROR_INVALID_HANDLE;
    t = libmsi_summary_info_get_property_type(si, pid, &err);
    if (err) return fail(err, ERROR_INVALID_PARAMETER);
    switch (t) {
    case LIBMSI_PROPERTY_TYPE_INT:
        if (type) *type = pid == 1 ? VT_I2 : VT_I4;
        if (ival) *ival = libmsi_summary_info_get_int(si, pid, NULL);
        return ERROR_SUCCESS;
    case LIBMSI_PROPERTY_TYPE_STRING:
        if (type) *type = VT_LPSTR;
        return put(libmsi_summary_info_get_string(si, pid, NULL), buf, pcch);
    case LIBMSI_PROPERTY_TYPE_FILETIME: {
        uint64_t v = libmsi_summary_info_get_filetime(si, pid, NULL);
        if (type) *type = VT_FILETIME;
        if (ft) { ft->low = (uint32_t)v; ft->high = (uint32_t)(v >> 32); }
        return ERROR_SUCCESS;
    }
    default:
        if (type) *type = VT_EMPTY;
        return ERROR_SUCCESS;
    }
}

static unsigned put_w_any(const char *s, void *buf, uint32_t *pcch) { return put_w(s, buf, pcch); }
static unsigned put_a_any(const char *s, void *buf, uint32_t *pcch) { return put_a(s, buf, pcch); }

unsigned MsiSummaryInfoGetPropertyW(MSIHANDLE hsi, unsigned pid, unsigned *type, int *ival, FILETIME *ft, gunichar2 *buf, uint32_t *pcch)
{
    return summary_get(hsi, pid, type, ival, ft, put_w_any, buf, pcch);
}

unsigned MsiSummaryInfoGetProperty(MSIHANDLE hsi, unsigned pid, unsigned *type, int *ival, FILETIME *ft, char *buf, uint32_t *pcch)
{
    return summary_get(hsi, pid, type, ival, ft, put_a_any, buf, pcch);
}

static unsigned summary_set(MSIHANDLE hsi, unsigned pid, unsigned type, int ival, const FILETIME *ft, const char *text)
{
    GError *err = NULL;
    LibmsiSummaryInfo *si = get(hsi, K_SUMMARY);
    gboolean ok;
    if (!si) return ERROR_INVALID_HANDLE;
    switch (type) {
    case VT_I2: case VT_I4: ok = libmsi_summary_info_set_int(si, pid, ival, &err); break;
    case VT_LPSTR: ok = libmsi_summary_info_set_string(si, pid, text ? text : "", &err); break;
    case VT_FILETIME:
        if (!ft) return ERROR_INVALID_PARAMETER;
        ok = libmsi_summary_info_set_filetime(si, pid, ((uint64_t)ft->high << 32) | ft->low, &err);
        break;
    default: return ERROR_DATATYPE_MISMATCH;
    }
    return ok ? ERROR_SUCCESS : fail(err, ERROR_DATATYPE_MISMATCH);
}

unsigned MsiSummaryInfoSetPropertyW(MSIHANDLE hsi, unsigned pid, unsigned type, int ival, const FILETIME *ft, const gunichar2 *value)
{
    char *s = utf8(value);
    unsigned r = summary_set(hsi, pid, type, ival, ft, s);
    g_free(s);
    return r;
}

unsigned MsiSummaryInfoSetProperty(MSIHANDLE hsi, unsigned pid, unsigned type, int ival, const FILETIME *ft, const char *value)
{
    return summary_set(hsi, pid, type, ival, ft, value);
}

unsigned MsiSummaryInfoPersist(MSIHANDLE hsi)
{
    GError *err = NULL;
    LibmsiSummaryInfo *si = get(hsi, K_SUMMARY);
    if (!si) return ERROR_INVALID_HANDLE;
    if (!libmsi_summary_info_persist(si, &err)) return fail(err, ERROR_FUNCTION_FAILED);
    return ERROR_SUCCESS;
}

/* ---- handles ---- */

unsigned MsiCloseHandle(MSIHANDLE h)
{
    struct handle e;
    if (h == 0) return ERROR_SUCCESS;
    pthread_mutex_lock(&lock);
    if (h > nhandles || handles[h - 1].kind == K_FREE) { pthread_mutex_unlock(&lock); return ERROR_INVALID_HANDLE; }
    e = handles[h - 1];
    handles[h - 1].kind = K_FREE;
    handles[h - 1].obj = NULL;
    pthread_mutex_unlock(&lock);
    switch (e.kind) {
    case K_VIEW: {
        struct view *v = e.obj;
        libmsi_query_close(v->query, NULL);
        g_object_unref(v->query);
        free(v->table); free(v->where); free(v);
        break;
    }
    case K_REC: {
        struct rec *r = e.obj;
        g_object_unref(r->rec);
        if (r->fetched) g_object_unref(r->fetched);
        free(r);
        break;
    }
    default:
        g_object_unref(e.obj);
        break;
    }
    return ERROR_SUCCESS;
}
