/*
 * Sends the MES df_shift_type rows to Poly as Shift records for this profile in one
 * Api.Poly.SaveShift call; nothing runs when Program.ToReport is set.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesFactory;
using System.Linq;

namespace One.MesSync
{
    /// <summary>
    /// MES 系统的 df_shift_type 表 →→ Poly 平台的 df_shift 表。
    /// </summary>
    [Cron(300)]
    public class 班次 : Base
    {
        public 班次()
        {
            if (Program.ToReport) return;
            Connect(() =>
            {
                using (var q = MesDB.Query("select * from df_shift_type"))
                {
                    if (!q.Success) throw new SqlException(q);
                    var types = q.Fill<One.MesMain.df_shift_type>();
                    // When no shift types are configured, it logs and returns without calling
                    // SaveShift.
                    if (types.IsEmpty())
                    {
                        Logger.Write(this, "未配置任何班次。");
                        return;
                    }
                    // active_flag is cast to int for Enabled, shift_type is turned into text, and
                    // is_nextday maps true to 1 and false to 0.
                    Api.Poly.SaveShift(types.Select(x => new Shift
                    {
                        Profile = Profile,
                        Enabled = (int)x.active_flag,
                        ShiftType = x.shift_type.ToString(),
                        ShiftDesc = x.descriptions,
                        StartTime = x.shift_time,
                        EndTime = x.end_time,
                        IsNextDay = x.is_nextday ? 1 : 0,
                    }).ToArray());
                }
            });
        }
    }
}
