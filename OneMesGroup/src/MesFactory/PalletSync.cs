/*
 * Carries uploaded pallets and the stock-in and stock-out log positions; Service.SavePallet stores
 * only positive positions.
 */
namespace One.MesFactory
{

    /// <summary>托盘的传输：托盘，以及入库、出库日志同步到的位置（0 为不变）。</summary>
    public class PalletSync
    {

        public Pallet[] Pallets { get; set; }

        public long SyncPalletStockInLastID { get; set; }

        public long SyncPalletStockOutLastID { get; set; }

    }

}
