/*
 * Holds one enum entry as a name and value pair, both strings.
 */
namespace One.MesGroup.Peldanor.龙启
{

    /// <summary>ERP 枚举（lq_enum）。</summary>
    public class Enum
    {

        public string EName { get; set; }

        public string EValue { get; set; }

    }

}
