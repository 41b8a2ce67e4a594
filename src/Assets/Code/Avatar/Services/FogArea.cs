/*
 * Marks a box-shaped fog region in the scene and keeps it registered with the scene's
 * WorldFogEffect while the component is enabled. Its color, smoothness and size offset are set in
 * the inspector and exposed read-only.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
    [RequireComponent(typeof(BoxCollider))]
    public partial class FogArea : AvatarMonoBehaviour
    {
        private BoxCollider             _boxCollider;
        private WorldFogEffect          _fogHandlerReference;

        [SerializeField]
        private Color                   _color = Color.white;

        /// <summary>
        /// The inspector slider limits smoothness to between 0.001 and 1.
        /// </summary>
        [SerializeField, Range(0.001f, 1)]
        private float                    _smoothness = 0.5f;

        [SerializeField]
        private Vector3                 _sizeOffset;

        public Vector3 SizeOffset
        {
            get
            {
                return _sizeOffset;
            }
        }

        public Color Color
        {
            get
            {
                return _color;
            }
        }

        public float Smoothness
        {
            get
            {
                return _smoothness;
            }
        }

        public BoxCollider BoxCollider
        {
            get
            {
                // Cached on first access; RequireComponent ensures a BoxCollider is present on the
                // same object.
                if (_boxCollider == null)
                {
                    _boxCollider = GetComponent<BoxCollider>();
                }

                return _boxCollider;
            }
        }

        private WorldFogEffect _fogHandler
        {
            get
            {
                if(_fogHandlerReference == null)
                {
                    // Searched lazily and cached. While no WorldFogEffect exists, every access
                    // repeats the scene-wide search.
                    _fogHandlerReference = FindObjectOfType<WorldFogEffect>();
                }

                return _fogHandlerReference;
            }
        }

        /// <summary>
        /// If no WorldFogEffect exists at enable time, the area stays unregistered until it is next
        /// enabled.
        /// </summary>
        private void OnEnable()
        {
            if (_fogHandler != null)
            {
                _fogHandler.RegisterFogArea(this);
            }
        }

        /// <summary>
        /// Mirrors OnEnable so a disabled area drops out of the fog handler's set.
        /// </summary>
        private void OnDisable()
        {
            if (_fogHandler != null)
            {
                _fogHandler.UnregisterFogArea(this);
            }
        }
    }
}
