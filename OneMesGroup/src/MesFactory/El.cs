/*
 * Maps EL test rows in mes_factory per module serial: process, wks, area and line, grade and time,
 * and the image's upload state and paths.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>EL 测试：MES 中一次 EL 测试，及其图像的上传状态（1：待上传，2：已上传，3：已忽略）和地址。</summary>
    [Serializable]
    [Table("el", "mes_factory")]
    public class El : FactoryRecord
    {

        [Column("aiid", ColumnType.Long)]
        public long aiid { get; set; }

        [Column("serial_nbr", ColumnType.NVarChar, 191)]
        public string serial_nbr { get; set; }

        /// <summary>
        /// The column name starts with an uppercase EL, unlike its neighbours; keep it exactly as
        /// the table has it.
        /// </summary>
        [Column("EL_process_code", ColumnType.NVarChar, 191)]
        public string EL_process_code { get; set; }

        [Column("el_wks_id", ColumnType.NVarChar, 191)]
        public string el_wks_id { get; set; }

        [Column("el_grade", ColumnType.NVarChar, 191)]
        public string el_grade { get; set; }

        [Column("el_stamp", ColumnType.Long)]
        public long el_stamp { get; set; }

        /// <summary>
        /// A nullable DateTime held in a text column.
        /// </summary>
        [Column("el_visit", ColumnType.NVarChar, 191)]
        public DateTime? el_visit { get; set; }

        /// <summary>
        /// Holds the numeric upload state 1, 2 or 3. el_imgstatus further down is a separate text
        /// column.
        /// </summary>
        [Column("el_img_status", ColumnType.Long)]
        public long el_img_status { get; set; }

        [Column("el_urlpath", ColumnType.NVarChar, 191)]
        public string el_urlpath { get; set; }

        [Column("el_process_desc", ColumnType.NVarChar, 191)]
        public string el_process_desc { get; set; }

        [Column("el_wks_desc", ColumnType.NVarChar, 191)]
        public string el_wks_desc { get; set; }

        [Column("el_area_desc", ColumnType.NVarChar, 191)]
        public string el_area_desc { get; set; }

        [Column("el_line_desc", ColumnType.NVarChar, 191)]
        public string el_line_desc { get; set; }

        [Column("el_imgstatus", ColumnType.NVarChar, 191)]
        public string el_imgstatus { get; set; }

        /// <summary>
        /// A second image path, kept apart from el_urlpath.
        /// </summary>
        [Column("el_ftppath", ColumnType.NVarChar, 191)]
        public string el_ftppath { get; set; }

    }

}
