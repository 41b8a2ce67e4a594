/*
 * Keeps the camera's viewport at _desiredAspectRatio by shrinking its normalised rect and centring
 * it, and recomputes whenever the screen size changes.
 */
using UnityEngine;

namespace DraroZo.Avatar
{
    [RequireComponent(typeof(Camera))]
    public partial class CameraAspectRatioController : MonoBehaviour {

        private Camera _camera;
        private Vector2 _referenceResolution;
        
        [SerializeField] private float _desiredAspectRatio = 0.5625f;
     
        /// <summary>
        /// Example with 0.5625: 1080x2400 gives ratio 0.45 and scaleHeight 0.8, so the rect is full
        /// width, 0.8 high, at y 0.1. 1920x1080 gives scaleHeight about 3.16, so the rect is about
        /// 0.316 wide at x about 0.342. An exact match gives the full rect.
        /// </summary>
        private void ChangeAspectRatio () {
            float currentRatio = (float) Screen.width / Screen.height;
            float scaleHeight = currentRatio / _desiredAspectRatio;

            if (scaleHeight < 1.0f)
            {
                // add letterbox
                Rect rect = _camera.rect;
                rect.width = 1.0f;
                rect.height = scaleHeight;
                rect.x = 0;
                rect.y = (1.0f - scaleHeight) / 2.0f;
                _camera.rect = rect;
            }
            else
            {
                // add pillarbox
                float scaleWidth = 1.0f / scaleHeight;
           
                Rect rect = _camera.rect;
                rect.width = scaleWidth;
                rect.height = 1.0f;
                rect.x = (1.0f - scaleWidth) / 2.0f;
                rect.y = 0;
                _camera.rect = rect;
            }

            // Records the size just applied, so Update recomputes only after a real change.
            _referenceResolution = new Vector2(Screen.width, Screen.height);
        }
        
        // =============
        // MonoBehaviour
        // =============
        
        private void Start ()
        {
            // Must be set before ChangeAspectRatio, which writes _camera.rect.
            _camera = GetComponent<Camera>();
            
            ChangeAspectRatio ();
        }
        
        private void Update () {
     
            // check if either width or height of the screen has changed
            if (_referenceResolution.x != Screen.width ||
                _referenceResolution.y != Screen.height)
            {
                // change the aspect ratio
                ChangeAspectRatio ();
            }
        }
    }
}
