/*
 * An empty Unity component; attaching it to an object changes nothing.
 */
using System;
using DraroZo.Avatar.Networking;
using UnityEngine;
using Random = System.Random;

namespace DraroZo.Avatar
{
    public class BerryBushBuilding : MonoBehaviour { }
}
