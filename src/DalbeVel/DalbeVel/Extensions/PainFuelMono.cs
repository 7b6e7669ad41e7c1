/*
 * Gives a player a timed boost after they take damage from others, and drives the matching
 * particles, trails and cooldown display. WasDealtDamage acts only on the owning client. It sets
 * the boost timer from painFuelStacks plus a frenzy bonus and tells clients by RPC to show the
 * boost visuals for that long. It also arms a one-shot damage multiplier for the next projectile
 * fired and counts hits in pressureHitCount. With hasRecoup it sends a heal RPC half a second
 * later. Update counts both timers down and keeps the UI, particles and trails in step with them,
 * while revive, point end and OnDestroy clear state and undo what Start set up.
 */
using System.Collections;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using Photon.Pun;
using CooldownUILib;

namespace DalbeVel.Effects
{
    /// <summary>
    /// WasDealtDamage, overridden from WasDealtDamageTrigger, is where every boost in this class
    /// starts.
    /// </summary>
    public class PainFuelMono : WasDealtDamageTrigger
    {
        // Значения, которые показывают и задают карты Elastic.
        public const float accelerateMovementBonus = 0.2f;
        public const float furyDamageBonus = 0.1f;
        public const float furySpreadPenalty = 0.05f;
        public const float quickenBulletSpeedBonus = 0.15f;
        public const float baseDevourDamageBonus = 3f;
        public const float devourDamagePerSecond = 10f;
        public const float baseRapidDamageBonus = 3f;
        public const float rapidDamagePerSecond = 1f;
        public const float pressureDamageBonus = 0.2f;
        public const float reflexDamageBonus = 0.5f;
        public const float cadenceDamageBonus = 0.1f;
        public const float frenzyDamagePenaltyPerSecond = 0.1f;
        public const int maxAggressiveStacks = 5;
        public const float parrySpreadPenalty = 0.05f;

        /// <summary>
        /// painFuelStacks sets BoostDuration: 5 s at 0 stacks, 8 s at 1, 11 s at 2.
        /// </summary>
        public int painFuelStacks = 0;
        public int reflexStacks = 0;
        public int parryStacks = 0;
        public int furyStacks = 0;
        public int hasteStacks = 0;
        public int surgeStacks = 0;
        public int pressureStacks = 0;
        public int cadenceStacks = 0;
        public int zenStacks = 0;
        /// <summary>
        /// Each hit adds frenzyStacks seconds to frenzyBonus, up to 5 s.
        /// </summary>
        public int frenzyStacks = 0;
        public int bloodrushStacks = 0;
        public int accelerateStacks = 0;
        public int quickenStacks = 0;
        public int rapidStacks = 0;
        public int devourStacks = 0;
        public int tempoStacks = 0;
        public int aegisStacks = 0;
        public int rushStacks = 0;
        /// <summary>
        /// When true, each hit with nonzero damage heals a quarter of the damage magnitude 0.5 s
        /// later.
        /// </summary>
        public bool hasRecoup = false;

        private Player player;
        private CharacterData data;
        private Gun gun;

        public float BoostDuration => 5f + (3f * painFuelStacks);
        /// <summary>
        /// Only WasDealtDamage sets the speed boost, and it returns early off the owner, so only
        /// the owner's client starts this timer. The visual timer is the copy that the RPC sets.
        /// </summary>
        public bool speedBoostActive = false;
        private float speedBoostTimer = 0f;
        
        private bool visualBoostActive = false;
        private float visualBoostTimer = 0f;

        // Reflex state
        public bool reflexPending = false;
        
        // Pressure hit tracking
        public int pressureHitCount = 0;
        /// <summary>
        /// Kept across hits until OnPointEnd clears it, so repeated hits keep making the boost
        /// longer within a point; a revive does not reset it.
        /// </summary>
        private float frenzyBonus = 0f;

        // Visual
        private System.Action<GameObject> shootAction;
        private PainFuelEffect effect;
        private PressureEffect pressureEffect;
        private CadenceEffect cadenceEffect;
        private ParryEffect parryEffect;
        private AccelerateEffect accelerateEffect;
        private QuickenEffect quickenEffect;
        private RapidEffect rapidEffect;
        private DevourEffect devourEffect;
        private CooldownUI cooldownUI;

        // Persistent boost visuals
        private ParticleSystem boostParticles;
        private TrailRenderer[] boostTrails;

        void Start()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            // The null-conditional chain leaves gun null when there is no weapon handler, and the
            // shoot subscription is then skipped.
            gun = data?.weaponHandler?.gun;

            // The delegate is stored so that OnDestroy removes the same instance that was added
            // here.
            shootAction = OnShoot;
            if (gun != null) gun.ShootPojectileAction += shootAction;

            // Reuses an existing component of each effect type or adds one, so the player keeps a
            // single instance of each.
            effect = gameObject.GetComponent<PainFuelEffect>() ?? gameObject.AddComponent<PainFuelEffect>();
            pressureEffect = gameObject.GetComponent<PressureEffect>() ?? gameObject.AddComponent<PressureEffect>();
            cadenceEffect = gameObject.GetComponent<CadenceEffect>() ?? gameObject.AddComponent<CadenceEffect>();
            parryEffect = gameObject.GetComponent<ParryEffect>() ?? gameObject.AddComponent<ParryEffect>();
            accelerateEffect = gameObject.GetComponent<AccelerateEffect>() ?? gameObject.AddComponent<AccelerateEffect>();
            quickenEffect = gameObject.GetComponent<QuickenEffect>() ?? gameObject.AddComponent<QuickenEffect>();
            rapidEffect = gameObject.GetComponent<RapidEffect>() ?? gameObject.AddComponent<RapidEffect>();
            devourEffect = gameObject.GetComponent<DevourEffect>() ?? gameObject.AddComponent<DevourEffect>();

            // Only the owning client gets the cooldown display, which matches the one client where
            // the speed boost timer starts.
            if (data.view.IsMine)
            {
                cooldownUI = CooldownUI.Create(transform, 1f);
                cooldownUI.SetIcon("⚡", new Color(1f, 0.8f, 0.2f));
            }

            // Create persistent boost visuals
            boostParticles = CreateBoostParticles();
            boostTrails = CreateBoostTrails();

            // Both hooks are removed in OnDestroy using the same method references.
            GameModeManager.AddHook("PointEnd", OnPointEnd);
            if (data?.healthHandler != null) data.healthHandler.reviveAction += OnRevive;
        }

        public override void WasDealtDamage(Vector2 damage, bool selfDamage)
        {
            // Self-inflicted damage never starts a boost.
            if (selfDamage) return;
            if (data == null || !data.view.IsMine) return;

            // Frenzy adds extra boost duration per hit
            if (frenzyStacks > 0)
            {
                float maxBonus = 5f;
                // Example: with 2 frenzy stacks the bonus goes 2, 4, 5, 5 over successive hits.
                frenzyBonus = Mathf.Min(frenzyBonus + (1f * frenzyStacks), maxBonus);
            }

            speedBoostActive = true;
            // The timer is overwritten, not added to, so each hit restarts the boost at full
            // length; with 1 pain fuel stack and a 3 s frenzy bonus that is 8 + 3 = 11 s.
            speedBoostTimer = BoostDuration + frenzyBonus;

            // Sync visual state across network
            NetworkingManager.RPC(typeof(PainFuelMono), nameof(RPC_SetBoostVisual), data.view.ViewID, speedBoostTimer);

            // Arms a single bonus that OnShoot uses on the next projectile; more hits before then
            // don't add to it.
            if (reflexStacks > 0) reflexPending = true;
            if (pressureStacks > 0 || cadenceStacks > 0 || parryStacks > 0 || accelerateStacks > 0 || quickenStacks > 0 || rapidStacks > 0 || devourStacks > 0)
            {
                // Counts hits while any of these stacks is present; OnPointEnd sets it back to 0.
                pressureHitCount++;
            }

            if (damage.magnitude > 0f)
            {
                int viewID = data.view.ViewID;
                if (hasRecoup)
                {
                    float healAmount = damage.magnitude * 0.25f;
                    // Sends the view ID, not this instance, so the RPC can find the player on
                    // whichever client runs it.
                    StartCoroutine(HealDelayed(viewID, healAmount));
                }
            }
        }

        void Update()
        {
            if (speedBoostActive)
            {
                speedBoostTimer -= Time.deltaTime;
                // The timer may end a little below 0, but after that only the flag is read.
                if (speedBoostTimer <= 0f) speedBoostActive = false;
            }

            if (visualBoostActive)
            {
                visualBoostTimer -= Time.deltaTime;
                if (visualBoostTimer <= 0f) visualBoostActive = false;
            }

            if (cooldownUI != null)
            {
                if (speedBoostActive) cooldownUI.ShowActive(speedBoostTimer);
                else cooldownUI.Hide();
            }

            // Sync particle emission with visual boost
            if (boostParticles != null)
            {
                // Checks isEmitting so Play and Stop are called only when the state changes, not
                // every frame.
                if (visualBoostActive && !boostParticles.isEmitting)
                    boostParticles.Play();
                else if (!visualBoostActive && boostParticles.isEmitting)
                    boostParticles.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }

            // Stutter trail emitting on/off for visual feedback
            if (boostTrails != null)
            {
                for (int i = 0; i < boostTrails.Length; i++)
                {
                    if (boostTrails[i] == null) continue;
                    // A trail is on while sin(4t + 1.2i) > 0, half of each ≈1.57 s cycle; the 1.2
                    // phase step makes the four trails blink out of step.
                    bool emit = visualBoostActive && Mathf.Sin(Time.time * 4f + (float)i * 1.2f) > 0f;
                    boostTrails[i].emitting = emit;
                }
            }
        }

        private ParticleSystem CreateBoostParticles()
        {
            var go = new GameObject("ElasticBoostParticles");
            go.transform.SetParent(transform);
            go.transform.localPosition = Vector3.zero;

            var ps = go.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.loop = true;
            // playOnAwake is off, so the system stays idle until Update sees the visual boost.
            main.playOnAwake = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.3f, 0.6f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(3f, 7f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.12f);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(1f, 0.3f, 0.1f, 1f), // Bright Orange/Red
                new Color(0.8f, 0.05f, 0.05f, 1f) // Deep Red
            );
            // World simulation leaves particles behind as the player moves.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.gravityModifier = 0f;
            main.maxParticles = 200;

            var emission = ps.emission;
            emission.enabled = true;
            emission.rateOverTime = 30f;

            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.3f;

            var velocityOverLifetime = ps.velocityOverLifetime;
            velocityOverLifetime.enabled = true;
            velocityOverLifetime.space = ParticleSystemSimulationSpace.Local;
            velocityOverLifetime.x = new ParticleSystem.MinMaxCurve(-1f, 1f);
            velocityOverLifetime.y = new ParticleSystem.MinMaxCurve(0f, 2f);

            // Color over lifetime
            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            var gradient = new Gradient();
            gradient.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(new Color(1f, 0.3f, 0.1f), 0f), // Orange/Red
                    new GradientColorKey(new Color(0.7f, 0f, 0f), 1f) // Dark Red
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(0f, 1f)
                }
            );
            colorOverLifetime.color = gradient;

            // Renderer setup
            var renderer = go.GetComponent<ParticleSystemRenderer>();
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = 1;
            renderer.material = new Material(Shader.Find("Sprites/Default"));

            return ps;
        }

        private TrailRenderer[] CreateBoostTrails()
        {
            // One trail for each vertical offset from the player's center, four in all.
            float[] offsetsY = new float[] { -0.55f, -0.2f, 0.15f, 0.5f };
            TrailRenderer[] dashTrails = new TrailRenderer[offsetsY.Length];

            var gradient = new Gradient();
            gradient.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(new Color(0.5f, 0.05f, 0.05f), 0f), // Darker Red
                    new GradientColorKey(new Color(1f, 0.25f, 0.05f), 1f) // Fiery Orange-Red
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(0.5f, 0f),
                    new GradientAlphaKey(0f, 1f)
                }
            );

            for (int i = 0; i < offsetsY.Length; i++)
            {
                GameObject trailGO = new GameObject($"ElasticBoostTrail_{i}");
                trailGO.transform.SetParent(transform);
                trailGO.transform.localPosition = new Vector3(0, offsetsY[i], 0);

                TrailRenderer trail = trailGO.AddComponent<TrailRenderer>();
                trail.time = 0.45f;
                trail.startWidth = 0.04f;
                trail.endWidth = 0f;
                trail.minVertexDistance = 0.03f;
                // Starts off; Update switches emitting each frame.
                trail.emitting = false;
                trail.colorGradient = gradient;

                // Renderer setup
                trail.material = new Material(Shader.Find("Sprites/Default"));
                trail.sortingLayerName = "MostFront";
                trail.sortingOrder = 0;

                dashTrails[i] = trail;
            }
            return dashTrails;
        }

        private void OnShoot(GameObject projectile)
        {
            // The flag is cleared before the damage change, so at most one projectile gets the
            // bonus from each armed hit.
            if (!reflexPending || reflexStacks <= 0 || projectile == null) return;
            reflexPending = false;
            var proj = projectile.GetComponent<ProjectileHit>();
            // Example: with 2 reflex stacks the projectile's damage is multiplied by 1 + 0.5 × 2 =
            // 2.
            if (proj != null) proj.damage *= 1f + (reflexDamageBonus * reflexStacks);
        }

        private IEnumerator HealDelayed(int viewID, float healAmount)
        {
            // The heal arrives half a second after the hit; if this component is destroyed or
            // disabled first, the coroutine stops and no heal is sent.
            yield return new WaitForSeconds(0.5f);
            NetworkingManager.RPC(typeof(PainFuelMono), nameof(RPC_HealRecoup), viewID, healAmount);
        }

        [UnboundRPC]
        public static void RPC_HealRecoup(int viewID, float healAmount)
        {
            // Finds the player from the Photon view ID; a missing view, a missing Player or a dead
            // player drops the heal.
            var pv = PhotonNetwork.GetPhotonView(viewID);
            if (pv == null) return;
            var plr = pv.GetComponent<Player>();
            if (plr == null || plr.data == null || plr.data.dead) return;
            plr.data.healthHandler.Heal(healAmount);
            // The heal number appears 1.2 units above the healed player.
            HealTextEffect.Show(plr.transform.position + new Vector3(0f, 1.2f, 0f), healAmount);
        }

        [UnboundRPC]
        public static void RPC_SetBoostVisual(int viewID, float duration)
        {
            var pv = PhotonNetwork.GetPhotonView(viewID);
            if (pv == null) return;
            var pf = pv.GetComponent<PainFuelMono>();
            if (pf == null) return;
            // Sets the visual timer on whichever client runs this to the duration the owner worked
            // out; Update there drives the particles and trails from it.
            pf.visualBoostActive = true;
            pf.visualBoostTimer = duration;
        }

        private void OnRevive()
        {
            // A revive clears the boosts and the pending reflex bonus, but keeps frenzyBonus and
            // pressureHitCount, which only OnPointEnd resets.
            speedBoostActive = false;
            speedBoostTimer = 0f;
            
            // Clear visual boost too
            visualBoostActive = false;
            visualBoostTimer = 0f;

            reflexPending = false;
        }

        private IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            speedBoostActive = false;
            speedBoostTimer = 0f;
            visualBoostActive = false;
            visualBoostTimer = 0f;
            reflexPending = false;
            pressureHitCount = 0;
            frenzyBonus = 0f;
            // The reset runs at once when the hook is called, and the hook yields nothing.
            yield break;
        }

        void OnDestroy()
        {
            // Unsubscribed first so the gun no longer calls OnShoot on this destroyed component.
            if (gun != null && shootAction != null) gun.ShootPojectileAction -= shootAction;

            // DestroyImmediate removes the effect components at once, where Destroy would wait
            // until the end of the frame.
            if (effect != null) DestroyImmediate(effect);
            if (pressureEffect != null) DestroyImmediate(pressureEffect);
            if (cadenceEffect != null) DestroyImmediate(cadenceEffect);
            if (parryEffect != null) DestroyImmediate(parryEffect);
            if (accelerateEffect != null) DestroyImmediate(accelerateEffect);
            if (quickenEffect != null) DestroyImmediate(quickenEffect);
            if (rapidEffect != null) DestroyImmediate(rapidEffect);
            if (devourEffect != null) DestroyImmediate(devourEffect);

            // Clean up boost visuals
            if (boostParticles != null) Destroy(boostParticles.gameObject);
            // The child objects made in Start are destroyed one by one, because removing this
            // component does not remove its GameObject's children.
            if (boostTrails != null)
            {
                foreach (var trail in boostTrails)
                    if (trail != null) Destroy(trail.gameObject);
            }

            if (cooldownUI != null) DestroyImmediate(cooldownUI.gameObject);

            GameModeManager.RemoveHook("PointEnd", OnPointEnd);
            if (data?.healthHandler != null) data.healthHandler.reviveAction -= OnRevive;
        }
    }
}
