/*
 * Minion behaviour that adds no members to MinionBehaviour.
 */
namespace DraroZo.Avatar
{
    public class GrabberMoveNextToTargetBehaviour : MinionBehaviour
    {

    }
}
