/*
 * Assigns a process_group_id and status_flag to each product_code within an area_code, so a
 * product can have a different group per area.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    public class config_product_process
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(20)]
        public string product_code { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(10)]
        public string area_code { get; set; }

        public short process_group_id { get; set; }

        public byte status_flag { get; set; }
    }
}
