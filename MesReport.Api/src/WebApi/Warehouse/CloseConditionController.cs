/*
 * Exposes HTTP POST endpoints that read and save two condition records, LCL and PUT, all through
 * one shared data-access instance. The save actions take a payload, stamp each condition with the
 * current time and the "userid" cookie value as operatorr, and then hand it to the matching update
 * call. The search actions either return the raw query results or turn each row into key/boolean
 * pairs that show which grade fields are filled in. UpdateLCLInfoNew builds the LCL condition from
 * a list of selected labels rather than taking it from the request body.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json;
using Warehouse.DAL.CloseCondition;
using Warehouse.WebApi.Model;

using Apewer.AspNetBridge;
using Apewer.Web;
using One;
using Warehouse.DAL;

namespace Warehouse.WebApi.Warehouse
{
    [RoutePrefix("api/CloseCondition")]
    public class CloseConditionController : BaseController
    {
        /// <summary>
        /// A new instance is made with each controller instance, and every action in this class
        /// reads and writes through it.
        /// </summary>
        CloseConditionDal DT = new CloseConditionDal();

        #region 帘线入库：正常入和异常入参数维护界面后台方法
        /// <summary>
        /// 帘线入库：正常入和异常入参数维护界面保存
        /// </summary>
        [Route("UpdateCondition")]
        [HttpPost]
        public IHttpActionResult UpdateCondition(dynamic para)
        {

            // The time is taken once, so the LCL and PUT records saved by one call carry the same
            // createtime.
            dynamic createtime = DateTime.Now;
            // para is dynamic, so the LCLcondition member and the properties set on it below are
            // bound at runtime, not checked at compile time.
            var LCLcondition = para.LCLcondition;
            LCLcondition.createtime = createtime;
            LCLcondition.operatorr = Request.Cookies["userid"];
            // LCL is written before PUT, and this action has no try/catch, so if the PUT step
            // throws, the LCL update has already been sent.
            DT.UpdateLCLCondition(LCLcondition);

            var PUTcondition = para.PUTcondition;
            PUTcondition.createtime = createtime;
            PUTcondition.operatorr = Request.Cookies["userid"];
            DT.UpdatePUTCondition(PUTcondition);
            return this.Json(new JsonResultModel<string>("success"));
        }
        #endregion

        #region 帘线入库：正常入和异常入参数维护界面查询方法
        /// <summary>
        /// 帘线入库：正常入和异常入参数维护界面查询
        /// </summary>
        [Route("SearchInfo")]
        [HttpPost]
        public IHttpActionResult SearchInfo(dynamic para)
        {
            var LCLInfo = DT.SearchLCLInfo();
            var PUTInfo = DT.SearchPUTInfo();

            // The reply is an anonymous object with a state field and both result sets, not the
            // JsonResultModel wrapper that the update actions use.
            return this.Json(new { state = "success", LCLInfo, PUTInfo });
        }
        #endregion

        #region 帘线入库：平台来料检-合流程后台方法
        /// <summary>
        /// 查询检测判定条件
        /// </summary>
        [HttpPost]
        [Route("SearchConsolidationInfo")]
        public IHttpActionResult SearchConsolidationInfo()
        {
            try
            {
                // Only the LCL rows are read here; PUT is handled by SearchStorageInfo.
                var list = DT.SearchLCLInfo();
                List<object> keyList = new List<object>();
                // Each row adds seven entries in a fixed order, and a value is true when that
                // field is neither null nor empty. For example, two rows give 14 entries. A row
                // with power_grade "A" and color "" gives 功率 true and 颜色 false. An empty list
                // gives an empty keyList.
                list.ForEach(x =>
                 {
                     keyList.Add(new
                     {
                         key = "功率",
                         value = !string.IsNullOrEmpty(x.power_grade),
                     });
                     keyList.Add(new
                     {
                         key = "电流",
                         value = !string.IsNullOrEmpty(x.current_grade),
                     });
                     keyList.Add(new
                     {
                         key = "颜色",
                         value = !string.IsNullOrEmpty(x.color),
                     });
                     keyList.Add(new
                     {
                         key = "最终等级",
                         value = !string.IsNullOrEmpty(x.final_grade),
                     });
                     keyList.Add(new
                     {
                         key = "电池数量",
                         value = !string.IsNullOrEmpty(x.cellqty),
                     });
                     keyList.Add(new
                     {
                         key = "晶体类型",
                         value = !string.IsNullOrEmpty(x.bartype),
                     });
                     keyList.Add(new
                     {
                         key = "组件规格",
                         value = !string.IsNullOrEmpty(x.module_spec),
                     });
                 });
                    return Success(new { keyList = keyList});
            }
            catch (Exception ex)
            {
                // Any exception thrown while querying or building the list is caught here and
                // passed to Failure instead of escaping the action.
                return Failure(ex);
            }
        }
        #endregion

        #region 帘线入库：平台来料检-PUT规则后台方法
        /// <summary>
        /// 查询PUT规则
        /// </summary>
        [HttpPost]
        [Route("SearchStorageInfo")]
        public IHttpActionResult SearchStorageInfo()
        {
            try
            {
                // This is the same projection as SearchConsolidationInfo but over the PUT rows,
                // with the same labels in the same order, so a client can read both replies the
                // same way.
                var list = DT.SearchPUTInfo();
                List<object> keyList = new List<object>();
                list.ForEach(x =>
                {
                    keyList.Add(new
                    {
                        key = "功率",
                        value = !string.IsNullOrEmpty(x.power_grade),
                    });
                    keyList.Add(new
                    {
                        key = "电流",
                        value = !string.IsNullOrEmpty(x.current_grade),
                    });
                    keyList.Add(new
                    {
                        key = "颜色",
                        value = !string.IsNullOrEmpty(x.color),
                    });
                    keyList.Add(new
                    {
                        key = "最终等级",
                        value = !string.IsNullOrEmpty(x.final_grade),
                    });
                    keyList.Add(new
                    {
                        key = "电池数量",
                        value = !string.IsNullOrEmpty(x.cellqty),
                    });
                    keyList.Add(new
                    {
                        key = "晶体类型",
                        value = !string.IsNullOrEmpty(x.bartype),
                    });
                    keyList.Add(new
                    {
                        key = "组件规格",
                        value = !string.IsNullOrEmpty(x.module_spec),
                    });
                });
                return Success(new { keyList = keyList });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }
        #endregion

        #region 帘线入库：检测判定条件设置后台方法
        /// <summary>
        /// 更新检测判定条件
        /// </summary>
        /// <param name="para">参数</param>
        [Route("UpdateLCLInfo")]
        [HttpPost]
        public IHttpActionResult UpdateLCLInfo(dynamic para)
        {
            // Only the LCL condition is stamped and saved, in the same way as the first half of
            // UpdateCondition.
            dynamic createtime = DateTime.Now;
            var LCLcondition = para.LCLcondition;
            LCLcondition.createtime = createtime;
            LCLcondition.operatorr = Request.Cookies["userid"];
            DT.UpdateLCLCondition(LCLcondition);
            return this.Json(new JsonResultModel<string>("success"));
        }
        #endregion

        #region 帘线入库：检测判定条件设置更新参数的方法
        /// <summary>
        /// 更新检测判定条件
        /// </summary>
        /// <param name="model">参数</param>
        [HttpPost]
        [Route("UpdateLCLInfoNew")]
        public IHttpActionResult UpdateLCLInfoNew(UpdateKgModel model)
        {
            try
            {
                //更新检测条件
                dynamic LCLcondition = new ExpandoObject();
                // If SelectKg is null, ToList throws, and that exception is caught below and
                // returned through Failure.
                List<string> submitKg = model.SelectKg.ToList();
                // Contains needs an exact, case-sensitive match with the label text, and a label
                // that appears twice has no extra effect. For example, SelectKg ["功率","颜色"] sets
                // only powerGrade to "cbxPowerL" and color to "cbxColorL".
                if (submitKg.Contains("功率"))
                {
                    LCLcondition.powerGrade = "cbxPowerL";
                }
                if (submitKg.Contains("电流"))
                {
                    LCLcondition.currentGrade = "cbxIpmL";
                }
                if (submitKg.Contains("颜色"))
                {
                    LCLcondition.color = "cbxColorL";
                }
                if (submitKg.Contains("电池数量"))
                {
                    LCLcondition.cellQty = "cbxCellQtyL";
                }
                if (submitKg.Contains("晶体类型"))
                {
                    LCLcondition.barType = "cbxBarTypeL";
                }
                if (submitKg.Contains("组件规格"))
                {
                    LCLcondition.moduleSpec = "cbxModuleSpecL";
                }
                if (submitKg.Contains("最终等级"))
                {
                    LCLcondition.finalGrade = "cbxFinalGradeL";
                }
                // The time and operator are always added, even when no label matched, so an empty
                // selection still sends a condition that holds only these two members.
                LCLcondition.createtime = DateTime.Now;
                LCLcondition.operatorr = Request.Cookies["userid"];
                DT.UpdateLCLCondition(LCLcondition);
                return Success("更新成功");
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }
        #endregion

        #region 帘线入库：PUT规则界面更新方法
        /// <summary>
        /// 更新PUT规则
        /// </summary>
        /// <param name="para">参数</param>
        [Route("UpdatePUTInfo")]
        [HttpPost]
        public IHttpActionResult UpdatePUTInfo(dynamic para)
        {
            dynamic createtime = DateTime.Now;
            // Only the PUT condition is stamped and saved here; it matches the second half of
            // UpdateCondition.
            var PUTcondition = para.PUTcondition;
            PUTcondition.createtime = createtime;
            PUTcondition.operatorr = Request.Cookies["userid"];
            DT.UpdatePUTCondition(PUTcondition);
            return this.Json(new JsonResultModel<string>("success"));
        }
        #endregion
    }
}
