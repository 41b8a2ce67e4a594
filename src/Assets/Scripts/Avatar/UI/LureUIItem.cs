/*
 * Drives a floating UI element that lets the player drag a lure onto a fishing minigame. Setup
 * reads the lure's item config, puts a hint popup on the button, sets the icon and drag indicator,
 * and subscribes to the drag detector's begin, update and end events. While dragging, the
 * indicator follows the input and is tinted by whether the target is the minigame and a lure is
 * held. Dropping on the minigame calls AddLure with the current player's network identity. Static
 * inventory and player events keep the amount label and stored player current until OnDestroy
 * unsubscribes.
 */
using DraroZo.Avatar.UI;
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class LureUIItem : BaseFloatingUIItem
    {
        [SerializeField] private Button _toolHintButton;
        [SerializeField] private DragAndDroppableItem _dragAndDropDetector;
        [SerializeField] private Image _toolIcon;
        [SerializeField] private DragAndDropFloatingIndicator _dragAndDropIndicator;
        [SerializeField] private TextMeshProUGUI _amountLabel;

        [SerializeField] private Color _invalidDragColor = Color.red;
        [SerializeField] private Color _notEnoughToolsColor = Color.red;   

        private FishingMinigame _minigame;
        /// <summary>
        /// Set for the length of a drag so that a tap on the hint button during a drag does not
        /// open the popup.
        /// </summary>
        private bool _draggingTool;
        /// <summary>
        /// Set when this item opens the hint popup and cleared by the popup's close callback, so
        /// OnDisable only closes a popup this item opened.
        /// </summary>
        private bool _toolHintVisible;

        private IPlayer _player;

        private void Awake()
        {
            _draggingTool = false;
            _toolHintVisible = false;

            // These static events are removed in OnDestroy so they stop calling into a destroyed
            // item.
            PlayerDataService.InventoryChanged += OnInventoryChanged;
            PlayerSpawner.PlayerChanged += OnPlayerChanged;
            if (_playerSpawner != null)
            {
                // Reads the current player directly so _player is set without waiting for the next
                // PlayerChanged event.
                OnPlayerChanged(_playerSpawner.Player);
            }
        }

        private void OnDisable()
        {
            if (_toolHintVisible && _panelManager != null)
            {
                _panelManager.ClosePopup(PopupIdentifier.HINT_ITEM, true);
            }
        }

        private void OnPlayerChanged(IPlayer player)
        {
            _player = player;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            PlayerDataService.InventoryChanged -= OnInventoryChanged;
            PlayerSpawner.PlayerChanged -= OnPlayerChanged;
        }

        public void Setup(FishingMinigame minigame, Transform origin, bool dynamic = false)
        {
            // When origin is null, base positioning is skipped and only the minigame binding is
            // refreshed.
            if (origin != null)
            {
                Setup(origin, dynamic);
            }

            _minigame = minigame;

            // Clears earlier listeners so that calling Setup again does not stack hint actions.
            UIUtils.RemoveAllActions(_toolHintButton);

            if (_dragAndDropIndicator == null || _dragAndDropDetector == null || _config == null || _minigame == null)
            {
                Debug.LogErrorFormat("HarvestableFloatingUIItem -- Unable to setup. D&D indicator null? {0} D&D detector null? {1}, GCS null? {2}, BaseHarvestable null? {3}", _dragAndDropIndicator == null, _dragAndDropDetector == null, _config == null, _minigame == null);
                return;
            }

            // Hidden until a drag begins.
            GameObjectUtils.SetGameObjectActive(_dragAndDropIndicator, false);

            ItemConfigData toolData = _config.GetItem(_minigame.DefaultLureItemId);

            if (toolData == null)
            {
                return;
            }

            // Built once and captured by the button closure, so the popup shows the config read at
            // Setup time.
            HintDataTuple hintData = new HintDataTuple()
            {
                HintHeader = toolData.Name,
                HintDescription = toolData.Description,
                HintIconPath = toolData.IconPath,
                HintItemIds = toolData.BuildingHints
            };

            UIUtils.AddAction(_toolHintButton, () =>
            {
                if (_draggingTool) return;

                if (_panelManager == null)
                {
                    Debug.LogError("HarvestableFloatingUIItem -- Unable to access Panel manager");
                    return;
                }
                _toolHintVisible = true;
                HintsPopup popup = _panelManager.ShowPopup(PopupIdentifier.HINT_ITEM, () => { _toolHintVisible = false; }) as HintsPopup;
                if (popup != null)
                    popup.SetupHintData(hintData);
            });

            UIUtils.SetSprite(_toolIcon, toolData.IconPath);

            _dragAndDropIndicator.Setup(toolData.IconPath);

            // Removing before adding keeps each handler attached once, even when Setup runs
            // several times.
            _dragAndDropDetector.DragAndDropBegun -= OnDragAndDropBegun;
            _dragAndDropDetector.DragAndDropUpdated -= OnDragAndDropUpdated;
            _dragAndDropDetector.DragAndDropEnded -= OnDragAndDropEnded;
            _dragAndDropDetector.DragAndDropBegun += OnDragAndDropBegun;
            _dragAndDropDetector.DragAndDropUpdated += OnDragAndDropUpdated;
            _dragAndDropDetector.DragAndDropEnded += OnDragAndDropEnded;

            if (_playerDataService != null)
            {
                // Seeds the amount label with the current count instead of waiting for an
                // inventory change.
                OnInventoryChanged(_minigame.DefaultLureItemId, _playerDataService.GetItemCount(_minigame.DefaultLureItemId));
            }
        }

        private void OnDragAndDropBegun(DragAndDropInput input)
        {
            if (_dragAndDropIndicator == null) return;

            if (_panelManager != null)
            {
                // Any open hint popup is closed as soon as a drag starts.
                _panelManager.ClosePopup(PopupIdentifier.HINT_ITEM, true);
            }
            _draggingTool = true;
            GameObjectUtils.SetGameObjectActive(_dragAndDropIndicator, true);
            _dragAndDropIndicator.UpdatePosition(input);
        }

        private void OnDragAndDropUpdated(DragAndDropInput input)
        {
            if (_dragAndDropIndicator == null) return;

            // The indicator stays white only while it is over the minigame and at least one lure
            // is owned; otherwise it takes _invalidDragColor.
            bool matchedType = _minigame != null
                && input.CurrentTarget == _minigame
                && _playerDataService != null
                && _playerDataService.GetItemCount(ItemIdentifier.LURE) > 0;
            _dragAndDropIndicator.SetSpriteColor(matchedType ? Color.white : _invalidDragColor);
            _dragAndDropIndicator.UpdatePosition(input);
        }

        private void OnDragAndDropEnded(DragAndDropInput input)
        {
            if (_dragAndDropIndicator == null) return;
            
            _draggingTool = false;
            GameObjectUtils.SetGameObjectActive(_dragAndDropIndicator, false);

            // A drop anywhere else only hides the indicator.
            if (input.CurrentTarget == _minigame)
            {
                _minigame.AddLure(_player.NetworkIdentity);
            }
        }

        private void OnInventoryChanged(int itemId, int itemAmount)
        {
            if (_minigame == null) return;

            if (itemId == _minigame.DefaultLureItemId)
            {
                // Shows the count over one, so 3 gives "3/1" in white and 0 gives "0/1" in
                // _notEnoughToolsColor.
                UIUtils.SetText(_amountLabel, UIUtils.GetColoredText(string.Format("{0}/{1}", itemAmount, 1), itemAmount >= 1 ? Color.white : _notEnoughToolsColor));
            }
        }
    }
}
