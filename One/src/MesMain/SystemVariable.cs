namespace One.MesMain
{
    /// <summary>MES 的系统配置参数（mes_main 的 system_variables 表）。</summary>
    public class SystemVariable
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
