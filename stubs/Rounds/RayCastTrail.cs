// Stand-in for the game ROUNDS: RayCastTrail, which checks the path a bullet flew this frame for a player, a wall or the map's edge.
using UnityEngine;

public class RayCastTrail : MonoBehaviour
{
    public int teamID = -1;
    public LayerMask mask = -1;
    public LayerMask playerMask = -1;
    public float size = 0.1f;

    private ProjectileHit projectileHit;
    private Vector3 lastPos;
    private bool started;

    private void Start()
    {
        projectileHit = GetComponent<ProjectileHit>();
        lastPos = transform.position;
        started = true;
    }

    private void LateUpdate()
    {
        if (!started || projectileHit == null)
        {
            return;
        }
        // At most a few hits a frame: each bounce starts a new stretch from the bounce point.
        for (int i = 0; i < 4 && this != null && gameObject.activeInHierarchy; i++)
        {
            Vector2 from = lastPos;
            Vector2 to = transform.position;
            if (!CheckStretch(from, to))
            {
                break;
            }
        }
        if (this != null)
        {
            lastPos = transform.position;
        }
    }

    // Finds the nearest thing on from→to and hands it to ProjectileHit. True when the bullet is still flying after a hit.
    private bool CheckStretch(Vector2 from, Vector2 to)
    {
        Vector2 delta = to - from;
        float length = delta.magnitude;
        if (length < 0.0001f)
        {
            return false;
        }
        Vector2 dir = delta / length;
        float radius = size * Mathf.Abs(transform.localScale.x);

        float best = float.MaxValue;
        HitInfo bestHit = null;

        if (PlayerManager.instance != null)
        {
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy || !projectileHit.CanHit(p.data.healthHandler))
                {
                    continue;
                }
                Vector2 center = p.transform.position;
                float r = PlayerRadius(p) + radius;
                if (SegmentCircle(from, dir, length, center, r, out float t) && t < best)
                {
                    best = t;
                    Vector2 point = from + dir * t;
                    Vector2 normal = (point - center).sqrMagnitude > 0.0001f ? (point - center).normalized : -dir;
                    bestHit = new HitInfo
                    {
                        point = center + normal * PlayerRadius(p),
                        normal = normal,
                        transform = p.transform,
                        collider = p.GetComponentInChildren<Collider2D>(),
                        rigidbody = p.GetComponent<Rigidbody2D>()
                    };
                }
            }
        }

        // Walls by a ray, as the game checks them: a bullet's size widens its reach on players only.
        foreach (RaycastHit2D rh in Physics2D.CircleCastAll(from, 0f, dir, length, mask))
        {
            if (rh.distance >= best)
            {
                break;
            }
            if (!IsWall(rh.collider))
            {
                continue;
            }
            HitInfo wallHit = new HitInfo { point = rh.point, normal = rh.normal, collider = rh.collider, transform = rh.transform, rigidbody = rh.rigidbody };
            ProjectileHitSurface surface = rh.collider.GetComponentInParent<ProjectileHitSurface>();
            if (surface != null && surface.HitSurface(wallHit, gameObject) == ProjectileHitSurface.HasToStop.CanKeepGoing)
            {
                continue;
            }
            best = rh.distance;
            bestHit = wallHit;
            break;
        }

        if (TryGetMapBounds(out Rect bounds) && LeavesRect(from, dir, length, bounds, out float te, out Vector2 edgeNormal) && te < best)
        {
            best = te;
            bestHit = new HitInfo { point = from + dir * te, normal = edgeNormal };
        }

        if (bestHit == null)
        {
            return false;
        }
        Vector3 before = transform.position;
        projectileHit.Hit(bestHit);
        if (this == null || !gameObject.activeInHierarchy || transform.position == before)
        {
            return false;
        }
        lastPos = transform.position;
        return true;
    }

    // The current map's arena (MapManager's map), centred on the map.
    private static bool TryGetMapBounds(out Rect bounds)
    {
        Map map = MapManager.instance != null && MapManager.instance.currentMap != null ? MapManager.instance.currentMap.Map : null;
        if (map == null)
        {
            bounds = default(Rect);
            return false;
        }
        Vector2 center = map.transform.position;
        bounds = new Rect(center - map.size * 0.5f, map.size);
        return true;
    }

    private bool IsWall(Collider2D c)
    {
        if (c == null || c.isTrigger || c.transform.IsChildOf(transform))
        {
            return false;
        }
        return c.GetComponentInParent<Player>() == null && c.GetComponentInParent<ProjectileHit>() == null;
    }

    private static float PlayerRadius(Player p)
    {
        return 0.5f * Mathf.Max(Mathf.Abs(p.transform.localScale.x), Mathf.Abs(p.transform.localScale.y));
    }

    // First t in [0, length] where the ray from origin along dir enters the circle.
    private static bool SegmentCircle(Vector2 origin, Vector2 dir, float length, Vector2 center, float r, out float t)
    {
        Vector2 m = origin - center;
        float b = Vector2.Dot(m, dir);
        float c = m.sqrMagnitude - r * r;
        t = 0f;
        if (c <= 0f)
        {
            return true;
        }
        if (b > 0f)
        {
            return false;
        }
        float disc = b * b - c;
        if (disc < 0f)
        {
            return false;
        }
        t = -b - Mathf.Sqrt(disc);
        return t <= length;
    }

    // First t in [0, length] where the path crosses out of the rect, and the inward normal of that edge.
    private static bool LeavesRect(Vector2 origin, Vector2 dir, float length, Rect r, out float t, out Vector2 normal)
    {
        t = float.MaxValue;
        normal = Vector2.zero;
        if (dir.x > 0f && origin.x + dir.x * length > r.xMax)
        {
            Take(Mathf.Max(0f, (r.xMax - origin.x) / dir.x), Vector2.left, ref t, ref normal);
        }
        if (dir.x < 0f && origin.x + dir.x * length < r.xMin)
        {
            Take(Mathf.Max(0f, (r.xMin - origin.x) / dir.x), Vector2.right, ref t, ref normal);
        }
        if (dir.y > 0f && origin.y + dir.y * length > r.yMax)
        {
            Take(Mathf.Max(0f, (r.yMax - origin.y) / dir.y), Vector2.down, ref t, ref normal);
        }
        if (dir.y < 0f && origin.y + dir.y * length < r.yMin)
        {
            Take(Mathf.Max(0f, (r.yMin - origin.y) / dir.y), Vector2.up, ref t, ref normal);
        }
        return t <= length;
    }

    private static void Take(float candidate, Vector2 edgeNormal, ref float t, ref Vector2 normal)
    {
        if (candidate < t)
        {
            t = candidate;
            normal = edgeNormal;
        }
    }
}
