/*
 * A two-field shape that GetGroupListByGroup fills from option_source rows.
 */
namespace One.MesGroup.Option
{

    /// <summary>选项的编码与描述。</summary>
    public class OptionBaseResponse
    {
        public string Code { get; set; }

        public string Desc { get; set; }
    }

}
