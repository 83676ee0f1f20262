namespace One.MesGroup.Open
{

    /// <summary>开放接口应用的认证方式。</summary>
    public static class AppExtensions
    {

        /// <summary>不认证。</summary>
        public const int METHOD_NONE = 0;

        /// <summary>固定令牌。</summary>
        public const int METHOD_TOKEN = 1;

        /// <summary>动态令牌。</summary>
        public const int METHOD_TOKEN_2 = 2;

        /// <summary>令牌与 SHA-256 签名。</summary>
        public const int METHOD_TOKEN_H256 = 3;

        /// <summary>RSA 挑战签名。</summary>
        public const int METHOD_RSA_H256 = 4;

        /// <summary>X25519 密钥交换。</summary>
        public const int METHOD_KEY_X25519_RAW_DEFLATE = 5;

    }

}
