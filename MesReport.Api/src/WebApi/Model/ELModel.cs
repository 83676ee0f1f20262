/*
 * Four data classes with no validation attributes: GetELReportModel gathers query options as
 * strings and booleans, ELData holds one snake-case row, ELdownloaddogModel pairs a url and path
 * with a long size, and GetPictureInfo repeats three ELData columns plus a base64 string.
 */
using System.ComponentModel.DataAnnotations;

namespace Warehouse.WebApi.Model
{
    public class GetELReportModel
    {
        public string  elType { get; set; }

        public string elSource { get; set; }

        /// <summary>
        /// isList and the other booleans default to false when the request omits them.
        /// </summary>
        public bool isList { get; set; }

        /// <summary>
        /// inputSerials is a single string, not a list.
        /// </summary>
        public string inputSerials { get; set; }

        public string barcodeType { get; set; }

        public bool isDelegate { get; set; }

        public bool isIVMore { get; set; }

        public string startTime { get; set; }

        public string endTime { get; set; }
    }

    public class ELData 
    {
        public string serial_nbr { get; set; }

        public string wks_id { get; set; }

        public string wks_visit_date { get; set; }

        public string el_grade { get; set; }

        public string process_code { get; set; }

        public string el_path { get; set; }

        public string pallet_nbr { get; set; }

        public string container_nbr { get; set; }

    }

    public class ELdownloaddogModel
    {
        public string url { get; set; }

        public long size { get; set; }

        public string path { get; set; }
    }

    public class GetPictureInfo
    {
        public string wks_visit_date { get; set; }

        public string process_code { get; set; }

        public string el_path { get; set; }

        public string picBase64 { get; set; }

    }

}
