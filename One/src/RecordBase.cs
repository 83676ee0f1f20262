using Apewer.Source;
using System;

namespace One
{
    /// <summary>带有主键、标记、创建时间和更新时间的数据模型；创建时间和更新时间为文本。</summary>
    [Serializable]
    public abstract class RecordBase : OneRecord, IRecordMoment
    {
        /// <summary>此记录的创建时间。</summary>
        [Column("_created", ColumnType.VarChar, 191)]
        public string Created { get; set; }

        /// <summary>此记录的更新时间。</summary>
        [Column("_updated", ColumnType.VarChar, 191)]
        public string Updated { get; set; }
    }
}
