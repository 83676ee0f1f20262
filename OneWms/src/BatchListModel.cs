/*
 * Row model that extends RMaterialBatch with descriptive columns, so one object carries a batch
 * together with its material, type, unit, supplier, stock and location names.
 */
using Apewer.Source;

namespace One.Wms
{
    [Table(AllProperties = true)]
    public class BatchListModel : RMaterialBatch
    {
        public string MaterialId { get; set; }

        public string MaterialDesc { get; set; }

        public string MaterialTypeCode { get; set; }

        public string MaterialTypeName { get; set; }

        public string Unit { get; set; }

        public string SupplierName { get; set; }

        public string StockName { get; set; }

        public string StockLocationName { get; set; }

        public string cunit { get; set; }

        public string castunit { get; set; }
    }
}
