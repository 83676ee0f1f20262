/*
 * Carries the old pallet number, its modules as assembly_status rows, and a list of new pallet
 * entries.
 */
using System.Collections.Generic;

namespace One.Wms.Web
{
    /// <summary>成品仓托盘拆箱的请求。</summary>
    public class PalletDevan
    {
        public string oldPallet { get; set; }

        public List<assembly_status> tableData { get; set; }

        public List<PalletDevanNewInfo> newPallets { get; set; }
    }
}
