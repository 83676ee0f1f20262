/*
 * An [Obsolete] Dao subclass whose constructor passes Dao.MesLevel4() to the base. It exposes ten
 * virtual entity sets, from customers through Service_PrintLog. The attribute makes the compiler
 * warn at each use of the type.
 */
using System;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
using Warehouse.Models.mesLevel4;
using Apewer;
using One.MesReport;

namespace Warehouse
{
    [Obsolete]
    class mesLevel4Model : Dao
    {
        public mesLevel4Model() : base(Dao.MesLevel4())
        {
        }

        public virtual DbSet<customer> customers { get; set; }
        public virtual DbSet<df_part_type> df_part_type { get; set; }
        public virtual DbSet<master_bom> master_bom { get; set; }
        public virtual DbSet<master_bom_mfg> master_bom_mfg { get; set; }
        public virtual DbSet<master_part> master_part { get; set; }
        public virtual DbSet<master_part_supplier> master_part_supplier { get; set; }
        public virtual DbSet<master_product_family> master_product_family { get; set; }
        public virtual DbSet<master_supplier> master_supplier { get; set; }
        /// <summary>
        /// Property names match their type names except shelves, which holds shelve, and customers,
        /// which holds customer.
        /// </summary>
        public virtual DbSet<shelve> shelves { get; set; }
        public virtual DbSet<Service_PrintLog> Service_PrintLog { get; set; }
    }
}
