/*
 * Identifies the two cloud data kinds, configuration and game state, with values 0 and 1.
 */
using UnityEngine;

using DraroZo.Avatar;
using DraroZo.Avatar.Spawnable;
using DraroZo.Services.Client.Internal;
using DraroZo.Services.Rest.API.Model;
using DraroZo.Services.Shared;

namespace DraroZo.Services.Client.Core
{
    public enum CloudDataIdentifier    
    {
        CONFIG,
        GAMESTATE
    }
}
