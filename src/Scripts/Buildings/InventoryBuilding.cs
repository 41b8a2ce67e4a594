/*
 * Declares an empty component class with no fields or behaviour of its own.
 */
using DraroZo.Avatar.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    public class InventoryBuilding : MonoBehaviour { }
}
