/*
 * Holds one result: area, line, power grade, cell code, an integer quantity and a rate kept as a
 * string.
 */
namespace One.MesReport
{
    public class IvRateResponse
    {
        public string area_code { get; set; }
        public string line_id { get; set; }
        public string power_grade { get; set; }
        public int qty { get; set; }
        public string rate { get; set; }
        public string cellcode { get; set; }
    }
}
