/*
 * Empty Unity component: no fields, methods or callbacks are defined here.
 */
using DraroZo.Avatar.Networking;
using UnityEngine;

namespace DraroZo.Avatar
{
    public class CustomizationBuilding : MonoBehaviour { }
}
