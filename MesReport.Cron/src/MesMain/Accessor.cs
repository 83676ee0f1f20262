namespace One.MesMain
{
    /// <summary>
    /// mes_main 的访问器。
    /// </summary>
    public class Accessor : OneAccessor
    {
        public Accessor() : base("mes_main") { }
    }
}
