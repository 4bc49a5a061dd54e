/*
 * Stand-in for the native SQLite.Interop library of System.Data.SQLite 1.0.115.5,
 * which the package ships only for linux-x64. The plain sqlite3_* entries are mapped
 * straight to Debian's libsqlite3 by System.Data.SQLite.dll.config (a Mono dllmap);
 * the *_interop and interop_* entries are the small wrappers below, built by gcc
 * against libsqlite3. Each returns string lengths through its int* out-parameters.
 */
#include <sqlite3.h>
#include <stdint.h>
#include <string.h>

static int len8(const char *s) { return s ? (int)strlen(s) : 0; }

static int len16(const void *s)
{
    const uint16_t *p = (const uint16_t *)s;
    int n = 0;
    if (!p) return 0;
    while (p[n]) n++;
    return n;
}

/* last_rows_affected(): rows changed by the connection's last statement (used by the EF6 provider's SQL). */
static void last_rows_affected(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    (void)argc; (void)argv;
    sqlite3_result_int(ctx, sqlite3_changes(sqlite3_context_db_handle(ctx)));
}

/* Byte offset of the n-th (0-based) UTF-8 character, or -1 past the end. */
static int utf8_offset(const unsigned char *s, int bytes, int n)
{
    int i = 0;
    while (n > 0 && i < bytes) {
        i++;
        while (i < bytes && (s[i] & 0xC0) == 0x80) i++;
        n--;
    }
    return n == 0 ? i : -1;
}

static int utf8_chars(const unsigned char *s, int bytes)
{
    int n = 0, i;
    for (i = 0; i < bytes; i++) if ((s[i] & 0xC0) != 0x80) n++;
    return n;
}

/* charindex(needle, haystack[, start]): 1-based character position of needle, 0 when absent. */
static void charindex(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    const unsigned char *needle, *hay;
    int nlen, hlen, start = 1, from, i;
    if (sqlite3_value_type(argv[0]) == SQLITE_NULL || sqlite3_value_type(argv[1]) == SQLITE_NULL) {
        sqlite3_result_null(ctx);
        return;
    }
    needle = sqlite3_value_text(argv[0]);
    nlen = sqlite3_value_bytes(argv[0]);
    hay = sqlite3_value_text(argv[1]);
    hlen = sqlite3_value_bytes(argv[1]);
    if (argc > 2 && sqlite3_value_type(argv[2]) != SQLITE_NULL) start = sqlite3_value_int(argv[2]);
    if (start < 1) start = 1;
    from = utf8_offset(hay, hlen, start - 1);
    if (from < 0) {
        sqlite3_result_int(ctx, 0);
        return;
    }
    for (i = from; i + nlen <= hlen; i++) {
        if ((hay[i] & 0xC0) == 0x80) continue;
        if (memcmp(hay + i, needle, nlen) == 0) {
            sqlite3_result_int(ctx, utf8_chars(hay, i) + 1);
            return;
        }
    }
    sqlite3_result_int(ctx, 0);
}

static void register_functions(sqlite3 *db)
{
    sqlite3_create_function(db, "last_rows_affected", 0, SQLITE_UTF8, 0, last_rows_affected, 0, 0);
    sqlite3_create_function(db, "charindex", 2, SQLITE_UTF8, 0, charindex, 0, 0);
    sqlite3_create_function(db, "charindex", 3, SQLITE_UTF8, 0, charindex, 0, 0);
}

int sqlite3_open_interop(const char *filename, const char *vfs, int flags, int extFuncs, sqlite3 **db)
{
    int rc;
    (void)extFuncs;
    rc = sqlite3_open_v2(filename, db, flags, vfs);
    if (rc == SQLITE_OK) register_functions(*db);
    return rc;
}

int sqlite3_open16_interop(const char *filename, const char *vfs, int flags, int extFuncs, sqlite3 **db)
{
    return sqlite3_open_interop(filename, vfs, flags, extFuncs, db);
}

int sqlite3_close_interop(sqlite3 *db) { return sqlite3_close_v2(db); }
int sqlite3_finalize_interop(sqlite3_stmt *stmt) { return sqlite3_finalize(stmt); }
int sqlite3_reset_interop(sqlite3_stmt *stmt) { return sqlite3_reset(stmt); }
int sqlite3_changes_interop(sqlite3 *db) { return sqlite3_changes(db); }
int sqlite3_backup_finish_interop(sqlite3_backup *backup) { return sqlite3_backup_finish(backup); }
int sqlite3_blob_close_interop(sqlite3_blob *blob) { return sqlite3_blob_close(blob); }
int sqlite3_malloc_size_interop(void *p) { return (int)sqlite3_msize(p); }

int sqlite3_prepare_interop(sqlite3 *db, const char *sql, int nbytes, sqlite3_stmt **stmt, const char **remain, int *nremain)
{
    const char *tail = 0;
    int rc = sqlite3_prepare_v2(db, sql, nbytes, stmt, &tail);
    *remain = tail;
    *nremain = tail ? nbytes - (int)(tail - sql) : 0;
    return rc;
}

const char *sqlite3_errmsg_interop(sqlite3 *db, int *len) { const char *s = sqlite3_errmsg(db); *len = len8(s); return s; }

#define TEXT8(name, call) \
    const char *name(sqlite3_stmt *stmt, int i, int *len) { const char *s = (const char *)call(stmt, i); *len = len8(s); return s; }
#define TEXT16(name, call) \
    const void *name(sqlite3_stmt *stmt, int i, int *len) { const void *s = call(stmt, i); *len = len16(s); return s; }

TEXT8(sqlite3_bind_parameter_name_interop, sqlite3_bind_parameter_name)
TEXT8(sqlite3_column_name_interop, sqlite3_column_name)
TEXT16(sqlite3_column_name16_interop, sqlite3_column_name16)
TEXT8(sqlite3_column_decltype_interop, sqlite3_column_decltype)
TEXT16(sqlite3_column_decltype16_interop, sqlite3_column_decltype16)
TEXT8(sqlite3_column_database_name_interop, sqlite3_column_database_name)
TEXT16(sqlite3_column_database_name16_interop, sqlite3_column_database_name16)
TEXT8(sqlite3_column_table_name_interop, sqlite3_column_table_name)
TEXT16(sqlite3_column_table_name16_interop, sqlite3_column_table_name16)
TEXT8(sqlite3_column_origin_name_interop, sqlite3_column_origin_name)
TEXT16(sqlite3_column_origin_name16_interop, sqlite3_column_origin_name16)

const unsigned char *sqlite3_column_text_interop(sqlite3_stmt *stmt, int i, int *len)
{
    const unsigned char *s = sqlite3_column_text(stmt, i);
    *len = sqlite3_column_bytes(stmt, i);
    return s;
}

const void *sqlite3_column_text16_interop(sqlite3_stmt *stmt, int i, int *len)
{
    const void *s = sqlite3_column_text16(stmt, i);
    *len = sqlite3_column_bytes16(stmt, i) / 2;
    return s;
}

const unsigned char *sqlite3_value_text_interop(sqlite3_value *v, int *len)
{
    const unsigned char *s = sqlite3_value_text(v);
    *len = sqlite3_value_bytes(v);
    return s;
}

const void *sqlite3_value_text16_interop(sqlite3_value *v, int *len)
{
    const void *s = sqlite3_value_text16(v);
    *len = sqlite3_value_bytes16(v) / 2;
    return s;
}

int sqlite3_table_column_metadata_interop(sqlite3 *db, const char *dbName, const char *table, const char *column,
    const char **dataType, const char **collSeq, int *notNull, int *primaryKey, int *autoInc, int *dtLen, int *csLen)
{
    int rc = sqlite3_table_column_metadata(db, dbName, table, column, dataType, collSeq, notNull, primaryKey, autoInc);
    *dtLen = len8(*dataType);
    *csLen = len8(*collSeq);
    return rc;
}

int sqlite3_create_function_interop(sqlite3 *db, const char *name, int nargs, int type, void *user,
    void (*func)(sqlite3_context *, int, sqlite3_value **), void (*step)(sqlite3_context *, int, sqlite3_value **),
    void (*final)(sqlite3_context *), int needCollSeq)
{
    (void)needCollSeq;
    return sqlite3_create_function(db, name, nargs, type, user, func, step, final);
}

/* Collation-sequence and cursor internals of the original library are not available through the public API. */
const char *sqlite3_context_collseq_interop(sqlite3_context *ctx, int *type, int *enc, int *len)
{
    (void)ctx;
    *type = 0; *enc = 0; *len = 0;
    return 0;
}

int sqlite3_context_collcompare_interop(sqlite3_context *ctx, const void *p1, int l1, const void *p2, int l2)
{
    (void)ctx; (void)p1; (void)l1; (void)p2; (void)l2;
    return 0;
}

int sqlite3_cursor_rowid_interop(sqlite3_stmt *stmt, int cursor, sqlite3_int64 *rowid)
{
    (void)stmt; (void)cursor; *rowid = 0;
    return SQLITE_ERROR;
}

int sqlite3_table_cursor_interop(sqlite3_stmt *stmt, int db, int page) { (void)stmt; (void)db; (void)page; return -1; }

int sqlite3_index_column_info_interop(sqlite3 *db, const char *catalog, const char *index, const char *column,
    int *sortOrder, int *onError, const char **collation, int *colllen)
{
    (void)db; (void)catalog; (void)index; (void)column;
    *sortOrder = 0; *onError = 0; *collation = 0; *colllen = 0;
    return SQLITE_ERROR;
}

const char *interop_libversion(void) { return sqlite3_libversion(); }
const char *interop_sourceid(void) { return sqlite3_sourceid(); }
int interop_compileoption_used(const char *name) { return sqlite3_compileoption_used(name); }
const char *interop_compileoption_get(int n) { return sqlite3_compileoption_get(n); }
