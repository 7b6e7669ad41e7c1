using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ModdingUtils.Extensions;
using RarityLib.Utils;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using System.Reflection;
using HarmonyLib;

namespace DalbeVel.Cards
{
    public class EarthspearsCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Health multiplier 1.30, matching the +30% stat line.
            statModifiers.health = 1.30f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EarthspearsEffect existing = player.gameObject.GetComponent<EarthspearsEffect>();
            if (existing != null)
            {
                existing.stackCount += 1;
            }
            else
            {
                EarthspearsEffect effect = player.gameObject.AddComponent<EarthspearsEffect>();
                effect.stackCount = 1;
                effect.owner = player;
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EarthspearsEffect effect = player.gameObject.GetComponent<EarthspearsEffect>();
            if (effect != null)
            {
                UnityEngine.Object.Destroy(effect);
            }
        }

        protected override string GetTitle()
        {
            return "Earthspears";
        }
        
        protected override string GetDescription()
        {
            return "Hard landings spike enemies in 1.7m. Damage scales with fall speed, +20% per copy.";
        }
        
        protected override GameObject GetCardArt()
        {
            return Assets.EarthSpears_Art;
        }
        
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }
        
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] 
            {
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Health",
                    amount = "+30%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }

        public override string GetModName()
        {
            return "BELTAVIK";
        }
    }

    // Per-player component; further copies of the card increase its stack count
    public class EarthspearsEffect : MonoBehaviour
    {
        public int stackCount = 1;
        public Player owner;
        
        // Constants for fall damage
        private const float MIN_FALL_SPEED = 8f; // meters/second
        private const float BASE_DAMAGE = 1f;
        private const float DAMAGE_PER_SPEED = 0.7f;
        
        // Constants for radius
        private const float BASE_RADIUS = 1.7f; // meters
        private const float RADIUS_PER_SPEED = 0.11f; // meters per speed unit
        
        // Stack multipliers
        private const float DAMAGE_MULT_PER_STACK = 1.2f; // +20%
        private const float RADIUS_MULT_PER_STACK = 1.2f; // +20%
        
        // Minimum air time for a valid landing (prevents micro-bumps)
        private const float MIN_AIR_TIME = 0.2f; // seconds
        
        // Cooldown between effect activations (prevents micro-bump false triggers)
        private const float IMPACT_COOLDOWN = 0.5f; // seconds
        
        // Track last time effect triggered for EACH player (static so all cards share)
        private static Dictionary<int, float> lastImpactTimeByPlayer = new Dictionary<int, float>();
        
        private CharacterData data;
        private float maxFallSpeed = 0f;
        private bool isSubscribed = false;
        private PlayerVelocity playerVel;
        /// <summary>
        /// Static cache of the velocity field. If the lookup fails, GetVelocity returns zero and no
        /// fall is ever tracked.
        /// </summary>
        private static FieldInfo velocityField;
        
        // Prevent effect from triggering on game start/restart
        // Game mode hooks manage the effect state
        private bool effectEnabled = false;
        private bool effectWarmup = true;
        /// <summary>
        /// Once any hook has run, Update stops auto-enabling and the hooks alone decide the state.
        /// </summary>
        private bool hooksTriggered = false;
        private int playerId = -1; // Cache player ID for per-player cooldown tracking
        
        // Shared resources
        private static Material sharedMaterial;
        private static Sprite cachedCircleSprite;
        private static Sprite cachedSpikeSprite;
        private static bool spritesInitialized = false;
        
        private void Awake()
        {
            // Subscribe to game mode hooks
            // These manage effect state during point starts, battle starts and point ends
            GameModeManager.AddHook(GameModeHooks.HookPointStart, OnPointStart);
            // Hooks are registered per component and must be removed in OnDestroy, or the game
            // mode keeps calling a destroyed instance.
            GameModeManager.AddHook(GameModeHooks.HookBattleStart, OnBattleStart);
            GameModeManager.AddHook(GameModeHooks.HookPointEnd, OnPointEnd);
        }
        
        private void Start()
        {
            // Read here rather than in Awake: Awake runs inside AddComponent, before the card sets
            // owner.
            data = owner?.data;
            playerVel = data?.playerVel;
            playerId = owner?.playerID ?? -1;
            
            // Cache reflection field for velocity access
            if (velocityField == null)
            {
                velocityField = typeof(PlayerVelocity).GetField("velocity", 
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            }
            
            // Initialize shared sprites (only once per mod session)
            InitializeSprites();
            
            // The flag keeps the landing handler from being attached twice and tells OnDestroy
            // whether to detach it.
            if (data != null && !isSubscribed)
            {
                data.TouchGroundAction += OnTouchGround;
                isSubscribed = true;
            }
            
            // Initialize cooldown tracking for this player if not already done
            if (!lastImpactTimeByPlayer.ContainsKey(playerId))
            {
                // Seeded 10 s in the past so the first landing is never blocked by the cooldown.
                lastImpactTimeByPlayer[playerId] = -10f;
            }
        }
        
        private void OnDestroy()
        {
            // Unsubscribe from game mode hooks
            GameModeManager.RemoveHook(GameModeHooks.HookPointStart, OnPointStart);
            GameModeManager.RemoveHook(GameModeHooks.HookBattleStart, OnBattleStart);
            GameModeManager.RemoveHook(GameModeHooks.HookPointEnd, OnPointEnd);
            
            if (data != null && isSubscribed)
            {
                data.TouchGroundAction -= OnTouchGround;
                isSubscribed = false;
            }
        }
        
        // Game mode hook: disable effect before points start (pre-round)
        private System.Collections.IEnumerator OnPointStart(IGameModeHandler gm)
        {
            effectEnabled = false;
            effectWarmup = true;
            hooksTriggered = true;
            // Every hook clears the tracked peak, so a fall from before the state change cannot
            // trigger spikes.
            maxFallSpeed = 0f;
            yield break;
        }
        
        // Game mode hook: enable effect at battle start (actual gameplay begins)
        private System.Collections.IEnumerator OnBattleStart(IGameModeHandler gm)
        {
            effectWarmup = false;
            effectEnabled = true;
            hooksTriggered = true;
            maxFallSpeed = 0f;
            yield break;
        }
        
        // Game mode hook: disable effect at point end (post-round)
        private System.Collections.IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            effectEnabled = false;
            effectWarmup = true;
            maxFallSpeed = 0f;
            yield break;
        }
        
        private void InitializeSprites()
        {
            // The material and sprites are static: built once and shared by every player's
            // component.
            if (spritesInitialized) return;
            
            // Create shared material once
            if (sharedMaterial == null)
            {
                sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            }
            
            // Create shared circle sprite
            if (cachedCircleSprite == null)
            {
                cachedCircleSprite = CreateCircleSprite();
            }
            
            // Create shared spike sprite
            if (cachedSpikeSprite == null)
            {
                cachedSpikeSprite = CreateSpikeSprite();
            }
            
            spritesInitialized = true;
        }
        
        private Vector2 GetVelocity()
        {
            if (playerVel == null || velocityField == null) return Vector2.zero;
            return (Vector2)velocityField.GetValue(playerVel);
        }
        
        private void Update()
        {
            // If effect isn't enabled yet and we're in battle, auto-enable it
            if (!hooksTriggered && GameManager.instance != null && GameManager.instance.battleOngoing)
            {
                if (!effectEnabled)
                {
                    effectEnabled = true;
                    effectWarmup = false;
                    maxFallSpeed = 0f;
                }
            }
            
            if (!effectEnabled || effectWarmup) return;
            if (owner == null || data == null || playerVel == null || data.dead) return;
            
            // Track maximum fall speed while airborne
            Vector2 velocity = GetVelocity();
            // Only downward speed above 1 m/s counts. maxFallSpeed holds the peak since the last
            // reset.
            if (!data.isGrounded && velocity.y < -1f) // Only track when falling significantly
            {
                float currentFallSpeed = Mathf.Abs(velocity.y);
                if (currentFallSpeed > maxFallSpeed)
                {
                    maxFallSpeed = currentFallSpeed;
                }
            }
        }
        
        private void OnTouchGround(float sinceGrounded, Vector3 groundPos, Vector3 groundNormal, Transform groundTransform)
        {
            if (!effectEnabled || effectWarmup) return;
            if (owner == null || data == null || data.dead) return;
            
            // Ignore micro-bumps: require minimum air time (player must be in air)
            if (sinceGrounded < MIN_AIR_TIME) return;
            
            // Cooldown per player - shared across all Earthspears card stacks for this player
            float lastImpactTime = lastImpactTimeByPlayer.ContainsKey(playerId) 
                ? lastImpactTimeByPlayer[playerId] 
                : -10f;
            
            if (Time.time < lastImpactTime + IMPACT_COOLDOWN) return;
            
            // Check if fall speed is sufficient
            if (maxFallSpeed < MIN_FALL_SPEED)
            {
                // Reset for next fall
                maxFallSpeed = 0f;
                return;
            }
            
            // Capture fall speed before reset
            float capturedFallSpeed = maxFallSpeed;
            
            // Reset max fall speed for next fall (after capturing)
            maxFallSpeed = 0f;
            
            // Update last impact time for this player (shared across all card stacks)
            lastImpactTimeByPlayer[playerId] = Time.time;
            
            // Get player size multiplier
            float playerSize = GetPlayerSizeMultiplier();
            
            // Correct ground position (for large/small players)
            Vector3 correctedGroundPos = CorrectGroundPosition(groundPos, playerSize);
            
            // Find platform bounds from the ground collider or raycasts
            Collider2D groundCollider = null;
            FindPlatformBounds(correctedGroundPos, groundTransform, playerSize, out float leftBound, out float rightBound, out groundCollider);
            
            // Without a solid platform under the landing point no spikes are made.
            if (groundCollider == null) 
            {
                return;
            }
            
            // Calculate stack multipliers (exponential: 100%, 120%, 144%...)
            float damageMultiplier = Mathf.Pow(DAMAGE_MULT_PER_STACK, stackCount - 1);
            float radiusMultiplier = Mathf.Pow(RADIUS_MULT_PER_STACK, stackCount - 1);
            
            // Calculate damage and radius
            float excessSpeed = capturedFallSpeed - MIN_FALL_SPEED;
            // Example: a peak fall of 12 m/s gives excess 4, so damage is 1 + 4 * 0.7 = 3.8 and
            // radius is 1.7 + 4 * 0.11 = 2.14. With two stacks these become 4.56 and 2.568.
            float damage = (BASE_DAMAGE + excessSpeed * DAMAGE_PER_SPEED) * damageMultiplier;
            float radius = (BASE_RADIUS + excessSpeed * RADIUS_PER_SPEED) * radiusMultiplier;
            
            // Calculate directional reaches for spawning (split by platform bounds)
            float leftReach = correctedGroundPos.x - leftBound;
            float rightReach = rightBound - correctedGroundPos.x;
            
            // Cap spawning by distance to platform edges
            float spawnLeftReach = Mathf.Min(radius, leftReach);
            float spawnRightReach = Mathf.Min(radius, rightReach);
            
            // Ensure minimum spawn reaches to avoid sub-minimum spacing problems
            if (spawnLeftReach < 0.3f) spawnLeftReach = 0.3f;
            if (spawnRightReach < 0.3f) spawnRightReach = 0.3f;
            
            // Spawn spike effect (directional, on-platform only) with owner as source
            var runnerObj = new GameObject("EarthspearsEffect");
            EarthspearsEffectRunner runner = runnerObj.AddComponent<EarthspearsEffectRunner>();
            runner.StartEffect(correctedGroundPos, spawnLeftReach, spawnRightReach, capturedFallSpeed, leftBound, rightBound, owner, damage, stackCount, cachedCircleSprite, cachedSpikeSprite, sharedMaterial, playerSize, groundCollider);
        }
        
        // Get actual player size multiplier from game stats
        private float GetPlayerSizeMultiplier()
        {
            if (owner == null || data == null) return 1f;
            
            float sizeMult = 1f;
            
            // Check for stat modifiers
            CharacterStatModifiers stats = data.stats;
            if (stats != null)
            {
                sizeMult = stats.sizeMultiplier;
            }
            
            // Also check actual transform scale as fallback
            float actualScale = Mathf.Max(owner.transform.localScale.x, owner.transform.localScale.y);
            if (actualScale > sizeMult)
            {
                sizeMult = actualScale;
            }
            
            return Mathf.Max(1f, sizeMult);
        }
        
        // Correct ground position for player size (large/small players)
        private Vector3 CorrectGroundPosition(Vector3 groundPos, float playerSize)
        {
            // For large/small players, adjust ray range and filter out invalid surfaces
            float rayRange = 0.5f + (playerSize * 0.5f);
            Vector2 rayStart = new Vector2(groundPos.x, groundPos.y + 0.2f);
            RaycastHit2D[] hits = Physics2D.RaycastAll(rayStart, Vector2.down, rayRange);
            
            // The first hit that passes every filter sets the height; only y changes.
            foreach (RaycastHit2D hit in hits)
            {
                if (hit.collider == null || hit.collider.isTrigger)
                {
                    continue;
                }
                
                // Skip the player's own body
                if (hit.collider.GetComponentInParent<Player>() != null)
                {
                    continue;
                }
                
                // Filter out invalid surfaces
                if (!IsValidSurface(hit))
                {
                    continue;
                }
                
                // Found valid surface, return corrected position
                return new Vector3(groundPos.x, hit.point.y, groundPos.z);
            }
            
            // If no valid surface found, return original position
            return groundPos;
        }

        // Determine platform bounds from the ground collider, falling back to raycasts
        private void FindPlatformBounds(Vector3 groundPos, Transform groundTransform, float playerSize, 
            out float leftBound, out float rightBound, out Collider2D groundCollider)
        {
            leftBound = groundPos.x - 20f;  // Fallback: extreme bound
            rightBound = groundPos.x + 20f;
            groundCollider = null;

            if (groundTransform != null)
            {
                Collider2D col = groundTransform.GetComponent<Collider2D>();
                // The landing transform's own collider is preferred. Its axis-aligned world bounds
                // give the span, so a rotated platform reports its box width.
                if (col != null && !col.isTrigger && IsValidSurfaceCollider(col))
                {
                    Bounds bounds = col.bounds;
                    leftBound = bounds.min.x;
                    rightBound = bounds.max.x;
                    groundCollider = col;
                    return;
                }
            }

            // Fallback: use ray bounds
            float raySearchHeight = 0.1f + ((playerSize - 1f) * 0.2f);
            float rayDistance = 0.5f + ((playerSize - 1f) * 0.3f);
            Vector2 rayStart = groundPos + Vector3.up * raySearchHeight;
            RaycastHit2D[] hits = Physics2D.RaycastAll(rayStart, Vector2.down, rayDistance);

            foreach (RaycastHit2D hit in hits)
            {
                if (hit.collider == null || hit.collider.isTrigger) continue;
                if (hit.collider.GetComponentInParent<Player>() != null) continue;
                if (!IsValidSurface(hit)) continue;

                Bounds bounds = hit.collider.bounds;
                leftBound = bounds.min.x;
                rightBound = bounds.max.x;
                groundCollider = hit.collider;
                break;
            }
        }

        // Check if collider is valid surface (not background, not projectile, not player, etc.)
        private bool IsValidSurfaceCollider(Collider2D collider)
        {
            if (collider == null || collider.isTrigger) return false;
            
            GameObject go = collider.gameObject;
            int layerIndex = go.layer;
            string layerName = LayerMask.LayerToName(layerIndex);
            
            // Background check
            if (layerName == "BackgroundObject") return false;
            if (go.name.Contains("_BG")) return false;
            
            // Player check
            if (collider.GetComponent<Player>() != null) return false;
            if (collider.GetComponentInParent<Player>() != null) return false;
            
            // Projectile check
            if (collider.GetComponent<ProjectileHit>() != null) return false;
            if (collider.GetComponentInParent<ProjectileHit>() != null) return false;
            if (layerName == "Projectile") return false;
            
            return true;
        }

        // Check if RaycastHit2D is valid surface
        public static bool IsValidSurface(RaycastHit2D hit)
        {
            Collider2D collider = hit.collider;
            if (collider == null || collider.isTrigger) return false;
            
            GameObject hitObject = collider.gameObject;
            int layerIndex = hitObject.layer;
            string layerName = LayerMask.LayerToName(layerIndex);
            
            // Background check
            if (layerName == "BackgroundObject") return false;
            if (hitObject.name.Contains("_BG")) return false;
            
            // Player check
            if (collider.GetComponent<Player>() != null) return false;
            if (collider.GetComponentInParent<Player>() != null) return false;
            
            // Projectile check
            if (collider.GetComponent<ProjectileHit>() != null) return false;
            if (collider.GetComponentInParent<ProjectileHit>() != null) return false;
            if (layerName == "Projectile") return false;
            
            // Bullet/projectile name check
            string hitName = hitObject.name.ToLower();
            if (hitName.Contains("bullet") || hitName.Contains("projectile") || hitName.Contains("shot")) return false;
            
            // Velocity check
            Rigidbody2D rb = collider.attachedRigidbody;
            // A squared speed above 100 means a collider moving faster than 10 m/s.
            if (rb != null && rb.velocity.sqrMagnitude > 100f) return false;
            
            // MoveTransform check
            if (collider.GetComponent<MoveTransform>() != null) return false;
            if (collider.GetComponentInParent<MoveTransform>() != null) return false;
            
            return true;
        }

        // Create circle sprite for base radius (symmetric)
        private static Sprite CreateCircleSprite()
        {
            // At 64 pixels per unit the sprite spans one world unit, pivoted at its centre.
            var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            var colors = new Color[4096];
            float centerX = 32f;
            float centerY = 32f;
            float maxRadius = 32f;
            
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    float dx = x - centerX;
                    float dy = y - centerY;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    // Quadratic falloff: stronger alpha near center, weaker at edges (like damage falloff)
                    float alpha = Mathf.Clamp01(1f - (dist / maxRadius));
                    // Squaring the falloff gives alpha 1 at the centre, 0.25 halfway out and 0 at
                    // the rim and corners.
                    alpha = alpha * alpha; // Quadratic falloff
                    colors[y * 64 + x] = new Color(1f, 1f, 1f, alpha);
                }
            }
            
            tex.SetPixels(colors);
            tex.Apply();
            tex.filterMode = FilterMode.Bilinear;
            
            return Sprite.Create(tex, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 64f);
        }
        
        // Create spike sprite (pixels going UP from the base)
        private static Sprite CreateSpikeSprite()
        {
            // A 32x64 texture at 64 pixels per unit is 0.5 wide and 1 tall. The bottom-centre
            // pivot keeps the base on the ground when it is scaled.
            var tex = new Texture2D(32, 64, TextureFormat.RGBA32, false);
            var colors = new Color[32 * 64];
            
            // Clear all pixels first
            for (int i = 0; i < colors.Length; i++) colors[i] = Color.clear;
            
            float centerX = 16f;
            
            // Diagonal spike from base (bottom) UP to tip (top)
            for (int layer = 0; layer < 64; layer++)
            {
                float progress = layer / 64f; // 0 at bottom, 1 at top
                
                // Width tapers from base (16px) to tip (0px)
                float halfWidth = 16f * (1f - progress);
                
                for (int x = 0; x < 32; x++)
                {
                    float distFromCenter = Mathf.Abs(x - centerX);
                    
                    if (distFromCenter <= halfWidth)
                    {
                        // Brightness is highest at the center line and falls off toward the edges
                        float brightness = 1f - (distFromCenter / Mathf.Max(1f, halfWidth));
                        float alpha = 0.7f + brightness * 0.3f; // 0.7-1.0
                        // The shade goes into RGB, from 0.6 at the base centre up to about 1.0
                        // near the tip.
                        alpha = alpha * (0.6f + progress * 0.4f); // Scaled by height
                        
                        // Soft edges
                        float edgeSoftness = Mathf.Clamp01((halfWidth - distFromCenter) * 2f);
                        
                        colors[layer * 32 + x] = new Color(alpha, alpha, alpha, edgeSoftness);
                    }
                }
            }
            
            tex.SetPixels(colors);
            tex.Apply();
            tex.filterMode = FilterMode.Bilinear;
            
            return Sprite.Create(tex, new Rect(0, 0, 32, 64), new Vector2(0.5f, 0f), 64f);
        }
    }
}
