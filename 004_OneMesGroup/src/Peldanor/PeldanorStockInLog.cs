using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Peldanor
{

    public class PeldanorStockInLog
    {
        public string LocationId { get; set; }

        public string LotNo { get; set; }

        public string Lucid { get; set; }

        public string PalletNbr { get; set; }

        public string Profile { get; set; }

        public string ResponseEx { get; set; }

        public long ResponseOk { get; set; }

        public string SalesmanId { get; set; }

        public long Stamp { get; set; }

        public string StockId { get; set; }

        public string UserId { get; set; }
    }

}
