/*
 * Shows a free/total builder count, such as 2/3, for the builder houses in the level. When the
 * player owns the level, or no level service exists, the label stays hidden while a coroutine
 * counts the builder houses and how many are free. The coroutine then subscribes to construction
 * and builder-status events and shows the label. In the other case the label shows the counts
 * already held. The counts are static, so every instance shares them and they outlast the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public class BuilderStatusInfo : AvatarMonoBehaviour
	{
        #region *** Editor Exposed ***

        [SerializeField]
        private TextMeshProUGUI _builderAmountLabel;

        #endregion

        #region *** Monobehaviour ***

        private void Start()
        {
            // Permission is tested as a bit flag: the OWN bit being set, together with any other
            // bits, counts as owning.
            if (_levelInstanceService == null || ((_levelInstanceService.CurrentPermissions & PermissionsType.OWN) == PermissionsType.OWN))
            {
                _builderAmountLabel.SetGameObjectActive(false);
                StartCoroutine(SetupRoutine());
            }
            else
            {
                _builderAmountLabel.SetGameObjectActive(true);
                UpdateLabel();
            }
        }

        private void OnDestroy()
        {
            BaseBuilding.BuildingConstructionComplete -= OnBuildingConstructionComplete;
            BuilderBuilding.BuilderStatusChanged -= OnBuilderStatusChanged;
        }

        #endregion

        #region *** Private Methods ***

        private void OnBuildingConstructionComplete(BaseBuilding building)
        {
            if(building.BuildingId == (int) BuildingIdentifier.BUILDER_HOUSE)
            {
                // A finished builder house raises only the total; the free count changes only when
                // a builder status event arrives.
                _maxAmountOfBuilders++;
            }

            UpdateLabel();
        }

        private void OnBuilderStatusChanged(bool isFree)
        {
            if(isFree)
            {
                _amountOfFreeBuilders++;
            }
            else
            {
                _amountOfFreeBuilders--;
            }

            // Clamping keeps the count within 0..total. With 3 of 3 free, an extra free event
            // still reads 3/3, and a busy event at 0 stays at 0.
            _amountOfFreeBuilders = Mathf.Clamp(_amountOfFreeBuilders, 0, _maxAmountOfBuilders);
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            UIUtils.SetText(_builderAmountLabel, string.Format("{0}/{1}", _amountOfFreeBuilders, _maxAmountOfBuilders));
        }

        private IEnumerator SetupRoutine()
        {
            // The builders are counted only after two frame ends have passed.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();


            List<BuilderBuilding> allBuilderBuildings = BaseBuilding.GetAllBuildingsOfType<BuilderBuilding>(BuildingIdentifier.BUILDER_HOUSE);
            _maxAmountOfBuilders = allBuilderBuildings.Count;
            _amountOfFreeBuilders = 0;
            for (int i = 0; i < allBuilderBuildings.Count; i++)
            {
                // A builder counts as free when its remaining time is zero or negative.
                if(allBuilderBuildings[i].GetTimeUntilFree().TotalSeconds <= 0.0)
                {
                    _amountOfFreeBuilders++;
                }
            }
            UpdateLabel();
            // The handlers are added only after the count is set, and from then on they adjust it
            // one event at a time.
            BaseBuilding.BuildingConstructionComplete += OnBuildingConstructionComplete;
            BuilderBuilding.BuilderStatusChanged += OnBuilderStatusChanged;
            _builderAmountLabel.SetGameObjectActive(true);
        }

        #endregion

        #region *** Private Fields ***
        /// <summary>
        /// Static fields are shared by every instance and keep their values across scene loads
        /// until the next setup overwrites them.
        /// </summary>
        private static int _amountOfFreeBuilders;
        private static int _maxAmountOfBuilders;
        #endregion
    }
}
