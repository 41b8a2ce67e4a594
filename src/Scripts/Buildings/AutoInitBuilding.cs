/*
 * A Unity component with no members, so attaching it adds no behaviour.
 */
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using ClientScene = UnityEngine.Networking.ClientScene;

namespace DraroZo.Avatar
{
    public class AutoInitBuilding : MonoBehaviour { }
}
