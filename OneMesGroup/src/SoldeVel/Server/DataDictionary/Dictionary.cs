using Apewer;
using System;
using System.Linq;

namespace One.SoldeVel.Server.DataDictionary
{
    /// <summary>
    /// 数据字典。
    /// </summary>
    [Serializable]
    public sealed class Dictionary
    {
        /// <summary>
        /// 获取或设置区域模型集合。
        /// </summary>
        public Store[] Stores { get; set; }

        /// <summary>
        /// 将当前数据字典转换为 Markdown 格式。
        /// </summary>
        /// <param name="foot">表示在 Markdown 中换行的占位符。</param>
        /// <returns>数据字典的 Markdown 文本。</returns>
        public string ToMarkdown(string foot = "\r\n")
        {
            // Each store renders its own heading and tables, so stores appear in the order of the
            // Stores array.
            var items = Stores.Select(x => x.ToMarkdown(foot));
            // Stores are separated by a blank line, a horizontal rule, then another blank line,
            // all built from foot.
            return items.ToArray().Join(foot + foot + "---" + foot + foot);
        }
    }
}
