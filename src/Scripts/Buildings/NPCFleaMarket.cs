using System;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;

using Object = UnityEngine.Object;


namespace DraroZo.Avatar
{
    /// <summary>
    /// Server-simulated Marketplace.
    /// </summary>
    public class NPCFleaMarket : FleaMarketBuilding
    {
    }
}
