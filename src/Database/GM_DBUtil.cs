/*
 * Wraps native database calls by forwarding each one to GM_DLLImports, turning byte flags into
 * bool and copying native-filled text buffers into strings. DBGetTableList and DBSelectTable
 * return an IntPtr table-list handle. DBTableList_GetCount and DBTableList_GetTableName read from
 * that handle by index, and DBTableList_Free releases it, so the handle is queried between those
 * calls and freed last. Errors come back only as the GM_Error_t32 result, and out strings are set
 * whether or not the call succeeded.
 */
using System;
using GlobalMapper.Types;

namespace GlobalMapper.Database
{
    public static class GM_DBUtil
    {
        public static GM_Error_t32 DBGetTableList(out IntPtr aTableList, string aConnectionInfo)
        {
            return GM_DLLImports.GM_DBGetTableList(out aTableList, aConnectionInfo);
        }

        public static bool DBIsDatabaseFile(string aFileName)
        {
            // Convert.ToBoolean maps any nonzero native result to true and zero to false.
            return Convert.ToBoolean(GM_DLLImports.GM_DBIsDatabaseFile(aFileName));
        }

        public static GM_Error_t32 DBMakeConnectionString(out string aConnectionStr, uint aBufferLength, GM_DBConnectionParams_t aConnectionParams)
        {
            // The builder's capacity is the buffer the native side may fill; Convert.ToInt32
            // throws OverflowException when aBufferLength exceeds int.MaxValue.
            System.Text.StringBuilder connectionStr = new System.Text.StringBuilder(Convert.ToInt32(aBufferLength));
            GM_Error_t32 result = GM_DLLImports.GM_DBMakeConnectionString(connectionStr, aBufferLength, ref aConnectionParams);
            // If the native call wrote nothing, the builder is still empty and aConnectionStr
            // becomes an empty string.
            aConnectionStr = connectionStr.ToString();
            return result;
        }

        public static GM_Error_t32 DBSelectTable(out IntPtr aTableList, string aConnectionStr)
        {
            return GM_DLLImports.GM_DBSelectTable(out aTableList, aConnectionStr);
        }

        public static GM_Error_t32 DBSelectExportTable(out string aTable, uint aBufferLength, out bool aTableExists, string aConnectionStr)
        {
            byte tableExists;
            // As in DBMakeConnectionString, the native side writes into a buffer of aBufferLength.
            System.Text.StringBuilder table = new System.Text.StringBuilder(Convert.ToInt32(aBufferLength));
            GM_Error_t32 result = GM_DLLImports.GM_DBSelectExportTable(table, aBufferLength, out tableExists, aConnectionStr);
            aTable = table.ToString();
            aTableExists = Convert.ToBoolean(tableExists);
            return result;
        }

        public static GM_Error_t32 DBTestConnection(string aConnectionStr)
        {
            return GM_DLLImports.GM_DBTestConnection(aConnectionStr);
        }

        public static GM_Error_t32 DBTableList_Free(ref IntPtr aTableList)
        {
            // Taken by ref, so the native call receives the caller's own handle variable rather
            // than a copy of its value.
            return GM_DLLImports.GM_DBTableList_Free(ref aTableList);
        }

        public static GM_Error_t32 DBTableList_GetCount(out uint aCount, IntPtr aTableList)
        {
            return GM_DLLImports.GM_DBTableList_GetCount(out aCount, aTableList);
        }

        public static GM_Error_t32 DBTableList_GetTableName(out string aTableName, uint aIndex, IntPtr aTableList)
        {
            // The name buffer has a fixed capacity of 256 characters rather than a caller-given
            // length, and no length is passed to the native call.
            System.Text.StringBuilder tableName = new System.Text.StringBuilder(256);
            GM_Error_t32 result = GM_DLLImports.GM_DBTableList_GetTableName(tableName, aIndex, aTableList);
            aTableName = tableName.ToString();
            return result;
        }
    }
}
