// Stand-in for the Unity engine: Gradient and its colour and alpha keys, evaluated as Unity does.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set { m_ColorKeys = Sorted(value ?? new GradientColorKey[0]); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            m_AlphaKeys = Sorted(alphaKeys ?? new GradientAlphaKey[0]);
        }

        /// <summary>
        /// Evaluate always blends linearly between neighbouring keys; Unity's Gradient also has a
        /// fixed mode that holds each key's colour up to the next key, and this stub has no such
        /// mode.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = EvaluateColor(time);
            c.a = EvaluateAlpha(time);
            return c;
        }

        private static GradientColorKey[] Sorted(GradientColorKey[] keys)
        {
            GradientColorKey[] copy = (GradientColorKey[])keys.Clone();
            Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
            return copy;
        }

        private static GradientAlphaKey[] Sorted(GradientAlphaKey[] keys)
        {
            GradientAlphaKey[] copy = (GradientAlphaKey[])keys.Clone();
            Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
            return copy;
        }

        private Color EvaluateColor(float t)
        {
            GradientColorKey[] keys = m_ColorKeys;
            if (keys.Length == 0)
            {
                return Color.white;
            }
            if (t <= keys[0].time)
            {
                return keys[0].color;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (t <= keys[i].time)
                {
                    float span = keys[i].time - keys[i - 1].time;
                    float f = span > 0f ? (t - keys[i - 1].time) / span : 1f;
                    return Color.LerpUnclamped(keys[i - 1].color, keys[i].color, f);
                }
            }
            return keys[keys.Length - 1].color;
        }

        private float EvaluateAlpha(float t)
        {
            GradientAlphaKey[] keys = m_AlphaKeys;
            if (keys.Length == 0)
            {
                return 1f;
            }
            if (t <= keys[0].time)
            {
                return keys[0].alpha;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (t <= keys[i].time)
                {
                    float span = keys[i].time - keys[i - 1].time;
                    float f = span > 0f ? (t - keys[i - 1].time) / span : 1f;
                    return Mathf.LerpUnclamped(keys[i - 1].alpha, keys[i].alpha, f);
                }
            }
            return keys[keys.Length - 1].alpha;
        }
    }
}
