namespace One
{
    /// <summary>OneLanguage 的静态方法，可经 using static 直接调用。</summary>
    public static class OneLanguageExtensions
    {
        /// <summary>获取文本 id 的译文；没有语言实例时使用 zh。</summary>
        public static string First(OneLanguage lang, long id, string zh, params object[] args)
        {
            if (lang == null) lang = new OneLanguage(null);
            return lang.First(id, zh, args);
        }
    }
}
