namespace One.MesGroup.Report
{
    /// <summary>
    /// 表示并行运算的方式。
    /// </summary>
    public enum ParallelMode
    {
        /// <summary>
        /// 同步。
        /// </summary>
        Synchronous = 1,

        /// <summary>
        /// 异步。
        /// </summary>
        Task = 2
    }
}
