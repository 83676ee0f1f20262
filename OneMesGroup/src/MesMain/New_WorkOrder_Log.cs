/*
 * Holds three int quantities of a work order, plan_qty, target_qty and warnning_qty, with no
 * behaviour.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesMain
{

    public class New_WorkOrder_Log
    {
        public int plan_qty { get; set; }

        public int target_qty { get; set; }

        public int warnning_qty { get; set; }
    }

}
