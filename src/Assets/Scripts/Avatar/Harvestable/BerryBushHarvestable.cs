/*
 * Berry bush variant of the fruit tree that adds a regrow timer panel on clients and suppresses
 * the base floating UI and last-pick handling. SetupAsClient creates the panel hidden, and
 * OnClientUpdate then feeds it the remaining regrow time and progress each frame, showing it only
 * while _regrowing is true.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;


using DraroZo;
using DraroZo.Avatar;
using DraroZo.Avatar.Animations;
using DraroZo.Avatar.Utils;
using DraroZo.Avatar.UI;
using DraroZo.Services.Client;

using UnityEngine.AI;

namespace DraroZo.Avatar
{
    public class BerryBushHarvestable : FruitTreeHarvestable
    {
        [SerializeField]
        private BaseBuildingCanvas _berryBushUIPrefab;

        private BaseBuildingCanvas _berryBushUI;


        protected override void SetupAsClient(bool localClientReady)
        {
            base.SetupAsClient(localClientReady);

            // Both the prefab and the anchor are needed; without either the bush has no timer
            // panel and OnClientUpdate skips it.
            if (_berryBushUIPrefab != null && _floatingUIParent != null)
            {
                _berryBushUI = Instantiate(_berryBushUIPrefab, _floatingUIParent.position, Quaternion.identity);
                _berryBushUI.SetParent(_floatingUIParent, true);

                _berryBushUI.Setup(_floatingUIParent);
                // Starts hidden; OnClientUpdate turns it on once regrowth begins.
                _berryBushUI.SetGameObjectActive(false);
            }
        }

        protected override void OnClientUpdate()
        {
            base.OnClientUpdate();

            if (_berryBushUI != null)
            {
                if (_regrowing)
                {
                    _berryBushUI.UpdateTimer(RegrowTimeRemaining);
                    _berryBushUI.UpdateProgressBar(_regrowProgress);
                }

                // Visibility follows _regrowing every frame, so the panel hides as soon as
                // regrowth ends.
                _berryBushUI.SetGameObjectActive(_regrowing);
            }
        }

        protected override void HandleRpcHandleLastItemPicked(NetworkIdentity pickerIdentity, string pickerName, int pickerXp)
        {
            // do nothing
        }

        public override void Interact(PermissionsType permissions, NetworkIdentity sender)
        {
            // We don't want to do anything, as FruitTree doesn't allow us to pick it
        }

        protected override void SetFloatingUIVisibility(bool isVisible)
        {
            // The requested value is ignored, so the base floating UI stays hidden on berry
            // bushes.
            base.SetFloatingUIVisibility(false);
        }
    }
}
