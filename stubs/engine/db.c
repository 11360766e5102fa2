/*
 * Stand-in for the native mapping engine (not the engine itself): database connections and
 * table lists, handed to the servers' own client libraries: PostGIS connections to PostgreSQL
 * through libpq, MySQL connections to MariaDB through libmariadb. The other types (ArcSDE,
 * Oracle, SQL Server) cannot be had here and answer Error_NotSupported.
 *
 * A connection string is KEY={value} pairs separated by ';' (a '}' in a value is doubled):
 *   TYPE={POSTGIS};NAME={...};SERVER={...};PORT={...};DATABASE={...};USER={...};PASSWORD={...};OSAUTH={0|1}
 * With OS authentication no user or password is sent: the server knows the caller by the OS user.
 * The selection dialogs are stand-ins that take every table (GM_DBSelectTable) or the first one
 * (GM_DBSelectExportTable). A database file is one that holds an SQLite database.
 */
#include "gm.h"

#include <libpq-fe.h>
#include <mysql.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum { DB_TYPE_ARCSDE, DB_TYPE_MYSQL, DB_TYPE_ORACLE, DB_TYPE_POSTGIS, DB_TYPE_MSSQL, DB_NUM_TYPES };
static const char *kTypes[DB_NUM_TYPES] = { "ARCSDE", "MYSQL", "ORACLE", "POSTGIS", "MSSQL" };

typedef struct {
    uint8_t DbType;
    const char *ConnectionName, *Server, *Port, *DbName, *UserName, *Password;
    int32_t UseOSAuthentication;
} GM_DBConnectionParams_t;
SIZE_CHECK(GM_DBConnectionParams_t, 64);

typedef struct {
    char **Names;
    uint32_t Count;
} TableList;

enum { Key_Type, Key_Name, Key_Server, Key_Port, Key_Database, Key_User, Key_Password, Key_OSAuth, Key_Count };
static const char *kKeys[Key_Count] = { "TYPE", "NAME", "SERVER", "PORT", "DATABASE", "USER", "PASSWORD", "OSAUTH" };

static size_t append(char *aOut, size_t aUsed, size_t aSize, const char *aKey, const char *aValue)
{
    char piece[4096];
    size_t n = (size_t)snprintf(piece, sizeof(piece), "%s%s={", aUsed ? ";" : "", aKey);
    for (const char *c = aValue ? aValue : ""; *c && n + 3 < sizeof(piece); c++) {
        piece[n++] = *c;
        if (*c == '}')
            piece[n++] = '}';
    }
    piece[n++] = '}';
    piece[n] = '\0';
    if (aUsed + n < aSize)
        memcpy(aOut + aUsed, piece, n + 1);
    return aUsed + n;
}

EXPORT GM_Error_t32 GM_DBMakeConnectionString(char *aConnectionStr, uint32_t aBufferLength, const GM_DBConnectionParams_t *aParams)
{
    if (aConnectionStr == NULL || aBufferLength == 0 || aParams == NULL || aParams->DbType >= DB_NUM_TYPES)
        return Error_InvalidParam;
    const char *values[Key_Count] = { kTypes[aParams->DbType], aParams->ConnectionName, aParams->Server, aParams->Port,
                                      aParams->DbName, aParams->UserName, aParams->Password,
                                      aParams->UseOSAuthentication ? "1" : "0" };
    size_t used = 0;
    aConnectionStr[0] = '\0';
    for (int k = 0; k < Key_Count; k++)
        used = append(aConnectionStr, used, aBufferLength, kKeys[k], values[k]);
    return used < aBufferLength ? Error_None : Error_InvalidParam;
}

/* Splits a connection string into its values (malloc'd, NULL where missing); 0 when malformed. */
static int parse(const char *aText, char *aValues[Key_Count])
{
    memset(aValues, 0, sizeof(char *) * Key_Count);
    for (const char *at = aText; at && *at;) {
        const char *eq = strstr(at, "={");
        if (eq == NULL)
            return 0;
        char *value = malloc(strlen(eq) + 1), *out = value;
        const char *c = eq + 2;
        for (; *c && !(c[0] == '}' && c[1] != '}'); c++) {
            *out++ = *c;
            if (c[0] == '}')
                c++;
        }
        *out = '\0';
        for (int k = 0; k < Key_Count; k++)
            if ((size_t)(eq - at) == strlen(kKeys[k]) && strncasecmp(at, kKeys[k], (size_t)(eq - at)) == 0 && !aValues[k]) {
                aValues[k] = value;
                value = NULL;
            }
        free(value);
        if (*c != '}')
            return 0;
        at = c[1] == ';' ? c + 2 : c + 1;
    }
    return aValues[Key_Type] != NULL;
}

static void free_values(char *aValues[Key_Count])
{
    for (int k = 0; k < Key_Count; k++)
        free(aValues[k]);
}

static int type_of(const char *aName)
{
    for (int t = 0; t < DB_NUM_TYPES; t++)
        if (strcasecmp(aName, kTypes[t]) == 0)
            return t;
    return -1;
}

static void add_table(TableList *aList, const char *aName)
{
    aList->Names = gm_grow(aList->Names, aList->Count + 1, sizeof(char *));
    aList->Names[aList->Count++] = gm_strdup(aName);
}

/* Connects as the string says and, when aList is given, lists the database's tables. */
static GM_Error_t32 connect_db(const char *aConnectionStr, TableList *aList)
{
    char *v[Key_Count];
    if (aConnectionStr == NULL || !parse(aConnectionStr, v)) {
        free_values(v);
        return Error_InvalidParam;
    }
    int type = type_of(v[Key_Type]), osAuth = v[Key_OSAuth] && strcmp(v[Key_OSAuth], "1") == 0;
    const char *user = osAuth ? NULL : v[Key_User], *password = osAuth ? NULL : v[Key_Password];
    GM_Error_t32 err = Error_NotSupported;
    if (type == DB_TYPE_POSTGIS) {
        const char *keys[] = { "host", "port", "dbname", "user", "password", "connect_timeout", NULL };
        const char *values[] = { v[Key_Server], v[Key_Port], v[Key_Database], user, password, "10", NULL };
        PGconn *conn = PQconnectdbParams(keys, values, 0);
        err = PQstatus(conn) == CONNECTION_OK ? Error_None : Error_UnableToConnectToDB;
        if (err == Error_None && aList) {
            PGresult *result = PQexec(conn, "SELECT CASE WHEN table_schema = 'public' THEN table_name "
                                            "ELSE table_schema || '.' || table_name END FROM information_schema.tables "
                                            "WHERE table_type = 'BASE TABLE' AND table_schema NOT IN ('pg_catalog', 'information_schema') "
                                            "ORDER BY 1");
            err = PQresultStatus(result) == PGRES_TUPLES_OK ? Error_None : Error_UnableToConnectToDB;
            for (int r = 0; err == Error_None && r < PQntuples(result); r++)
                add_table(aList, PQgetvalue(result, r, 0));
            PQclear(result);
        }
        PQfinish(conn);
    } else if (type == DB_TYPE_MYSQL) {
        MYSQL *conn = mysql_init(NULL);
        unsigned timeout = 10;
        mysql_options(conn, MYSQL_OPT_CONNECT_TIMEOUT, &timeout);
        err = mysql_real_connect(conn, v[Key_Server], user, password, v[Key_Database],
                                 v[Key_Port] ? (unsigned)atoi(v[Key_Port]) : 0, NULL, 0) ? Error_None : Error_UnableToConnectToDB;
        if (err == Error_None && aList) {
            MYSQL_RES *result = mysql_query(conn, "SHOW FULL TABLES WHERE Table_type = 'BASE TABLE'") == 0
                              ? mysql_store_result(conn) : NULL;
            MYSQL_ROW row;
            err = result ? Error_None : Error_UnableToConnectToDB;
            while (result && (row = mysql_fetch_row(result)) != NULL)
                add_table(aList, row[0]);
            if (result)
                mysql_free_result(result);
        }
        mysql_close(conn);
    }
    free_values(v);
    return err;
}

EXPORT GM_Error_t32 GM_DBTestConnection(const char *aConnectionStr)
{
    return connect_db(aConnectionStr, NULL);
}

EXPORT GM_Error_t32 GM_DBGetTableList(TableList **aTableList, const char *aConnectionInfo)
{
    if (aTableList == NULL)
        return Error_InvalidParam;
    TableList *list = calloc(1, sizeof(TableList));
    GM_Error_t32 err = connect_db(aConnectionInfo, list);
    *aTableList = list;
    return err;
}

EXPORT GM_Error_t32 GM_DBSelectTable(TableList **aTableList, const char *aConnectionStr)
{
    return GM_DBGetTableList(aTableList, aConnectionStr);
}

EXPORT GM_Error_t32 GM_DBTableList_Free(TableList **aTableList)
{
    if (aTableList == NULL || *aTableList == NULL)
        return Error_InvalidParam;
    for (uint32_t i = 0; i < (*aTableList)->Count; i++)
        free((*aTableList)->Names[i]);
    free((*aTableList)->Names);
    free(*aTableList);
    *aTableList = NULL;
    return Error_None;
}

EXPORT GM_Error_t32 GM_DBTableList_GetCount(uint32_t *aCount, const TableList *aTableList)
{
    if (aCount == NULL || aTableList == NULL)
        return Error_InvalidParam;
    *aCount = aTableList->Count;
    return Error_None;
}

/* The buffer holds 256 characters, as the library gives it. */
EXPORT GM_Error_t32 GM_DBTableList_GetTableName(char *aTableName, uint32_t aIndex, const TableList *aTableList)
{
    if (aTableName == NULL || aTableList == NULL || aIndex >= aTableList->Count)
        return Error_InvalidParam;
    snprintf(aTableName, 256, "%s", aTableList->Names[aIndex]);
    return Error_None;
}

/* The table name comes back malloc'd (the library frees it), at most aBufferLength - 1 long. */
EXPORT GM_Error_t32 GM_DBSelectExportTable(char *aTable, uint32_t aBufferLength, uint8_t *aTableExists, const char *aConnectionStr)
{
    TableList list = { NULL, 0 };
    if (aTable == NULL || aTableExists == NULL || aBufferLength == 0)
        return Error_InvalidParam;
    aTable[0] = '\0';
    *aTableExists = 0;
    GM_Error_t32 err = connect_db(aConnectionStr, &list);
    if (err == Error_None && list.Count == 0)
        err = Error_NothingFound;
    if (err == Error_None) {
        snprintf(aTable, aBufferLength, "%s", list.Names[0]);
        *aTableExists = 1;
    }
    for (uint32_t i = 0; i < list.Count; i++)
        free(list.Names[i]);
    free(list.Names);
    return err;
}

EXPORT uint8_t GM_DBIsDatabaseFile(const char *aFileName)
{
    char head[16] = { 0 };
    FILE *file = aFileName ? fopen(aFileName, "rb") : NULL;
    size_t n = file ? fread(head, 1, sizeof(head), file) : 0;
    if (file)
        fclose(file);
    return n == sizeof(head) && memcmp(head, "SQLite format 3", 16) == 0;
}
