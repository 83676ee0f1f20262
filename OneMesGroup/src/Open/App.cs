/*
 * Maps an application allowed onto the open interface, with its credentials, onto _open_app in
 * mes_group. Method holds one of the AppExtensions constants, from 0 for none to 5.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Open
{

    /// <summary>接入开放接口的应用及其凭据。</summary>
    [Table("_open_app", "mes_group")]
    public class App : RecordBase
    {
        /// <summary>认证方式，见 <see cref="AppExtensions"/>。</summary>
        [Column("method", ColumnType.Integer)]
        public int Method { get; set; }

        [Column("name", ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        /// <summary>对接标识的有效期（秒）。</summary>
        [Column("seconds", ColumnType.Integer)]
        public long Seconds { get; set; }

        [Column("secret", ColumnType.NVarChar, 191)]
        public string Secret { get; set; }

        [Column("token", ColumnType.NVarChar, 191)]
        public string Token { get; set; }

        /// <summary>
        /// Lets a record be tested directly in a condition: true for any instance, false for null.
        /// </summary>
        public static implicit operator bool(App record) => record != null;
    }

}
