using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Open
{

    [Table("_open_app", "mes_group")]
    public class App : RecordBase
    {
        [Column("Method", ColumnType.Long)]
        public int Method { get; set; }

        [Column("Name", ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column("Seconds", ColumnType.NVarChar, 191)]
        public string Seconds { get; set; }

        [Column("Secret", ColumnType.NVarChar, 191)]
        public string Secret { get; set; }

        [Column("Token", ColumnType.NVarChar, 191)]
        public string Token { get; set; }

        public static implicit operator bool(App record) => record != null;
    }

}
