/*
 * Maps one valid_plant row: a plant_id key with a required description.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class valid_plant
    {
        [Key]
        [StringLength(20)]
        public string plant_id { get; set; }
        [Required]
        [StringLength(50)]
        public string plant_desc { get; set; }
    }
}
