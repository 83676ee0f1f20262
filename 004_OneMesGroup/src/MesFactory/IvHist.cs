using Apewer.Source;
using System;

namespace One.MesFactory
{

    /// <summary>IV 测试的历史：字段同 IV 测试。</summary>
    [Serializable]
    [Table("iv_hist", "mes_factory")]
    public class IvHist : Iv
    {
    }

}
