/*
 * Maps a pallets_check_temp row whose primary key is the pair of uuid and pallet_nbr, so the same
 * pallet may appear once per uuid.
 */
namespace Warehouse.Models.mesModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public partial class pallets_check_temp
    {
        /// <summary>
        /// Column(Order) sets the position of each member in the composite key; EF needs this order
        /// when a key has more than one column.
        /// </summary>
        [Key]
        [Column(Order=0)]
        [StringLength(50)]
        public string uuid { get; set; }
        [Key]
        [Column(Order=1)]
        [StringLength(30)]
        public string pallet_nbr { get; set; }
    }
}
