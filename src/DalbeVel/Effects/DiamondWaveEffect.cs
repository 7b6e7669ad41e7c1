/*
 * Draws a diamond-shaped outline that grows and fades around its object, then destroys itself.
 * Start builds a looping four-point LineRenderer in local space. Each Update moves the points and
 * sets alpha and width from the fraction of the lifetime that has passed. The object is also
 * removed early once its owner player is dead.
 */
using UnityEngine;

namespace DalbeVel.Effects
{
    public class DiamondWaveEffect : MonoBehaviour
    {
        public Player owner;
        public Color color = new Color(1f, 0.54f, 0.12f, 1f);

        /// <summary>
        /// Lifetime in seconds. Update divides elapsed time by it to get progress from 0 to 1.
        /// </summary>
        private float life = 0.65f;
        private float timer = 0f;
        public float maxRadius = 2f;

        private LineRenderer line;

        private void Start()
        {
            line = gameObject.AddComponent<LineRenderer>();
            line.useWorldSpace = false;
            line.loop = true;
            line.startWidth = 0.25f;
            line.endWidth = 0.25f;
            line.material = new Material(Shader.Find("Sprites/Default"));
            line.startColor = color;
            line.endColor = color;
            line.sortingLayerName = "MostFront";
            line.sortingOrder = 50;
            line.positionCount = 4;

            UpdateDiamond(0.1f);
        }

        private void UpdateDiamond(float radius)
        {
            line.SetPosition(0, new Vector3(0f, radius, 0f));
            line.SetPosition(1, new Vector3(radius, 0f, 0f));
            line.SetPosition(2, new Vector3(0f, -radius, 0f));
            line.SetPosition(3, new Vector3(-radius, 0f, 0f));
        }

        private void Update()
        {
            if (owner != null && owner.data != null && owner.data.dead)
            {
                Destroy(gameObject);
                return;
            }

            timer += Time.deltaTime;
            float t = timer / life;

            if (t >= 1f)
            {
                Destroy(gameObject);
                return;
            }

            // At timer 0.325 of the 0.65 life, t is 0.5. The radius is then 0.1 + (maxRadius −
            // 0.1) × 0.5, which is 1.05 for the default 2, the alpha is 0.5 and the width is
            // 0.145.
            float radius = Mathf.Lerp(0.1f, maxRadius, t);
            UpdateDiamond(radius);

            var col = new Color(color.r, color.g, color.b, Mathf.Lerp(1f, 0f, t));
            line.startColor = col;
            line.endColor = col;
            line.startWidth = Mathf.Lerp(0.25f, 0.04f, t);
            line.endWidth = line.startWidth;
        }
    }
}
