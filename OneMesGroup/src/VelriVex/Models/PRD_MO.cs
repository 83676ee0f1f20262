/*
 * Holds the production order form id, two small records (id with number, and id with name and
 * account), and a view request that looks up an order by its bill number.
 */
using System;

namespace One.MesGroup.VelriVex.Models
{
    public class PrdMo
    {
        public readonly string FormId = "PRD_MO";
    }
    [Serializable]
    public class NumberBase
    {
        public long Id { get; set; }
        public string Number { get; set; }
    }
    [Serializable]
    public class UserBase
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string UserAccount { get; set; }
    }
    #region 请求参数

    [Serializable]
    public class MoViewRequest
    {
        /// <summary>
        /// 生产订单单据编号
        /// </summary>
        public string Number { get; set; }
    }
    #endregion
}
