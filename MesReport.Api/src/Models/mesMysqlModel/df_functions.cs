/*
 * Maps js_mes.df_functions, one row per ID with a function name and menu name, plus an optional
 * ParentID, assembly, menu id, enabled and click flags, last update time and user id.
 */
namespace Warehouse.Models.mesMysqlModel {

    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_functions")]
    public class df_functions {

        public int ID { get; set; }

        [StringLength(45)]
        public string FunctionName { get; set; }

        [StringLength(45)]
        public string MenuName { get; set; }

        /// <summary>
        /// A plain nullable int with no navigation property or foreign key declared, so any parent
        /// row can be found only by querying on this value.
        /// </summary>
        public int? ParentID { get; set; }

        [StringLength(45)]
        public string Assembly { get; set; }

        public int? MenuShowID { get; set; }

        [StringLength(1)]
        public string Enabled { get; set; }

        [StringLength(45)]
        public string IsNeedClick { get; set; }

        public DateTime? LastUpdateTime { get; set; }

        [StringLength(25)]
        public string UserID { get; set; }
    }
}
