/*
 * Links a component's serial number to its work order and its final grade.
 */
namespace One.MesMain
{
    /// <summary>组件的状态（mes_main 的 assembly_status 表）。</summary>
    public class assembly_status
    {
        public string serial_nbr { get; set; }

        public string workorder { get; set; }

        public string final_grade { get; set; }
    }
}
