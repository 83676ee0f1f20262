using Apewer;
using Apewer.Source;
using System;

namespace One.Tables
{
    /// <summary>
    /// 多语言文本：编号 Id 的文本在语言 Code 下的译文。没有译文时使用代码中的中文。
    /// </summary>
    [Serializable]
    [Caption("多语言文本")]
    [Table("one_language")]
    public class LanguageString : Record
    {
        /// <summary>文本编号。</summary>
        [Column("_id", ColumnType.Long)]
        public long Id { get; set; }

        /// <summary>语言代码，例如 en、vi。</summary>
        [Column("_code", ColumnType.NVarChar, 191)]
        public string Code { get; set; }

        /// <summary>译文。</summary>
        [Column("_text", ColumnType.NText)]
        public string Text { get; set; }
    }
}
