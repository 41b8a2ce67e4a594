/*
 * NPC behaviour that adds no members to NPCBehaviour.
 */
namespace DraroZo.Avatar
{
    public class PatrolBehaviour : NPCBehaviour
    {
    }
}
