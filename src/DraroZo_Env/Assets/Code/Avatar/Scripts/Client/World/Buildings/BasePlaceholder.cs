/*
 * Scene markers that stand for world objects and turn into state data for them. Awake deletes
 * every child and disables the component, so a placeholder stays inert until SpawnPreview puts a
 * rotated copy of the preview prefab under its transform, or DespawnPreview clears it again.
 * Subclasses give the Type and build state from the shared rotation and size fields.
 */
using UnityEngine;
using DraroZo.Avatar.Utils;

namespace DraroZo.Avatar
{
    public abstract partial class BasePlaceholder : MonoBehaviour
    {
        [SerializeField] protected CardinalRotationIdentifier _desiredRotation;
        [SerializeField] private GameObject _previewPrefab = null;
        [SerializeField] protected Vector2 _size;

        public abstract PlaceholderTypeIdentifier Type { get; }

        protected BasePlaceholder()
        {
            _size = Vector2.one;
        }

        private void Awake()
        {
            DespawnPreview();

            this.enabled = false;
        }

        public abstract BaseStateData GenerateStateData(long uniqueId, TileMapController tileMapController);

        public void SpawnPreview()
        {
            if (_previewPrefab == null)
            {
                Debug.LogError("BasePlaceholder -- Unable to spawn Preview from a null prefab");
                return;
            }

            // Each rotation step is a quarter turn about the up axis, so a rotation that casts to
            // 3 gives a 270 degree yaw.
            GameObject preview = GameObject.Instantiate(_previewPrefab, this.transform.position, Quaternion.Euler(Vector3.up * 90 * (int)_desiredRotation));
            preview.SetParent(this.transform, true);
        }

        public void DespawnPreview()
        {
            // DestroyImmediate removes the child at once, so childCount drops on each pass; this
            // deletes every child, not only a spawned preview.
            while(this.transform.childCount > 0)
            {
                GameObject.DestroyImmediate(this.transform.GetChild(0).gameObject);
            }
        }
    }
}
