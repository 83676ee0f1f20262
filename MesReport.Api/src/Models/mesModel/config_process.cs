/*
 * Lists the process codes of a process group, each with an optional index. A code appears at most
 * once per group because group and code form the key.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_process
    {
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short process_group_id { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(20)]
        public string process_code { get; set; }

        public byte? process_idx { get; set; }
    }
}
