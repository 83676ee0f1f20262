using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>聚合库（各厂区的 PolyDB）中的记录：主键、标记、创建和更新时间，以及记录所属厂区的配置名称。</summary>
    [Serializable]
    public abstract class FactoryRecord : OneRecordStamp
    {

        /// <summary>厂区的配置名称。</summary>
        [Column("_profile", ColumnType.NVarChar, 191)]
        public string Profile { get; set; }

    }

}
