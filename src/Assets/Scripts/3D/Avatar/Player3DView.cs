/*
 * Applies a customization to the character model by looking up a mesh and texture for a
 * customization id and swapping them onto the renderer. It runs once at startup and again whenever
 * the static customization-updated event fires, and repeated ids are ignored.
 */
using DraroZo.Services.Client;
using UnityEngine;

namespace DraroZo.Avatar
{
    public class Player3DView : AvatarMonoBehaviour
    {
        [SerializeField]
        private Renderer _characterRenderer;

        /// <summary>
        /// Taken from Renderer.material, which gives this renderer its own material instance, so
        /// changing its texture leaves other renderers sharing the asset untouched.
        /// </summary>
        private Material _characterMaterial;

        private int _currentCustomizationId;

        private void Awake()
        {
            if (_characterRenderer != null)
            {
                _characterMaterial = _characterRenderer.material;
            }

            // -1 means nothing has been applied yet, so the first real id passes the equality
            // check.
            _currentCustomizationId = -1;

            if (_playerDataService != null)
            {
                CustomizeCharacter(_playerDataService.CustomizationId);
            }

            PlayerDataService.CustomizationUpdated += OnCustomizationUpdated;
        }

        private void OnDestroy()
        {
            PlayerDataService.CustomizationUpdated -= OnCustomizationUpdated;
        }

        private void OnCustomizationUpdated(PlayerProfile playerProfile)
        {
            CustomizeCharacter(playerProfile.CustomizationId);
        }

        private void CustomizeCharacter(int customizationId)
        {
            if (_characterMaterial == null)
			{
                return;
			}
            if (customizationId == _currentCustomizationId)
			{
                return;
			}
            if (_config == null)
			{
                return;
			}

            CustomizationData data = _config.GetCustomizationData(customizationId);

            if (data == null
                || (data.CustomizedTexture == null || data.CustomizedMesh == null))
			{
                return;
			}

            // Recorded only after valid data is found, so a failed lookup leaves that id open to a
            // later retry.
            _currentCustomizationId = customizationId;

            _characterRenderer.GetComponent<SkinnedMeshRenderer>().sharedMesh = data.CustomizedMesh;

            _characterMaterial.mainTexture = data.CustomizedTexture;
        }
    }
}
