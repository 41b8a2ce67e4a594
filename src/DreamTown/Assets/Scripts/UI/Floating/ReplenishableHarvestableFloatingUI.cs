/*
 * Drives a floating UI over a replenishable harvestable. Each frame it picks a near or far layout
 * from the camera's height above the origin, and it swaps between a harvesting view (count label
 * and fill bar) and a replenishing view (timed progress bar) based on the harvestable's state.
 * SetupHarvestableInfo caches the collected item's config and sets the icons, then hands off to
 * HandleHarvestableState, which routes to the amount or regrow updater. A last-item-picked notice
 * replaces the progress group until the next amount update brings it back.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
  public class ReplenishableHarvestableFloatingUI : BaseFloatingUIItem
  {
    [Header("UI Groups")]
    [SerializeField]
    private RectTransform _itemProgressGroupParent;

    [SerializeField]
    private RectTransform _cameraNearItemProgressGroup;
    
    [SerializeField]
    private RectTransform _cameraFarItemProgressGroup;

    [SerializeField]
    private RectTransform _lastItemPickedGroup;

    /// <summary>
    /// Height of the camera above the origin past which the far layout shows; with the camera at y
    /// 12 and the origin at y 2, the difference of 10 beats a threshold of 8, so the far group is
    /// used.
    /// </summary>
    [SerializeField]
    private float _cameraFarGroupMinHeight;
    
    [Header("Collecting")]
    [SerializeField]
    private Image _harvestActiveProgressBar;
    
    [SerializeField]
    private TextMeshProUGUI _harvestActiveLabel;
    
    [SerializeField]
    private Image[] _collectableItemIcons;
    
    [SerializeField]
    private RectTransform _farGroupHarvestActiveGroup;

    [Header("Collectable Replenishing")]
    [SerializeField]
    private TimedProgressBarItem _replenishProgressBar;

    [SerializeField]
    private RectTransform _farGroupReplenishingGroup;
    
    [Header("Last Item Picked Group")]
    [SerializeField]
    private TextMeshProUGUI _lastItemPickedText;

    [SerializeField]
    private string _defaultItemName = "Fruit";

    /// <summary>
    /// Receives the picker's name as {0} and the collected item's name as {1}.
    /// </summary>
    [SerializeField]
    private string _lastItemPickedTextFormat = "{0} picked the last {1}!";

    /// <summary>
    /// Set in SetupHarvestableInfo; stays null before that call or when the config lookup fails,
    /// and then the last-item text uses _defaultItemName.
    /// </summary>
    private ItemConfigData _collectedItemConfig;

    private Transform _cameraTransform;
    
    /// <summary>
    /// True lets LateUpdate switch layouts by camera height; false hides both the near and far
    /// groups.
    /// </summary>
    private bool _visibilityOverride = true;

    private void Start()
    {
      // Without a camera manager the transform stays null, so LateUpdate never switches and the
      // near layout set below remains.
      if (_cameraManager != null)
      {
        _cameraTransform = _cameraManager.Camera.transform;
      }

      // Default to the close item progress view
      GameObjectUtils.SetGameObjectActive(_cameraFarItemProgressGroup, false);
      GameObjectUtils.SetGameObjectActive(_cameraNearItemProgressGroup, true);
    }

    private void LateUpdate()
    {
      if (_cameraTransform != null && OriginTransform != null)
      {
        // Despite the name, this is true when the camera sits higher than the threshold, which
        // selects the far group.
        var cameraCloseEnough = (_cameraTransform.position.y - OriginTransform.position.y) > _cameraFarGroupMinHeight;

        // Far group only enabled when camera is far enough, unless the visibility is overridden
        GameObjectUtils.SetGameObjectActive(_cameraFarItemProgressGroup, _visibilityOverride ? cameraCloseEnough : false);

        // Close group only enabled when camera is close enough, unless the visibility is overridden
        GameObjectUtils.SetGameObjectActive(_cameraNearItemProgressGroup, _visibilityOverride ? !cameraCloseEnough : false);
      }
    }

    public void SetUIVisibility(bool visible)
    {
      // Only read in LateUpdate, so the change shows on the next frame, and only once both
      // transforms exist.
      _visibilityOverride = visible;
    }

    public void SetupHarvestableInfo(BaseReplenishableHarvestable harvestable)
    {
      if (harvestable == null)
      {
        return;
      }

      _collectedItemConfig = _config.GetItem(harvestable.CollectedItemId);
      if (_collectedItemConfig != null)
      {
        // Every icon gets the same sprite; if the item config is missing the icons keep whatever
        // sprite they had.
        for (var i = 0; i < _collectableItemIcons.Length; i++)
        {
          UIUtils.SetSprite(_collectableItemIcons[i], _collectedItemConfig.IconPath);
        }
      }

      HandleHarvestableState(harvestable);
    }

    /// <summary>
    /// Keeps the replenishing and harvesting groups mutually exclusive in both the near and far
    /// layouts.
    /// </summary>
    public void HandleHarvestableStateUIVisibility(bool harvestStateActive)
    {
      // If the harvest state is not active, we will show the replenishing state
      GameObjectUtils.SetGameObjectActive(_replenishProgressBar, !harvestStateActive);
      GameObjectUtils.SetGameObjectActive(_farGroupReplenishingGroup, !harvestStateActive);

      // Update the UI to reflect the inverse of the above group
      GameObjectUtils.SetGameObjectActive(_harvestActiveProgressBar, harvestStateActive);
      GameObjectUtils.SetGameObjectActive(_farGroupHarvestActiveGroup, harvestStateActive);
    }

    public void HandleHarvestableState(BaseReplenishableHarvestable harvestable)
    {
      if (harvestable == null)
      {
        return;
      }
      
      // Any state other than HARVESTABLE is treated as regrowing.
      switch (harvestable.CurrentState)
      {
        case HarvestableStateIdentifier.HARVESTABLE:
          // Update the harvestable amount
          HandleItemAmountUpdated(harvestable.CurrentAmountOfCollectables, harvestable.MaxAmountOfCollectables);
          break;

        default:
          // Update the regrow timer and progress bar
          HandleRegrowProgressUpdate(harvestable.RegrowTimeRemaining, harvestable.RegrowProgress);
          break;
      }

      // The regrow branch does not toggle groups itself, so visibility is set here for both
      // branches.
      HandleHarvestableStateUIVisibility(harvestable.CurrentState == HarvestableStateIdentifier.HARVESTABLE);
    }
    
    public void HandleRegrowProgressUpdate(TimeSpan timeLeft, float progress)
    {
      if (_replenishProgressBar != null)
      {
        _replenishProgressBar.SetProgress(timeLeft, progress);
      }
    }

    /// <summary>
    /// Fill is the ratio of current to maximum, so 3 of 4 gives 0.75. Closing the last-item notice
    /// first means any amount update returns to the progress view.
    /// </summary>
    public void HandleItemAmountUpdated(int itemAmount, int maxItemAmount)
    {
      HandleLastItemPickedIndicatorClosed();
      
      // Update text label
      UIUtils.SetText(_harvestActiveLabel, itemAmount.ToString());

      // Update progressbar
      UIUtils.SetFill(_harvestActiveProgressBar, (float)itemAmount / (float)maxItemAmount);

      // Update the UI
      HandleHarvestableStateUIVisibility(true);
    }

    /// <summary>
    /// Switches to the replenishing groups underneath, so when the notice closes the progress area
    /// shows regrowth rather than a stale count.
    /// </summary>
    public void HandleLastItemPicked(string name, ItemIdentifier itemId)
    {
      // Update label indicator text
      UIUtils.SetText(_lastItemPickedText, string.Format(_lastItemPickedTextFormat, name, (_collectedItemConfig != null ? _collectedItemConfig.Name : _defaultItemName)));

      // Close the progress group, because this group should take the prescedence over the progress group
      GameObjectUtils.SetGameObjectActive(_itemProgressGroupParent, false);
      GameObjectUtils.SetGameObjectActive(_lastItemPickedGroup, true);

      HandleHarvestableStateUIVisibility(false);
    }

    /// <summary>
    /// Reverses HandleLastItemPicked's group swap; HandleItemAmountUpdated calls it on every amount
    /// change.
    /// </summary>
    public void HandleLastItemPickedIndicatorClosed()
    {
      GameObjectUtils.SetGameObjectActive(_itemProgressGroupParent, true);
      GameObjectUtils.SetGameObjectActive(_lastItemPickedGroup, false);
    }
  }
}
