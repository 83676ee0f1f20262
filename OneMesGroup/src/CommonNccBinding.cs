/*
 * Maps a row of commonnccbinding in mes_group that ties a business record, named by BizKey and
 * BizTable, to the values NccBill, NccHid, NccMessage and NccSuccess, plus a Remark. Stamp is
 * filled with the current time when the object is created, not when it is saved.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    [Table("commonnccbinding", "mes_group")]
    public class CommonNccBinding : RecordBase
    {
        [Column("biz_key", ColumnType.NVarChar, 191)]
        public string BizKey { get; set; }

        [Column("biz_table", ColumnType.NVarChar, 191)]
        public string BizTable { get; set; }

        [Column("NccBill", ColumnType.NVarChar, 191)]
        public string NccBill { get; set; }

        [Column("NccHid", ColumnType.NVarChar, 191)]
        public string NccHid { get; set; }

        [Column("NccMessage", ColumnType.NVarChar, 191)]
        public string NccMessage { get; set; }

        /// <summary>
        /// Held as text rather than as a number or boolean.
        /// </summary>
        [Column("ncc_success", ColumnType.NVarChar, 191)]
        public string NccSuccess { get; set; }

        [Column("Remark", ColumnType.NVarChar, 191)]
        public string Remark { get; set; }

        /// <summary>保存绑定的时间戳，GetNccBindingInfo 按它取最近的绑定。</summary>
        [Column("stamp", ColumnType.Long)]
        public long Stamp { get; set; } = DateTime.Now.Stamp();

        public static implicit operator bool(CommonNccBinding record) => record != null;
    }

}
