/*
 * Declares the role record for the account_role table: a caption, plus an implicit bool conversion
 * that is true for any non-null instance.
 */
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Account
{

    /// <summary>账号角色。</summary>
    [Table("account_role", "mes_group")]
    public class Role : RecordBase
    {

        /// <summary>角色名称。</summary>
        [Column("caption", ColumnType.NVarChar, 191)]
        public string Caption { get; set; }

        public static implicit operator bool(Role record) => record != null;

    }

}
