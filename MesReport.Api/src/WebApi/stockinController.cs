/*
 * Serves warehouse stock-in HTTP POST endpoints: lookups of warehouses, storage locations and
 * their conditions, pallet and container status checks, serial info, a loss-rate report, and shift
 * and cell-type lists. Warehouse and location lookups check Common.DBType and call StockInMSDal
 * when it equals MSSqlServer, and StockInDal otherwise. The pallet, container, serial, report,
 * shift and cell-type endpoints call StockInMSDal whatever the setting. Some endpoints return the
 * data layer's result directly through Json, while others wrap it through Success or Failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Apewer.AspNetBridge;
using Warehouse.Models;
using Warehouse.Code;
using Warehouse.WebApi.Model;
using Newtonsoft.Json;
using Warehouse.DAL.StockIn;
using Warehouse.Models.whMS;
using Warehouse.DAL.LCL;
namespace Warehouse.WebApi {
    /// <summary>
    /// Each action reads its input from a dynamic body or a model and passes it straight to a
    /// data-layer call. The only filtering done in the controller itself is the pallet-to-location
    /// match in LocationPalletCanUsed.
    /// </summary>
    public class stockinController : BaseController {
        #region 属性
        /// <summary>
        /// Data-access objects are created as fields, so each controller instance has its own set.
        /// </summary>
        whModel db = new whModel();
        StockInMSDal StockInMSdal = new StockInMSDal();
        StockInDal StockIndal = new StockInDal();
        LCLMSDal LCLMSDalObj = new LCLMSDal();
        #endregion 属性

        #region 查询仓库
        /// <summary>
        /// 获取所有的仓库
        /// </summary>
        [Route("api/StockIn/QueryStock")]
        [HttpPost]
        public IHttpActionResult QueryStock() {
            // The same DBType check picks the data layer in every endpoint that has two branches.
            if (Common.DBType == (int)Common.enumDBType.MSSqlServer) {
                return Json(StockInMSdal.QueryStock());
            }
            return Json(StockIndal.QueryStock());
        }
        #endregion 查询仓库

        #region 查询仓库
        [HttpPost]
        [Route("api/StockIn/GetAllStock")]
        public IHttpActionResult GetAllStock() {
            try {
                List<object> retList = new List<object>();
                // The two data layers name their columns differently (name/id versus Name/ID), so
                // each branch maps its rows onto the same NAME/Value pair. Callers then get one
                // shape whichever database is in use.
                if (Common.DBType == (int)Common.enumDBType.MSSqlServer) {
                    StockInMSdal.QueryStock().ForEach(x => {
                        retList.Add(new {
                            NAME = x.name,
                            Value = x.id
                        });
                    });
                }
                else {
                    StockIndal.QueryStock().ForEach(x => {
                        retList.Add(new {
                            NAME = x.Name,
                            Value = x.ID
                        });
                    });
                }
                // An empty warehouse list still succeeds, with an empty DataSource.
                return Success(new {
                    DataSource = retList
                });
            }
            catch (Exception ex) {
                return Failure(ex, "获取仓库失败");
            }
        }
        #endregion 查询仓库

        #region 查询库位
        [Route("api/StockIn/QueryLocationByStock")]
        [HttpPost]
        public IHttpActionResult GetStockLocation(dynamic para) {
            // Convert.ToInt32 throws if stockid is missing or not numeric, and this action has no
            // try/catch.
            int stockid = Convert.ToInt32(para.stockid);
            if (Common.DBType == (int)Common.enumDBType.MSSqlServer) {
                return Json(StockInMSdal.QueryLocationByStock(stockid));
            }
            return Json(StockIndal.QueryLocationByStock(stockid));
        }
        #endregion 查询库位

        #region 查询库位
        /// <summary>
        /// This overload takes a typed model and returns NAME/Value pairs wrapped by Success. The
        /// dynamic overload above returns the raw query result.
        /// </summary>
        [HttpPost]
        [Route("api/StockIn/GetLocationByStock")]
        public IHttpActionResult GetStockLocation(SearchStockLocationModel model) {
            try {
                List<object> retList = new List<object>();
                if (Common.DBType == (int)Common.enumDBType.MSSqlServer) {
                    StockInMSdal.QueryLocationByStock(model.StockId).ForEach(x => {
                        retList.Add(new {
                            NAME = x.locationname,
                            Value = x.id
                        });
                    });
                }
                else {
                    StockIndal.QueryLocationByStock(model.StockId).ForEach(x => {
                        retList.Add(new {
                            NAME = x.locationname,
                            Value = x.id
                        });
                    });
                }
                return Success(new {
                    DataSource = retList
                });
            }
            catch (Exception ex) {
                return Failure(ex, "库位获取失败");
            }
        }
        #endregion 查询库位

        #region 查询库位状态
        [Route("api/StockIn/QueryLocationCondiction")]
        [HttpPost]
        public IHttpActionResult QueryLocationCondiction(dynamic para) {
            // The SQL Server branch calls QueryLocationCondictionValue, while the other branch
            // calls QueryLocationCondiction.
            int locationid = Convert.ToInt32(para.locationid);
            if (Common.DBType == (int)Common.enumDBType.MSSqlServer) {
                return Json(StockInMSdal.QueryLocationCondictionValue(locationid));
            }
            return Json(StockIndal.QueryLocationCondiction(locationid));
        }
        #endregion 查询库位状态

        #region 查询与栈板绑定后的库位信息
        [Route("api/StockIn/QueryLocationPalletCanUsed")]
        [HttpPost]
        public IHttpActionResult QueryLocationPalletCanUsed(dynamic para) {
            // Any exception here, including one thrown inside LocationPalletCanUsed, becomes a
            // Json object with Status "error" and the message, not a Failure result.
            try {
                string Pallet = para.palletno.ToString();
                return Json(LocationPalletCanUsed(Pallet));
            }
            catch (Exception ex) {
                return Json(new {
                    Status = "error",
                    Error = ex.Message
                });
            }
        }
        /// <summary>
        /// 获取与该栈板合适的库位信息
        /// </summary>
        /// <returns></returns>
        public List<object> LocationPalletCanUsed(string Pallet) {
            // Loads every location's condition row. Each row is then checked against the first
            // pallet/product record returned for the pallet number.
            var locCons = StockInMSdal.QueryAllLocationCondction();
            dynamic PalletInfo = new LCLMSDal().QueryPalletAndProduct(Pallet).FirstOrDefault();
            var Available = new List<object>();
            foreach (dynamic item in locCons) {
                // Only rows with status "Y" are filtered. Rows with any other status are added
                // without checking the pallet.
                if (Convert.ToString(item.status) == "Y") {
                    // True means the location still matches. Any failed check sets it false
                    // and drops the location.
                    bool matches = true;
                    // A DBNull condition column means the location puts no limit on that
                    // attribute. Only columns that hold a value are compared. Power grade is
                    // compared as a string, and the quantity and type ids further down are
                    // converted to Int32 first.
                    if (!Convert.IsDBNull(item.powergrade) && PalletInfo.powergrade.ToString() != item.powergrade) {
                        matches = false;
                    }
                    if (!Convert.IsDBNull(item.igrade) && PalletInfo.igrade != item.igrade) {
                        matches = false;
                    }
                    if (!Convert.IsDBNull(item.finalgrade) && PalletInfo.finalgrade != item.finalgrade) {
                        matches = false;
                    }
                    if (!Convert.IsDBNull(item.color) && PalletInfo.mod_color != item.color) {
                        matches = false;
                    }
                    // For example, a "Y" row with cellqty 72, when the pallet's cell_qty is 60,
                    // fails here and is dropped. The same row with cellqty DBNull would skip this
                    // check.
                    if (!Convert.IsDBNull(item.cellqty) && PalletInfo.cell_qty != Convert.ToInt32(item.cellqty)) {
                        matches = false;
                    }
                    if (!Convert.IsDBNull(item.bartype) && PalletInfo.crys_type_id != Convert.ToInt32(item.bartype)) {
                        matches = false;
                    }
                    if (!Convert.IsDBNull(item.modulespec) && PalletInfo.mod_spec_id != Convert.ToInt32(item.modulespec)) {
                        matches = false;
                    }
                    if (matches) {
                        Available.Add(item);
                    }
                }
                else {
                    // Non-"Y" locations are returned unconditionally, as are "Y" locations that
                    // pass every non-null check.
                    Available.Add(item);
                }
            }
            return Available;
        }
        #endregion 查询与栈板绑定后的库位信息

        #region 判断是否为明细
        [Route("api/StockIn/judgeContainerStatus")]
        [HttpPost]
        public IHttpActionResult DetainContainerno(dynamic para) {
            string container = Convert.ToString(para.container);
            // The container number is handed to the data layer as is, and its list is returned
            // through Json without wrapping.
            List<object> palletList = StockInMSdal.judgeContainerStatus(container);
            return Json(palletList);
        }
        #endregion 判断是否为明细

        #region 判断是否为明细
        [Route("api/StockIn/judgePalletStatus")]
        [HttpPost]
        public IHttpActionResult DetainPallet(dynamic para) {
            string palletno = Convert.ToString(para.palletno);
            // Same pattern as the container check, keyed by pallet number.
            List<object> goback = StockInMSdal.judgePalletStatus(palletno);
            return Json(goback);
        }
        #endregion 判断是否为明细

        #region 测试用
        [HttpPost]
        [Route("api/StockIn/GetJudgePalletStatus")]
        public IHttpActionResult GetJudgePalletStatus(dynamic para) {
            try {
                // Returns a fixed DataSource value, and para is not read.
                return Json(new {
                    DataSource = "564654"
                });
            }
            catch (Exception ex) {
                return Failure(ex, "库位获取失败");
            }
        }
        #endregion 测试用

        #region 判断串码
        [Route("api/StockIn/serialInfo")]
        [HttpPost]
        public IHttpActionResult serialInfo(dynamic para) {
            string palletno = Convert.ToString(para.palletno);
            // The serial lookup is keyed by pallet number, and the result is returned through Json
            // without wrapping.
            List<object> goback = StockInMSdal.serialInfo(palletno);
            return Json(goback);
        }
        #endregion 判断串码

        #region 净片率报表查询
        /// <summary>
        /// 净片率报表查询
        /// </summary>
        [Route("api/StockIn/GetStockInLossRateReport")]
        [HttpPost]
        public IHttpActionResult GetStockInLossRateReport(StockInLossRateReportModal para) {
            try {
                // All seven filter fields from the model go straight to the data layer. Any
                // filtering or handling of empty values happens there.
                var res = StockInMSdal.GetStockInLossRateList(para.BegTime, para.EndTime, para.AreaCode, para.ShiftId, para.CodeFront, para.CellTypecode,para.materialCode);
                return Success(res);
            }
            catch (Exception ex) {
                // No custom message is given, so Failure gets only the exception.
                return Failure(ex, null);
            }
        }
        #endregion 净片率报表查询

        #region 获取所有班组
        [Route("api/StockIn/GetAllShiftList")]
        [HttpPost]
        public IHttpActionResult GetAllShiftList() {
            try {
                // The shift list comes only from the SQL Server data layer, whatever DBType says.
                var res = StockInMSdal.GetAllShiftList();
                return Success(res);
            }
            catch (Exception ex) {
                return Failure(ex, "获取班组失败");
            }
        }
        #endregion 获取所有班组

        #region 获取所有电池片类型
        [Route("api/StockIn/GetAllCellTypeList")]
        [HttpPost]
        public IHttpActionResult GetAllCellTypeList() {
            try {
                // Like the shift list, cell types come only from StockInMSDal, and errors go to
                // Failure with a fixed message.
                var res = StockInMSdal.GetAllCellTypeList();
                return Success(res);
            }
            catch (Exception ex) {
                return Failure(ex, "获取电池片类型失败");
            }
        }
        #endregion 获取所有电池片类型
    }
}
