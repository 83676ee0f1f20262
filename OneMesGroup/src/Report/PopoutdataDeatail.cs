/*
 * Row shape for both popout queries: one serial number with its sale order, work order, process
 * description and final grade.
 */
using One.MesGroup.Server;
using Apewer;

namespace One.MesGroup.Report
{
    public class PopoutdataDeatail
    {

        public string sale_order { get; set; }

        public string workorder { get; set; }
        public string serial_nbr { get; set; }
        public string descriptions { get; set; }

        public string final_grade { get; set; }
    }

}
