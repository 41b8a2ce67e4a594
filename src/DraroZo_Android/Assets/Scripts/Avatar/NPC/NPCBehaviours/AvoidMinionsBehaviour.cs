/*
 * Declares a serializable behaviour that adds nothing to MoveToBehaviour and takes all of its
 * behaviour from that class.
 */
using UnityEngine;
using Pathfinding;
using System;
using Assets.Scripts.UI;
using DraroZo.AWS;
using Amazon.DynamoDBv2.DataModel;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    [Serializable]
    public class AvoidMinionsBehaviour : MoveToBehaviour
    {
    }
}
