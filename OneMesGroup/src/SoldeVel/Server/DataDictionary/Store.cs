/*
 * Renders one store of the data dictionary as a Markdown section: a level-three heading followed
 * by each table's own Markdown block.
 */
using System.Linq;
using Apewer;
using System;
using System.Text;

namespace One.SoldeVel.Server.DataDictionary
{
    /// <summary>
    /// 数据存储。
    /// </summary>
    [Serializable]
    public sealed class Store
    {
        /// <summary>
        /// 获取或设置说明标题。
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// 获取或设置数据库名称。
        /// </summary>
        public string StoreName { get; set; }

        /// <summary>
        /// 获取或设置表格集合。
        /// </summary>
        public Table[] Tables { get; set; }

        /// <summary>
        /// 将当前存储转换为 Markdown 格式。
        /// </summary>
        /// <param name="foot">表示在 Markdown 中换行的占位符。</param>
        public string ToMarkdown(string foot = "\r\n")
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("### ");
            // Without a caption the heading is just the store name. With both set, for example
            // Caption "生产" and StoreName "mes", it becomes "### 生产（mes）" with full-width
            // parentheses.
            if (Caption.IsEmpty()) stringBuilder.Append(StoreName ?? (""));
            else
            {
                stringBuilder.Append(Caption);
                if (StoreName.NotEmpty())
                {
                    stringBuilder.Append("（");
                    stringBuilder.Append(StoreName ?? (""));
                    stringBuilder.Append("）");
                }
            }
            // A null Tables array and null entries are skipped, so the result may be the heading
            // alone. Each table is preceded by two foot strings, which leaves a blank line.
            if (Tables != null)
                foreach (var x in Tables)
                    if (x != null)
                    {
                        stringBuilder.Append(foot);
                        stringBuilder.Append(foot);
                        stringBuilder.Append(x.ToMarkdown(foot));
                    }
            return stringBuilder.ToString();
        }
    }
}
