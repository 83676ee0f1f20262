/*
 * Exposes quality-inspection report queries as POST endpoints. Each one turns a search model into
 * a call on one shared data-access object and wraps the returned rows under a list property in a
 * Success response. Five actions first turn a multi-line serial number field into a quoted,
 * comma-separated list, and QueryDataNew does the same for pallet numbers; the other filters pass
 * straight through. QueryDataYLNew picks its query by the running profile name and QueryDataTMNew
 * reshapes each row before returning it. Every action turns any exception into a Failure response.
 */
using Apewer;
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using One;
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.WebApi;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi
{
    [RoutePrefix("api/TestDataDetailNew")]
    public class TestDataDetailNewController : BaseController
    {
        /// <summary>
        /// One data-access instance is created per controller object and used by every action
        /// below; no action sets any state on it before calling its query methods.
        /// </summary>
        global::Warehouse.DAL.TestDataDetail.TestDataDetail db = new DAL.TestDataDetail.TestDataDetail();

        /// <summary>
        /// 获取质检报表-查询
        /// </summary>
        /// <param name="model"></param> 
        /// <returns></returns>
        [HttpPost, Route("QueryDataNew")]
        public IHttpActionResult QueryDataNew(FinalPowerZXModel model)
        {
            try
            {
                // These stay empty when the matching field is null or empty, and that empty string
                // is what the query method receives.
                string sn = "";
                string ord = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    // Each line becomes one serial number. Lines are split on CRLF or LF, trimmed,
                    // have single quotes doubled, and are de-duplicated after trimming, so the
                    // text "A1\r\n A1 \nB'2" yields A1 and B''2. Lines holding only spaces survive
                    // the split but are dropped here once trimmed.
                    var sns = model.SerialNum.Split(new[]{ "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    sn = string.Join("','", sns);
                    // Wrapping the joined values in outer quotes gives 'A1','B''2' for the example
                    // above. If every line was blank, the list is empty and sn becomes two quote
                    // characters rather than staying empty.
                    sn = "'" + sn + "'";
                }
                if (!string.IsNullOrEmpty(model.PalletNum))
                {
                    // Pallet numbers get the same split, trim, quote-doubling and de-duplication
                    // as serial numbers. In this action only, PalletNum reaches the query as a
                    // quoted list instead of the raw text.
                    var sns = model.PalletNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList()
                        .Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    ord = string.Join("','", sns);
                    ord = "'" + ord + "'";
                }

                List<object> result = new List<object>();
                // Arguments are positional, so their order must match QueryData's parameters; the
                // prepared pallet list goes in sixth place, where the other actions pass
                // model.PalletNum.
                result = db.QueryData(sn, model.WorkOrder, model.TestTimeBegin, model.TestTimeEnd, model.WorkShop, ord, model.OrderNum, model.ContainerNum, model.CheckNum, model.CrysType);
                return Success(new { list = result }, false,false);
            }
            catch (Exception ex)
            {
                // Unlike the other actions, this one logs the exception type, message, source and
                // stack trace before returning the exception in a Failure response.
                Apewer.Logger.Write(typeof(TestDataDetailNewController).FullName, nameof(QueryDataNew), ex.GetType().FullName, ex.Message, ex.Source, ex.StackTrace);
                return Failure(ex,null);
            }
        }
        /// <summary>
        /// 获取质检报表-查询
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("QueryDataYLNew")]
        public IHttpActionResult QueryDataYLNew(FinalPowerTestReportSearchModel model)
        {
            try
            {
                string sn = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    var sns = model.SerialNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList()
                        .Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    sn = string.Join("','", sns);
                    sn = "'" + sn + "'";
                }

                List<object> result = new List<object>();

                // Chooses the query variant by the configured profile name. Three named profiles
                // get their own methods, and any other name falls back to QueryDataYL. The
                // argument list is identical for all four, with PalletNum passed unchanged.
                switch (One.OneProgram.ProfileName)
                {
                    case "蠡县英利":
                        result = db.QueryDataLXYL(sn, model.WorkOrder, model.TestTimeBegin, model.TestTimeEnd, model.WorkShop, model.PalletNum, model.OrderNum, model.ContainerNum, model.CheckNum, model.CrysType);
                        break;
                    case "宁夏英利":
                        result = db.QueryDataNXYL(sn, model.WorkOrder, model.TestTimeBegin, model.TestTimeEnd, model.WorkShop, model.PalletNum, model.OrderNum, model.ContainerNum, model.CheckNum, model.CrysType);
                        break;
                    case "taltevel":
                        result = db.QueryDataLJ(sn, model.WorkOrder, model.TestTimeBegin, model.TestTimeEnd, model.WorkShop, model.PalletNum, model.OrderNum, model.ContainerNum, model.CheckNum, model.CrysType);
                        break;
                    default:
                        result = db.QueryDataYL(sn, model.WorkOrder, model.TestTimeBegin, model.TestTimeEnd, model.WorkShop, model.PalletNum, model.OrderNum, model.ContainerNum, model.CheckNum, model.CrysType);
                        break;
                }
                return Success(new { list = result }, false, false);
            }
            catch (Exception ex)
            {
                // Errors here are returned through Failure without being logged.
                return Failure(ex, null);
            }
        }

        /// <summary>
        /// 获取质检报表-查询
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("QueryDataTMNew")]
        public IHttpActionResult QueryDataTMNew(FinalPowerTestReportSearchModel model)
        {
            try
            {
                string sn = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    var sns = model.SerialNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList()
                        .Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    sn = string.Join("','", sns);
                    sn = "'" + sn + "'";
                }

                // Rows come back as dynamic, so every property read below is bound at run time. A
                // row lacking one of these members throws, and the catch turns that into a
                // Failure.
                List<dynamic> result = new List<dynamic>();
                // This action always uses QueryDataYL, whatever the profile name.
                result = db.QueryDataYL(sn, model.WorkOrder, model.TestTimeBegin, model.TestTimeEnd, model.WorkShop, model.PalletNum, model.OrderNum, model.ContainerNum, model.CheckNum, model.CrysType);
                List<Object> fin = new List<Object>();
                // The lambda captures this counter and increments it before each row is added, so
                // rows are numbered from 1 in query order.
                var key = 0;
                result.ForEach(x =>
                {
                    key++;
                    // Copies the row's fields into a new anonymous object and turns each hyphen in
                    // TestTime into a slash. TestTimeTMod joins the reformatted TestTime, a space
                    // and Time, so a TestTime of a-b with Time t gives a/b t.
                    fin.Add(new
                    {
                        key = key,
                        SerialNum = x.SerialNum,
                        WorkOrder = x.WorkOrder,
                        StandardPower = x.StandardPower,
                        TestTime = x.TestTime.Replace('-', '/'),
                        Time = x.Time,
                        TestMachineNum = x.TestMachineNum,
                        PowerGrade = x.PowerGrade,
                        CurrentGrade = x.CurrentGrade,
                        ElGrade = x.ElGrade,
                        FinalGrade = x.FinalGrade,
                        Pmax = x.Pmax,
                        ISC = x.ISC,
                        VOC = x.VOC,
                        IPM = x.IPM,
                        VPM = x.VPM,
                        FF = x.FF,
                        RS = x.RS,
                        RSH = x.RSH,
                        EFF = x.EFF,
                        Envtmp = x.Envtmp,
                        Tmod = x.Tmod,
                        sun_ref = x.sun_ref,
                        BatteryChipManufacturers = x.BatteryChipManufacturers,
                        SingleChipPower = x.SingleChipPower,
                        BatteryChipColor = x.BatteryChipColor,
                        BatteryChipGrade = x.BatteryChipGrade,
                        BatteryChipType = x.BatteryChipType,
                        BatteryChipEfficiencyFile = x.BatteryChipEfficiencyFile,
                        OrderNum = x.OrderNum,
                        LaminationFacility = x.LaminationFacility,
                        LaminationTime = x.LaminationTime,
                        TestTimeTMod = x.TestTime.Replace('-', '/') + " " + x.Time,
                    });
                });
                return Success(new { list = fin }, false, false);
            }
            catch (Exception ex)
            {
                return Failure(ex, null);
            }
        }

        /// <summary>
        /// 获取质检报表-查询
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("QueryDataNewZX")]
        public IHttpActionResult QueryDataNewZX(FinalPowerTestReportSearchModel2 model)
        {
            try
            {
                string sn = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    var sns = model.SerialNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList()
                        .Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    sn = string.Join("','", sns);
                    sn = "'" + sn + "'";
                }
                // The serial list is prepared as above, while PalletNum and the other filters
                // reach QueryDataZX exactly as posted.
                var result = db.QueryDataZX(sn, model.WorkOrder, model.TestTimeBegin, model.TestTimeEnd, model.WorkShop, model.PalletNum, model.OrderNum, model.ContainerNum, model.CheckNum, model.CrysType);
                return Success(new { list = result }, false, false);
            }
            catch (Exception ex)
            {
                return Failure(ex, null);
            }
        }

        /// <summary>
        /// 获取质检报表-查询
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("QueryDataNewDH")]
        public IHttpActionResult QueryDataNewDH(FinalPowerTestReportSearchModel model)
        {
            try
            {
                string sn = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    var sns = model.SerialNum.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList()
                        .Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    sn = string.Join("','", sns);
                    sn = "'" + sn + "'";
                }
                // Same argument order and preparation as QueryDataNewZX, sent to QueryDataDH
                // instead.
                var result = db.QueryDataDH(sn, model.WorkOrder, model.TestTimeBegin, model.TestTimeEnd, model.WorkShop, model.PalletNum, model.OrderNum, model.ContainerNum, model.CheckNum, model.CrysType);
                return Success(new { list = result }, false, false);
            }
            catch (Exception ex)
            {
                return Failure(ex, null);
            }
        }

        /// <summary>
        /// 获取CTM数据-查询
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("QueryCTM")]
        public IHttpActionResult QueryCTM(CTMSearchModel model)
        {
            try
            {
                // The whole search model is handed to the data layer, with no preprocessing here.
                var result = db.QueryCTM(model);
                return Success(new { list = result }, false, false);
            }
            catch (Exception ex)
            {
                // Only the message is logged, under the action name, and the client gets a fixed
                // message instead of the exception details.
                Apewer.Logger.Write("QueryCTM", ex.Message);
                return Failure("报表执行发生异常，请及时联系管理员查看日志信息", null, false);
            }
        }

        /// <summary>
        /// 获取缺陷位置占比
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost, Route("QueryDefectPosition")]
        public IHttpActionResult QueryDefectPosition(DefectPositionSearchModel model)
        {
            try
            {
                // The search model goes to the data layer unchanged, as in QueryCTM.
                var result = db.QueryDefectPosition(model);
                return Success(new { list = result }, false, false);
            }
            catch (Exception ex)
            {
                // Errors follow the QueryCTM pattern: the message is logged under this action's
                // name and the client receives the same fixed text.
                Apewer.Logger.Write("QueryDefectPosition", ex.Message);
                return Failure("报表执行发生异常，请及时联系管理员查看日志信息", null, false);
            }
        }
    }
}
