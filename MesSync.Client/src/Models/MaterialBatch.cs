/*
 * A plain data holder for one received batch; every value, including the apikey key, is a string,
 * and there is no logic.
 */
namespace One.MesSync
{
    /// <summary>集团接口收到的物料批次：物料、母批、子批和工单，apikey 为接口记录的主键。</summary>
    public class MaterialBatch
    {
        public string apikey { get; set; }
        public string profile { get; set; }
        public string materialcode { get; set; }
        public string batchnum { get; set; }
        public string subbatchnum { get; set; }
        public string workorder { get; set; }
    }
}
