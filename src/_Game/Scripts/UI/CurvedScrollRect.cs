/*
 * Bends a horizontal scroll list into an arch: after a scroll, a layout pass or a change of lossy
 * scale, each child of the content gets a new local y from its canvas-space x relative to the
 * viewport, so children near the viewport's centre sit higher than those near its edges. The
 * scroll and layout overrides and Update only raise a dirty flag. LateUpdate does the work once
 * per dirty frame, and only after the setup coroutine, started by Start or Setup, has reached the
 * end of a frame.
 */
using DraroZo.Avatar.Utils;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar.UI
{
    public partial class CurvedScrollRect : ScrollRect
    {
        private static readonly float _centerSine = Mathf.Sin(0.0174532925f);

        [SerializeField] private Transform _scaleReferenceTransform = null;
        [SerializeField] private float _curveStrength = 350f;
        [SerializeField] private float _strengthMultiplier = 10f;

        private bool _setupComplete;
        private bool _isDirty;
        /// <summary>
        /// Update compares against this every frame; SetupRoutine seeds it so the first comparison
        /// does not count as a change.
        /// </summary>
        private Vector3 _lastKnownLossyScale;

        protected override void Start()
        {
            base.Start();
            _setupComplete = false;
            StartCoroutine(SetupRoutine());
        }

        void Update()
        {
            if (transform.lossyScale != _lastKnownLossyScale)
            {
                _lastKnownLossyScale = transform.lossyScale;
                _isDirty             = true;
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            // Until SetupRoutine finishes, dirty flags can be raised but no child is moved.
            if (!_setupComplete) return;
            
            if (_isDirty && content != null && viewport != null)
            {
                float viewportWidth = viewport.rect.width;
                
                CoordUtils.ChildRectTransformToCanvasSpace(viewport, out Vector2 viewportPosition);
                
                float xMinViewportBound = viewportPosition.x - viewportWidth / 2;
                float xCenterViewport = viewportPosition.x;
                float xMaxViewportBound = viewportPosition.x + viewportWidth / 2;

                // With the serialized defaults this is 350 × 10 = 3500.
                float adjustedStrength = _curveStrength * _strengthMultiplier;
                float adjustedStrengthForSine = adjustedStrength;

                float center, centerForSine;
                center = centerForSine = _centerSine * adjustedStrength; 
                
                // A reference scale divides the curve height. With localScale.x 2 the strength for
                // the sine becomes 1750, and deltaFromInitialCenter becomes the gap between the
                // two centre values. Scales of zero or below are ignored, which keeps the division
                // away from zero, and without a reference the delta is 0.
                if (_scaleReferenceTransform != null)
                {
                    float targetScale = _scaleReferenceTransform.localScale.x;
                    if (targetScale > 0f)
                    {
                        adjustedStrengthForSine /= targetScale;
                        centerForSine = _centerSine * adjustedStrengthForSine;
                    }
                }
                
                float deltaFromInitialCenter = Mathf.Abs(centerForSine - center);

                for (int childIndex = 0; childIndex < content.childCount; childIndex++)
                {
                    CoordUtils.ChildRectTransformToCanvasSpace((RectTransform)content.GetChild(childIndex), out Vector2 childCanvasPosition);
                    float sineFunctionInput;
                    // A child left of the centre goes into TransposeRange over the left half, with
                    // targets 0 at the edge and 1 at the centre; a child right of it goes over the
                    // right half, with targets 1 at the centre and 0 at the edge. The result is
                    // multiplied by Deg2Rad before the sine.
                    if (childCanvasPosition.x <= xCenterViewport)
                    {
                        sineFunctionInput = Mathf.Sin(MathUtils.TransposeRange(childCanvasPosition.x, xMinViewportBound, xCenterViewport, 0f, 1f) * Mathf.Deg2Rad);
                    }
                    else
                    {
                        sineFunctionInput = Mathf.Sin(MathUtils.TransposeRange(childCanvasPosition.x, xCenterViewport, xMaxViewportBound, 1f, 0f) * Mathf.Deg2Rad);
                    }

                    float yDisplay = sineFunctionInput * adjustedStrengthForSine + deltaFromInitialCenter;

                    // Only y is replaced; x and z keep what layout gave them.
                    content.GetChild(childIndex).localPosition = new Vector3(content.GetChild(childIndex).localPosition.x, yDisplay, content.GetChild(childIndex).localPosition.z);
                }

                // The flag is cleared only after every child has been placed, so a later scroll or
                // layout pass marks it again.
                _isDirty = false;
            }

        }

        protected override void SetContentAnchoredPosition(Vector2 position)
        {
            base.SetContentAnchoredPosition(position);
            _isDirty = true;
        }

        public override void LayoutComplete()
        {
            base.LayoutComplete();
            _isDirty = true;
        }

        public void Setup()
        {
            _setupComplete = false;
            StartCoroutine(SetupRoutine());
        }

        private IEnumerator SetupRoutine()
        {
            // The curve stays off until the end of the frame this routine started in; dirty flags
            // raised before then are handled by a later LateUpdate.
            yield return new WaitForEndOfFrame();
            _lastKnownLossyScale = transform.lossyScale;
            _isDirty = true;
            _setupComplete = true;
        }
    }
}
