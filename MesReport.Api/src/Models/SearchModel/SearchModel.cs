/*
 * Holds plain search filters: SearchModel takes single strings, while DefSearchModel2 takes arrays
 * for the defect and process choices.
 */
namespace Warehouse.Models.SearchModel
{
    public class SearchModel
    {
        public string ProductCode { get; set; }
        public string Machine { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }

    public class DefSearchModel2
    {
        public string startDate { get; set; }
        public string endDate { get; set; }
        /// <summary>
        /// These arrays may be null or empty, and nothing here tells the two apart.
        /// </summary>
        public string[] defectGroupId { get; set; }
        public string[] defectTypeId { get; set; }
        public string[] processCode { get; set; }
        public string areaCode { get; set; }
    }
}
