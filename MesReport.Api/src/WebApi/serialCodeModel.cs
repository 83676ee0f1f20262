/*
 * Flat string-only model holding three serial numbers, a result, create_date, and three groups of
 * fields prefixed nameplate, energy and color; it has no logic.
 */
namespace Warehouse.WebApi
{
    public class serialCodeModel
    {
        #region Model
        public string serial_nbr { get; set; }

        public string second_serial_nbr { get; set; }

        public string third_serial_nbr { get; set; }

        public string result { get; set; }

        /// <summary>
        /// Each prefixed group repeats the same wks_id, result and messsage trio.
        /// </summary>
        public string nameplate_wks_id { get; set; }
        public string nameplate_result { get; set; }
        public string nameplate_messsage { get; set; }

        public string energy_wks_id { get; set; }
        public string energy_result { get; set; }
        public string energy_messsage { get; set; }

        public string color_wks_id { get; set; }
        public string color_result { get; set; }
        public string color_messsage { get; set; }
        /// <summary>
        /// Kept as a string, so no date format is enforced here.
        /// </summary>
        public string create_date { get; set; }
        #endregion Model
    }
}
