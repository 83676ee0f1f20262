/*
 * Maps rows of the materialdeliverysheetdetail table (mes_group) onto a record that adds only the
 * pk_org text column to RecordBase, plus an implicit bool null test.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("materialdeliverysheetdetail", "mes_group")]
    public class MaterialDeliverySheetDetail : RecordBase
    {
        [Column("pk_org", ColumnType.NVarChar, 191)]
        public string pk_org { get; set; }

        public static implicit operator bool(MaterialDeliverySheetDetail record) => record != null;
    }

}
