using One.MesGroup.Poly;
using System;
namespace One.MesGroup.Account
{
    /// <summary>用于传递工厂信息的票据。</summary>
    [Serializable]
    public sealed class MesProof
    {
        /// <summary>工厂信息。</summary>
        public Factory Factory { get; set; }
        /// <summary>凭证。</summary>
        public Proof Proof { get; set; }
    }
}
