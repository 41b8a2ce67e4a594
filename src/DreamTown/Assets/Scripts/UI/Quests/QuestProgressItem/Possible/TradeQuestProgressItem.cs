/*
 * Objective row for delivering an item. It looks up the item config by the objective id, shows its
 * icon, and binds the hint button to the item's name, description, icon and building hints.
 */
using System;
using TMPro;
using UnityEngine;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
  public class TradeQuestProgressItem : BaseQuestProgressItem
  {
    /// <summary>
    /// Protected so that subclasses can build text from the item found here. It stays null when the
    /// lookup fails.
    /// </summary>
    protected ItemConfigData _itemData;
    
    public override bool Setup(int objectiveId, int objectiveAmount, int progressionAmount, out bool progressComplete, Action<HintDataTuple> showHintsCallback)
    {
      base.Setup(objectiveId, objectiveAmount, progressionAmount, out progressComplete, showHintsCallback);

      // Old listeners are removed before any early return, so repeated setups never stack hint
      // callbacks, and a failed setup leaves the button with none.
      UIUtils.RemoveAllActions(_showHintButton);
      
      if (_config == null)
      {
        Debug.LogError("Unable to Setup TradeQuestProgressItem -- Missing access to Config and/or PDS");
        return false;
      }

      _itemData = _config.GetItem(objectiveId);
      if (_itemData == null)
      {
        Debug.LogError($"Unable to Setup TradeQuestProgressItem -- No Item data found for ID {objectiveId}");
        return false;
      }

      UIUtils.SetSprite(_questIcon, _itemData.IconPath);

      if (showHintsCallback != null)
      {
        var hintData = new HintDataTuple()
        {
          HintHeader = _itemData.Name,
          HintDescription = _itemData.Description,
          HintIconPath = _itemData.IconPath,
          HintItemIds = _itemData.BuildingHints
        };
        UIUtils.AddAction(_showHintButton, () => showHintsCallback(hintData));
      }
      return true;
    }
  }
}
