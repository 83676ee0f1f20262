/*
 * Holds one time slot of a production summary. Start and End bound the slot, Ivs and Top3Ivs
 * collect the records that fall in it, and Yield and Top3Yield are computed from the counts of
 * those lists. TodayYield and TodayTop3Yield are plain settable totals that whoever builds the
 * period fills in.
 */
using System;
using System.Collections.Generic;

namespace Warehouse.Models.Dashboard.WorkshopPower
{
    [Serializable]
    public class PeriodModel
    {
        /// <summary>
        /// 时段开始时间
        /// </summary>
        internal DateTime Start;

        /// <summary>
        /// 时段结束时间
        /// </summary>
        internal DateTime End;

        /// <summary>
        /// 产量
        /// </summary>
        public long Yield
        {
            // Counts records instead of storing a number, so adding to Ivs raises Yield; a null
            // list yields 0.
            get
            {
                if (Ivs != null)
                    return Ivs.Count;
                return 0;
            }
        }

        /// <summary>
        /// 前3产量
        /// </summary>
        public long Top3Yield
        {
            get
            {
                if (Top3Ivs != null)
                    return Top3Ivs.Count;
                return 0;
            }
        }

        /// <summary>
        /// 当天产量
        /// </summary>
        public long TodayYield { get; set; }

        /// <summary>
        /// 当天前3产量
        /// </summary>
        public long TodayTop3Yield { get; set; }

        /// <summary>
        /// Internal, so only this assembly fills it; Yield reads its count.
        /// </summary>
        internal List<IvModel> Ivs = new List<IvModel>();

        internal List<IvModel> Top3Ivs = new List<IvModel>();
    }
}
