/*
 * Count is a long, while Rate is preformatted text rather than a number.
 */
using System;

namespace One.MesMain
{
    /// <summary>
    /// 一个功率档在一组组件中的数量和占比。
    /// </summary>
    [Serializable]
    public class PowerGrade
    {
        public string Gear { get; set; }

        public long Count { get; set; }

        public string Rate { get; set; }
    }
}
