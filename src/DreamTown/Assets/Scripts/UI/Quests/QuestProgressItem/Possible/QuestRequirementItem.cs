/*
 * Shows how many more of an item a quest still needs, or a complete marker once none are missing.
 * Customization quests count items through the level instance service, and all other categories
 * count the player's inventory.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
  public class QuestRequirementItem : AvatarMonoBehaviour
  {
    [SerializeField]
    private Image _itemIcon;
    
    [SerializeField]
    private Transform _itemAmountGroup;
    
    [SerializeField]
    private TextMeshProUGUI _itemAmountLabel;
    
    [SerializeField]
    private Image _requirementsCompleteGroup;

    /// <summary>
    /// Convenience overload that unpacks the tuple's Id and Value.
    /// </summary>
    public bool Setup(ItemTuple item, QuestCategoryIdentifier category)
    {
      return Setup(item.Id, item.Value, category);
    }
    
    public bool Setup(int itemId, int itemAmount, QuestCategoryIdentifier category)
    {
      // All three services must be present, even though each category uses only one of the two
      // counters.
      if (_config == null || _playerDataService == null || _levelInstanceService == null)
      {
        return false;
      }

      var requiredItemConfig = _config.GetItem(itemId);
      if (requiredItemConfig == null)
      {
        return false;
      }

      UIUtils.SetSprite(_itemIcon, requiredItemConfig.IconPath);

      // The difference is required minus owned. For example, needing 5 and holding 2 shows "3".
      // Holding 6 gives -1, which hides the amount and shows the complete group.
      var itemAmountDifference = 0;
      if (category == QuestCategoryIdentifier.CUSTOMIZATION)
      {
        itemAmountDifference = itemAmount - _levelInstanceService.GetItemCount(itemId, false);
      }
      else
      {
        itemAmountDifference = itemAmount - _playerDataService.GetItemCount(itemId);
      }

      if (itemAmountDifference > 0)
      {
        GameObjectUtils.SetGameObjectActive(_requirementsCompleteGroup, false);
        GameObjectUtils.SetGameObjectActive(_itemAmountGroup, true);
        UIUtils.SetText(_itemAmountLabel, itemAmountDifference.ToString());
      }
      else
      {
        GameObjectUtils.SetGameObjectActive(_requirementsCompleteGroup, true);
        GameObjectUtils.SetGameObjectActive(_itemAmountGroup, false);
      }

      return true;
    }
  }
}
