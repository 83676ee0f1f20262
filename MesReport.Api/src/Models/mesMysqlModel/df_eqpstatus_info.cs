/*
 * Maps js_mes.df_eqpstatus_info, status ids with a name and a back color.
 */
namespace Warehouse.Models.mesMysqlModel {
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_eqpstatus_info")]
    public class df_eqpstatus_info {

        /// <summary>
        /// None turns off database generation, so callers must supply each ID; an insert with a
        /// duplicate ID fails on the primary key.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ID { get; set; }

        [StringLength(45)]
        public string StatusName { get; set; }

        [StringLength(45)]
        public string BackColor { get; set; }
    }
}
