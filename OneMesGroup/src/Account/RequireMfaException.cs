/*
 * Exception signalling that multi-factor authentication is required, carrying its key; an empty
 * key makes the constructor throw ArgumentNullException, so Key is never empty.
 */
namespace One.MesGroup.Account
{
    /// <summary>需要多重认证。</summary>
    [System.Serializable]
    public sealed class RequireMfaException : System.Exception
    {
        /// <summary>多重认证的索引。</summary>
        public string Key { get; private set; }
        /// <summary>初始化新的实例。</summary>
        /// <param name="key">多重认证索引。</param>
        public RequireMfaException(string key) : base("需要多重认证。")
        {
            if (key.IsEmpty()) throw new System.ArgumentNullException(nameof(key));
            Key = key;
        }
    }
}
