/*
 * Maps rows of tbl_cy_access_log, one per station pass, to objects whose lowercase property names
 * match the column names directly.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.Laminator
{
    /// <summary>
    /// 层压机的过站记录（tbl_cy_access_log 表，取自 cloud_iot）。
    /// </summary>
    [Serializable]
    [Table("tbl_cy_access_log")]
    public class tbl_cy_access_log
    {
        [Column(ColumnType.Long)]
        public long id { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string wks_id { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string serial_nbr { get; set; }

        /// <summary>
        /// Non-nullable DateTime, unlike the nullable times in LaminatorData, so an unset value is
        /// DateTime.MinValue.
        /// </summary>
        [Column]
        public DateTime log_date { get; set; }

        /// <summary>
        /// floor_id and pos_index are integers, and no range is checked here.
        /// </summary>
        [Column(ColumnType.Integer)]
        public int floor_id { get; set; }

        [Column(ColumnType.Integer)]
        public int pos_index { get; set; }

        [Column(ColumnType.NVarChar191)]
        public string batch_id { get; set; }
    }
}
