/*
 * Maps js_mes.df_banci: named entries with optional start and end times of day, plus SQL text for
 * each bound.
 */
namespace Warehouse.Models.mesMysqlModel {

    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.df_banci")]
    public class df_banci {

        /// <summary>
        /// There is no [Key] attribute here; Entity Framework convention makes the property named
        /// ID the key.
        /// </summary>
        public int ID { get; set; }

        [StringLength(45)]
        public string Name { get; set; }

        public TimeSpan? StartPointInTime { get; set; }

        public TimeSpan? EndPointInTime { get; set; }

        [StringLength(145)]
        public string StartTimeSql { get; set; }

        [StringLength(145)]
        public string EndTimeSql { get; set; }
    }
}
