/*
 * Maps rows of mes_group.oa_subcompany, one OA sub-company per row, to a RecordBase subclass
 * through Apewer.Source attributes; every column, the flag and timestamp ones included, is an
 * NVarChar of 191.
 */
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Business
{

    /// <summary>OA 分部，由 OA分部数据同步 从 OA 人力资源接口写入。</summary>
    [Table("oa_subcompany", "mes_group")]
    public class SubCompany : RecordBase
    {
        [Column("id", ColumnType.NVarChar, 191)]
        public string id { get; set; }

        [Column("subcompanycode", ColumnType.NVarChar, 191)]
        public string subcompanycode { get; set; }

        [Column("subcompanydesc", ColumnType.NVarChar, 191)]
        public string subcompanydesc { get; set; }

        [Column("supsubcomid", ColumnType.NVarChar, 191)]
        public string supsubcomid { get; set; }

        /// <summary>
        /// canceled, created and modified stay strings, so any parsing into flags or times is left
        /// to the caller.
        /// </summary>
        [Column("canceled", ColumnType.NVarChar, 191)]
        public string canceled { get; set; }

        [Column("created", ColumnType.NVarChar, 191)]
        public string created { get; set; }

        [Column("modified", ColumnType.NVarChar, 191)]
        public string modified { get; set; }
    }

}
