namespace DraroZo.Avatar
{
    /// <summary>
    /// A copy of the server-side ServerSaleData class, for the client UI. It just contains the information
    /// the UI needs, nothing else. It also contains icon paths and such in a non-game sense to save runtime
    /// computation. 
    /// </summary>
    public struct SyncedSaleData
    {
        public int SaleId;
        
        public int SoldItemId;
        public int SoldItemAmount;
        public string SoldItemName;
        public string SoldItemIconPath;
        
        public int CurrencyItemId;
        public int CurrencyItemAmount;
        public string CurrencyItemIconPath;

        public int SalesRemaining;
        public int MaxAmountOfSales;
        
        public long RestockTimeRemainingTicks;
        public float RestockProgress;

        public bool SaleAvailable;
    }
}
