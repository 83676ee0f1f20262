namespace One
{
    /// <summary>账号的常量。</summary>
    public static class OneAccount
    {
        /// <summary>凭据类型：登录账号和密码。</summary>
        public const int PROOF_TYPE_ACCESS = 1;

        /// <summary>凭据类型：MES 账号。</summary>
        public const int PROOF_TYPE_MESACCOUT = 3;

        /// <summary>记录标记：正常。</summary>
        public const int FLAG_NORMAL = 1;

        /// <summary>记录标记：已删除。</summary>
        public const int FLAG_DELETED = 2;
    }
}
