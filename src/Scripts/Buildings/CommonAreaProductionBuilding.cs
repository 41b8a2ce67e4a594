/*
 * A Unity component with no members; it can be attached but does nothing.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using ClientScene = UnityEngine.Networking.ClientScene;

namespace DraroZo.Avatar
{
    public class CommonAreaProductionBuilding : MonoBehaviour { }
}
