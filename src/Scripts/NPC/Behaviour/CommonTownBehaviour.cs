/*
 * Quest behaviour with no members beyond those of BaseQuestBehaviour.
 */
using System;

namespace DraroZo.Avatar
{
    [Serializable]
    public class CommonTownBehaviour : BaseQuestBehaviour
    {
    }
}
