using Apewer;
using Apewer.Source;
using System;

namespace One.GalvevexSCADA.LorvoRio
{
    /// <summary>
    /// SCADA 的通用历史数据（Scada2_CommonHistoryData 表）：每次读数每个寄存器地址一行，只按表名查询。
    /// </summary>
    [Serializable]
    [Table("Scada2_CommonHistoryData")]
    public class Scada2_CommonHistoryData
    {
    }
}
