/*
 * Runs a player profile screen with two subgroups. The player info view edits name, quote and
 * avatar and shows level and XP. The camera view lets the user drag to rotate the 3D player model,
 * pick poses, cycle backgrounds and capture a screenshot. Setup needs the data service, 3D view
 * and config from the base panel; it shows the model, loads pose and background data, fills the
 * fields, builds the avatar list and opens the info view. Edits go to the player data service,
 * whose events push results back into the fields. A screenshot blends a character render over the
 * background texture, is shown as a preview, and is passed to ScreenshotManager to save.
 */
using DraroZo.Avatar.Utils;
using DraroZo.Services.Client;

#region Unity
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;
#endregion

#region System
using System.Collections.Generic;
using System.IO;
using System;
#endregion

namespace DraroZo.Avatar
{
    /// <summary>
    /// The player data service, 3D view, config and panel manager fields used throughout are
    /// inherited from BasePanel.
    /// </summary>
    public class PlayerProfilePanel : BasePanel
    {
        /// <summary>
        /// SaveScreenshot fills both placeholders with empty strings, so the name it passes to
        /// ScreenshotManager is Avatar_Screenshot_.
        /// </summary>
        const string SCREENSHOT_FILENAME_FORMAT = "Avatar_Screenshot_{0}{1}";
        const string SCREENSHOT_TIMESTAMP_FORMAT = "yyyy-MM-dd-HH-mm";
        const string FILE_EXTENSION_PNG = ".png";
        const string FILE_EXTENSION_JPG = ".jpg";
        /// <summary>
        /// Folder name handed to ScreenshotManager.SaveImage together with the screenshot name.
        /// </summary>
        const string SCREENSHOT_FOLDER_NAME = "Screenshots";
        const bool ENCODE_AS_PNG = true;

        /// <summary>
        /// ChangeSubgroup keeps exactly one of the two matching GameObjects active, and HandleBack
        /// uses the current value to decide between leaving the panel and returning to PLAYER_INFO.
        /// </summary>
        private enum PlayerProfileSubgroupIdentifier
        {
            PLAYER_INFO = 0,
            CAMERA_VIEW = 1,
        }

        [SerializeField] Button _backButton = default;
        [SerializeField] Button _settingsButton = default;
        [SerializeField] Image _background = default;

        [Header("Player Info")]
        [SerializeField] GameObject _playerInfoGroup = default;
        /// <summary>
        /// Receives XP earned inside the current level as {0} and the next level's
        /// RequiredExperience as {1}.
        /// </summary>
        [SerializeField] string _experienceTextFormat = "{0}/{1}";
        /// <summary>
        /// Used once no next level exists, with the current level's RequiredExperience in both
        /// placeholders.
        /// </summary>
        [SerializeField] string _experienceTextFormatWhenMaxedOut = "{0}/{1}";
        [SerializeField] TMP_InputField _playerNameInputField = default;
        [SerializeField] TMP_InputField _playerQuoteInputField = default;
        [SerializeField] Image _currentAvatarIcon = default;
        [SerializeField] Transform _avatarOptionParent = default;
        [SerializeField] AvatarOptionItem _avatarOptionPrefab = default;
        [SerializeField] Animator _avatarGroupAnimator = default;
        [SerializeField] Button _openAvatarGroupButton = default;
        [SerializeField] Button _closeAvatarGroupButton = default;
        [SerializeField] Button _editNameButton = default;
        [SerializeField] Button _openCameraViewButton = default;
        [SerializeField] TextMeshProUGUI _invalidPlayerNameLabel = default;

        [Space]
        [Header("XP")]
        [SerializeField] Slider _experienceBar = default;
        [SerializeField] TextMeshProUGUI _experienceLabel = default;
        [SerializeField] TextMeshProUGUI _currentLevelLabel = default;

        [Space]
        [Header("Camera View")]
        [SerializeField] GameObject _cameraViewGroup = default;
        [SerializeField] Button _changeBackgroundButton = default;
        /// <summary>
        /// Multiplies the horizontal pointer delta and Time.deltaTime in OnDrag, so larger values
        /// turn the model further per pixel dragged.
        /// </summary>
        [SerializeField] float _characterRotationSpeed = 15;
        [SerializeField] Button _togglePoseGroupButton = default;
        [SerializeField] Animator _poseGroupAnimator = default;
        [SerializeField] Image _currentPoseIcon = default;
        [SerializeField] Transform _profileAnimationItemParent = default;
        [SerializeField] ProfileAnimationItem _profileAnimationItemPrefab = default;
        [SerializeField] Button _takeScreenshotButton = default;
        [SerializeField] Button _closeScreenshotPreviewButton = default;
        [SerializeField] GameObject _screenshotPreviewGroup = default;
        [SerializeField] Image _screenshotPreviewImage = default;
        [SerializeField] Button _saveScreenshotButton = default;
        [SerializeField] Animator _screenshotAnimator = default;

        // Player Profile Subgroup
        PlayerProfileSubgroupIdentifier _currentActiveGroup;

        // Background Vars
        List<ProfileBackgroundConfigData> _profileBackgroundData;

        // Avatar Group Vars
        bool _avatarGroupOpen = false;
        /// <summary>
        /// Pooled option items that are reused in index order on each SetupAvatarOptions call, so
        /// rebuilding does not instantiate again.
        /// </summary>
        List<AvatarOptionItem> _cachedAvatarOptions;
        /// <summary>
        /// Holds the avatar picked in the list. It reaches the player data service only when the
        /// avatar group closes.
        /// </summary>
        int _currentAvatarId;

        // Camera View Vars        
        Animator _playerAnimator;
        /// <summary>
        /// Last pointer position seen, so OnDrag can rotate by the change since the previous event.
        /// </summary>
        Vector2 _prevPointerPosition;

        // Pose Group Vars
        List<ProfileAnimationConfigData> _profileAnimationData;
        /// <summary>
        /// Mirrors the pose group animator's Open bool so that TogglePoseGroup can flip it.
        /// </summary>
        bool _poseGroupOpen = false;
        List<ProfileAnimationItem> _cachedProfileAnimationItems;
        /// <summary>
        /// Last animator trigger actually set, compared by TriggerAnimation to skip repeats.
        /// </summary>
        private string _lastAnimationTriggered = null;
        /// <summary>
        /// ParameterName of the first pose entry. A Reset request is skipped while this pose is the
        /// last one triggered.
        /// </summary>
        private string _defaultAnimationParameterName = null;

        // Screenshot Vars
        Texture2D _currentScreenshot = null;
        bool _waitingForResponse = false;

        #region Unity Functions

        private void Awake()
        {
            // Each button's listeners are cleared before the handler is added, so a handler is
            // never attached twice to the same button.
            SetupButtons();

            if (_playerNameInputField != null)
            {
                // The name is committed when editing ends. Selecting either text field closes the
                // avatar group, which also commits the pending avatar choice.
                _playerNameInputField.onEndEdit.AddListener(ChangePlayerName);
                _playerNameInputField.onSelect.AddListener((string input) =>
                {
                    CloseAvatarSelectionGroup();
                });
            }

            if(_playerQuoteInputField != null)
            {
                _playerQuoteInputField.onEndEdit.AddListener(ChangePlayerQuote);
                _playerQuoteInputField.onSelect.AddListener((string input) =>
                {
                    CloseAvatarSelectionGroup();
                });
            }

            // Subscribed in Awake and removed in OnDestroy rather than on enable and disable, so
            // the fields keep updating while the panel is hidden.
            PlayerDataService.ExperienceGained += OnExperienceGained;
            PlayerDataService.PlayerNameUpdated += OnPlayerNameUpdated;
            PlayerDataService.PersonalQuoteUpdated += OnPersonalQuoteUpdated;
        }

        private void OnDisable()
        {
            // Drops any pending save callback so a save that finishes after the panel is disabled
            // is not handled here.
            ScreenshotManager.OnImageSaved -= OnImageSaved;
        }

        private void OnDestroy()
        {
            PlayerDataService.ExperienceGained -= OnExperienceGained;
            PlayerDataService.PlayerNameUpdated -= OnPlayerNameUpdated;
            PlayerDataService.PersonalQuoteUpdated -= OnPersonalQuoteUpdated;
        }
        #endregion

        #region Public Functions
        public override void Setup()
        {
            base.Setup();

            // Every later step reads these three objects. Without them the panel is left unfilled,
            // and only the error is logged.
            if (_playerDataService == null || _character3DView == null || _config == null)
            {
                Debug.LogError(string.Format("Unable to setup PlayerProfilePanel -- Missing PDS? {0}, missing Character 3D View? {1}, missing Config? {2}",
                    _playerDataService == null, _character3DView == null, _config == null));
                return;
            }

            // Each Setup starts the model from its default orientation, undoing any rotation from
            // dragging in an earlier visit.
            _character3DView.ResetRotation();

            GameObject playerModel = _character3DView.ShowCharacter(CharacterIdentifier.PLAYER);
            if (playerModel != null)
            {
                // Pose triggers go to this animator. If no model is returned, the previous value
                // is kept, and TriggerAnimation does nothing while it is null.
                _playerAnimator = playerModel.GetComponentInChildren<Animator>();
            }

            _profileAnimationData = _config.ProfileAnimationData;
            if (_profileAnimationData != null && _profileAnimationData.Count > 0)
            {
                // The first configured pose counts as the default that Reset returns to.
                _defaultAnimationParameterName = _profileAnimationData[0].ParameterName;
            }

            _profileBackgroundData = _config.ProfileBackgroundData;
            SetBackground();

            UIUtils.SetText(_playerNameInputField, _playerDataService.PlayerName);
            UIUtils.SetText(_playerQuoteInputField, _playerDataService.PersonalQuote);

            SetupAvatarOptions();

            ChangeSubgroup(PlayerProfileSubgroupIdentifier.PLAYER_INFO);
            // Previous and current values are the same, so the handler only draws the stored level
            // and XP.
            OnExperienceGained(_playerDataService.CurrentExperience, _playerDataService.CurrentExperience, _playerDataService.PlayerLevel, _playerDataService.PlayerLevel);
        }
        #endregion

        #region Private Functions
        private void SetupButtons()
        {
            UIUtils.RemoveAllActions(_backButton);
            UIUtils.AddAction(_backButton, HandleBack);

            UIUtils.RemoveAllActions(_settingsButton);
            UIUtils.AddAction(_settingsButton, OpenSettings);

            UIUtils.RemoveAllActions(_openAvatarGroupButton);
            UIUtils.AddAction(_openAvatarGroupButton, ToggleAvatarSelectionGroup);

            UIUtils.RemoveAllActions(_closeAvatarGroupButton);
            UIUtils.AddAction(_closeAvatarGroupButton, CloseAvatarSelectionGroup);

            UIUtils.RemoveAllActions(_editNameButton);
            UIUtils.AddAction(_editNameButton, EditName);

            UIUtils.RemoveAllActions(_changeBackgroundButton);
            UIUtils.AddAction(_changeBackgroundButton, ChangeBackground);

            UIUtils.RemoveAllActions(_togglePoseGroupButton);
            UIUtils.AddAction(_togglePoseGroupButton, TogglePoseGroup);

            UIUtils.RemoveAllActions(_openCameraViewButton);
            UIUtils.AddAction(_openCameraViewButton, () => { ChangeSubgroup(PlayerProfileSubgroupIdentifier.CAMERA_VIEW); });

            UIUtils.RemoveAllActions(_takeScreenshotButton);
            UIUtils.AddAction(_takeScreenshotButton, TakeScreenshot);

            UIUtils.RemoveAllActions(_closeScreenshotPreviewButton);
            UIUtils.AddAction(_closeScreenshotPreviewButton, CloseScreenshotPreview);

            UIUtils.RemoveAllActions(_saveScreenshotButton);
            UIUtils.AddAction(_saveScreenshotButton, SaveScreenshot);
        }

        private void SetBackground()
        {
            // CurrentProfileBackgroundId indexes _profileBackgroundData directly, so it must lie
            // in 0..Count-1. Otherwise the sprite is left unchanged and an error is logged.
            if (_profileBackgroundData == null || _playerDataService.CurrentProfileBackgroundId < 0 || _playerDataService.CurrentProfileBackgroundId >= _profileBackgroundData.Count)
            {
                Debug.LogError(string.Format("Failed to set Profile Background -- Missing Data? {0} CurrentId: {1}", _profileBackgroundData == null, _playerDataService.CurrentProfileBackgroundId));
                return;
            }

            UIUtils.SetSprite(_background, _profileBackgroundData[_playerDataService.CurrentProfileBackgroundId].BackgroundPath);
        }

        private void HandleBack()
        {
            // From the info view, Back leaves the panel. From the camera view, it returns to the
            // info view.
            if (_currentActiveGroup == PlayerProfileSubgroupIdentifier.PLAYER_INFO)
            {
                if (_panelManager != null)
                {
                    _panelManager.ShowPreviousPanel();
                }
            }
            else
            {
                ChangeSubgroup(PlayerProfileSubgroupIdentifier.PLAYER_INFO);
            }
        }

        private void OpenSettings()
        {
            if (_panelManager != null)
            {
                _panelManager.ShowPanel(
                    PanelViewIdentifier.PLAYER_SETTINGS_MENU_PANEL,
                    true, true, true);
            }
        }

        private void ChangeSubgroup(PlayerProfileSubgroupIdentifier groupId)
        {
            // The group is stored before the setup methods run because they and HandleBack read
            // it.
            _currentActiveGroup = groupId;

            GameObjectUtils.SetGameObjectActive(_playerInfoGroup, _currentActiveGroup == PlayerProfileSubgroupIdentifier.PLAYER_INFO);
            GameObjectUtils.SetGameObjectActive(_cameraViewGroup, _currentActiveGroup == PlayerProfileSubgroupIdentifier.CAMERA_VIEW);

            switch (_currentActiveGroup)
            {
                case PlayerProfileSubgroupIdentifier.PLAYER_INFO:
                    SetupPlayerInfoGroup();
                    break;
                case PlayerProfileSubgroupIdentifier.CAMERA_VIEW:
                    SetupCameraViewGroup();
                    break;
            }
        }

        private void TriggerAnimation(string parameterName)
        {
            // Repeating the last trigger is skipped. Reset is also skipped while the default pose
            // is last, since that pose is already showing. For example, with poses [Idle, Wave],
            // after Idle a Reset request is ignored, while after Wave it is sent.
            if (_lastAnimationTriggered == parameterName || (_lastAnimationTriggered == _defaultAnimationParameterName && parameterName == "Reset"))
            {
                return;
            }

            if (_playerAnimator != null)
            {
                _playerAnimator.SetTrigger(parameterName);
                // The trigger is recorded only when it is actually set, so a missing animator
                // never blocks a later request.
                _lastAnimationTriggered = parameterName;
            }
        }
        #endregion

        #region Player Info Group
        /// <summary>
        /// Entering the info view hides the name error, closes the avatar list without committing a
        /// choice, returns the model to its default pose and discards any screenshot preview.
        /// </summary>
        private void SetupPlayerInfoGroup()
        {
            // Reset player name error message 
            GameObjectUtils.SetGameObjectActive(_invalidPlayerNameLabel, false);

            // Close avatar group
            _avatarGroupOpen = false;
            if (_avatarGroupAnimator != null)
            {
                _avatarGroupAnimator.SetBool("Open", false);
            }

            TriggerAnimation("Reset");
            CloseScreenshotPreview();
        }

        private void ToggleAvatarSelectionGroup()
        {
            // Reset player name error message 
            GameObjectUtils.SetGameObjectActive(_invalidPlayerNameLabel, false);

            // Closing through this toggle commits the chosen avatar, while opening it sends
            // nothing.
            _avatarGroupOpen = !_avatarGroupOpen;

            if (_avatarGroupAnimator != null)
            {
                _avatarGroupAnimator.SetBool("Open", _avatarGroupOpen);
            }

            if (!_avatarGroupOpen && _playerDataService != null)
            {
                _playerDataService.ChangeAvatarId(_currentAvatarId);
            }
        }

        private void CloseAvatarSelectionGroup()
        {
            // Reset player name error message 
            GameObjectUtils.SetGameObjectActive(_invalidPlayerNameLabel, false);

            _avatarGroupOpen = false;
            if (_avatarGroupAnimator != null)
            {
                _avatarGroupAnimator.SetBool("Open", false);
            }

            if (_playerDataService != null)
            {
                _playerDataService.ChangeAvatarId(_currentAvatarId);
            }
        }

        /// <summary>
        /// Pooled items are reused by position, and new ones are created only when more are needed.
        /// For example, with 3 cached items and 5 avatars, items 0 to 2 are reused and two new ones
        /// are added. With 2 avatars, items 2 and beyond are hidden.
        /// </summary>
        private void SetupAvatarOptions()
        {
            if (_cachedAvatarOptions == null)
            {
                _cachedAvatarOptions = new List<AvatarOptionItem>();
            }

            List<AvatarTuple> playerAvatars = _config.GetAllPlayerAvatars();
            if (playerAvatars == null || playerAvatars.Count == 0)
            {
                return;
            }

            int numSetup = 0;
            AvatarTuple currentTuple = null;
            for (int i = 0; i < playerAvatars.Count; i++)
            {
                // If several entries share the player's avatar id, the last match is kept. If none
                // matches, currentTuple stays null and SelectAvatar does nothing.
                if (playerAvatars[i].AvatarId == _playerDataService.AvatarId)
                {
                    currentTuple = playerAvatars[i];
                }

                AvatarOptionItem item;
                if (numSetup < _cachedAvatarOptions.Count)
                {
                    item = _cachedAvatarOptions[numSetup];
                }
                else
                {
                    item = Instantiate<AvatarOptionItem>(_avatarOptionPrefab);
                    if (item != null)
                    {
                        GameObjectUtils.SetParent(item, _avatarOptionParent, false);
                        _cachedAvatarOptions.Add(item);
                    }
                }

                GameObjectUtils.SetGameObjectActive(item, true);
                if (item != null)
                {
                    // numSetup advances only when Setup succeeds, so the same pooled item is
                    // reused for the next avatar instead of leaving a gap.
                    if (item.Setup(playerAvatars[i], SelectAvatar))
                    {
                        numSetup++;
                    }
                }
            }

            // Items beyond the successfully set up count are hidden so that stale options from an
            // earlier, longer list do not show.
            for (int i = numSetup; i < _cachedAvatarOptions.Count; i++)
            {
                GameObjectUtils.SetGameObjectActive(_cachedAvatarOptions[i], false);
            }

            SelectAvatar(currentTuple);
        }

        /// <summary>
        /// Updates only the icon, the local id and the selection marks. The player data service
        /// hears of the change when the avatar group closes.
        /// </summary>
        private void SelectAvatar(AvatarTuple avatarData)
        {
            if (avatarData == null)
            {
                return;
            }

            UIUtils.SetSprite(_currentAvatarIcon, avatarData.SmallAvatarIconPath);
            _currentAvatarId = avatarData.AvatarId;

            HandleAvatarSelectionIndicators();
        }

        private void HandleAvatarSelectionIndicators()
        {
            if (_cachedAvatarOptions == null || _cachedAvatarOptions.Count == 0)
            {
                return;
            }

            for (int i = 0; i < _cachedAvatarOptions.Count; i++)
            {
                // Each item receives the selected id, and ToggleSelectionIndicator decides from it
                // whether to mark itself.
                _cachedAvatarOptions[i].ToggleSelectionIndicator(_currentAvatarId);
            }
        }

        /// <summary>
        /// Focuses the name field. The change is committed through the field's onEndEdit listener
        /// registered in Awake.
        /// </summary>
        private void EditName()
        {
            if (_playerNameInputField != null)
            {
                _playerNameInputField.Select();
            }
        }

        private void ChangePlayerName(string playerName)
        {
            if (_playerDataService != null)
            {
                _playerDataService.ChangePlayername(playerName);
            }
        }

        private void ChangePlayerQuote(string quote)
        {
            if(_playerDataService != null)
            {
                _playerDataService.ChangePersonalQuote(quote);
            }
        }
        #endregion

        #region Camera View Group
        /// <summary>
        /// The pose list is rebuilt and collapsed each time the camera view opens, and the model
        /// returns to its default pose with no preview left from before.
        /// </summary>
        private void SetupCameraViewGroup()
        {
            TriggerAnimation("Reset");
            SetupPoseGroup();
            ClosePoseGroup();
            CloseScreenshotPreview();
        }

        /// <summary>
        /// Records where a drag starts so the first OnDrag measures from here, and collapses the
        /// pose list. Events that are not PointerEventData are ignored.
        /// </summary>
        public void OnPointerDown(BaseEventData eventData)
        {
            PointerEventData pointerEventData = eventData as PointerEventData;
            if (pointerEventData != null)
            {
                _prevPointerPosition = pointerEventData.position;
                ClosePoseGroup();
            }
        }
        public void OnDrag(BaseEventData eventData)
        {
            PointerEventData pointerEventData = eventData as PointerEventData;
            if (pointerEventData != null && _character3DView != null)
            {
                // Only horizontal movement counts. For example, a 20 pixel move right at speed 15
                // and deltaTime 0.016 passes (0, -4.8, 0) to RotateCharacter.
                _character3DView.RotateCharacter(Vector3.down * (pointerEventData.position.x - _prevPointerPosition.x) * _characterRotationSpeed * Time.deltaTime);
                _prevPointerPosition = pointerEventData.position;
            }
        }

        /// <summary>
        /// Same pooling as SetupAvatarOptions. Items are reused by position, created when short,
        /// and hidden past the count that set up successfully.
        /// </summary>
        private void SetupPoseGroup()
        {
            if (_cachedProfileAnimationItems == null)
            {
                _cachedProfileAnimationItems = new List<ProfileAnimationItem>();
            }

            if (_profileAnimationData == null || _profileAnimationData.Count == 0)
            {
                return;
            }

            int numSetup = 0;
            ProfileAnimationItem item = null;
            for (int i = 0; i < _profileAnimationData.Count; i++)
            {
                if (numSetup < _cachedProfileAnimationItems.Count)
                {
                    item = _cachedProfileAnimationItems[numSetup];
                }
                else
                {
                    item = Instantiate<ProfileAnimationItem>(_profileAnimationItemPrefab);
                    if (item != null)
                    {
                        GameObjectUtils.SetParent(item, _profileAnimationItemParent, false);
                        _cachedProfileAnimationItems.Add(item);
                    }
                }

                GameObjectUtils.SetGameObjectActive(item, true);
                if (item != null)
                {
                    if (item.Setup(_profileAnimationData[i], SelectAnimationPose))
                    {
                        numSetup++;
                    }
                }
            }

            for (int i = numSetup; i < _cachedProfileAnimationItems.Count; i++)
            {
                GameObjectUtils.SetGameObjectActive(_cachedProfileAnimationItems[i], false);
            }
        }

        /// <summary>
        /// Only shows or hides the list, since the pose items are built in SetupPoseGroup.
        /// </summary>
        private void TogglePoseGroup()
        {
            _poseGroupOpen = !_poseGroupOpen;

            if (_poseGroupAnimator != null)
            {
                _poseGroupAnimator.SetBool("Open", _poseGroupOpen);
            }
        }

        private void ClosePoseGroup()
        {
            _poseGroupOpen = false;
            if (_poseGroupAnimator != null)
            {
                _poseGroupAnimator.SetBool("Open", false);
            }
        }

        /// <summary>
        /// Picking a pose updates the shown icon. TriggerAnimation ignores the pick if that pose
        /// was the last one triggered.
        /// </summary>
        private void SelectAnimationPose(ProfileAnimationConfigData animationData)
        {
            if (animationData == null)
            {
                return;
            }

            UIUtils.SetSprite(_currentPoseIcon, animationData.IconPath);
            TriggerAnimation(animationData.ParameterName);
        }

        private void ChangeBackground()
        {
            if (_profileBackgroundData == null)
            {
                return;
            }

            ClosePoseGroup();

            // Cycles through the backgrounds and wraps to the first. For example, with 3
            // backgrounds, id 2 becomes (2 + 1) % 3 = 0. The new id is written to the player data
            // service so it persists beyond this panel.
            _playerDataService.CurrentProfileBackgroundId = (_playerDataService.CurrentProfileBackgroundId + 1) % _profileBackgroundData.Count;
            SetBackground();
        }

        private void TakeScreenshot()
        {
            // The background sprite sets the output size, and the render camera's target supplies
            // the depth and format, so all of them must exist before capturing.
            if (_background == null || _background.sprite == null || _character3DView == null || _character3DView.RenderCam == null || _character3DView.RenderCam.targetTexture == null)
            {
                Debug.LogError("Unable to take screenshot");
                return;
            }

            if (_screenshotAnimator != null)
            {
                _screenshotAnimator.SetTrigger("TakeScreenshot");
            }

            // The capture is made at the background texture's own size so that the two pixel
            // arrays line up one to one during the merge.
            int textureHeight = _background.sprite.texture.height;
            int textureWidth = _background.sprite.texture.width;

            // Capture Character
            RenderTexture activeRenderTexture = RenderTexture.active;
            RenderTexture cameraRenderTexture = _character3DView.RenderCam.targetTexture;
            // The temporary target copies the camera target's depth and format but uses the
            // background's size, so the camera's own texture is left untouched.
            RenderTexture tempRenderTexture = new RenderTexture(textureWidth, textureHeight, cameraRenderTexture.depth, cameraRenderTexture.format);

            tempRenderTexture.Create();
            // ReadPixels reads from RenderTexture.active, so the temporary target has to be active
            // when the camera renders and the pixels are read.
            RenderTexture.active = tempRenderTexture;
            _character3DView.RenderCam.targetTexture = tempRenderTexture;
            _character3DView.RenderCam.Render();

            Texture2D characterBackgroundTexture = new Texture2D(textureWidth, textureHeight);
            // Pixels are copied into a CPU-side texture before the camera target and the active
            // target are restored below.
            characterBackgroundTexture.ReadPixels(new Rect(0, 0, textureWidth, textureHeight), 0, 0);
            _character3DView.RenderCam.targetTexture = cameraRenderTexture;
            RenderTexture.active = activeRenderTexture;
            tempRenderTexture.Release();
            Destroy(tempRenderTexture);

            // Merge Background and Character
            Color[] backgroundPixels = _background.sprite.texture.GetPixels();
            // GetPixels on the background requires its texture to be readable. Both arrays have
            // width × height entries in the same order, so index i refers to the same pixel in
            // each.
            Color[] characterAndBackgroundPixels = characterBackgroundTexture.GetPixels();
            Destroy(characterBackgroundTexture);

            for (int i = 0; i < backgroundPixels.Length; i++)
            {
                // The character's alpha blends it over the background. For example, with a = 0.25,
                // background red 0.8 and character red 0.0, the result is 0.8 + (0.0 − 0.8) × 0.25
                // = 0.6. Output alpha is always 1, so the image is opaque.
                float a = characterAndBackgroundPixels[i].a;
                backgroundPixels[i] = new Color(
                    Mathf.Lerp(backgroundPixels[i].r, characterAndBackgroundPixels[i].r, a),
                    Mathf.Lerp(backgroundPixels[i].g, characterAndBackgroundPixels[i].g, a),
                    Mathf.Lerp(backgroundPixels[i].b, characterAndBackgroundPixels[i].b, a),
                    1);
            }

            // Create texture and show preview image
            _currentScreenshot = new Texture2D(textureWidth, textureHeight);
            // Apply uploads the merged pixels so the sprite built from this texture shows them.
            _currentScreenshot.SetPixels(backgroundPixels);
            _currentScreenshot.Apply();

            // The sprite covers the whole texture with a centred pivot and becomes the preview
            // image.
            Sprite previewSprite = Sprite.Create(_currentScreenshot, new Rect(0, 0, textureWidth, textureHeight), new Vector2(0.5f, 0.5f));
            UIUtils.SetSprite(_screenshotPreviewImage, previewSprite);
            GameObjectUtils.SetGameObjectActive(_screenshotPreviewGroup, true);
        }

        /// <summary>
        /// Hides the preview and destroys the screenshot texture, so the current capture is gone
        /// once this runs.
        /// </summary>
        private void CloseScreenshotPreview()
        {
            GameObjectUtils.SetGameObjectActive(_screenshotPreviewGroup, false);

            if (_currentScreenshot != null)
            {
                DestroyImmediate(_currentScreenshot);
            }
        }

        private void SaveScreenshot()
        {
            try
            {
                // Both placeholders are empty, so no timestamp or extension is added to the name.
                string screenshotName = string.Format(SCREENSHOT_FILENAME_FORMAT, string.Empty, string.Empty);
                // Subscribing before SaveImage means the handler is attached even if the result is
                // reported during the call. OnImageSaved removes itself, so each save gets one
                // callback.
                ScreenshotManager.OnImageSaved += OnImageSaved;
                ScreenshotManager.SaveImage(_currentScreenshot, screenshotName, SCREENSHOT_FOLDER_NAME, "png");
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("Failed to Save Screenshot: {0}", e.Message));
                CloseScreenshotPreview();
            }
        }

        private void OnImageSaved(string resultPath)
        {
            ScreenshotManager.OnImageSaved -= OnImageSaved;

            // DENIED and TIMEOUT are treated as failures, and any other result is taken as the
            // saved path.
            if (resultPath == "DENIED" || resultPath == "TIMEOUT")
            {
                Debug.LogError("Failed to save screenshot");
            }
            else
            {
                Debug.Log(string.Format("Successfully saved screenshot to {0}", resultPath));
            }
            // The preview closes and its texture is destroyed whether the save succeeded or not.
            CloseScreenshotPreview();
        }
        #endregion

        #region Events
        /// <summary>
        /// Only currentLevel and currentXp are used. Level data lookups decide whether to show
        /// progress, a full bar with the maxed text, or a full bar with no text.
        /// </summary>
        private void OnExperienceGained(int previousXp, int currentXp, int previousLevel, int currentLevel)
        {
            if (_config == null)
            {
                Debug.LogError("PlayerProfilePanel -- Unable to access GCS");
                return;
            }

            UIUtils.SetText(_currentLevelLabel, currentLevel.ToString());

            PlayerLevelConfigData currentLevelData = _config.GetPlayerLevelData(currentLevel);
            PlayerLevelConfigData nextLevelData = _config.GetPlayerLevelData(currentLevel + 1);

            // With no data for the current level, the bar is shown full and the label is cleared.
            if (currentLevelData == null)
            {
                UIUtils.SetFill(_experienceBar, 1);
                UIUtils.SetText(_experienceLabel, string.Empty);
                return;
            }

            // With no next level, the player is treated as maxed out, and the bar is shown full.
            if (nextLevelData == null)
            {
                UIUtils.SetFill(_experienceBar, 1);
                UIUtils.SetText(_experienceLabel, string.Format(_experienceTextFormatWhenMaxedOut, currentLevelData.RequiredExperience, currentLevelData.RequiredExperience));
                return;
            }

            // currentXp is turned into XP earned within the level. For example, with
            // CumulativeExperience 300, currentXp 450 and next RequiredExperience 200, the label
            // gets 150 and 200, and the bar fill is 150 / 200 = 0.75.
            currentXp -= currentLevelData.CumulativeExperience;
            UIUtils.SetText(_experienceLabel, string.Format(_experienceTextFormat, currentXp, nextLevelData.RequiredExperience));

            // Clamp01 holds the fill between 0 and 1 when the XP within the level is negative or
            // exceeds the next level's requirement.
            float currentXpProgress = Mathf.Clamp01(currentXp / (float)nextLevelData.RequiredExperience);
            UIUtils.SetFill(_experienceBar, currentXpProgress);
        }

        private void OnPlayerNameUpdated(PlayerNameUpdateResultTuple result)
        {
            UIUtils.SetText(_playerNameInputField, result.PlayerName);
            // The field shows the name the service returned. The error label is shown for any
            // result other than SUCCESSFUL, with its message from UIUtils.
            GameObjectUtils.SetGameObjectActive(_invalidPlayerNameLabel, result.Result != PlayerNameChangeResultIdentifier.SUCCESSFUL);
            UIUtils.SetText(_invalidPlayerNameLabel, UIUtils.GetPlayerNameErrorMessage(result.Result));
        }

        private void OnPersonalQuoteUpdated(PlayerProfile playerProfile)
        {
            // The text is read back from the service rather than from the event argument.
            UIUtils.SetText(_playerQuoteInputField, _playerDataService.PersonalQuote);
        }
        #endregion
    }
}
