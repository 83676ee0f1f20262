using System;
using System.Linq;
using Apewer.AspNetBridge;
using Newtonsoft.Json.Linq;
using Warehouse.Models.Dashboard.WorkshopPower;

namespace Warehouse.WebApi.Dashboard
{
    public partial class WorkshopPowerController
    {
        private IHttpActionResult IxleVo(int hour, int minute) => Board(hour, minute);

        private IHttpActionResult Mitevan(int hour, int minute) => Board(hour, minute);

        private IHttpActionResult Valnevik(int hour, int minute) => Board(hour, minute);

        private IHttpActionResult Mellador(int hour, int minute) => Board(hour, minute);

        /// <summary>
        /// 车间功率看板：当天（自 hour:minute 起的 24 小时）各线别的 IV 产量，按 2 小时分段；
        /// 前 3 功率为该线当天最高的 3 个功率档，前 3 产量为其中的组件数；当天产量累计到该时段结束。
        /// </summary>
        private IHttpActionResult Board(int hour, int minute)
        {
            var now = DateTime.Now;
            var start = now.Date.AddHours(hour).AddMinutes(minute);
            if (now < start) start = start.AddDays(-1);

            var lines = dao.QueryLine();
            var ivs = dao.QueryIv(start, start.AddDays(1));
            foreach (var line in lines)
            {
                line.Ivs = ivs.Where(x => x.AreaCode == line.AreaCode && x.LineId == line.LineId).ToList();
                line.Top3Power = line.Ivs.Select(x => x.PowerGrade).Distinct().OrderByDescending(x => x).Take(3).ToList();
                for (var p = start; p < start.AddDays(1); p = p.AddHours(2))
                {
                    var period = new PeriodModel { Start = p, End = p.AddHours(2) };
                    period.Ivs = line.Ivs.Where(x => x.WksVisitDate >= period.Start && x.WksVisitDate < period.End).ToList();
                    period.Top3Ivs = period.Ivs.Where(x => line.Top3Power.Contains(x.PowerGrade)).ToList();
                    period.TodayYield = line.Ivs.Count(x => x.WksVisitDate < period.End);
                    period.TodayTop3Yield = line.Ivs.Count(x => x.WksVisitDate < period.End && line.Top3Power.Contains(x.PowerGrade));
                    line.Periods.Add(period);
                }
            }
            return Success(new JArray(lines.Select(x => JToken.Parse(x.ToJson().ToString()))));
        }
    }
}
