/*
 * Maps one row of mes_report email_contact: a mail address and a nickname, plus Created and
 * Updated stamps. GenerateStamp fills in a stamp from the local clock to meet IRecordStamp.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Net.Mail;

namespace One.MesReport
{
    /// <summary>
    /// Mail contact with address and nickname.
    /// </summary>
    [Table("email_contact", "mes_report")]
    public class EmailContact : OneRecord, IRecordStamp
    {
        [Column("_created", ColumnType.VARCHAR, 191)]
        public long Created { get; set; }

        [Column("_updated", ColumnType.VARCHAR, 191)]
        public long Updated { get; set; }

        public long GenerateStamp()
        {
            return DateTime.Now.Stamp();
        }







        [Column("address", ColumnType.VARCHAR, 191)]
        public string Address { get; set; }

        [Column("nick", ColumnType.VARCHAR, 191)]
        public string Nick { get; set; }

        /// <summary>
        /// Stamp and Lucid are columns separate from Created and Updated, and nothing here keeps
        /// them in step.
        /// </summary>
        [Column("stamp", ColumnType.VARCHAR, 191)]
        public long Stamp { get; set; }

        [Column("lucid", ColumnType.VARCHAR, 191)]
        public string Lucid { get; set; }
    }
}
