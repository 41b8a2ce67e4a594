/*
 * A player list entry that shows Status instead of the personal quote.
 */
namespace DraroZo.Avatar.UI
{
    public class PlayerRelationshipItem : PlayerInfoItem
    {
        protected override string GetPlayerStatusText(PlayerProfile player)
        {
            return player.Status;
        }
    }
}
