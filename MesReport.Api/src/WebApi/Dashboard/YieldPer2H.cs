/*
 * Serves production counts bounded by the current shift for dashboards. Every endpoint except
 * Areas takes its window from Period.Shift and opens a MesMain source through Dao. The per-process
 * endpoints build a YieldService over that source and ask one of its Sites methods for YieldRange
 * buckets. The trailing argument matches the hours named in each caption. Every response echoes
 * areacode and lineid back beside the result lists. Range and Site are nested result shapes that
 * write themselves out with lowercase JSON keys.
 */
using Apewer;
using Apewer.AspNetBridge;
using Apewer.Source;
using One.MesMain;
using One.MesReport;
using One.MesReport.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;
using One;

namespace Warehouse.WebApi.Dashboard
{
    public class YieldPer2H : BaseController
    {
        /// <summary>
        /// 车间
        /// </summary>
        [Caption("列出车间")]
        [HttpGet, Route("api/dashboard/yield-per-2h/areas")]
        public IHttpActionResult Areas()
        {
            // The source is disposed when the block ends, after Success has wrapped the rows.
            using (var dao = Dao.MesMain())
            {
                // Only rows with active_flag = 1 are returned, and an empty table yields an empty
                // list.
                var areas = dao.Query<df_areas>("select * from df_areas where active_flag = 1");
                return Success(areas);
            }
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="areacode">车间</param>
        /// <param name="lineid">线体</param>
        /// <returns>数据</returns>
        [Caption("查询各流程的每两小时产量")]
        [HttpGet, Route("api/dashboard/yield-per-2h/query")]
        public IHttpActionResult Query(string areacode, string lineid)
        {
            // The shift window is computed at request time, so two calls across a shift change see
            // different begin and end values.
            var range = Period.Shift();
            var begin = range.BeginDateTime;
            var end = range.EndDateTime;
            var ranges = new List<Range>();
            Dao.MesMain().UseSource(mes =>
            {
                // First throws when no active YP process exists for the area, so an unknown
                // areacode fails the request. The process code found here is not used outside this
                // lambda.
                var process = mes.Query<df_processes>("select * from df_processes where area_code = @0 and site_group='YP' and active_flag = 1", areacode).Select(x => x.process_code).First();
            });
            // The ranges list is the one created before the callback, and nothing in this method
            // adds to it.
            return Success(new
            {
                areacode,
                lineid,
                ranges
            });
        }

        /// <summary>
        /// 查询各流程数据
        /// </summary>
        /// <param name="areacode">车间</param>
        /// <param name="lineid">线体</param>
        /// <param name="process">流程</param>
        /// <returns>数据</returns>
        [Caption("查询各流程的每两小时产量")]
        [HttpGet, Route("api/dashboard/process_yield-per-2h/query")]
        public IHttpActionResult Query(string areacode, string lineid, string process)
        {
            var range = Period.Shift(); //获取当前班次时间，
            var begin = range.BeginDateTime;
            var end = range.EndDateTime;

            // The list starts empty, so the response still has a ranges array if the service finds
            // nothing.
            var ranges = new List<YieldService.YieldRange>();

            Dao.MesMain().UseSource(mes =>
            {
                var service = new YieldService(mes);
                // Under that profile name, M45 is queried as M15. The reassignment changes the
                // captured parameter, but the response does not include process, so callers never
                // see the swap.
                if (OneProgram.ProfileName == "泰明报表" && process == "M45")
                {
                    process = "M15";
                }
                // The final 2 pairs with the two-hour caption, and QueryLP passes 1 for its hourly
                // caption.
                ranges = service.Sites(begin, end, areacode, lineid, process, 2);
            });
            return Success(new
            {
                areacode,
                lineid,
                ranges
            });
        }

        /// <summary>
        /// 查询各流程数据
        /// </summary>
        /// <param name="areacode">车间</param>
        /// <param name="lineid">线体</param>
        /// <param name="process">流程</param>
        /// <returns>数据</returns>
        [Caption("查询各流程的每小时产量")]
        [HttpGet, Route("api/dashboard/process_yield-per-1h/query")]
        public IHttpActionResult QueryLP(string areacode, string lineid, string process)
        {
            var range = Period.Shift(); //获取当前班次时间，
            var begin = range.BeginDateTime;
            var end = range.EndDateTime;

            var ranges = new List<YieldService.YieldRange>();

            Dao.MesMain().UseSource(mes =>
            {
                var service = new YieldService(mes);
                // This endpoint has no profile remap, so M45 is queried as M45 here even under
                // that profile.
                ranges = service.Sites(begin, end, areacode, lineid, process, 1);
            });
            return Success(new
            {
                areacode,
                lineid,
                ranges
            });
        }

        /// <summary>
        /// 查询各流程数据
        /// </summary>
        /// <param name="areacode">车间</param>
        /// <param name="lineid">线体</param>
        /// <param name="process">流程</param>
        /// <returns>数据</returns>
        [Caption("查询示例各流程的每两小时产量")]
        [HttpGet, Route("api/dashboard/process_yield-per-2h/queryTM")]
        public IHttpActionResult QueryTM(string areacode, string lineid, string process)
        {
            var range = Period.Shift(); //获取当前班次时间，
            var begin = range.BeginDateTime;
            var end = range.EndDateTime;

            var ranges = new List<YieldService.YieldRange>();

            Dao.MesMain().UseSource(mes =>
            {
                var service = new YieldService(mes);
                if (OneProgram.ProfileName == "泰明报表" && process == "M45")
                {
                    process = "M15";
                }
                // SitesTM takes the same arguments as Sites, including the remapped process and
                // the two-hour size.
                ranges = service.SitesTM(begin, end, areacode, lineid, process, 2);
            });
            return Success(new
            {
                areacode,
                lineid,
                ranges
            });
        }

        /// <summary>
        /// 查询HEL数据
        /// </summary>
        /// <param name="areacode">车间</param>
        /// <param name="lineid">线体</param>
        /// <param name="process">流程</param>
        /// <returns>数据</returns>
        [Caption("查询示例HEL的每两小时产量")]
        [HttpGet, Route("api/dashboard/process_yield-per-2h/queryTMHEL")]
        public IHttpActionResult QueryTMHEL(string areacode, string lineid, string process)
        {
            var range = Period.Shift(); //获取当前班次时间，
            var begin = range.BeginDateTime;
            var end = range.EndDateTime;

            var ranges = new List<YieldService.YieldRange>();
            // Both lists start empty so that each key is present in the response even if the
            // callback assigns neither.
            var ranges2 = new List<YieldService.YieldRange>();

            Dao.MesMain().UseSource(mes =>
            {
                var service = new YieldService(mes);
                if (OneProgram.ProfileName == "泰明报表" && process == "M45")
                {
                    process = "M15";
                }
                ranges = service.SitesTM(begin, end, areacode, lineid, process, 2);
                // Both calls use the same window, area, line and remapped process. They differ
                // only in which service method fills them, and the results appear as ranges and
                // ranges2.
                ranges2 = service.SitesTM2(begin, end, areacode, lineid, process, 2);
            });
            return Success(new
            {
                areacode,
                lineid,
                ranges,
                ranges2
            });
        }

        /// <summary>
        /// 查询层压后检
        /// </summary>
        /// <param name="areacode">车间</param>
        /// <param name="lineid">线体</param>
        /// <param name="process">流程</param>
        /// <returns>数据</returns>
        [Caption("查询示例层压后检每两小时不良的产量")]
        [HttpGet, Route("api/dashboard/process_yield-per-2h/queryTMN40")]
        public IHttpActionResult QueryTMN40(string areacode, string lineid, string process)
        {
            var range = Period.Shift(); //获取当前班次时间，
            var begin = range.BeginDateTime;
            var end = range.EndDateTime;
            var ranges = new List<YieldService.YieldRange>();

            Dao.MesMain().UseSource(mes =>
            {
                var service = new YieldService(mes);
                if (OneProgram.ProfileName == "泰明报表" && process == "M45")
                {
                    process = "M15";
                }
                // SitesTMN40 gets the same window and remapped process as the other TM variants.
                ranges = service.SitesTMN40(begin, end, areacode, lineid, process, 2);
            });
            return Success(new
            {
                areacode,
                lineid,
                ranges
            });
        }

        /// <summary>
        /// 查询IV数据
        /// </summary>
        /// <param name="areacode">车间</param>
        /// <param name="lineid">线体</param>
        /// <returns>数据</returns>
        [Caption("查询IV的每两小时产量")]
        [HttpGet, Route("api/dashboard/iv-yield-per-2h/query")]
        public IHttpActionResult QueryIV(string areacode, string lineid)
        {
            var range = Period.Shift(); //获取当前班次时间，
            var begin = range.BeginDateTime;
            var end = range.EndDateTime;
            // Declared with the nested Range type rather than YieldService.YieldRange, and it
            // stays empty in this method.
            var ranges = new List<Range>();
            Dao.MesMain().UseSource(mes =>
            {
                // As in Query, First fails when the area has no active YP process, and the code it
                // reads stays inside the lambda.
                var process = mes.Query<df_processes>("select * from df_processes where area_code = @0 and site_group='YP' and active_flag = 1", areacode).Select(x => x.process_code).First();
            });
            return Success(new
            {
                areacode,
                lineid,
                ranges
            });
        }


        /// <summary>
        /// 生产进度
        /// </summary>
        [Serializable]
        public class Range : Apewer.IToJson
        {
            /// <summary>
            /// 开始时间
            /// </summary>
            public string Begin { get; set; }

            /// <summary>
            /// 结束时间
            /// </summary>
            public string End { get; set; }

            /// <summary>
            /// 数据
            /// </summary>
            public List<Site> Sites { get; set; }

            /// <summary>
            /// 初始化
            /// </summary>
            public Range()
            {
                // Sites is never null after construction, so ToJson always writes an array for it,
                // possibly empty.
                Sites = new List<Site>();
            }

            /// <summary>
            /// 转换至 JSON
            /// </summary>
            /// <returns>JSON</returns>
            public Json ToJson()
            {
                var json = new Json();
                json.SetProperty("begin", Begin);
                json.SetProperty("end", End);
                // The site list is converted through Json.From, so each Site's own ToJson supplies
                // its keys.
                json.SetProperty("sites", Apewer.Json.From(Sites));
                return json;
            }
        }

        /// <summary>
        /// 数据
        /// </summary>
        [Serializable]
        public class Site : Apewer.IToJson
        {
            /// <summary>
            /// 产线编号
            /// </summary>
            public string Code { get; set; }

            /// <summary>
            /// 工序/流程
            /// </summary>
            public string Process { get; set; }

            /// <summary>
            /// 产量
            /// </summary>
            public long Trace { get; set; }

            /// <summary>
            /// 转换至 JSON
            /// </summary>
            /// <returns>JSON</returns>
            public Json ToJson()
            {
                var json = new Json();
                json.SetProperty("code", Code);
                json.SetProperty("process", Process);
                // Trace is a long, so large counts are written without narrowing.
                json.SetProperty("trace", Trace);
                return json;
            }
        }
    }
}
