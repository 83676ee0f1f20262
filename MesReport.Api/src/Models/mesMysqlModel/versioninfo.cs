/*
 * Records one applied version per row: a Version number, when it was applied, and a description.
 */
namespace Warehouse.Models.mesMysqlModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.versioninfo")]
    public class versioninfo
    {
        /// <summary>
        /// DatabaseGeneratedOption.None means the database does not generate Version, so the caller
        /// must set it.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Version { get; set; }

        public DateTime? AppliedOn { get; set; }

        [StringLength(1024)]
        public string Description { get; set; }
    }
}
