/*
 * Runs queued report tasks in the background. Start launches one watcher thread and eight worker
 * threads. The watcher polls the database through a fresh Service each round and queues tasks
 * whose keys it has not seen. Workers dequeue those tasks and run each one through Execute.
 * Execute resolves the template class by name, runs it on a separate task with a ten-minute limit,
 * and then marks the record finished or cancelled. The queue, the key list and the live-thread
 * count are shared across threads and guarded by the static _locker; Stop only raises a flag that
 * every loop checks between iterations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using One.MesGroup.Menu;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Report
{
    public sealed class Runner
    {

        /// <summary>
        /// Sets both the number of worker threads Start creates and the queue length at which
        /// Watcher stops fetching: with 8 or more tasks waiting, it skips the database round.
        /// </summary>
        private const int ThreadCount = 8;

        /// <summary>
        /// Created eagerly. The constructor does nothing, so other instances can be made, but every
        /// instance locks on the same static _locker.
        /// </summary>
        private static Runner _instance = new Runner();

        /// <summary>
        /// 获取默认实例。
        /// </summary>
        public static Runner Instance { get { return _instance; } }

        /// <summary>
        /// Holds tasks fetched by Watcher that are waiting for a worker; every read and write of it
        /// happens under _locker.
        /// </summary>
        private Queue<Task> _queue = new Queue<Task>();

        /// <summary>
        /// Holds the keys of tasks that were queued and not yet finished or cancelled. Watcher
        /// skips dispatched tasks whose key is here, so a task the database keeps returning while
        /// it runs is not queued twice. Finish and Cancel remove the key.
        /// </summary>
        private List<string> _keys = new List<string>(64);

        // 工作线程。
        private Thread[] _threads;

        // 读取线程。
        private Thread _watcher;

        // 中断工作的标识。
        private bool _break;

        // 启动的线程数。
        private int _alive;

        /// <summary>
        /// 初始化新 Runner 实例。
        /// </summary>
        public Runner()
        {

        }

        /// <summary>
        /// 启用 Runner。
        /// </summary>
        /// <returns>如果失败，返回错误消息。如果已经启动，返回已经启动的消息。</returns>
        public string Start()
        {
            // Under this profile name the start is refused with an exception, not a returned
            // message.
            if (OneProgram.ProfileName == "测试") {
                throw new InvalidOperationException("【" + OneProgram.ProfileName + "】已被禁止启动 Runner。");
            }
            // The check, the reset and the watcher's start are under the lock, so a second Start
            // call finds the watcher of the first one alive.
            var locked = false;
            try {
                Monitor.Enter(_locker, ref locked);
                // A non-zero count, or a live watcher, means threads from an earlier Start have not
                // all left their loops yet. The caller gets the message, and nothing is reset.
                if (_alive != 0 || (_watcher != null && _watcher.IsAlive)) {
                    return string.Format("正在运行 {0} 个线程。", _alive);
                }

                // 中断标识归零。
                _break = false;

                // 清空已检测的任务序列。
                _keys.Clear();

                // 清空任务队列。
                _queue.Clear();

                // 启动读取线程。
                _watcher = new Thread(Watcher);
                _watcher.IsBackground = true;
                _watcher.Start();
            }
            finally {
                if (locked) {
                    Monitor.Exit(_locker);
                }
            }

            // 启动工作线程。
            _threads = new Thread[ThreadCount];
            // Workers start after the lock is released. Each one raises _alive itself when its
            // loop begins, so the count can still be below eight just after Start returns.
            for (var index = 0; index < ThreadCount; index++) {
                Thread thread = new Thread(Listen);
                thread.IsBackground = true;
                thread.Start();
                _threads[index] = thread;
            }
            // A null result means the runner was started.
            return null;
        }

        /// <summary>
        /// 停止 Runner。
        /// </summary>
        public void Stop()
        {
            // Only sets the flag. Watcher and each worker leave at their next check, and a worker
            // inside Execute finishes that task first. Start refuses to run again until _alive is
            // back to zero and the watcher has exited.
            _break = true;
        }

        /// <summary>
        /// 监视读取，监听新的报表任务。
        /// </summary>
        private void Watcher()
        {
            while (true) {
                if (_break) { break; }
                try {
                    // This is a copy of _keys taken under the lock, so the database call below
                    // runs without holding it.
                    List<string> keys = new List<string>();
                    Task[] tasks;
                    lock (_locker) {
                        // With a full queue, the round waits one second and retries without
                        // querying.
                        if (_queue.Count >= ThreadCount) {
                            Thread.Sleep(1000);
                            continue;
                        }
                        keys.AddRange(_keys);
                    }
                    // 调度新的任务时，因为涉及数据库操作，不宜跨线程共用数据接口。应该每次都建立新连接。
                    tasks = null;
                    using (var svc = new Service()) {
                        // Asks for up to 16 tasks per round, twice ThreadCount.
                        tasks = svc.DispatchTask(16);
                    }
                    foreach (var item in tasks) {
                        // A null condition is turned into an empty string before the task reaches
                        // a template.
                        if (Extensions.IsNull(item.Condition)) {
                            item.Condition = "";
                        }
                    }
                    if (tasks != null && tasks.Length > 0) {
                        lock (_locker) {
                            foreach (var task in tasks) {
                                // Only tasks whose keys are absent from the snapshot are added to
                                // _keys and queued.
                                if (!keys.Contains(task.Key)) {
                                    this._keys.Add(task.Key);
                                    this._queue.Enqueue(task);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) {
                    // A failed round is logged and the loop keeps going; the next round starts
                    // after the usual 300 ms pause.
                    Logger.Write(this, "获取新任务失败。", Extensions.Message(ex));
                }
                if (_break) { break; }
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// 监听任务，如果有报表任务则执行。
        /// </summary>
        private void Listen()
        {
            // _alive counts workers inside this method. Start reads it to refuse a restart, and
            // Finish and Cancel only prune _keys while it is above zero.
            lock (_locker) {
                _alive += 1;
            }
            while (true) {
                if (_break) { break; }

                // 在队列中获取一个任务。
                Task task = null;
                lock (_locker) {
                    if (_queue.Count > 0) {
                        task = _queue.Dequeue();
                    }
                }

                // 执行一个任务。
                if (task == null) {
                    // An empty queue is polled again after 300 ms.
                    Thread.Sleep(300);
                }
                else {
                    // Runs on this worker's thread, and the stop flag is not rechecked until the
                    // call returns.
                    Execute(task);
                }
            }
            lock (_locker) {
                _alive -= 1;
            }
        }

        // 实现方法。
        #region Internal

        // 通知方法。
        #region Notify

        // 模板类的缓存。
        private static Dictionary<string, TemplateAttribute> _tadict = TemplateAttribute.Enumerate().ToDictionary(x => x.Name);

        /// <summary>
        /// 扫描并注册当前程序集中标注了 TemplateAttribute 特性的类。
        /// </summary>
        public static void ReloadTemplateAttribute()
        {
            // Enumerate builds its list only on its first call and afterwards returns copies of
            // that cache, so this rebuilds the dictionary from the same attributes. Names in that
            // list are unique, so ToDictionary does not meet duplicate keys.
            _tadict = TemplateAttribute.Enumerate().ToDictionary(x => x.Name);
        }

        #endregion

        // 执行方法。
        #region Execute

        /// <summary>
        /// 执行报表任务。
        /// </summary>
        public string Execute(Task task)
        {
            // A null task returns the message without opening a connection.
            if (task == null) {
                return "任务无效。";
            }
            // 执行前重建参数，以应多个线程共享数据库连接而导致互相串联的问题。
            using (var service = new Service()) {
                return Execute(service, task);
            }
        }

        /// <summary>
        /// 执行报表任务。
        /// </summary>
        public string Execute(Service service, Task task)
        {
            if (service == null) {
                return "报表服务无效。";
            }
            if (task == null) {
                return "任务无效。";
            }
            try {
                // 最长执行 10 分钟。
                int timeoutMinutes = 10;
                // Begin is read as a millisecond stamp and compared with 10 × 60000 = 600000. A
                // task whose Begin lies 700000 before now is cancelled here without running; a
                // zero Begin skips the check.
                if (task.Begin > 0L && Extensions.Stamp(DateTime.Now) - task.Begin > timeoutMinutes * 60000) {
                    throw new Exception(string.Format("查询超过了 {0} 分钟，已取消查询。", timeoutMinutes));
                }
                TemplateAttribute template;
                // The task's template name must match a name found by Enumerate; otherwise the
                // task is cancelled with this message.
                if (!_tadict.TryGetValue(task.Template, out template)) {
                    throw new Exception("不存在模板【" + task.Template + "】。");
                }
                // 任务不能并行执行时，不开线程，同步执行。
                var mode = ParallelMode.Task;
                // mode is fixed to Task, so the template runs on a System.Threading.Tasks task
                // through the branch below.
                if (mode == ParallelMode.Synchronous) {
                    var message = Execute(service, task, template);
                    if (Extensions.NotEmpty(message)) {
                        throw new Exception(message);
                    }
                }
                else if (mode == ParallelMode.Task) {
                    // Exceptions inside the template are logged with their stack trace and come
                    // back as the result string, so they end in Cancel like any other returned
                    // message.
                    var task1 = new System.Threading.Tasks.Task<string>(() => {
                        try {
                            return Execute(service, task, template);
                        }
                        catch (Exception ex) {
                            Logger.Write("Runner", "Task " + task.Key, "<" + ex.GetType().Name + ">", ex.Message, ex.StackTrace);
                            return ex.Message;
                        }
                    });
                    task1.Start();
                    // 等待 10 分钟。
                    if (!task1.Wait(timeoutMinutes * 60 * 1000)) {
                        throw new Exception(string.Format("本次查询超过了 {0} 分钟，已取消查询。", timeoutMinutes));
                    }
                    var message = task1.Result;
                    if (Extensions.NotEmpty(message)) {
                        throw new Exception(message);
                    }
                }
                else {
                    throw new Exception("计算程序没有配置并行模式，无法计算。");
                }
                // On success, the status is set to finished and the key is released from _keys,
                // and only then is the end stamp written.
                Finish(service, task);
                SetEnd(service, task);
                return null;
            }
            catch (Exception ex) {
                // The inner exception's message is preferred when there is one, and an empty
                // message falls back to a generic text.
                var message = Extensions.Message(ex.InnerException ?? ex);
                if (message.IsEmpty()) {
                    message = "执行报表时发生了未知异常。";
                }
                // Cancel runs before SetEnd, mirroring the success path, and the message is
                // returned to the caller instead of thrown.
                Cancel(service, task, message);
                SetEnd(service, task);
                return message;
            }
        }

        private string Execute(Service service, Task task, TemplateAttribute ta)
        {
            // 构造报表模板类实例。每次执行新建一个实例，以执行独隔。
            TemplateBase template = (TemplateBase)Activator.CreateInstance(ta.Type);
            template.Task = task;
            // Files saved by an earlier run of the same task are revoked first. A negative count
            // aborts the run before Begin is stamped.
            if (service.RevokeFiles(task.Key) < 0) {
                return "无法作废任务已保存的文件。";
            }
            Logger.Write(this, "开始执行报表查询任务。", task.Template, task.Key);
            // Begin is stamped just before the template runs, so a revoke failure leaves the
            // stored Begin as it was.
            SetBegin(service, task);
            return template.Execute();
        }

        private void Finish(Service service, Task task)
        {
            // The status write and the _keys removal run under the lock Watcher uses for its
            // snapshot, so a round cannot copy _keys between them.
            lock (_locker) {
                service.FinishTask(task.Key);
                if (_alive > 0) {
                    _keys.RemoveAll(x => x == task.Key);
                }
            }
            Logger.Write(this, "任务已完成。", task.Template, task.Key);
        }

        private void Cancel(Service service, Task task, string message)
        {
            lock (_locker) {
                // A failed status change is logged, and the key is still released.
                var result = service.CancelTask(task.Key, message);
                if (Extensions.NotEmpty(result)) {
                    Logger.Write(this, "尝试取消任务失败。", result, task.Template, task.Key);
                }
                if (_alive > 0) {
                    _keys.RemoveAll(x => x == task.Key);
                }
            }
            Logger.Write(this, "任务已取消。", task.Template, task.Key, message);
        }

        private void SetBegin(Service service, Task task)
        {
            service.SetTaskBegin(task.Key);
        }

        private void SetEnd(Service service, Task task)
        {
            service.SetTaskEnd(task.Key);
        }

        #endregion

        #endregion

        #region Objects

        /// <summary>
        /// This field is static, so every Runner instance locks on the same object.
        /// </summary>
        static object _locker = new object();

        #endregion
    }
}
