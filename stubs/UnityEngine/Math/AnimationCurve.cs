// Stand-in for Unity's AnimationCurve and Keyframe: a curve of keys evaluated by Hermite interpolation of their tangents, as Unity does.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1,
    }

    /// <summary>
    /// Keys here hold only time, value and the two tangents, with none of the in and out weights or
    /// weighted mode of Unity's Keyframe, so Evaluate always treats tangents as unweighted.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct Keyframe
    {
        // Fields under Unity's serialized names (Unity has properties time/value/inTangent/outTangent).
        [JsonProperty] public float time;
        [JsonProperty] public float value;
        [JsonProperty] public float inSlope;
        [JsonProperty] public float outSlope;

        public Keyframe(float time, float value)
            : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            inSlope = inTangent;
            outSlope = outTangent;
        }

        public float inTangent { get => inSlope; set => inSlope = value; }
        public float outTangent { get => outSlope; set => outSlope = value; }
    }

    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationCurve
    {
        [SerializeField] [JsonProperty] private Keyframe[] m_Curve;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Curve = keys ?? new Keyframe[0];
            Sort();
        }

        public AnimationCurve()
            : this(new Keyframe[0])
        {
        }

        [JsonProperty] public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        [JsonProperty] public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public Keyframe[] keys
        {
            get => (Keyframe[])(m_Curve ?? new Keyframe[0]).Clone();
            set
            {
                m_Curve = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Sort();
            }
        }

        public int length => m_Curve?.Length ?? 0;

        public Keyframe this[int index] => m_Curve[index];

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // When timeStart equals timeEnd this gives two keys at the same time with zero
            // tangents, unlike Unity, which returns a curve of one key at timeStart and
            // valueStart.
            float tangent = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));

        public int AddKey(Keyframe key)
        {
            Keyframe[] current = m_Curve ?? new Keyframe[0];
            foreach (Keyframe k in current)
            {
                if (k.time == key.time)
                {
                    return -1;
                }
            }
            Keyframe[] next = new Keyframe[current.Length + 1];
            current.CopyTo(next, 0);
            next[current.Length] = key;
            m_Curve = next;
            Sort();
            return Array.FindIndex(m_Curve, k => k.time == key.time);
        }

        public float Evaluate(float time)
        {
            if (m_Curve == null || m_Curve.Length == 0)
            {
                return 0f;
            }
            Keyframe first = m_Curve[0];
            Keyframe last = m_Curve[m_Curve.Length - 1];
            if (m_Curve.Length == 1)
            {
                return first.value;
            }
            float span = last.time - first.time;
            if (time < first.time)
            {
                time = Wrap(preWrapMode, time, first.time, span);
            }
            else if (time > last.time)
            {
                time = Wrap(postWrapMode, time, first.time, span);
            }
            if (time <= first.time)
            {
                return first.value;
            }
            if (time >= last.time)
            {
                return last.value;
            }
            int i = 1;
            while (m_Curve[i].time < time)
            {
                i++;
            }
            return Interpolate(m_Curve[i - 1], m_Curve[i], time);
        }

        private static float Wrap(WrapMode mode, float time, float start, float span)
        {
            if (span <= 0f)
            {
                return time;
            }
            switch (mode)
            {
                case WrapMode.Loop: return start + Mathf.Repeat(time - start, span);
                case WrapMode.PingPong: return start + Mathf.PingPong(time - start, span);
                default: return time;
            }
        }

        private static float Interpolate(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        private void Sort()
        {
            if (m_Curve != null && m_Curve.Length > 1)
            {
                Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time));
            }
        }
    }
}
