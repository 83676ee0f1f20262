/*
 * Declares a proof record for the _account_proof table and computes from its expiry whether the
 * proof has lapsed.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    [Table("_account_proof", "mes_group")]
    public class Proof : RecordBase
    {
        [Column("_expires", ColumnType.Long)]
        public long Expires { get; set; }

        [Column("_name", ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column("_profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        [Column("_type", ColumnType.Long)]
        public long Type { get; set; }

        [Column("_user", ColumnType.NVarChar, 191)]
        public string User { get; set; }

        [Column("_value", ColumnType.NVarChar, 191)]
        public string Value { get; set; }

        /// <summary>已过期（Expires 为 0 时不过期）。</summary>
        public bool Expired => Expires > 0 && Expires < System.DateTime.Now.Stamp();

        public static implicit operator bool(Proof record) => record != null;
    }

}
