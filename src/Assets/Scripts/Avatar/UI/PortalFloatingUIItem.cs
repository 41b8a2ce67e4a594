/*
 * Floating prompt shown over a portal building that offers to move the player between the home and
 * common instances. OnOpen picks the description text from the current instance type and binds the
 * go-to button. It fails if the base open fails or if no player exists.
 */
using DraroZo.Services.Client;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.BuildingActivity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public class PortalFloatingUIItem : BaseBuildingUI
    {
        [SerializeField] private Button _goToButton;
        [SerializeField] private TextMeshProUGUI _descriptionLabel;

        [SerializeField] private string _toHomeDescriptionText = "Do you want to\nreturn home?";
        [SerializeField] private string _toCommonAreaDescriptionText = "Do you want to go\nto common town?";

        [SerializeField] private float _minScale = 1.2f;
        /// <summary>
        /// Exposes the serialized _minScale as the minimum floating UI scale used by the base
        /// class.
        /// </summary>
        protected override float _minimumFloatingUIScale
        {
            get { return _minScale; }
        }

        protected override bool OnOpen(BaseBuilding building)
        {
            if (!base.OnOpen(building)) return false;

            if (_playerSpawner == null || _playerSpawner.Player == null)
            {
                Debug.LogError("PortalFloatingUIItem - Player is null");
                return false;
            }

            bool isInCommonArea = _levelInstanceService.CurrentInstanceType == InstanceType.COMMON;

            if (!isInCommonArea)
            {
                UIUtils.SetText(_descriptionLabel, _toCommonAreaDescriptionText);
            }
            else
            {
                UIUtils.SetText(_descriptionLabel, _toHomeDescriptionText);
                // In the common area the home instance change is added before UsePortal; elsewhere
                // only UsePortal is bound.
                UIUtils.AddAction(_goToButton, _levelInstanceService.ChangeToHomeInstance);
            }

            UIUtils.AddAction(_goToButton, _playerSpawner.Player.UsePortal);

            return true;
        }
    }
}
