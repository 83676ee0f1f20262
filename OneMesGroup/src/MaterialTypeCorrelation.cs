/*
 * Maps rows of open_mat_type_correlation in mes_group, pairing an ERP code with a material type
 * code within one Profile. Any non-null record converts to true.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    [Table("open_mat_type_correlation", "mes_group")]
    public class MaterialTypeCorrelation : RecordBase
    {
        [Column("erp_code", ColumnType.NVarChar, 191)]
        public string ErpCode { get; set; }

        [Column("material_type_code", ColumnType.NVarChar, 191)]
        public string MaterialTypeCode { get; set; }

        [Column("Profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        public static implicit operator bool(MaterialTypeCorrelation record) => record != null;
    }

}
