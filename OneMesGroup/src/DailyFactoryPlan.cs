/*
 * Maps rows of melteza_daily_factory_plan in mes_group: a planned quantity and unit for one date,
 * per Profile and ProfileKey, with an Alias.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup
{

    [Table("melteza_daily_factory_plan", "mes_group")]
    public class DailyFactoryPlan : RecordBase
    {
        [Column("Alias", ColumnType.NVarChar, 191)]
        public string Alias { get; set; }

        /// <summary>
        /// The date is kept as text, not as a DateTime.
        /// </summary>
        [Column("_date", ColumnType.NVarChar, 191)]
        public string Date { get; set; }

        /// <summary>
        /// A double held in a column declared as NVarChar.
        /// </summary>
        [Column("PlanQty", ColumnType.NVarChar, 191)]
        public double PlanQty { get; set; }

        [Column("Profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

        [Column("ProfileKey", ColumnType.NVarChar, 191)]
        public string ProfileKey { get; set; }

        [Column("Unit", ColumnType.NVarChar, 191)]
        public string Unit { get; set; }

        public static implicit operator bool(DailyFactoryPlan record) => record != null;
    }

}
