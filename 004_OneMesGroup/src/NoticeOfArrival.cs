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

        [Column("document_detail", ColumnType.NVarChar, 191)]
        public string document_detail { get; set; }

        [Column("document_no", ColumnType.NVarChar, 191)]
        public string document_no { get; set; }

        public static implicit operator bool(NoticeOfArrival record) => record != null;
    }

}
