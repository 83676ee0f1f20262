/*
 * Maps one product row in mes_factory; its prd_code column has the same name as the prd_code
 * columns on Pallet and Serial, and Serial declares it 128 wide against 191 here.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>产品：MES 中配置的产品及其规格。</summary>
    [Serializable]
    [Table("product", "mes_factory")]
    public class Product : FactoryRecord
    {

        [Column("prd_code", ColumnType.NVarChar, 191)]
        public string prd_code { get; set; }

        [Column("prd_desc", ColumnType.NVarChar, 191)]
        public string prd_desc { get; set; }

        [Column("prd_family", ColumnType.NVarChar, 191)]
        public string prd_family { get; set; }

        [Column("prd_crys", ColumnType.NVarChar, 191)]
        public string prd_crys { get; set; }

        [Column("prd_busbar", ColumnType.NVarChar, 191)]
        public string prd_busbar { get; set; }

        /// <summary>
        /// prd_cells and prd_split are the only Long columns in this class; every other column,
        /// prd_weight included, is text.
        /// </summary>
        [Column("prd_cells", ColumnType.Long)]
        public long prd_cells { get; set; }

        [Column("prd_color", ColumnType.NVarChar, 191)]
        public string prd_color { get; set; }

        [Column("prd_spec", ColumnType.NVarChar, 191)]
        public string prd_spec { get; set; }

        [Column("prd_process", ColumnType.NVarChar, 191)]
        public string prd_process { get; set; }

        [Column("prd_weight", ColumnType.NVarChar, 191)]
        public string prd_weight { get; set; }

        [Column("prd_split", ColumnType.Long)]
        public long prd_split { get; set; }

    }

}
