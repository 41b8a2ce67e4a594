/*
 * Trade objective row that also writes a "decorate your town" description, reusing the item data
 * that the trade setup looked up.
 */
using System;
using TMPro;
using UnityEngine;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
  public class CustomizationQuestProgressItem : TradeQuestProgressItem
  {
    [SerializeField]
    private TextMeshProUGUI _descriptionLabel;
    
    [SerializeField]
    private string _descriptionTextFormat = "Decorate your Town with {0}x{1}";

    public override bool Setup(int objectiveId, int objectiveAmount, int progressionAmount, out bool progressComplete, Action<HintDataTuple> showHintsCallback)
    {
      // The description needs _itemData, which the base only sets on success. For example, an
      // objective amount of 3 produces "Decorate your Town with 3x" followed by the item name.
      if (!base.Setup(objectiveId, objectiveAmount, progressionAmount, out progressComplete, showHintsCallback))
      {
        return false;
      }

      UIUtils.SetText(_descriptionLabel, string.Format(_descriptionTextFormat, objectiveAmount, _itemData.Name));

      return true;
    }
  }
}
