// Stand-in for the Unity engine: AnimationCurve and Keyframe, a Hermite curve through keys as Unity evaluates it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            if (keys != null)
            {
                foreach (Keyframe k in keys)
                {
                    Insert(k);
                }
            }
        }

        public AnimationCurve()
        {
        }

        public int length
        {
            get { return m_Keys.Count; }
        }

        /// <summary>
        /// The new key keeps the zero in and out tangents that the Keyframe constructor gives it,
        /// so the curve stays flat at that key. Unity's AddKey(time, value) instead computes smooth
        /// tangents for the key it adds.
        /// </summary>
        public int AddKey(float time, float value)
        {
            return AddKey(new Keyframe(time, value));
        }

        // Like Unity: a key at a time that already has one is refused (-1).
        public int AddKey(Keyframe key)
        {
            foreach (Keyframe k in m_Keys)
            {
                if (k.time == key.time)
                {
                    return -1;
                }
            }
            return Insert(key);
        }

        private int Insert(Keyframe key)
        {
            int index = 0;
            while (index < m_Keys.Count && m_Keys[index].time < key.time)
            {
                index++;
            }
            m_Keys.Insert(index, key);
            return index;
        }

        // Clamped at the first and last key (Unity's default wrap); Hermite between keys.
        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0)
            {
                return 0f;
            }
            if (time <= m_Keys[0].time)
            {
                return m_Keys[0].value;
            }
            if (time >= m_Keys[n - 1].time)
            {
                return m_Keys[n - 1].value;
            }
            for (int i = 1; i < n; i++)
            {
                Keyframe a = m_Keys[i - 1];
                Keyframe b = m_Keys[i];
                if (time <= b.time)
                {
                    float dt = b.time - a.time;
                    if (dt <= 0f)
                    {
                        return b.value;
                    }
                    if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
                    {
                        return a.value;
                    }
                    float t = (time - a.time) / dt;
                    float t2 = t * t;
                    float t3 = t2 * t;
                    float h00 = 2f * t3 - 3f * t2 + 1f;
                    float h10 = t3 - 2f * t2 + t;
                    float h01 = -2f * t3 + 3f * t2;
                    float h11 = t3 - t2;
                    return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
                }
            }
            return m_Keys[n - 1].value;
        }
    }
}
