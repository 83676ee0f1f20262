/*
 * Reads and updates report tasks, their output files and templates, plus daily factory plans and
 * factories, by building SQL strings and running them through the AccessorBase Query, Execute and
 * SetColumn helpers. Rows count as live only while _flag is 1; RevokeFiles moves files to flag 3
 * so ListFile no longer returns them. Keys pass through SafeKey(255) and free text through Escape
 * before being placed inside quotes. RecentTask also reads the account_menu table through a
 * separate accessor on the same Source to fill in route names.
 */
using Apewer;
using Apewer.Source;
using System.Collections.Generic;
using System.Linq;
using One.MesGroup.Poly;
using One.MesGroup.Melteza;

namespace One.MesGroup.Report
{
    public class Accessor : AccessorBase
    {
        // 返回指定任务的报表文件。
        public File[] ListFile(string taskKey)
        {
            var key = taskKey.SafeKey(255);
            // An empty key after cleaning returns null without touching the database.
            if (key.IsEmpty()) return null;
            string sql = "select * from _report_file where _flag = 1 and _task = '" + key + "'";
            return Query<File>(sql, null);
        }

        // 撤销指定任务的报表文件。
        public int RevokeFiles(string taskKey)
        {
            var key = taskKey.SafeKey(255);
            // Returns -1 for an empty key or a failed update, otherwise the number of files
            // revoked.
            if (key.IsEmpty()) return -1;
            string sql = "update _report_file set _flag = 3 where _flag = 1 and _task = '" + key + "'";
            var iExecute = Execute(sql);
            if (iExecute.Success == false) return -1; else return iExecute.Rows;
        }


        // 获取指定用户最近生成的统计报表。
        public Task[] RecentTask(string userKey, int limit = 100, long after = 0L, long before = 0L, long status = 0L)
        {
            var key = userKey.SafeKey(255);
            if (key.IsEmpty()) return null;
            // A limit below 1 falls back to 100; each time filter is skipped when zero, so status
            // 2 with after 1000 adds " and _status = 2  and _stamp > 1000 " to the where clause,
            // newest first.
            if (limit < 1) limit = 100;
            string sStatus = "";
            if (status != 0L) sStatus += string.Format(" and _status = {0} ", status);
            if (after != 0L) sStatus += string.Format(" and _stamp > {0} ", after);
            if (before != 0L) sStatus += string.Format(" and _stamp < {0} ", before);
            var sql = string.Format("select top {0} * from _report_task where _flag = 1 and _user = '{1}' {2} order by _stamp desc", limit, key, sStatus);
            var iTasks = Query<Task>(sql, null);

            // Maps menu path to name; a task whose route is empty or missing from the menu keeps
            // its RouteName as loaded.
            var dRouteNames = new One.OneAccessor("mes_group", Source).Dictionary<string, string>("select path, name from account_menu", x => x?.ToString(), x => x?.ToString());
            foreach (var task in iTasks)
            {
                if (task.route.NotEmpty() && dRouteNames.ContainsKey(task.route))
                {
                    task.RouteName = dRouteNames[task.route];
                }
            }
            return iTasks;
        }

        public string SetTaskStatus(string key, long value)
        {
            return SetColumn<Task>("_status", key, value);
        }

        public string SetTaskMessage(string key, string message)
        {
            return SetColumn<Task>("_message", key, message);
        }


        // 获取一批待调度的任务。
        public Task[] DispatchTask(int limit)
        {
            // Returns the oldest live tasks with _mode 2 and _status 1, at least one even if limit
            // is zero or negative.
            if (limit < 1) limit = 1;
            var sql = string.Format("select top {0} * from _report_task where _flag = 1 and _mode = 2 and _status = 1 order by _stamp", limit);
            return base.Query<Task>(sql, null);
        }

        public void SetTaskBegin(string key, long value)
        {
            SetColumn<Task>("_begin", key, value);
        }


        // 统计结束时间。
        public void SetTaskEnd(string key, long value)
        {
            SetColumn<Task>("_end", key, value);
        }


        #region 模板 .


        // 获取当前模板。
        public Template[] ListTemplate()
        {
            // Only templates from the highest live _batch are returned, sorted by name, so older
            // batches drop out once a newer batch exists.
            var sql = "select y.* from (select max(_batch) as _batch from _report_template where _flag = 1) x left join _report_template y on x._batch = y._batch where y._flag = 1 order by y._name";
            return Query<Template>(sql, null);
        }

        #endregion


        public List<DailyFactoryPlan> GetDailyFactoryPlans(string date)
        {
            var sql = "select * from melteza_daily_factory_plan where _flag = 1 and _date='" + Escape(date) + "' ";
            return Query<DailyFactoryPlan>(sql).ToList();
        }

        public Factory[] ListFactory()
        {
            var sql = "select * from " + Table<Factory>() + " where _flag = 1";
            using (var iQuery = base.Source.Query(sql))
            {
                return iQuery.Fill<Factory>();
            }
        }

                public Factory GetFactory(string profileName)
        {
            var name = Escape(profileName);
            // A profile name that is empty after escaping returns null.
            if (name.IsEmpty()) return null;
            var sql = "select * from " + Table<Factory>() + " where _flag = 1 and _profile = '" + name + "'";
            return Query<Factory>(sql).FirstOrDefault();
        }

    }
}
