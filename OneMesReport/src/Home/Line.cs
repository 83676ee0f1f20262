/*
 * Sorts an array of lines in place by Id, numerically when every Id parses as a long and otherwise
 * by string comparison.
 */
using One.MesReport.Mes;
using System;

namespace One.MesReport.Home
{
    public sealed class Line
    {
        /// <summary>
        /// Holds Id parsed as a long, set by Sort just before it compares.
        /// </summary>
        long value;

        public string Area { get; set; }

        public string Id { get; set; }

        public string Desc { get; set; }

        public static void Sort(Line[] lines)
        {
            if (lines.IsEmpty()) { return; }

            try
            {
                foreach (var line in lines) { line.value = long.Parse(line.Id); }
                lines.Sort((a, b) => a.value.CompareTo(b.value));
            }
            catch
            {
                lines.Sort((a, b) => a.Id.CompareTo(b.Id));
            }
        }
    }
}
