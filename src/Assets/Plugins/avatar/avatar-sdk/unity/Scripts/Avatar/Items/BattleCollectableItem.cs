/*
 * Battle collectable that first slides from a start point to an end point along a curve. It then
 * waits until the player comes within range, flies to the player, reports one loot item to the
 * battle manager and destroys itself. Init starts the push. Before and after the push, Update runs
 * the player check.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
  public partial class BattleCollectableItem : AvatarMonoBehaviour
  {
    [SerializeField]
    private float _autoCollectDistance = 4.5f;
    [SerializeField]
    private float _autoCollectFlyTime = 0.25f;
    [SerializeField]
    private float _initPushTime = 0.35f;

    [SerializeField]
    private AnimationCurve _flyCurve;
    [SerializeField]
    private AnimationCurve _initPushCurve;

    /// <summary>
    /// Squared collect distance, computed in Start so Update compares squared magnitudes; 4.5 gives
    /// 20.25.
    /// </summary>
    private float _autoCollectDistSqr;

    private bool _flyToPlayer;
    private float _flyTimer;
    private Vector3 _flyOrigin;

    private bool _isInitializing;
    private float _initPushTimer;
    private Vector3 _initPushOrigin;
    private Vector3 _initPushTarget;
    public void Init(Vector3 startPoint, Vector3 endPoint)
    {
      _initPushOrigin = startPoint;
      _initPushTarget = endPoint;

      _isInitializing = true;
      _initPushTimer = 0;
    }

    private void Start()
    {
      _autoCollectDistSqr = _autoCollectDistance * _autoCollectDistance;

    }

    private void Update()
    {
      if (_isInitializing)
      {
        _initPushTimer += Time.deltaTime;

        // Clamping makes the last push frame read the curve at exactly 1 before leaving the push
        // state.
        if(_initPushTimer >= _initPushTime)
        {
          _initPushTimer = _initPushTime;
          _isInitializing = false;
        }

        Vector3 pushVec = _initPushTarget - _initPushOrigin; ;

        // The curve value scales the whole push vector: halfway through the push time the curve is
        // read at 0.5.
        transform.position = _initPushOrigin + _initPushCurve.Evaluate(_initPushTimer / _initPushTime) * pushVec;
      }
      else if(_playerSpawner != null && _playerSpawner.Player != null) 
      {
        // While waiting, the item stays until the player comes within range or battle mode is
        // turned off.
        if (!_flyToPlayer)
        {
          if ((_playerSpawner.Player.transform.position - transform.position).sqrMagnitude < _autoCollectDistSqr)
          {
            _flyToPlayer = true;
            _flyTimer = 0;

            _flyOrigin = transform.position;
          }

          //since level instances don't unload with battle mode yet, destroy ourselves once battle mode is no longer enabled.
          if (_battleManager != null && !_battleManager.BattleModeEnabled)
          {
            Destroy(gameObject);
          }
        }
        else
        {
          _flyTimer += Time.deltaTime;

          // The target is read from the player's current position each frame, so the item follows
          // a moving player while its start stays fixed.
          Vector3 flyVec = _playerSpawner.Player.transform.position - _flyOrigin;

          transform.position = _flyOrigin + _flyCurve.Evaluate(_flyTimer / _autoCollectFlyTime) * flyVec;

          // This timer is not clamped; collection happens on the first frame at or past the fly
          // time, and the loot is a fixed tuple with id 1 and value 1.
          if(_flyTimer >= _autoCollectFlyTime)
          {
            if (_battleManager != null)
            {
              ItemTuple collectedItem = new ItemTuple();
              collectedItem.Id = 1;
              collectedItem.Value = 1;

              _battleManager.CollectLoot(collectedItem);
            }

            Destroy(gameObject);
          }
        }
      }
    }
  }
}
