/*
 * Plain data holder carrying three text fields: serial_nbr, position and name.
 */
namespace One.MesReport
{
    public class BadDto
    {
        public string serial_nbr { get; set; }
        public string position { get; set; }
        public string name { get; set; }

    }
}
