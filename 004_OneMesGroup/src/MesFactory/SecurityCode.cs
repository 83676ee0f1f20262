using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesFactory
{

    [Table("securitycode", "mes_group")]
    public class SecurityCode : RecordBase
    {
        [Column("create_user", ColumnType.NVarChar, 191)]
        public string create_user { get; set; }

        [Column("data_createtime_lucid", ColumnType.NVarChar, 191)]
        public string data_createtime_lucid { get; set; }

        [Column("final_grade", ColumnType.NVarChar, 191)]
        public string final_grade { get; set; }

        [Column("id", ColumnType.NVarChar, 191)]
        public string id { get; set; }

        [Column("nameplate_code", ColumnType.NVarChar, 191)]
        public string nameplate_code { get; set; }

        [Column("Profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        [Column("qr_code", ColumnType.NVarChar, 191)]
        public string qr_code { get; set; }

        [Column("security_code", ColumnType.NVarChar, 191)]
        public string security_code { get; set; }

        [Column("serial_nbr", ColumnType.NVarChar, 191)]
        public string serial_nbr { get; set; }

        [Column("wks_id", ColumnType.NVarChar, 191)]
        public string wks_id { get; set; }

        public static implicit operator bool(SecurityCode record) => record != null;
    }

}
