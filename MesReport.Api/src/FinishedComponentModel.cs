using System.Web;

/// <summary>
/// Finished component query parameters, kept as strings, with one date and no end time.
/// </summary>
public class FinishedComponentModel
{
    /// <summary>
    /// 工单
    /// </summary>
    public string WorkOrder { get; set; }

    /// <summary>
    /// 栈板号
    /// </summary>
    public string PalletNbr { get; set; }

    /// <summary>
    /// 查询日期
    /// </summary>
    public string BeginTime { get; set; }
}
