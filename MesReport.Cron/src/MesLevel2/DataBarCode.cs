/*
 * Maps data_barcode in mes_level2_iface to one row per barcode1 value, holding station and
 * equipment codes, up to five barcodes, a status and the read time as a stamp and lucid pair. The
 * class derives from OneRecord.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesLevel2
{
    /// <summary>
    /// 装框机扫码枪记录：每个条码（barcode1）一行，记录最后一次扫码，id 为源数据的 Id。
    /// </summary>
    [Serializable]
    [Table("data_barcode", "mes_level2_iface")]
    public class DataBarCode : OneRecord
    {
        [Column("id", ColumnType.Long)]
        public long Id { get; set; }

        [Column("equipmentcode", ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        /// <summary>
        /// The same wks_id column name also appears in tbl_cy_access_log.
        /// </summary>
        [Column("wks_id", ColumnType.NVarChar191)]
        public string WksId { get; set; }

        /// <summary>
        /// Barcode1 identifies the row; Barcode2 to Barcode5 are extra text slots that this class
        /// does not require to be filled.
        /// </summary>
        [Column("barcode1", ColumnType.NVarChar191)]
        public string Barcode1 { get; set; }

        [Column("barcode2", ColumnType.NVarChar191)]
        public string Barcode2 { get; set; }

        [Column("barcode3", ColumnType.NVarChar191)]
        public string Barcode3 { get; set; }

        [Column("barcode4", ColumnType.NVarChar191)]
        public string Barcode4 { get; set; }

        [Column("barcode5", ColumnType.NVarChar191)]
        public string Barcode5 { get; set; }

        /// <summary>
        /// Integer status, stored as a number as in ComposeHistory.
        /// </summary>
        [Column("status", ColumnType.Integer)]
        public int Status { get; set; }

        [Column("readtime_stamp", ColumnType.Long)]
        public long ReadTimeStamp { get; set; }

        [Column("readtime_lucid", ColumnType.NVarChar191)]
        public string ReadTimeLucid { get; set; }
    }
}
