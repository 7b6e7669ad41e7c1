/*
 * Draws six animated flame tongues around a projectile and tints the bullet: green if its owner is
 * on the local player's team, and pink otherwise. Start finds the projectile and owner through the
 * parent and decides friendliness once. It then colours the bullet and builds one child
 * LineRenderer per flame, all sharing a single static material. Update redraws each flame's four
 * points at most about 33 times per second from Time.time. OnDestroy removes the child flame
 * objects.
 */
using UnityEngine;
using UnboundLib;

namespace DalbeVel.Cards
{
public class ScorchBulletVisual : MonoBehaviour
{
    private ProjectileHit projectile;
    private Player owner;
    private LineRenderer[] flameLines;
    
    /// <summary>
    /// Stays -1 when there is no owner; the friendliness check then compares team IDs against -1.
    /// </summary>
    private int ownerTeamID = -1;
    private const int FLAME_COUNT = 6;
    /// <summary>
    /// Static, so every bullet shares one material instead of creating its own.
    /// </summary>
    private static Material sharedMaterial;
    
    private float[] phaseOffsets;
    private float[] speeds;
    private float[] baseAngles;
    /// <summary>
    /// Throttles redraws to at most one every 0.03 s.
    /// </summary>
    private float updateTimer = 0f;
    private const float UPDATE_INTERVAL = 0.03f;
    
    private bool isFriendly;
    
    private void Start()
    {
        projectile = GetComponentInParent<ProjectileHit>();
        // Without a projectile parent nothing is built, and Update returns early because
        // flameLines stays null.
        if (projectile == null) return;
        
        owner = projectile.ownPlayer;
        
        if (owner != null)
        {
            ownerTeamID = owner.teamID;
        }
        
        if (sharedMaterial == null)
        {
            sharedMaterial = new Material(Shader.Find("Sprites/Default"));
        }
        
        // Decided once at spawn, so the colours stay fixed for the bullet's whole life.
        isFriendly = IsFriendlyForLocalPlayer();
        
        ColorBullet();
        CreateFlameEffect();
    }
    
    private void ColorBullet()
    {
        // Takes the first SpriteRenderer found on this object or its parents as the bullet sprite.
        SpriteRenderer bulletSprite = GetComponentInParent<SpriteRenderer>();
        if (bulletSprite != null)
        {
            if (isFriendly)
            {
                bulletSprite.color = new Color(0f, 1f, 0.1f, 1f);
            }
            else
            {
                bulletSprite.color = new Color(1f, 0.4f, 1f, 1f);
            }
        }
    }
    
    private void CreateFlameEffect()
    {
        flameLines = new LineRenderer[FLAME_COUNT];
        phaseOffsets = new float[FLAME_COUNT];
        speeds = new float[FLAME_COUNT];
        baseAngles = new float[FLAME_COUNT];
        
        Gradient gradient = CreateFlameGradient();
        // With 60 degree spacing the flames sit at 0, 60, 120, 180, 240 and 300 degrees around the
        // bullet.
        float angleStep = 360f / FLAME_COUNT;
        
        for (int i = 0; i < FLAME_COUNT; i++)
        {
            GameObject flameObj = new GameObject($"Flame_{i}");
            flameObj.transform.SetParent(transform);
            flameObj.transform.localPosition = Vector3.zero;
            
            LineRenderer line = flameObj.AddComponent<LineRenderer>();
            
            line.material = sharedMaterial;
            line.positionCount = 4;
            // Local space makes the flames follow the bullet, with only their shape redrawn.
            line.useWorldSpace = false;
            line.colorGradient = gradient;
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            line.sortingOrder = 5;
            
            AnimationCurve widthCurve = new AnimationCurve();
            // Width runs from 0.21 at the bullet to 0.029 at the far end, tapering each tongue.
            widthCurve.AddKey(0f, 0.21f);
            widthCurve.AddKey(0.5f, 0.115f);
            widthCurve.AddKey(1f, 0.029f);
            line.widthCurve = widthCurve;
            
            flameLines[i] = line;
            baseAngles[i] = i * angleStep * Mathf.Deg2Rad;
            // Phases of 0 to 2.5 in steps of 0.5, and speeds of 8, 10, 12 repeating, keep
            // neighbouring flames out of step.
            phaseOffsets[i] = i * 0.5f;
            speeds[i] = 8f + (i % 3) * 2f;
        }
    }
    
    /// <summary>
    /// Keys run from the line's first point at the bullet, which is opaque, to its far end, which
    /// is fully transparent. Friendly flames use darker shades of the same green as the bullet.
    /// </summary>
    private Gradient CreateFlameGradient()
    {
        Gradient gradient = new Gradient();
        
        Color tip, mid1, mid2, base_color;
        
        if (isFriendly)
        {
            Color baseGreen = new Color(0f, 1f, 0.1f);
            tip = baseGreen;
            mid1 = baseGreen;
            mid2 = baseGreen * 0.75f;
            base_color = baseGreen * 0.3f;
        }
        else
        {
            tip = new Color(1f, 0.4f, 1f);
            mid1 = new Color(0.7f, 0.2f, 1f);
            mid2 = new Color(0.4f, 0.1f, 0.8f);
            base_color = new Color(0.2f, 0.05f, 0.4f);
        }
        
        gradient.SetKeys(
            new GradientColorKey[] {
                new GradientColorKey(tip, 0f),
                new GradientColorKey(mid1, 0.25f),
                new GradientColorKey(mid2, 0.6f),
                new GradientColorKey(base_color, 1f)
            },
            new GradientAlphaKey[] {
                new GradientAlphaKey(1f, 0f),
                new GradientAlphaKey(0.9f, 0.25f),
                new GradientAlphaKey(0.5f, 0.6f),
                new GradientAlphaKey(0f, 1f)
            }
        );
        
        return gradient;
    }
    
    private bool IsFriendlyForLocalPlayer()
    {
        // A missing player manager counts as not friendly.
        if (PlayerManager.instance == null) return false;
        
        var players = PlayerManager.instance.players;
        for (int i = 0; i < players.Count; i++)
        {
            Player player = players[i];
            // Compares team IDs with the first player whose network view belongs to this client;
            // if no player matches, the method returns false.
            if (player != null && player.data != null && player.data.view != null && player.data.view.IsMine)
            {
                return player.teamID == ownerTeamID;
            }
        }
        
        return false;
    }
    
    private void Update()
    {
        // Animation stops if the owner is gone, leaving the flames in their last pose.
        if (owner == null || flameLines == null) return;
        
        updateTimer += Time.deltaTime;
        if (updateTimer < UPDATE_INTERVAL) return;
        // Set back to zero rather than reduced, so a long frame causes no catch-up redraws.
        updateTimer = 0f;
        
        float time = Time.time;
        
        for (int i = 0; i < FLAME_COUNT; i++)
        {
            if (flameLines[i] == null) continue;
            UpdateFlamePositions(i, time);
        }
    }

    private void UpdateFlamePositions(int index, float time)
    {
        LineRenderer line = flameLines[index];
        float baseAngle = baseAngles[index];
        float phase = phaseOffsets[index];
        float speed = speeds[index];
        
        // Each flame swings up to 0.26 rad, about 15 degrees, each side of its base direction, at
        // half its speed.
        float wiggle = Mathf.Sin(time * speed * 0.5f + phase) * 0.26f;
        float angle = baseAngle + wiggle;
        
        float cos = Mathf.Cos(angle);
        float sin = Mathf.Sin(angle);
        
        const float maxLength = 0.36f;
        // The length pulses between 0.216 and 0.504 units.
        float length = maxLength + Mathf.Sin(time * speed + phase) * 0.144f;
        
        for (int i = 0; i < 4; i++)
        {
            // Points sit at 0, 1/3, 2/3 and 1 of the length, so the first point is always at the
            // bullet's centre.
            float t = i / 3f;
            float r = t * length;
            
            // The sideways wobble grows with t: it is zero at the base and at most 0.072 at the
            // tip.
            float wobble = Mathf.Sin(time * speed * 1.5f + phase + t * 2f) * 0.072f * t;
            
            // Rotates the local point (r, wobble) by angle, so the wobble stays perpendicular to
            // the flame. For example, angle 0 gives x = r and y = wobble.
            float x = cos * r - sin * wobble;
            float y = sin * r + cos * wobble;
            
            line.SetPosition(i, new Vector3(x, y, 0f));
        }
    }
    
    private void OnDestroy()
    {
        // There is nothing to clean up if Start never built the flames.
        if (flameLines == null) return;
        for (int i = 0; i < flameLines.Length; i++)
        {
            if (flameLines[i] != null && flameLines[i].gameObject != null)
            {
                // Only the child flame objects are destroyed; the shared static material stays for
                // other bullets.
                UnityEngine.Object.Destroy(flameLines[i].gameObject);
            }
        }
    }
}
}
