namespace One.MesGroup.Account
{
    /// <summary>网络请求的附近信息。</summary>
    public sealed class MfaRequest
    {
        /// <summary>附加信息。</summary>
        public string Info { get; set; }
        /// <summary>相关备注信息（如用户名）。</summary>
        public string Remark { get; set; }
        /// <summary>附加键。</summary>
        public string Key { get; set; }
        /// <summary>凭证。</summary>
        public string Token { get; set; }
    }
}
