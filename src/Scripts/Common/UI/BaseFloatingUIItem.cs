/*
 * Base for UI elements that float above the level by following an origin transform. Setup records
 * the origin and the item's current offset from it, then registers with the floating UI manager.
 * The manager is marked dirty whenever the item is enabled and told to drop the item when it is
 * destroyed.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;

namespace DraroZo.Avatar.UI
{
    /// <summary>
    /// Represents an object that provides the base for UI that 'floats' above the level
    /// </summary>
    public class BaseFloatingUIItem : AvatarMonoBehaviour
    {
        #region Public Properties

        public Transform OriginTransform { get; protected set; }
        public virtual Vector3 Offset { get; protected set; }
        public bool Dynamic { get; protected set; }

        #endregion

        #region Serialized Fields

        /// <summary>
        /// Set only in the inspector and exposed read-only through SortingLayer.
        /// </summary>
        [SerializeField] private int _sortingLayer;

        #endregion

        #region Properties

        public int SortingLayer
        {
            get { return _sortingLayer; }
        }

        #endregion

        #region Unity Methods

        void OnEnable()
        {
            if (_floatingUIManager != null)
            {
                _floatingUIManager.SetDirty();
            }
        }

        protected virtual void OnDestroy()
        {
            if (_floatingUIManager != null)
            {
                _floatingUIManager.UnregisterFloatingUI(this);
            }
        }

        #endregion

        #region Public Methods

        public virtual void Setup(Transform origin, bool dynamic = false)
        {
            OriginTransform = origin;
            Dynamic = dynamic;

            if (origin == null)
            {
                // With no origin, the offset is zero.
                Offset = Vector3.zero;
            }
            else
            {
                // The offset is stored in the origin's local axes, so it turns with the origin.
                // For example, an item 2 units above an unrotated origin gets (0, 2, 0).
                Offset = origin.InverseTransformDirection(transform.position - origin.position);
            }

            RegisterItem();
        }

        #endregion

        #region Protected Methods

        private void RegisterItem()
        {
            if (_floatingUIManager != null)
            {
                _floatingUIManager.RegisterFloatingUI(this);
            }
        }

        private void UnregisterItem()
        {
            if (_floatingUIManager != null)
            {
                _floatingUIManager.UnregisterFloatingUI(this);
            }
        }

        public virtual void SetScale(float newScale)
        {
            // Sets all three axes to newScale, replacing any non-uniform local scale.
            transform.localScale = Vector3.one * newScale;
        }

        #endregion
    }
}
