/*
 * Holds a shared static database-type code; its default of 0 equals enumDBType.MSSqlServer, which
 * takes its value from DB.sqlserver.
 */
namespace Warehouse.Code
{
    public static class Common
    {
        public static int DBType;

        /// <summary>DBType 的取值。</summary>
        public enum enumDBType { MSSqlServer = (int)DB.sqlserver }
    }

    internal enum DB
    {
        sqlserver = 0,
        mysql = 1,
    }
}
