// Stand-in for Unity's value-holding components (renderers, mesh filter, canvas, canvas group, animator, particle system, colliders): they hold what is set on them and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[0];
        private Material[] _instanceMaterials;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unity sets isVisible only when some camera renders this renderer. Here it is just
        /// enabled plus an active game object, so culling and being off-screen never change it.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        /// <summary>
        /// Here this is kept apart from sortingLayerName, and setting one leaves the other as it
        /// was. In Unity, each follows the other.
        /// </summary>
        public int sortingLayerID { get; set; }
        /// <summary>
        /// Unity gives the world-space box around the drawn geometry. Here it is always a zero-size
        /// box at the transform's position, or at the origin without a transform.
        /// </summary>
        public Bounds bounds => new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);

        public Material sharedMaterial
        {
            get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            set => sharedMaterials = new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_sharedMaterials.Clone();
            set
            {
                _sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone();
                _instanceMaterials = null;
            }
        }

        // As in Unity, reading material(s) gives this renderer its own copies of the shared materials.
        public Material material
        {
            get
            {
                Material[] m = materials;
                return m.Length > 0 ? m[0] : null;
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                if (_instanceMaterials == null)
                {
                    _instanceMaterials = Array.ConvertAll(_sharedMaterials, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
                    _sharedMaterials = (Material[])_instanceMaterials.Clone();
                }
                return (Material[])_instanceMaterials.Clone();
            }
            set
            {
                sharedMaterials = value;
                _instanceMaterials = (Material[])_sharedMaterials.Clone();
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshFilter : Component
    {
        private Mesh _mesh;

        public Mesh sharedMesh
        {
            get => _mesh;
            set => _mesh = value;
        }

        public Mesh mesh
        {
            // Unity copies an assigned shared mesh on this first read, so that the filter owns its
            // own copy. Here the same mesh object is returned, and a new empty mesh is made and
            // kept only when none is set.
            get => _mesh ?? (_mesh = new Mesh());
            set => _mesh = value;
        }
    }

    public class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        public static event WillRenderCanvases willRenderCanvases;

        // Raised to let the UI bring its layout up to date, as Unity does before it draws.
        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();

        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public float scaleFactor { get; set; } = 1f;

        /// <summary>
        /// Here this is always the whole screen, taken from the settable Screen size, whatever the
        /// render mode or camera.
        /// </summary>
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    [Serializable]
    public class AnimatorControllerParameter
    {
        public string name { get; set; } = string.Empty;
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    // Holds parameter values and the state played; animates nothing. A prefab may list its controller's parameters
    // ("parameters": [{"name", "type"}]): they are there before they are first set, and its copies have them.
    public class Animator : Behaviour
    {
        private Dictionary<int, AnimatorControllerParameter> _parameters = new Dictionary<int, AnimatorControllerParameter>();
        private List<int> _order = new List<int>();
        private readonly Dictionary<int, int> _stateByLayer = new Dictionary<int, int>();
        private readonly Dictionary<int, float> _stateTimeByLayer = new Dictionary<int, float>();

        public float speed { get; set; } = 1f;
        public bool isInitialized => true;

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                AnimatorControllerParameter[] result = new AnimatorControllerParameter[_order.Count];
                for (int i = 0; i < result.Length; i++)
                {
                    AnimatorControllerParameter p = _parameters[_order[i]];
                    result[i] = new AnimatorControllerParameter { name = p.name, type = p.type, defaultBool = p.defaultBool, defaultFloat = p.defaultFloat, defaultInt = p.defaultInt };
                }
                return result;
            }
            private set
            {
                foreach (AnimatorControllerParameter p in value)
                {
                    Parameter(p.name, p.type);
                }
            }
        }

        // A stable hash of the name (FNV-1a), standing in for Unity's.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name ?? string.Empty)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return (int)hash;
            }
        }

        private AnimatorControllerParameter Parameter(string name, AnimatorControllerParameterType type)
        {
            int id = StringToHash(name);
            if (!_parameters.TryGetValue(id, out AnimatorControllerParameter p))
            {
                p = new AnimatorControllerParameter { name = name, type = type };
                _parameters[id] = p;
                _order.Add(id);
            }
            return p;
        }

        private AnimatorControllerParameter Find(int id) => _parameters.TryGetValue(id, out AnimatorControllerParameter p) ? p : null;

        // Values are kept in the parameter's default fields: that is what the controller would report at this moment.
        public void SetBool(string name, bool value) => Parameter(name, AnimatorControllerParameterType.Bool).defaultBool = value;
        /// <summary>
        /// These string setters, SetBool above included, add a name that is not yet known as a
        /// parameter of the call's type; Unity only warns and changes nothing. A known name keeps
        /// the type it was first given.
        /// </summary>
        public void SetFloat(string name, float value) => Parameter(name, AnimatorControllerParameterType.Float).defaultFloat = value;
        public void SetInteger(string name, int value) => Parameter(name, AnimatorControllerParameterType.Int).defaultInt = value;
        public void SetTrigger(string name) => Parameter(name, AnimatorControllerParameterType.Trigger).defaultBool = true;
        public void ResetTrigger(string name) => Parameter(name, AnimatorControllerParameterType.Trigger).defaultBool = false;

        public void SetBool(int id, bool value)
        {
            AnimatorControllerParameter p = Find(id);
            if (p != null)
            {
                p.defaultBool = value;
            }
        }

        public void SetFloat(int id, float value)
        {
            AnimatorControllerParameter p = Find(id);
            if (p != null)
            {
                p.defaultFloat = value;
            }
        }

        public void SetInteger(int id, int value)
        {
            AnimatorControllerParameter p = Find(id);
            if (p != null)
            {
                p.defaultInt = value;
            }
        }

        public void SetTrigger(int id) => SetBool(id, true);
        public void ResetTrigger(int id) => SetBool(id, false);

        public bool GetBool(string name) => Find(StringToHash(name))?.defaultBool ?? false;
        public float GetFloat(string name) => Find(StringToHash(name))?.defaultFloat ?? 0f;
        public int GetInteger(string name) => Find(StringToHash(name))?.defaultInt ?? 0;
        public bool GetBool(int id) => Find(id)?.defaultBool ?? false;
        public float GetFloat(int id) => Find(id)?.defaultFloat ?? 0f;
        public int GetInteger(int id) => Find(id)?.defaultInt ?? 0;

        public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            int l = Math.Max(0, layer);
            _stateByLayer[l] = stateNameHash;
            _stateTimeByLayer[l] = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        // Evaluates the animator by deltaTime: played states advance (a state is taken to last one second) and triggers are consumed.
        public void Update(float deltaTime)
        {
            foreach (int layer in new List<int>(_stateTimeByLayer.Keys))
            {
                _stateTimeByLayer[layer] += deltaTime * speed;
            }
            // Here every trigger is cleared on each update. Unity clears a trigger only when a
            // transition consumes it.
            foreach (AnimatorControllerParameter p in _parameters.Values)
            {
                if (p.type == AnimatorControllerParameterType.Trigger)
                {
                    p.defaultBool = false;
                }
            }
        }

        public void Rebind()
        {
            _stateByLayer.Clear();
            _stateTimeByLayer.Clear();
        }
    }

    public class ParticleSystem : Component
    {
        private bool _playing;
        private bool _started;

        public bool isPlaying => _playing;
        public bool isStopped => !_playing;
        public bool isPaused { get; private set; }
        public int particleCount { get; private set; }
        public float time { get; set; }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            _started = true;
            _playing = true;
            isPaused = false;
            ForChildren(withChildren, p => p.Play(false));
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren)
        {
            _started = true;
            _playing = false;
            isPaused = false;
            ForChildren(withChildren, p => p.Stop(false));
        }

        public void Pause(bool withChildren = true)
        {
            _playing = false;
            isPaused = true;
            ForChildren(withChildren, p => p.Pause(false));
        }

        public void Clear(bool withChildren = true)
        {
            particleCount = 0;
            ForChildren(withChildren, p => p.Clear(false));
        }

        /// <summary>
        /// Particles are only counted: none are spawned, moved or expire, so the count falls only
        /// on Clear.
        /// </summary>
        public void Emit(int count) => particleCount += Math.Max(0, count);

        /// <summary>
        /// withChildren is ignored here, while Unity also checks whether child systems are alive.
        /// </summary>
        public bool IsAlive(bool withChildren = true) => _playing || particleCount > 0;

        // Plays on its first frame (Unity's default playOnAwake), unless the game already played or stopped it.
        private void Start()
        {
            if (!_started)
            {
                _playing = true;
            }
            _started = true;
        }

        private void ForChildren(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren || gameObject == null)
            {
                return;
            }
            foreach (ParticleSystem child in gameObject.GetComponentsInChildren<ParticleSystem>(true))
            {
                if (child != this)
                {
                    action(child);
                }
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public virtual Bounds bounds => new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);

        public virtual Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => RaycastCore(ray, out hitInfo, maxDistance);

        /// <summary>
        /// The base collider never reports a hit, and of the colliders here only BoxCollider
        /// overrides this. Every Unity collider can be hit on its shape.
        /// </summary>
        internal virtual bool RaycastCore(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            return false;
        }
    }

    // A box in the transform's space; rays and ClosestPoint work on the oriented box.
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                if (transform == null)
                {
                    return new Bounds(center, size);
                }
                Vector3 half = size * 0.5f;
                Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                    b.Encapsulate(transform.TransformPoint(corner));
                }
                return b;
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            if (transform == null)
            {
                return bounds.ClosestPoint(position);
            }
            Vector3 local = transform.InverseTransformPoint(position);
            Bounds box = new Bounds(center, size);
            return transform.TransformPoint(box.ClosestPoint(local));
        }

        internal override bool RaycastCore(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            if (transform == null)
            {
                return false;
            }
            Vector3 localOrigin = transform.InverseTransformPoint(ray.origin);
            Vector3 localDirection = transform.InverseTransformPoint(ray.origin + ray.direction) - localOrigin;
            Bounds box = new Bounds(center, size);
            Ray localRay = new Ray(localOrigin, localDirection);
            if (!box.IntersectRay(localRay, out float localDistance))
            {
                return false;
            }
            Vector3 point = transform.TransformPoint(localRay.GetPoint(localDistance));
            float distance = Vector3.Distance(ray.origin, point);
            if (distance > maxDistance)
            {
                return false;
            }
            Vector3 local = localRay.GetPoint(localDistance) - center;
            Vector3 half = size * 0.5f;
            Vector3 normal = Vector3.zero;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float d = Math.Abs(Math.Abs(local[i]) - Math.Abs(half[i]));
                if (d < best)
                {
                    best = d;
                    normal = Vector3.zero;
                    normal[i] = local[i] >= 0f ? 1f : -1f;
                }
            }
            hit = new RaycastHit
            {
                point = point,
                distance = distance,
                normal = transform.TransformDirection(normal).normalized,
                collider = this,
            };
            return true;
        }
    }
}
