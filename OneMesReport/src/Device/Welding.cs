/*
 * Builds the JSON reply for the latest welding shift. WebList gets the newest shift, loads that
 * shift's per-device records, optionally keeps only devices whose workstation belongs to the given
 * area, and wraps the records with the request time. Each static helper opens and disposes its own
 * accessor, so calls share no state.
 */
using Apewer;
using One;
using One.MesMain;
using System;

namespace One.MesReport.Device {

    public class Welding {

        /// <summary>
        /// Error replies carry status "error" and state 0 next to the message, where a success
        /// reply carries status "ok".
        /// </summary>
        private static Json Failure(string message) {
            var result = Json.NewObject();
            result.SetProperty("status", "error");
            result.SetProperty("message", message);
            result.SetProperty("state", 0);
            result.SetProperty("message", message);
            return result;
        }

        public static WeldingShift WeldingLatestShift() {
            using (var dao = new Accessor()) {
                return dao.WeldingLatestShift();
            }
        }

        /// <summary>
        /// A null result from the accessor is logged and turned into an empty array, so WebList can
        /// always iterate the records.
        /// </summary>
        public static WeldingShiftlyInfo[] WeldingShiftlyInfo(WeldingShift shift) {
            using (var dao = new Accessor()) {
                var array = dao.WeldingShiftlyInfo(shift);
                if (array == null) {
                    Apewer.Logger.Write("One.Report.WeldingShiftlyInfo", "没有获取到记录。");
                    return new WeldingShiftlyInfo[0];
                }
                return array;
            }
        }

        public static Json WebList(string areacode) {
            var stamp = DateTime.Now;
            var shift = WeldingLatestShift();
            // With no latest shift the reply is an error object instead of an empty list.
            if (shift == null) return Failure("没有获取到最近班次。");
            var infos = WeldingShiftlyInfo(shift);
            areacode = areacode.ToTrim();
            // A blank or whitespace area code keeps every record; otherwise a record stays only if
            // its device is a workstation in that area.
            if (areacode.NotEmpty()) {
                using (var service = new MesMain.Service()) {
                    var ws = service.ConfigWorkstation(false);
                    var buf = new Apewer.ArrayBuilder<WeldingShiftlyInfo>(256);
                    foreach (var info in infos) {
                        foreach (var work in ws) {
                            // The inner loop stops at the first matching workstation, so each
                            // record is added at most once and keeps its original order.
                            if (work.area_code != areacode) continue;
                            if (work.wks_id != info.DeviceCode) continue;
                            buf.Add(info);
                            break;
                        }
                    }
                    infos = buf.Export();
                }
            }
            var result = new Json();
            // The time is captured before the queries run, so nowStamp and nowLucid mark when the
            // request began.
            result.SetProperty("nowStamp", stamp.Stamp());
            result.SetProperty("nowLucid", stamp.Lucid());
            result.SetProperty("shift", Json.From(shift));
            result.SetProperty("info", Json.From(infos));
            // The alarm list is always sent empty.
            result.SetProperty("alarm", Json.NewArray());
            result.SetProperty("status", "ok");
            result.Camel();
            return result;
        }
    }
}
