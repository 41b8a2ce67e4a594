/*
 * A Unity component declaring nothing, so it contributes no runtime behaviour.
 */
using DraroZo.Avatar.Networking;
using UnityEngine;
using UnityEngine.UI;

using ClientScene = UnityEngine.Networking.ClientScene;

namespace DraroZo.Avatar
{
    public class DecorationBuilding : MonoBehaviour { }
}
