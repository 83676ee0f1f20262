/*
 * Keeps IDisposable instances registered with an expiry time and disposes each one on a background
 * thread after it expires, while a second background thread forces a garbage collection every ten
 * minutes. Add records the instance with a generated key and the caller's stack, stores it in the
 * shared dictionary under a lock, and then calls Run, which starts both threads unless both are
 * already set. Break sets a shared flag that both loops check, and each thread clears its own
 * field as it exits.
 */
namespace One {
    using Apewer;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// 提供自动释放一次性实例的功能。
    /// </summary>
    public static class OneDisposer {
        /// <summary>
        /// Shared by Add and the disposal thread; every read and write happens inside a lock on the
        /// dictionary itself.
        /// </summary>
        private static Dictionary<string, Item> _dict = new Dictionary<string, Item>();
        /// <summary>
        /// Set by Break and cleared by Run; each loop checks it only between sleeps, so stopping is
        /// not immediate.
        /// </summary>
        private static bool _breaking = false;
        private static Thread _collect = null;
        private static Thread _dispose = null;
        /// <summary>
        /// 指示出管是否在运行中。
        /// </summary>
        public static bool Running {
            get {
                return _collect != null && _dispose != null;
            }
        }
        /// <summary>
        /// 在后台线程启动垃圾回收和释放功能。
        /// </summary>
        public static void Run() {

            // 正在运行则返回。
            if (Running) {
                // Add calls Run on every registration, so this check stops a second pair of
                // threads from starting.
                return;
            }

            // 清除退出标记。
            _breaking = false;

            // 启动垃圾回收线程。
            _collect = new Thread(Collect);
            // Background threads do not keep the process alive when foreground threads end.
            _collect.IsBackground = true;
            _collect.Start();

            // 启动释放线程。
            _dispose = new Thread(Dispose);
            _dispose.IsBackground = true;
            _dispose.Start();
        }
        /// <summary>
        /// 标记出管线程退出。
        /// </summary>
        public static void Break() {
            _breaking = true;
        }
        /// <summary>
        /// 获取指定层次之前的调用堆栈。
        /// </summary>
        /// <param name="skip">指定层次。</param>
        /// <returns></returns>
        private static string[] GetStackFrames(int skip = 0) {
            // The extra 1 drops this method's own frame; Add passes skip 1, which also drops Add,
            // so the first entry names the code that called Add.
            return new StackTrace(skip + 1, true).GetFrames().Map(frame => {
                MethodBase method = frame.GetMethod();
                return method.DeclaringType.FullName + "." + method.Name;
            });
        }
        /// <summary>
        /// 添加实例。
        /// </summary>
        /// <typeparam name="T">实例的类型。</typeparam>
        /// <param name="instance">要添加的实例。</param>
        /// <param name="expires">指示实例过期的日期和时间。</param>
        /// <returns></returns>
        public static string Add<T>(DateTime expires, T instance) where T : IDisposable {
            // A null instance is not tracked and gets a null key.
            if (instance == null) {
                return null;
            }


            // 获取调用堆栈。
            string[] stack = GetStackFrames(skip: 1);

            // 生成键。
            string key = TextUtility.Key();


            // 写入日志
            Logger.Write("OneDisposer", "Add", instance.GetType().FullName, "Key = " + key, string.Format("Stack = {0}", Json.From(stack, false, -1, false)));

            // 实例化条目。
            Item item = new Item {
                Key = key,
                Thread = Thread.CurrentThread,
                Expires = expires,
                Instance = instance,
                Stack = stack,
            };

            // 将条目添加到列表。
            lock (_dict) { _dict.Add(key, item); }

            // 启动回收线程和释放线程。
            Run();
            // The key appears in the Add and Dispose log entries, so the two can be matched.
            return key;
        }
        /// <summary>
        /// 在垃圾回收线程回收垃圾。
        /// </summary>
        private static void Collect() {
            Logger.Write("OneDisposer", "Collect", "已启动回收线程。");
            // The flag is tested only after each ten-minute sleep, so after Break this thread can
            // take up to ten minutes to end.
            while (!_breaking) {
                // 每隔十分钟执行强制回收。
                Thread.Sleep(600000);
                GC.Collect();
                Logger.Write("OneDisposer", "Collect", "已执行强制垃圾回收。");
            }
            _collect = null;
            Logger.Write("OneDisposer", "Collect", "回收线程已结束。");
        }
        /// <summary>
        /// Once a minute it empties out expired entries one at a time: it finds one under the lock,
        /// disposes it outside the lock, then removes it under the lock. With three expired
        /// entries, the inner loop runs four times, and the fourth pass finds nothing and breaks.
        /// </summary>
        private static void Dispose() {
            Logger.Write("OneDisposer", "Dispose", "已启动释放线程。");

            while (!_breaking) {

                // 每隔一分钟释放一次实例。
                Thread.Sleep(60000);

                // 释放实例计数器。
                int disposed = 0;

                // 不断循环直到释放完毕。
                while (true) {
                    Item target = null;
                    // Read again on each pass, so an entry that expires during a pass can be
                    // picked up in that same pass.
                    DateTime now = DateTime.Now;

                    // 正在退出则直接退出循环。
                    if (_breaking) {
                        break;
                    }

                    // 寻找已过期的实例并赋值给 target。
                    lock (_dict) {
                        foreach (Item item in _dict.Values) {
                            // The comparison is strict, so an entry whose expiry equals now waits
                            // for a later pass.
                            if (now > item.Expires) {
                                target = item;
                                // 增加释放对象计数器。
                                disposed++;
                                // Only one entry is taken per scan, so the dictionary is never
                                // changed while it is being enumerated.
                                break;
                            }
                        }
                    }

                    // 没找到过期的实例或正在退出，则直接退出循环。
                    if (_breaking || target == null) {
                        break;
                    }

                    // 释放实例。
                    RuntimeUtility.Dispose(target.Instance, false);
                    Logger.Write("OneDisposer", "Dispose", "已释放实例。", "Key = " + target.Key, string.Format("Stack = {0}", Json.From(target.Stack, false, -1, false)));


                    // 删除条目。
                    lock (_dict) {
                        try {
                            _dict.Remove(target.Key);
                        }
                        catch {
                        }
                    }
                }
                // The count covers entries that were found and handed to disposal, not disposals
                // that succeeded.
                if (disposed < 1) {
                    Logger.Write("OneDisposer", "Dispose", "没有待释放的实例。");
                }
                else {
                    Logger.Write("OneDisposer", "Dispose", string.Format("已尝试释放 {0} 个实例。", disposed));
                }
            }
            _dispose = null;
            Logger.Write("OneDisposer", "Dispose", "释放线程已结束。");
        }
        /// <summary>
        /// 为 Dispose 方法提供存储的条目。
        /// </summary>
        private class Item {
            public Item() {
                // Set once when the entry is built and read-only after that.
                Created = DateTime.Now;
            }
            public string Key;
            public Thread Thread;
            public DateTime Created { get; }
            public DateTime Expires;
            public IDisposable Instance;
            public string[] Stack;
        }
    }
}
