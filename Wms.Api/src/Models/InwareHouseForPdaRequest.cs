/*
 * Carries the pallet, a warehouse and a location each as an id and name pair, and a search text,
 * all as strings.
 */
namespace One.Wms.Web
{
    /// <summary>PDA 入库、托盘查询和退库列表的请求。</summary>
    public class InwareHouseForPdaRequest
    {
        public string pack_pallet { get; set; }

        public string StockId { get; set; }

        public string StockName { get; set; }

        public string LocationId { get; set; }

        public string LocationName { get; set; }

        public string SearchParam { get; set; }
    }
}
