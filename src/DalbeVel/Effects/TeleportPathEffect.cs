/*
 * Draws a short teleport trail: a straight line between two world points, a ring at each end and a
 * small square sprite that moves from start to end. Create makes a new GameObject, and Setup
 * builds three LineRenderer children and the sprite child, all using one material that is made
 * once and shared. Each frame Update advances a timer. It moves the sprite and grows the end ring
 * with a quadratic ease-out, and fades the alpha and thins the widths linearly. It destroys the
 * whole object when progress reaches 1, or earlier if a given owner's data reports dead.
 */
using UnityEngine;

namespace DalbeVel.Effects
{
    public class TeleportPathEffect : MonoBehaviour
    {
        private const int RingSegments = 40;
        /// <summary>
        /// Static, so one material is shared by every renderer of every instance; GetMaterial
        /// creates it on first use.
        /// </summary>
        private static Material sharedMaterial;
        private LineRenderer path;
        private LineRenderer startRing;
        private LineRenderer endRing;
        private SpriteRenderer traveler;
        private Vector3 start;
        private Vector3 end;
        /// <summary>
        /// Optional; when it is null the effect ends only by its timer.
        /// </summary>
        private Player owner;
        private Color color;
        private float timer;
        private float life;
        /// <summary>
        /// Base size for both rings and the traveler, derived from playerScale in Setup.
        /// </summary>
        private float radius;

        public static GameObject Create(Vector3 from, Vector3 to, Color effectColor, float playerScale = 1f, float duration = 0.45f, Player owner = null)
        {
            GameObject obj = new GameObject("TeleportPathEffect");
            TeleportPathEffect effect = obj.AddComponent<TeleportPathEffect>();
            effect.Setup(from, to, effectColor, playerScale, duration, owner);
            return obj;
        }

        private void Setup(Vector3 from, Vector3 to, Color effectColor, float playerScale, float duration, Player owner)
        {
            start = from;
            end = to;
            this.owner = owner;
            color = effectColor;
            // The floor keeps timer / life finite in Update; a duration of 0 becomes a 0.1 s life.
            life = Mathf.Max(0.1f, duration);
            // Abs makes a negative (mirrored) scale give a positive radius. For example,
            // playerScale 1 gives 0.9, and 0.2 gives 0.18, which is raised to the 0.35 floor.
            radius = Mathf.Max(0.35f, 0.9f * Mathf.Abs(playerScale));
            // The root sits at the origin and the children are parented with worldPositionStays
            // false, so each child's position is set directly in world terms below.
            transform.position = Vector3.zero;

            path = CreateLine("Path", false, 0.14f);
            // CreateLine sets local space for every line; the path switches back to world space so
            // its two points are the raw start and end.
            path.useWorldSpace = true;
            path.positionCount = 2;
            path.SetPosition(0, start);
            path.SetPosition(1, end);

            startRing = CreateLine("StartRing", true, 0.12f);
            endRing = CreateLine("EndRing", true, 0.12f);
            startRing.transform.position = start;
            endRing.transform.position = end;
            // The rings are drawn in local space around their own transforms, and these radii
            // equal the values Update's Lerps give at progress 0, so the first frame does not
            // jump.
            DrawRing(startRing, radius * 0.45f);
            DrawRing(endRing, radius * 0.25f);

            GameObject travelerObject = new GameObject("Traveler");
            travelerObject.transform.SetParent(transform, false);
            traveler = travelerObject.AddComponent<SpriteRenderer>();
            // The full 1x1 white texture at 1 pixel per unit gives a one-unit square, so
            // localScale alone sets its size and traveler.color tints it.
            traveler.sprite = Sprite.Create(
                Texture2D.whiteTexture,
                new Rect(0f, 0f, 1f, 1f),
                new Vector2(0.5f, 0.5f),
                1f);
            traveler.material = GetMaterial();
            traveler.color = color;
            traveler.sortingLayerName = "MostFront";
            // Order 61 keeps the traveler above the lines, which use 60 on the same layer.
            traveler.sortingOrder = 61;
            travelerObject.transform.position = start;
            // For example, radius 0.9 gives 0.162, which is raised to 0.16 only when radius is
            // below about 0.89.
            travelerObject.transform.localScale = Vector3.one * Mathf.Max(0.16f, radius * 0.18f);
        }

        private LineRenderer CreateLine(string name, bool loop, float width)
        {
            GameObject obj = new GameObject(name);
            obj.transform.SetParent(transform, false);
            LineRenderer line = obj.AddComponent<LineRenderer>();
            line.material = GetMaterial();
            line.startColor = color;
            line.endColor = color;
            line.startWidth = width;
            line.endWidth = width;
            line.loop = loop;
            line.useWorldSpace = false;
            line.sortingLayerName = "MostFront";
            line.sortingOrder = 60;
            return line;
        }

        private static Material GetMaterial()
        {
            if (sharedMaterial == null)
            {
                sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            }

            return sharedMaterial;
        }

        private static void DrawRing(LineRenderer line, float ringRadius)
        {
            line.positionCount = RingSegments;
            // Places RingSegments points at equal angles on a circle. Because the ring lines have
            // loop set, the last point joins the first, so no duplicate closing point is needed.
            for (int i = 0; i < RingSegments; i++)
            {
                float angle = i / (float)RingSegments * Mathf.PI * 2f;
                line.SetPosition(i, new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * ringRadius);
            }
        }

        private void Update()
        {
            // Removes the effect at once if its owner dies, without waiting for the fade.
            if (owner != null && owner.data != null && owner.data.dead)
            {
                Destroy(gameObject);
                return;
            }

            timer += Time.deltaTime;
            float progress = Mathf.Clamp01(timer / life);
            // Quadratic ease-out: progress 0.5 gives travel 0.75, so the traveler covers most of
            // the distance early.
            float travel = 1f - Mathf.Pow(1f - progress, 2f);
            // Alpha runs linearly from 0.9 to 0 and is shared by the path and both rings.
            float fade = Mathf.Lerp(0.9f, 0f, progress);
            Color faded = new Color(color.r, color.g, color.b, fade);

            path.startColor = faded;
            path.endColor = faded;
            path.startWidth = Mathf.Lerp(0.14f, 0.03f, progress);
            path.endWidth = path.startWidth;

            float startRadius = Mathf.Lerp(radius * 0.45f, radius * 0.9f, progress);
            // The end ring grows with the eased travel value, so it expands in step with the
            // traveler arriving.
            float endRadius = Mathf.Lerp(radius * 0.25f, radius * 1.15f, travel);
            DrawRing(startRing, startRadius);
            DrawRing(endRing, endRadius);
            startRing.startColor = faded;
            startRing.endColor = faded;
            endRing.startColor = faded;
            endRing.endColor = faded;
            startRing.startWidth = Mathf.Lerp(0.12f, 0.03f, progress);
            startRing.endWidth = startRing.startWidth;
            // Both rings take the start ring's width, so they thin together.
            endRing.startWidth = startRing.startWidth;
            endRing.endWidth = startRing.startWidth;

            if (traveler != null)
            {
                traveler.transform.position = Vector3.Lerp(start, end, travel);
                traveler.color = new Color(color.r, color.g, color.b, Mathf.Lerp(1f, 0f, progress));
            }

            // Clamp01 makes progress exactly 1 once timer reaches life, so this is always reached.
            if (progress >= 1f)
            {
                Destroy(gameObject);
            }
        }
    }
}
