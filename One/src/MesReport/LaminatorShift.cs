using Apewer;
using Apewer.Source;
using One;
using System;
using System.IO.Ports;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Timer = System.Timers.Timer;

namespace One.MesReport
{
    /// <summary>
    /// LAM特殊报告
    /// </summary>
    [Serializable]
    public sealed class LaminatorShift
    {
        /// <summary>
        /// 年
        /// </summary>
        public int Year { get; set; }
        /// <summary>
        /// 月
        /// </summary>
        public int Month { get; set; }
        /// <summary>
        /// 日
        /// </summary>
        public int Day { get; set; }
        /// <summary>
        /// 班次数据
        /// </summary>
        public string Value { get; set; }
    }
}
