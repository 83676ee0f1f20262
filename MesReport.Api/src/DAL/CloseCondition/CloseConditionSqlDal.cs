using System;
using System.Collections.Generic;
using Apewer.Source;
using Newtonsoft.Json.Linq;

namespace Warehouse.DAL.CloseCondition
{
    /// <summary>
    /// SQL of the stock-in judge conditions (拼柜 LCL, 入库 PUT), kept in wh.tclosecondition, one row per save; the latest
    /// row of a kind is in force. A column holds the checkbox value when that item is checked and is empty otherwise.
    /// Values go into quoted literals, escaped with SourceUtility.Escape.
    /// </summary>
    public class CloseConditionSqlDal
    {
        static readonly string[][] Items = {
            new[] { "power_grade", "powerGrade" }, new[] { "current_grade", "currentGrade" }, new[] { "color", "color" },
            new[] { "final_grade", "finalGrade" }, new[] { "cellqty", "cellQty" }, new[] { "bartype", "barType" }, new[] { "module_spec", "moduleSpec" } };

        /// <summary>A member of the condition that the client posted (JSON) or the controller built (ExpandoObject).</summary>
        static string Value(object condition, string name)
        {
            object value = null;
            if (condition is IDictionary<string, object> dictionary) dictionary.TryGetValue(name, out value);
            else if (condition is JObject json) value = json.GetValue(name, StringComparison.OrdinalIgnoreCase);
            if (value is JValue jvalue) value = jvalue.Value;
            if (value is DateTime time) return time.ToString("yyyy-MM-dd HH:mm:ss");
            return value?.ToString() ?? "";
        }

        static string InsertSql(string kind, object condition)
        {
            var columns = new List<string> { "kind", "createtime", "operatorr" };
            var values = new List<string> { "'" + kind + "'", "'" + SourceUtility.Escape(Value(condition, "createtime")) + "'", "'" + SourceUtility.Escape(Value(condition, "operatorr")) + "'" };
            foreach (var item in Items)
            {
                columns.Add(item[0]);
                values.Add("'" + SourceUtility.Escape(Value(condition, item[1])) + "'");
            }
            return "insert into wh.dbo.tclosecondition (" + string.Join(", ", columns) + ") values (" + string.Join(", ", values) + ")";
        }

        static string SearchSql(string kind) => "select top 1 * from wh.dbo.tclosecondition where kind = '" + kind + "' order by createtime desc, id desc";

        public string InsertLCLConditionSql(object LCLCondition) => InsertSql("LCL", LCLCondition);

        public string InsertPUTConditionSql(object PUTCondition) => InsertSql("PUT", PUTCondition);

        public string SearchLCLInfoSql() => SearchSql("LCL");

        public string SearchPUTInfoSql() => SearchSql("PUT");
    }
}
