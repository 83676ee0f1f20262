/*
 * Wraps the object returned by LanguageJson() in eight translation helpers that take a message id
 * plus placeholder values. They come in pairs: First, Line, Br and KH pass null as the text
 * argument, while First2, Line2, Br2 and KH2 forward a caller-supplied Chinese string to the same
 * underlying method. Each helper makes a fresh LanguageJson() call and returns that call's string
 * unchanged.
 */
using Apewer.AspNetBridge;
using System.Linq;

namespace Warehouse.WebApi
{
    public partial class BaseController : ApiController
    {
        #region 多语言
        #region 本地多语言
        /// <summary>
        /// 直接将中文插入翻译表
        /// </summary>
        public string First(long id, params string[] variables)
        {
            // The text argument is null here, so callers who need to send the Chinese text use
            // First2.
            return LanguageJson().First(id, null, variables);
        }
        /// <summary>
        /// 替换占位符的方式
        /// </summary>
        public string Line(long id, params string[] variables)
        {
            return LanguageJson().Line(id, null, variables);
        }
        /// <summary>
        /// 自动补齐占位符替换方式
        /// </summary>
        public string Br(long id, params string[] variables)
        {
            return LanguageJson().Br(id, null, variables);
        }
        /// <summary>
        /// 无参数替换中文
        /// </summary>
        public string KH(long id, params string[] variables)
        {
            // When a caller gives no variables, C# passes an empty array, not null.
            return LanguageJson().KH(id, null, variables);
        }
        /// <summary>
        /// 直接将中文插入翻译表
        /// </summary>
        public string First2(long id, string chinese, params string[] variables)
        {
            // Calls the same target as First, with chinese forwarded where First passes null.
            return LanguageJson().First(id, chinese, variables);
        }
        /// <summary>
        /// 替换占位符的方式
        /// </summary>
        public string Line2(long id, string chinese, params string[] variables)
        {
            return LanguageJson().Line(id, chinese, variables);
        }
        /// <summary>
        /// 自动补齐占位符替换方式
        /// </summary>
        public string Br2(long id, string chinese, params string[] variables)
        {
            return LanguageJson().Br(id, chinese, variables);
        }
        /// <summary>
        /// 无参数替换中文
        /// </summary>
        public string KH2(long id, string chinese, params string[] variables)
        {
            // Both chinese and variables are forwarded as given.
            return LanguageJson().KH(id, chinese, variables);
        }
        #endregion
        #endregion
    }
}
