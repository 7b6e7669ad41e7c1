// Stand-in for the Unity engine: LineRenderer and TrailRenderer, which keep their points, widths and colours.
using System;

namespace UnityEngine
{
    public sealed class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[0];
        private Gradient gradient = TwoKeyGradient(Color.white, Color.white);

        public int positionCount
        {
            get { return points.Length; }
            set
            {
                int count = Math.Max(0, value);
                if (count != points.Length)
                {
                    Array.Resize(ref points, count);
                }
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length)
            {
                throw new IndexOutOfRangeException("LineRenderer.SetPosition: index " + index + " out of bounds (positionCount " + points.Length + ")");
            }
            points[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= points.Length)
            {
                throw new IndexOutOfRangeException("LineRenderer.GetPosition: index " + index + " out of bounds (positionCount " + points.Length + ")");
            }
            return points[index];
        }

        // As Unity: copies min(positions.Length, positionCount) points; positionCount stays.
        public void SetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, points.Length);
            Array.Copy(positions, points, n);
        }

        /// <summary>
        /// startWidth, endWidth and widthCurve are kept apart in this stub, so setting one leaves
        /// the others unchanged; in Unity the two widths are read from and written into widthCurve.
        /// </summary>
        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public AnimationCurve widthCurve { get; set; }

        public Color startColor
        {
            get { return gradient.Evaluate(0f); }
            set { gradient = TwoKeyGradient(value, endColor); }
        }

        public Color endColor
        {
            get { return gradient.Evaluate(1f); }
            set { gradient = TwoKeyGradient(startColor, value); }
        }

        public Gradient colorGradient
        {
            get { return gradient; }
            set { gradient = value ?? TwoKeyGradient(Color.white, Color.white); }
        }

        public bool useWorldSpace { get; set; } = true;

        public bool loop { get; set; }

        public int numCapVertices { get; set; }

        public int numCornerVertices { get; set; }

        internal static Gradient TwoKeyGradient(Color start, Color end)
        {
            Gradient g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(start, 0f), new GradientColorKey(end, 1f) },
                new[] { new GradientAlphaKey(start.a, 0f), new GradientAlphaKey(end.a, 1f) });
            return g;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        private Gradient gradient = LineRenderer.TwoKeyGradient(Color.white, Color.white);

        public float time { get; set; } = 5f;

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public AnimationCurve widthCurve { get; set; }

        public Color startColor
        {
            get { return gradient.Evaluate(0f); }
            set { gradient = LineRenderer.TwoKeyGradient(value, endColor); }
        }

        public Color endColor
        {
            get { return gradient.Evaluate(1f); }
            set { gradient = LineRenderer.TwoKeyGradient(startColor, value); }
        }

        public Gradient colorGradient
        {
            get { return gradient; }
            set { gradient = value ?? LineRenderer.TwoKeyGradient(Color.white, Color.white); }
        }

        public float minVertexDistance { get; set; } = 0.1f;

        public bool emitting { get; set; } = true;

        public int numCapVertices { get; set; }

        public int numCornerVertices { get; set; }
    }
}
