/*
 * Reads the program's JSON configuration file and serves it through static lookups: a profile
 * name, a flat map of settings and a map of named data source entries. GetSource turns one entry
 * into a MySql or SqlClient connection from its type, address, store, user and pass fields.
 * RunMain either hands the start action to the Windows service host or calls it in the foreground
 * and keeps the process alive. Initialize has to run first, or Settings and GetSource only see
 * empty maps.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Text.Json;
using System.Threading;

namespace One
{
    /// <summary>程序的配置：站点标识、设置项和数据源，读取自程序旁的 One.json。</summary>
    public static class OneProgram
    {
        static string _profile = null;
        /// <summary>
        /// Starting with empty maps lets lookups made before Initialize return null or false
        /// instead of failing.
        /// </summary>
        static Dictionary<string, string> _settings = new Dictionary<string, string>();
        static Dictionary<string, Dictionary<string, string>> _sources = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>站点标识（One.json 的 profile）。</summary>
        public static string ProfileName { get { return _profile; } }

        /// <summary>数据源连接池的大小。</summary>
        public static int SourcePoolSize { get; set; } = 100;

        /// <summary>读取配置文件；相对路径以程序所在的目录为起点。</summary>
        /// <param name="file">配置文件，例如 One.json。</param>
        public static void Initialize(string file)
        {
            // Path.Combine returns file unchanged when it is already rooted, so absolute paths
            // work as well as relative ones.
            var path = Path.Combine(AppContext.BaseDirectory, file);
            using (var document = JsonDocument.Parse(File.ReadAllText(path)))
            {
                var root = document.RootElement;
                var profile = null as string;
                var settings = new Dictionary<string, string>();
                var sources = new Dictionary<string, Dictionary<string, string>>();
                if (root.TryGetProperty("profile", out var p)) profile = p.ToString();
                if (root.TryGetProperty("settings", out var s) && s.ValueKind == JsonValueKind.Object)
                {
                    // Every value is kept as text. A JSON string gives its plain value, while
                    // numbers, booleans and nested objects give their JSON text.
                    foreach (var setting in s.EnumerateObject()) settings[setting.Name] = setting.Value.ToString();
                }
                if (root.TryGetProperty("sources", out var d) && d.ValueKind == JsonValueKind.Object)
                {
                    foreach (var source in d.EnumerateObject())
                    {
                        // Field names inside one source match case-insensitively, but source names
                        // and setting names stay case-sensitive.
                        var entry = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        // Each source's value must be a JSON object; EnumerateObject throws
                        // otherwise, and Initialize stops before any field is replaced.
                        foreach (var field in source.Value.EnumerateObject()) entry[field.Name] = field.Value.ToString();
                        sources[source.Name] = entry;
                    }
                }
                // The static fields are swapped only after the whole file has parsed, so a failing
                // file leaves the previous configuration in place.
                _profile = profile;
                _settings = settings;
                _sources = sources;
            }
            Logger.Write("OneProgram", "Initialize", path, "Profile = " + _profile);
        }

        /// <summary>获取设置项的值，不存在时返回 NULL。</summary>
        public static string Settings(string name)
        {
            if (name == null) return null;
            return _settings.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>配置文件中是否有指定的数据源。</summary>
        public static bool ContainsSource(string store)
        {
            return store != null && _sources.ContainsKey(store);
        }

        /// <summary>按 One.json 中该名称的数据源创建连接（SqlClient 或 MySql）。</summary>
        /// <param name="store">数据源的名称。</param>
        /// <param name="throwException">数据源不存在时抛出异常；否则返回 NULL。</param>
        public static IDbClient GetSource(string store, bool throwException = true)
        {
            if (!ContainsSource(store))
            {
                if (throwException) throw new ArgumentException("One.json 中没有数据源 " + store + "。", nameof(store));
                return null;
            }
            var entry = _sources[store];
            entry.TryGetValue("type", out var type);
            entry.TryGetValue("address", out var address);
            entry.TryGetValue("store", out var name);
            entry.TryGetValue("user", out var user);
            entry.TryGetValue("pass", out var pass);
            // When the entry has no store field, the source's own name in One.json is used as the
            // database name.
            if (string.IsNullOrEmpty(name)) name = store;
            // The type is compared case-insensitively. A missing or unknown type throws or returns
            // null depending on throwException.
            if (string.Equals(type, "MySql", StringComparison.OrdinalIgnoreCase)) return new MySql(address, name, user, pass);
            if (string.Equals(type, "SqlClient", StringComparison.OrdinalIgnoreCase)) return new SqlClient(address, name, user, pass);
            if (throwException) throw new NotSupportedException("数据源 " + store + " 的类型 " + type + " 不受支持。");
            return null;
        }

        /// <summary>启动程序：参数含 --svc 或 --service 时作为服务运行，否则在前台运行。</summary>
        /// <param name="args">命令行参数。</param>
        /// <param name="start">启动程序的方法。</param>
        public static void RunMain(string[] args, Action start)
        {
            // The switch must match exactly and case-sensitively; anything else runs the program
            // in the foreground.
            if (args != null && Array.Exists(args, x => x == "--svc" || x == "--service"))
            {
                Logger.Write("Main", "已经以服务启动。", $"PID={Process.GetCurrentProcess().Id}");
                ServiceBase.Run(new ServiceBase[] { new AsService(start) });
                return;
            }

            Logger.Write("Main", "已经启动。", $"PID={Process.GetCurrentProcess().Id}");
            start();

            // 启动的工作在后台线程中运行，前台保持进程。
            Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Service wrapper. OnStart passes the start action to RuntimeUtility.InBackground instead
        /// of calling it directly, and OnStop calls CronAttribute.Break.
        /// </summary>
        class AsService : ServiceBase
        {
            Action _start;

            public AsService(Action start)
            {
                _start = start;
                // The service name comes from the entry assembly's name and is null when there is
                // no entry assembly.
                ServiceName = Assembly.GetEntryAssembly()?.GetName().Name;
            }

            protected override void OnStart(string[] args)
            {
                RuntimeUtility.InBackground(_start, false);
            }

            protected override void OnStop()
            {
                CronAttribute.Break();
            }
        }
    }
}
