/*
 * Entity mapped to wh.tstoragelocation. It holds one named location inside the warehouse given by
 * stockid, an optional area number and the account responsible for it.
 */
namespace Warehouse.Models
{
    using System.Data.Entity;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("wh.tstoragelocation")]
    public class tstoragelocation
    {
        public int id { get; set; }

        [StringLength(45)]
        public string locationname { get; set; }

        public int stockid { get; set; }

        public int? SLArea { get; set; }

        //负责的登录账号
        [StringLength(45)]
        public string ChargerUserID { get; set; }
    }
}
