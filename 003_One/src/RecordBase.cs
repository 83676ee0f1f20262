using System;

namespace One
{
    /// <summary>带有主键、标记、创建时间和更新时间的数据模型。</summary>
    [Serializable]
    public abstract class RecordBase : OneRecordStamp
    {
    }
}
