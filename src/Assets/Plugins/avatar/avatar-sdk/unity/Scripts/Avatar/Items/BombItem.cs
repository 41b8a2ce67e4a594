/*
 * Harvestable bomb that counts down from its state's start time plus a fixed delay, showing a
 * floating timer UI and feeding the animator a progress ratio. When the time passes it triggers
 * the explosion animation. The animation's end event marks the tile polluted, removes the
 * harvestable from the level service and destroys the object. OnDestroy undoes the animation event
 * subscription made in Awake and removes the spawned UI.
 */
using System;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
  public class BombItem : BaseHarvestable
  {
    private const float FALLBACK_EXPLOSION_DELAY_SEC = 120.0f;

    [SerializeField]
    private UI.BombFloatingUIItem _bombUIPrefab;

    [SerializeField]
    private Transform _bombUIParent;

    [SerializeField]
    private AnimationEventHandler _animationEventHandler;

    private DateTime _explosionTime;

    private UI.BombFloatingUIItem _bombUI;

    private float _explosionDelay;

    protected override void Awake()
    {
      base.Awake();

      _animationEventHandler.AnimationEventCalled += OnAnimationEventCalled;
      // The delay here is the fallback constant, and it is also the denominator of the progress
      // ratio.
      _explosionDelay = FALLBACK_EXPLOSION_DELAY_SEC;
    }

    protected override void SetupAsClient(bool localClientReady)
    {
      base.SetupAsClient(localClientReady);

      if (_stateData != null)
      {
        // The explosion moment is fixed from the shared start time and checked against
        // DateTime.UtcNow in Update.
        _explosionTime = _stateData.CurrentStateStartTime.AddSeconds(_explosionDelay);
      }

      if (_bombUIParent != null && _bombUIPrefab != null)
      {
        _bombUI = Instantiate(_bombUIPrefab, _bombUIParent.position, Quaternion.identity, _bombUIParent);
        _bombUI.Setup(_bombUIParent);
      }
    }

    private void Update()
    {
      UpdateUI();

      if (DateTime.UtcNow >= _explosionTime)
      {
        Explode();
      }
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();

      _animationEventHandler.AnimationEventCalled -= OnAnimationEventCalled;
      if (_bombUI != null)
      {
        Destroy(_bombUI.gameObject);
      }
    }

    private void UpdateUI()
    {
      if (_bombUI != null)
      {
        TimeSpan remainingTime = _explosionTime - DateTime.UtcNow;
        // Time left over the full delay, clamped to 0..1: 30 seconds left of 120 gives 0.25, and a
        // passed time gives 0.
        float ratio = Mathf.Clamp01((float)remainingTime.TotalSeconds / _explosionDelay);

        _bombUI.UpdateTimer(remainingTime, ratio);

        AnimatorUtils.SetFloat(_animator, "Progress", ratio);
      }
    }

    private void Explode()
    {
      AnimatorUtils.SetTrigger(_animator, "Explode");
    }

    private void OnAnimationEventCalled(AnimationEventIdentifier eventId)
    {
      if (eventId == AnimationEventIdentifier.BOMB_EXPLOSION_END)
      {
        // Removal waits for the end of the explosion animation, not the trigger itself.
        RemoveObject();
      }
    }

    private void RemoveObject()
    {
      // Tile and level updates need both the level service and state data; the GameObject is
      // destroyed either way.
      if (_levelInstanceService != null && _stateData != null)
      {
        if (_tileMapController != null)
        {
          _tileMapController.SetTilePolluted(_stateData.TileCoordinates.x, _stateData.TileCoordinates.y);
        }

        _levelInstanceService.RemoveHarvestable(_stateData.UniqueId);
      }

      Destroy(gameObject);
    }
  }
}
