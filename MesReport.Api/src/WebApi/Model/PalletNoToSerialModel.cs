/*
 * Pairs one pallet number with one component serial, both plain strings.
 */
namespace Warehouse.WebApi.Model
{
    public class PalletNoToSerialModel
    {
        public string palletno { get; set; }   //托盘号
        public string serial_nbr { get; set; }   //组件序列号
    }
}
