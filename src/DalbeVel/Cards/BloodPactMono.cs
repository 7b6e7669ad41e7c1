/*
 * Runs per-player combat logic for three linked mechanics: a mark on one random living opponent, a
 * one-time save from a lethal hit ("overdraw"), and a timed blood buff that can also empower the
 * next shot. The owning client advances the state each frame in Update and sends results through
 * NetworkingManager.RPC. Static RPCA_ handlers find the player's component and replay the matching
 * local method and visuals on each receiver. Game-mode hooks reset everything at point end and
 * restore or pick the mark at battle start. Start subscribes to the character's dealt-damage and
 * projectile-shot delegates, and OnDestroy removes them again.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using DalbeVel.Effects;
using Photon.Pun;
using Photon.Realtime;
using UnboundLib;
using UnboundLib.Networking;
using CooldownUILib;
using UnityEngine;
using UnboundLib.GameModes;
using RarityLib.Utils;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Lives on the player object. All instance state is per owner, and remote copies mirror it
    /// only through the RPC handlers at the bottom.
    /// </summary>
    public class BloodPactMono : WasDealtDamageTrigger
    {
        private const float OverdrawDuration = 5f;
        private const float OverdrawCooldownDuration = 10f;
        private const float PublicMarkRevealDuration = 10f;
        /// <summary>
        /// Private HealthHandler fields read by reflection. If either lookup finds nothing, the
        /// helpers that use them fall back to "not respawning" and "nothing to stop".
        /// </summary>
        private static readonly FieldInfo HealthDotField = AccessTools.Field(typeof(HealthHandler), "dot");
        private static readonly FieldInfo HealthRespawningField = AccessTools.Field(typeof(HealthHandler), "isRespawning");

        private Player player;
        private CharacterData data;
        private Gun gun;
        private GunAmmo gunAmmo;
        private CharacterStatModifiers stats;
        private HealthHandler health;
        private CooldownUI overdrawUI = null;
        private CooldownUI bloodBuffUI = null;
        private Action<Vector2, bool> dealtDamageAction;
        private Action<GameObject> shootAction;
        private BloodPactBuffEffect buffEffect;

        /// <summary>
        /// -1 means no mark. On remote copies this value is set only by RPCA_SetMarkedTarget.
        /// </summary>
        private int markedPlayerID = -1;
        private bool overdrawActive;
        private float overdrawTimer;
        /// <summary>
        /// Seconds left before overdraw can trigger again. It ticks down on every copy, not only
        /// the owner's, because UpdateOverdrawCooldown runs before the IsMine check in Update.
        /// </summary>
        private float overdrawCooldown;
        private bool bloodBuffActive;
        private float bloodBuffTimer;
        /// <summary>
        /// Set by TriggerBloodBuff and consumed by the first projectile fired afterwards in
        /// OnShoot.
        /// </summary>
        private bool bloodReflexPending;
        /// <summary>
        /// Counts marks handed out this point, including the first one. UpdateMarkedTarget compares
        /// it against the number of BPChainCard copies to decide whether a dead mark may be
        /// replaced.
        /// </summary>
        private int targetsUsedThisPoint;
        /// <summary>ID of the player currently marked by this card, or -1.</summary>
        public int MarkedPlayerID { get { return this.markedPlayerID; } }
        public bool BloodBuffActive
        {
            get { return bloodBuffActive; }
        }
        /// <summary>
        /// Sets the mark directly and always announces it. A repeat of the current target is
        /// ignored, so it neither uses up a replacement nor re-triggers the announcement.
        /// </summary>
        internal void ForceMark(int targetID)
        {
            if (this.player == null || targetID == this.markedPlayerID) return;
            this.markedPlayerID = targetID; // новая активная метка
            this.targetsUsedThisPoint++;
            SendSetMarkedTarget(this.player.playerID, targetID, true);
        }
        private bool hasOverdraw;
        private GameObject markVisual;
        /// <summary>
        /// Guards Update so nothing runs before Start has cached the components and added the
        /// hooks.
        /// </summary>
        private bool started;
        private bool battleActive;
        /// <summary>
        /// Records that the owner died during the battle. On the first frame after respawn,
        /// UpdateMarkedTarget uses this to pick a new mark instead of keeping the old one.
        /// </summary>
        private bool ownerWasDead;
        /// <summary>
        /// Public stack counts. Here they are only read: the first eight decide whether the blood
        /// buff activates, hunger extends its duration and reflex scales the next shot.
        /// </summary>
        public int bloodEdgeStacks;
        public int bloodTempoStacks;
        public int bloodRushStacks;
        public int bloodSurgeStacks;
        public int bloodFlowStacks;
        public int bloodGuardStacks;
        public int bloodLeechStacks;
        public int bloodMendStacks;
        public int bloodReflexStacks;
        public int bloodHungerStacks;
        public bool HasOverdraw
        {
            get { return this.hasOverdraw; }
            // Turning overdraw off also wipes the running window and cooldown. The owner then
            // sends a cancel RPC so other copies drop their visuals too.
            set
            {
                this.hasOverdraw = value;
                if (!this.hasOverdraw)
                {
                    this.overdrawActive = false;
                    this.overdrawTimer = 0f;
                    this.overdrawCooldown = 0f;
                    this.overdrawUI?.Hide();
                    if (this.player != null && this.IsMine())
                        NetworkingManager.RPC(typeof(BloodPactMono), nameof(RPCA_OverdrawCancel), this.player.playerID);
                }
            }
        }

        private void Start()
        {
            this.player = this.GetComponent<Player>();
            this.data = this.GetComponent<CharacterData>();
            this.gun = this.data?.weaponHandler?.gun;
            this.gunAmmo = this.gun?.GetComponentInChildren<GunAmmo>();
            this.stats = this.data?.stats;
            this.health = this.data?.healthHandler;
            // The delegate instances are kept in fields so OnDestroy can remove exactly these
            // entries with Delegate.Remove.
            this.dealtDamageAction = new Action<Vector2, bool>(this.OnDealtDamage);
            if (this.stats != null)
                this.stats.DealtDamageAction = (Action<Vector2, bool>)Delegate.Combine(this.stats.DealtDamageAction, this.dealtDamageAction);

            this.shootAction = new Action<GameObject>(this.OnShoot);
            if (this.gun != null)
                this.gun.ShootPojectileAction = (Action<GameObject>)Delegate.Combine(this.gun.ShootPojectileAction, this.shootAction);

            // Reuses an existing buff component if one is already on the object, so a second Start
            // does not add a duplicate.
            this.buffEffect = this.gameObject.GetComponent<BloodPactBuffEffect>() ?? this.gameObject.AddComponent<BloodPactBuffEffect>();

            // Cooldown UI exists only on the owning client with a photon view. Elsewhere both UI
            // fields stay null, and every UI call below is null-guarded.
            if (this.IsMine() && this.data?.view != null)
            {
                this.overdrawUI = CooldownUI.Create(this.transform, 1f);
                this.bloodBuffUI = CooldownUI.Create(this.transform, 1f);
                this.bloodBuffUI.SetIcon("B", new Color(0.94f, 0.7f, 0.42f));
            }

            GameModeManager.AddHook(GameModeHooks.HookBattleStart, this.OnBattleStart);
            GameModeManager.AddHook(GameModeHooks.HookPointEnd, this.OnPointEnd);
            this.started = true;
        }

        private void OnDestroy()
        {
            if (this.stats != null && this.dealtDamageAction != null)
                this.stats.DealtDamageAction = (Action<Vector2, bool>)Delegate.Remove(this.stats.DealtDamageAction, this.dealtDamageAction);
            if (this.gun != null && this.shootAction != null)
                this.gun.ShootPojectileAction = (Action<GameObject>)Delegate.Remove(this.gun.ShootPojectileAction, this.shootAction);
            // Mirrors Start in reverse so no delegate or hook is left pointing at a destroyed
            // component. The owner finally sends a -1 target so other clients clear this owner's
            // mark visual.
            if (this.buffEffect != null) UnityEngine.Object.Destroy(this.buffEffect);

            GameModeManager.RemoveHook(GameModeHooks.HookBattleStart, this.OnBattleStart);
            GameModeManager.RemoveHook(GameModeHooks.HookPointEnd, this.OnPointEnd);
            if (this.overdrawUI != null)
                UnityEngine.Object.Destroy(this.overdrawUI.gameObject);
            if (this.bloodBuffUI != null)
                UnityEngine.Object.Destroy(this.bloodBuffUI.gameObject);

            this.ClearMarkVisual();
            if (this.IsMine()) SendSetMarkedTarget(this.player != null ? this.player.playerID : -1, -1);
        }

        /// <summary>
        /// Does nothing. Lethal-hit handling goes through TryProtectOverdrawDamage, and dealt
        /// damage through OnDealtDamage.
        /// </summary>
        public override void WasDealtDamage(Vector2 damage, bool selfDamage)
        {
        }

        /// <summary>
        /// Called with a hit's damage and lethal flag by reference. When the save applies, it
        /// shrinks the hit to leave exactly 1 HP and starts the 5-second overdraw window. It
        /// refuses while on cooldown, already active, non-lethal, blocked (unless ignoreBlock),
        /// respawning or self-inflicted.
        /// </summary>
        internal bool TryProtectOverdrawDamage(ref Vector2 damage, ref bool lethal, HealthHandler sourceHealth, Player damagingPlayer, bool ignoreBlock)
        {
            if (!this.HasOverdraw || this.overdrawCooldown > 0f || this.overdrawActive || !lethal) return false;
            if (this.player == null || this.data == null || this.data.dead) return false;
            if (!this.data.isPlaying || IsRespawning(sourceHealth)) return false;
            if (this.data.block != null && this.data.block.IsBlocking() && !ignoreBlock) return false;
            // Самоурон (отскок/self-snare) владельцу игнорируется и не активирует овердрайв.
            if (this.IsSelfDamage(damagingPlayer)) return false;

            // Example: health 30 and a hit of magnitude 50 gives 30 - 50 <= 0, so the save
            // applies. allowedDamage is 29, and the damage vector keeps its direction but has
            // length 29. With health already at 1 or below, allowedDamage is 0 and the hit becomes
            // zero.
            float damageAmount = damage.magnitude;
            if (damageAmount <= 0f || this.data.health - damageAmount > 0f) return false;

            float allowedDamage = Mathf.Max(0f, this.data.health - 1f);
            damage = allowedDamage > 0f ? damage.normalized * allowedDamage : Vector2.zero;
            lethal = false;
            // Stops damage-over-time coroutines already running on the health handler so their
            // later ticks cannot take the last point of health.
            StopDamageOverTime(sourceHealth);
            this.ActivateOverdrawLocal(true);
            // Sync to clients happens when the overdraw clock ends successfully.
            return true;
        }
        /// <summary>
        /// Treats any damage source sharing this player's root transform as self-damage.
        /// </summary>
        private bool IsSelfDamage(Player damagingPlayer)
        {
            return damagingPlayer != null && this.player != null
                && damagingPlayer.transform.root == this.player.transform.root;
        }
        private static bool IsRespawning(HealthHandler sourceHealth)
        {
            if (sourceHealth == null || HealthRespawningField == null) return false;
            object value = HealthRespawningField.GetValue(sourceHealth);
            return value is bool isRespawning && isRespawning;
        }
        private static void StopDamageOverTime(HealthHandler sourceHealth)
        {
            if (sourceHealth == null || HealthDotField == null) return;
            DamageOverTime dot = HealthDotField.GetValue(sourceHealth) as DamageOverTime;
            dot?.StopAllCoroutines();
        }

        /// <summary>
        /// Forces health to at least 1 and arms the timer. The playVisual flag lets the RPC path
        /// show effects while the owner's lethal-save path stays silent until the outcome is known.
        /// </summary>
        private void ActivateOverdrawLocal(bool playVisual)
        {
            if (!this.HasOverdraw || this.player == null || this.data == null || this.data.dead) return;

            this.data.health = Mathf.Max(1f, this.data.health);
            this.overdrawActive = true;
            this.overdrawTimer = OverdrawDuration;
            if (playVisual)
            {
                StartPulse(this.player.transform, new Color(1f, 0.05f, 0.05f, 0.85f), 1.35f, 0.35f);
                BloodPactOverdrawVisual.PlayActive(this.player, OverdrawDuration);
            }
        }

        /// <summary>
        /// Success path: the owner dealt damage inside the window. It ends the window and starts
        /// the 10-second cooldown.
        /// </summary>
        private void CompleteOverdrawLocal(bool playVisual)
        {
            this.overdrawActive = false;
            this.overdrawTimer = 0f;
            this.overdrawCooldown = OverdrawCooldownDuration;
            if (playVisual && this.player != null)
            {
                StartPulse(this.player.transform, new Color(1f, 0.05f, 0.05f, 0.85f), 1.05f, 0.35f);
                BloodPactOverdrawVisual.PlaySuccess(this.player);
            }
        }

        /// <summary>
        /// Failure path: the window ran out. Same 10-second cooldown as success, but with the fail
        /// visual instead of the success pulse.
        /// </summary>
        private void FailOverdrawLocal(bool playVisual)
        {
            this.overdrawActive = false;
            this.overdrawTimer = 0f;
            this.overdrawCooldown = OverdrawCooldownDuration;
            if (playVisual && this.player != null)
                BloodPactOverdrawVisual.PlayFail(this.player);
        }

        /// <summary>
        /// Unlike success or failure, a cancel clears the cooldown too, so overdraw is ready again
        /// straight away.
        /// </summary>
        private void CancelOverdrawLocal()
        {
            this.overdrawActive = false;
            this.overdrawTimer = 0f;
            this.overdrawCooldown = 0f;
            this.overdrawUI?.Hide();
            if (this.player != null)
                BloodPactOverdrawVisual.Cancel(this.player);
        }


        private void Update()
        {
            if (!this.started) return;
            // The cooldown ticks on every copy, while mark, overdraw timer and buff timer advance
            // only on the owner. Remote copies learn those outcomes through RPCs instead.
            this.UpdateOverdrawCooldown();
            if (this.IsMine())
            {
                this.UpdateMarkedTarget();
                this.UpdateOverdraw();
                this.UpdateBloodBuff();
            }

            // Only one overdraw state is shown at a time, in priority order. The active window
            // shows "O" with time left, the cooldown shows "C" with its remaining time, and
            // otherwise the UI is hidden.
            if (this.overdrawUI != null)
            {
                if (this.overdrawActive)
                {
                    this.overdrawUI.SetIcon("O", new Color(1f, 0.1f, 0.1f));
                    this.overdrawUI.ShowActive(this.overdrawTimer);
                }
                else if (this.overdrawCooldown > 0f)
                {
                    this.overdrawUI.SetIcon("C", new Color(0.4f, 0.65f, 1f));
                    this.overdrawUI.ShowActive(this.overdrawCooldown);
                }
                else
                {
                    this.overdrawUI.Hide();
                }
            }


            if (this.bloodBuffUI != null)
            {
                if (this.bloodBuffActive) this.bloodBuffUI.ShowActive(this.bloodBuffTimer);
                else this.bloodBuffUI.Hide();
            }
        }

        /// <summary>
        /// Full reset between points. Overdraw, buff and reflex state, the battle flag and the
        /// death flag are cleared, and the mark is removed together with its per-point counter
        /// (synced to others). The owner also broadcasts an overdraw cancel.
        /// </summary>
        private IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            this.overdrawActive = false;
            this.overdrawTimer = 0f;
            this.overdrawCooldown = 0f;
            this.bloodBuffActive = false;
            this.bloodBuffTimer = 0f;
            this.bloodReflexPending = false;
            this.overdrawUI?.Hide();
            this.bloodBuffUI?.Hide();
            this.battleActive = false;
            this.ownerWasDead = false;
            if (this.IsMine() && this.player != null)
                NetworkingManager.RPC(typeof(BloodPactMono), nameof(RPCA_OverdrawCancel), this.player.playerID);
            this.ClearMarkedTarget(true);
            yield break;
        }

        /// <summary>
        /// On the owner, a mark that is still alive is re-sent with an announcement so every client
        /// rebuilds its visual. A dead or missing mark is replaced by a random one. A dead owner
        /// gets no mark until UpdateMarkedTarget sees them alive again.
        /// </summary>
        private IEnumerator OnBattleStart(IGameModeHandler gm)
        {
            this.battleActive = true;
            this.ownerWasDead = this.data == null || this.data.dead;
            if (this.IsMine())
            {
                if (this.ownerWasDead) { this.ClearActiveMarkedTarget(true); yield break; }
                Player marked = FindPlayer(markedPlayerID);
                if (marked != null && marked.data != null && !marked.data.dead)
                    SendSetMarkedTarget(this.player.playerID, markedPlayerID, true);
                else
                {
                    ClearMarkedTarget(false);
                    this.AssignRandomMark(true);
                }
            }
        }

        /// <summary>
        /// Also resets the per-point counter, unlike ClearActiveMarkedTarget, which only drops the
        /// current mark.
        /// </summary>
        private void ClearMarkedTarget(bool sync)
        {
            this.targetsUsedThisPoint = 0;
            this.ClearActiveMarkedTarget(sync);
        }

        private void ClearActiveMarkedTarget(bool sync)
        {
            this.markedPlayerID = -1;
            this.ClearMarkVisual();
            if (sync && this.IsMine() && this.player != null)
                SendSetMarkedTarget(this.player.playerID, -1);
        }

        /// <summary>
        /// Any real, non-self damage dealt during the overdraw window completes it. The RPC carries
        /// active=false, so receivers run CompleteOverdrawLocal with visuals.
        /// </summary>
        private void OnDealtDamage(Vector2 damage, bool selfDamage)
        {
            if (!this.overdrawActive || selfDamage || damage.magnitude <= 0f) return;
            this.CompleteOverdrawLocal(false);
            if (this.player != null && this.IsMine())
                NetworkingManager.RPC(typeof(BloodPactMono), nameof(RPCA_OverdrawEffect), this.player.playerID, false);
        }


        /// <summary>
        /// Owner-only and only for a different player on another team. The buff flag turns on only
        /// if at least one buff stack exists, but the timer and the reflex trigger are set
        /// regardless.
        /// </summary>
        internal void TriggerBloodBuff(Player victim)
        {
            if (!this.IsMine() || this.player == null || victim == null || victim == this.player) return;
            if (victim.teamID == this.player.teamID) return;
            this.bloodBuffActive = this.HasBloodBuffStacks();
            this.bloodBuffTimer = this.GetBloodBuffDuration();
            if (this.bloodReflexStacks > 0) this.bloodReflexPending = true;
        }

        private bool HasBloodBuffStacks()
        {
            return this.bloodEdgeStacks > 0
                || this.bloodTempoStacks > 0
                || this.bloodRushStacks > 0
                || this.bloodSurgeStacks > 0
                || this.bloodFlowStacks > 0
                || this.bloodGuardStacks > 0
                || this.bloodLeechStacks > 0
                || this.bloodMendStacks > 0;
        }

        /// <summary>
        /// Example: with 2 Blood Hunger stacks the duration is 10 + 10 * 2 = 30 seconds.
        /// </summary>
        private float GetBloodBuffDuration()
        {
            // Blood Hunger продлевает активацию Кровавого усиления на 10с за каждую карту Blood Hunger.
            return 10f + 10f * this.bloodHungerStacks;
        }

        private void UpdateBloodBuff()
        {
            // Counts down on the owner only. Reaching zero turns the buff off and hides its UI.
            if (!this.bloodBuffActive) return;
            this.bloodBuffTimer -= Time.deltaTime;
            if (this.bloodBuffTimer > 0f) return;
            this.bloodBuffActive = false;
            this.bloodBuffTimer = 0f;
            this.bloodBuffUI?.Hide();
        }

        /// <summary>
        /// Uses up the pending reflex on the first projectile fired. Example: 2 reflex stacks
        /// multiply that projectile's damage by 1 + 0.5 * 2 = 2.
        /// </summary>
        private void OnShoot(GameObject projectile)
        {
            if (!this.bloodReflexPending || this.bloodReflexStacks <= 0 || projectile == null) return;
            this.bloodReflexPending = false;
            ProjectileHit projectileHit = projectile.GetComponent<ProjectileHit>();
            if (projectileHit != null)
                projectileHit.damage *= 1f + 0.5f * this.bloodReflexStacks;
        }

        private void UpdateOverdrawCooldown()
        {
            if (this.overdrawCooldown <= 0f) return;
            // Clamped so the UI never shows a negative time.
            this.overdrawCooldown = Mathf.Max(0f, this.overdrawCooldown - Time.deltaTime);
        }

        private void UpdateOverdraw()
        {
            if (!this.overdrawActive) return;
            this.overdrawTimer -= Time.deltaTime;
            // Runs only once the window expires without the owner dealing damage. The failure is
            // broadcast first, then the owner takes damage of at least 500, or maxHealth + 100 if
            // larger. For example, maxHealth 600 gives a hit of 700.
            if (this.overdrawTimer > 0f) return;

            this.FailOverdrawLocal(false);
            if (this.player != null && this.IsMine())
                NetworkingManager.RPC(typeof(BloodPactMono), nameof(RPCA_OverdrawFail), this.player.playerID);

            if (this.health != null && this.data != null && !this.data.dead)
                this.health.TakeDamage(Vector2.up * Mathf.Max(500f, this.data.maxHealth + 100f), this.data.transform.position, Color.red, null, null, true, true);
        }

        private void UpdateMarkedTarget()
        {
            // Owner-only mark upkeep, run each frame during a battle. The order matters: the
            // owner's own death clears the mark, respawn picks a fresh one, and only after that is
            // the current mark's death handled.
            if (this.player == null || this.data == null) return;
            // No marks outside battle rounds.
            if (!this.battleActive) return;

            if (this.data.dead)
            {
                this.ownerWasDead = true;
                if (this.markedPlayerID != -1) this.ClearActiveMarkedTarget(true);
                return;
            }

            if (this.ownerWasDead)
            {
                this.ownerWasDead = false;
                this.ClearActiveMarkedTarget(false);
                this.AssignRandomMark(true);
                return;
            }

            Player marked = FindPlayer(this.markedPlayerID);
            bool needsReplacement = marked == null || marked.data == null || marked.data.dead;
            if (!needsReplacement) return;

            // The replacement budget equals the number of BPChainCard copies held. Example: with 2
            // copies the first mark makes the count 1. Replacements happen at counts 1 and 2, and
            // at 3 (3 > 2) a dead mark is cleared instead of replaced. With no copies, a dead mark
            // is never replaced.
            int max = this.player.data?.currentCards?.Count(c => c == BPChainCard.card) ?? 0;
            if (this.targetsUsedThisPoint <= max)
                this.AssignRandomMark(true);
            else if (this.markedPlayerID != -1)
                this.ClearActiveMarkedTarget(true);
        }

        /// <summary>
        /// Prefers living opponents on other teams. If there are none, it falls back to any other
        /// living player. Nothing changes, and no replacement is used up, when no candidate exists
        /// or the roll picks the current mark.
        /// </summary>
        private void AssignRandomMark(bool announce = false)
        {
            if (this.player == null) return;
            var enemies = PlayerManager.instance.players
                .Where(p => p != null && p.playerID != this.player.playerID && p.data != null && !p.data.dead && p.teamID != this.player.teamID)
                .ToList();
            if (enemies.Count == 0)
                enemies = PlayerManager.instance.players.Where(p => p != null && p.playerID != this.player.playerID && p.data != null && !p.data.dead).ToList();

            int next = enemies.Count > 0 ? enemies[UnityEngine.Random.Range(0, enemies.Count)].playerID : -1;
            if (next == this.markedPlayerID || next < 0) return;
            this.markedPlayerID = next;
            this.targetsUsedThisPoint++;
            SendSetMarkedTarget(this.player.playerID, next, announce);
        }

        /// <summary>
        /// The colour is worked out once on the sender and sent as four floats, so every client
        /// draws the same colour. A targetID of -1 clears the mark on receivers.
        /// </summary>
        private static void SendSetMarkedTarget(int ownerID, int targetID, bool announce = false)
        {
            if (ownerID < 0) return;

            // Photon RPC parameters only accept primitive field types.
            // Do not send UnityEngine.Color here — otherwise the first mark RPC fails before it can reach clients.
            Color markColor = GetMarkColorForOwner(ownerID);
            NetworkingManager.RPC(
                typeof(BloodPactMono),
                nameof(RPCA_SetMarkedTarget),
                ownerID,
                targetID,
                markColor.r,
                markColor.g,
                markColor.b,
                markColor.a,
                announce);
        }

        [UnboundRPC]
        public static void RPCA_SetMarkedTarget(int ownerID, int targetID, float r, float g, float b, float a, bool announce)
        {
            Player owner = FindPlayer(ownerID);
            BloodPactMono mono = owner != null ? owner.GetComponent<BloodPactMono>() : null;
            if (mono == null) return;

            // Every receiver, including remote copies, stores the target, so each copy knows the
            // current mark. The old visual is removed first so repeated RPCs never stack markers.
            mono.markedPlayerID = targetID;
            mono.ClearMarkVisual();

            Player target = FindPlayer(targetID);
            if (target != null)
            {
                mono.CreateMarkVisual(target, new Color(r, g, b, a), ownerID);
                if (announce)
                {
                    StartPulse(target.transform, new Color(r, g, b, 0.9f), 1.65f, 0.6f);
                    ShowMarkAssignedText(owner, target, new Color(r, g, b, 1f));
                }
            }
        }

        [UnboundRPC]
        public static void RPCA_OverdrawEffect(int playerID, bool active)
        {
            Player target = FindPlayer(playerID);
            if (target == null) return;
            BloodPactMono mono = target.GetComponent<BloodPactMono>();
            // Active plays the activation effect, otherwise the success effect. OnDealtDamage
            // sends false.
            if (active) mono?.ActivateOverdrawLocal(true);
            else mono?.CompleteOverdrawLocal(true);
        }

        [UnboundRPC]
        public static void RPCA_OverdrawFail(int playerID)
        {
            Player target = FindPlayer(playerID);
            if (target == null) return;
            BloodPactMono mono = target.GetComponent<BloodPactMono>();
            // If this player has no component, only the fail visual is played.
            if (mono != null) mono.FailOverdrawLocal(true);
            else BloodPactOverdrawVisual.PlayFail(target);
        }

        [UnboundRPC]
        public static void RPCA_OverdrawCancel(int playerID)
        {
            Player target = FindPlayer(playerID);
            if (target == null) return;
            BloodPactMono mono = target.GetComponent<BloodPactMono>();
            if (mono != null) mono.CancelOverdrawLocal();
            else BloodPactOverdrawVisual.Cancel(target);
        }

        [UnboundRPC]
        public static void RPCA_TargetBonusDamageWindup(int victimID)
        {
            Player victim = FindPlayer(victimID);
            if (victim == null) return;
            BloodPactBonusDamageVisual.PlayWindup(victim);
        }

        [UnboundRPC]
        public static void RPCA_TargetBonusDamageImpact(int victimID, float bonusDamage)
        {
            Player victim = FindPlayer(victimID);
            if (victim == null) return;
            BloodPactBonusDamageVisual.PlayImpact(victim);
            // Локальное смысловое подтверждение: без ассетов игрок всё равно видит, что приняли сверхурон BP.
            StartPulse(victim.transform, new Color(1f, 0.03f, 0.03f, 0.94f), 1.7f, 0.28f);
            StartPulse(victim.transform, new Color(1f, 0.72f, 0.12f, 0.82f), 1.32f, 0.18f);
        }

        private void CreateMarkVisual(Player target, Color markColor, int ownerID)
        {
            if (target == null) return;

            // The visual is a child of the target, so it follows the target and is destroyed with
            // it.
            GameObject visualRoot = new GameObject("BloodPactMarkedTarget_" + (this.player != null ? this.player.playerID.ToString() : "unknown"));
            visualRoot.transform.SetParent(target.transform, false);
            visualRoot.transform.localPosition = Vector3.zero;
            visualRoot.transform.localRotation = Quaternion.identity;
            visualRoot.transform.localScale = Vector3.one;

            SpriteRenderer targetSprite = target.GetComponentInChildren<SpriteRenderer>();
            int sortingLayerID = targetSprite != null ? targetSprite.sortingLayerID : 0;
            // Drawn 10 sorting orders above the target's first sprite, or at order 10 when none is
            // found. The black outline sits one order lower.
            int sortingOrder = targetSprite != null ? targetSprite.sortingOrder + 10 : 10;

            Material targetMaterial = new Material(Shader.Find("Sprites/Default"));
            // Clean mark: a circle and four ticks, drawn over a near-black outline.
            // Mark colour itself is vivid (skin-driven, alpha 1) for quick recognition.
            markColor.a = 1f;
            Color blackOutline = new Color(0f, 0f, 0f, 0.95f);
            // Outline lines are wider than the coloured ones (0.06 against 0.03 for the circle,
            // 0.13 against 0.07 for the ticks). The black therefore shows as a border around the
            // coloured strokes drawn above it.
            CreateMarkCircle(visualRoot.transform, targetMaterial, blackOutline, sortingLayerID, sortingOrder - 1, 0.06f);
            CreateMarkReticle(visualRoot.transform, targetMaterial, blackOutline, sortingLayerID, sortingOrder - 1, 0.13f);
            CreateMarkCircle(visualRoot.transform, targetMaterial, markColor, sortingLayerID, sortingOrder, 0.03f);
            CreateMarkReticle(visualRoot.transform, targetMaterial, markColor, sortingLayerID, sortingOrder, 0.07f);

            BloodPactMarkVisual marker = visualRoot.AddComponent<BloodPactMarkVisual>();
            marker.Init(markColor, ownerID, PublicMarkRevealDuration);
            this.markVisual = visualRoot;
        }


        private static void ShowMarkAssignedText(Player owner, Player target, Color markColor)
        {
            if (owner == null || target == null) return;
            BloodPactTargetTextEffect textEffect = TextEffectPool<BloodPactTargetTextEffect>.Get();
            textEffect.SetTargetName(GetPlayerDisplayName(target), markColor);
            textEffect.Activate(owner.transform, new Vector3(0f, 1.25f, 0f));
        }

        private static string GetPlayerDisplayName(Player target)
        {
            try
            {
                // Any exception while reading the Photon nickname is swallowed, so the fallback is
                // used.
                if (target != null && target.data?.view != null && target.data.view.Owner != null && !string.IsNullOrEmpty(target.data.view.Owner.NickName))
                    return target.data.view.Owner.NickName;
            }
            catch
            {
            }

            // Fallback name uses a 1-based index, for example playerID 0 gives "P1". A null target
            // gives "Blood Pact".
            return target != null ? $"P{target.playerID + 1}" : "Blood Pact";
        }

        private static Color GetMarkColorForOwner(int ownerID)
        {
            // Default colour, used when the owner is not found or the lookup throws. Alpha is
            // forced to 1 in every case.
            Color ownerColor = new Color(1f, 0.04f, 0.04f, 1f);
            try
            {
                Player owner = FindPlayer(ownerID);
                if (owner != null)
                {
                    ownerColor = GetPlayerVisualColor(owner);
                    DalbeVel.Log($"[BPMark] owner playerID={owner.playerID} teamID={owner.teamID} color=#{ColorUtility.ToHtmlStringRGBA(ownerColor)}");
                }
            }
            catch (Exception ex)
            {
                DalbeVel.LogWarning($"[BPMark] exception: {ex.Message}");
                ownerColor = new Color(1f, 0.04f, 0.04f, 1f);
            }

            ownerColor.a = 1f;
            return ownerColor;
        }

        /// <summary>
        /// Tries three colour sources in order. First, a character colour ID reached by reflection
        /// through an optional external type looked up by name. Next, the player's team colours,
        /// and last the skin colours indexed by playerID. Each failure is logged before moving on.
        /// </summary>
        private static Color GetPlayerVisualColor(Player owner)
        {
            // RWF/Photon skin option: character -> colorID -> PlayerSkin. This is the visible team/armor color.
            try
            {
                System.Type additionalDataType = System.Type.GetType("RWF.PlayerExtensions, RoundsWithFriends");
                MethodInfo getAdditionalData = additionalDataType?.GetMethod("GetAdditionalData", BindingFlags.Public | BindingFlags.Static);
                object additionalData = getAdditionalData?.Invoke(null, new object[] { owner });
                object character = additionalData?.GetType().GetField("character", BindingFlags.Public | BindingFlags.Instance)?.GetValue(additionalData);
                object colorID = character?.GetType().GetField("colorID", BindingFlags.Public | BindingFlags.Instance)?.GetValue(character);
                // A negative or non-int colour ID skips to the team-colour fallback.
                if (colorID is int selectedColorID && selectedColorID >= 0)
                    return GetCleanMarkColor(PlayerSkinBank.GetPlayerSkinColors(selectedColorID).color);
            }
            catch (Exception ex)
            {
                DalbeVel.LogWarning($"[BPMark] RWF colorID exception: {ex.Message}");
            }

            try
            {
                return GetCleanMarkColor(owner.GetTeamColors().color);
            }
            catch (Exception ex)
            {
                DalbeVel.LogWarning($"[BPMark] GetTeamColors exception: {ex.Message}");
            }

            return GetCleanMarkColor(PlayerSkinBank.GetPlayerSkinColors(owner.playerID).color);
        }

        /// <summary>
        /// Keeps the hue but forces saturation to at least 0.85 and brightness into 0.55–0.9.
        /// Example: black (h 0, s 0, v 0) becomes s 0.85, v 0.55, giving RGB (0.55, 0.0825,
        /// 0.0825). White becomes (0.9, 0.135, 0.135), so greys end up with hue 0.
        /// </summary>
        private static Color GetCleanMarkColor(Color source)
        {
            // Preserve the owner's colour family, but block dark/dim mod colours from making the mark ambiguous.
            Color.RGBToHSV(source, out float h, out float s, out float v);
            s = Mathf.Max(s, 0.85f);
            v = Mathf.Clamp(v, 0.55f, 0.9f);
            Color clean = Color.HSVToRGB(h, s, v);
            clean.a = 1f;
            return clean;
        }

        private static void CreateMarkCircle(Transform parent, Material material, Color color, int sortingLayerID, int sortingOrder, float width = 0.06f)
        {
            GameObject circleObject = new GameObject("Circle");
            circleObject.transform.SetParent(parent, false);
            // 72 points in a closed loop, 5 degrees apart, at radius 1.0296 in the target's local
            // space.
            LineRenderer circle = SetupMarkLine(circleObject, material, color, sortingLayerID, sortingOrder, width, true, 72);
            for (int i = 0; i < circle.positionCount; i++)
            {
                float angle = (2f * Mathf.PI * i) / circle.positionCount;
                circle.SetPosition(i, new Vector3(Mathf.Cos(angle) * 1.0296f, Mathf.Sin(angle) * 1.0296f, 0f));
            }
        }

        private static void CreateMarkReticle(Transform parent, Material material, Color color, int sortingLayerID, int sortingOrder, float width = 0.07f)
        {
            // Priority-target reticle: four drawn tick marks around the target.
            Vector3[][] ticks = new Vector3[][]
            {
                new[] { new Vector3(0f, 1.3156f, 0f), new Vector3(0f, 0.8866f, 0f) },
                new[] { new Vector3(0f, -1.3156f, 0f), new Vector3(0f, -0.8866f, 0f) },
                new[] { new Vector3(1.3156f, 0f, 0f), new Vector3(0.8866f, 0f, 0f) },
                new[] { new Vector3(-1.3156f, 0f, 0f), new Vector3(-0.8866f, 0f, 0f) }
            };

            for (int i = 0; i < ticks.Length; i++)
            {
                GameObject tickObject = new GameObject("ReticleTick_" + i);
                tickObject.transform.SetParent(parent, false);
                LineRenderer tick = SetupMarkLine(tickObject, material, color, sortingLayerID, sortingOrder, width, false, 2);
                tick.SetPosition(0, ticks[i][0]);
                tick.SetPosition(1, ticks[i][1]);
            }
        }

        private static LineRenderer SetupMarkLine(GameObject lineObject, Material material, Color color, int sortingLayerID, int sortingOrder, float width, bool loop, int points)
        {
            LineRenderer line = lineObject.AddComponent<LineRenderer>();
            // Local space, so the points move and scale with the parent transform.
            line.useWorldSpace = false;
            line.loop = loop;
            line.positionCount = points;
            line.startWidth = width;
            line.endWidth = width;
            line.material = material;
            // The material colour is set to white so the per-line start and end colours carry the
            // tint. All lines of one mark share this material, so this write affects each of them.
            line.material.color = Color.white; // line silhouette drawn white, then tinted via startColor/endColor
            line.startColor = color;
            line.endColor = color;
            line.sortingLayerID = sortingLayerID;
            line.sortingOrder = sortingOrder;
            return line;
        }

        private void ClearMarkVisual()
        {
            if (this.markVisual != null)
                UnityEngine.Object.Destroy(this.markVisual);
            this.markVisual = null;
        }

        /// <summary>
        /// The coroutine runs on the plugin instance, not the parent, so it keeps going even if
        /// this component is destroyed. Nothing is drawn when the plugin instance is missing.
        /// </summary>
        internal static void StartPulse(Transform parent, Color color, float maxScale, float duration)
        {
            if (parent == null || DalbeVel.instance == null) return;
            DalbeVel.instance.StartCoroutine(PulseRoutine(parent, color, maxScale, duration));
        }

        /// <summary>
        /// Draws a ring of radius 0.42 that scales from 0.4 to maxScale while its alpha fades to 0,
        /// then destroys itself. Example: maxScale 1.35 over 0.35 s gives scale 0.875 halfway
        /// through. The loop ends early if the ring is destroyed along with its parent.
        /// </summary>
        private static IEnumerator PulseRoutine(Transform parent, Color color, float maxScale, float duration)
        {
            GameObject visual = new GameObject("BloodPactPulse");
            visual.transform.SetParent(parent, false);
            visual.transform.localPosition = Vector3.zero;

            LineRenderer line = visual.AddComponent<LineRenderer>();
            line.useWorldSpace = false;
            line.loop = true;
            line.positionCount = 40;
            line.startWidth = 0.04f;
            line.endWidth = 0.04f;
            line.material = new Material(Shader.Find("Sprites/Default"));
            line.startColor = color;
            line.endColor = color;
            line.sortingOrder = 210;
            for (int i = 0; i < line.positionCount; i++)
            {
                float angle = (2f * Mathf.PI * i) / line.positionCount;
                line.SetPosition(i, new Vector3(Mathf.Cos(angle) * 0.42f, Mathf.Sin(angle) * 0.42f, 0f));
            }

            float elapsed = 0f;
            while (elapsed < duration && visual != null)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                visual.transform.localScale = Vector3.one * Mathf.Lerp(0.4f, maxScale, t);
                Color faded = color;
                faded.a = Mathf.Lerp(color.a, 0f, t);
                line.startColor = faded;
                line.endColor = faded;
                yield return null;
            }

            if (visual != null) UnityEngine.Object.Destroy(visual);
        }

        private bool IsMine()
        {
            return IsPlayerOwner(this.player);
        }

        /// <summary>
        /// Offline mode, or a player without a photon view, counts as owned. That lets owner-only
        /// logic run in local games.
        /// </summary>
        private static bool IsPlayerOwner(Player player)
        {
            return PhotonNetwork.OfflineMode || player?.data?.view == null || player.data.view.IsMine;
        }

        /// <summary>
        /// Returns the first live player with that ID, or null if none matches or no PlayerManager
        /// exists yet.
        /// </summary>
        internal static Player FindPlayer(int playerID)
        {
            if (PlayerManager.instance == null) return null;
            return PlayerManager.instance.players.Find(p => p != null && p.playerID == playerID);
        }
    }
}
