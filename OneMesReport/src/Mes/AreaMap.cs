/*
 * Plain data holders: an Area has a code, a description and its Lines, each naming its area.
 */
namespace One.MesReport.Mes
{
    public sealed class Area
    {
        public string Code { get; set; }
        public string Desc { get; set; }
        public Line[] Lines { get; set; }
    }

    public sealed class Line
    {
        public string AreaCode { get; set; }
        public string Id { get; set; }
        public string Desc { get; set; }
    }
}
