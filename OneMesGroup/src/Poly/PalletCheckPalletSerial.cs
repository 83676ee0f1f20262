/*
 * Maps rows of palletcheckpalletserial (mes_group) onto a record holding three text columns:
 * CheckNbr, PackPallet and Profile, each up to 191 characters. An implicit bool conversion serves
 * as a null test.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Poly
{

    [Table("palletcheckpalletserial", "mes_group")]
    public class PalletCheckPalletSerial : RecordBase
    {
        [Column("CheckNbr", ColumnType.NVarChar, 191)]
        public string CheckNbr { get; set; }

        [Column("PackPallet", ColumnType.NVarChar, 191)]
        public string PackPallet { get; set; }

        [Column("Profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        public static implicit operator bool(PalletCheckPalletSerial record) => record != null;
    }

}
