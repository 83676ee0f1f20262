/*
 * Carries a query result with a single field, serial_pack_lucid.
 */
namespace One.MesFactory
{

    /// <summary>报检托盘中的组件：组件、托盘、等级和 IV 的查询结果。</summary>
    public class CheckPalletSerial
    {
        public string serial_pack_lucid { get; set; }
    }

}
