/*
 * Applies a tint colour to a set of renderers and re-applies it in LateUpdate whenever
 * CurrentColor differs from the last colour applied. Awake applies the serialized tint once, and
 * SetMaterial can replace every material slot on the same renderers.
 */
using UnityEngine;
using Serialization = UnityEngine.Serialization;

namespace DraroZo.Avatar
{
    public class TintHandler : MonoBehaviour
    {
        #region *** Editor Exposed Fields ***

        [SerializeField]
        [Serialization.FormerlySerializedAs("ChangeList")]
        private Renderer[] _renderers;
        #endregion

        #region *** Public Properties ***

        public Renderer[] Renderers
        {
            get { return _renderers; }
        }
        #endregion

        #region *** Monobehaviour ***
        private void Awake()
        {
            UpdateColors();
        }
        #endregion

        #region *** Public Methods ***

        /// <summary>
        /// A new colour takes effect in the next LateUpdate, not immediately.
        /// </summary>
        public Color CurrentColor
        {
            set { _currentColor = value; }
            get { return _currentColor; }
        }
        #endregion

        #region *** Hidden Fields ***

        [SerializeField]
        [Serialization.FormerlySerializedAs("Tint")]
        private Color _currentColor = Color.white;
        /// <summary>
        /// Last colour passed to the renderers, compared each LateUpdate to detect a change.
        /// </summary>
        private Color _previousColor;
        #endregion

        #region *** Hidden Properties ***

        private void LateUpdate()
        {
            if (_currentColor != _previousColor)
            {
                UpdateColors();
            }
        }
        #endregion

        #region *** Hidden Methods ***

        public void SetRenderers(Renderer[] newRenderers)
        {
            _renderers = newRenderers;
        }

        /// <summary>
        /// Renderer.materials returns a copy of the array, so the slots are filled on that copy and
        /// then written back. Every slot of every renderer gets the same material.
        /// </summary>
        public void SetMaterial(Material newMaterial)
        {
            if (newMaterial == null || _renderers == null || _renderers.Length == 0)
            {
                return;
            }

            foreach (Renderer rend in _renderers)
            {
                Material[] mats = rend.materials;
                for (int i = 0; i < mats.Length; ++i)
                {
                    mats[i] = newMaterial;
                }

                rend.materials = mats;
            }
        }

        private void UpdateColors()
        {
            // The colour is recorded before the empty check, so a handler with no renderers does
            // not retry every frame.
            _previousColor = _currentColor;

            if (_renderers == null || _renderers.Length == 0)
            {
                return;
            }

            foreach (Renderer rend in _renderers)
            {
                if (rend == null)
                {
                    continue;
                }

                // Renderer.material gives each renderer its own material instance, so tinting one
                // object leaves other objects that share the original material unchanged.
                rend.material.color = _currentColor;
            }
        }
        #endregion
    }
}
