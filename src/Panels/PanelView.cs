using UnityEngine;

namespace DraroZo.Avatar.UI
{
    /// <summary>
    /// Representation of a panel prefab to be loadable/instantiable.
    /// </summary>
    [System.Serializable]
    public class PanelView
    {
        #region Fields
        /// <summary>
        /// Unique Identifier for panel look-up
        /// </summary>
        public PanelViewIdentifier Id;

        /// <summary>
        /// Identifiers of display-able close buttons ([X] or [BACK]) (Note that any action must be hooked at the layer to fetch the fetched panel)
        /// </summary>
        public ClosedPanelControlIdentifier[] ClosedPanelControls;

        /// <summary>
        /// Path to the prefab; Prefab Must be attached to a BasePanel component.
        /// </summary>
        public string PanelPrefabPath;

        /// <summary>
        /// Type of the Panel.
        /// </summary>
        public PanelTypeIdentifier PanelType;

        /// <summary>
        /// The loaded panel instance.
        /// </summary>
        public BasePanel PanelObject { get; set; }
        #endregion
    }
}
