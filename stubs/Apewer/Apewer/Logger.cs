// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Apewer
{

    /// <summary>Writes log lines to the console and, with UseFile, to a file per day in a "log" folder beside the program.</summary>
    public class Logger
    {

        static readonly object FileLock = new object();

        /// <summary>The logger that the static Write calls use.</summary>
        public static Logger Default { get; set; } = new Logger();

        /// <summary>Writes the lines to a file per day as well as to the console.</summary>
        public bool UseFile { get; set; }

        /// <summary>Days of log files kept; older ones are removed when a new day's file is started. 0 keeps all.</summary>
        public int FileReserved { get; set; }

        int _cache = 0;
        readonly List<string> _cached = new List<string>();
        string _cleanedFor = null;

        /// <summary>Holds up to the given number of lines before writing them (Flush writes them at once).</summary>
        public void SetCache(int lines)
        {
            lock (_cached) _cache = lines < 0 ? 0 : lines;
        }

        /// <summary>Writes the held lines.</summary>
        public void Flush()
        {
            string[] lines;
            lock (_cached)
            {
                lines = _cached.ToArray();
                _cached.Clear();
            }
            if (lines.Length > 0) Output(lines);
        }

        /// <summary>Writes a text line from the sender.</summary>
        public void Text(object sender, params object[] content) => Enqueue("Text", sender, content);

        /// <summary>Writes an information line.</summary>
        public void Info(params object[] content) => Enqueue("Info", content);

        /// <summary>Writes an error line.</summary>
        public void Error(params object[] content) => Enqueue("Error", content);

        /// <summary>Writes a line with the items joined; the first item may be the sender.</summary>
        public static void Write(params object[] content) => Default?.Enqueue(null, content);

        /// <summary>Writes an exception, naming T as the sender.</summary>
        public static void Write<T>(Exception exception) => Default?.Enqueue("Error", typeof(T).Name, new object[] { exception });

        void Enqueue(string kind, object sender, object[] content)
        {
            var items = new List<object>();
            items.Add(sender);
            if (content != null) items.AddRange(content);
            Enqueue(kind, items.ToArray());
        }

        void Enqueue(string kind, object[] content)
        {
            var line = Format(kind, content);
            lock (_cached)
            {
                if (_cache > 0)
                {
                    _cached.Add(line);
                    if (_cached.Count < _cache) return;
                }
            }
            if (_cache > 0) Flush();
            else Output(new string[] { line });
        }

        static string Format(string kind, object[] content)
        {
            var sb = new StringBuilder();
            sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            if (kind != null) sb.Append(" [").Append(kind).Append("]");
            var parts = new List<string>();
            if (content != null)
            {
                for (var i = 0; i < content.Length; i++)
                {
                    var text = ItemText(content[i], i == 0);
                    if (text != null) parts.Add(text);
                }
            }
            if (parts.Count > 0) sb.Append(" ").Append(string.Join(" | ", parts));
            return sb.ToString();
        }

        static string ItemText(object item, bool first)
        {
            if (item == null) return null;
            if (item is string s) return s;
            if (item is Exception ex) return ex.GetType().Name + ": " + ex.Message + (ex.InnerException == null ? "" : " <- " + ex.InnerException.Message);
            if (item is IEnumerable<object> list) return string.Join(" | ", list.Select(x => ItemText(x, false)).Where(x => x != null));
            if (item is System.Collections.IEnumerable e && !(item is Json))
            {
                var texts = new List<string>();
                foreach (var x in e) { var t = ItemText(x, false); if (t != null) texts.Add(t); }
                return string.Join(" | ", texts);
            }
            var type = item.GetType();
            // A sender object (this) is named by its type.
            if (first && !type.IsPrimitive && !type.IsEnum && item.ToString() == type.ToString()) return "[" + type.Name + "]";
            return item.ToString();
        }

        void Output(string[] lines)
        {
            lock (FileLock)
            {
                foreach (var line in lines) Console.WriteLine(line);
                if (!UseFile) return;
                try
                {
                    var dir = Path.Combine(AppContext.BaseDirectory, "log");
                    Directory.CreateDirectory(dir);
                    var today = DateTime.Now.ToString("yyyy-MM-dd");
                    if (_cleanedFor != today)
                    {
                        _cleanedFor = today;
                        Clean(dir);
                    }
                    File.AppendAllLines(Path.Combine(dir, today + ".log"), lines, Encoding.UTF8);
                }
                catch { }
            }
        }

        void Clean(string dir)
        {
            if (FileReserved < 1) return;
            var limit = DateTime.Today.AddDays(1 - FileReserved);
            foreach (var path in Directory.GetFiles(dir, "*.log"))
            {
                if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(path), "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out var day) && day < limit)
                {
                    try { File.Delete(path); } catch { }
                }
            }
        }

    }

}
