/*
 * Declares a per-user name and value record for account_variable. Only the value uses NText, so it
 * is not held to the 191-character size of the other columns.
 */
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Account
{

    /// <summary>账号变量。</summary>
    [Table("account_variable", "mes_group")]
    public class Variable : RecordBase
    {

        [Column("user_key", ColumnType.NVarChar, 191)]
        public string UserKey { get; set; }

        [Column("name", ColumnType.NVarChar, 191)]
        public string Name { get; set; }

        [Column("value", ColumnType.NText)]
        public string Value { get; set; }

    }

}
