/*
 * Plays a one-shot burst of ground spikes at an impact point and deals radial damage to nearby
 * players. StartEffect records the caster's size and starts RunEffect. In the first frame,
 * RunEffect builds a flash, a row of spikes on each side and debris, then deals damage once. It
 * then animates everything frame by frame. Spikes are placed outward from the center:
 * HasObstacleBetween skips points behind walls, and TryFindSurfaceAt snaps each spike onto the
 * given ground collider, starting from the previous spike's height. When the animation ends, or
 * the battle stops, every created object and the runner's own GameObject are destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Each runner is single-use, because RunEffect destroys its GameObject at the end.
    /// </summary>
    public class EarthspearsEffectRunner : MonoBehaviour
    {
        public void StartEffect(Vector3 impactPos, float leftRadius, float rightRadius, float fallSpeed, float leftBound, float rightBound,
            Player owner, float damage, int stackCount, Sprite circleSprite, Sprite spikeSprite, Material material, float playerSize, Collider2D groundCollider)
        {
            // This is stored before StartCoroutine because the coroutine runs its placement code
            // at once, up to its first yield, and both raycast helpers read this field there.
            this.playerSize = playerSize;
            StartCoroutine(RunEffect(impactPos, leftRadius, rightRadius, fallSpeed, leftBound, rightBound, owner, damage, stackCount,
                circleSprite, spikeSprite, material, groundCollider));
        }
        
        /// <summary>
        /// Returns true when a wall-like solid surface lies on a horizontal ray from the impact to
        /// spikeX, so spikes do not appear past a wall. The ray sits 0.5 above the impact, plus 0.2
        /// per unit of size above 1: size 1.5 gives 0.6.
        /// </summary>
        private bool HasObstacleBetween(Vector3 impactPos, float spikeX)
        {
            float raycastHeight = 0.5f + (playerSize - 1f) * 0.2f;
            Vector2 rayStart = new Vector2(impactPos.x, impactPos.y + raycastHeight);
            Vector2 rayEnd = new Vector2(spikeX, impactPos.y + raycastHeight);
            Vector2 direction = (rayEnd - rayStart).normalized;
            float distance = Mathf.Abs(spikeX - impactPos.x);
            
            // Points within 0.1 of the center never count as blocked, which also avoids casting
            // with a zero-length direction.
            if (distance < 0.1f) return false;
            
            RaycastHit2D[] hits = Physics2D.RaycastAll(rayStart, direction, distance);
            foreach (var hit in hits)
            {
                // Triggers, players, the BackgroundObject layer and objects whose name contains
                // _BG never block.
                if (hit.collider == null || hit.collider.isTrigger) continue;
                if (hit.collider.GetComponentInParent<Player>() != null) continue;
                
                string layerName = LayerMask.LayerToName(hit.collider.gameObject.layer);
                if (layerName == "BackgroundObject") continue;
                
                if (hit.collider.gameObject.name.Contains("_BG")) continue;
                
                // Only faces whose normal has |x| of at least 0.7 (slopes of roughly 45 degrees or
                // steeper) count as walls, so floors the ray grazes are ignored.
                if (Mathf.Abs(hit.normal.x) < 0.7f) continue;
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// Casts down from above the reference height: first straight down, then tilted 0.3 left
        /// and right. It returns the first hit that qualifies. Only targetCollider counts, so
        /// spikes stay on the struck surface. On failure, or when targetCollider is null, it
        /// returns false with point zero and normal up.
        /// </summary>
        private bool TryFindSurfaceAt(float spikeX, float groundY, float lastFoundY, Collider2D targetCollider,
            out Vector2 surfacePoint, out Vector2 surfaceNormal)
        {
            surfacePoint = Vector2.zero;
            surfaceNormal = Vector2.up;
            if (targetCollider == null) return false;

            // -9999 means no earlier spike was found. Otherwise the search follows the previous
            // spike's height, so a row can climb or descend a slope step by step.
            float startY = lastFoundY > -9999f ? lastFoundY : groundY;

            // At size 1 the straight ray spans from 1.5 above to 1.5 below the reference height.
            // Each extra unit of size raises the start and lengthens the ray by 0.5, so the lower
            // end stays at 1.5 below.
            float upOffset = 1.5f + (playerSize - 1f) * 0.5f;
            float downDist = 3f + (playerSize - 1f) * 0.5f;
            Vector2 rayStart = new Vector2(spikeX, startY + upOffset);
            
            Vector2[] dirs = new Vector2[]
            {
                Vector2.down,
                new Vector2(-0.3f, -1f).normalized,
                new Vector2(0.3f, -1f).normalized
            };
            
            foreach (var dir in dirs)
            {
                RaycastHit2D[] hits = Physics2D.RaycastAll(rayStart, dir, downDist);
                foreach (var hit in hits)
                {
                    if (hit.collider == null || hit.collider.isTrigger) continue;
                    if (hit.collider != targetCollider) continue;
                    // Normals with y under 0.25 (steeper than about 75 degrees, or facing down)
                    // are rejected, so spikes never sit on walls or ceilings.
                    if (hit.normal.y < 0.25f) continue;
                    
                    surfacePoint = hit.point;
                    surfaceNormal = hit.normal;
                    return true;
                }
            }
            
            return false;
        }

        private IEnumerator RunEffect(Vector3 impactPos, float leftRadius, float rightRadius, float fallSpeed, float leftBound, float rightBound,
            Player owner, float damage, int stackCount, Sprite circleSprite, Sprite spikeSprite, Material material, Collider2D groundCollider)
        {
            // Damage uses a circle of the larger radius around the impact, regardless of where
            // spikes were actually placed.
            float damageRadius = Mathf.Max(leftRadius, rightRadius);
            // Maps fall speed to intensity: 8 gives 0, 18 gives 0.5 and 28 gives 1. Speeds below 8
            // give negative values, which shrink the spikes, the flash and the debris.
            float fallSpeedFactor = (fallSpeed - 8f) / 20f;
            Vector3 flashPos = impactPos + Vector3.up * 0.05f;
            
            List<GameObject> allObjects = new List<GameObject>();
            List<SpikeInfo> spikes = new List<SpikeInfo>();
            List<ParticleInfo> allParticles = new List<ParticleInfo>();
            
            GameObject flashObj = new GameObject("EarthspearsFlash");
            flashObj.transform.position = flashPos;
            SpriteRenderer flashSprite = flashObj.AddComponent<SpriteRenderer>();
            flashSprite.sprite = circleSprite;
            flashSprite.material = material;
            flashSprite.color = new Color(1f, 0.6f, 0.2f, 1f);
            flashSprite.sortingOrder = 110;
            flashObj.transform.localScale = Vector3.one * 0.1f;
            allObjects.Add(flashObj);
            
            // Four spikes per unit of radius, with at least two per side: a radius of 1.2 gives
            // (int)4.8 = 4.
            int leftSpikeCount = Mathf.Max(2, (int)(leftRadius * 4));
            int rightSpikeCount = Mathf.Max(2, (int)(rightRadius * 4));
            
            float currentScale = 0.6f + fallSpeedFactor * 1f;
            float lastSpikeY = -9999f;
            
            // The center spike is searched from the impact height itself. If it is placed, both
            // sides start their height chain from it.
            if (TryFindSurfaceAt(impactPos.x, impactPos.y, -9999f, groundCollider, out Vector2 centerPoint, out Vector2 centerNormal))
            {
                float height = currentScale * UnityEngine.Random.Range(0.9f, 1.1f);
                CreateSpike(centerPoint, centerNormal, height, fallSpeedFactor, 0f, spikeSprite, material, allObjects, spikes);
                lastSpikeY = centerPoint.y;
            }
            
            float leftLastY = lastSpikeY > -9999f ? lastSpikeY : impactPos.y;
            for (int i = 0; i < leftSpikeCount; i++)
            {
                // Spikes sit at even fractions of the radius, and the last one lands exactly at
                // the edge: with 4 spikes, t is 0.25, 0.5, 0.75 and 1.
                float t = (float)(i + 1) / leftSpikeCount;
                float xOffset = -leftRadius * t;
                float spikeX = impactPos.x + xOffset;
                
                // The loop continues rather than stopping, so each point is tested on its own
                // against the bound (kept 0.1 inside it) and against walls.
                if (spikeX < leftBound + 0.1f) continue;
                if (HasObstacleBetween(impactPos, spikeX)) continue;
                
                if (TryFindSurfaceAt(spikeX, impactPos.y, leftLastY, groundCollider, out Vector2 spikePoint, out Vector2 spikeNormal))
                {
                    float distFromCenter = Mathf.Abs(xOffset) / Mathf.Max(0.1f, leftRadius);
                    // Quadratic falloff with a 0.15 floor: t = 0.5 gives 0.75 of currentScale,
                    // while t = 1 gives 0, which is raised to 0.15. Each height is then jittered
                    // by ±15%.
                    float falloff = 1f - distFromCenter * distFromCenter;
                    float height = currentScale * Mathf.Max(0.15f, falloff) * UnityEngine.Random.Range(0.85f, 1.15f);
                    CreateSpike(spikePoint, spikeNormal, height, fallSpeedFactor, distFromCenter, spikeSprite, material, allObjects, spikes);
                    // Only a successful placement moves the chain height, so after a gap the next
                    // search stays anchored at the last placed spike.
                    leftLastY = spikePoint.y;
                }
            }
            
            // The right side keeps its own chain height, so each side follows its own slope.
            float rightLastY = lastSpikeY > -9999f ? lastSpikeY : impactPos.y;
            for (int i = 0; i < rightSpikeCount; i++)
            {
                float t = (float)(i + 1) / rightSpikeCount;
                float xOffset = rightRadius * t;
                float spikeX = impactPos.x + xOffset;
                
                if (spikeX > rightBound - 0.1f) continue;
                if (HasObstacleBetween(impactPos, spikeX)) continue;
                
                if (TryFindSurfaceAt(spikeX, impactPos.y, rightLastY, groundCollider, out Vector2 spikePoint, out Vector2 spikeNormal))
                {
                    float distFromCenter = Mathf.Abs(xOffset) / Mathf.Max(0.1f, rightRadius);
                    float falloff = 1f - distFromCenter * distFromCenter;
                    float height = currentScale * Mathf.Max(0.15f, falloff) * UnityEngine.Random.Range(0.85f, 1.15f);
                    CreateSpike(spikePoint, spikeNormal, height, fallSpeedFactor, distFromCenter, spikeSprite, material, allObjects, spikes);
                    rightLastY = spikePoint.y;
                }
            }
            
            // 8 debris pieces at factor 0 and 13 at 0.5. At a factor of -0.8 or lower the count is
            // zero or negative, and no debris spawns.
            int particleCount = 8 + (int)(fallSpeedFactor * 10);
            for (int i = 0; i < particleCount; i++)
            {
                GameObject particle = new GameObject($"Debris_{i}");
                particle.transform.position = flashPos + new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), 0.1f, 0f);
                SpriteRenderer pSprite = particle.AddComponent<SpriteRenderer>();
                pSprite.sprite = circleSprite;
                pSprite.material = material;
                pSprite.color = new Color(0.6f, 0.5f, 0.4f, 1f);
                pSprite.sortingOrder = 115;
                float pSize = UnityEngine.Random.Range(0.04f, 0.1f);
                particle.transform.localScale = Vector3.one * pSize;
                
                // Launch angles of 30 to 150 degrees start every piece moving upward.
                float angle = UnityEngine.Random.Range(30f, 150f) * Mathf.Deg2Rad;
                float speed = UnityEngine.Random.Range(2f, 5f) * (1f + fallSpeedFactor * 0.5f);
                allObjects.Add(particle);
                allParticles.Add(new ParticleInfo
                {
                    obj = particle,
                    sprite = pSprite,
                    velocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * speed
                });
            }
            
            // Damage is applied once, in the starting frame, before any spike is visible.
            DealDamage(impactPos, damage, damageRadius, owner);
            
            float growTime = 0.08f;
            float holdTime = 0.35f;
            float fadeTime = 0.15f;
            // The total is 0.63 s. The extra 0.05 s covers the largest spike delay of 0.04 s, so
            // the outermost spikes finish fading.
            float totalDuration = growTime + holdTime + fadeTime + 0.05f;
            float elapsed = 0f;
            
            while (elapsed < totalDuration)
            {
                // The loop stops early when there is no game manager or the battle is over. The
                // cleanup below still runs.
                if (GameManager.instance == null || !GameManager.instance.battleOngoing)
                {
                    break;
                }
                
                elapsed += Time.deltaTime;
                
                if (flashObj != null)
                {
                    // Over the first 0.15 s the flash swells and shrinks on a half sine, peaking
                    // at 0.075 s. It is four times wider than tall, and its alpha falls linearly
                    // to 0.
                    float flashT = Mathf.Clamp01(elapsed / 0.15f);
                    float flashScale = Mathf.Sin(flashT * Mathf.PI) * (0.8f + fallSpeedFactor * 0.6f);
                    flashObj.transform.localScale = new Vector3(flashScale * 2f, flashScale * 0.5f, 1f);
                    Color fc = flashSprite.color;
                    fc.a = 1f - flashT;
                    flashSprite.color = fc;
                }
                
                foreach (var spike in spikes)
                {
                    if (spike.obj == null) continue;
                    
                    float spikeAge = elapsed - spike.delay;
                    // Until its delay has passed, a spike stays flattened at height 0.01.
                    if (spikeAge < 0f)
                    {
                        spike.obj.transform.localScale = new Vector3(spike.width, 0.01f, 1f);
                        continue;
                    }
                    
                    float currentHeight;
                    float alpha = 1f;
                    
                    if (spikeAge < growTime)
                    {
                        float growT = spikeAge / growTime;
                        // Cubic ease-out: halfway through growTime the spike already stands at
                        // 0.875 of its height.
                        growT = 1f - Mathf.Pow(1f - growT, 3f);
                        currentHeight = spike.targetHeight * growT;
                    }
                    else if (spikeAge < growTime + holdTime)
                    {
                        currentHeight = spike.targetHeight;
                    }
                    else
                    {
                        // Quadratic fade: the height drops to the 0.01 floor, but alpha only falls
                        // to 0.5. The spike then holds that state until cleanup.
                        float fadeT = (spikeAge - growTime - holdTime) / fadeTime;
                        fadeT = Mathf.Clamp01(fadeT);
                        fadeT = fadeT * fadeT;
                        currentHeight = spike.targetHeight * (1f - fadeT);
                        alpha = 1f - fadeT * 0.5f;
                    }
                    
                    spike.obj.transform.localScale = new Vector3(spike.width, Mathf.Max(0.01f, currentHeight), 1f);
                    Color sc = spike.sprite.color;
                    sc.a = alpha;
                    spike.sprite.color = sc;
                }
                
                foreach (var particle in allParticles)
                {
                    if (particle.obj == null) continue;
                    // Gravity of 15 units per second squared, integrated per frame. Alpha falls
                    // linearly over the whole duration.
                    particle.velocity += Vector2.down * 15f * Time.deltaTime;
                    particle.obj.transform.position += (Vector3)particle.velocity * Time.deltaTime;
                    
                    float pAlpha = 1f - elapsed / totalDuration;
                    Color pc = particle.sprite.color;
                    pc.a = pAlpha;
                    particle.sprite.color = pc;
                }
                
                yield return null;
            }
            
            // Destroys whatever is still alive in allObjects, then the runner itself.
            foreach (var obj in allObjects)
            {
                if (obj != null) Destroy(obj);
            }
            
            Destroy(gameObject);
        }
        
        /// <summary>
        /// Registers the spike in both lists, so RunEffect animates and later destroys it.
        /// Intensity widens it: 0.5 gives 0.18 + 0.04 = 0.22. distFromCenter delays its growth by
        /// up to 0.04 s, so the row rises outward.
        /// </summary>
        private void CreateSpike(Vector2 position, Vector2 normal, float targetHeight, float intensity, float distFromCenter,
            Sprite spikeSprite, Material material, List<GameObject> allObjects, List<SpikeInfo> spikes)
        {
            GameObject spike = new GameObject("Spike");
            spike.transform.position = new Vector3(position.x, position.y + 0.01f, 0f);
            
            // Turns the sprite's up axis onto the normal. A flat normal (0,1) gives atan2 = 90
            // degrees and a rotation of 0, plus ±6 degrees of jitter.
            float angle = Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg - 90f;
            angle += UnityEngine.Random.Range(-6f, 6f);
            spike.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            
            SpriteRenderer spikeRenderer = spike.AddComponent<SpriteRenderer>();
            spikeRenderer.sprite = spikeSprite;
            spikeRenderer.material = material;
            spikeRenderer.sortingOrder = 105;
            // The same offset is added to all three channels, so spikes vary in brightness but not
            // in hue.
            float colorVar = UnityEngine.Random.Range(-0.1f, 0.1f);
            spikeRenderer.color = new Color(0.55f + colorVar, 0.45f + colorVar, 0.35f + colorVar, 1f);
            
            float width = 0.18f + intensity * 0.08f;
            spike.transform.localScale = new Vector3(width, 0.01f, 1f);
            allObjects.Add(spike);
            
            spikes.Add(new SpikeInfo
            {
                obj = spike,
                sprite = spikeRenderer,
                targetHeight = targetHeight,
                width = width,
                delay = distFromCenter * 0.04f
            });
        }
        
        /// <summary>
        /// Hits each living, active non-owner whose feet are within radius of the impact. Damage
        /// scales linearly with distance, so at half the radius a player takes half damage. The
        /// damage vector points from the impact toward the feet, and its length is the damage.
        /// </summary>
        private void DealDamage(Vector3 impactPos, float damage, float radius, Player owner)
        {
            List<Player> allPlayers = PlayerManager.instance.players;
            for (int i = 0; i < allPlayers.Count; i++)
            {
                Player player = allPlayers[i];
                if (player == null || player == owner || player.data.dead || !player.gameObject.activeInHierarchy) continue;
                
                Vector2 playerFeet = GetPlayerFeetPosition(player);
                float dist = Vector2.Distance(impactPos, playerFeet);
                
                if (dist <= radius)
                {
                    float falloff = 1f - dist / radius;
                    float dmg = damage * falloff;
                    Vector2 direction = (playerFeet - (Vector2)impactPos).normalized;
                    // Only the client whose view of the owner reports IsMine issues the damage
                    // call.
                    if (owner.data.view.IsMine)
                        player.data.healthHandler.CallTakeDamage(direction * dmg, impactPos, null, owner, true);
                }
            }
        }
        
        /// <summary>
        /// Places the feet half a size below the transform position, using the larger of the size
        /// multiplier and the transform scale: a multiplier of 1.2 with scale 1 gives an offset of
        /// 0.6.
        /// </summary>
        private Vector2 GetPlayerFeetPosition(Player player)
        {
            Vector2 pos = player.transform.position;
            
            float playerSize = 1f;
            if (player.data != null && player.data.stats != null)
            {
                playerSize = player.data.stats.sizeMultiplier;
            }
            float transformSize = Mathf.Max(player.transform.localScale.x, player.transform.localScale.y);
            if (transformSize > playerSize)
            {
                playerSize = transformSize;
            }
            
            float feetOffset = 0.5f * playerSize;
            
            return new Vector2(pos.x, pos.y - feetOffset);
        }
        
        /// <summary>
        /// Caster size, set by StartEffect and read by both raycast helpers. It defaults to 1.
        /// </summary>
        private float playerSize = 1f;
        
        /// <summary>
        /// targetHeight is the y scale reached after growing, and delay is the start offset in
        /// seconds.
        /// </summary>
        private class SpikeInfo
        {
            public GameObject obj;
            public SpriteRenderer sprite;
            public float targetHeight;
            public float width;
            public float delay;
        }
        
        /// <summary>
        /// Because this is a reference type, the foreach in RunEffect can update velocity in place.
        /// </summary>
        private class ParticleInfo
        {
            public GameObject obj;
            public SpriteRenderer sprite;
            public Vector2 velocity;
        }
    }
}
