using System;
using System.Collections.Generic;

namespace One.MesReport.Model
{
    public class PassTime
    {
        public DateTime wks_visit_date { get; set; }
    }
    public class PassWordNum
    {
        public string descriptions { get; set; }

        public string line_id { get; set; }

        public long num { get; set; }
    }
    /// <summary>
    /// Holds per-process counts keyed by process code. M15 and N30 match the stacking and
    /// lamination codes used in the in-process report.
    /// </summary>
    public class MadeInMode
    {
        public int M15 { get; set; }  //叠层放料数量
        public int N30 { get; set; }  //层压同步数量
        public int M45 { get; set; }  //起层数量
        public int N50 { get; set; }  //预压数量
        public int P100 { get; set; }  //封装
    }

    //时段产能集合(日夜班)
    public class PeriodCapacityDay
    {
        /// <summary>
        /// 白班
        /// </summary>
        public List<PeriodCapacity> listByDay { get; set; }

        /// <summary>
        /// 夜班
        /// </summary>
        public List<PeriodCapacity> listByNight { get; set; }

        /// <summary>
        /// 昨白班
        /// </summary>
        public List<PeriodCapacity> listByLastDay { get; set; }

        /// <summary>
        /// 昨夜班
        /// </summary>
        public List<PeriodCapacity> listByLastNight { get; set; }
        public List<PassWordNum> PassWordNum { get; set; }
    }

    public class PeriodCapacity
    {
        /// <summary>
        /// 时段
        /// </summary>
        public string time { get; set; }

        /// <summary>
        /// 标准产量
        /// </summary>
        public long standardYield { get; set; }

        /// <summary>
        /// 时段产量
        /// </summary>
        public long timeYield { get; set; }

        /// <summary>
        /// 剩余产量
        /// </summary>
        public long surplusYield { get
            {
                if (standardYield - timeYield >= 0)
                {
                    return standardYield - timeYield;
                }
                return 0;
            }   }

        /// <summary>
        /// 累计产量
        /// </summary>
        public long cumYield { get; set; }

        /// <summary>
        /// 是否当前时间段
        /// </summary>
        public bool currentPeriod { get; set; }
    }

    public class DayPeriodCapacity
    {
        /// <summary>
        /// 时段
        /// </summary>
        public string time { get; set; }

        /// <summary>
        /// 时段产量
        /// </summary>
        public long timeYield { get; set; }

    }

    public class SuperRate
    {
        /// <summary>
        /// 时段
        /// </summary>
        public string time { get; set; }

        /// <summary>
        /// 时段产量
        /// </summary>
        public string timeYield { get; set; }
    }
}
