using Apewer.Source;

namespace One
{
    public sealed class OneDaos
    {
        /// <summary>获取 mes_report 的通用 DAO 实例。</summary>
        public static OneAccessor MesReport()
        {
            // Each call returns a new accessor bound to the store key.
            return new OneAccessor("mes_report");
        }

        /// <summary>获取 mes_main 的通用 DAO 实例。</summary>
        public static OneAccessor MesMain()
        {
            return new OneAccessor("mes_main");
        }
    }
}
