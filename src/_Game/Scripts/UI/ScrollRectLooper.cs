/*
 * Makes a ScrollRect's content loop endlessly along one axis by moving children that scroll too
 * far out to the opposite end. Setup collects the active children, forces unrestricted movement
 * and lets any layout group and ContentSizeFitter arrange them. After the frame ends, PostSetup
 * measures the spacing between the first two items and turns those components off so they stop
 * repositioning items. From then on each onValueChanged runs UpdateItems, which shifts any item
 * past half the loop length plus _loopTreshold by a full loop length and reorders siblings.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollRectLooper : MonoBehaviour
    {
        #region Serialize

        /// <summary>All the GameObject Childrens. If using AutoSetupChildren = false, please add children manually.</summary>
        [SerializeField] private bool _autoSetup = true;
        /// <summary>
        /// Added to half the loop length to give the distance from the ScrollRect's pivot, in its
        /// local units, at which an item wraps.
        /// </summary>
        [SerializeField] private float _loopTreshold = 50.0f;

        #endregion Serialize

        #region Internal

        /// <summary>Attached ScrollRect</summary>
        private ScrollRect              _scrollRect = null;

        /// <summary>
        /// Optional layout components on the content; they arrange the children during Setup and
        /// are disabled in PostSetup so they don't overwrite the wrapped positions.
        /// </summary>
        private ContentSizeFitter _contentSizeFitter = null;
        private VerticalLayoutGroup _verticalLayoutGroup = null;
        private HorizontalLayoutGroup _horizontalLayoutGroup = null;
        private GridLayoutGroup _gridLayoutGroup = null;

        /// <summary>If Vertial</summary>
        private bool                    _isVertical = false;
        /// <summary>If Horizontal</summary>
        private bool                    _isHorizontal = false;
        /// <summary>Compute when Items jump</summary>
        private float                   _disableMarginX = 0.0f;
        /// <summary>Compute when Items jump</summary>
        private float                   _disableMarginY = 0.0f;
        /// <summary>All the Items inside the Loop</summary>
        private List<RectTransform>     _items = new List<RectTransform>();
        /// <summary>Count of the Items</summary>
        private int                     _itemCount = 0;
        /// <summary>The Default Position</summary>
        private float                   _recordOffsetX = 0.0f;
        /// <summary>The Default Position</summary>
        private float                   _recordOffsetY = 0.0f;

        #endregion Internal

        void Awake()
        {
            // With _autoSetup off, other code must call Setup once the children exist.
            if (_autoSetup)
            {
                Setup();
            }
        }

        public void Setup()
        {
            // Cleared so a repeated call rebuilds the list from the current children instead of
            // appending duplicates.
            _items.Clear();

            // Components are looked up and the scroll listener registered on the first call only.
            if (_scrollRect == null)
            {
                CacheComponents();
            }
            // Disable scrollrect movement clamping to not mess up the positioning.
            _scrollRect.movementType = ScrollRect.MovementType.Unrestricted;

            for (int item = 0; item < _scrollRect.content.childCount; item++)
            {
                RectTransform child = _scrollRect.content.GetChild(item) as RectTransform;
                if (child == null || !child.gameObject.activeSelf) continue;
                _items.Add(child);
            }

            // Turn on layout components to allow auto-arrangement
            GameObjectUtils.SetBehaviourEnabled(_verticalLayoutGroup, true);
            GameObjectUtils.SetBehaviourEnabled(_horizontalLayoutGroup, true);
            GameObjectUtils.SetBehaviourEnabled(_gridLayoutGroup, true);
            GameObjectUtils.SetBehaviourEnabled(_contentSizeFitter, true);

            _isHorizontal = _scrollRect.horizontal;
            _isVertical = _scrollRect.vertical;

            // Only logs; setup continues and UpdateItems then loops each axis separately.
            if (_isHorizontal && _isVertical)
                Debug.LogError("ScrollRectLooper doesn't support scrolling in both directions, plase choose one direction (horizontal or vertical)");

            _itemCount = _items.Count;
            StartCoroutine(PostSetupRoutine());
        }

        private void PostSetup()
        {
            // Compute Offset
            if (_isVertical)
            {
                // First item's y minus the second's, positive when items stack downward. With
                // fewer than two items it is 0, so wrapping shifts nothing.
                _recordOffsetY = _items.Count >= 2 ? _items[0].GetComponent<RectTransform>().anchoredPosition.y - _items[1].GetComponent<RectTransform>().anchoredPosition.y : 0f;
                // Half the loop length, e.g. 6 items 100 apart give 300 on each side of the pivot.
                _disableMarginY = _recordOffsetY * _itemCount * 0.5f;
            }
            if (_isHorizontal)
            {
                // Second minus first, positive when items run left to right.
                _recordOffsetX = _items.Count >= 2 ? _items[1].GetComponent<RectTransform>().anchoredPosition.x - _items[0].GetComponent<RectTransform>().anchoredPosition.x : 0f;
                _disableMarginX = _recordOffsetX * _itemCount * 0.5f;
            }

            // Turn off the layout components and handle the arrangement.
            GameObjectUtils.SetBehaviourEnabled(_verticalLayoutGroup, false);
            GameObjectUtils.SetBehaviourEnabled(_horizontalLayoutGroup, false);
            GameObjectUtils.SetBehaviourEnabled(_gridLayoutGroup, false);
            GameObjectUtils.SetBehaviourEnabled(_contentSizeFitter, false);
        }

        private void CacheComponents()
        {
            _scrollRect = GetComponent<ScrollRect>();
            // Removes any other runtime listeners on onValueChanged too, then adds OnScroll.
            _scrollRect.onValueChanged.RemoveAllListeners();
            _scrollRect.onValueChanged.AddListener(OnScroll);

            _verticalLayoutGroup = _scrollRect.content.GetComponent<VerticalLayoutGroup>();
            _horizontalLayoutGroup = _scrollRect.content.GetComponent<HorizontalLayoutGroup>();
            _gridLayoutGroup = _scrollRect.content.GetComponent<GridLayoutGroup>();
            _contentSizeFitter = _scrollRect.content.GetComponent<ContentSizeFitter>();
        }

        private void OnScroll(Vector2 pos)
        {
            UpdateItems();
        }

        private Vector2 _newAnchoredPosition = Vector2.zero;
        /// <summary>
        /// Compares each item's position in the ScrollRect's local space (origin at its pivot) with
        /// plus or minus (margin + threshold), and moves any item beyond it by a full loop length.
        /// Example: 6 items 100 apart, threshold 50, margin 300: an item reaching x = 351 is
        /// shifted 600 to the left, to about -249.
        /// </summary>
        private void UpdateItems()
        {
            for (int i = 0; i < _items.Count; i++)
            {
                // handle horizontal looping
                if (_isHorizontal)
                {
                    if (_scrollRect.transform.InverseTransformPoint(_items[i].gameObject.transform.position).x > _disableMarginX + _loopTreshold)
                    {
                        _newAnchoredPosition = _items[i].anchoredPosition;
                        _newAnchoredPosition.x -= (_itemCount * _recordOffsetX);
                        _items[i].anchoredPosition = _newAnchoredPosition;

                        // The item went from the right end to the left, so the last child is moved
                        // to the front to match.
                        _scrollRect.content.GetChild(_itemCount - 1).transform.SetAsFirstSibling();
                    }
                    else if (_scrollRect.transform.InverseTransformPoint(_items[i].gameObject.transform.position).x < -_disableMarginX - _loopTreshold)
                    {
                        _newAnchoredPosition = _items[i].anchoredPosition;
                        _newAnchoredPosition.x += (_itemCount * _recordOffsetX);
                        _items[i].anchoredPosition = _newAnchoredPosition;

                        // Mirror case: the item went from the left end to the right, so the first
                        // child moves to the back.
                        _scrollRect.content.GetChild(0).transform.SetAsLastSibling();
                    }
                }

                // handle vertical looping
                if (_isVertical)
                {
                    // Positive y lies above the pivot, so an item past the top drops a full loop
                    // length, and one past the bottom rises by the same amount.
                    if (_scrollRect.transform.InverseTransformPoint(_items[i].gameObject.transform.position).y > _disableMarginY + _loopTreshold)
                    {
                        _newAnchoredPosition = _items[i].anchoredPosition;
                        _newAnchoredPosition.y -= (_itemCount * _recordOffsetY);
                        _items[i].anchoredPosition = _newAnchoredPosition;

                        _scrollRect.content.GetChild(_itemCount - 1).transform.SetAsFirstSibling();
                    }
                    else if (_scrollRect.transform.InverseTransformPoint(_items[i].gameObject.transform.position).y < -_disableMarginY - _loopTreshold)
                    {
                        _newAnchoredPosition = _items[i].anchoredPosition;
                        _newAnchoredPosition.y += (_itemCount * _recordOffsetY);
                        _items[i].anchoredPosition = _newAnchoredPosition;

                        _scrollRect.content.GetChild(0).transform.SetAsLastSibling();
                    }
                }
            }
        }

        private IEnumerator PostSetupRoutine()
        {
            // Waiting for the end of the frame lets the just-enabled layout components place the
            // children before their spacing is read.
            yield return new WaitForEndOfFrame();
            PostSetup();
            // One pass right away wraps items that already start outside the margins, before any
            // scrolling.
            UpdateItems();
        }
    }
}
