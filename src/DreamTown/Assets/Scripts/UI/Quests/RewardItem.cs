/*
 * Shows one reward's item icon and a formatted amount. Setup returns false, without changing the
 * display, when the config is unavailable (logged) or the item id is unknown (silent).
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
  public class RewardItem : AvatarMonoBehaviour
  {
    [SerializeField]
    private Image _rewardIcon;

    [SerializeField]
    private TextMeshProUGUI _rewardAmountLabel;

    [SerializeField]
    private string _rewardAmountFormat = "{0}";

    public bool Setup(int itemId, int amount)
    {
      if (_config == null)
      {
        Debug.LogError("RewardItem -- Unable to Setup, no access to Config");
        return false;
      }

      var itemConfig = _config.GetItem(itemId);
      if (itemConfig == null)
      {
        return false;
      }

      UIUtils.SetSprite(_rewardIcon, itemConfig.IconPath);
      // The amount goes through _rewardAmountFormat, which by default prints the bare number.
      UIUtils.SetText(_rewardAmountLabel, string.Format(_rewardAmountFormat, amount));
      return true;
    }
  }
}
