/*
 * Plain data shape holding long values for Bin, ItemInfo, LotMaster, MOPick and SupplyWh. IssueQty
 * and ModifiedOn are strings, so quantity and time need parsing.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Peldanor
{

    public class CUST_MES_MaterialDeliveryDoc
    {
        public long Bin { get; set; }

        public string IssueQty { get; set; }

        public long ItemInfo { get; set; }

        public long LotMaster { get; set; }

        public string LotNo { get; set; }

        public string ModifiedOn { get; set; }

        public long MOPick { get; set; }

        public long SupplyWh { get; set; }
    }

}
