/*
 * Maps a record to database columns for an app key, a stamp, a lucid value, an expiry and an IP
 * address, declaring each column as NVarChar of length 191.
 */
using Apewer;
using Apewer.Source;

namespace One.MesGroup.Open
{
    public sealed class Token : RecordBase
    {

        [Column("app_key", ColumnType.NVarChar, 191)]
        public string AppKey { get; set; }

        [Column("stamp", ColumnType.NVarChar, 191)]
        public long Stamp { get; set; }

        [Column("lucid", ColumnType.NVarChar, 191)]
        public string Lucid { get; set; }

        [Column("expires", ColumnType.NVarChar, 191)]
        public long Expires { get; set; }

        [Column("ip", ColumnType.NVarChar, 191)]
        public string IP { get; set; }

    }
}
