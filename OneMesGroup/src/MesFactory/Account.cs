/*
 * Maps rows of account in mes_factory. Through FactoryRecord, each row also names the factory
 * Profile it came from. Besides login and display names and the password, it keeps the area,
 * process and wks_id the user is tied to.
 */
using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>MES 账号：MES 中的用户名、密码、启用状态和岗位。</summary>
    [Serializable]
    [Table("account", "mes_factory")]
    public class Account : FactoryRecord
    {

        [Column("stamp", ColumnType.Long)]
        public long Stamp { get; set; }

        [Column("username", ColumnType.NVarChar, 191)]
        public string UserName { get; set; }

        [Column("nickname", ColumnType.NVarChar, 191)]
        public string NickName { get; set; }

        [Column("password", ColumnType.NVarChar, 191)]
        public string Password { get; set; }

        /// <summary>
        /// A number, not a bool.
        /// </summary>
        [Column("enabled", ColumnType.Long)]
        public long Enabled { get; set; }

        [Column("area_code", ColumnType.NVarChar, 191)]
        public string AreaCode { get; set; }

        [Column("process_code", ColumnType.NVarChar, 191)]
        public string ProcessCode { get; set; }

        [Column("wks_id", ColumnType.NVarChar, 191)]
        public string WksId { get; set; }

    }

}
