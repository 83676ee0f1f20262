/*
 * Declares a ticket record for the _account_ticket table that stores a user, a proof reference and
 * an expiry, together with the client address, page, session and user agent.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Account
{

    [Table("_account_ticket", "mes_group")]
    public class Ticket : RecordBase
    {
        [Column("_client_ip", ColumnType.NVarChar, 191)]
        public string ClientIP { get; set; }

        [Column("_client_page", ColumnType.NVarChar, 191)]
        public string ClientPage { get; set; }

        [Column("_client_session", ColumnType.NVarChar, 191)]
        public string ClientSession { get; set; }

        [Column("_client_ua", ColumnType.NVarChar, 191)]
        public string ClientUA { get; set; }

        [Column("_expires", ColumnType.Long)]
        public long Expires { get; set; }

        /// <summary>
        /// Holds the proof as a string value, not as a Proof record.
        /// </summary>
        [Column("_proof", ColumnType.NVarChar, 191)]
        public string Proof { get; set; }

        [Column("_user", ColumnType.NVarChar, 191)]
        public string User { get; set; }

        public static implicit operator bool(Ticket record) => record != null;
    }

}
