/*
 * Flat record for one component row of in/out report data: identifiers, packing and station dates,
 * grade fields, electrical test readings and per-material efficiency fields. Every property is a
 * string, so numbers and dates are carried as text with no parsing, unit or range check, and a
 * missing value is simply null.
 */
using System.Data.OleDb;

namespace Warehouse.WebApi.Model
{
    public class InReportModel
    {

        //出入库数据
        public string palletnbr { get; set; }
        public string serial_nbr { get; set; }
        public string SecurityCode { get; set; }
        /// <summary>
        /// pallet_nbr is a separate property from palletnbr above, and nothing here keeps the two
        /// equal.
        /// </summary>
        public string pallet_nbr { get; set; }

        public string pack_seq { get; set; }
        public string workorder { get; set; }

        /// <summary>
        /// Dates stay text, so sorting or range comparisons on them depend entirely on the format
        /// the source supplies.
        /// </summary>
        public string pack_date { get; set; }
        public string wks_visit_date { get; set; }


        public string wks_id { get; set; }
        public string power_grade { get; set; }
        public string current_grade { get; set; }
        public string exterior_grade { get; set; }
        public string el_grade { get; set; }
        public string final_grade { get; set; }

        /// <summary>
        /// The test readings are strings too. Any arithmetic on them needs a parse first, and this
        /// class accepts an empty or non-numeric value.
        /// </summary>
        public string voc { get; set; }
        public string isc { get; set; }
        public string pmax { get; set; }
        public string vpm { get; set; }
        public string ipm { get; set; }
        public string ff { get; set; }
        public string rs { get; set; }
        public string rsh { get; set; }

        public string eff { get; set; }
        public string env_temp { get; set; }
        public string cell_part_nbr { get; set; }


        public string pallet_status { get; set; }
        public string sale_order { get; set; }
        public string inboundDate { get; set; }
        public string batter_chip_power { get; set; }
        public string batter_chip_color { get; set; }
        public string batter_chip_grade { get; set; }
        public string batter_chip_type { get; set; }
        public string batter_chip_efficiency { get; set; }
        public string cell_efficiency { get; set; }
        public string zhuhan_efficiency { get; set; }
        public string huiliu_efficiency { get; set; }
        public string hulianefficiency { get; set; }
        public string gaotou_efficiency { get; set; }
        public string baimo_efficiency { get; set; }
        public string beiban_efficiency { get; set; }
        public string boli_efficiency { get; set; }
        public string jiexianhe_efficiency { get; set; }

        public string long_efficiency { get; set; }
        public string short_efficiency { get; set; }
        public string outboundDate { get; set; }
        public string wks_desc { get; set; }
        public string sun_ref { get; set; }

    }

   
  
}
