/*
 * Maps a row of velvetor_delivery_plan_line: HeadKey holds a head's key as text, and LineIndex
 * orders the lines.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Velvetor
{

    [Table("velvetor_delivery_plan_line", "mes_group")]
    public class DeliveryPlanLine : RecordBase
    {
        [Column("head_key", ColumnType.NVarChar, 191)]
        public string HeadKey { get; set; }

        /// <summary>行在表体中的序号，从 0 开始。</summary>
        [Column("line_index", ColumnType.Integer)]
        public int LineIndex { get; set; }

        /// <summary>
        /// Lets a record stand in a condition: null is false.
        /// </summary>
        public static implicit operator bool(DeliveryPlanLine record) => record != null;
    }

}
