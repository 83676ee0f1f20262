namespace One.MesLevel2
{
    /// <summary>
    /// 层压记录（mes_level2_iface 中的 laminate 和 laminate_hist）。
    /// </summary>
    public interface ILaminate
    {
        string Key { get; set; }

        /// <summary>车间编号，即层压数据源的序号。</summary>
        int AreaNo { get; set; }

        string AreaCode { get; set; }

        /// <summary>组件序列号。</summary>
        string LotNumber { get; set; }
    }
}
