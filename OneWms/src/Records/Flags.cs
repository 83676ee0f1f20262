/*
 * Names the record flag values; only Normal is declared here.
 */
namespace One.Wms
{
    /// <summary>记录的标记（_flag）：正常的记录为 1。</summary>
    public enum Flags
    {
        Normal = 1,
    }
}
