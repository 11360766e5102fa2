/*
 * Checks the database helpers end to end. Connection turns a parameter set into a connection
 * string, and the tests then probe that string, list and free its tables, and ask the export table
 * chooser for a name. The refusal test covers a wrong password on each server, a database type the
 * helpers do not support, a too small string limit, and telling a text file from a file SQLite
 * really wrote.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using GlobalMapper;
using GlobalMapper.Database;
using GlobalMapper.Types;
using Xunit;

namespace MapSdk.Tests
{
    /// <summary>
    /// Against the PostgreSQL and MariaDB servers that .ci/run starts on this machine, each with a
    /// database mapsdk (user mapsdk, password mapsdk) holding the tables roads and towns.
    /// </summary>
    public class DatabaseTests : IClassFixture<TestFiles>
    {
        private const string Host = "127.0.0.1";
        /// <summary>
        /// Gives the temporary files used here: a text file to probe and the path SQLite writes its
        /// database to.
        /// </summary>
        private readonly TestFiles mFiles;

        public DatabaseTests(TestFiles aFiles)
        {
            mFiles = aFiles;
        }

        /// <summary>
        /// Only the type, port and password vary; the build must return Error_None, and 512 is the
        /// limit passed for the string.
        /// </summary>
        private static string Connection(GM_db_type_t8 aType, string aPort, string aPassword = "mapsdk")
        {
            var parms = new GM_DBConnectionParams_t { mDbType = aType, mConnectionName = "tests", mServer = Host, mPort = aPort, mDbName = "mapsdk", mUserName = "mapsdk", mPassword = aPassword };
            Assert.Equal(GM_Error_t32.Error_None, GM_DBUtil.DBMakeConnectionString(out string connection, 512, parms));
            return connection;
        }

        [Theory]
        [InlineData(GM_db_type_t8.DB_TYPE_POSTGIS, "5432")]
        [InlineData(GM_db_type_t8.DB_TYPE_MYSQL, "3306")]
        public void TheTablesOfADatabaseAreListed(GM_db_type_t8 aType, string aPort)
        {
            string connection = Connection(aType, aPort);
            Assert.Equal(GM_Error_t32.Error_None, GM_DBUtil.DBTestConnection(connection));
            // The list comes back as a native handle; names are read by index from 0 to count - 1
            // and must be exactly roads, then towns.
            Assert.Equal(GM_Error_t32.Error_None, GM_DBUtil.DBGetTableList(out IntPtr list, connection));
            GM_DBUtil.DBTableList_GetCount(out uint count, list);
            Assert.Equal(new[] { "roads", "towns" }, Enumerable.Range(0, (int)count).Select(i =>
            {
                GM_DBUtil.DBTableList_GetTableName(out string name, (uint)i, list);
                return name;
            }));
            // An index equal to count, one past the last name, is refused with Error_InvalidParam.
            Assert.Equal(GM_Error_t32.Error_InvalidParam, GM_DBUtil.DBTableList_GetTableName(out string past, count, list));
            // Free takes the handle by ref, and the test expects it set back to zero.
            Assert.Equal(GM_Error_t32.Error_None, GM_DBUtil.DBTableList_Free(ref list));
            Assert.Equal(IntPtr.Zero, list);

            // With a limit of 4 the test expects the three letters roa back and exists set to
            // true.
            Assert.Equal(GM_Error_t32.Error_None, GM_DBUtil.DBSelectExportTable(out string table, 4, out bool exists, connection));
            Assert.Equal(("roa", true), (table, exists));
        }

        /// <summary>
        /// SQLite is called directly only to produce a genuine database file for DBIsDatabaseFile.
        /// </summary>
        [DllImport("libsqlite3.so.0")]
        private static extern int sqlite3_open(string aFilename, out IntPtr aDb);
        [DllImport("libsqlite3.so.0")]
        private static extern int sqlite3_exec(IntPtr aDb, string aSql, IntPtr aCallback, IntPtr aArg, IntPtr aError);
        [DllImport("libsqlite3.so.0")]
        private static extern int sqlite3_close(IntPtr aDb);

        [Fact]
        public void WrongPasswordsOtherServersAndTextFilesAreRefused()
        {
            Assert.Equal(GM_Error_t32.Error_UnableToConnectToDB, GM_DBUtil.DBTestConnection(Connection(GM_db_type_t8.DB_TYPE_POSTGIS, "5432", "wrong")));
            Assert.Equal(GM_Error_t32.Error_UnableToConnectToDB, GM_DBUtil.DBTestConnection(Connection(GM_db_type_t8.DB_TYPE_MYSQL, "3306", "wrong")));
            // A database type the helpers do not handle gives Error_NotSupported rather than a
            // failed connection.
            Assert.Equal(GM_Error_t32.Error_NotSupported, GM_DBUtil.DBTestConnection(Connection(GM_db_type_t8.DB_TYPE_ORACLE, "1521")));
            // A limit of 16 with only a server set is expected to fail with Error_InvalidParam.
            Assert.Equal(GM_Error_t32.Error_InvalidParam, GM_DBUtil.DBMakeConnectionString(out string cut, 16, new GM_DBConnectionParams_t { mDbType = GM_db_type_t8.DB_TYPE_MYSQL, mServer = Host }));

            // Text that merely mentions SQLite must not count as a database; creating a table
            // below makes SQLite write a real file that must count.
            Assert.False(GM_DBUtil.DBIsDatabaseFile(mFiles.Write("notes.txt", "SQLite is a database\n")));
            string file = mFiles.Path_("real.db");
            sqlite3_open(file, out IntPtr db);
            sqlite3_exec(db, "CREATE TABLE t (x INTEGER)", IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            sqlite3_close(db);
            Assert.True(GM_DBUtil.DBIsDatabaseFile(file));
        }
    }
}
