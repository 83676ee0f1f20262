/*
 * Wraps the report data access object with the rules the runner and its callers rely on: listing
 * and scanning templates, creating tasks and changing their status, file metadata and disk
 * storage, factory database connections and daily factory plans. Status changes and dispatch share
 * one static lock, so the check of a task's current status and the write that follows do not
 * interleave between Service instances in this process. Runner opens a new Service for each fetch
 * and each execution. The daily plan save runs its count queries and writes inside
 * Dao.InTransaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using Apewer;
using Apewer.Source;
using One.MesGroup.Menu;
using One.MesGroup.Poly;
using One.MesGroup.Melteza;

namespace One.MesGroup.Report
{
    public sealed class Service : ServiceBase<Accessor>
    {
        /// <summary>
        /// Static and shared by every Service instance, this lock makes FinishTask, CancelTask and
        /// DispatchTask run one at a time.
        /// </summary>
        static object TaskLocker = new object();

        #region Template

        /// <summary>
        /// 列出本系统启用的所有报表模板。
        /// </summary>
        public Template[] ListTemplate()
        {
            var all = Dao.ListTemplate();
            // 如果系统已经调用过 Enumerate() 并设定了报表模板的“可用性”，
            // 则只返回报表模板已被设定可用的项目。
            // 否则，返回全部的报表模板。
            var available = CollectionUtility.FindAll(all, x => x.Available == 1);
            // Stored availabilities 1, 0, 1 return the two marked templates; 0, 0, 0 return all
            // three.
            if (available.Length > 0) {
                return available;
            }
            return all;
        }

        /// <summary>
        /// 分析当前创建的所有报表模板类，并持久化。
        /// </summary>
        public Template[] EnumerateTemplate(bool save = false)
        {
            // One UTC stamp is shared by every template in this run, so rows written together
            // carry the same Batch.
            long batch = Extensions.Stamp(DateTime.UtcNow);
            var templates = TemplateAttribute.Enumerate();
            if (save) {
                Logger.Write("EnumerateTemplate", string.Format("找到 {0} 个报表模板。", templates.Length));
            }
            if (templates.Length < 1) {
                return new Template[0];
            }
            var tobj = new List<Template>();
            foreach (var item in templates) {
                var template = item.ToTemplate();
                template.Batch = batch;
                try {
                    // Each template class is instantiated and disposed just to ask for its
                    // availability and its condition form.
                    using (var obj = Activator.CreateInstance(item.Type) as TemplateBase) {
                        template.Available = obj.Available() ? 1 : 0;
                        var form = obj.GetConditionForm();
                        if (form == null) {
                            // Without a form from the instance, the first generic argument of the
                            // class's base type is parsed as the form. A base type without generic
                            // arguments makes First throw, which the catch below swallows.
                            var arg = item.Type.BaseType.GetGenericArguments().First();
                            if (arg != null) {
                                form = ConditionForm.Parse(arg);
                            }
                        }
                        if (form != null) {
                            // The form is stored as camel-cased JSON text.
                            template.ConditionForm = Json.From(form).Camel()?.ToString();
                        }
                    }
                }
                catch { /* 忽略。 */ }
                // The template is added even when the block above threw, with Available at its
                // default and no condition form.
                tobj.Add(template);
            }
            if (save) {
                var i = 0;
                foreach (var temp in tobj) {
                    // An insert failure is logged per template and does not stop the others.
                    var msg = Dao.Insert(temp, true);
                    if (msg.IsEmpty()) {
                        i++;
                    }
                    else {
                        Logger.Write("EnumerateTemplate", "保存模板 " + temp.Name + " 信息时发生了错误。", msg);
                    }
                }
                Logger.Write("EnumerateTemplate", string.Format("已保存 {0} 个报表模板。", templates.Length));
            }
            return tobj.ToArray();
        }

        #endregion

        #region TaskManagement

        #region RecentTask

        /// <summary>
        /// 获取最近的任务。
        /// </summary>
        public Task[] RecentTask(string userKey, int limit = 100, long after = 0L, long before = 0L, long status = 0L)
        {
            // Files are loaded with one query per returned task.
            var retval = Dao.RecentTask(userKey, limit, after, before, status);
            foreach (var item in retval) {
                item.Files = Dao.ListFile(item.Key);
            }
            return retval;
        }

        #endregion

        #region Task

        /// <summary>
        /// 新增任务。
        /// </summary>
        public string AddTask(Task task)
        {
            if (!task) {
                return "任务无效。";
            }
            if (task.Template.IsEmpty()) {
                return "未指定报表模板。";
            }
            // Mode must be 0, 1 or 2. A 0 is stored as 2, the queued mode in Task's column
            // description.
            if (task.Mode != 0 && task.Mode != 1 && task.Mode != 2) {
                return "任务模式无效。";
            }
            else if (task.Mode == 0) {
                task.Mode = 2;
            }
            // New tasks get Flag 1 and a local-time stamp that orders them.
            task.Flag = 1;
            task.Stamp = Extensions.Stamp(DateTime.Now);
            var result = Dao.Insert(task, true);
            var user = task?.UserKey ?? "";
            if (result.IsEmpty()) {
                Logger.Write(this, "用户【" + user + "】创建报表任务 " + task.Key + " 成功。");
            }
            else {
                Logger.Write(this, "用户【" + user + "】创建报表任务 " + task.Key + " 失败。", result);
            }
            return result;
        }

        /// <summary>
        /// 获取任务，如果指定的任务不存在则返回 null。
        /// </summary>
        public Task GetTask(string key, bool withFiles = false)
        {
            // Returns null for an unknown key; files are attached only when asked for.
            var task = Dao.Get<Task>(key, 1L);
            if (task != null && withFiles) {
                task.Files = Dao.ListFile(task.Key);
            }
            return task;
        }

        /// <summary>
        /// 设置任务的状态为“已完成”。
        /// </summary>
        public string FinishTask(string taskKey)
        {
            // Tasks that are completed (2) or cancelled (3) are both refused, so the first final
            // status written stays. A task with status 1 becomes 2.
            lock (TaskLocker) {
                var task = Dao.Get<Task>(taskKey, 1L);
                if (task == null) {
                    return "任务无效。";
                }
                if (task.Status == 2) {
                    return "任务已完成，不可再次设置状态。";
                }
                if (task.Status == 3) {
                    return "任务已完成，不可再次设置状态。";
                }
                return Dao.SetTaskStatus(task.Key, 2);
            }
        }

        /// <summary>
        /// 设置任务的状态为“已作废”。
        /// </summary>
        public string CancelTask(string taskKey, string message)
        {
            // The message is written before the status. If that write fails, its error is returned
            // and the status stays unchanged.
            lock (TaskLocker) {
                var task = Dao.Get<Task>(taskKey, 1L);
                if (task == null) {
                    return "任务无效。";
                }
                if (task.Status == 2) {
                    return "任务已完成，不可再次设置状态。";
                }
                if (task.Status == 3) {
                    return "任务已完成，不可再次设置状态。";
                }
                // A null message is stored as a generic text.
                var result = Dao.SetTaskMessage(task.Key, message ?? "未知错误。");
                if (result.NotEmpty()) {
                    return result;
                }
                return Dao.SetTaskStatus(task.Key, 3);
            }
        }

        /// <summary>
        /// 调度尝试执行的任务。
        /// </summary>
        /// <param name="limit">该调度最多获取几个任务，必须是大于 0 的整数。</param>
        public Task[] DispatchTask(int limit = 8)
        {
            lock (TaskLocker) {
                // The limit is checked inside the lock; Runner passes 16.
                if (limit < 1) {
                    throw new ArgumentOutOfRangeException("limit");
                }
                return Dao.DispatchTask(limit);
            }
        }

        /// <summary>
        /// 设置任务开始的时间戳。
        /// </summary>
        public void SetTaskBegin(string key, long value)
        {
            Dao.SetTaskBegin(key, value);
        }

        /// <summary>
        /// 设置任务开始的时间。
        /// </summary>
        public void SetTaskBegin(string key, DateTime dt)
        {
            // The DateTime overloads convert through Extensions.Stamp, the same conversion Runner
            // uses for its timeout check.
            Dao.SetTaskBegin(key, Extensions.Stamp(dt));
        }

        /// <summary>
        /// 设置任务开始的时间。采用当前计算机时间。
        /// </summary>
        public void SetTaskBegin(string key)
        {
            // Uses local time, matching the stamps written in AddTask.
            Dao.SetTaskBegin(key, Extensions.Stamp(DateTime.Now));
        }

        /// <summary>
        /// 设置任务结束的时间戳。
        /// </summary>
        public void SetTaskEnd(string key, long value)
        {
            Dao.SetTaskEnd(key, value);
        }

        /// <summary>
        /// 设置任务结束的时间。
        /// </summary>
        public void SetTaskEnd(string key, DateTime dt)
        {
            Dao.SetTaskEnd(key, Extensions.Stamp(dt));
        }

        /// <summary>
        /// 设置任务结束的时间。采用当前计算机时间。
        /// </summary>
        public void SetTaskEnd(string key)
        {
            Dao.SetTaskEnd(key, Extensions.Stamp(DateTime.Now));
        }

        #endregion

        #endregion

        #region PolyDB

        /// <summary>
        /// 新建一个 SQL 数据源连接。
        /// </summary>
        public IDbClient DBConnect(string Address, int Type, string Store, string User, string Pass)
        {
            // An empty address throws before the type is looked at. Type 1 gives SqlClient, 2
            // gives MySql, and any other value throws.
            if (Extensions.IsEmpty(Address)) {
                throw new Exception("未配置数据库地址。");
            }
            switch (Type) {
                case 1:
                    return new SqlClient(Address, Store, User, Pass);
                case 2:
                    return new MySql(Address, Store, User, Pass);
                default:
                    throw new Exception(String.Format("配置中的数据源类型 {0} 暂不支持。", Type));
            }
        }

        /// <summary>
        /// 根据 ID 获取工厂库设置信息。
        /// </summary>
        public FactoryInfo[] GetFactory(string factorykey)
        {
            // Looks up one factory by key and joins its data source, keeping only sources of type
            // 1. The key is placed inside quotes after EscapeSql.
            var cmd = @"select fect._profile, fect._alias,source._address,source._store,source._user,source._pass FROM  _poly_fectory  fect
                               left join  [_poly_source] source on source._key = fect._polydb where fect._key in ('" + EscapeSql(factorykey) + @"') and source._type=1; ";
            using (var query = Dao.Query(cmd)) {
                // A failed query throws with the query's own message.
                if (!query.Success) {
                    throw new Exception(query.Message);
                }
                return query.Fill<FactoryInfo>();
            }
        }

        private static string EscapeSql(string text)
        {
            // Doubles each single quote, so a'b becomes a''b inside a quoted literal. A null stays
            // null, which string concatenation then treats as empty.
            return text == null ? null : text.Replace("'", "''");
        }

        #endregion

        #region File

        /// <summary>
        /// 保存新的文件元数据。
        /// </summary>
        public string AddFile(File record)
        {
            if (record is null) {
                return "参数 record 无效。";
            }
            record.Flag = 1L;
            return Dao.Insert(record, false);
        }

        /// <summary>
        /// 获取指定任务的文件列表。
        /// </summary>
        public File[] ListFile(Task task)
        {
            // A null task gives null, not an empty array.
            if (task is null) {
                return null;
            }
            return Dao.ListFile(task.Key);
        }

        /// <summary>
        /// 获取文件。
        /// </summary>
        public File GetFile(string key)
        {
            return Dao.Get<File>(key, 1L);
        }

        /// <summary>
        /// 作废指定任务所有的文件。
        /// </summary>
        public int RevokeFiles(string taskKey)
        {
            // Returns a count, and Runner treats a negative value as failure and aborts the run.
            return Dao.RevokeFiles(taskKey);
        }

        #endregion

        #region ReportFileRoot

        /// <summary>
        /// 获取报表导出文件的存储根路径。
        /// 优先使用程序配置项 <c>report-file-root</c>（绝对网络路径或本地路径均可）；
        /// 若未配置，则回退到 <c>DataPath/report/file</c>。
        /// </summary>
        public static string ReportFileRoot()
        {
            try {
                // A configured value is returned as given, without checking or creating the
                // directory. Any exception while reading settings falls through to the default.
                var configured = OneProgram.Settings("report-file-root");
                if (configured.NotEmpty()) {
                    return configured;
                }
            }
            catch {
                // Settings 异常时走默认
            }
            // The default directory is created here when it is missing.
            var dir = Path.Combine(RuntimeUtility.DataPath, "report", "file");
            StorageUtility.AssureDirectory(dir);
            return dir;
        }

        /// <summary>
        /// 将字节写入磁盘 <c>ReportFileRoot/{日期}/{文件名}</c>。
        /// </summary>
        /// <param name="bytes">文件内容。</param>
        /// <param name="fileName">建议的文件名；为空时使用 <c>TextUtility.Key()</c>。</param>
        /// <returns>实际保存路径。</returns>
        public static string WriteReportFile(byte[] bytes, string fileName = null)
        {
            if (bytes is null) {
                throw new ArgumentNullException(nameof(bytes));
            }
            // The name is trimmed, and an empty or null name is replaced by a generated key.
            var name = fileName.ToTrim();
            if (name.IsEmpty()) {
                name = TextUtility.Key();
            }
            var root = ReportFileRoot();
            // One subdirectory per local date, named from Lucid with only its first flag set.
            var dayDir = DateTime.Now.Lucid(true, false, false, false);
            var full = StorageUtility.CombinePath(root, dayDir, name);
            // Parent directories are created as needed. Either failure surfaces as IOException,
            // and the full file path is returned.
            if (!StorageUtility.AssureParent(full)) {
                throw new IOException("无法建立文件 " + full + " 所在的目录。");
            }
            if (!StorageUtility.WriteFile(full, bytes)) {
                throw new IOException("写入文件 " + full + " 失败。");
            }
            return full;
        }

        #endregion

        #region FactoryPlan

        /// <summary>
        /// 按天获取工厂计划, 没有用默认值
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public List<DailyFactoryPlan> GetDailyFactoryPlans(string date)
        {
            var result = new List<DailyFactoryPlan>();

            // Stored rows for the date win; defaults are built only when there are none.
            var dbresult = Dao.GetDailyFactoryPlans(date);

            //有数据
            if (dbresult.Count > 0) {
                result = dbresult;
            }
            else {
                //从 factory 表中获取基础数据， 并且增加默认值
                var factories = Dao.ListFactory();
                //防止 报错
                foreach (var item in factories) {
                    // Empty aliases are filled from Profile before sorting, because CompareTo on a
                    // null Alias would throw.
                    if (item.Alias.IsEmpty()) {
                        item.Alias = item.Profile;
                    }
                }
                factories.Sort((a,b)=>a.Alias.CompareTo(b.Alias));
                foreach (var item in factories) {
                    // Each factory gets a zero-quantity plan with an empty unit for the requested
                    // date.
                    var dailyFactoryPlan = new DailyFactoryPlan() {
                        ProfileKey = item.Key,
                        Profile = item.Profile,
                        Alias = item.Alias,
                        Date = date,
                        PlanQty = 0,
                        Unit = ""
                    };
                    result.Add(dailyFactoryPlan);
                }
            }
            return result;
        }

        /// <summary>
        /// 按天保存工厂计划
        /// </summary>
        /// <param name="data"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public string SaveDailyFactoryPlans(List<DailyFactoryPlanAddModel> data, string date)
        {
            // An empty list returns a message without opening a transaction.
            if (data.Count == 0) {
                return "无数据";
            }

            return Dao.InTransaction(
                () => {
                    foreach (var item in data) {
                        // An item without a profile throws, which aborts the whole save inside
                        // InTransaction.
                        if (item.Profile.IsEmpty()) {
                            throw new Exception("厂区不能为空");
                        }

                        // Matches rows by the same date that inserts below use: the date argument,
                        // else the item's own Date.
                        var planDate = date ?? item.Date;
                        // Date and profile are escaped with EscapeSql and placed inside quotes.
                        var updateCount = "select count(*) from melteza_daily_factory_plan where _flag = 1 and _date ='" + EscapeSql(planDate) + "' and profile ='" + EscapeSql(item.Profile) + "'";
                        // Zero matches inserts a new row. Otherwise the row is loaded by date and
                        // profile and its quantity and unit are updated.
                        if (Dao.Cell(updateCount).Int32() == 0) {
                            var record = new DailyFactoryPlan() {
                                ProfileKey = item.ProfileKey,
                                Profile = item.Profile,
                                Alias = item.Alias,
                                Date = planDate,
                                PlanQty = item.PlanQty,
                                Unit = item.Unit
                            };
                            record.Flag = 1;
                            var inserted = Dao.Insert(record, true);
                            // The first failed insert or update returns its message and stops the
                            // loop, so later items are not written.
                            if (inserted.NotEmpty()) {
                                return inserted;
                            }
                        }
                        else {
                            // The row is picked from all of that date's rows by exact Profile
                            // match. When none matches, the item is skipped without a message.
                            var record = Dao.GetDailyFactoryPlans(planDate).FirstOrDefault(x => x.Profile == item.Profile);
                            if (record.NotNull()) {
                                record.PlanQty = item.PlanQty;
                                record.Unit = item.Unit;
                                var updated = Dao.Update(record);
                                if (updated.NotEmpty()) {
                                    return updated;
                                }
                            }
                        }

                    }
                    // A null result means every item was inserted or updated.
                    return null;
                }
            );
        }

        public Factory GetFactoryByProfile(string profile)
        {
            return Dao.GetFactory(profile);
        }
        #endregion
    }
}
