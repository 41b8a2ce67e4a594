// Stand-in for Unity's Camera: holds its settings and does the projection maths (perspective or orthographic, from its transform, over Screen or its target texture); renders nothing.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private Matrix4x4? _projectionMatrix;

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderTexture targetTexture { get; set; }

        // Normalized viewport rectangle.
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
            set
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth => Math.Max(1, (int)pixelRect.width);
        public int pixelHeight => Math.Max(1, (int)pixelRect.height);
        public float aspect => (float)pixelWidth / pixelHeight;

        // The first enabled camera tagged MainCamera, or else the first enabled camera.
        public static Camera main
        {
            get
            {
                Camera[] cameras = allCameras;
                // If no enabled camera is tagged MainCamera, Unity gives null; this stub falls
                // back to the first enabled camera of any tag.
                return cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
            }
        }

        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();

        public Matrix4x4 projectionMatrix
        {
            get => _projectionMatrix ?? (orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => _projectionMatrix = value;
        }

        // View space looks down -Z, as Unity's (OpenGL) camera matrices do.
        public Matrix4x4 worldToCameraMatrix =>
            Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint(position);
            Vector3 ndc = projectionMatrix.MultiplyPoint(view);
            return new Vector3((ndc.x + 1f) * 0.5f, (ndc.y + 1f) * 0.5f, -view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return ViewportToScreenPoint(viewport);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        public Ray ViewportPointToRay(Vector3 position)
        {
            ViewLine(position, out Vector3 near, out Vector3 far);
            Matrix4x4 toWorld = cameraToWorldMatrix;
            Vector3 origin = toWorld.MultiplyPoint(near);
            return new Ray(origin, toWorld.MultiplyPoint(far) - origin);
        }

        // The view-space points on the near and far planes under a viewport point.
        private void ViewLine(Vector3 viewport, out Vector3 near, out Vector3 far)
        {
            Matrix4x4 inverseProjection = projectionMatrix.inverse;
            float x = viewport.x * 2f - 1f;
            float y = viewport.y * 2f - 1f;
            near = inverseProjection.MultiplyPoint(new Vector3(x, y, -1f));
            far = inverseProjection.MultiplyPoint(new Vector3(x, y, 1f));
        }

        // Nothing is drawn; a camera with a target texture leaves it as it is.
        public void Render()
        {
        }
    }
}
