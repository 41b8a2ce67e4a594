// Stand-in for Unity's Rect, Bounds, Ray and LayerMask value types.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct Rect : IEquatable<Rect>
    {
        // Public fields (Unity has properties of these names) so that they serialize under Unity's names.
        [JsonProperty] public float x;
        [JsonProperty] public float y;
        [JsonProperty] public float width;
        [JsonProperty] public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Rect(Vector2 position, Vector2 size)
            : this(position.x, position.y, size.x, size.y)
        {
        }

        public Rect(Rect source)
            : this(source.x, source.y, source.width, source.height)
        {
        }

        public static Rect zero => new Rect(0f, 0f, 0f, 0f);

        public Vector2 position
        {
            get => new Vector2(x, y);
            set
            {
                x = value.x;
                y = value.y;
            }
        }

        public Vector2 size
        {
            get => new Vector2(width, height);
            set
            {
                width = value.x;
                height = value.y;
            }
        }

        public Vector2 center
        {
            get => new Vector2(x + width / 2f, y + height / 2f);
            set
            {
                x = value.x - width / 2f;
                y = value.y - height / 2f;
            }
        }

        public float xMin
        {
            // xMin and yMin take the smaller of the two edges and xMax and yMax the larger, so a
            // negative width or height gives the same box as a positive one; Unity's xMin returns
            // x and its xMax returns x plus width, so with x 5 and width -2 Unity gives xMin 5 and
            // xMax 3, while here they are 3 and 5.
            get => Math.Min(x, x + width);
            set
            {
                float oldXMax = xMax;
                x = value;
                width = oldXMax - x;
            }
        }

        public float yMin
        {
            get => Math.Min(y, y + height);
            set
            {
                float oldYMax = yMax;
                y = value;
                height = oldYMax - y;
            }
        }

        public float xMax
        {
            get => Math.Max(x, x + width);
            set => width = value - x;
        }

        public float yMax
        {
            get => Math.Max(y, y + height);
            set => height = value - y;
        }

        public Vector2 min
        {
            get => new Vector2(xMin, yMin);
            set
            {
                xMin = value.x;
                yMin = value.y;
            }
        }

        public Vector2 max
        {
            get => new Vector2(xMax, yMax);
            set
            {
                xMax = value.x;
                yMax = value.y;
            }
        }

        public void Set(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Because of those getters a rect with negative size still contains points here, while
        /// Unity's Contains(Vector2) finds none in it unless its allowInverse overload is used.
        /// </summary>
        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        public bool Contains(Vector3 point) => Contains((Vector2)point);

        public static bool operator ==(Rect lhs, Rect rhs) => lhs.x == rhs.x && lhs.y == rhs.y && lhs.width == rhs.width && lhs.height == rhs.height;
        public static bool operator !=(Rect lhs, Rect rhs) => !(lhs == rhs);

        public bool Equals(Rect other) => this == other;
        public override bool Equals(object other) => other is Rect r && this == r;
        public override int GetHashCode() => x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);

        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return "(x:" + x.ToString("F2", c) + ", y:" + y.ToString("F2", c) + ", width:" + width.ToString("F2", c) + ", height:" + height.ToString("F2", c) + ")";
        }
    }

    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct Bounds : IEquatable<Bounds>
    {
        [JsonProperty] private Vector3 m_Center;
        [JsonProperty] private Vector3 m_Extent;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extent = size * 0.5f;
        }

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 extents { get => m_Extent; set => m_Extent = value; }

        public Vector3 size
        {
            get => m_Extent * 2f;
            set => m_Extent = value * 0.5f;
        }

        public Vector3 min
        {
            get => m_Center - m_Extent;
            set => SetMinMax(value, max);
        }

        public Vector3 max
        {
            get => m_Center + m_Extent;
            set => SetMinMax(min, value);
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            m_Extent = (max - min) * 0.5f;
            m_Center = min + m_Extent;
        }

        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }

        public void Expand(float amount) => m_Extent += new Vector3(amount, amount, amount) * 0.5f;
        public void Expand(Vector3 amount) => m_Extent += amount * 0.5f;

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        public Vector3 ClosestPoint(Vector3 point) => Vector3.Min(Vector3.Max(point, min), max);

        public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);

        // Slab test; distance is where the ray enters the box (0 when it starts inside).
        public bool IntersectRay(Ray ray, out float distance)
        {
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            Vector3 lo = min;
            Vector3 hi = max;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i];
                float d = ray.direction[i];
                if (Math.Abs(d) < 1E-12f)
                {
                    if (o < lo[i] || o > hi[i])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[i] - o) / d;
                float t2 = (hi[i] - o) / d;
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            if (tMax < tMin || tMax < 0f)
            {
                distance = 0f;
                return false;
            }
            distance = Math.Max(tMin, 0f);
            return true;
        }

        public static bool operator ==(Bounds lhs, Bounds rhs) => lhs.m_Center == rhs.m_Center && lhs.m_Extent == rhs.m_Extent;
        public static bool operator !=(Bounds lhs, Bounds rhs) => !(lhs == rhs);

        public bool Equals(Bounds other) => m_Center.Equals(other.m_Center) && m_Extent.Equals(other.m_Extent);
        public override bool Equals(object other) => other is Bounds b && Equals(b);
        public override int GetHashCode() => m_Center.GetHashCode() ^ (m_Extent.GetHashCode() << 2);
        public override string ToString() => "Center: " + m_Center + ", Extents: " + m_Extent;
    }

    public struct Ray
    {
        private Vector3 _origin;
        private Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            _origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin { get => _origin; set => _origin = value; }
        public Vector3 direction { get => _direction; set => _direction = value.normalized; }

        public Vector3 GetPoint(float distance) => _origin + _direction * distance;

        public override string ToString() => "Origin: " + _origin + ", Dir: " + _direction;
    }

    // Layer names: Unity's built-in layers, then the project's named layers given the free slots from 8 on as they are first asked for.
    [Serializable]
    [JsonConverter(typeof(LayerMaskConverter))]
    public struct LayerMask
    {
        private static readonly List<string> _layerNames = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
        };

        private int m_Bits;

        public int value { get => m_Bits; set => m_Bits = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Bits;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Bits = intVal };

        /// <summary>
        /// An unknown name is appended and given the next free index, up to 32 entries, after which
        /// -1 is returned; Unity's NameToLayer returns -1 for any name not set among the project's
        /// layers. The index a name receives here depends on the order of first calls: the list
        /// starts with 8 entries, so the first new name gets 8.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (_layerNames)
            {
                int index = _layerNames.IndexOf(layerName);
                if (index < 0 && _layerNames.Count < 32)
                {
                    _layerNames.Add(layerName);
                    index = _layerNames.Count - 1;
                }
                return index;
            }
        }
    }

    // A mask is written {"m_Bits": n}, as Unity serializes it; a plain number is read too.
    internal sealed class LayerMaskConverter : JsonConverter<LayerMask>
    {
        public override void WriteJson(JsonWriter writer, LayerMask value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("m_Bits");
            writer.WriteValue(value.value);
            writer.WriteEndObject();
        }

        public override LayerMask ReadJson(JsonReader reader, Type objectType, LayerMask existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            Newtonsoft.Json.Linq.JToken token = Newtonsoft.Json.Linq.JToken.Load(reader);
            Newtonsoft.Json.Linq.JToken bits = token is Newtonsoft.Json.Linq.JObject obj ? obj["m_Bits"] ?? obj["value"] : token;
            return bits == null || bits.Type == Newtonsoft.Json.Linq.JTokenType.Null ? new LayerMask() : (int)(long)bits;
        }
    }
}
