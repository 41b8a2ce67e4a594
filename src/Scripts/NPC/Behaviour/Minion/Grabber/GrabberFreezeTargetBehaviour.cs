/*
 * Grabber minion behaviour that holds only a private start flag.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
    public class GrabberFreezeTargetBehaviour : MinionBehaviour
    {
        bool _startHandled;
    }
}
