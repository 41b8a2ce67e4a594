/*
 * Shows a scrollable list of player entries with one shared dropdown that opens beside whichever
 * entry was tapped. Setup fills a pool of entry items, reusing cached ones before instantiating
 * the prefab, and gives each entry ToggleDropdown as its callback. ToggleDropdown places the
 * shared dropdown at the chosen entry and records that entry as the current target. Update then
 * keeps the dropdown pinned to that entry every frame. A short pointer-up on the scroll view, or
 * the target entry going inactive, closes the dropdown again.
 */
using System;
using System.Collections.Generic;
using DraroZo.Avatar.Utils;
using UnityEngine;

namespace DraroZo.Avatar.UI
{
    public class PlayerListContainer : AvatarMonoBehaviour
    {
        [SerializeField]
        [Header("Player info prefab and parent")]
        private PlayerInfoItem _playerInfoItemPrefab;
        [SerializeField]
        private RectTransform _playerInfoItemParent;
        [SerializeField]
        private PlayerInfoItem _npcPlayerInfoItem;
        [SerializeField]
        private PlayerInfoDropdown _playerInfoDropdown;
        [SerializeField]
        private AvatarScrollRect _scrollRect;

        /// <summary>
        /// Pointer-up movement below this distance counts as a tap and closes the dropdown; a
        /// longer drag leaves it open.
        /// </summary>
        [SerializeField]
        private float _dropdownCloseThresholdOnDrag = 5.0f;

        public delegate void PlayerProfileEventHandler(PlayerProfile player);

        public event PlayerProfileEventHandler ChatRequested;

        private Dictionary<string, PlayerInfoItem> _instantiatedPanels;
        private Dictionary<string, PlayerProfile> _playerListSource;
        /// <summary>
        /// Pool of entries, created on the first Setup call and kept across calls so that items are
        /// recycled rather than destroyed.
        /// </summary>
        private List<PlayerInfoItem> _cachedPlayerInfoItems;
        /// <summary>
        /// The entry whose dropdown is open, or null when none is open.
        /// </summary>
        private PlayerInfoItem _currentDropdownTarget;

        private void OnEnable()
        {
            // Clears any dropdown left open from before the component was disabled, before scroll
            // events start arriving.
            DisableDropdown();

            RegisterEventListeners();
        }

        private void OnDisable()
        {
            // Matches RegisterEventListeners so that re-enabling the component does not subscribe
            // OnPointerUp twice.
            UnregisterEventListeners();
        }

        // Update is called once per frame
        private void Update()
        {
            if (_currentDropdownTarget != null && _playerInfoDropdown != null)
            {
                if (_currentDropdownTarget.gameObject.activeSelf)
                {
                    // Moves the dropdown with its entry while the list scrolls.
                    _playerInfoDropdown.transform.position = _currentDropdownTarget.DropdownAnchorPoint;

                    Canvas.ForceUpdateCanvases();
                }
                else
                {
                    // Disable dropdown if held panel content is disabled
                    DisableDropdown();
                }
            }
        }

        public void Setup(List<PlayerProfile> playerList, Action<PlayerProfile> openPrivateChatCallback)
        {
            if (playerList == null)
                return;

            if (_cachedPlayerInfoItems == null)
                _cachedPlayerInfoItems = new List<PlayerInfoItem>();

            // Advances only when an entry accepts its profile. A rejected profile leaves the same
            // item in place for the next profile.
            int cachedPlayerItemIndex = 0;
            for (int i = 0; i < playerList.Count; i++)
            {
                PlayerInfoItem playerInfoItem;
                if (cachedPlayerItemIndex < _cachedPlayerInfoItems.Count)
                {
                    playerInfoItem = _cachedPlayerInfoItems[cachedPlayerItemIndex];
                }
                else
                {
                    playerInfoItem = Instantiate(_playerInfoItemPrefab);
                    if (playerInfoItem != null)
                    {
                        playerInfoItem.SetParent(_playerInfoItemParent, false);
                        _cachedPlayerInfoItems.Add(playerInfoItem);
                    }
                }

                playerInfoItem.SetGameObjectActive(true);

                if (playerInfoItem != null && playerInfoItem.Setup(playerList[i], openPrivateChatCallback, ToggleDropdown))
                {
                    cachedPlayerItemIndex++;
                }
            }

            // Disable unused cached player info items
            for (; cachedPlayerItemIndex < _cachedPlayerInfoItems.Count; cachedPlayerItemIndex++)
            {
                _cachedPlayerInfoItems[cachedPlayerItemIndex].SetGameObjectActive(false);
            }
        }

        private void ToggleDropdown(PlayerInfoItem playerInfoItem, PlayerProfile playerProfile, Action<PlayerProfile> openPrivateChatCallback)
        {
            // The NPC entry's flag is true only when no player entry is passed.
            if (_npcPlayerInfoItem != null)
                _npcPlayerInfoItem.ToggleDropdown(playerInfoItem == null);

            if (_cachedPlayerInfoItems == null)
                return;

            bool doShow = false;

            if (playerInfoItem != null && _playerInfoDropdown != null)
            {
                _playerInfoDropdown.Setup(playerProfile, openPrivateChatCallback);

                // Tapping the entry that is already the target gives false, so a second tap closes
                // the dropdown.
                doShow = (_currentDropdownTarget != playerInfoItem);
                _playerInfoDropdown.SetGameObjectActive(doShow);
                _playerInfoDropdown.transform.position = playerInfoItem.DropdownAnchorPoint;
            }
            else if (_playerInfoDropdown != null)
            {
                _playerInfoDropdown.SetGameObjectActive(false);
            }

            for (int i = 0; i < _cachedPlayerInfoItems.Count; i++)
            {
                // At most one entry is flagged: the tapped one, and only when the dropdown is
                // shown.
                _cachedPlayerInfoItems[i].ToggleDropdown((_cachedPlayerInfoItems[i] == playerInfoItem) && doShow);
            }

            _currentDropdownTarget = doShow ? playerInfoItem : null;
        }

        private void DisableDropdown()
        {
            _playerInfoDropdown.SetGameObjectActive(false);

            if (_currentDropdownTarget != null)
            {
                _currentDropdownTarget.ToggleDropdown(false);
            }

            _currentDropdownTarget = null;
        }

        private void RegisterEventListeners()
        {
            if (_scrollRect != null)
            {
                _scrollRect.PointerUp += OnPointerUp;
            }
        }
        private void UnregisterEventListeners()
        {
            if (_scrollRect != null)
            {
                _scrollRect.PointerUp -= OnPointerUp;
            }
        }

        void OnPointerUp(Vector2 delta)
        {
            if (_currentDropdownTarget == null) return;

            // A pointer-up delta of (3, 4) has magnitude 5, which is not below the default 5, so
            // the dropdown stays open.
            if (delta.magnitude < _dropdownCloseThresholdOnDrag)
            {
                DisableDropdown();
            }
        }
    }
}
