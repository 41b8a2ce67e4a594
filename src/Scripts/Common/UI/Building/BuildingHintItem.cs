using UnityEngine;
using UnityEngine.UI;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{

    /// <summary>
    /// Represents container that shows the icon of the hinted building and the hint label
    /// in the HintBuildingPanel.
    /// </summary>
    public class BuildingHintItem : AvatarMonoBehaviour
    {

        #region SerializedFields

        [SerializeField] private Image _hintedBuildingIcon;

        #endregion

        public bool Setup(int hintedBuildingId)
        {
            if (_config == null)
            {
                Debug.LogError("Unable to Setup Hint Item -- No access to Config");
                return false;
            }

            BuildingConfigData buildingData = _config.GetBuilding(hintedBuildingId);
            if (buildingData == null)
            {
                return false;
            }

            _hintedBuildingIcon.SetSprite(buildingData.IconPath);
            return true;
        }
    }
}
