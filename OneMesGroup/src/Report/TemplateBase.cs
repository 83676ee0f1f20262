/*
 * Base for report templates. Each instance creates its own Poly and Report services, which Dispose
 * releases, and it exposes the running Task. The Task must be assigned through its internal setter
 * before conditions, language or file saving can work. Conditions arrive as JSON in
 * Task.Condition: ParseCondition can return null instead of throwing, while the generic subclass
 * parses into TCondition, re-reads nullable DateTime properties and calls the typed Execute.
 * SaveFile first tries the FILES service, then falls back to writing the bytes locally and queuing
 * a File record.
 */
using System;
using System.IO;
using System.Reflection;
using One.MesGroup.Poly;
using Apewer;

namespace One.MesGroup.Report {

    public abstract class TemplateBase : IDisposable {

        /// <summary>
        /// Created with the instance, so constructing any template opens both services, and Dispose
        /// must be called to release them.
        /// </summary>
        private One.MesGroup.Poly.Service _poly = new One.MesGroup.Poly.Service();

        private Service _report = new Service();

        /// <summary>
        /// 执行此模板。
        /// </summary>
        public abstract string Execute();

        /// <summary>
        /// 获取一个值，指示此模板在当前任务中是否可用。
        /// </summary>
        public virtual bool Available() { return true; }

        /// <summary>
        /// 获取当前模板的查询条件窗体。
        /// </summary>
        public virtual ConditionForm GetConditionForm() { return null; }

        /// <summary>
        /// 反序列化任务条件。
        /// </summary>
        public T DeserializeTaskConditions<T>() where T : class, new() {

            // Unlike ParseCondition, this does not check Task and does not reject a null result
            // from Object<T>; it throws only when Condition is not JSON.
            Json json = Json.From(Task.Condition);
            if (!json) throw new Exception("The conditions is invalid.");
            T obj = json.Object<T>();
            return obj;
        }

        /// <summary>
        /// 获取当前模板正在使用的产品标识。
        /// </summary>
        public string Profile { get { return OneProgram.ProfileName; } }

        /// <summary>
        /// 获取执行此模板的任务。
        /// </summary>
        public Task Task { get; internal set; }

        /// <summary>
        /// 获取当前模板的多语言类。
        /// </summary>
        public OneLanguage Lang { get { return new OneLanguage(Task.LanguageCodes); } }

        /// <summary>
        /// 获取 Poly 服务类。
        /// </summary>
        public One.MesGroup.Poly.Service Poly { get { return _poly; } }

        /// <summary>
        /// 获取 Report 服务类。
        /// </summary>
        public Service Report { get { return _report; } }

        /// <summary>
        /// 将任务中的条件解析为某个查询条件类。
        /// </summary>
        protected T ParseCondition<T>(bool require = true) where T : class, new() {

            // With require true, each failure below throws. With require false, a missing
            // condition, text that is not JSON, or an object that cannot be created all return
            // default(T), which is null for the class T.
            if (!Task) throw new Exception("系统错误：丢失了查询任务。");
            if (Task.Condition.IsEmpty()) {
                if (require == true) throw new Exception("系统错误：查询任务中没有查询条件。");
                else return default(T);
            }

            Json json = Json.From(Task.Condition);
            if (!json) {
                if (require == true) throw new Exception("系统错误：查询条件无效。");
                else return default(T);
            }

            T instance = json.Object<T>();
            if (instance == null) {
                if (require == true) throw new Exception("系统错误：查询条件无效。");
                else return default(T);
            } else {
                return instance;
            }
        }

        /// <summary>
        /// 获取指定的厂区。
        /// </summary>
        public Factory[] SelectFactories(params string[] keys) {
            return Poly.ListFactory().Select(keys);
        }

        /// <summary>
        /// 保存报表文件。
        /// </summary>
        /// <param name="name">文件名。</param>
        /// <param name="bytes">文件内容。</param>
        public void SaveFile(string name, byte[] bytes, bool download = false) {

            // 检查参数。
            Task task = Task;
            // These checks run before any upload, so an empty byte array or a missing Task never
            // reaches either storage path.
            if (task == null) throw new InvalidOperationException("缺少任务属性，无法执行文件保存。");
            if (name.IsEmpty()) throw new ArgumentNullException("name", "文件名为空。");
            if (bytes == null) throw new ArgumentNullException("bytes", "文件内容无效。");
            if (bytes.Length < 1) throw new ArgumentException("文件内容为空，请检查文件生成逻辑。");

            // 将文件上传到 FILES 服务器。如果上传成功则直接返回。
            bool uploaded = SaveFileToFilesServer(task, name, bytes, download);
            // The upload reports true only when both the upload and the record insert succeed. If
            // the insert fails after a successful upload, the file is also saved locally.
            if (uploaded == true) {
                return;
            }

            // 将文件保存到本地服务器。

            // 生成新的 KEY。
            string key = TextUtility.Key();

            // 将文件写入到服务器。
            string path = Service.WriteReportFile(bytes, key);

            // 再写入到文件队列中。
            File file = new File();
            // The new key names the locally written file and also becomes the record Key, linking
            // the record to that file.
            file.Key = key;
            file.TaskKey = task.Key;
            file.Name = name;
            file.Size = bytes.Length;
            file.Path = path;
            // Download is stored as 1 or 0.
            file.Download = download == true ? (short)1 : (short)0;
            string error = _report.AddFile(file);
            // AddFile reports failure as a non-empty error string, which is raised here as
            // SqlException.
            if (error.NotEmpty()) throw new SqlException(error);
        }

        /// <summary>
        /// 初始化类的新实例。
        /// </summary>
        public TemplateBase() {
        }

        public virtual void Dispose() {
            RuntimeUtility.Dispose(_poly, false);
            RuntimeUtility.Dispose(_report, false);
        }

        /* 私有 */

        /// <summary>
        /// 将文件保存到 FILES 服务器。
        /// </summary>
        private bool SaveFileToFilesServer(Task task, string name, byte[] bytes, bool download) {

            // 如果文件服务不可用，则不执行上传。
            if (OneFiles.Available == false) {
                // When the service is unavailable it returns false without logging, and the caller
                // saves locally.
                return false;
            }

            try {

                // The text after the last dot is taken as the extension: "report.xlsx" gives
                // "xlsx", "a.b.csv" gives "csv".
                string[] marks = name.Split('.');
                string extension = marks[marks.Length - 1];
                string path = OneFiles.Upload(bytes, extension);
                if (path.IsEmpty()) {
                    return false;
                }

                File file = new File();
                file.TaskKey = task.Key;
                file.Name = name;
                file.Size = bytes.Length;
                // Server records the FILES API together with the returned path, so the record
                // points to the remote copy.
                file.Server = OneFiles.Api;
                file.Path = path;
                file.Download = download == true ? (short)1 : (short)0;
                string error = _report.AddFile(file);
                if (error.NotEmpty()) throw new SqlException(error);

                return true;

            } catch (Exception ex) {
                // Any failure, including the SqlException above, is logged and turned into false,
                // so the caller falls back to local storage.
                Logger.Write(this, "SaveFileToFilesServer", ex.Message());
                return false;
            }
        }
    }

    /// <summary>
    /// Typed variant: subclasses implement Execute(TCondition), and the untyped Execute converts
    /// Task.Condition into that type first.
    /// </summary>
    public abstract class TemplateBase<TCondition> : TemplateBase where TCondition : class, new() {

        /* TemplateBase<TCondition> */

        public abstract void Execute(TCondition condition);

        /// <summary>
        /// Exposes the condition type.
        /// </summary>
        public Type ConditionType { get { return typeof(TCondition); } }

        /// <summary>
        /// It throws when Condition is not JSON or cannot be turned into TCondition. Otherwise it
        /// fixes up the nullable date properties, runs the typed Execute and always returns null.
        /// </summary>
        public override string Execute() {

            // JSON -> TCondition。

            Json json = Json.From(Task.Condition);
            if (!json) throw new Exception("查询条件不是 JSON 格式。");

            TCondition condition = json.Object<TCondition>();
            if (condition == null) throw new Exception("查询条件无法实例化。");

            // json -> TCondition.DateTime?

            foreach (PropertyInfo property in typeof(TCondition).GetProperties()) {
                // Each public DateTime? property is set again from the raw JSON value through
                // ClockUtility.Parse; for a property Start, json["Start"] is parsed. When Parse
                // yields null, the value set by Object<T> stays.
                if (property.PropertyType.Equals(typeof(DateTime?))) {
                    MethodInfo method = property.GetSetMethod();
                    Class<DateTime> date = ClockUtility.Parse(json[property.Name]);
                    if (date != null) {
                        method.Invoke(condition, new object[] { date.Value });
                    }
                }
            }

            Execute(condition);
            return null;
        }

        /* 受保护 */

        protected TemplateBase() {
        }
    }
}
