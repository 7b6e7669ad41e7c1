/*
 * A burning patch left behind a player that burns enemies on contact and fades out after a set
 * duration. Each fire is built once by CreateVisuals and started by Activate, which records the
 * owner and registers the fire in a shared list that FindNearestFire searches. Update animates it
 * until time runs out, the battle stops or its parent vanishes, and then hands it to
 * TrailFirePool. Every 0.1 seconds it looks for enemy players within 0.9 units and sends an RPC
 * that adds or refreshes a BurnEffect on each one. Its colour depends on whether the local player
 * is on the owner's team.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BepInEx;
using UnboundLib;
using HarmonyLib;
using UnboundLib.Networking;

namespace DalbeVel.Effects
{
    public class TrailFire : MonoBehaviour
    {
        /// <summary>
        /// Cached owner. CheckContactBurn looks the owner up again by ownerID if this reference is
        /// null or the player is dead.
        /// </summary>
        private Player owner;
        private int ownerID;
        /// <summary>
        /// Team recorded at activation, used only for colouring. The burn check compares against
        /// the owner's current teamID instead.
        /// </summary>
        private int ownerTeamID;
        private float duration;
        private float burnDuration;
        private float burnDamagePerTick;
        private float spawnTime;
        private float lastContactCheckTime;
        private const float CONTACT_CHECK_INTERVAL = 0.1f;
        private bool isActive = false;
        /// <summary>
        /// Shared by all fires. Activate adds entries, Deactivate removes them, and FindNearestFire
        /// prunes stale ones as it searches.
        /// </summary>
        private static List<TrailFire> activeFires = new List<TrailFire>();
        /// <summary>
        /// Shared overlap buffer, so each contact check examines at most 16 colliders.
        /// </summary>
        private static readonly Collider2D[] _overlapBuf = new Collider2D[16];

        public static readonly Color FRIENDLY_COLOR = new Color(0f, 1f, 0.1f);
        public static readonly Color ENEMY_COLOR = new Color(0.6f, 0.15f, 1f);

        public const float MERGE_RADIUS = 0.5f;
        private const float CONTACT_RADIUS = 0.9f;

        private const int FLAME_COUNT = 4;
        private const int SPARK_COUNT = 4;
        private const float SIZE_MULT = 1.5f;

        private static readonly Color GLOW_BASE_COLOR = new Color(1f, 0.3f, 0f, 0.6f);
        private static readonly Color SPARK_BASE_COLOR = new Color(1f, 0.8f, 0.2f, 0.8f);

        private Color currentGlowColor;
        private Color currentSparkColor;

        private SpriteRenderer glowSprite;
        private LineRenderer[] flameLines;
        private SpriteRenderer[] sparkSprites;
        private Transform[] sparkTransforms;
        private Transform glowTransform;

        private float[] flameOffsets;
        private float[] flameSpeeds;
        private float[] flameHeights;
        private float[] sparkPhases;
        private float[] sparkSpeeds;

        private float baseGlowSize;
        private float flameBaseOffsetMultiplier;

        private static Material sharedMaterial;
        private static Sprite circleSprite;

        /// <summary>
        /// Returns the closest active fire of the given owner strictly within radius, or null.
        /// Distances are compared squared: with radius 0.5 the limit is 0.25, so a fire 0.4 away
        /// (0.16) qualifies and one exactly 0.5 away does not.
        /// </summary>
        public static TrailFire FindNearestFire(Vector3 position, float radius, int ownerID)
        {
            TrailFire nearest = null;
            float nearestDist = radius * radius;

            // Walking backwards lets RemoveAt drop destroyed or inactive entries without skipping
            // the entry after them.
            for (int i = activeFires.Count - 1; i >= 0; i--)
            {
                TrailFire fire = activeFires[i];
                if (fire == null || !fire.isActive)
                {
                    activeFires.RemoveAt(i);
                    continue;
                }

                if (fire.ownerID != ownerID) continue;

                float distSq = (fire.transform.position - position).sqrMagnitude;
                if (distSq < nearestDist)
                {
                    nearestDist = distSq;
                    nearest = fire;
                }
            }

            return nearest;
        }

        public static void ClearActiveFiresList()
        {
            activeFires.Clear();
        }

        /// <summary>
        /// Restarts the fire's lifetime from now without changing any other setting, exactly as
        /// ResetDuration does.
        /// </summary>
        public void Reinforce()
        {
            spawnTime = Time.time;
        }

        public void ResetDuration()
        {
            spawnTime = Time.time;
        }

        /// <summary>
        /// CreateVisuals must run first, because SetupVisuals uses the renderers and arrays it
        /// builds. A null owner stores IDs of -1, which FindPlayerByID never resolves.
        /// </summary>
        public void Activate(Player owner, float duration, float burnDuration, float burnDamagePerTick = 0.025f)
        {
            this.owner = owner;
            this.ownerID = owner != null ? owner.playerID : -1;
            this.ownerTeamID = owner != null ? owner.teamID : -1;
            this.duration = duration;
            this.burnDuration = burnDuration;
            this.burnDamagePerTick = burnDamagePerTick;
            this.spawnTime = Time.time;
            this.lastContactCheckTime = Time.time;
            this.isActive = true;

            // The Contains check keeps a fire reused from the pool from appearing twice in the
            // shared list.
            if (!activeFires.Contains(this))
                activeFires.Add(this);

            SetupVisuals(GetFireColorForLocalPlayer());
        }

        /// <summary>
        /// Hides all renderers and resets the transform and colours so the object can be reused.
        /// The child objects themselves are kept.
        /// </summary>
        public void Deactivate()
        {
            isActive = false;
            owner = null;
            activeFires.Remove(this);

            transform.SetParent(null);
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;

            currentGlowColor = GLOW_BASE_COLOR;
            currentSparkColor = SPARK_BASE_COLOR;

            if (glowSprite != null) glowSprite.enabled = false;
            for (int i = 0; i < FLAME_COUNT; i++)
                if (flameLines[i] != null) flameLines[i].enabled = false;
            for (int j = 0; j < SPARK_COUNT; j++)
                if (sparkSprites[j] != null) sparkSprites[j].enabled = false;
        }

        void Update()
        {
            if (!isActive) return;

            // Fires do not outlive the round: if there is no GameManager or no battle in progress,
            // the fire goes straight to the pool.
            if (GameManager.instance == null || !GameManager.instance.battleOngoing)
            {
                TrailFirePool.Return(this);
                return;
            }

            // Reading a destroyed parent can throw MissingReferenceException, so both a failed
            // test and the exception end the fire.
            try
            {
                if (transform.parent != null && !transform.parent.gameObject)
                {
                    TrailFirePool.Return(this);
                    return;
                }
            }
            catch (MissingReferenceException)
            {
                TrailFirePool.Return(this);
                return;
            }

            float elapsed = Time.time - spawnTime;

            if (elapsed >= duration)
            {
                TrailFirePool.Return(this);
                return;
            }

            float remaining = duration - elapsed;
            // The fire stays at full strength until the last half second, then fades linearly.
            // With duration 3 and elapsed 2.75, the remaining 0.25 gives a multiplier of 0.5.
            float fadeMultiplier = remaining >= 0.5f ? 1f : remaining / 0.5f;

            UpdateGlow(fadeMultiplier);
            UpdateFlames(fadeMultiplier);
            UpdateSparks(fadeMultiplier);

            // Contact checks run at most once every 0.1 seconds rather than every frame.
            if (Time.time >= lastContactCheckTime + CONTACT_CHECK_INTERVAL)
            {
                CheckContactBurn();
                lastContactCheckTime = Time.time;
            }
        }

        private void CheckContactBurn()
        {
            // A missing or dead owner is looked up again by ID. If the result is still unusable,
            // this check burns no one.
            if (owner == null || owner.data == null || owner.data.dead)
            {
                owner = FindPlayerByID(ownerID);
                if (owner == null || owner.data == null || owner.data.dead) return;
            }

            Vector2 myPos = transform.position;
            // Converting to Vector2 drops z, so the circle test runs in the 2D physics plane.
            int count = Physics2D.OverlapCircleNonAlloc(myPos, CONTACT_RADIUS, _overlapBuf);

            for (int i = 0; i < count; i++)
            {
                Collider2D col = _overlapBuf[i];
                if (col == null) continue;

                // A collider may sit on a child object, so the Player component is searched up the
                // hierarchy.
                Player target = col.GetComponentInParent<Player>();
                if (target == null || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy)
                    continue;

                // Skips the owner and anyone on the owner's team.
                if (target.playerID == ownerID) continue;
                if (target.teamID == owner.teamID) continue;

                ApplyBurnEffect(target);
            }
        }

        private void ApplyBurnEffect(Player victim)
        {
            if (victim == null || owner == null) return;

            // The players are sent as IDs along with the burn values. The handler is picked by the
            // name string and resolves the IDs back into Player objects.
            NetworkingManager.RPC(typeof(TrailFire), "RPC_ApplyBurn",
                new object[] {
                    owner.playerID,
                    victim.playerID,
                    burnDuration,
                    burnDamagePerTick
                });
        }

        /// <summary>
        /// Handler for the RPC above. It finds both players in one pass and does nothing if either
        /// is missing. Otherwise it refreshes the victim's existing BurnEffect, or adds one and
        /// applies it, so repeated contact never adds a second component.
        /// </summary>
        [UnboundRPC]
        public static void RPC_ApplyBurn(int ownerID, int victimID, float burnDuration, float burnDamagePerTick)
        {
            List<Player> players = PlayerManager.instance.players;
            Player owner = null;
            Player victim = null;

            for (int i = 0; i < players.Count; i++)
            {
                if (players[i] == null) continue;
                if (players[i].playerID == ownerID) owner = players[i];
                if (players[i].playerID == victimID) victim = players[i];
            }

            if (owner == null || victim == null) return;

            global::DalbeVel.Cards.BurnEffect existingBurn = victim.GetComponent<global::DalbeVel.Cards.BurnEffect>();
            if (existingBurn != null)
            {
                existingBurn.RefreshDuration(burnDuration, burnDamagePerTick);
            }
            else
            {
                global::DalbeVel.Cards.BurnEffect newBurn = victim.gameObject.AddComponent<global::DalbeVel.Cards.BurnEffect>();
                newBurn.Apply(owner, burnDuration, burnDamagePerTick);
            }
        }

        private static Player FindPlayerByID(int playerID)
        {
            // Negative IDs, such as the -1 stored for a missing owner, return null without
            // searching.
            if (playerID < 0 || PlayerManager.instance == null) return null;
            var players = PlayerManager.instance.players;
            for (int i = 0; i < players.Count; i++)
            {
                if (players[i] != null && players[i].playerID == playerID)
                    return players[i];
            }
            return null;
        }

        /// <summary>
        /// Builds the child hierarchy once: a glow sprite at sorting order −1, four flame lines at
        /// order 1 and four spark sprites at order 2. It also creates the per-flame and per-spark
        /// arrays that SetupVisuals fills.
        /// </summary>
        public void CreateVisuals()
        {
            EnsureSharedResources();

            GameObject glowObj = new GameObject("Glow");
            glowTransform = glowObj.transform;
            glowTransform.SetParent(this.transform);
            glowTransform.localPosition = Vector3.zero;

            glowSprite = glowObj.AddComponent<SpriteRenderer>();
            glowSprite.sprite = circleSprite;
            glowSprite.color = GLOW_BASE_COLOR;
            glowSprite.sortingOrder = -1;

            flameLines = new LineRenderer[FLAME_COUNT];
            // Horizontal spacing between flames. UpdateFlames places them at (i − 1.5) × 0.09,
            // giving −0.135, −0.045, 0.045 and 0.135, centred on the fire.
            flameBaseOffsetMultiplier = 0.04f + 0.05f;

            for (int i = 0; i < FLAME_COUNT; i++)
            {
                GameObject flameObj = new GameObject($"F{i}");
                flameObj.transform.SetParent(this.transform);
                flameObj.transform.localPosition = Vector3.zero;
                flameObj.transform.localRotation = Quaternion.identity;

                LineRenderer line = flameObj.AddComponent<LineRenderer>();
                line.material = sharedMaterial;
                line.positionCount = 5;
                // Local-space points make the flames move with the fire's transform.
                line.useWorldSpace = false;
                line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                line.receiveShadows = false;
                line.sortingOrder = 1;
                flameLines[i] = line;
            }

            sparkSprites = new SpriteRenderer[SPARK_COUNT];
            sparkTransforms = new Transform[SPARK_COUNT];

            for (int i = 0; i < SPARK_COUNT; i++)
            {
                GameObject sparkObj = new GameObject($"S{i}");
                sparkTransforms[i] = sparkObj.transform;
                sparkTransforms[i].SetParent(this.transform);
                sparkSprites[i] = sparkObj.AddComponent<SpriteRenderer>();
                sparkSprites[i].sprite = circleSprite;
                sparkSprites[i].color = SPARK_BASE_COLOR;
                sparkSprites[i].sortingOrder = 2;
            }

            flameOffsets = new float[FLAME_COUNT];
            flameSpeeds = new float[FLAME_COUNT];
            flameHeights = new float[FLAME_COUNT];
            sparkPhases = new float[SPARK_COUNT];
            sparkSpeeds = new float[SPARK_COUNT];
        }

        /// <summary>
        /// The material and the circle sprite are created once, on first use, and shared by every
        /// fire.
        /// </summary>
        private static void EnsureSharedResources()
        {
            if (sharedMaterial == null)
                sharedMaterial = new Material(Shader.Find("Sprites/Default"));

            if (circleSprite == null)
            {
                int circleSize = 32;
                Texture2D tex = new Texture2D(circleSize, circleSize);
                Color[] pixels = new Color[circleSize * circleSize];
                Vector2 center = new Vector2(circleSize / 2f, circleSize / 2f);
                float maxRadius = circleSize / 2f;

                for (int y = 0; y < circleSize; y++)
                {
                    for (int x = 0; x < circleSize; x++)
                    {
                        float dist = Vector2.Distance(new Vector2(x, y), center);
                        // Gives a soft radial falloff: alpha is (1 − distance / 16) squared, so a
                        // pixel 8 from the centre gets 0.25 and the corner pixels get 0. At 32
                        // pixels per unit, the sprite is one world unit wide.
                        float normalized = Mathf.Clamp01(1f - (dist / maxRadius));
                        float alpha = normalized * normalized;
                        pixels[y * circleSize + x] = new Color(1f, 1f, 1f, alpha);
                    }
                }

                tex.SetPixels(pixels);
                tex.Apply();

                circleSprite = Sprite.Create(tex, new Rect(0, 0, circleSize, circleSize), new Vector2(0.5f, 0.5f), circleSize);
            }
        }

        private void SetupVisuals(Color fireColor)
        {
            // Gives 0.55 × 1.5 = 0.825, and the glow is flattened to a quarter of that height.
            baseGlowSize = 0.55f * SIZE_MULT;
            glowTransform.localScale = new Vector3(baseGlowSize, baseGlowSize * 0.25f, 1f);
            glowSprite.enabled = true;

            Color.RGBToHSV(fireColor, out float h, out float s, out float v);
            // A hue between 0.20 and 0.45 counts as green. FRIENDLY_COLOR has hue 0.35 and takes
            // the green branch. ENEMY_COLOR has hue about 0.76 and gets the fixed purple colours.
            bool isGreen = h > 0.20f && h < 0.45f;

            Color glowColor, sparkColorCalc;
            if (isGreen)
            {
                Color greenBright = Color.HSVToRGB(h, 1f, 1f);
                glowColor = greenBright;
                sparkColorCalc = greenBright;
            }
            else
            {
                glowColor = new Color(0.8f, 0.3f, 1f);
                sparkColorCalc = new Color(1f, 0.5f, 1f);
            }

            // UpdateGlow replaces this alpha each frame with 0.6 times the fade multiplier.
            glowColor.a = 0.8f;
            glowSprite.color = glowColor;

            float baseWidth = 0.14f * SIZE_MULT;
            float baseHeight = 0.5f * SIZE_MULT;
            Gradient fireGradient = CreateTeamFlameGradient(fireColor);

            for (int i = 0; i < FLAME_COUNT; i++)
            {
                flameLines[i].enabled = true;
                // A random phase and speed for each flame keep the four flames from swaying in
                // step.
                flameOffsets[i] = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                flameSpeeds[i] = UnityEngine.Random.Range(8f, 12f);
                // Heights grow with the flame index: with a base of 0.75 they are 0.6, 0.675, 0.75
                // and 0.825.
                flameHeights[i] = baseHeight * (0.8f + i * 0.1f);
                flameLines[i].colorGradient = fireGradient;

                // Width tapers from 0.21 at the base to 0.15 at 30% of the length, and to 0 at the
                // tip.
                AnimationCurve widthCurve = new AnimationCurve();
                widthCurve.AddKey(0f, baseWidth);
                widthCurve.AddKey(0.3f, 0.15f);
                widthCurve.AddKey(1f, 0f);
                flameLines[i].widthCurve = widthCurve;
            }

            sparkColorCalc.a = 1f;

            for (int i = 0; i < SPARK_COUNT; i++)
            {
                sparkSprites[i].enabled = true;
                sparkSprites[i].color = sparkColorCalc;
                // Initial spark scale only: UpdateSparks overwrites it on the first frame.
                sparkTransforms[i].localScale = Vector3.one * 0.05f * SIZE_MULT;
                sparkPhases[i] = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                sparkSpeeds[i] = UnityEngine.Random.Range(3f, 6f);
            }

            // Stored so the update methods can reapply these colours with a changing alpha.
            currentGlowColor = glowColor;
            currentSparkColor = sparkColorCalc;
        }

        private Gradient CreateTeamFlameGradient(Color teamColor)
        {
            Gradient gradient = new Gradient();

            // Uses the same green test as SetupVisuals, so the flame gradient matches the glow
            // colour.
            Color.RGBToHSV(teamColor, out float h, out float s, out float v);
            bool isGreen = h > 0.20f && h < 0.45f;

            Color bottomColor, middleColor, topColor, tipColor;

            if (isGreen)
            {
                Color teamBright = Color.HSVToRGB(h, 1f, 1f);
                bottomColor = teamBright;
                middleColor = teamBright;
                topColor = teamBright * 0.75f;
                tipColor = teamBright * 0.3f;
            }
            else
            {
                bottomColor = new Color(1f, 0.4f, 1f);
                middleColor = new Color(0.7f, 0.2f, 1f);
                topColor = new Color(0.4f, 0.1f, 0.8f);
                tipColor = new Color(0.2f, 0.05f, 0.4f);
            }

            // Colour and alpha run along each line from the base (0) to the tip (1), fading to
            // fully transparent at the tip.
            gradient.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(bottomColor, 0f),
                    new GradientColorKey(middleColor, 0.25f),
                    new GradientColorKey(topColor, 0.6f),
                    new GradientColorKey(tipColor, 1f)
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

        private void UpdateGlow(float fadeMultiplier)
        {
            if (glowSprite == null) return;

            Color c = currentGlowColor;
            c.a = 0.6f * fadeMultiplier;
            glowSprite.color = c;

            // Pulses by ±10% at 15 rad/s, with the whole glow shrinking as the fade multiplier
            // drops.
            float pulsate = 1f + (Mathf.Sin(Time.time * 15f) * 0.1f);
            float scale = baseGlowSize * fadeMultiplier * pulsate;
            glowTransform.localScale = new Vector3(scale, scale * 0.25f, 1f);
        }

        private void UpdateFlames(float fadeMultiplier)
        {
            for (int i = 0; i < FLAME_COUNT; i++)
            {
                LineRenderer line = flameLines[i];
                if (line == null || !line.enabled) continue;

                float time = Time.time * flameSpeeds[i] + flameOffsets[i];
                float height = flameHeights[i] * fadeMultiplier;
                // Each flame's five points rise from just above the base to the flame's height,
                // each swaying sideways on its own sine, so the line bends like a flame.
                float xOffset = (i - 1.5f) * flameBaseOffsetMultiplier +
                               Mathf.Sin(time * 0.5f) * 0.015f * SIZE_MULT;

                line.SetPosition(0, new Vector3(xOffset, 0.01f, 0f));
                line.SetPosition(1, new Vector3(xOffset + Mathf.Sin(time) * 0.025f * SIZE_MULT, height * 0.25f, 0f));
                line.SetPosition(2, new Vector3(xOffset + Mathf.Sin(time * 1.3f + 0.5f) * 0.04f * SIZE_MULT, height * 0.5f, 0f));
                line.SetPosition(3, new Vector3(xOffset + Mathf.Sin(time * 1.1f + 1f) * 0.05f * SIZE_MULT, height * 0.75f, 0f));
                line.SetPosition(4, new Vector3(xOffset + Mathf.Sin(time * 0.9f + 1.5f) * 0.03f * SIZE_MULT, height, 0f));
            }
        }

        private void UpdateSparks(float fadeMultiplier)
        {
            for (int i = 0; i < SPARK_COUNT; i++)
            {
                SpriteRenderer spark = sparkSprites[i];
                if (spark == null || !spark.enabled) continue;

                float time = Time.time * sparkSpeeds[i] + sparkPhases[i];
                // A sawtooth from 0 to 1: each spark rises, shrinks and fades, then jumps back to
                // the base. At cycle 0.5 with no fade, alpha is 0.4 and scale is 0.045.
                float cycle = (time % 1.5f) / 1.5f;

                sparkTransforms[i].localPosition = new Vector3(
                    Mathf.Sin(time * 3f) * 0.12f * SIZE_MULT,
                    cycle * 0.4f * fadeMultiplier * SIZE_MULT + 0.02f,
                    0f
                );

                Color sc = currentSparkColor;
                sc.a = (1 - cycle) * fadeMultiplier * 0.8f;
                spark.color = sc;

                float sparkScale = 0.06f * (1f - cycle * 0.5f);
                sparkTransforms[i].localScale = new Vector3(sparkScale, sparkScale, sparkScale);
            }
        }

        /// <summary>
        /// Treats the player whose view reports IsMine as the local player. With no PlayerManager
        /// or no such player, the fire shows the enemy colour.
        /// </summary>
        private Color GetFireColorForLocalPlayer()
        {
            if (PlayerManager.instance == null) return ENEMY_COLOR;

            var players = PlayerManager.instance.players;
            for (int i = 0; i < players.Count; i++)
            {
                Player p = players[i];
                if (p != null && p.data != null && p.data.view != null && p.data.view.IsMine)
                    return p.teamID == ownerTeamID ? FRIENDLY_COLOR : ENEMY_COLOR;
            }

            return ENEMY_COLOR;
        }
    }
}
