// Stand-in for the game ROUNDS: LineEffect, an expanding ring drawn with a LineRenderer (explosions, blasts).
using System.Collections;
using UnityEngine;

public class LineEffect : MonoBehaviour
{
    public float radius = 3f;
    public float offsetMultiplier = 1f;
    public bool playOnAwake;
    public float duration = 0.5f;
    public Gradient colorOverTime = new Gradient();

    private bool inited;
    private float startWidth = 0.5f;
    private LineRenderer line;

    private void Awake()
    {
        if (playOnAwake)
        {
            Play();
        }
    }

    private void Init()
    {
        if (inited)
        {
            return;
        }
        line = GetComponent<LineRenderer>();
        if (line == null)
        {
            line = gameObject.AddComponent<LineRenderer>();
        }
        line.useWorldSpace = false;
        line.loop = true;
        inited = true;
    }

    public void Play()
    {
        Init();
        StopAllCoroutines();
        StartCoroutine(Grow());
    }

    // The ring grows to its radius while its width shrinks and its colour follows colorOverTime.
    private IEnumerator Grow()
    {
        const int segments = 24;
        line.positionCount = segments;
        float t = 0f;
        while (t < duration)
        {
            float f = t / duration;
            float r = radius * Mathf.Lerp(0.2f, 1f, f);
            for (int i = 0; i < segments; i++)
            {
                float a = i * Mathf.PI * 2f / segments;
                line.SetPosition(i, new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, 0f));
            }
            line.startWidth = startWidth * (1f - f);
            line.endWidth = line.startWidth;
            Color c = colorOverTime.Evaluate(f);
            line.startColor = c;
            line.endColor = c;
            t += Time.deltaTime;
            yield return null;
        }
        line.positionCount = 0;
    }
}
