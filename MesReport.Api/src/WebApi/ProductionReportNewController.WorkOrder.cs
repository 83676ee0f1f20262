/*
 * Exposes work-order actions for the production report: each action builds a new
 * ProductionReportNewDal for that request, passes its parameters through, and wraps the result in
 * EchoOk. UpdateQuantity and EndOrder also pass the logged-in user's ID and name, read from the
 * session. GetWorkOrderDetailByProcess does real work here. It loads per-process quantity rows for
 * a work order. It adds fixed entries when the process is "火眼". It then overwrites the quantity
 * and serials of area-bound rows with values taken from the preceding process or from an assembly
 * count. Finally it returns the rows for the requested process. Nothing is shared between calls
 * except the session.
 */
using Apewer;
using Apewer.Excel;
using Apewer.Web;
using Apewer.Web.Http;
using NPOI.HSSF.UserModel;
using Newtonsoft.Json;
using Warehouse.DAL;
using Warehouse.DAL.Report;
using Warehouse.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Web;

namespace Warehouse.WebApi
{
    public partial class ProductionReportNewController : BaseController
    {
        public IActionResult GetProductionList()
        {
            return null;
        }
        public IActionResult[] asdfasdf()
        {
            IActionResult[] result = null;
            try
            {
                Debug.WriteLine("AAAAA");
                result = new IActionResult[] { Echo(""), Echo("") };
                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }

        #region 获取排程
        public IActionResult GetWorkOrderByRoute(string startTime, string endTime, string type)
        {
            // The start and end times are passed to the DAL as raw strings, so any parsing or
            // validation happens there.
            return EchoOk(new ProductionReportNewDal().GetWorkOrderByRoute(startTime, endTime, type));
        }
        #endregion


        #region 更新状态，上线时间
        public IActionResult UpdateStatus(string workOrder)
        {
            return EchoOk(new ProductionReportNewDal().UpdateStatus(workOrder));
        }
        #endregion

        #region 更新实际数量（装框结束，修改STS,E10）
        public IActionResult UpdateQuantity(string workOrder, string process, string indication)
        {
            // A missing session value becomes an empty string rather than null, so the DAL always
            // receives non-null employee fields even for a caller who isn't logged in.
            string EmployeeID = HttpContext.Session[SessionKey.UserID] == null ? "" : HttpContext.Session[SessionKey.UserID].ToString();
            string EmployeeName = HttpContext.Session[SessionKey.UserName] == null ? "" : HttpContext.Session[SessionKey.UserName].ToString();

            return EchoOk(new ProductionReportNewDal().UpdateQuantity(workOrder, process, indication, EmployeeID, EmployeeName));
        }
        #endregion



        #region 检查是否可以开始派单
        public IActionResult CheckStartOrder(string woNumber)
        {
            //检查该批次是否有前站批次，前站批次是否有未生产完的批次
            return EchoOk(new ProductionReportNewDal().CheckStartOrder(woNumber));

        }
        #endregion

        #region 检查是否可以结束派单
        public IActionResult CheckEndOrder(string woNumber, string processName)
        {

            // The DAL's result is wrapped and returned unchanged.
            return EchoOk(new ProductionReportNewDal().CheckEndOrder(woNumber, processName));
        }
        #endregion

        #region 结束派单

        public IActionResult EndOrder(string woNumber, string process)
        {
            // Uses the same session fallback as UpdateQuantity: absent user ID or name is sent to
            // the DAL as an empty string.
            string EmployeeID = HttpContext.Session[SessionKey.UserID] == null ? "" : HttpContext.Session[SessionKey.UserID].ToString();
            string EmployeeName = HttpContext.Session[SessionKey.UserName] == null ? "" : HttpContext.Session[SessionKey.UserName].ToString();

            return EchoOk(new ProductionReportNewDal().EndOrder(woNumber, process, EmployeeID, EmployeeName));
        }
        #endregion

        #region 批次详情
        public IActionResult GetWorkOrderDetailByProcess(string workOrder, string processName)
        {
            // This older DAL is used only to fetch assembly counts for "焊接" rows. Its string
            // result goes through int.Parse, so a non-numeric or empty value throws a
            // FormatException out of the action.
            ProductionReportDal DT = new ProductionReportDal();

            // These rows are modified in place by the loops below, so later lookups read values
            // that may already have been replaced earlier in the same pass.
            List<MadeInModel> showQuantity = new ProductionReportNewDal().GetWorkOrderQuantity(workOrder);


            List<object> showData = new List<object>();

            // A null or empty process name is treated as "火眼", so a caller who omits it gets the
            // three fixed entries below.
            if (string.IsNullOrEmpty(processName))
            {
                processName = "火眼";
            }

            switch (processName)
            {
                // "划片" and "划线" add nothing here; any rows for them come only from the final
                // filter by process name.
                case "划片":
                case "划线":
                    break;
                case "火眼":
                    // Each fixed entry copies MadeIn and Serials from the first row with that
                    // process name. If there is no such row, it uses 0 and an empty array. For
                    // example, when no "分选" row exists, the entry is "分选" with 0 and no serials.
                    showData.Add(new MadeInModel
                    {
                        ProcessName = "火眼",
                        MadeIn = showQuantity.Where(w => w.ProcessName == "火眼").FirstOrDefault() == null ? 0 : showQuantity.Where(w => w.ProcessName == "火眼").FirstOrDefault().MadeIn,
                        Serials = showQuantity.Where(w => w.ProcessName == "火眼").FirstOrDefault() == null ? new object[] { } : showQuantity.Where(w => w.ProcessName == "火眼").FirstOrDefault().Serials
                    });
                    showData.Add(new MadeInModel
                    {
                        ProcessName = "分选",
                        MadeIn = showQuantity.Where(w => w.ProcessName == "分选").FirstOrDefault() == null ? 0 : showQuantity.Where(w => w.ProcessName == "分选").FirstOrDefault().MadeIn,
                        Serials = showQuantity.Where(w => w.ProcessName == "分选").FirstOrDefault() == null ? new object[] { } : showQuantity.Where(w => w.ProcessName == "分选").FirstOrDefault().Serials
                    });
                    showData.Add(new MadeInModel
                    {
                        ProcessName = "焊接前测试",
                        MadeIn = showQuantity.Where(w => w.ProcessName == "焊接前测试").FirstOrDefault() == null ? 0 : showQuantity.Where(w => w.ProcessName == "焊接前测试").FirstOrDefault().MadeIn,
                        Serials = showQuantity.Where(w => w.ProcessName == "焊接前测试").FirstOrDefault() == null ? new object[] { } : showQuantity.Where(w => w.ProcessName == "焊接前测试").FirstOrDefault().Serials
                    });
                    break;
            }
            // The requested (or defaulted) process name is kept for the final filter that picks
            // rows to return.
            string type = processName;


            // Only rows with an AreaName are recalculated. The inner loop runs the switch once for
            // every row sharing the area, including the row itself, so the switch always runs at
            // least once. Each repeat applies the same assignment. Rows whose process isn't listed
            // in the switch keep the values from the DAL.
            showQuantity.ForEach(s =>
            {
                if (s.AreaName == null)
                {
                }
                else
                {
                    showQuantity.ForEach(x =>
                    {
                        if (x.AreaName == s.AreaName)
                        {
                            switch (s.ProcessName)
                            {
                                case "焊接":
                                    {
                                        // The area name is tested for "一", "二", "三" and "四" in
                                        // that order, and the first match selects assembly line
                                        // "1" to "4". A name containing none of them leaves MadeIn
                                        // as loaded. A name containing both "一" and "二" uses "1".
                                        if (s.AreaName.ToString().IndexOf("一") >= 0)
                                        {
                                            s.MadeIn = int.Parse(DT.GetMakingInAssembly("1", workOrder));
                                        }
                                        else if (s.AreaName.ToString().IndexOf("二") >= 0)
                                        {
                                            s.MadeIn = int.Parse(DT.GetMakingInAssembly("2", workOrder));
                                        }
                                        else if (s.AreaName.ToString().IndexOf("三") >= 0)
                                        {
                                            s.MadeIn = int.Parse(DT.GetMakingInAssembly("3", workOrder));
                                        }
                                        else if (s.AreaName.ToString().IndexOf("四") >= 0)
                                        {
                                            s.MadeIn = int.Parse(DT.GetMakingInAssembly("4", workOrder));
                                        }
                                        break;
                                    }
                                case "叠层":
                                    {
                                        // Takes its values from the first "焊接" row in the whole
                                        // list, not one from the same area. If that row comes
                                        // earlier in the list, its MadeIn has already been
                                        // replaced by the assembly count.
                                        s.MadeIn = showQuantity.Where(w => w.ProcessName == "焊接").FirstOrDefault() == null ? 0 : showQuantity.Where(w => w.ProcessName == "焊接").FirstOrDefault().MadeIn;
                                        s.Serials = showQuantity.Where(w => w.ProcessName == "焊接").FirstOrDefault() == null ? new object[] { } : showQuantity.Where(w => w.ProcessName == "焊接").FirstOrDefault().Serials;
                                        break;
                                    }
                                case "层压":
                                    {
                                        // "层压" takes its values from the first "叠层" row in the
                                        // list, falling back to 0 and empty serials. The same
                                        // source-row pattern continues through "层压后检验", "装框", "清洗"
                                        // and "包装", each reading the stage before it.
                                        s.MadeIn = showQuantity.Where(w => w.ProcessName == "叠层").FirstOrDefault() == null ? 0 : showQuantity.Where(w => w.ProcessName == "叠层").FirstOrDefault().MadeIn;
                                        s.Serials = showQuantity.Where(w => w.ProcessName == "叠层").FirstOrDefault() == null ? new object[] { } : showQuantity.Where(w => w.ProcessName == "叠层").FirstOrDefault().Serials;
                                        break;
                                    }
                                case "层压后检验":
                                    {
                                        s.MadeIn = showQuantity.Where(w => w.ProcessName == "层压").FirstOrDefault() == null ? 0 : s.MadeIn = showQuantity.Where(w => w.ProcessName == "层压").FirstOrDefault().MadeIn;
                                        s.Serials = showQuantity.Where(w => w.ProcessName == "层压").FirstOrDefault() == null ? new object[] { } : showQuantity.Where(w => w.ProcessName == "层压").FirstOrDefault().Serials;
                                        break;
                                    }
                                case "装框":
                                    {
                                        s.MadeIn = showQuantity.Where(w => w.ProcessName == "层压后检验").FirstOrDefault() == null ? 0 : s.MadeIn = showQuantity.Where(w => w.ProcessName == "层压后检验").FirstOrDefault().MadeIn;
                                        s.Serials = showQuantity.Where(w => w.ProcessName == "层压后检验").FirstOrDefault() == null ? new object[] { } : s.Serials = showQuantity.Where(w => w.ProcessName == "层压后检验").FirstOrDefault().Serials;
                                        break;
                                    }
                                case "清洗":
                                    {
                                        s.MadeIn = showQuantity.Where(w => w.ProcessName == "装框").FirstOrDefault() == null ? 0 : s.MadeIn = showQuantity.Where(w => w.ProcessName == "装框").FirstOrDefault().MadeIn;
                                        s.Serials = showQuantity.Where(w => w.ProcessName == "装框").FirstOrDefault() == null ? new object[] { } : s.Serials = showQuantity.Where(w => w.ProcessName == "装框").FirstOrDefault().Serials;
                                        break;
                                    }
                                case "全检":
                                    {
                                        // "全检" prefers the first "清洗" row. If there is none, it
                                        // falls back to the first "装框" row, and only then to 0.
                                        // Serials follow the same order of preference.
                                        s.MadeIn = showQuantity.Where(w => w.ProcessName == "清洗").FirstOrDefault() == null ? showQuantity.Where(w => w.ProcessName == "装框").FirstOrDefault() == null ? 0 : showQuantity.Where(w => w.ProcessName == "装框").FirstOrDefault().MadeIn : s.MadeIn = showQuantity.Where(w => w.ProcessName == "清洗").FirstOrDefault().MadeIn;
                                        s.Serials = showQuantity.Where(w => w.ProcessName == "清洗").FirstOrDefault() == null ? showQuantity.Where(w => w.ProcessName == "装框").FirstOrDefault() == null ? new object[] { } : showQuantity.Where(w => w.ProcessName == "装框").FirstOrDefault().Serials : showQuantity.Where(w => w.ProcessName == "清洗").FirstOrDefault().Serials;
                                        break;
                                    }
                                case "包装":
                                    {
                                        // "包装" copies from the first "全检" row, which may itself
                                        // have been rewritten from "清洗" or "装框" earlier in the
                                        // pass, depending on list order.
                                        s.MadeIn = showQuantity.Where(w => w.ProcessName == "全检").FirstOrDefault() == null ? 0 : s.MadeIn = showQuantity.Where(w => w.ProcessName == "全检").FirstOrDefault().MadeIn;
                                        s.Serials = showQuantity.Where(w => w.ProcessName == "全检").FirstOrDefault() == null ? new object[] { } : s.Serials = showQuantity.Where(w => w.ProcessName == "全检").FirstOrDefault().Serials;
                                        break;
                                    }

                            }
                        }
                    });
                }
            });
            // Every row whose process name equals the requested one is appended after any fixed
            // entries. For "火眼", this means a loaded "火眼" row is added after the three entries
            // built above.
            showQuantity.ForEach(item =>
            {
                if (type == item.ProcessName)
                {
                    showData.Add(item);
                }
            });
            // The response is the list of MadeInModel objects, typed as object. An unmatched
            // process name that isn't "火眼" yields an empty list.
            return EchoOk(showData);

        }
        #endregion

        public IActionResult SaveProductData()
        {
            return EchoOk();
        }
    }

}
