namespace DraroZo.Services.Shared.Identifiers
{
    /// <summary>
    /// The action of an inventory message (AvatarMessageCode.Inventory), both ways.
    /// </summary>
    public enum InventoryUpdateIdentifier
    {
        SINGLE_ITEM_AMOUNT = 0,
        MULTIPLE_ITEM_AMOUNTS = 1,
        ENTIRE_INVENTORY = 2
    }
}
