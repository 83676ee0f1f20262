/*
 * Holds one grade mapping row as six string properties and has no behaviour of its own.
 */
namespace One.MesMain
{
    /// <summary>MES 中客户的外观等级和 EL 等级对应的最终等级，mesgroup_key 为集团选项的主键。</summary>
    public class config_finalgrade
    {
        public string customer { get; set; }
        public string exterior_grade { get; set; }
        public string el_grade { get; set; }
        public string final_grade { get; set; }
        public string final_gradecode { get; set; }
        public string mesgroup_key { get; set; }
    }
}
