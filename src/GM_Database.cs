/*
 * Defines the supported database kinds and a plain structure holding one connection's settings,
 * with server, port and database name all kept as strings.
 */
using GlobalMapper.Types;

namespace GlobalMapper
{
    namespace Database
    {
        public enum GM_db_type_t8 : byte
        {
            DB_TYPE_ARCSDE = 0,
            DB_TYPE_MYSQL,
            DB_TYPE_ORACLE,
            DB_TYPE_POSTGIS,
            DB_TYPE_MSSQL,
            /// <summary>
            /// Equals 5, the count of database kinds above it.
            /// </summary>
            DB_NUM_TYPES
        };
        public struct GM_DBConnectionParams_t
        {
            public GM_db_type_t8 mDbType;
            public string mConnectionName;
            public string mServer;
            public string mPort;
            public string mDbName;
            public string mUserName;
            public string mPassword;
            public bool museOSAuthentication;
        };
    };
};
