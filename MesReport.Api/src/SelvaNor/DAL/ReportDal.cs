using System.Collections.Generic;
using System.Linq;
using Apewer.Source;
using Warehouse.DAL;

namespace SelvaNor.DAL
{
    /// <summary>
    /// SQL of the report DALs: each method returns the statement that its caller runs through its own context.
    /// Values go into quoted literals, escaped with SourceUtility.Escape.
    /// </summary>
    public partial class ReportDal
    {
        /// <summary>Quoted, escaped literal.</summary>
        static string Q(string value) => "'" + SourceUtility.Escape((value ?? "").Trim()) + "'";

        /// <summary>" and column op 'value'" when the value is given; empty otherwise.</summary>
        static string And(string column, string op, string value) => string.IsNullOrWhiteSpace(value) || value == "''" ? "" : " and " + column + " " + op + " " + Q(value);

        /// <summary>" and column in ('a','b')" for the values; empty when none.</summary>
        static string AndIn(string column, IEnumerable<string> values)
        {
            var list = (values ?? new string[0]).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).Distinct().ToList();
            return list.Count < 1 ? "" : " and " + column + " in (" + string.Join(",", list.Select(Q)) + ")";
        }

        /// <summary>" and column in (...)" for a list that a controller quoted ('a','b' or a','b) or wrote plainly (a,b).</summary>
        static string AndIn(string column, string list) => AndIn(column, SqlParameters.Unquote(list));
    }
}
