/*
 * Maps an arrival-notice header onto the noticeofarrival table in mes_group. Its detail list
 * carries no Column attribute, unlike the other three properties.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    [Table("noticeofarrival", "mes_group")]
    public class NoticeOfArrival : RecordBase
    {
        [Column("branch_id", ColumnType.NVarChar, 191)]
        public string branch_id { get; set; }

        /// <summary>到货通知单明细（随请求提交，另存于明细表）。</summary>
        public List<NoticeOfArrivalDetail> document_detail { get; set; }

        [Column("document_no", ColumnType.NVarChar, 191)]
        public string document_no { get; set; }

        [Column("isOEM", ColumnType.NVarChar, 191)]
        public string isOEM { get; set; }

        /// <summary>
        /// Lets a record be tested directly in a condition: true for any instance, false for null.
        /// </summary>
        public static implicit operator bool(NoticeOfArrival record) => record != null;
    }

}
