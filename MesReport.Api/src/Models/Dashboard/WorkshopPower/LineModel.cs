/*
 * Describes one production line within its area and carries the records and time-period buckets
 * gathered for it. ToJson writes the line and area fields plus Top3Power and Periods; the Ivs list
 * is not written out.
 */
using System.Collections.Generic;
using Apewer;
using Apewer.Source;

namespace Warehouse.Models.Dashboard.WorkshopPower
{
    [Table]
    [Independent]
    public class LineModel : Record, IToJson
    {
        [Column("line_id", ColumnType.String, 191)]
        public int LineId { get; set; }

        [Column("line_desc", ColumnType.String, 191)]
        public string LineDesc { get; set; }

        [Column("area_code", ColumnType.String, 191)]
        public int AreaCode { get; set; }

        [Column("area_desc", ColumnType.String, 191)]
        public string AreaDesc { get; set; }

        public List<IvModel> Ivs { get; set; } = new List<IvModel>();

        public List<PeriodModel> Periods { get; set; } = new List<PeriodModel>();

        public List<int> Top3Power { get; set; } = new List<int>();
        /// <summary>
        /// These key names are what consumers of the JSON read, e.g. top3power for Top3Power and
        /// periods for Periods.
        /// </summary>
        public Json ToJson()
        {
            var json = Json.NewObject();
            json.SetProperty("lineId",LineId);
            json.SetProperty("lineDesc",LineDesc);
            json.SetProperty("areaCode",AreaCode);
            json.SetProperty("areaDesc",AreaDesc);
            json.SetProperty("top3power",Json.From(Top3Power));
            json.SetProperty("periods",Json.From(Periods));
            return json;
        }
    }
}
