/*
 * Feeds a dashboard from the MySQL model. QueryWorkshop lists workshop options from a linkage
 * table. The three hourly counters pass fixed SQL to Hourly, which binds @site and @workshop and
 * runs it. Each query keeps only timestamps from curdate() onward, so counts cover today only, one
 * row per hour in hour order.
 */
using System.Collections.Generic;
using System.Linq;
using Warehouse.Models.mesMysqlModel;

namespace Warehouse.DAL.Report
{
    public class DashboardDal
    {
        /// <summary>
        /// 查询车间
        /// </summary>
        /// <returns></returns>
        public List<df_config_condition_linkage> QueryWorkshop()
        {
            using (mymesModel dao = new mymesModel())
            {
                return dao.df_config_condition_linkage.Where(link => link.LINKDESCRIPTION == "workshop").ToList();
            }
        }

        /// <summary>
        /// 今日各小时在站点（worksite）过站的组件数，车间为空时不限。
        /// </summary>
        public List<object> QueryData(string sitename, string workshop)
        {
            return Hourly(@"select hour(create_time) as hour, count(distinct module_id) as qty
from js_mes.rt_worksite_common
where create_time >= curdate() and worksite = @site and (@workshop = '' or workshop = @workshop)
group by hour(create_time) order by hour", sitename, workshop);
        }

        /// <summary>
        /// 今日各小时层压后检验（EL）的组件数。
        /// </summary>
        public List<object> QueryDataEL(string workshop)
        {
            return Hourly(@"select hour(create_time) as hour, count(distinct module_id) as qty
from js_mes.rt_worksite_laminateqc
where create_time >= curdate() and (@workshop = '' or workshop = @workshop)
group by hour(create_time) order by hour", null, workshop);
        }

        /// <summary>
        /// 今日各小时 IV 测试的组件数与平均功率。
        /// </summary>
        public List<object> QueryDataIV(string workshop)
        {
            return Hourly(@"select hour(TEST_DATETIME) as hour, count(distinct Module_ID) as qty, round(avg(PMAX), 2) as pmax
from js_mes.rt_mid_flash
where TEST_DATETIME >= curdate() and (@workshop = '' or workshop = @workshop)
group by hour(TEST_DATETIME) order by hour", null, workshop);
        }

        static List<object> Hourly(string sql, string site, string workshop)
        {
            using (mymesModel dao = new mymesModel())
            {
                return dao.DynamicListFromSql(sql, new Dictionary<string, object> { { "@site", site ?? "" }, { "@workshop", workshop ?? "" } });
            }
        }
    }
}
