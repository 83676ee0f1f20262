/*
 * Holds one record of production, line id, work order and gear, all as plain settable strings.
 */
using One.Excel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace One.MesReport.Model
{
    public class IVTestModel
    {
        public string production { get; set; }
        public string lineId { get; set; }
        public string workorder { get; set; }
        public string gear { get; set; }

    }
}
