/*
 * Holds one request line with a line flag, a decimal issue quantity and a warehouse (Wh).
 */
namespace One.MesGroup.Velvetor.Models.CreatRecedeIssueDocSV
{
    public class LineData
    {
        public string FlagLine { set; get; }
        public decimal IssueQty { set; get; }
        public string Wh { set; get; }
    }
}
