/*
 * Maps compose_hist in mes_level2_iface to one row per reading, so the same VirtualId can recur
 * here, whereas Compose keeps one row per virtual ID. Each row carries device and equipment codes,
 * a string ID, the read time as a stamp and lucid pair, a status and several zr-named columns. The
 * class derives from OneRecord. Explicit column names map the Pascal-case properties onto
 * lowercase or snake_case columns.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesLevel2
{
    /// <summary>
    /// 排版机的组件虚拟码记录（历史），每次读数一行，id 为源数据的 Id。
    /// </summary>
    [Serializable]
    [Table("compose_hist", "mes_level2_iface")]
    public class ComposeHistory : OneRecord
    {
        [Column("id", ColumnType.Long)]
        public long Id { get; set; }

        [Column("device_code", ColumnType.NVarChar191)]
        public string DeviceCode { get; set; }

        [Column("equipment_code", ColumnType.NVarChar191)]
        public string EquipmentCode { get; set; }

        [Column("virtual_id", ColumnType.NVarChar191)]
        public string VirtualId { get; set; }

        [Column("string_id", ColumnType.NVarChar191)]
        public string StringId { get; set; }

        /// <summary>
        /// The read time is a long stamp with its lucid string beside it; nothing here keeps the
        /// two in step.
        /// </summary>
        [Column("readtime_stamp", ColumnType.Long)]
        public long ReadTimeStamp { get; set; }

        [Column("readtime_lucid", ColumnType.NVarChar191)]
        public string ReadTimeLucid { get; set; }

        [Column("status", ColumnType.Integer)]
        public int Status { get; set; }

        /// <summary>
        /// ZR1800 is the only zr column typed Integer; the other seven are NVarChar191 text.
        /// </summary>
        [Column("zr1800", ColumnType.Integer)]
        public int ZR1800 { get; set; }

        [Column("zr1801", ColumnType.NVarChar191)]
        public string ZR1801 { get; set; }

        [Column("zr1000", ColumnType.NVarChar191)]
        public string ZR1000 { get; set; }

        [Column("zr1020", ColumnType.NVarChar191)]
        public string ZR1020 { get; set; }

        [Column("zr1500", ColumnType.NVarChar191)]
        public string ZR1500 { get; set; }

        [Column("zr1520", ColumnType.NVarChar191)]
        public string ZR1520 { get; set; }

        [Column("zr1540", ColumnType.NVarChar191)]
        public string ZR1540 { get; set; }

        [Column("zr21000", ColumnType.NVarChar191)]
        public string ZR21000 { get; set; }

        /// <summary>
        /// UpdateUserId keeps a Pascal-case column name, unlike the other columns above it.
        /// </summary>
        [Column("UpdateUserId", ColumnType.NVarChar191)]
        public string UpdateUserId { get; set; }
    }
}
