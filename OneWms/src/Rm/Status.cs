namespace One.Wms.Rm
{
    /// <summary>原料仓仓库、库位的状态：在用为 1（列表只列出在用的库位，删除的为 9）。</summary>
    public enum Status
    {
        Using = 1,
    }
}
