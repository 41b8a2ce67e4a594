/*
 * Builds a list of friend request rows, first incoming and then outgoing, from a pool of row
 * instances that grows on demand and is reused across calls, and hides the rows left over. Each
 * row gets callbacks that forward accept, decline and cancel to the friends service and hide the
 * row, plus a dropdown toggle shared by all rows. Separately, a pull-to-refresh gesture on the
 * scroll rect shows and spins an indicator once the content is pulled past a threshold, and ending
 * the drag while past it asks the friends service to fetch the requests again.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using DraroZo.Avatar;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar.UI
{
    /// <summary>
    /// Populates lists of incoming and outgoing friend requests and provides tools for modifying those requests
    /// </summary>
    public partial class FriendRequestsContainer : AvatarMonoBehaviour
    {
        [SerializeField] private Transform _incomingRequestsParent = null;
        [SerializeField] private Transform _outgoingRequestsParent = null;
        [SerializeField] private FriendRequestItem _friendRequestItemPrefab = null;
        [SerializeField] private AvatarScrollRect _scrollRect = null;
        [SerializeField] private GameObject _refreshIndicator = null;

        /// <summary>
        /// Content y at or below this value shows the spinner and arms a refresh; with defaults the
        /// pull range runs from -75 down to the cap of -250.
        /// </summary>
        [SerializeField] private float _minRefreshRequestsThreshold = -75f;
        /// <summary>
        /// Lowest y the content may reach while pulled; Update clamps it here each frame, and its
        /// absolute value (250 by default) is the span used for the spinner rotation.
        /// </summary>
        [SerializeField] private float _refreshRequestExtremeValue = -250f;
        /// <summary>
        /// Multiplied by Time.deltaTime to get the Slerp fraction; at 75 and 60 frames per second
        /// that is about 1.25, which Slerp clamps to 1, so the icon reaches its target in a single
        /// frame.
        /// </summary>
        [SerializeField] private float _rotationSmoothSpeed = 75f;
        [SerializeField] private Vector3 _minRefreshIndicatorRotation;
        [SerializeField] private Vector3 _maxRefreshIndicatorRotation;

        /// <summary>
        /// Created lazily; index order is the order rows are handed out in Setup, and entries are
        /// never removed.
        /// </summary>
        private List<FriendRequestItem> _cachedFriendRequestItems;
        private bool _draggingScrollRect;
        private bool _refreshRequestsOnPointerUp;

        public FriendRequestsContainer()
        {
            _minRefreshIndicatorRotation = Vector3.zero;
            _maxRefreshIndicatorRotation = new Vector3(0f, 0f, -270f);
        }

        private void OnEnable()
        {
            if (_scrollRect == null)
            {
                Debug.LogError("FriendRequestContainer -- Missing  scroll rect ref, pull-to-refresh will not work");
            }
            else
            {
                // Paired with the removal in OnDisable so repeated enable and disable cycles never
                // stack handlers.
                _scrollRect.BeginDrag += OnBeginDrag;
                _scrollRect.EndDrag += OnEndDrag;
            }

            _draggingScrollRect = false;
            _refreshRequestsOnPointerUp = false;
            
            GameObjectUtils.SetGameObjectActive(_refreshIndicator, false);
        }

        private void OnDisable()
        {
            if (_scrollRect != null)
            {
                _scrollRect.BeginDrag -= OnBeginDrag;
                _scrollRect.EndDrag -= OnEndDrag;
            }
        }

        private void Update()
        {
            if (_scrollRect == null) return;

            // For example, y = -100 is at or below -75, so the spinner shows; y = -50 is not, so
            // it hides.
            bool isSpinnerActive = _scrollRect.content.anchoredPosition.y <= _minRefreshRequestsThreshold;

            GameObjectUtils.SetGameObjectActive(_refreshIndicator, isSpinnerActive);

            if (isSpinnerActive)
            {
                // Cap scroll rect movement at a set point below minimum snap back point to create resisted pull effect
                if (_scrollRect.content.anchoredPosition.y < _refreshRequestExtremeValue)
                {
                    _scrollRect.content.anchoredPosition = new Vector2(_scrollRect.content.anchoredPosition.x, _refreshRequestExtremeValue);
                }

                if (_refreshIndicator == null)
                {
                    Debug.LogError("Refresh indicator not set");
                }
                else
                {
                    // Calculate rotation of refresh icon based on distance from pull cap
                    float totalRotationDistance = Mathf.Abs(_refreshRequestExtremeValue);
                    // TransposeRange gets the threshold-to-cap span as source and 0..250 as
                    // target, and the clamp keeps the result in 0..250, so rotationPercent stays
                    // in 0..1; a result of 125 gives 0.5 and, with default rotations, a target of
                    // (0, 0, -135).
                    float currentRotationDistance = Mathf.Clamp(MathUtils.TransposeRange(_scrollRect.content.anchoredPosition.y, _minRefreshRequestsThreshold, _refreshRequestExtremeValue, 0f, totalRotationDistance) , 0f, totalRotationDistance);
                    float rotationPercent = Mathf.Clamp01(currentRotationDistance / totalRotationDistance);

                    _refreshIndicator.transform.rotation = Quaternion.Slerp(_refreshIndicator.transform.rotation, Quaternion.Euler(Vector3.Lerp(_minRefreshIndicatorRotation, _maxRefreshIndicatorRotation, rotationPercent)), _rotationSmoothSpeed * Time.deltaTime);
                }
            }
            
            // The armed flag only changes during a drag, so its value at release reflects the last
            // frame's pull; pulling past the threshold and back above it disarms the refresh.
            if (_draggingScrollRect)
            {
                _refreshRequestsOnPointerUp = isSpinnerActive;
            }
        }
        
        /// <summary>
        /// Without the friends service nothing is built and existing rows stay as they were.
        /// </summary>
        public void Setup(List<PlayerProfile> incomingRequests, List<PlayerProfile> outgoingRequests)
        {
            if (_friendsService == null)
            {
                Debug.LogError("FriendRequestsContainer -- Unable to access Friends Service");
                return;
            }

            // One index spans both lists so pooled rows are shared: with 3 incoming and 2 outgoing
            // requests, rows 0 to 2 go to incoming, 3 to 4 to outgoing, and rows from 5 on are
            // hidden.
            int requestItemIndex = 0;

            PopulateRequestList(incomingRequests, ref requestItemIndex, ref _incomingRequestsParent, SetupIncomingRequestItem);
            PopulateRequestList(outgoingRequests, ref requestItemIndex, ref _outgoingRequestsParent, SetupOutgoingRequestItem);
            DisableExcessRequestItems(requestItemIndex);
        }

        /// <summary>
        /// Advances currentIndex only for rows the callback reports as active, so a row that fails
        /// setup is handed to the next request instead; null requests are skipped without using a
        /// row.
        /// </summary>
        private void PopulateRequestList(List<PlayerProfile> requests, ref int currentIndex, ref Transform itemParent, Func<PlayerProfile, FriendRequestItem, bool> setupItemCallback)
        {
            if (setupItemCallback == null)
            {
                Debug.LogError("FriendRequestsContainer -- Unable to populate request list, no Setup callback has been provided");
                return;
            }
            
            if (_cachedFriendRequestItems == null)
            {
                _cachedFriendRequestItems = new List<FriendRequestItem>();
            }
            
            foreach (PlayerProfile request in requests)
            {
                if (request == null)
                {
                    Debug.LogError("FriendRequestsContainer -- Found a null request");
                    continue;
                }
                
                FriendRequestItem requestItem;

                if (currentIndex < _cachedFriendRequestItems.Count)
                {
                    requestItem = _cachedFriendRequestItems[currentIndex];
                }
                else
                {
                    // If instantiation returns null the row is not cached and the callback
                    // receives null, which both setup methods report as inactive.
                    requestItem = Instantiate(_friendRequestItemPrefab);
                    if (requestItem != null)
                    {
                        _cachedFriendRequestItems.Add(requestItem);
                    }
                }
                
                bool itemIsActive = setupItemCallback.Invoke(request, requestItem);
                
                // Reparented on every call because a pooled row can move between the incoming and
                // outgoing parents.
                GameObjectUtils.SetParent(requestItem, itemParent, false);
                GameObjectUtils.SetGameObjectActive(requestItem, itemIsActive);

                if (itemIsActive)
                {
                    currentIndex++;
                }
            }
        }

        private bool SetupIncomingRequestItem(PlayerProfile player, FriendRequestItem requestItem)
        {
            if (requestItem == null)
            {
                return false;
            }
            
            return requestItem.SetupAsIncoming(player, AcceptFriendRequest, DeclineFriendRequest, ToggleDropdown);
        }
        
        private bool SetupOutgoingRequestItem(PlayerProfile player, FriendRequestItem requestItem)
        {
            if (requestItem == null)
            {
                return false;
            }
            
            return requestItem.SetupAsOutgoing(player, CancelFriendRequest, ToggleDropdown);
        }

        private void DisableExcessRequestItems(int currentIndex)
        {
            if (_cachedFriendRequestItems == null || _cachedFriendRequestItems.Count == 0) return;

            for (; currentIndex < _cachedFriendRequestItems.Count; currentIndex++)
            {
                GameObjectUtils.SetGameObjectActive(_cachedFriendRequestItems[currentIndex], false);
            }
        }

        /// <summary>
        /// The row is hidden at once but stays in the pool, so the next Setup may reuse it for
        /// another request.
        /// </summary>
        private void AcceptFriendRequest(PlayerProfile player, FriendRequestItem friendRequestItem)
        {
            _friendsService.AcceptFriendRequest(player);
            
            GameObjectUtils.SetGameObjectActive(friendRequestItem, false);
        }

        private void DeclineFriendRequest(PlayerProfile player, FriendRequestItem friendRequestItem)
        {
            _friendsService.DeclineFriendRequest(player);
            
            GameObjectUtils.SetGameObjectActive(friendRequestItem, false);
        }

        private void CancelFriendRequest(PlayerProfile player, FriendRequestItem friendRequestItem)
        {
            _friendsService.CancelFriendRequest(player);
            
            GameObjectUtils.SetGameObjectActive(friendRequestItem, false);
        }

        /// <summary>
        /// Passes true for the given row and false for every other pooled row, hidden ones
        /// included.
        /// </summary>
        private void ToggleDropdown(FriendRequestItem requestItem)
        {
            if (_cachedFriendRequestItems == null) return;
            
            for (int i = 0; i < _cachedFriendRequestItems.Count; i++)
            {
                _cachedFriendRequestItems[i].ToggleDropdown(_cachedFriendRequestItems[i] == requestItem);
            }
        }

        /// <summary>
        /// A new drag starts disarmed; Update re-arms it on each frame the pull is past the
        /// threshold.
        /// </summary>
        private void OnBeginDrag(Vector2 data)
        {
            _draggingScrollRect = true;
            _refreshRequestsOnPointerUp = false;
        }

        private void OnEndDrag(Vector2 data)
        {
            _draggingScrollRect = false;

            // Refreshes only if the last frame of the drag was past the threshold; the flag is
            // cleared afterwards either way, so one release triggers at most one fetch.
            if (_refreshRequestsOnPointerUp)
            {
                if (_friendsService == null)
                {
                    Debug.LogError("FriendRequestsContainer -- Unable to access Friends Service");
                }
                else
                {
                    _friendsService.FetchFriendRequests();
                }
            }

            _refreshRequestsOnPointerUp = false;
        }
    }
}
