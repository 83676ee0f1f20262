using Apewer;
using Apewer.Source;

namespace One.MesGroup.Poly
{

    /// <summary>
    /// 厂区：聚合标记、别名，以及各个数据库在数据源表中的键。
    /// </summary>
    [Caption("厂区")]
    [Table("_poly_fectory", "mes_group")]
    public class Factory : RecordBase
    {

        /// <summary>聚合标记。</summary>
        [Column("_profile", ColumnType.NVarChar191, 191)]
        public string Profile { get; set; }

        /// <summary>厂区别名。</summary>
        [Column("_alias", ColumnType.NVarChar191, 191)]
        public string Alias { get; set; }

        /// <summary>厂区编码。</summary>
        [Column("_code", ColumnType.NVarChar191, 191)]
        public string Code { get; set; }

        /// <summary>描述。</summary>
        [Column("_desc", ColumnType.NVarChar191, 191)]
        public string Desc { get; set; }

        /// <summary>是否启用盘库权限。</summary>
        [Column("_stockaudit", ColumnType.Integer, 0)]
        public int StockAudit { get; set; }

        /// <summary>启用状态（0：禁用；1-9：OA 审批权限；大于等于 10：系统操作权限）。</summary>
        [Column("_enabled", ColumnType.Integer, 0)]
        public long Enabled { get; set; }

        /// <summary>上级厂区的键。</summary>
        [Column("_parent", ColumnType.NVarChar191, 191)]
        public string ParentKey { get; set; }

        /// <summary>创建者（用户键）。</summary>
        [Column("_creator", ColumnType.NVarChar191, 191)]
        public string Creator { get; set; }

        /// <summary>MES 数据库（数据源键）。</summary>
        [Column("_mesdb", ColumnType.NVarChar191, 191)]
        public string MesDB { get; set; }

        /// <summary>MES 订阅数据库（数据源键）。</summary>
        [Column("_subdb", ColumnType.NVarChar191, 191)]
        public string SubDB { get; set; }

        /// <summary>聚合数据库（数据源键）。</summary>
        [Column("_polydb", ColumnType.NVarChar191, 191)]
        public string PolyDB { get; set; }

        /// <summary>成品仓库数据库（数据源键）。</summary>
        [Column("_whdb", ColumnType.NVarChar191, 191)]
        public string WhDB { get; set; }

        /// <summary>原材料仓库数据库（数据源键）。</summary>
        [Column("_rmdb", ColumnType.NVarChar191, 191)]
        public string RmDB { get; set; }

        /// <summary>报表数据库（数据源键）。</summary>
        [Column("_reportdb", ColumnType.NVarChar191, 191)]
        public string ReportDB { get; set; }

        /// <summary>报表接口地址。</summary>
        [Column("_report_api", ColumnType.NVarChar191, 191)]
        public string ReportApi { get; set; }

        /// <summary>OA 编码。</summary>
        [Column("oa_code", ColumnType.NVarChar191, 191)]
        public string oa_code { get; set; }

        /// <summary>OA 公司编码。</summary>
        [Column("oa_companycode", ColumnType.NVarChar191, 191)]
        public string oa_companycode { get; set; }

        /// <summary>OA 标识。</summary>
        [Column("oa_id", ColumnType.NVarChar191, 191)]
        public string oa_id { get; set; }

        /// <summary>厂区名称。</summary>
        [Column("_name", ColumnType.NVarChar191, 191)]
        public string Name { get; set; }

        /// <summary>厂区作为供应商时的供应商编码（跨厂区调拨、入库时使用）。</summary>
        [Column("supplier_code", ColumnType.NVarChar191, 191)]
        public string supplier_code { get; set; }

        /// <summary>是否已同步（由同步工具表合并，不存储）。</summary>
        public bool IsSync { get; set; }

        /// <summary>最后同步时间（由同步工具表合并，不存储）。</summary>
        public string SyncTime { get; set; }

        /// <summary>同步工具版本（由同步工具表合并，不存储）。</summary>
        public string Version { get; set; }

    }

}
