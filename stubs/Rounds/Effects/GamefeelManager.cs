// Stand-in for the game ROUNDS: GamefeelManager, the screen shake, kept as a vector that fades (no camera moves here).
using UnityEngine;

public class GamefeelManager : MonoBehaviour
{
    private static GamefeelManager current;

    public Vector2 shake;

    private static GamefeelManager Instance
    {
        get
        {
            if (current == null)
            {
                GameObject go = new GameObject("GamefeelManager");
                DontDestroyOnLoad(go);
                current = go.AddComponent<GamefeelManager>();
            }
            return current;
        }
    }

    public static void GameFeel(Vector2 force)
    {
        Instance.shake += force;
    }

    private void Update()
    {
        shake = Vector2.Lerp(shake, Vector2.zero, Mathf.Clamp01(Time.deltaTime * 10f));
    }
}
