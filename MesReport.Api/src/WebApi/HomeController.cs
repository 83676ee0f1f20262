/*
 * Serves the home dashboard data. Each GET action reads the inherited Begin, End, Area and LineId
 * filters, calls the matching method on one shared Service instance, reshapes the result into
 * anonymous JSON objects and returns it through Success. The two flags passed to Success are the
 * cache and ignore-null switches. The rate endpoints go through Summary, which queries three
 * consecutive periods. The defect endpoints run two counts on one MES connection obtained from
 * UseMes. The CTM and Making endpoints group flat rows by a key before returning them.
 */
using Apewer.AspNetBridge;
using One;
using One.MesMain;
using One.MesReport;
using One.MesReport.Home;
using Service = One.MesReport.Home.Service;
using One.MesReport.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.WebApi
{
    public class HomeController : BaseController
    {
        /// <summary>
        /// One Service per controller instance serves every action. CountDefects and CountELDefects
        /// also get their MES connection through it.
        /// </summary>
        private Service service = new Service();

        /// <summary>
        /// 📂出货包装投入产量看板：查询筛选条件
        /// </summary>
        [HttpGet]
        [Route("api/home/getOptions")]
        public IHttpActionResult GetOptions()
        {
            return Success(service.GetOptions(), true, true);
        }

        /// <summary>
        /// Runs the same rate query three times with the same Area and LineId: once for Begin..End,
        /// once for the period Previous() returns, and once for the period before that. Each
        /// earlier result is reduced with Rate.Sum.
        /// </summary>
        private IHttpActionResult Summary(Func<DateTime, DateTime, int, int, Rate[]> func)
        {
            var inCurrent = func(Begin, End, Area, LineId);

            // Previous() is applied to the current period and then again to its result, giving the
            // two earlier periods in order.
            var previously1 = new Period(Begin, End).Previous();
            var inPreviously1 = func(previously1.BeginDateTime, previously1.EndDateTime, Area, LineId);
            var previouslySummary1 = Rate.Sum(inPreviously1);

            var previously2 = previously1.Previous();
            var inPreviously2 = func(previously2.BeginDateTime, previously2.EndDateTime, Area, LineId);
            var previouslySummary2 = Rate.Sum(inPreviously2);

            // The comparison is the relative change of the first earlier period against the second
            // earlier period, not the change of the current period. For example, sums of 0.9 and
            // 0.8 give (0.9 - 0.8) / 0.8 = 0.125.
            var comparison = 0.0;
            // Testing > 0 || < 0 rules out zero, so a zero sum never reaches the division. It also
            // rules out NaN, because both comparisons are false for NaN. In both cases comparison
            // stays 0.0.
            if (previouslySummary2.Value > 0 || previouslySummary2.Value < 0)
            {
                comparison = (previouslySummary1.Value - previouslySummary2.Value) / previouslySummary2.Value;
            }

            // Each period appears as its summed Rate ("current") together with its raw per-item
            // rates ("inCurrent"), so the client can show the totals and the breakdown.
            var json = new { current = Rate.Sum(inCurrent), inCurrent, previously1 = new { current = previouslySummary1, inCurrent = inPreviously1 }, previously2 = new { current = previouslySummary2, inCurrent = inPreviously2 }, comparison };
            return Success(json, true, true);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：产品结构维度，模块直通率
        /// </summary>
        [HttpGet]
        [Route("api/home/rateOfMolding")]
        public IHttpActionResult RateOfMolding()
        {
            // The Service method is passed as a method group, so Summary decides which periods it
            // is called with.
            return Summary(service.RateOfMolding);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：产品结构维度，电池片直通率
        /// </summary>
        [HttpGet]
        [Route("api/home/rateOfMoldingOnce")]
        public IHttpActionResult RateOfMoldingOnce()
        {
            return Summary(service.RateOfMoldingOnce);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：产品结构维度，电池串合格率
        /// </summary>
        [HttpGet]
        [Route("api/home/percentOfStringPass")]
        public IHttpActionResult PercentOfStringPass()
        {
            return Summary(service.PercentOfStringPass);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：产品结构维度，组件直通率
        /// </summary>
        [HttpGet]
        [Route("api/home/firstPassYield")]
        public IHttpActionResult FirstPassYield()
        {
            return Summary(service.FirstPassYield);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：产品结构维度，电池成品合格率
        /// </summary>
        [HttpGet]
        [Route("api/home/cellYield")]
        public IHttpActionResult CellYield()
        {
            // The service returns ready text, which is wrapped as { text } so the response is a
            // JSON object.
            var text = service.CellYield(Begin, End, Area, LineId);
            return Success(new { text }, true, true);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：裂片率看板
        /// </summary>
        [HttpGet]
        [Route("api/home/getFragmentRate")]
        public IHttpActionResult GetFragmentRate()
        {
            // Only the date range and Area are passed here; LineId is not used by this endpoint.
            string result = service.getFragmentRate(Begin, End, Area);
            return Success(result, false, false);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：电池片刮刀破片、隐裂、不良、串焊不良维修
        /// </summary>
        [HttpGet]
        [Route("api/home/getStringRepairRate")]
        public IHttpActionResult GetStringRepairRate()
        {
            // Returns the service's string as is, with caching and null-ignoring both off.
            string result = service.getStringRepairRate(Begin, End, Area, LineId);
            return Success(result, false, false);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：EL维修率看板
        /// </summary>
        [HttpGet]
        [Route("api/home/getELRepairRate")]
        public IHttpActionResult GetELRepairRate()
        {
            string result = service.getELRepairRate(Begin, End, Area, LineId);
            return Success(result, false, false);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：电池片刮刀破片、隐裂、不良、串焊不良维修
        /// </summary>
        [HttpGet]
        [Route("api/home/getYieldRate")]
        public IHttpActionResult GetYieldRate()
        {
            string result = service.getYieldRate(Begin, End, Area, LineId);
            return Success(result, false, false);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：组件成品合格率
        /// </summary>
        [HttpGet]
        [Route("api/home/assemblyYield")]
        public IHttpActionResult AssemblyYield()
        {
            var text = service.AssemblyYield(Begin, End, Area, LineId);
            return Success(new { text }, true, true);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：产品结构：不良类别统计
        /// </summary>
        [HttpGet]
        [Route("api/home/countDefects")]
        public IHttpActionResult CountDefects()
        {
            // UseMes hands one connection to the lambda, so the defect counts and the defect
            // serial counts are read through the same source. The lambda's return value becomes
            // the action result.
            return service.UseMes(mes =>
            {

                var defects = service.CountDefects(mes, Begin, End, Area, LineId);
                var defectSerials = service.CountDefectSerials(mes, Begin, End, Area, LineId);
                var json = new { defects, serials = defectSerials };
                return Success(json, true, true);
            });
        }

        /// <summary>
        /// 📂出货包装投入产量看板：结构件不良类别统计
        /// </summary>
        [HttpGet]
        [Route("api/home/countELDefects")]
        public IHttpActionResult CountELDefects()
        {
            return service.UseMes(mes =>
            {

                // Same shape as CountDefects: the EL defect counts go under "defects" and the EL
                // serial counts under "serials".
                var defects = service.CountELDefects(mes, Begin, End, Area, LineId);
                var defectSerials = service.CountELDefectSerials(mes, Begin, End, Area, LineId);
                var json = new { defects, serials = defectSerials };
                return Success(json, true, true);
            });
        }

        /// <summary>
        /// 📂出货包装投入产量看板：CTM工位直通率
        /// </summary>
        [HttpGet]
        [Route("api/home/getCTMJX")]
        public IHttpActionResult GetCTMJX()
        {

            // Area is passed to the CTM query as the line. Only the calendar date of Begin is
            // sent; End and LineId are ignored.
            int line = Area;

            List<CtmResponsejx> ctmData = service.GetCtmDataJx(line.ToString(), Begin.ToString("yyyy-MM-dd"));

            // Distinct keeps the order in which each Uop first appears, so the groups come out in
            // data order.
            string[] uops = ctmData.Select(x => x.Uop).Distinct().ToArray();

            List<ctmResponse> result = new List<ctmResponse>();

            for (var i = 0; i < uops.Length; i++)
            {
                ctmResponse temp = new ctmResponse();
                temp.Uop = uops[i];
                // FindAll runs at once and copies into a new list the rows whose Uop equals this
                // group's key. Each ctmResponse therefore holds only the rows of its own Uop.
                temp.Result = ctmData.FindAll((a) => a.Uop == uops[i]);
                result.Add(temp);
            }

            return Success(result, false, false);

        }

        /// <summary>
        /// 📂出货包装投入产量看板：产品结构看板:获取A类产出产品达成数量或生产良率
        /// </summary>
        [HttpGet]
        [Route("api/home/getARate")]
        public IHttpActionResult GetARate()
        {
            // Area, LineId and the date of Begin are turned into strings before the call. The
            // "yyyy-MM-dd" format sends a day, not a time range.
            List<myRate> aRate = service.GetARate(Area.ToString(), LineId.ToString(), Begin.ToString("yyyy-MM-dd"));

            return Success(aRate, false, false);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：工单完成率
        /// </summary>
        [HttpGet]
        [Route("api/home/getWoGoodRate")]
        public IHttpActionResult GetWoGoodRate()
        {
            List<myRate> WoGoodRate = service.GetWoGoodRate(Area.ToString(), LineId.ToString(), Begin.ToString("yyyy-MM-dd"));

            return Success(WoGoodRate, false, false);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：一次维修率
        /// </summary>
        [HttpGet]
        [Route("api/home/getOnceRepair")]
        public IHttpActionResult GetOnceRepair()
        {
            List<myRate> OnceRepair = service.GetOnceRepair(Area.ToString(), LineId.ToString(), Begin.ToString("yyyy-MM-dd"));

            return Success(OnceRepair, false, false);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：多次维修率
        /// </summary>
        [HttpGet]
        [Route("api/home/getMoreRepair")]
        public IHttpActionResult GetMoreRepair()
        {
            List<myRate> MoreRepair = service.GetMoreRepair(Area.ToString(), LineId.ToString(), Begin.ToString("yyyy-MM-dd"));

            return Success(MoreRepair, false, false);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：功率段分布统计
        /// </summary>
        [HttpGet]
        [Route("api/home/powerDist5W")]
        public IHttpActionResult PowerDist5W()
        {
            var distribution = service.PowerDist5W(Begin, End, Area, LineId);
            // Item1 of each tuple is the power bucket and Item2 is the count. They are renamed so
            // the JSON has named fields.
            var json = new { distribution = distribution.Select(x => new { power = x.Item1, count = x.Item2 }).ToArray() };
            return Success(json, true, true);
        }

        /// <summary>
        /// 📂出货包装投入产量看板：先组装后出货玻璃，组件生产看板
        /// </summary>
        [HttpGet]
        [Route("api/home/making")]
        public IHttpActionResult Making()
        {
            // Each tuple carries the day, the department, and two long values, which are exposed
            // as value and yield.
            var values = service.Making(Begin, End, Area, LineId);
            var current = values.Select(x => new { daily = x.Item1, department = x.Item2, value = x.Item3, yield = x.Item4 }).ToArray();

            // Groups the flat rows by their day string. The first row of a day creates the list,
            // and later rows with the same day are appended to it, so each department row lands
            // under exactly one day.
            var detail = new Dictionary<string, List<Tuple<string, string, long, long>>>();
            foreach (var v in values)
            {
                var daily = v.Item1;
                if (!detail.ContainsKey(daily))
                {
                    detail.Add(daily, new List<Tuple<string, string, long, long>>());
                }
                detail[daily].Add(v);
            }

            // The grouped rows are turned into arrays of { daily, value[] }. The day is dropped
            // from the inner items because it is already the key.
            var arrayDaily = detail.Select(x => new
            {
                daily = x.Key,
                value = x.Value.Select(a => new
                {
                    department = a.Item2,
                    value = a.Item3,
                    yield = a.Item4
                }).ToArray()
            }).ToArray();

            var json = new { current, detail = arrayDaily };
            return Success(json, true, true);
        }

    }

    /// <summary>
    /// One CTM group: a Uop key and every CtmResponsejx row that has that Uop.
    /// </summary>
    public class ctmResponse
    {
        public string Uop { get; set; }

        public List<CtmResponsejx> Result { get; set; }
    }
}
