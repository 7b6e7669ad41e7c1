/*
 * Shows a short green circle that follows a transform, grows and fades over half a second, then
 * destroys its own GameObject. Run builds the SpriteRenderer and a circle sprite drawn in code.
 * Update animates it each frame, so Run must come first.
 */
using UnityEngine;

namespace DalbeVel.Effects;

public class HealEffectRunner : MonoBehaviour
{
    private float life = 0.5f;
    private float timer = 0f;
    private Transform target;
    private SpriteRenderer sr;

    public void Run(Transform followTarget)
    {
        target = followTarget;
        sr = gameObject.AddComponent<SpriteRenderer>();
        sr.sprite = CreateCircleSprite();
        sr.color = new Color(0.3f, 1f, 0.5f, 0.6f);
        sr.sortingLayerName = "MostFront";
        sr.sortingOrder = 50;
        transform.localScale = Vector3.one * 0.5f;
    }

    private Sprite CreateCircleSprite()
    {
        int size = 32;
        var tex = new Texture2D(size, size);
        var clear = new Color[size * size];
        float center = size / 2f;
        float radius = center - 1f;
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                clear[y * size + x] = dist <= radius ? Color.white : Color.clear;
            }
        }
        tex.SetPixels(clear);
        tex.Apply();
        // Pixels-per-unit equals the texture size, so the 32-pixel circle is one world unit wide
        // before the transform scale applies.
        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), size);
    }

    private void Update()
    {
        timer += Time.deltaTime;
        float t = timer / life;
        if (t >= 1f)
        {
            Destroy(gameObject);
            return;
        }
        if (target != null)
            transform.position = target.position;
        // At t = 0.5 (0.25 s in) the scale is 1.5 and alpha 0.3. The object is destroyed once t
        // reaches 1, so the drawn scale stays below 2.5.
        transform.localScale = Vector3.one * (0.5f + t * 2f);
        sr.color = new Color(0.3f, 1f, 0.5f, Mathf.Lerp(0.6f, 0f, t));
    }
}
