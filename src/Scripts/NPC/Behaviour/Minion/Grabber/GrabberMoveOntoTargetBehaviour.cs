/*
 * Grabber minion behaviour that holds a private GrabberMinion field.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
    public class GrabberMoveOntoTargetBehaviour : MinionBehaviour
    {
        GrabberMinion _grabber;
    }
}
