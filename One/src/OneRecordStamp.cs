/*
 * Base for models whose creation and update times are long stamps in _created and _updated;
 * GenerateStamp produces one from local time.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One
{
    /// <summary>带有创建时间和更新时间的数据模型。</summary>
    [Serializable]
    public abstract class OneRecordStamp : OneRecord, IRecordStamp
    {
        /// <summary>此记录的创建时间。</summary>
        [Column("_created", ColumnType.Long)]
        public long Created { get; set; }

        /// <summary>此记录的更新时间。</summary>
        [Column("_updated", ColumnType.Long)]
        public long Updated { get; set; }

        public long GenerateStamp() => ClockUtility.Stamp(DateTime.Now);
    }
}
