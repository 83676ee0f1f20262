/*
 * Describes one shift: its type, description, active flag, start and end times, and whether it
 * ends on the next day, all as strings.
 */
using Apewer.Source;

namespace One.MesReport
{
    [Table(AllProperties = true)]
    public class ShiftDto
    {
        public string shift_type { get; set; }
        public string descriptions { get; set; }
        public string active_flag { get; set; }
        public string shift_time { get; set; }
        public string end_time { get; set; }
        public string is_nextday { get; set; }
    }
}
