namespace Warehouse.Code
{
    public static class Common
    {
        public static int DBType;
    }

    internal enum DB
    {
        sqlserver = 0,
        mysql = 1,
    }
}
