/*
 * Settings object that carries one Area array.
 */
using One.MesReport.Mes;

namespace One.MesReport.Home
{
    public sealed class Options
    {
        /// <summary>
        /// 载入已排序的区域表。
        /// </summary>
        public Area[] Areas { get; set; }
    }
}
