namespace One.Wms
{
    /// <summary>The pallet statuses that the other stock-out uses: in stock (2) and on an other stock-out (5).</summary>
    public enum InventoryPalletStatus
    {
        InStore = PalletStatus.InStore,
        Stockout_ing = PalletStatus.StockingOut,
    }
}
