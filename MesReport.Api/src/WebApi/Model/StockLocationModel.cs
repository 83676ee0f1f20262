/*
 * Two classes, each wrapping one int id; a missing value leaves it at 0, the int default.
 */
using Apewer;
using Apewer.Web;

namespace Warehouse.WebApi.Model
{
    public class SearchStockLocationModel
    {
        public int StockId { get; set; }
    }

    public class SearchConditionModel
    {
        public int LocationId { get; set; }
    }
}
