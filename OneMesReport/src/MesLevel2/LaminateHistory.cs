using Apewer.Source;
using System;

namespace One.MesLevel2
{
    /// <summary>
    /// 层压记录的历史：与 Laminate 的列相同，保留层压数据源的每一条记录。
    /// </summary>
    [Serializable]
    [Table("laminate_hist", "mes_level2_iface")]
    public class LaminateHistory : Laminate
    {
    }
}
