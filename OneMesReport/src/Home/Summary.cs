/*
 * Data holders for the home report: a text rate entry and a total-plus-hourly Rate summary.
 */
namespace One.MesReport.Home
{
    public class myRate
    {
        public string datetime { get; set; }
        public string rate { get; set; }
        public string workorder { get; set; }
    }


    public class Summary
    {
        public Rate Sum { get; set; }

        public Rate[] Hours { get; set; }
    }
}
