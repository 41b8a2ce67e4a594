/*
 * Shows character customizations on three display models (left, center, right), stepped through as
 * a ring by the arrow buttons. Setup loads every customization from the config, puts the player's
 * current one in the center, and works out its neighbours, wrapping around at both ends of the
 * list. With exactly two customizations, the left model is hidden and the right model always shows
 * the other one. The select button saves the center customization to the player data and returns
 * to the previous panel. Pointer drags spin the center model around its vertical axis, and every
 * arrow press or selection resets that spin.
 */
using DraroZo.Avatar.Configs;
using DraroZo.Avatar.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class CharacterSelectionPanel : BasePanel
    {
        [Header("Character Selection")]
        [SerializeField] private Button _leftArrowButton;
        [SerializeField] private Button _rightArrowButton;
        [SerializeField] private Button _selectButton;

        /// <summary>
        /// Multiplied by the horizontal pointer movement and Time.deltaTime to give the drag
        /// rotation in degrees.
        /// </summary>
        [Header("Rotating Character")]
        [SerializeField] private float _characterRotationSpeed = 15f;

        [Header("Customization options")]
        [SerializeField] private GameObject _characterLeft;
        [SerializeField] private SkinnedMeshRenderer _characterRendererLeft;

        [SerializeField] private GameObject _characterCenter;
        [SerializeField] private SkinnedMeshRenderer _characterRendererCenter;

        [SerializeField] private GameObject _characterRight;
        [SerializeField] private SkinnedMeshRenderer _characterRendererRight;

        [SerializeField] protected  Animator _animatorCharacterSelection;
        

        private List<CustomizationData> _allCustomizations;
        /// <summary>
        /// Set only when exactly two customizations exist; in that mode the left index is unused
        /// and the left model stays hidden.
        /// </summary>
        private bool _useTwoCustomizationSetup = false;

        /// <summary>
        /// Indices into _allCustomizations; the center one is the customization the select button
        /// saves.
        /// </summary>
        private int _centerCustomizationIndex;
        private int _leftCustomizationIndex;
        private int _rightCustomizationIndex;

        private int _availableCustomizationsCount;

        /// <summary>
        /// Never changed here, so the reset rotation is the identity (Euler angles of zero).
        /// </summary>
        private Vector3 _characterInitialRotationVector = Vector3.zero;
        private Quaternion _characterInitialQuaternion;
        private Vector2 _prevPointerPosition;

        /// <summary>
        /// The initial rotation must be computed before SetInitialCharacterRotation runs, because
        /// that method applies it to the center model.
        /// </summary>
        public override void Setup()
        {
            base.Setup();
            // Turns the left model back on in case an earlier two-customization setup had hidden
            // it.
            DraroZo.Avatar.Utils.GameObjectUtils.SetGameObjectActive(_characterLeft, true);
            SetupCustomizations();
            _characterInitialQuaternion = Quaternion.Euler(_characterInitialRotationVector);
            SetInitialCharacterRotation();

            UIUtils.RemoveAllActions(_selectButton);
            UIUtils.AddAction(_selectButton, HandleSelectButton);
            SetUpArrowButtons();
        }

        private void SetUpArrowButtons()
        {
            UIUtils.RemoveAllActions(_leftArrowButton);
            UIUtils.AddAction(_leftArrowButton, HandleAnimationLeft);

            UIUtils.RemoveAllActions(_rightArrowButton);
            UIUtils.AddAction(_rightArrowButton, HandleAnimationRight);
        }

        private void SetupCustomizations()
        {
            _allCustomizations = _config.GetAllCustomizations();
            _availableCustomizationsCount = _allCustomizations.Count;
            _centerCustomizationIndex = _allCustomizations.FindIndex(customization => customization.CustomizationId == _playerDataService.CustomizationId);
            // If the saved customization is no longer in the config, the default one is centered
            // and also written back to the player data.
            if (_centerCustomizationIndex == -1)
            {
                _centerCustomizationIndex = _allCustomizations.FindIndex(customization => customization.CustomizationId == _config.DefaultCustomizationId);
                _playerDataService.ChangeCustomization(_config.DefaultCustomizationId);
                Debug.LogError($"Couldn't find currently used customization -- Using Player Data ");
            }

            // With one or no customizations there is nothing to browse, so the indices and models
            // are left unset.
            if (_availableCustomizationsCount <= 1)
            {
                Debug.LogError($"Unable to Customize Player -- No Customization Data available");
                return;
            }
            else if (_availableCustomizationsCount == 2)
            {
                _useTwoCustomizationSetup = true;
                GameObjectUtils.SetGameObjectActive(_characterLeft, false);
                // With two entries the right model shows whichever index the center does not hold.
                _rightCustomizationIndex = (_centerCustomizationIndex == 0) ? 1 : 0;
                SetMeshAndTexture();
                return;

            }
            else
            {
                // Neighbours wrap at the ends: with 5 entries, center 0 gives left 4 and right 1,
                // and center 4 gives left 3 and right 0.
                if (_centerCustomizationIndex == 0)
                {
                    _leftCustomizationIndex = _availableCustomizationsCount - 1;
                    _rightCustomizationIndex = _centerCustomizationIndex + 1;
                }
                else if (_centerCustomizationIndex == _availableCustomizationsCount - 1)
                {
                    _rightCustomizationIndex = 0;
                    _leftCustomizationIndex = _centerCustomizationIndex - 1;
                }
                else
                {
                    _leftCustomizationIndex = _centerCustomizationIndex - 1;
                    _rightCustomizationIndex = _centerCustomizationIndex + 1;
                }
            }
            SetMeshAndTexture();
        }

        private void HandleSelectButton()
        {
            _playerDataService.ChangeCustomization(_allCustomizations[_centerCustomizationIndex].CustomizationId);
            _panelManager.ShowPreviousPanel();
            SetInitialCharacterRotation();
        }

        /// <summary>
        /// The left arrow shifts every index down by one, wrapping around.
        /// </summary>
        private void HandleAnimationLeft()
        {
            SetInitialCharacterRotation();
            if (_useTwoCustomizationSetup)
            {
                
                _centerCustomizationIndex = (_centerCustomizationIndex == 0) ? 1 : 0;
                _rightCustomizationIndex = (_centerCustomizationIndex == 0) ? 1 : 0;
                SetMeshAndTexture();
                return;
            }
            // Adding the count before the modulo keeps the result non-negative: with 5 entries,
            // index 0 becomes (0 − 1 + 5) % 5 = 4.
            _rightCustomizationIndex = (_rightCustomizationIndex - 1 + _availableCustomizationsCount) % _availableCustomizationsCount;
            _centerCustomizationIndex = (_centerCustomizationIndex - 1 + _availableCustomizationsCount) % _availableCustomizationsCount;
            _leftCustomizationIndex = (_leftCustomizationIndex - 1 + _availableCustomizationsCount) % _availableCustomizationsCount;
            SetMeshAndTexture();
        }

        /// <summary>
        /// The right arrow shifts every index up by one, wrapping around: with 5 entries, index 4
        /// becomes 0.
        /// </summary>
        private void HandleAnimationRight()
        {
            SetInitialCharacterRotation();
            if (_useTwoCustomizationSetup)
            {

                _centerCustomizationIndex = (_centerCustomizationIndex == 0) ? 1 : 0;
                _rightCustomizationIndex = (_centerCustomizationIndex == 0) ? 1 : 0;
                SetMeshAndTexture();
                return;
            }

            _rightCustomizationIndex = (_rightCustomizationIndex + 1) % _availableCustomizationsCount;
            _centerCustomizationIndex = (_centerCustomizationIndex + 1) % _availableCustomizationsCount;
            _leftCustomizationIndex = (_leftCustomizationIndex + 1) % _availableCustomizationsCount;

            SetMeshAndTexture();
        }

        /// <summary>
        /// Copies each displayed customization's mesh and texture onto its renderer; nothing
        /// changes unless all three renderers are assigned.
        /// </summary>
        private void SetMeshAndTexture()
        {
            if (_characterRendererLeft != null && _characterRendererCenter != null && _characterRendererRight != null)
            {
                _characterRendererCenter.sharedMesh = _allCustomizations[_centerCustomizationIndex].CustomizedMesh;
                _characterRendererCenter.material.mainTexture = _allCustomizations[_centerCustomizationIndex].CustomizedTexture;

                _characterRendererRight.sharedMesh = _allCustomizations[_rightCustomizationIndex].CustomizedMesh;
                _characterRendererRight.material.mainTexture = _allCustomizations[_rightCustomizationIndex].CustomizedTexture;

                // The left renderer is skipped in two-customization mode because its index is
                // never computed there.
                if (!_useTwoCustomizationSetup)
                {
                    _characterRendererLeft.sharedMesh = _allCustomizations[_leftCustomizationIndex].CustomizedMesh;
                    _characterRendererLeft.material.mainTexture = _allCustomizations[_leftCustomizationIndex].CustomizedTexture;
                }
            }
            else
            {
                Debug.LogError($"Character Renderers are missing -- Can't change mesh and texture");
            }
        }

        private void SetInitialCharacterRotation()
        {
            if (_characterCenter != null)
            {
                _characterCenter.transform.rotation = _characterInitialQuaternion;
            }
            else
            {
                Debug.LogError($"Center character is missing -- Can't set initial rotation");
            }
        }

        public void OnPointerDown(BaseEventData eventData)
        {
            if (eventData is PointerEventData pointerEventData)
            {
                _prevPointerPosition = pointerEventData.position;
            }
        }

        /// <summary>
        /// Each drag event rotates by the horizontal movement since the last event and then stores
        /// the new position, so the turn follows the drag step by step.
        /// </summary>
        public void OnDrag(BaseEventData eventData)
        {
            if (eventData is PointerEventData pointerEventData && _characterCenter != null)
            {
                // For example, a 10-pixel move at speed 15 and a 0.02 s frame turns the model by
                // 10 × 15 × 0.02 = 3 degrees.
                _characterCenter.transform.Rotate(Vector3.down * (pointerEventData.position.x - _prevPointerPosition.x) * _characterRotationSpeed * Time.deltaTime);
                _prevPointerPosition = pointerEventData.position;
            }
        }
    }
}
