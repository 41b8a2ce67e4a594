/*
 * Greys out a set of UI graphics by giving them one shared material built from a
 * saturation/contrast shader, then pushing the current values into it every frame. Callers set
 * either the normal pair of values or a separate override pair, and SetOverride chooses which pair
 * Update applies. The material is created in Awake and destroyed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

using DraroZo.Services.Client;

namespace DraroZo.Avatar.UI
{                                                                                    
    public class GrayscaleUIGroup : MonoBehaviour
    {
        [SerializeField]
        private Graphic[] _elements;

        [SerializeField, Range(0,1)]
        private float _saturation = 1.0f;
        
        [Range(0,20), SerializeField]
        private float _contrast = 1.0f;

        private Material _grayscaleMaterial = null;
        private string GRAYSCALE_SHADER_PATH = "DraroZo/UI/Saturation";
        /// <summary>
        /// When true, Update uses the override pair instead of the inspector values. Keeping both
        /// pairs lets the override be switched off without losing the normal values.
        /// </summary>
        private bool _useOverride;
        private float _overrideSaturation = 1.0f;
        private float _overrideContrast = 1.0f;


        private void Awake()
        {
            var grayscaleShader = Shader.Find(GRAYSCALE_SHADER_PATH);
            if (grayscaleShader == null)
            {
                Debug.LogError("Could not find grayscale shader.");
                // Disabling the component stops Update; the elements keep whatever materials they
                // already had.
                enabled = false;
                return;
            }
            
            // Make sure there's no reference to this material already
            if (_grayscaleMaterial != null)
            {
                Destroy(_grayscaleMaterial);
            }

            _grayscaleMaterial = new Material(grayscaleShader);

            // All listed graphics share one material instance, so a single SetFloat changes them
            // together. Null slots are skipped.
            for (int i = 0; i < _elements.Length; i++)
            {
                if (_elements[i] != null)
                {
                    _elements[i].material = _grayscaleMaterial;
                }
            }
        }   
        
        private void OnDestroy()
        {
            Destroy(_grayscaleMaterial);     
        }
        
        private void Update()
        {
            if (_grayscaleMaterial != null)
            {
                // The values are written every frame, so inspector edits and override switches
                // take effect on the next frame.
                _grayscaleMaterial.SetFloat("_Saturation", _useOverride ? _overrideSaturation : _saturation);
                _grayscaleMaterial.SetFloat("_Contrast", _useOverride ? _overrideContrast : _contrast);
            }
        }
        
        public void SetSaturation(float saturation, bool overrideValue = false)
        {
            // Out-of-range values such as 1.5 are ignored without a message, leaving the previous
            // value in place.
            if (saturation >= 0 && saturation <= 1.0f)
            {
                if (overrideValue)
                {
                    _overrideSaturation = saturation;
                } else
                {
                    _saturation = saturation;
                }
            }
        }
        
        public void SetContrast(float contrast, bool overrideValue = false)
        {
            if (contrast >= 0 && contrast <= 20)
            {
                if (overrideValue)
                {
                    _overrideContrast = contrast;
                } else
                {
                    _contrast = contrast;
                }
            }
        }

        public void SetOverride(bool useOverride)
        {
            _useOverride = useOverride;
        }
    }
}
