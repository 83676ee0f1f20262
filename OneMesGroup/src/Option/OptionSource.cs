/*
 * Maps one option onto option_source in mes_group. This is the table that
 * OptionService.GetGroupListByGroup reads by group_code, returning code and description ordered by
 * code.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Option
{

    [Table("option_source", "mes_group")]
    public class OptionSource : RecordBase
    {
        [Column("code", ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        [Column("description", ColumnType.NVarChar, 191)]
        public string Description { get; set; }

        /// <summary>
        /// Declared Long in the mapping but int in code; GetGroupListByGroup returns only rows
        /// where this column equals 1.
        /// </summary>
        [Column("enabled", ColumnType.Long)]
        public int Enabled { get; set; }

        [Column("group_code", ColumnType.NVarChar, 191)]
        public string GroupCode { get; set; }

        [Column("org_code", ColumnType.NVarChar, 191)]
        public string OrgCode { get; set; }

        [Column("pk_defdoc", ColumnType.NVarChar, 191)]
        public string PkDefdoc { get; set; }

        [Column("creator", ColumnType.NVarChar, 191)]
        public string Creator { get; set; }

        [Column("creator_id", ColumnType.NVarChar, 191)]
        public string CreatorId { get; set; }

        /// <summary>
        /// Lets a record be tested directly in a condition: true for any instance, false for null.
        /// </summary>
        public static implicit operator bool(OptionSource record) => record != null;
    }

}
