/*
 * Shows one required item's icon and amount, with a background that marks whether the player holds
 * enough. It keeps that background current by listening to inventory changes for the stored item
 * id.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;

namespace DraroZo.Avatar.UI
{
  public class QuestRequirementItem : AvatarMonoBehaviour
  {
    [SerializeField]
    private Image _itemIcon;

    [SerializeField]
    private TextMeshProUGUI _itemAmountLabel;

    [SerializeField]
    private string _itemAmountFormat = "{0}";

    [SerializeField]
    private GameObject _enoughItemsBackground;
    
    [SerializeField]
    private GameObject _notEnoughItemsBackground;

    /// <summary>
    /// Setup stores these two values before any config check, so inventory updates still
    /// re-evaluate the backgrounds even when Setup returns false.
    /// </summary>
    private int _currentRequiredItemId;
    private int _currentRequiredItemAmount;

    private void Awake()
    {
      // The handler is attached to a static event, so the matching removal in OnDestroy keeps
      // destroyed items from receiving calls.
      PlayerDataService.InventoryChanged += OnInventoryChanged;
    }

    private void OnDestroy()
    {
      PlayerDataService.InventoryChanged -= OnInventoryChanged;
    }

    /// <summary>
    /// Returns false when the config or the item is missing. In that case the icon, label and
    /// backgrounds keep whatever they showed before.
    /// </summary>
    public bool Setup(int requiredItemId, int requiredItemAmount, bool enoughItems)
    {
      _currentRequiredItemId = requiredItemId;
      _currentRequiredItemAmount = requiredItemAmount;

      if (_config == null)
      {
        return false;
      }

      var requiredItemConfig = _config.GetItem(requiredItemId);
      if (requiredItemConfig == null)
      {
        return false;
      }

      // Setup the UI
      UIUtils.SetSprite(_itemIcon, requiredItemConfig.IconPath);
      UIUtils.SetText(_itemAmountLabel, string.Format(_itemAmountFormat, requiredItemAmount));
      GameObjectUtils.SetGameObjectActive(_enoughItemsBackground, enoughItems);
      GameObjectUtils.SetGameObjectActive(_notEnoughItemsBackground, !enoughItems);

      return true;
    }

    private void OnInventoryChanged(int itemId, int itemAmount)
    {
      if (itemId == _currentRequiredItemId)
      {
        // Enough items check
        var enoughItems = itemAmount >= _currentRequiredItemAmount;
        GameObjectUtils.SetGameObjectActive(_enoughItemsBackground, enoughItems);
        GameObjectUtils.SetGameObjectActive(_notEnoughItemsBackground, !enoughItems);
      }
    }
  }
}
