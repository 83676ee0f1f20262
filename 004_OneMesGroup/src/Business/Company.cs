using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    [Table("biz_company", "mes_group")]
    public class Company : RecordBase
    {
        [Column("Address", ColumnType.NVarChar, 191)]
        public string Address { get; set; }

        [Column("Code", ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        [Column("Contact", ColumnType.NVarChar, 191)]
        public string Contact { get; set; }

        [Column("CreatorId", ColumnType.NVarChar, 191)]
        public string CreatorId { get; set; }

        [Column("CreatorName", ColumnType.NVarChar, 191)]
        public string CreatorName { get; set; }

        [Column("Debt", ColumnType.NVarChar, 191)]
        public double Debt { get; set; }

        [Column("First", ColumnType.NVarChar, 191)]
        public string First { get; set; }

        [Column("FirstOrDefault", ColumnType.NVarChar, 191)]
        public string FirstOrDefault { get; set; }

        [Column("Name", ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column("OAId", ColumnType.NVarChar, 191)]
        public string OAId { get; set; }

        [Column("Telephone", ColumnType.NVarChar, 191)]
        public string Telephone { get; set; }

        public static implicit operator bool(Company record) => record != null;
    }

}
