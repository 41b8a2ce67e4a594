/*
 * Gift item that reads its state through the level service's gift lookup and tracks whether it is
 * open. Interacting with a gift placed by another player shows its info in an open-gift panel.
 * UpdateGift, on the server, sets the open flag, state data and animator there and on clients by
 * ClientRpc. Once the gift is open, further interaction is refused, except for gifts from one
 * special sender name, which need own permission instead.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
  public class GiftItem : BaseItem
  {
    private bool _giftOpen;

    /// <summary>
    /// Null when the state data is not a gift state.
    /// </summary>
    private GiftStateData _giftStateData
    {
      get { return _itemStateData as GiftStateData; }
    }

    protected override void SetupAsServer()
    {
      base.SetupAsServer();

      _giftOpen = false;
    }

    protected override ItemStateData GetStateData()
    {
      if (_levelInstanceService != null)
      {
        Debug.LogFormat("GiftItem -- Getting State Data for Client with UID {0}", _uniqueId);
        return _levelInstanceService.GetGift(_uniqueId, false);
      }

      Debug.LogError("GiftItem -- Unable to Access LIS");
      return null;
    }

    protected override void HandleTargetHandleInteract(PermissionsType permissions)
    {
      base.HandleTargetHandleInteract(permissions);

      if (_playerDataService == null || _panelManager == null)
      {
        return;
      }

      //only open the gift if it does not come from our player
      if (_giftStateData.PlacerId.Equals(_playerDataService.LanroraTag))
      {
        return;
      }

      OpenGiftPanel openGiftPanel = _panelManager.ShowPanel(PanelViewIdentifier.OPEN_GIFT, false, false, true) as OpenGiftPanel;
      if (openGiftPanel != null)
      {
        openGiftPanel.ShowGiftInfo(_giftStateData, this);
      }
    }

    public void UpdateGift(bool isOpen)
    {
      if (!isServer)
      {
        Debug.LogError("GiftItem -- UpdateGift called on Client");
        return;
      }

      RpcUpdateGift(isOpen);
      HandleUpdateGift(isOpen);
    }

    [ClientRpc]
    private void RpcUpdateGift(bool isOpen)
    {
      HandleUpdateGift(isOpen);
    }

    private void HandleUpdateGift(bool isOpen)
    {
      if (_giftStateData != null)
      {
        _giftStateData.IsOpen = isOpen;
      }

      _giftOpen = isOpen;

      if (_animator != null)
      {
        _animator.SetBool("Open", isOpen);
      }
    }

    /// <summary>
    /// For the special sender only the OWN bit decides, even when the gift is already open; other
    /// gifts allow interaction only while closed.
    /// </summary>
    protected override bool InteractingAllowed(PermissionsType permissions)
    {
      //Clucker Giftbox
      if (_giftStateData != null && !string.IsNullOrEmpty(_giftStateData.SenderName) && _giftStateData.SenderName.Equals("Clucker"))
      {
        return (permissions & PermissionsType.OWN) == PermissionsType.OWN;
      }

      return !_giftOpen;
    }
  }
}
