/*
 * Maps a customer row to the biz_customer table, with mes_group given as the second argument,
 * through Apewer's Table and Column attributes, and derives from RecordBase.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    [Table("biz_customer", "mes_group")]
    public class Customer : RecordBase
    {
        /// <summary>
        /// Each column is NVarChar of length 191, and every column name matches its property name.
        /// </summary>
        [Column("Code", ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        [Column("Country", ColumnType.NVarChar, 191)]
        public string Country { get; set; }

        [Column("Name", ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column("oa_id", ColumnType.NVarChar, 191)]
        public string oa_id { get; set; }

        [Column("Region", ColumnType.NVarChar, 191)]
        public string Region { get; set; }

        [Column("Status", ColumnType.NVarChar, 191)]
        public string Status { get; set; }

        /// <summary>
        /// Lets a Customer be tested directly in a condition: null converts to false and any
        /// instance to true, whatever its field values.
        /// </summary>
        public static implicit operator bool(Customer record) => record != null;
    }

}
