/*
 * Declares a work-order record for the biz_workorder table that holds area, entry, product,
 * profile and order codes, all stored as strings.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    [Table("biz_workorder", "mes_group")]
    public class Biz_WorkOrder : RecordBase
    {
        [Column("AreaCode", ColumnType.NVarChar, 191)]
        public string AreaCode { get; set; }

        [Column("EntryId", ColumnType.NVarChar, 191)]
        public string EntryId { get; set; }

        /// <summary>
        /// A mapped string column named Id, declared separately from the Key inherited from
        /// RecordBase, so the two can hold different values.
        /// </summary>
        [Column("Id", ColumnType.NVarChar, 191)]
        public string Id { get; set; }

        [Column("ProductCode", ColumnType.NVarChar, 191)]
        public string ProductCode { get; set; }

        [Column("Profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        [Column("wo_code", ColumnType.NVarChar, 191)]
        public string WoCode { get; set; }

        public static implicit operator bool(Biz_WorkOrder record) => record != null;
    }

}
