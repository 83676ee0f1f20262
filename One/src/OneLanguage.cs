/*
 * Keeps translated texts in a static lookup from language code to text id to text. Load rebuilds
 * the lookup from the one_language table and installs it in one assignment. Each instance holds an
 * ordered list of codes parsed from an Accept-Language style value. First walks that list against
 * the lookup and falls back to the caller's Chinese text. Initialize creates the table, and Load
 * must run before First can return any translation.
 */
using Apewer;
using Apewer.Source;
using Apewer.Web;
using One.Tables;
using System;
using System.Collections.Generic;

namespace One
{
    /// <summary>
    /// 多语言：按语言代码的先后，取第一个有译文的语言；都没有时使用代码中的中文。
    /// </summary>
    public class OneLanguage
    {
        /// <summary>
        /// Stays null until the first Load, and First treats null as having no translations.
        /// </summary>
        static Dictionary<string, Dictionary<long, string>> _dict = null;

        /// <summary>已加载的所有文本。</summary>
        public static LanguageString[] Strings { get; private set; } = new LanguageString[0];

        /// <summary>在数据源中创建文本表。</summary>
        public static void Initialize(IDbClient source)
        {
            var error = source.Initialize(typeof(LanguageString));
            if (error.NotEmpty()) Logger.Write("OneLanguage", "Initialize", error);
        }

        /// <summary>从数据源加载文本；已加载且不强制时不再读取。</summary>
        public static void Load(IDbClient source, bool force = true)
        {
            if (_dict != null && !force) return;
            // Only rows with _flag = 1 are read, and a null query result counts as no rows.
            var strings = source.Query<LanguageString>("select * from one_language where _flag = 1") ?? new LanguageString[0];
            var dict = new Dictionary<string, Dictionary<long, string>>();
            foreach (var item in strings)
            {
                // Codes are trimmed and lower-cased the same way the constructor normalises
                // requested codes, so both sides compare equal.
                var code = (item.Code ?? "").Trim().ToLowerInvariant();
                if (code.IsEmpty() || item.Text.IsEmpty()) continue;
                if (!dict.ContainsKey(code)) dict.Add(code, new Dictionary<long, string>());
                // Assigning by index means a later row with the same code and id overwrites the
                // earlier one instead of throwing.
                dict[code][item.Id] = item.Text;
            }
            Strings = strings;
            // First reads this field once into a local, so a single call always works against one
            // fully built lookup.
            _dict = dict;
        }

        /// <summary>按请求的 Accept-Language 标头创建实例。</summary>
        public static OneLanguage GetInstance(ApiRequest request)
        {
            return new OneLanguage(request?.Headers?.GetValue("Accept-Language"));
        }

        string[] _codes;

        /// <summary>语言代码，以逗号分隔，靠前的优先，例如 en-US,en;q=0.9。</summary>
        public OneLanguage(string codes)
        {
            var list = new List<string>();
            foreach (var part in (codes ?? "").Split(','))
            {
                // Example: "en-US,en;q=0.9" yields en-us, then en from the dash. The second part's
                // en is skipped as a duplicate. Quality values are dropped, so order alone sets
                // priority.
                var code = part.Split(';')[0].Trim().ToLowerInvariant();
                if (code.Length < 1) continue;
                if (!list.Contains(code)) list.Add(code);
                var dash = code.IndexOf('-');
                if (dash > 0 && !list.Contains(code.Substring(0, dash))) list.Add(code.Substring(0, dash));
            }
            _codes = list.ToArray();
        }

        /// <summary>获取文本 id 在首个可用语言中的译文，没有时使用 zh；有参数时按 string.Format 填入。</summary>
        public string First(long id, string zh, params object[] args)
        {
            var text = zh;
            var dict = _dict;
            if (dict != null)
            {
                foreach (var code in _codes)
                {
                    if (dict.TryGetValue(code, out var texts) && texts.TryGetValue(id, out var found))
                    {
                        text = found;
                        break;
                    }
                }
            }
            // Formatting happens only when arguments are passed, so a text containing braces comes
            // back unchanged without args.
            if (args != null && args.Length > 0 && text != null) text = string.Format(text, args);
            return text;
        }
    }
}
