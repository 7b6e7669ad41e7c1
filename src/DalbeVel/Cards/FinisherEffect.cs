/*
 * Grants a player stacking stat multipliers and a red particle aura while any living, active
 * player on another team is below half health. Stack counts sit in a static dictionary keyed by
 * playerID: FinisherCard adds to it, and a GameEnd hook empties it. OnUpdate polls the enemies
 * every 0.1 s of TimeHandler.deltaTime and only acts when the result changes, applying or clearing
 * the ReversibleEffect modifiers and showing or hiding the particles. The particle hierarchy is
 * built once in OnStart, kept inactive until needed, and destroyed in OnOnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using ModdingUtils.MonoBehaviours;
using Photon.Pun;
using UnboundLib.GameModes;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class FinisherEffect : ReversibleEffect
    {
        // Track stacks on player using Dictionary
        private static Dictionary<int, int> playerStacks = new Dictionary<int, int>();

        /// <summary>
        /// A null player is ignored; a missing id starts at 0, so the first copy yields 1.
        /// </summary>
        public static void AddStack(Player player)
        {
            if (player == null) return;
            if (!playerStacks.ContainsKey(player.playerID))
                playerStacks[player.playerID] = 0;
            playerStacks[player.playerID]++;
        }

        /// <summary>
        /// An unknown id is a no-op; the entry is removed at or below zero, so GetStacks then
        /// reports 0 through its missing-key path.
        /// </summary>
        public static void RemoveStack(Player player)
        {
            if (player == null) return;
            if (playerStacks.ContainsKey(player.playerID))
            {
                playerStacks[player.playerID]--;
                if (playerStacks[player.playerID] <= 0)
                    playerStacks.Remove(player.playerID);
            }
        }

        /// <summary>
        /// Returns 0 for a null player or an id with no entry.
        /// </summary>
        public static int GetStacks(Player player)
        {
            if (player == null) return 0;
            return playerStacks.TryGetValue(player.playerID, out int stacks) ? stacks : 0;
        }

        /// <summary>
        /// Empties the counts of every player, not just this component's player.
        /// </summary>
        public static void ClearAllStacks()
        {
            playerStacks.Clear();
        }

        /// <summary>
        /// Reads the static dictionary on every access, so a card removal is seen on the next
        /// OnUpdate.
        /// </summary>
        private int CurrentStacks => GetStacks(player);

        bool visualActive = false;
        private ParticleSystem bloodParticles;
        private ParticleSystem glowParticles;
        private GameObject bloodParticlesObj;
        /// <summary>
        /// Accumulates frame time and is reset to 0 when a poll runs, so leftover time is dropped
        /// rather than carried into the next interval.
        /// </summary>
        private float checkTimer = 0f;
        private const float CHECK_INTERVAL = 0.1f;
        private bool anyEnemyLowHP = false;
        /// <summary>
        /// Keeps OnUpdate from applying anything until the first poll has run, roughly 0.1 s after
        /// start or re-enable.
        /// </summary>
        private bool firstCheckDone = false;

        /// <summary>
        /// Builds a 32x32 white dot whose alpha is squared one minus the distance from the center
        /// over 16 px. The pixel at (15,15) samples (15.5,15.5), about 0.044 from the center,
        /// giving alpha about 0.91; corner pixels lie past 16 px and get 0.
        /// </summary>
        static Texture2D CreateSoftCircleTexture()
        {
            Texture2D tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(16, 16)) / 16f;
                    float alpha = Mathf.Clamp01(1f - dist);
                    alpha = alpha * alpha;
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }
            // Apply uploads the SetPixel changes to the GPU; without it the texture would not show
            // the drawn values.
            tex.Apply();
            return tex;
        }

        private void CreateBloodParticles()
        {
            // Guards against building a second hierarchy if this is called again.
            if (bloodParticlesObj != null) return;

            bloodParticlesObj = new GameObject("FinisherBloodParticles");
            // Parenting to the player makes the emitters follow it; both systems simulate in world
            // space, so particles already emitted trail behind.
            bloodParticlesObj.transform.SetParent(player.transform);
            bloodParticlesObj.transform.localPosition = Vector3.zero;

            // Radius, speeds and sizes scale with the player's local X scale; for example s = 1.2
            // gives an emit radius of 0.696.
            float s = player.transform.localScale.x;
            float emitRadius = 0.58f * s;
            float emitSpeedMin = 0.25f * s;
            float emitSpeedMax = 0.6f * s;
            float glowSpeedMin = 0.18f * s;
            float glowSpeedMax = 0.45f * s;

            Texture2D softTex = CreateSoftCircleTexture();
            Material spriteMat = new Material(Shader.Find("Sprites/Default"));
            spriteMat.mainTexture = softTex;

            // Falls back to the sprite shader when the additive particle shader is not found.
            Material additiveMat = Shader.Find("Particles/Additive") != null
                ? new Material(Shader.Find("Particles/Additive"))
                : new Material(Shader.Find("Sprites/Default"));
            additiveMat.mainTexture = softTex;

            // ---------------------------------------------------------------
            // LAYER 1: Glow halo - large, additive, sorted behind color layer
            // ---------------------------------------------------------------
            GameObject glowObj = new GameObject("Glow");
            glowObj.transform.SetParent(bloodParticlesObj.transform);
            glowObj.transform.localPosition = Vector3.zero;

            glowParticles = glowObj.AddComponent<ParticleSystem>();
            var glowMain = glowParticles.main;
            glowMain.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 0.9f);
            glowMain.startSpeed = new ParticleSystem.MinMaxCurve(glowSpeedMin, glowSpeedMax);
            glowMain.startSize = new ParticleSystem.MinMaxCurve(0.18f * s, 0.35f * s);
            glowMain.startColor = new ParticleSystem.MinMaxGradient(
                new Color(1f, 0.7f, 0.4f, 1f),
                new Color(1f, 0.9f, 0.7f, 1f));
            glowMain.simulationSpace = ParticleSystemSimulationSpace.World;
            glowMain.maxParticles = 80;
            // A negative gravity modifier makes glow particles drift upward.
            glowMain.gravityModifier = -0.1f;

            var glowEmission = glowParticles.emission;
            glowEmission.rateOverTime = 30f;

            var glowShape = glowParticles.shape;
            glowShape.shapeType = ParticleSystemShapeType.Circle;
            glowShape.radius = emitRadius;

            var glowColor = glowParticles.colorOverLifetime;
            glowColor.enabled = true;
            Gradient gGlow = new Gradient();
            gGlow.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(new Color(1f, 0.9f, 0.6f), 0f),
                    new GradientColorKey(new Color(1f, 0.5f, 0.2f), 0.4f),
                    new GradientColorKey(new Color(0.6f, 0.1f, 0f), 1f)
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(0.8f, 0f),
                    new GradientAlphaKey(0.5f, 0.5f),
                    new GradientAlphaKey(0f, 1f)
                }
            );
            glowColor.color = gGlow;

            var glowSOL = glowParticles.sizeOverLifetime;
            glowSOL.enabled = true;
            AnimationCurve glowSC = new AnimationCurve();
            glowSC.AddKey(0f, 0.5f);
            glowSC.AddKey(0.3f, 1.0f);
            glowSC.AddKey(1f, 0f);
            // The size curve grows from half size to full size by 30% of each particle's life,
            // then shrinks to zero.
            glowSOL.size = new ParticleSystem.MinMaxCurve(1f, glowSC);

            ParticleSystemRenderer glowRend = glowObj.GetComponent<ParticleSystemRenderer>();
            glowRend.sortingLayerName = "MostFront";
            // Both layers use the same sorting layer; order 99 against 100 draws the glow just
            // behind the blood colour.
            glowRend.sortingOrder = 99;
            glowRend.material = additiveMat;

            // ---------------------------------------------------------------
            // LAYER 2: Blood color - smaller, normal blend, sorted front
            // ---------------------------------------------------------------
            GameObject colorObj = new GameObject("Color");
            colorObj.transform.SetParent(bloodParticlesObj.transform);
            colorObj.transform.localPosition = Vector3.zero;

            bloodParticles = colorObj.AddComponent<ParticleSystem>();
            var colorMain = bloodParticles.main;
            colorMain.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 1.0f);
            colorMain.startSpeed = new ParticleSystem.MinMaxCurve(emitSpeedMin, emitSpeedMax);
            colorMain.startSize = new ParticleSystem.MinMaxCurve(0.09f * s, 0.22f * s);
            colorMain.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.8f, 0.05f, 0.05f, 1f),
                new Color(1f, 0.2f, 0.1f, 1f));
            colorMain.simulationSpace = ParticleSystemSimulationSpace.World;
            colorMain.maxParticles = 120;
            colorMain.gravityModifier = -0.15f;

            var colorEmission = bloodParticles.emission;
            // Emission and shape are enabled explicitly here, while the glow layer relies on their
            // default state.
            colorEmission.enabled = true;
            colorEmission.rateOverTime = 45f;

            var colorShape = bloodParticles.shape;
            colorShape.enabled = true;
            colorShape.shapeType = ParticleSystemShapeType.Circle;
            colorShape.radius = emitRadius;

            var colorSOL = bloodParticles.sizeOverLifetime;
            colorSOL.enabled = true;
            AnimationCurve colorSC = new AnimationCurve();
            colorSC.AddKey(0f, 0.5f);
            colorSC.AddKey(0.3f, 1.0f);
            colorSC.AddKey(1f, 0f);
            colorSOL.size = new ParticleSystem.MinMaxCurve(1f, colorSC);

            var colorCOL = bloodParticles.colorOverLifetime;
            colorCOL.enabled = true;
            Gradient g = new Gradient();
            g.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(new Color(1f, 0.2f, 0.1f), 0f),
                    new GradientColorKey(new Color(0.8f, 0.05f, 0f), 0.5f),
                    new GradientColorKey(new Color(0.4f, 0f, 0f), 1f)
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(0.9f, 0f),
                    new GradientAlphaKey(0.6f, 0.5f),
                    new GradientAlphaKey(0f, 1f)
                }
            );
            colorCOL.color = g;

            ParticleSystemRenderer rend = colorObj.GetComponent<ParticleSystemRenderer>();
            rend.sortingLayerName = "MostFront";
            rend.sortingOrder = 100;
            rend.material = spriteMat;

            // The whole aura starts hidden; ApplyVisuals reveals it once an enemy is found below
            // half health.
            bloodParticlesObj.SetActive(false);
        }

        /// <summary>
        /// Activating the root re-enables both layers; Play is called only on the colour layer, and
        /// only when it is not already playing.
        /// </summary>
        private void ApplyVisuals()
        {
            if (bloodParticlesObj != null)
            {
                bloodParticlesObj.SetActive(true);
            }
            if (bloodParticles != null && !bloodParticles.isPlaying)
            {
                bloodParticles.Play(true);
            }
        }

        /// <summary>
        /// Both layers are stopped and cleared before the root is hidden, so the next reveal starts
        /// with no leftover particles.
        /// </summary>
        private void RemoveVisuals()
        {
            if (bloodParticles != null)
            {
                bloodParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                bloodParticles.Clear(true);
            }
            if (glowParticles != null)
            {
                glowParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                glowParticles.Clear(true);
            }
            if (bloodParticlesObj != null) bloodParticlesObj.SetActive(false);
        }

        public override void OnAwake()
        {
            // An int.MaxValue lives count keeps the ReversibleEffect from expiring on its own; the
            // hook is removed again in OnOnDestroy.
            base.SetLivesToEffect(int.MaxValue);
            GameModeManager.AddHook("GameEnd", OnGameEnd);
        }

        /// <summary>
        /// Only resets the static stack counts at game end; it does no work across frames.
        /// </summary>
        private IEnumerator OnGameEnd(IGameModeHandler gm)
        {
            ClearAllStacks();
            yield break;
        }

        public override void OnStart()
        {
            // Leaves modifiers off at start so OnUpdate alone decides when they apply.
            applyImmediately = false;
            visualActive = false;
            anyEnemyLowHP = false;
            firstCheckDone = false;
            checkTimer = 0f;
            CreateBloodParticles();
        }

        /// <summary>
        /// Re-enabling clears modifiers, particles and poll state, so nothing is granted again
        /// until a fresh poll completes.
        /// </summary>
        public override void OnOnEnable()
        {
            
            if (modifiersActive)
            {
                ClearModifiers(true);
            }
            RemoveVisuals();
            visualActive = false;
            anyEnemyLowHP = false;
            firstCheckDone = false;
            checkTimer = 0f;
        }

        public override void OnUpdate()
        {
            if (data == null) return;

            // With no stacks, only the modifiers are cleared before returning, and no enemy
            // polling happens.
            int stackCount = CurrentStacks;
            if (stackCount <= 0)
            {
                if (modifiersActive) ClearModifiers(true);
                return;
            }

            // At 60 fps roughly six frames pass between polls; the last result is reused in
            // between.
            checkTimer += TimeHandler.deltaTime;
            if (checkTimer >= CHECK_INTERVAL)
            {
                checkTimer = 0f;
                anyEnemyLowHP = CheckAnyEnemyLowHP();
                firstCheckDone = true;
            }

            if (!firstCheckDone) return;

            // SetupModifiers runs only when modifiers are inactive, so a stack change made while
            // they are active takes effect after the next clear and reapply.
            if (anyEnemyLowHP)
            {
                if (!modifiersActive)
                {
                    SetupModifiers();
                    ApplyModifiers();
                }
                if (!visualActive)
                {
                    ApplyVisuals();
                    visualActive = true;
                }
            }
            else
            {
                if (modifiersActive)
                {
                    ClearModifiers(true);
                }
                if (visualActive)
                {
                    RemoveVisuals();
                    visualActive = false;
                }
            }
        }

        /// <summary>
        /// Returns on the first enemy that qualifies. Teammates, dead or inactive players, players
        /// without data, and players with zero maxHealth or health are skipped. The test is
        /// strictly below half: 49/100 qualifies, while 50/100 does not.
        /// </summary>
        private bool CheckAnyEnemyLowHP()
        {
            if (player == null || PlayerManager.instance == null) return false;

            for (int i = 0; i < PlayerManager.instance.players.Count; i++)
            {
                Player otherPlayer = PlayerManager.instance.players[i];
                if (otherPlayer == null) continue;
                if (otherPlayer.teamID == player.teamID) continue;
                if (otherPlayer.data == null) continue;
                if (otherPlayer.data.dead) continue;
                if (!otherPlayer.gameObject.activeInHierarchy) continue;
                
                if (otherPlayer.data.maxHealth > 0 && otherPlayer.data.health > 0)
                {
                    float hpRatio = otherPlayer.data.health / otherPlayer.data.maxHealth;
                    if (hpRatio < 0.5f)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Multipliers grow linearly with stacks: two stacks give move speed x1.5, and damage,
        /// projectile speed and max ammo x3.
        /// </summary>
        private void SetupModifiers()
        {
            int stacks = CurrentStacks;
            if (stacks <= 0) return;

            characterStatModifiersModifier.movementSpeed_mult = 1f + 0.25f * stacks;
            gunStatModifier.damage_mult = 1f + 1f * stacks;
            gunStatModifier.projectileSpeed_mult = 1f + 1f * stacks;
            gunAmmoStatModifier.maxAmmo_mult = 1 + stacks;
        }

        /// <summary>
        /// Disabling drops modifiers and visuals; firstCheckDone and the timer are reset in
        /// OnOnEnable instead.
        /// </summary>
        public override void OnOnDisable()
        {
            if (modifiersActive)
            {
                ClearModifiers(true);
            }
            RemoveVisuals();
            visualActive = false;
            anyEnemyLowHP = false;
        }

        /// <summary>
        /// The hierarchy is destroyed and its references nulled, so a later RemoveVisuals finds
        /// nothing to touch.
        /// </summary>
        public override void OnOnDestroy()
        {
            RemoveVisuals();
            if (bloodParticlesObj != null)
            {
                UnityEngine.Object.Destroy(bloodParticlesObj);
                bloodParticlesObj = null;
                bloodParticles = null;
                glowParticles = null;
            }
            GameModeManager.RemoveHook("GameEnd", OnGameEnd);
        }
    }
}
