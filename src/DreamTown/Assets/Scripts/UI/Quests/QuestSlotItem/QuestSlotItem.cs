/*
 * Renders one quest giver slot as three mutually exclusive groups: an available quest with its
 * requirements, rewards and buttons, a cooldown timer, and a brief quest-complete panel.
 * UpdateData clears the button listeners and then fills either the available group or the cooldown
 * group from the synced slot. Requirement rows are pooled and reused across updates, and any
 * inventory change to a required item refreshes them. The _showingQuestComplete flag is shared
 * between UpdateData and the completion routine, so updates arriving during the completion panel
 * keep the other two groups hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using DraroZo.Services.Shared;

namespace DraroZo.Avatar.UI
{
  public class QuestSlotItem : AvatarMonoBehaviour
  {
    [Header("Slot Available")]
    [SerializeField]
    private GameObject _slotAvailableGroup;
    
    [SerializeField]
    private QuestRequirementItem _questRequirementItemPrefab;
    
    [SerializeField]
    private Transform _questRequirementItemParent;
    
    [SerializeField]
    private TextMeshProUGUI _goldRewardLabel;
    
    [SerializeField]
    private TextMeshProUGUI _experienceAmountLabel;
    
    [SerializeField]
    private string _experienceAmountFormat = "{0}XP";

    [SerializeField]
    private Button _discardQuestButton;
    
    [SerializeField]
    private Button _completeQuestButton;
    
    [SerializeField]
    private Button _showQuestInfoButton;

    [Header("Slot on Cooldown")]
    [SerializeField]
    private GameObject _slotOnCooldownGroup;
    
    [SerializeField]
    private TextMeshProUGUI _cooldownTimerLabel;
    
    [SerializeField]
    private Slider _cooldownProgressBar;

    [Header("Quest Complete")]
    [SerializeField]
    private GameObject _questCompleteGroup;

    /// <summary>
    /// Seconds the quest-complete panel stays up before the slot returns to its available or
    /// cooldown group.
    /// </summary>
    [SerializeField]
    private float _questCompleteVisibleTime = 2.5f;
    
    private static readonly LanroraLogger _logger = new LanroraLogger(typeof(LanroraLogger));

    private Quest _currentQuest;

    /// <summary>
    /// Pool of requirement rows, created lazily. It only grows. Rows beyond the current quest's
    /// requirement count are deactivated, not destroyed.
    /// </summary>
    private List<QuestRequirementItem> _cachedQuestRequirementItems;

    /// <summary>
    /// Last availability from the slot. The completion routine reads it when it ends, so it
    /// reflects any UpdateData that ran during the wait.
    /// </summary>
    private bool _slotAvailable;
    private bool _showingQuestComplete;

    private void Awake()
    {
      // The handler is attached to a static event, so the matching removal in OnDestroy keeps
      // destroyed slots from receiving calls.
      PlayerDataService.InventoryChanged += OnInventoryChanged;
    }

    private void OnDisable()
    {
      // Deactivating the object stops the completion routine before it clears the flag, so the
      // flag is reset here to avoid a slot that stays blank after reactivation.
      _showingQuestComplete = false;
    }

    private void OnDestroy()
    {
      PlayerDataService.InventoryChanged -= OnInventoryChanged;
    }

    public bool Setup(QuestGiverBuilding.SyncedQuestSlot slot, 
                     Action completeQuestCallback, 
                     Action discardQuestCallback, 
                     Action showQuestInfoCallback)
    {
      // Syncs the complete panel with the flag before the data refresh.
      GameObjectUtils.SetGameObjectActive(_questCompleteGroup, _showingQuestComplete);

      return UpdateData(slot, completeQuestCallback, discardQuestCallback, showQuestInfoCallback);
    }

    public bool UpdateData(QuestGiverBuilding.SyncedQuestSlot slot, 
                           Action completeQuestCallback, 
                           Action discardQuestCallback, 
                           Action showQuestInfoCallback)
    {
      // Unsubscribe from any existing action bindings
      UIUtils.RemoveAllActions(_discardQuestButton);
      UIUtils.RemoveAllActions(_completeQuestButton);
      UIUtils.RemoveAllActions(_showQuestInfoButton);

      // The listeners are already removed at this point, so an early false leaves all three
      // buttons inert.
      if (_playerDataService == null)
        return false;

      _slotAvailable = slot.QuestAvailable;
      // While the completion panel shows, both groups stay hidden. The availability is still
      // recorded for the routine to restore.
      GameObjectUtils.SetGameObjectActive(_slotAvailableGroup, !_showingQuestComplete && _slotAvailable);
      GameObjectUtils.SetGameObjectActive(_slotOnCooldownGroup, !_showingQuestComplete && !_slotAvailable);

      if (_slotAvailable)
      {
        // A slot in the available state returns the result of populating that group. A null quest
        // or null requirement list yields false, with the buttons left unbound.
        return UpdateQuestAvailableGroup((Quest)slot.Quest, completeQuestCallback, discardQuestCallback, showQuestInfoCallback);
      }

      // The cooldown arrives as raw ticks, at 10,000,000 per second. For example, 300,000,000
      // ticks becomes a 30 second TimeSpan.
      UpdateQuestOnCooldownGroup(new TimeSpan(slot.CooldownRemainingTicks), slot.CooldownProgress);

      return true;
    }

    public void HandleQuestComplete()
    {
      // Starts the timed completion display. The display depends on this component staying active
      // for its whole duration.
      StartCoroutine(QuestCompleteRoutine());
    }

    private bool UpdateQuestAvailableGroup(Quest quest, 
                                           Action completeQuestCallback, 
                                           Action discardQuestCallback, 
                                           Action showQuestInfoCallback)
    {
      // Both the prefab and the parent are needed to create new requirement rows, so the whole
      // update is refused without them.
      if (_questRequirementItemPrefab == null ||
          _questRequirementItemParent == null)
      {
        _logger.Error("Missing required references");
        return false;
      }

      // If the quest is null or the required items is null, then return
      if (quest == null || quest.RequiredItems == null)
        return false;

      // if the cached quest requirement list is null, then create a new list
      if (_cachedQuestRequirementItems == null)
        _cachedQuestRequirementItems = new List<QuestRequirementItem>();
      
      // Rebind the actions to buttons
      UIUtils.AddAction(_discardQuestButton, discardQuestCallback);
      UIUtils.AddAction(_completeQuestButton, completeQuestCallback);
      UIUtils.AddAction(_showQuestInfoButton, showQuestInfoCallback);
      
      // Update the current quest
      _currentQuest = quest;

      // Update the quest data
      UpdateQuestAvailableData(quest);

      // _currentQuest is set before the data refresh, which lets OnInventoryChanged rerun that
      // refresh for the same quest later.
      return true;
    }

    private void UpdateQuestOnCooldownGroup(TimeSpan cooldownRemaining, float cooldownProgress)
    {
      // Update the cooldown timer
      UIUtils.SetText(_cooldownTimerLabel, UIUtils.GetTimeStringFromTimeSpan(cooldownRemaining, true));

      // Update the cooldown progress bar
      UIUtils.SetFill(_cooldownProgressBar, cooldownProgress);
    }

    /// <summary>
    /// Fills the pooled requirement rows, the reward labels and the complete button's state from
    /// the quest.
    /// </summary>
    private void UpdateQuestAvailableData(Quest quest)
    {
      var cacheIndex = 0;

      // Update the required items cached items
      QuestRequirementItem requirementItem;
      var enoughItems = true;

      // cacheIndex only advances when a row's Setup succeeds. A failed row, including a newly
      // created one, is therefore reused for the next requirement instead of leaving a gap. For
      // example, with 3 requirements and 5 pooled rows, rows 0 to 2 are filled and rows 3 and 4
      // are hidden.
      for (var i = 0; i < quest.RequiredItems.Count; i++)
      {
        if (cacheIndex < _cachedQuestRequirementItems.Count)
        {
          requirementItem = _cachedQuestRequirementItems[cacheIndex];
        }
        else
        {
          requirementItem = Instantiate(_questRequirementItemPrefab);
          if (requirementItem != null)
          {
            GameObjectUtils.SetParent(requirementItem, _questRequirementItemParent, false);
            _cachedQuestRequirementItems.Add(requirementItem);
          }
        }

        // The check uses the player's inventory for every requirement. It still counts toward
        // enoughItems even if that requirement's row could not be set up.
        var inventoryCount = _playerDataService.GetItemCount(quest.RequiredItems[i].Id);
        var currentEnoughItems = inventoryCount >= quest.RequiredItems[i].Value;
        if (!currentEnoughItems)
          enoughItems = false;

        if (requirementItem != null)
        {
          if (requirementItem.Setup(quest.RequiredItems[i].Id, quest.RequiredItems[i].Value, currentEnoughItems))
          {
            GameObjectUtils.SetGameObjectActive(requirementItem, true);
            cacheIndex++;
          }
        }
      }

      // Close any other open requirement items in our cache that don't have data to go with them
      for (; cacheIndex < _cachedQuestRequirementItems.Count; cacheIndex++)
      {
        GameObjectUtils.SetGameObjectActive(_cachedQuestRequirementItems[cacheIndex], false);
      }

      // Update the gold reward label
      UIUtils.SetText(_goldRewardLabel, quest.GoldReward.ToString());
      // The reward values are written through ToString and the XP format, for example 50 becoming
      // "50XP" with the default format.
      UIUtils.SetText(_experienceAmountLabel, string.Format(_experienceAmountFormat, quest.ExpReward));

      // Enable complete quest button if we have enough of the required items
      UIUtils.SetInteractable(_completeQuestButton, enoughItems);
    }

    // Show completion group briefly before showing locked group
    private IEnumerator QuestCompleteRoutine()
    {
      // The flag is raised first, so any UpdateData during the wait keeps both groups hidden
      // instead of overlapping the panel.
      _showingQuestComplete = true;
      GameObjectUtils.SetGameObjectActive(_slotAvailableGroup, false);
      GameObjectUtils.SetGameObjectActive(_slotOnCooldownGroup, false);
      GameObjectUtils.SetGameObjectActive(_questCompleteGroup, true);

      yield return new WaitForSeconds(_questCompleteVisibleTime);
      
      GameObjectUtils.SetGameObjectActive(_questCompleteGroup, false);
      // The restored state comes from _slotAvailable at the end of the wait rather than at its
      // start.
      GameObjectUtils.SetGameObjectActive(_slotAvailableGroup, _slotAvailable);
      GameObjectUtils.SetGameObjectActive(_slotOnCooldownGroup, !_slotAvailable);
      _showingQuestComplete = false;
    }

    private void OnInventoryChanged(int itemId, int itemAmount)
    {
      // Only changes to an item the current quest requires trigger a refresh. Changes to unrelated
      // items are ignored.
      if (_currentQuest == null || _currentQuest.RequiredItems == null ||
          _currentQuest.RequiredItems.Count == 0 || !_currentQuest.RequiredItems.Any(item => item.Id == itemId))
        return;

      UpdateQuestAvailableData(_currentQuest);
    }
  }
}
