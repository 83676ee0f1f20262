// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Apewer
{

    /// <summary>
    /// Marks a class as a job: Start creates an instance of it on its schedule, each job in a thread of its own (the job does its
    /// work in its constructor). With seconds alone, the next run starts that many seconds after the last one ended; with a cycle,
    /// the job runs once a day or an hour, the given seconds into it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class CronAttribute : Attribute
    {

        /// <summary>Seconds between the runs (the offset into the cycle, when a cycle is given).</summary>
        public int Interval { get; private set; }

        /// <summary>The cycle; null for a plain interval.</summary>
        public CronCycle? Cycle { get; private set; }

        public CronAttribute() : this(60) { }

        /// <summary>The interval is in seconds, whatever the parameter's name (callers write [Cron(60)], [Cron(3600)] and [Cron(86400)] for cleaners that run hourly and daily).</summary>
        public CronAttribute(int minutelyInterval)
        {
            Interval = minutelyInterval < 1 ? 1 : minutelyInterval;
        }

        public CronAttribute(CronCycle cycle, int seconds)
        {
            Cycle = cycle;
            Interval = seconds < 0 ? 0 : seconds;
        }

        #region start and break

        static readonly object Locker = new object();
        static readonly List<Thread> Threads = new List<Thread>();
        static readonly ManualResetEvent BreakEvent = new ManualResetEvent(false);
        static volatile bool _breaking = false;

        /// <summary>True once Break is called: the jobs check it to stop between steps.</summary>
        public static bool Breaking => _breaking;

        /// <summary>Stops starting jobs; a job that runs ends its run first.</summary>
        public static void Break()
        {
            _breaking = true;
            BreakEvent.Set();
        }

        /// <summary>
        /// Starts the [Cron] classes among the types given, else in the assembly given, else in the program and the assemblies it
        /// references. With wait, returns only once every job has stopped (after Break); else at once (the job threads keep the
        /// program running).
        /// </summary>
        public static void Start(Assembly assembly = null, Type[] types = null, bool wait = false)
        {
            var jobs = new List<Type>();
            if (types != null) jobs.AddRange(types.Where(x => x != null));
            else if (assembly != null) jobs.AddRange(RuntimeUtility.GetTypes(assembly));
            else foreach (var a in ProgramAssemblies()) jobs.AddRange(RuntimeUtility.GetTypes(a));

            var started = new List<Thread>();
            foreach (var type in jobs.Distinct())
            {
                if (!type.IsClass || type.IsAbstract || type.ContainsGenericParameters) continue;
                var cron = type.GetCustomAttributes(typeof(CronAttribute), false).OfType<CronAttribute>().FirstOrDefault();
                if (cron == null) continue;
                if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) continue;
                var thread = new Thread(() => Run(type, cron)) { IsBackground = false, Name = "Cron " + type.FullName };
                started.Add(thread);
            }
            lock (Locker) Threads.AddRange(started);
            Logger.Write("Cron", $"Starting {started.Count} job(s).");
            foreach (var thread in started) thread.Start();
            if (wait) foreach (var thread in started) thread.Join();
        }

        /// <summary>The entry assembly and the assemblies it references, directly or not, that use this library.</summary>
        static List<Assembly> ProgramAssemblies()
        {
            var own = typeof(CronAttribute).Assembly.GetName().Name;
            var result = new List<Assembly>();
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>();
            var entry = Assembly.GetEntryAssembly();
            if (entry != null) queue.Enqueue(entry);
            while (queue.Count > 0)
            {
                var a = queue.Dequeue();
                if (!seen.Add(a.FullName)) continue;
                result.Add(a);
                foreach (var name in a.GetReferencedAssemblies())
                {
                    if (seen.Contains(name.FullName)) continue;
                    try
                    {
                        var referenced = Assembly.Load(name);
                        if (referenced.GetReferencedAssemblies().Any(x => x.Name == own)) queue.Enqueue(referenced);
                    }
                    catch { }
                }
            }
            return result;
        }

        static void Run(Type type, CronAttribute cron)
        {
            while (!_breaking)
            {
                if (cron.Cycle != null)
                {
                    if (Sleep(UntilNext(cron.Cycle.Value, cron.Interval))) break;
                }
                try
                {
                    var instance = Activator.CreateInstance(type, true);
                    RuntimeUtility.Dispose(instance);
                }
                catch (Exception ex)
                {
                    Logger.Write("Cron", type.FullName, ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex);
                }
                if (_breaking) break;
                if (cron.Cycle == null)
                {
                    if (Sleep(TimeSpan.FromSeconds(cron.Interval))) break;
                }
                else
                {
                    // Leave the current second, so that a quick run is not repeated in the same cycle.
                    if (Sleep(TimeSpan.FromSeconds(1))) break;
                }
            }
            lock (Locker) Threads.Remove(Thread.CurrentThread);
        }

        /// <summary>Waits for the time or for Break; true when broken.</summary>
        static bool Sleep(TimeSpan span)
        {
            if (span < TimeSpan.Zero) span = TimeSpan.Zero;
            return BreakEvent.WaitOne(span);
        }

        /// <summary>The time until the next point of the cycle, the given seconds into the day or hour.</summary>
        static TimeSpan UntilNext(CronCycle cycle, int seconds)
        {
            var now = DateTime.Now;
            DateTime next;
            if (cycle == CronCycle.Daily)
            {
                next = now.Date.AddSeconds(seconds % 86400);
                if (next <= now) next = next.AddDays(1);
            }
            else
            {
                next = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddSeconds(seconds % 3600);
                if (next <= now) next = next.AddHours(1);
            }
            return next - now;
        }

        #endregion

    }

}
