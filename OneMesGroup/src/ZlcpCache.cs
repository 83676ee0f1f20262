/*
 * Maps rows of melteza_zlcp_cache in store mes_group: a Mat key, its Response text and a long
 * Stamp.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    [Table("melteza_zlcp_cache", "mes_group")]
    public class ZlcpCache : RecordBase
    {
        [Column("Mat", ColumnType.NVarChar, 191)]
        public string Mat { get; set; }

        [Column("Response", ColumnType.NVarChar, 191)]
        public string Response { get; set; }

        [Column("Stamp", ColumnType.Long)]
        public long Stamp { get; set; }

        /// <summary>
        /// Lets a null lookup result be tested as false directly in an if.
        /// </summary>
        public static implicit operator bool(ZlcpCache record) => record != null;
    }

}
