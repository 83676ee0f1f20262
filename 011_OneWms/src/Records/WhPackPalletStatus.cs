namespace One.Wms
{
    /// <summary>The pallet status that delivery sets: shipped (9).</summary>
    public enum WhPackPalletStatus
    {
        已发货 = PalletStatus.Shipped,
    }
}
