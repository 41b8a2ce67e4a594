using System;

namespace DraroZo.Avatar
{
    /// <summary>
    /// Data of a product that can be produced, synchronized with all clients.
    /// </summary>
    [Serializable]
    public struct SyncedProductData
    {
        public int ProductionId;
        public int RequiredLevel;
        public bool Unlocked;
        public float ProductionTime;
        public int ProducedItemId;
        public string ProducedItemName;
        public string ProducedItemIconPath;
        public int ProducedItemAmount;
        public int[] RequiredItemIds;
        public string[] RequiredItemIconPaths;
        public int[] RequiredItemAmounts;

        /// <summary>
        /// Creates a copy of the given product data
        /// </summary>
        /// <param name="data">The product data to copy</param>
        public SyncedProductData(SyncedProductData data)
        {
            this = data;
        }
    }
}
