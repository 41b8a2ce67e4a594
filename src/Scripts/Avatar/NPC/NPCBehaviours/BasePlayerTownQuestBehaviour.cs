/*
 * Declares an abstract quest behaviour that derives from BaseQuestBehaviour and adds no members of
 * its own. Because it is abstract, it cannot be created directly and serves only as a base type.
 */
using UnityEngine;
using DraroZo;
using Assets.Scripts.Avatar;
using Assets.Scripts.UI;
using Assets.Scripts.Extensions;
using Assets.Scripts.APIs;
using Newtonsoft.Json;
using DR = DraroZo;
using DraroZo.AWS;
using Amazon.CognitoIdentity.Model;
using DraroZo.AWS.Models;
using Amazon.DynamoDBv2.DataModel;
using UnityEngine.SceneManagement;
using DraroZo.Notifications;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
    public abstract class BasePlayerTownQuestBehaviour : BaseQuestBehaviour
    {
    }
}
