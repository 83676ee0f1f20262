namespace One.MesSync
{
    /// <summary>mes_level4_iface 的物料主数据。</summary>
    public class MasterPart : MesLevel4.master_part
    {
    }
}
