// Stand-in for the game ROUNDS: Map (the arena: its bounds and the solid ground under it) and MapManager with the current map.
using UnityEngine;

public class Map : MonoBehaviour
{
    // The arena's width and height, centred on the map's position; outside it a player is out of bounds.
    public Vector2 size = new Vector2(71.12f, 40f);

    public Vector2 ClosestPointInside(Vector2 point)
    {
        Vector2 half = size * 0.5f;
        Vector2 center = transform.position;
        return new Vector2(
            Mathf.Clamp(point.x, center.x - half.x, center.x + half.x),
            Mathf.Clamp(point.y, center.y - half.y, center.y + half.y));
    }
}

public class MapWrapper
{
    public Map Map;

    public MapWrapper(Map map)
    {
        Map = map;
    }
}

public class MapManager : MonoBehaviour
{
    private static MapManager current;

    public static MapManager instance
    {
        get
        {
            if (current == null)
            {
                RoundsHost.EnsureGame();
            }
            return current;
        }
    }

    public MapWrapper currentMap;
    public int currentLevelID = -1;

    private void Awake()
    {
        current = this;
    }

    // Builds the arena: a floor across the middle of the bounds, open at the sides and below.
    public Map LoadLevel()
    {
        if (currentMap != null && currentMap.Map != null)
        {
            Destroy(currentMap.Map.gameObject);
        }
        GameObject root = new GameObject("Map");
        Map map = root.AddComponent<Map>();
        GameObject floor = new GameObject("Ground");
        floor.transform.SetParent(root.transform, false);
        floor.transform.localPosition = new Vector3(0f, -10f, 0f);
        BoxCollider2D box = floor.AddComponent<BoxCollider2D>();
        box.size = new Vector2(50f, 2f);
        floor.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(50, 2), new Rect(0f, 0f, 50f, 2f), new Vector2(0.5f, 0.5f), 1f);
        currentLevelID++;
        currentMap = new MapWrapper(map);
        return map;
    }
}
