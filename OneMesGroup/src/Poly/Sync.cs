using Apewer;
using Apewer.Source;

namespace One.MesGroup.Poly
{

    /// <summary>
    /// 同步工具：厂区同步客户端的标识、令牌，以及各类数据最后同步到的位置。
    /// </summary>
    [Caption("同步工具")]
    [Table("_poly_sync", "mes_group")]
    public class Sync : RecordBase
    {

        /// <summary>厂区的键。</summary>
        [Column("_factory", ColumnType.NVarChar191, 191)]
        public string Factory { get; set; }

        /// <summary>令牌。</summary>
        [Column("_token", ColumnType.NVarChar191, 191)]
        public string Token { get; set; }

        /// <summary>结果表刷新时间。</summary>
        [Column("_stamp", ColumnType.Long, 0)]
        public long Stamp { get; set; }

        /// <summary>MES 订单的同步位置。</summary>
        [Column("_trace", ColumnType.NVarChar191, 191)]
        public string LastTrace { get; set; }

        /// <summary>MES 元件信息的同步位置。</summary>
        [Column("_comp", ColumnType.NVarChar191, 191)]
        public string LastComp { get; set; }

        /// <summary>不良信息的同步位置。</summary>
        [Column("_defect", ColumnType.NVarChar191, 191)]
        public string LastDefect { get; set; }

        /// <summary>外观色差信息的同步位置。</summary>
        [Column("_iv", ColumnType.NVarChar191, 191)]
        public string LastIv { get; set; }

        /// <summary>EL 信息的同步位置。</summary>
        [Column("_el", ColumnType.NVarChar191, 191)]
        public string LastEl { get; set; }

        /// <summary>PACK 信息的同步位置。</summary>
        [Column("_pack", ColumnType.NVarChar191, 191)]
        public string LastPack { get; set; }

        /// <summary>同步工具的数据版本号。</summary>
        [Column("_ver", ColumnType.NVarChar191, 191)]
        public string LastVersion { get; set; }

    }

}
