/*
 * Serves the site board's yield and capacity endpoints. Most actions open a YieldService, pass the
 * query-string area and process codes straight to one of its methods, and wrap the result with
 * Success before the service is disposed. DefectsVsN60TM instead queries the MES database directly
 * and counts N60 passes per hour of the current shift. ShiftProcessDay builds results for both
 * shifts, and PeriodCapacity rewrites one process code under one profile before it delegates.
 */
using System;
using System.Linq;
using One;
using One.MesReport;
using One.MesReport.Statistics;
using One.MesReport.Model;
using Apewer.AspNetBridge;


namespace Warehouse.WebApi
{
    public partial class SiteBoardController : BaseController
    {
        [HttpGet]
        [Route("api/board/siteWksYield")]
        public IHttpActionResult SiteWksYield(string areaCode, string processes)
        {
            using (var service = new YieldService())
            {
                var res = service.WksTrace(areaCode, processes);
                return Success(res);
            }
        }

        [HttpGet]
        [Route("api/board/qualitySiteYield")]
        public IHttpActionResult QualitySiteQty(string areaCode, string processes)
        {
            using (var service = new YieldService())
            {
                var res = service.QualitySiteQty(areaCode, processes);
                return Success(res);
            }

        }






        [HttpGet]
        [Route("api/board/defectsVsN60TM")]
        public IHttpActionResult DefectsVsN60TM(int areaCode)
        {
            // 以小时为单位，获取 N60 数。
            Period current = Period.Shift();
            Period[] periods = current.Split(3600); // 按小时进行分割统计，以 N60 进站时间为准。

            // SQL：查询某时间范围的 N60 过站数据。
            var areaFilter = areaCode > 0 ? $"and w.area_code = {areaCode}" : "";
            // The query returns one row per serial number and area, carrying that serial's latest
            // N60 visit within the shift, so a unit that visits N60 twice is counted once, at its
            // last visit; an areaCode of zero or less drops the area filter.
            var sqlN60 = $@"
select max(v.wks_visit_date) as wks_visit_date,w.area_code
from trace_workstation_visit v
left join config_workstation w on w.wks_id = v.wks_id
where w.process_code = 'N60' {areaFilter}
and v.wks_visit_date >= '{current.BeginLucid}' and v.wks_visit_date < '{current.EndLucid}'
group by v.serial_nbr,w.area_code
order by wks_visit_date
";


            // 从 MES 查询数据。
            var n60 = new long[periods.Length];
            using (var database = One.OneSources.MesMain())
            using (var table = database.Query(sqlN60))
            {
                var count = table.Rows;
                for (var r = 0; r < count; r++)
                {
                    var current_N60 = table.DateTime(r, 0).Value;
                    // 统计 N60
                    for (var p = 0; p < periods.Length; p++)
                    {
                        // Rows arrive sorted by visit time, and each is counted in the first
                        // hourly period whose end is after it. For example, if the shift began at
                        // 08:00, a visit at 09:30 fails the 09:00 end check and lands in period 1,
                        // the 09:00 to 10:00 hour. A visit at or after the last period's end
                        // matches no period and is not counted.
                        if (current_N60 < periods[p].EndDateTime)
                        {
                            n60[p] += 1;
                            break;
                        }
                    }
                }
            }

            // 构造返回的数据。
            var res = periods.Select((x, i) => new
            {
                period = x,
                n60 = n60[i],
            }).ToArray();

            // Each element pairs a period with its count, in the same order as periods.
            return Success(res, true, true);
        }

        [HttpGet]
        [Route("api/board/PeriodCapacity")]
        public IHttpActionResult PeriodCapacity(string areaCode, string processes)
        {
            // Under the profile named "泰明报表", a request for process M45 is served as M15; any
            // other profile or process code passes through unchanged.
            if (OneProgram.ProfileName == "泰明报表" && processes == "M45")
            {
                processes = "M15";
            }
            using (var service = new YieldService())
            {
                var res = service.PeriodCapacity(areaCode, processes);
                return Success(res);
            }
        }


        [HttpGet]
        [Route("api/board/BadPlato")]
        public IHttpActionResult BadPlato(string areaCode, string processes)
        {
            using (var service = new YieldService())
            {
                var res = service.BadPlato(areaCode, processes);
                return Success(res);
            }
        }


        [HttpGet]
        [Route("api/board/shiftProcessDay")]
        public IHttpActionResult ShiftProcessDay(string areaCode)
        {
            var list = new System.Collections.Generic.List<ShiftDayProcess>();
            // The list's first element covers the shift that contains the current time and the
            // second covers the other shift; ShiftYied computes both for the same area.
            list.Add(ShiftYied(Period.Shift(DateTime.Now), areaCode));
            list.Add(ShiftYied(Period.OtherShift(DateTime.Now), areaCode));

            return Success(list);
        }



        [HttpGet]
        [Route("api/board/dayPeriodCapacity")]
        public IHttpActionResult DayPeriodCapacity(string areaCode, string processes)
        {
            using (var service = new YieldService())
            {
                var res = service.DayPeriodCapacity(areaCode, processes);
                return Success(res);
            }
        }

        [HttpGet]
        [Route("api/board/workingPassNum")]
        public IHttpActionResult WorkingPassNum()
        {
            using (var service = new YieldService())
            {
                var res = service.WorkingPassNum();
                return Success(res);
            }
        }

        [HttpGet]
        [Route("api/board/superimpositionRate")]
        public IHttpActionResult SuperimpositionRate(string areaCode)
        {
            using (var service = new YieldService())
            {
                var res = service.SuperimpositionRate(areaCode);
                return Success(res);
            }
        }



        [HttpGet]
        [Route("api/board/passwksinfo")]
        public IHttpActionResult PassWkInfo(string areacode, string lineid)
        {
            using (var service = new YieldService())
            {
                // The lowercase areacode and lineid query parameters are forwarded to WksWoInfo in
                // that order.
                var res = service.WksWoInfo(areacode, lineid);
                return Success(res);
            }
        }



    }
}
