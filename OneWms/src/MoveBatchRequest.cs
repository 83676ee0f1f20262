/*
 * Request for moving batches. It carries the target warehouse, location and factory, the operator,
 * pick details and a list of MaterialList lines.
 */
using System;
using System.Collections.Generic;

namespace One.Wms
{
    [Serializable]
    public class MoveBatchRequest
    {
        public string profile { get; set; }
        public string OpName { get; set; }

        public string NewWarehouse { get; set; }
        public string NewLocation { get; set; }
        public string NewFactory { get; set; }
        /// <summary>
        /// The ids are held in one string rather than a list, and list is not initialized, so it is
        /// null until it is assigned.
        /// </summary>
        public string ids { get; set; }

        public List<MaterialList> list { get; set; }

        public string CKBillNo { get; set; }

        public string pick_user { get; set; }

        public string pick_department { get; set; }

        public string pick_data { get; set; }

        public string newMaterial { get; set; }
    }

    [Serializable]
    public class MaterialList
    {
        
        public string BatchNo { get; set; }

        public string ItemNo { get; set; }

        /// <summary>
        /// Num and AstNum are strings and need parsing before they are used as numbers.
        /// </summary>
        public string Num { get; set; }

        public string Warehouse { get; set; }

        public string Location { get; set; }

        public string AstNum { get; set; }
    }
}
