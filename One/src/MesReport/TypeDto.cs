/*
 * Pairs a type description with a type number, both as strings.
 */
namespace One.MesReport
{
    public class TypeDto
    {
        public string TypeDesc { get; set; }
        public string TypeNum { get; set; }
    }
}
