namespace DraroZo.Avatar.UI
{
    /// <summary>
    /// Identifies the dialog's layout to show.
    /// </summary>
    public enum BuildingPopupIdentifier
    {
        NONE = 0,
        INFO = 1,
        OPEN_STORE = 2,
        MISSING_MATERIALS = 3,
        UPGRADE_PRODUCTION = 4,
        UPGRADE_CAN_MINE = 5,
        UPGRADE_CAN_INVENTORY = 6,
        REPAIR = 7,
        MISSING_ANIMALS = 8,
        UPGRADE_QUEST_GIVER = 9
    }
}
