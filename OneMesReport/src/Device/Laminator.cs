/*
 * Produces the laminator web report as JSON. WebList gets the newest shift, that shift's
 * per-device rows and the last month's alarms through short-lived Accessor instances. When an area
 * code is given, it keeps only rows whose device is a workstation in that area. It then adds
 * workstation descriptions and returns camel-cased JSON, or an error object if no shift exists.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport.Device
{
    /// <summary>
    /// 叠片机。
    /// </summary>
    public class Laminator
    {
        /// <summary>
        /// Builds the error object returned to web callers, with status "error", state 0 and the
        /// message text.
        /// </summary>
        private static Json Failure(string message)
        {
            var json = Json.NewObject();
            json.SetProperty("status", "error");
            json.SetProperty("message", message);
            json.SetProperty("state", 0);
            json.SetProperty("message", message);
            return json;
        }

        public static LaminatorShift LaminatorLatestShift()
        {
            using (var accessor = new Accessor())
            {
                return accessor.LaminatorLatestShift();
            }
        }

        public static LaminatorShiftlyInfo[] LaminatorShiftlyInfo(LaminatorShift shift)
        {
            using (var accessor = new Accessor())
            {
                var result = accessor.LaminatorShiftlyInfo(shift);
                // A null result from the accessor is logged and replaced by an empty array, so
                // callers can always loop over the result.
                if (result == null)
                {
                    Logger.Write("One.Report.LaminatorShiftlyInfo", "没有获取到记录。");
                    return new LaminatorShiftlyInfo[0];
                }
                return result;
            }
        }

        /// <summary>
        /// The DateTime is turned into a stamp, so only alarms later than that moment are returned.
        /// </summary>
        public static LaminatorAlarm[] LaminatorAlarm(DateTime after, int limit = 100)
        {
            using (var accessor = new Accessor())
            {
                return accessor.LaminatorAlarm(after.Stamp(), limit);
            }
        }

        public static Json WebList(string areacode)
        {
            var moment = DateTime.Now;
            areacode = TextUtility.Trim(areacode, false);

            var shift = LaminatorLatestShift();
            // With no shift there is nothing to report, so the error object is returned before any
            // workstation lookup.
            if (shift == null) return Failure("没有获取到最近班次。");
            var infos = LaminatorShiftlyInfo(shift);
            // Alarms are limited to the 100 newest from the month before now and do not depend on
            // the shift.
            var alarms = LaminatorAlarm(moment.AddMonths(-1), 100);

            using (var service = new MesMain.Service())
            {
                var wksList = service.ConfigWorkstation(false);

                // A row is kept only if some workstation in the requested area has the same id as
                // the row's device; an empty area code keeps every row.
                if (areacode.NotEmpty())
                {
                    var list = new ArrayBuilder<LaminatorShiftlyInfo>(256);
                    foreach (var info in infos)
                        foreach (var wks in wksList)
                            if (wks.area_code == areacode && wks.wks_id == info.Device)
                            {
                                list.Add(info);
                                break;
                            }
                    infos = list.Export();
                }

                // For each workstation, only the first info row and the first alarm with a
                // matching device get its description, because each inner loop stops at its first
                // match.
                foreach (var wks in wksList)
                {
                    if (wks.wks_id.IsEmpty())
                        continue;
                    foreach (var info in infos)
                    {
                        if (wks.wks_id == info.Device)
                        {
                            info.WksDesc = wks.wks_desc;
                            break;
                        }
                    }
                    foreach (var alarm in alarms)
                    {
                        if (wks.wks_id == alarm.Device)
                        {
                            alarm.WksDesc = wks.wks_desc;
                            break;
                        }
                    }
                }

                var json = new Json();
                json.SetProperty("nowStamp", moment.Stamp());
                json.SetProperty("nowLucid", moment.Lucid());
                json.SetProperty("shift", Json.From(shift));
                json.SetProperty("info", Json.From(infos));
                json.SetProperty("alarm", Json.From(alarms));
                json.SetProperty("status", "ok");
                return json.Camel();
            }
        }

    }
}
