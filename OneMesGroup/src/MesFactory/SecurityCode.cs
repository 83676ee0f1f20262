/*
 * Maps a securitycode row twice: One.MesFactory.SecurityCode binds to the table tagged
 * mes_factory, and One.MesGroup.Poly.SecurityCode derives from it with no members of its own, so
 * it carries exactly the same columns and differs only in its Table attribute, which names
 * mes_group. A column added to the first class therefore appears in both mappings.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>组件防伪码：组件的流传码、平台码和铭牌码，id 为其在 MES 日志中的序号。</summary>
    [Serializable]
    [Table("securitycode", "mes_factory")]
    public class SecurityCode : FactoryRecord
    {

        [Column("id", ColumnType.Long)]
        public long id { get; set; }

        [Column("serial_nbr", ColumnType.NVarChar, 191)]
        public string serial_nbr { get; set; }

        [Column("security_code", ColumnType.NVarChar, 191)]
        public string security_code { get; set; }

        [Column("qr_code", ColumnType.NVarChar, 191)]
        public string qr_code { get; set; }

        [Column("nameplate_code", ColumnType.NVarChar, 191)]
        public string nameplate_code { get; set; }

        [Column("wks_id", ColumnType.NVarChar, 191)]
        public string wks_id { get; set; }

        [Column("final_grade", ColumnType.NVarChar, 191)]
        public string final_grade { get; set; }

        [Column("create_user", ColumnType.NVarChar, 191)]
        public string create_user { get; set; }

        [Column("data_createtime_lucid", ColumnType.NVarChar, 191)]
        public string data_createtime_lucid { get; set; }

    }

}

namespace One.MesGroup.Poly
{

    /// <summary>组件防伪码：由同步工具从各厂区的聚合库上传到集团库，字段同聚合库的防伪码。</summary>
    [Serializable]
    [Table("securitycode", "mes_group")]
    public class SecurityCode : MesFactory.SecurityCode
    {
    }

}
