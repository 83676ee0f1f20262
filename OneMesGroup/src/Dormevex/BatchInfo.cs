/*
 * Plain carrier for one lot of a workshop order receipt. It is not mapped to a table and has no
 * logic.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Dormevex
{

    /// <summary>车间订单接收的一个批次（托盘）。</summary>
    public class BatchInfo
    {
        /// <summary>
        /// Only the lot number is set here; everything else is assigned afterwards.
        /// </summary>
        public BatchInfo(string lotBatchNo)
        {
            LOT_BATCH_NO = lotBatchNo;
        }

        public string LOCATION_NO { get; set; }

        public string LOT_BATCH_NO { get; set; }

        public string ORDER_NO { get; set; }

        public string PART_NO { get; set; }

        public int QUANTITY { get; set; }

        public string SHIFT_DATE { get; set; }

        public string SHIFT_TYPE { get; set; }

        public string WAIV_DEV_REJ_NO { get; set; }
    }

}
