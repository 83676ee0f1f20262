/*
 * Maps wh_attachment rows. Every property is an NVarChar(191) column, and an attachment refers to
 * its owning record only through the HeadType and HeadKey strings, with no typed link.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Row of wh_attachment: a file uploaded for a record (head type and key).</summary>
    [Table("wh_attachment", "wh")]
    public class WhAttachment : WhRecord
    {
        [Column(ColumnType.NVarChar, 191)]
        public string FileName { get; set; }

        /// <summary>
        /// Stored in head_key. Read it together with HeadType, because a key alone does not say
        /// which kind of record it names.
        /// </summary>
        [Column("head_key", ColumnType.NVarChar, 191)]
        public string HeadKey { get; set; }

        [Column("head_type", ColumnType.NVarChar, 191)]
        public string HeadType { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string UrlPath { get; set; }

        [Column(ColumnType.NVarChar, 191)]
        public string UserKey { get; set; }
    }
}
