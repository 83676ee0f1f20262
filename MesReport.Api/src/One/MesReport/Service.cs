/*
 * Serves the report site's account menus and its batch-rate records. Account and menu-path lookups
 * go to the mes_auth client. Blocked menu paths are kept as AppMenu rows with Enabled 0.
 * Batch-rate queries read batch_rate for one hour slot. The menus a user can reach come from user,
 * to roles, to menu ids, to paths, with the blocked paths then removed.
 */
using Apewer;
using Apewer.Source;
using One.MesAuth;
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.DAL.Report.BaseDal;

namespace One.MesReport
{
    /// <summary>
    /// 报表站点的账号菜单（mes_auth 的账号与角色菜单，mes_report.app_menu 记录被屏蔽的菜单路径）与批间率记录（mes_report.batch_rate）。
    /// </summary>
    public class Service : IDisposable
    {
        /// <summary>
        /// Null until Auth is first read. GetMesUser and GrantMenuPath share it.
        /// </summary>
        IDbClient _auth;

        /// <summary>
        /// Opens the mes_auth client on first access and reuses it for this instance.
        /// </summary>
        IDbClient Auth => _auth ?? (_auth = OneSources.Get("mes_auth"));

        /// <summary>
        /// Only the auth client belongs to this instance; each Accessor is disposed inside the
        /// method that creates it.
        /// </summary>
        public void Dispose() => RuntimeUtility.Dispose(_auth);

        #region 账号与菜单

        /// <summary>启用的 MES 账号；没有或已停用时为 null。</summary>
        public df_user GetMesUser(string user)
        {
            // An empty user name returns null without running a query.
            if (user.IsEmpty()) return null;
            // The IsActive = 1 filter makes a disabled account look the same as a missing one.
            var users = Auth.Query<df_user>("select username, nickname, pwd, IsActive from df_user where username = @user and IsActive = 1", new Dictionary<string, object> { { "@user", user } });
            return users == null ? null : users.FirstOrDefault();
        }

        /// <summary>登记菜单路径：ReportMenu 中没有的路径以启用状态加入。</summary>
        public void GrantMenuPath(string[] paths)
        {
            if (paths == null) return;
            // Empty entries are skipped and duplicates collapse, so ["a", "a", ""] checks and
            // inserts "a" only once.
            foreach (var path in paths.Where(x => !string.IsNullOrEmpty(x)).Distinct())
            {
                var parameters = new Dictionary<string, object> { { "@path", path } };
                using (var query = Auth.Query("select count(1) from ReportMenu where Path = @path", parameters))
                {
                    if (!query.Success) throw new SqlException(query);
                    // A path that already exists is left as it is, whatever its Status.
                    if (Convert.ToInt64(query.Value(0, 0)) > 0) continue;
                }
                var execute = Auth.Execute("insert into ReportMenu (Path, Status) values (@path, 1)", parameters);
                if (!execute.Success) throw new SqlException(execute);
            }
        }

        /// <summary>账号的角色所授、启用且未被屏蔽的菜单路径。</summary>
        public string[] UseableMenuPath(string username)
        {
            var user = new UserDal();
            var roles = user.GetRoleList(username).Select(x => Convert.ToInt32((object)x.role_id)).ToList();
            // With no roles, or no menus below, the result is an empty array and the blocked list
            // is never read.
            if (roles.Count < 1) return new string[0];
            var menus = user.GetRoleMenu(roles).Select(x => Convert.ToInt32((object)x.MenuId)).ToList();
            if (menus.Count < 1) return new string[0];
            var blocked = ListAppMenuBlocked();
            // Paths granted through several roles are returned once, and blocked paths are
            // dropped.
            return user.GetPathList(menus).Select(x => Convert.ToString((object)x.Path)).Where(x => !blocked.Contains(x)).Distinct().ToArray();
        }

        /// <summary>被屏蔽的菜单路径。</summary>
        public string[] ListAppMenuBlocked()
        {
            using (var accessor = new Accessor())
            {
                // A path counts as blocked only when its row has Enabled 0; the result is sorted.
                return accessor.List<AppMenu>().Where(x => x.Enabled == 0).Select(x => x.Key).OrderBy(x => x).ToArray();
            }
        }

        public void AddAppMenuBlocked(string path) => SetAppMenuEnabled(path, false);

        public void DeleteAppMenuBlocked(string path) => SetAppMenuEnabled(path, true);

        void SetAppMenuEnabled(string path, bool enabled)
        {
            if (path.IsEmpty()) return;
            using (var accessor = new Accessor())
            {
                // Existing rows are updated in place, so unblocking keeps the row with Enabled 1
                // instead of deleting it.
                if (accessor.List<AppMenu>().Any(x => x.Key == path)) accessor.SetColumn<AppMenu>("enabled", path, enabled ? 1L : 0L);
                else accessor.Insert(new AppMenu { Key = path, Enabled = enabled ? 1 : 0 });
            }
        }

        #endregion

        #region 批间率

        /// <summary>有批间率记录的时段（年、月、日、时），新的在前。</summary>
        public static object[] BatchRateListPeriod()
        {
            using (var accessor = new Accessor())
            {
                // Anonymous types compare by value, so Distinct leaves one entry per year, month,
                // day and hour.
                return accessor.List<BatchRateRecord>()
                    .Select(x => new { year = x.Year, month = x.Month, day = x.Day, hour = x.Hour })
                    .Distinct()
                    .OrderByDescending(x => x.year).ThenByDescending(x => x.month).ThenByDescending(x => x.day).ThenByDescending(x => x.hour)
                    .ToArray<object>();
            }
        }

        /// <summary>该时段有记录的车间。</summary>
        public static string[] BatchRateListArea(int year, int month, int day, int hour)
        {
            // Queries batch_rate again on each call.
            return BatchRates(year, month, day, hour).Select(x => x.Area).Distinct().OrderBy(x => x).ToArray();
        }

        /// <summary>该时段、该车间的批间率记录。</summary>
        public static BatchRateRecord[] BatchRateListRecord(int year, int month, int day, int hour, string area)
        {
            // The area match is exact, so an area differing only in case matches no rows.
            return BatchRates(year, month, day, hour).Where(x => x.Area == area).OrderBy(x => x.Workorder).ToArray();
        }

        static BatchRateRecord[] BatchRates(int year, int month, int day, int hour)
        {
            using (var accessor = new Accessor())
            {
                return accessor.Query<BatchRateRecord>("select * from batch_rate where _year = @year and _month = @month and _day = @day and _hour = @hour",
                    new Dictionary<string, object> { { "@year", year }, { "@month", month }, { "@day", day }, { "@hour", hour } });
            }
        }

        #endregion
    }
}
