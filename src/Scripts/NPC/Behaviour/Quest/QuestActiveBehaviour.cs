/*
 * Quest behaviour with no members beyond those of BasePlayerTownQuestBehaviour.
 */
using UnityEngine.Networking;
using DraroZo.Avatar.UI;

namespace DraroZo.Avatar
{
    public class QuestActiveBehaviour : BasePlayerTownQuestBehaviour
    {
    }
}
