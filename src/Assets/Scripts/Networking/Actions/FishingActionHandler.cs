/*
 * Passes local fishing events (a catch, an added lure, the end of fishing) from public wrappers to
 * UNet [Command] methods, which a client calls so that they run on the server. SetupAsLocalClient
 * stores this instance in the inherited _fishingActionHandler field.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
  public class FishingActionHandler : BaseActionHandler {
    /// <summary>
    /// The override has an empty body, so the base class Awake logic does not run here.
    /// </summary>
    protected override void Awake() { }

    protected override void SetupAsLocalClient()
    {
      _fishingActionHandler = this;
    }

    public void FishCaught(NetworkIdentity target, int spot)
    {
      Debug.LogFormat("TRYING TO SEND CATCH FOR SPOT #{0}", spot);
      CmdFishCaught(target, spot);
    }

    public void AddLure(NetworkIdentity target, NetworkIdentity sender)
    {
      CmdAddLure(target, sender);
    }

    public void EndFishing(NetworkIdentity target, bool fishCaught, FishingMinigameSpot spot, bool playerIsFishing, bool isNotFish)
    {
      // Sends only the spot's Id, not the spot object, and adds this handler's own network
      // identity as the sender.
      CmdEndFishing(target, fishCaught, spot.Id, playerIsFishing, isNotFish, _networkIdentity);
    }

    [Command]
    private void CmdFishCaught(NetworkIdentity target, int spot)
    {
    }

    [Command]
    private void CmdAddLure(NetworkIdentity target, NetworkIdentity sender)
    {
    }

    [Command]
    private void CmdEndFishing(NetworkIdentity target, bool fishCaught, int spot, bool playerIsFishing, bool isNotFish, NetworkIdentity sender)
    {
    }
  }
}
