// Stand-in for Unity's UGUI graphics (UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage, Text):
// they hold their values and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material _defaultGraphicMaterial;

        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;
        [SerializeField] private bool m_RaycastTarget = true;

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (_defaultGraphicMaterial == null)
                {
                    _defaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
                }
                return _defaultGraphicMaterial;
            }
        }

        /// <summary>
        /// Unity's setter also marks the graphic's vertices dirty when the colour changes; this
        /// stub only stores the value.
        /// </summary>
        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        // Unity answers the shared default UI material when none is set.
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultGraphicMaterial; }
            set { m_Material = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform => transform as RectTransform ?? GetComponent<RectTransform>();
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }
}
