/*
 * Pushes every device type row with _flag = 1 from the local report database to the server through
 * SaveDeviceType, unless Program.ToReport is set. A failed query throws SqlException, and an empty
 * result sends nothing.
 */
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesFactory;
using One.MesReport;

namespace One.MesSync
{
    [Apewer.Cron(300)]
    public class 设备类型 : Base
    {
        public 设备类型()
        {
            if (Program.ToReport) return;

            // 查询本地。
            UseReportDB(report =>
            {
                var stats = Query(report, "select * from device_type where _flag = 1"); if (stats.IsEmpty()) return;

                // 推送
                this.Api.Poly.SaveDeviceType(stats);
                Logger.Write(this, $"同步完毕，保存了 {stats.Length} 行记录。");
            });
        }

        One.MesReport.DeviceType[] Query(IDbClient report, string sql)
        {
            using (var query = report.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                return query.Fill<One.MesReport.DeviceType>();
            }
        }

    }
}
