/*
 * Maps a transfer-sheet line onto formtransfersheetdetail in mes_group. Most values come in old
 * and new pairs with the same suffixes: Materialoid, cunitid, castunitid, nassistnum, nnum and
 * vchangerate. A line therefore holds both sides of each pair. Dates such as dbilldate and
 * realTime are held as text, so they need parsing before any time arithmetic.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("formtransfersheetdetail", "mes_group")]
    public class FormTransferSheetDetail : RecordBase
    {
        [Column("agency_supplier_code", ColumnType.NVarChar, 191)]
        public string agency_supplier_code { get; set; }

        [Column("cdptid", ColumnType.NVarChar, 191)]
        public string cdptid { get; set; }

        [Column("coutbsor", ColumnType.NVarChar, 191)]
        public string coutbsor { get; set; }

        [Column("cwarehouseid", ColumnType.NVarChar, 191)]
        public string cwarehouseid { get; set; }

        [Column("dbilldate", ColumnType.NVarChar, 191)]
        public string dbilldate { get; set; }

        /// <summary>
        /// The column is named key, a reserved word in some SQL dialects such as MySQL, so
        /// hand-written SQL may need to quote it.
        /// </summary>
        [Column("key", ColumnType.NVarChar, 191)]
        public string key { get; set; }

        [Column("nccReturnNO", ColumnType.NVarChar, 191)]
        public string nccReturnNO { get; set; }

        [Column("newcastunitid", ColumnType.NVarChar, 191)]
        public string newcastunitid { get; set; }

        [Column("newcunitid", ColumnType.NVarChar, 191)]
        public string newcunitid { get; set; }

        [Column("newMaterialoid", ColumnType.NVarChar, 191)]
        public string newMaterialoid { get; set; }

        /// <summary>
        /// A double stored in an NVarChar(191) column; oldnassistnum is declared the same way.
        /// </summary>
        [Column("newnassistnum", ColumnType.NVarChar, 191)]
        public double newnassistnum { get; set; }

        /// <summary>
        /// An int stored in a Long column, like oldnnum, so every value here fits the column.
        /// </summary>
        [Column("newnnum", ColumnType.Long)]
        public int newnnum { get; set; }

        [Column("newvchangerate", ColumnType.NVarChar, 191)]
        public string newvchangerate { get; set; }

        [Column("oldcastunitid", ColumnType.NVarChar, 191)]
        public string oldcastunitid { get; set; }

        [Column("oldcunitid", ColumnType.NVarChar, 191)]
        public string oldcunitid { get; set; }

        [Column("oldMaterialoid", ColumnType.NVarChar, 191)]
        public string oldMaterialoid { get; set; }

        [Column("oldnassistnum", ColumnType.NVarChar, 191)]
        public double oldnassistnum { get; set; }

        [Column("oldnnum", ColumnType.Long)]
        public int oldnnum { get; set; }

        [Column("oldvchangerate", ColumnType.NVarChar, 191)]
        public string oldvchangerate { get; set; }

        [Column("pk_org", ColumnType.NVarChar, 191)]
        public string pk_org { get; set; }

        [Column("realTime", ColumnType.NVarChar, 191)]
        public string realTime { get; set; }

        [Column("supplier_code", ColumnType.NVarChar, 191)]
        public string supplier_code { get; set; }

        /// <summary>
        /// Lets a record be tested directly in a condition: true for any instance, false for null.
        /// </summary>
        public static implicit operator bool(FormTransferSheetDetail record) => record != null;
    }

}
