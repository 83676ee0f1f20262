using System;

namespace One.MesReport
{
    /// <summary>
    /// 车间代码和描述，按列名从 df_areas 填充。
    /// </summary>
    [Serializable]
    public class areaInfo
    {
        public string area_code { get; set; }

        public string descriptions { get; set; }
    }
}
