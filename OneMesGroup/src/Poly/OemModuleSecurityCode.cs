/*
 * Maps rows of oemmodulesecuritycode (mes_group) onto a record with two text columns, factoryCode
 * and factoryName, each up to 191 characters. It adds a bool conversion that is true for any
 * non-null instance.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("oemmodulesecuritycode", "mes_group")]
    public class OemModuleSecurityCode : RecordBase
    {
        [Column("factoryCode", ColumnType.NVarChar, 191)]
        public string factoryCode { get; set; }

        [Column("factoryName", ColumnType.NVarChar, 191)]
        public string factoryName { get; set; }

        public static implicit operator bool(OemModuleSecurityCode record) => record != null;
    }

}
