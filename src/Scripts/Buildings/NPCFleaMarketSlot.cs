namespace DraroZo.Avatar
{
    /// <summary>
    /// Slot for the <see cref="NPCFleaMarket"/>.
    /// </summary>
    public class NPCFleaMarketSlot : FleaMarketSaleSlot
    {
    }
}
