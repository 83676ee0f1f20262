using System.Web;

/// <summary>
/// IV产能查询参数
/// </summary>
public class IVProductionModel
{
    /// <summary>
    /// 栈板号流
    /// </summary>
    public string SerialNbrList { get; set; }

    /// <summary>
    /// 料盒号
    /// </summary>
    public string PalletNbrList { get; set; }

    /// <summary>
    /// 开始时间
    /// </summary>
    public string BeginTime { get; set; }

    /// <summary>
    /// 结束时间
    /// </summary>

    public string ENdTime { get; set; }
}
