/*
 * Holds private data shapes nested in a controller deriving from BaseController, which declares no
 * routes here: per-station integer counts, per-station integer series, power-grade count-and-rate
 * rows and hourly defect rows.
 */
using System.Collections.Generic;

using Apewer;
using One;
using One.MesMain;
using One.MesReport;
using One.MesReport.Mes;
using Warehouse.WebApi;
using Warehouse.WebApi.Dashboard;
using Newtonsoft.Json;


using Apewer.Web;
using Apewer.Reflection;

namespace Warehouse.WebApi.Dashboard
{
    public class AllRoundController : BaseController
    {
        /// <summary>
        /// One integer per station property, each starting at 0 until set.
        /// </summary>
        private class Yiled
        {
            public int hjYiled { get; set; }
            public int dcYiled { get; set; }
            public int qelYiled { get; set; }
            public int cyYiled { get; set; }
            public int zkYiled { get; set; }
            public int ivYiled { get; set; }
            public int fqcYiled { get; set; }
            public int bzYiled { get; set; }
        }
        /// <summary>
        /// Same property names as Yiled, but each holds a list of integers instead of a single
        /// count; every list is null until assigned.
        /// </summary>
        private class Yiled2hour
        {
            public List<int> hjYiled { get; set; }
            public List<int> dcYiled { get; set; }
            public List<int> qelYiled { get; set; }
            public List<int> cyYiled { get; set; }
            public List<int> zkYiled { get; set; }
            public List<int> ivYiled { get; set; }
            public List<int> fqcYiled { get; set; }
            public List<int> bzYiled { get; set; }
        }
        #region 功率等级占比
        private class PowerRatio
        {
            public string powerGrade { get; set; }
            public int count { get; set; }
            public float rate { get; set; }
        }
        #endregion

        /// <summary>
        /// One record of an hour label, a defect description and its number.
        /// </summary>
        private class defectdetail
        {
            public string Hour { get; set; }
            public string DefectDesc { get; set; }
            public int Number { get; set; }
        }

        public AllRoundController() { }
    }
}
