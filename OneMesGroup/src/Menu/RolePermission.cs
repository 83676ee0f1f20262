/*
 * Maps one row of the role_permission table in mes_group, linking a role key to an id along with
 * creator and deleter keys; ToJson exposes only the record key, role key and id.
 */
using System;
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Menu
{
    [Table("role_permission", "mes_group")]
    public class RolePermission : RecordBase, IToJson
    {

        [Column("role_key", ColumnType.String, 191)]
        public string RoleKey { get; set; }

        [Column("id", ColumnType.String, 191)]
        public string ID{get;set;}

        [Column("creator_key", ColumnType.String, 191)]
        public string CreatorKey{get;set;}

        [Column("deleter_key", ColumnType.String, 191)]
        public string Deleter {get;set;}

        public Json ToJson()
        {
            Json value = new Json();
            value.SetProperty("key", Key);
            value.SetProperty("roleKey", RoleKey);
            value.SetProperty("id", ID);
            return value;
        }
    }
}
