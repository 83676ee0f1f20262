/*
 * Maps one row of mes_report laminator_alarm. The row holds an alarm on a device, with its code,
 * name, message and the moment it was raised. A handled flag and the moment of handling sit beside
 * it. Created and Updated meet IRecordStamp through GenerateStamp, which reads the local clock.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.MesReport
{
    [Table("laminator_alarm", "mes_report")]
    public class LaminatorAlarm : OneRecord, IRecordStamp
    {
        public long GenerateStamp()
        {
            return DateTime.Now.Stamp();
        }



        [Column("_created", ColumnType.VARCHAR, 191)]
        public long Created { get; set; }

        [Column("_updated", ColumnType.VARCHAR, 191)]
        public long Updated { get; set; }

        /// <summary>
        /// Id is an int here, while the other report tables use long for their identifiers.
        /// </summary>
        [Column("_id", ColumnType.VARCHAR, 191)]
        public int Id { get; set; }

        [Column("_device", ColumnType.VARCHAR, 191)]
        public string Device { get; set; }

        [Column("_code", ColumnType.VARCHAR, 191)]
        public string Code { get; set; }

        [Column("_name", ColumnType.VARCHAR, 191)]
        public string Name { get; set; }

        [Column("_message", ColumnType.VARCHAR, 191)]
        public string Message { get; set; }

        [Column("_stamp", ColumnType.VARCHAR, 191)]
        public long Stamp { get; set; }

        [Column("_lucid", ColumnType.VARCHAR, 191)]
        public string Lucid { get; set; }

        /// <summary>
        /// Handled is an int, not a bool, and it is kept in a VARCHAR column like the rest.
        /// </summary>
        [Column("_handled", ColumnType.VARCHAR, 191)]
        public int Handled { get; set; }

        [Column("_handled_stamp", ColumnType.VARCHAR, 191)]
        public long HandledStamp { get; set; }

        [Column("_handled_lucid", ColumnType.VARCHAR, 191)]
        public string HandledLucid { get; set; }

        /// <summary>
        /// WksDesc is the only property here with no Column attribute.
        /// </summary>
        public string WksDesc { get; set; }
    }
}
