/*
 * Quest objective kinds, with NONE at zero and item gathering next.
 */
namespace DraroZo.Avatar
{
    public enum QuestObjectiveIdentifier : int
    {
        NONE,
        GATHER_ITEMS,
    }
}
