/*
 * shift_type and active_flag are bytes, and the start and end times are strings rather than
 * TimeSpan values, so any comparison needs parsing first.
 */
namespace One.MesMain
{
    public class df_shift_type
    {
        public byte shift_type { get; set; }

        public string descriptions { get; set; }

        public byte active_flag { get; set; }

        /// <summary>开始时间，例如 08:00:00。</summary>
        public string shift_time { get; set; }

        /// <summary>结束时间。</summary>
        public string end_time { get; set; }

        /// <summary>结束时间在次日。</summary>
        public bool is_nextday { get; set; }
    }
}
