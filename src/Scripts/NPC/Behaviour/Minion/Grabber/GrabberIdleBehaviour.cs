/*
 * Minion behaviour that adds no members to MinionBehaviour.
 */
namespace DraroZo.Avatar
{
    public class GrabberIdleBehaviour : MinionBehaviour
    {

    }
}
