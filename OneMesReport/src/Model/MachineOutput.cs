namespace One.MesReport.Model
{
    /// <summary>
    /// 机台产量
    /// </summary>
    public class MachineOutput
    {
        /// <summary>
        /// 工作站
        /// </summary>
        public string wks_id { get; set; }

        /// <summary>
        /// 工作站描述
        /// </summary>
        public string wks_desc { get; set; }

        /// <summary>
        /// 产量
        /// </summary>
        public int num { get; set; }


    }
}
