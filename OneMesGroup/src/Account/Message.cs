/*
 * Message model in _account_message that holds the receiving user's key, content of unbounded
 * length and a read stamp. The bool conversion is true for any non-null message.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    /// <summary>发给用户的消息。</summary>
    [Table("_account_message", "mes_group")]
    public class Message : RecordBase
    {
        [Column("_userkey", ColumnType.NVarChar, 191)]
        public string Userkey { get; set; }

        [Column("_content", ColumnType.NText)]
        public string Content { get; set; }

        /// <summary>已读的时间戳，0 表示未读。</summary>
        [Column("_read", ColumnType.Integer)]
        public long Read { get; set; }

        public static implicit operator bool(Message record) => record != null;
    }

}
