/*
 * Runs as a scheduled job that opens a report Service, calls EnumerateTemplate(true) on it, and
 * disposes it.
 */
using Apewer;
using One.MesGroup.Report;

namespace One.MesGroup.Cron
{
    /// <summary>
    /// 枚举报表模板。
    /// </summary>
    [Apewer.Cron()]
    public sealed class 枚举报表模板
    {
        public 枚举报表模板()
        {
            using (var service = new Service())
            {
                service.EnumerateTemplate(true);
            }
        }
    }
}
