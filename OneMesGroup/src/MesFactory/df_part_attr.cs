/*
 * Plain property bag in namespace One.MesLevel4 with no table or column attributes, unlike the
 * records beside it.
 */
namespace One.MesLevel4
{

    /// <summary>mes_level4_iface 中物料类型的属性字段。</summary>
    public class df_part_attr
    {
        public string part_type { get; set; }
        public string descriptions { get; set; }
        public string attr_code { get; set; }
        public string attr_name { get; set; }
        public int active_flag { get; set; }
    }

}
