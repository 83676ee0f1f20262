namespace One.MesGroup.Report
{
    /// <summary>
    /// 表示筛选条件的前端控件类型。
    /// </summary>
    public enum ConditionControl
    {
        /// <summary>
        /// 文本框
        /// </summary>
        Input,

        /// <summary>
        /// 多行文本框
        /// </summary>
        Textarea,

        /// <summary>
        /// 日期时间。
        /// </summary>
        DateTime,

        /// <summary>
        /// 下拉列表。
        /// </summary>
        Select
    }
}
