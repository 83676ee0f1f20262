/*
 * Describes a created-document reply: its number and numeric ID, plus an array of lines. Each line
 * carries a line number, a numeric line ID and a line-number string.
 */
namespace One.MesGroup.Velvetor.Models.CreateCompRptSrv
{
    public class ResponseDataLine
    {
        public string DocLineNo { set; get; }
        public long DocLineID { set; get; }
        public string DocLineNum { set; get; }
    }

    public class ResponseData
    {
        public string DocNo { set; get; }
        public long DocID { set; get; }
        public ResponseDataLine[] Lines { set; get; }
    }
}
