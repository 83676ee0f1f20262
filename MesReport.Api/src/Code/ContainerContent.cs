/*
 * Holds one shared static string; it is not readonly, so any code may reassign it.
 */
namespace Warehouse.Code
{
    public static class ContainerContent
    {
        /// <summary>
        /// 创建入库单，产地
        /// </summary>
        public static string OriginPlace = "ZX";

    }
}
