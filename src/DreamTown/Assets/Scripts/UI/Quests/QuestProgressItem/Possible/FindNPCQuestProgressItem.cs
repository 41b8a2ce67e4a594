/*
 * Objective row for finding a character. It looks up the character and its avatar config by the
 * objective id, shows the name and the small avatar icon, and binds the hint button to those
 * details.
 */
using System;
using TMPro;

using UnityEngine;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
  public class FindNPCQuestProgressItem : BaseQuestProgressItem
  {
    [SerializeField]
    private TextMeshProUGUI _objectiveLabel;
    
    [SerializeField]
    private string _objectTextFormat = "Find {0}";
    
    public override bool Setup(int objectiveId, int objectiveAmount, int progressionAmount, out bool progressComplete, Action<HintDataTuple> showHintsCallback)
    {
      // The base result is ignored, but its progress label and bar are still applied before any of
      // the lookups below can fail.
      base.Setup(objectiveId, objectiveAmount, progressionAmount, out progressComplete, showHintsCallback);

      if (_config == null)
      {
        Debug.LogError("FindNPCQuestProgressItem -- Unable to setup item, no access to config");
        return false;
      }

      // Object Label Setup
      var characterData = _config.GetNPC((CharacterIdentifier)objectiveId);
      if (characterData == null)
      {
        Debug.LogError($"FindNPCQuestProgressItem -- Unable to setup item, no NPC data found with objective ID {objectiveId}");
        return false;
      }

      UIUtils.SetText(_objectiveLabel, string.Format(_objectTextFormat, characterData.Name));

      // Icon Setup
      var avatarConfigData = _config.GetAvatarForCharacter((CharacterIdentifier)objectiveId);
      if (avatarConfigData == null)
      {
        Debug.LogError($"FindNPCQuestProgressItem -- Unable to setup item, no NPC avatar data found with objective ID {objectiveId}");
        return false;
      }
      
      UIUtils.SetSprite(_questIcon, avatarConfigData.SmallAvatarIconPath);

      // Button Setup, Show Hints
      if (showHintsCallback != null)
      {
        // The hint data is built once here and captured by the button listener. Later clicks pass
        // these same values to the callback.
        var hintData = new HintDataTuple()
        {
          HintHeader = characterData.Name,
          HintDescription = characterData.Hint,
          HintIconPath = avatarConfigData.SmallAvatarIconPath
        };
        UIUtils.AddAction(_showHintButton, () => showHintsCallback(hintData));
      }

      return true;
    }
  }
}
