/*
 * Keeps world-anchored UI items placed on screen, scaled by their height below the render camera
 * and ordered for drawing, and spawns short-lived floating indicators. Items join and leave
 * through RegisterFloatingUI and UnregisterFloatingUI. LateUpdate projects each active item's
 * world position, built by GetFloatingUIWorldPosition from its origin and offset, through the
 * camera tagged RenderCamera. It moves every item only when the camera moved, the item count
 * changed, or SetDirty or a panel margin change marked the manager dirty; otherwise it moves only
 * items flagged Dynamic. About once a second the list is re-sorted and each item's sibling index
 * is set to its position in the list.
 */
using DraroZo.Avatar.State;
using DraroZo.Avatar.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DraroZo.Avatar.UI
{
    public partial class FloatingUIManager : AvatarMonoBehaviour
    {
        /// <summary>
        /// Seconds between re-sorts in LateUpdate. The timer starts at zero, so the first
        /// LateUpdate with a list also sorts.
        /// </summary>
        private const float FLOATING_UI_SORT_INTERVAL = 1f;

        [SerializeField]
        private UnityEngine.AnimationCurve _itemScalingCurve;

        [SerializeField]
        private float _maxScalingDistance = 20f;

        [SerializeField]
        // How long to wait before spawning the next Too Far indicator
        private float _tooFarIndicatorCooldown = 1f;

        [SerializeField]
        private FloatingIndicator _itemCollectionIndicatorPrefab;

        [SerializeField]
        private FloatingIndicator _xpFloatingIndicatorPrefab;

        [SerializeField]
        private FloatingIndicator _levelUpIndicatorPrefab;

        [SerializeField]
        private FloatingIndicator _tooFarIndicatorPrefab;

        /// <summary>
        /// Counts down in LateUpdate. SpawnTooFarIndicator spawns only when it is zero or below,
        /// and then resets it to _tooFarIndicatorCooldown.
        /// </summary>
        private float _tooFarIndicatorCooldownTimer = 0f;

        /// <summary>
        /// Created on the first RegisterFloatingUI or UnregisterFloatingUI call; until then
        /// LateUpdate returns early.
        /// </summary>
        private List<BaseFloatingUIItem> _floatingUIItems;
        private int _previousFloatingUIItemCount;
        private Camera _renderCamera;
        private Vector3 _previousCameraPosition;
        private bool _isDirty;
        private float _floatingUISortTimer;

        void Start()
        {
            var renderCameraGO = GameObject.FindWithTag("RenderCamera");
            // Without a camera nothing can be projected, so the GameObject is deactivated. That
            // stops LateUpdate and makes RegisterFloatingUI destroy any item passed to it.
            if (renderCameraGO == null)
            {
                Debug.LogError("Render camera is null.");
                this.gameObject.SetActive(false);
                return;
            }

            _renderCamera = renderCameraGO.GetComponent<Camera>();
            if (_renderCamera == null)
            {
                Debug.LogError("Render camera is null.");
                this.gameObject.SetActive(false);
                return;
            }

            // listen for changes in panel margin as camera position (and floating ui) change with it
            CameraRectSizeHandler.PanelMarginChanged += OnPanelMarginChanged;

            // The negated position, the count of -1 and the dirty flag together make the first
            // LateUpdate treat everything as changed and place every item.
            _previousCameraPosition = -_renderCamera.transform.position;
            _previousFloatingUIItemCount = -1;
            _isDirty = true;
        }

        private void OnPanelMarginChanged(float panelMargin)
        {
            _isDirty = true;
        }

        private void OnDestroy()
        {
            CameraRectSizeHandler.PanelMarginChanged -= OnPanelMarginChanged;
        }

        void LateUpdate()
        {
            if (_floatingUIItems == null)
            {
                return;
            }

            // The timer stops counting once it is negative, so it may rest slightly below zero.
            if (_tooFarIndicatorCooldownTimer >= 0)
            {
                _tooFarIndicatorCooldownTimer -= Time.deltaTime;
            }

            Vector3 cameraPosition = _renderCamera.transform.position;
            
            // Have anything changed? If not, only update dynamic
            int entityCount = _floatingUIItems.Count;
            // True means nothing changed since the last full pass, so the loop below moves only
            // items marked Dynamic.
            bool updateStatic = false;
            if (_previousCameraPosition == cameraPosition &&
                _previousFloatingUIItemCount == entityCount &&
                !_isDirty)
            {
                updateStatic = true;
            }
            else
            {
                // Update change detection
                _isDirty = false;
                _previousCameraPosition = cameraPosition;
                _previousFloatingUIItemCount = entityCount;
            }

            // Update floating item positions
            for (int i = 0; i < entityCount; ++i)
            {
                BaseFloatingUIItem floatingItem = _floatingUIItems[i];
                // Destroyed items also fail Unity's null check; they stay in the list and are
                // skipped here until they are unregistered.
                if (floatingItem == null ||
                    !floatingItem.gameObject.activeInHierarchy ||
                    (updateStatic && !floatingItem.Dynamic))
                {
                    continue;
                }

                Vector3 worldPosition = GetFloatingUIWorldPosition(floatingItem);
                
                // Example with _maxScalingDistance 20: camera at y 30 and item at y 10 gives 20,
                // so the curve input is 1. An item at y 25 gives 5, input 0.25. An item 50 below
                // the camera is capped at 20. An item above the camera gives a negative input.
                float distance = Mathf.Min(_maxScalingDistance, (cameraPosition.y - worldPosition.y));
                floatingItem.SetScale(_itemScalingCurve.Evaluate(distance / _maxScalingDistance));

                // The screen point, in pixels with camera depth in z, is written straight into the
                // item's transform position.
                Vector3 screenPosition = _renderCamera.WorldToScreenPoint(worldPosition);
                floatingItem.transform.position = screenPosition;
            }

            // Sort Items for visual sorting
            _floatingUISortTimer -= Time.deltaTime;
            // Sorting runs at most once per FLOATING_UI_SORT_INTERVAL, whatever the change
            // detection above decided.
            if (_floatingUISortTimer < 0)
            {
                SortFloatingUI();
                _floatingUISortTimer = FLOATING_UI_SORT_INTERVAL;
            }
        }

        /// <summary>
        /// Spawns the item's collection indicator
        /// </summary>
        /// <param name="item">Item to collect</param>
        /// <param name="sourceWorldPos">Source world position where the mesh hexagon that is being collected from</param>
        public void SpawnItemCollectionIndicator(Vector3 sourceWorldPos, ItemTuple item)
        {
            // When the item id has no config entry, no indicator is spawned.
            ItemConfigData itemConfigData = _config.GetItem(item.ItemId);
            if (itemConfigData != null)
            {
                // Forwards the tuple's Value as the amount and the config's IconPath to the
                // three-argument overload on _floatingUIManager.
                _floatingUIManager.SpawnItemCollectionIndicator(sourceWorldPos, item.Value, itemConfigData.IconPath);
            }
        }

        public void SpawnItemCollectionIndicator(Vector3 sourceWorldPos, int amount, string itemIconPath)
        {
            // With no prefab assigned, nothing is spawned and no warning is logged; the other
            // spawn methods behave the same way.
            if (_itemCollectionIndicatorPrefab != null)
            {
                // Every indicator starts at this manager's position and rotation and is parented
                // under it. Its Init receives the world source position it pops up from.
                FloatingIndicator collectionIndicator = Instantiate(_itemCollectionIndicatorPrefab, transform.position, transform.rotation);
                collectionIndicator.SetParent(transform);
                collectionIndicator.Init(sourceWorldPos, amount, itemIconPath);
            }
        }

        /// <summary>
        /// Spawns the xp indicator
        /// </summary>
        /// <param name="sourceWorldPos">Source world position where the mesh hexagon that is being collected from</param>
        /// <param name="xpAmount">Amount of xp received</param>
        public void SpawnXPIndicator(Vector3 sourceWorldPos, int xpAmount)
        {
            if (_xpFloatingIndicatorPrefab != null)
            {
                FloatingIndicator xpIndicator = Instantiate(_xpFloatingIndicatorPrefab, transform.position, transform.rotation);
                xpIndicator.SetParent(transform);
                xpIndicator.Init(sourceWorldPos, xpAmount);
            }
        }

       /// <summary>
       /// Spawns the "Level Up" indicator
       /// </summary>
       /// <param name="sourceWorldPos">Source world position from where it is popping up</param>
        public void SpawnLevelUpIndicator(Vector3 sourceWorldPos)
        {
            if (_levelUpIndicatorPrefab != null)
            {
                FloatingIndicator levelUpIndicator = Instantiate(_levelUpIndicatorPrefab, transform.position, transform.rotation);
                levelUpIndicator.SetParent(transform);
                levelUpIndicator.Init(sourceWorldPos);
            }
        }

        /// <summary>
        /// Spawns the "Too Far" indicator
        /// </summary>
        /// <param name="sourceWorldPos">Source world position from where it is popping up</param>
        public void SpawnTooFarIndicator(Vector3 sourceWorldPos)
        {
            if (_tooFarIndicatorPrefab != null)
            {
                // Example with a cooldown of 1: a spawn sets the timer to 1, calls during the next
                // second return here, and the first call after LateUpdate has brought the timer to
                // zero or below spawns again.
                if (_tooFarIndicatorCooldownTimer > 0)
                {
                    // Do not spawn too many Too Far indicators
                    return;
                }
                _tooFarIndicatorCooldownTimer = _tooFarIndicatorCooldown;

                FloatingIndicator tooFarIndicator = Instantiate(_tooFarIndicatorPrefab, transform.position, transform.rotation);
                tooFarIndicator.SetParent(transform);
                tooFarIndicator.Init(sourceWorldPos);
            }
        }

        public void UnregisterFloatingUI(BaseFloatingUIItem floatingItem)
        {
            if (_floatingUIItems == null)
            {
                _floatingUIItems = new List<BaseFloatingUIItem>(16);
            }

            var floatingItemIndex = -1;
            // Removes only the first matching entry; an item that was never registered leaves the
            // list unchanged.
            if ((floatingItemIndex = _floatingUIItems.FindIndex((BaseFloatingUIItem co) => co == floatingItem)) != -1)
            {
                _floatingUIItems.RemoveAt(floatingItemIndex);
            }
        }

        public void RegisterFloatingUI(BaseFloatingUIItem floatingItem)
        {
            if (floatingItem == null)
            {
                Debug.LogWarning("Attempted to register null FloatingUIItem.");
                return;
            }

            // Destroy the object in case this floating ui manager is not valid
            if (!gameObject.activeSelf)
            {
                Destroy(floatingItem.gameObject);
                Debug.LogWarning("Destroying building FloatingUIItem object due to invalid references in BuildingUIManager.");
                return;
            }

            if (_floatingUIItems == null)
            {
                _floatingUIItems = new List<BaseFloatingUIItem>(16);
            }

            // Find returns the matching item or null, and Unity's implicit bool conversion turns
            // that into found or not, so the list holds each item at most once.
            bool isAlreadyRegistered = _floatingUIItems.Find((BaseFloatingUIItem co) => co == floatingItem);
            if (isAlreadyRegistered)
            {
                // No use continuing as the item is already present
                return;
            }
            _floatingUIItems.Add(floatingItem);

            // After reparenting, the rotation is reset to identity, so no earlier orientation
            // carries over.
            floatingItem.SetParent(transform, true);
            floatingItem.transform.rotation = Quaternion.identity;
        }

        void SortFloatingUI()
        {
            // Higher SortingLayer values come first. Within one layer, items farther from the
            // camera (by squared distance) come before nearer ones, so the nearest item of a layer
            // gets the highest sibling index within that layer.
            _floatingUIItems.Sort((BaseFloatingUIItem t1, BaseFloatingUIItem t2) =>
            {
                // Check sorting layers first
                int compareTo = t2.SortingLayer.CompareTo(t1.SortingLayer);
                if (compareTo != 0)
                {
                    return compareTo;
                }
                else
                {
                    // If on the same sorting layer, sort by their distance from camera
                    return (Vector3.SqrMagnitude(_renderCamera.transform.position - GetFloatingUIWorldPosition(t2)).CompareTo(Vector3.SqrMagnitude(_renderCamera.transform.position - GetFloatingUIWorldPosition(t1))));
                }
            });

            // Each item's sibling index is set to its position in the sorted list.
            for (int i = 0; i < _floatingUIItems.Count; ++i)
            {
                _floatingUIItems[i].SetSiblingIndex(i);
            }
        }

        Vector3 GetFloatingUIWorldPosition(BaseFloatingUIItem floatingUI)
        {
            // Without an origin, Offset is used as an absolute world position.
            if (floatingUI.OriginTransform == null)
            {
                return floatingUI.Offset;
            }

            // The offset is rotated by the origin's rotation through TransformDirection, which
            // ignores scale, and then added to its position. For example, offset (0,2,0) on an
            // unrotated origin at (5,0,5) gives (5,2,5).
            return floatingUI.OriginTransform.position + floatingUI.OriginTransform.TransformDirection(floatingUI.Offset);
        }

        /// <summary>
        /// Forces the next LateUpdate to reposition every item, not only the Dynamic ones.
        /// </summary>
        public void SetDirty()
        {
            _isDirty = true;
        }
    }
}
