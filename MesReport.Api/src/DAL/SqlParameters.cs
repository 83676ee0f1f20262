using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL
{
    /// <summary>
    /// Values of the report conditions put into SQL parameters (@name0, @name1, ...) for the DAL methods that take them.
    /// </summary>
    public static class SqlParameters
    {
        /// <summary>
        /// Values of a list that a controller quoted for SQL ("'a','b'", quotes doubled) or wrote plainly ("a,b"); blanks dropped.
        /// </summary>
        public static List<string> Unquote(string list)
        {
            if (string.IsNullOrWhiteSpace(list) || list == "''") return new List<string>();
            return list.Split(new[] { "','" }, StringSplitOptions.None)
                .SelectMany(v => v.Contains("'") ? new[] { v } : v.Split(','))
                .Select(v => v.Trim())
                .Select(v => v.StartsWith("'") ? v.Substring(1) : v)
                .Select(v => v.EndsWith("'") && !v.EndsWith("''") ? v.Substring(0, v.Length - 1) : v)
                .Select(v => v.Replace("''", "'").Trim())
                .Where(v => v.Length > 0).Distinct().ToList();
        }

        /// <summary>
        /// Adds the values as @name0, @name1, ... and returns "@name0,@name1,..." for an IN list.
        /// </summary>
        public static string In(this Dictionary<string, object> parameters, string name, IEnumerable<string> values)
        {
            var names = new List<string>();
            foreach (var value in values)
            {
                var key = "@" + name + names.Count.ToString();
                parameters[key] = value;
                names.Add(key);
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// " and column in (@name0,...)" for the values of the list; empty when it holds none.
        /// </summary>
        public static string AndIn(this Dictionary<string, object> parameters, string column, string name, IEnumerable<string> values)
        {
            var list = values == null ? new List<string>() : values.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).Distinct().ToList();
            return list.Count < 1 ? "" : " and " + column + " in (" + parameters.In(name, list) + ")";
        }

        /// <summary>
        /// " and column op @name" when the value is given (not empty and not "''"); empty otherwise.
        /// </summary>
        public static string And(this Dictionary<string, object> parameters, string column, string op, string name, string value)
        {
            if (string.IsNullOrWhiteSpace(value) || value == "''") return "";
            parameters["@" + name] = value.Trim();
            return " and " + column + " " + op + " @" + name;
        }
    }
}
