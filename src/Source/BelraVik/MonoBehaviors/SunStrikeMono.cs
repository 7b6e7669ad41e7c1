/*
 * Gives a player a block-triggered strike: a default block, when ready, starts a 10 second
 * cooldown and targets the mouse position or a point along the aim. The owner broadcasts a begin
 * RPC so every client shows a 2 second warning ring, then a coroutine on the plugin instance waits
 * and broadcasts a resolve RPC that draws the impact everywhere, while only the owner's client
 * damages players within 2 units. Initialize must be called after adding the component to hook the
 * block action, point start and end, and revive; Cleanup, run once from OnDestroy or directly,
 * removes those hooks. The static helpers and the warning class draw rings and a reticle with
 * LineRenderers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using DalbeVel;
using Photon.Pun;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using CooldownUILib;
using UnityEngine;

namespace DalbeVel.MonoBehaviors
{
    public class SunStrikeMono : MonoBehaviour
    {
        /// <summary>
        /// Seconds before the strike can be used again; also the full length given to the cooldown
        /// display.
        /// </summary>
        private const float COOLDOWN = 10f;
        private const float STRIKE_DELAY = 2f;
        /// <summary>
        /// Impact radius in world units, used both for the warning ring and for the damage test.
        /// </summary>
        private const float RADIUS = 2f;
        /// <summary>
        /// Distance of the fallback aim point from the player when no mouse is used.
        /// </summary>
        private const float MAX_AIM_DISTANCE = 28f;
        /// <summary>
        /// Bullet damage assumed when the gun or its first projectile gives none.
        /// </summary>
        private const float BASE_BULLET_DAMAGE = 55f;
        private const float DAMAGE_MULTIPLIER = 3f;
        private static readonly Color SunColor = new Color(1f, 0.72f, 0.12f, 1f);
        private static readonly Color WarningColor = new Color(1f, 0.45f, 0.06f, 0.9f);

        private Player player;
        private CharacterData data;
        private Block block;
        private Action<BlockTrigger.BlockTriggerType> blockAction;
        private CooldownUI cooldownUI;
        /// <summary>
        /// Cleared on use; set again by Update when cooldownRemaining reaches zero, or by
        /// ResetState.
        /// </summary>
        private bool isReady = true;
        private float cooldownRemaining;
        /// <summary>
        /// Makes Cleanup run once, though it is reachable both directly and through OnDestroy.
        /// </summary>
        private bool cleaned;

        /// <summary>
        /// Stores the owner and wires the hooks; without this call player stays null, Update does
        /// nothing and blocking never fires the strike.
        /// </summary>
        public void Initialize(Player owner, Block ownerBlock)
        {
            player = owner;
            data = owner?.data;
            block = ownerBlock;

            if (block != null)
            {
                blockAction = OnBlock;
                // Delegate.Combine appends OnBlock to the existing handlers; the same delegate
                // instance is kept in blockAction so Cleanup removes exactly it.
                block.BlockAction = (Action<BlockTrigger.BlockTriggerType>)Delegate.Combine(block.BlockAction, blockAction);
            }

            // Only the local player's copy, or every copy offline, gets the cooldown display.
            if (data != null && (PhotonNetwork.OfflineMode || data.view.IsMine))
            {
                cooldownUI = CooldownUI.Create(transform, 1f);
                cooldownUI.SetIcon("*", SunColor);
            }

            // Both the start and the end of a point clear the cooldown.
            GameModeManager.AddHook(GameModeHooks.HookPointStart, OnPointReset);
            GameModeManager.AddHook(GameModeHooks.HookPointEnd, OnPointReset);

            if (data?.healthHandler != null)
                data.healthHandler.reviveAction += ResetState;
        }

        private IEnumerator OnPointReset(IGameModeHandler gm)
        {
            ResetState();
            yield break;
        }

        /// <summary>
        /// Readies the strike at once and hides the display; StopAllCoroutines stops only this
        /// component's coroutines, not the impact delay, which runs on the plugin instance.
        /// </summary>
        private void ResetState()
        {
            StopAllCoroutines();
            cooldownRemaining = 0f;
            isReady = true;
            cooldownUI?.Hide();
        }

        private void Update()
        {
            if (player == null || data == null)
                return;

            // A dead or non-playing owner hides the display and keeps the cooldown frozen, since
            // the countdown below is skipped.
            if (data.dead || !data.isPlaying)
            {
                cooldownUI?.Hide();
                return;
            }

            if (!isReady)
            {
                // Example: from 10 seconds, about 600 frames at 60 fps bring it to zero, where it
                // is clamped and the strike becomes ready.
                cooldownRemaining -= Time.deltaTime;
                if (cooldownRemaining <= 0f)
                {
                    cooldownRemaining = 0f;
                    isReady = true;
                }
            }

            if (cooldownUI == null)
                return;

            if (!isReady && cooldownRemaining > 0f)
                cooldownUI.ShowCooldown(cooldownRemaining, COOLDOWN);
            else
                cooldownUI.Hide();
        }

        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            // Only the default block trigger fires the strike; other trigger types leave the
            // cooldown untouched.
            if (trigger != BlockTrigger.BlockTriggerType.Default)
                return;

            if (!isReady || !IsActiveCombatPlayer(player))
                return;

            // Offline every copy acts as owner; online only the copy with the local photon view
            // goes on, so the strike starts once.
            bool isOwner = PhotonNetwork.OfflineMode;
            if (!isOwner && data?.view != null)
                isOwner = data.view.IsMine;
            if (!isOwner)
                return;

            // The cooldown is set before the RPCs, so a second block is refused until it runs out.
            isReady = false;
            cooldownRemaining = COOLDOWN;

            Vector2 target = GetAimPoint();
            // Offline the begin handler is called directly; online NetworkingManager sends it to
            // all clients, which each draw the warning.
            if (PhotonNetwork.OfflineMode)
                RPCA_BeginSunStrike(player.playerID, target.x, target.y);
            else
                NetworkingManager.RPC(
                    typeof(SunStrikeMono),
                    nameof(RPCA_BeginSunStrike),
                    player.playerID,
                    target.x,
                    target.y
                );
            // Only the owner schedules the impact, and passes the player ID rather than the
            // object.
            StartImpactDelay(player.playerID, target);
        }

        /// <summary>
        /// Mouse world position when a camera and mouse are present, otherwise a point
        /// MAX_AIM_DISTANCE along the aim. Example: aimDirection (3,4) normalizes to (0.6,0.8),
        /// giving the player's position plus (16.8,22.4).
        /// </summary>
        private Vector2 GetAimPoint()
        {
            Camera cam = MainCam.instance != null ? MainCam.instance.cam : Camera.main;
            if (cam != null && Input.mousePresent)
            {
                Vector3 mouse = cam.ScreenToWorldPoint(Input.mousePosition);
                mouse.z = 0f;
                return mouse;
            }

            // An aim with squared magnitude of 0.01 or less counts as none, and the object's right
            // direction is used.
            Vector3 direction = data != null && data.aimDirection.sqrMagnitude > 0.01f
                ? data.aimDirection
                : transform.right;
            direction.z = 0f;
            direction.Normalize();
            return transform.position + direction * MAX_AIM_DISTANCE;
        }

        /// <summary>
        /// Runs on the plugin instance, so the impact still resolves if this component is destroyed
        /// during the delay; nothing is scheduled if that instance is missing.
        /// </summary>
        private static void StartImpactDelay(int ownerPlayerID, Vector2 target)
        {
            if (DalbeVel.instance != null)
                DalbeVel.instance.StartCoroutine(ImpactAfterDelay(ownerPlayerID, target));
        }

        private static IEnumerator ImpactAfterDelay(int ownerPlayerID, Vector2 target)
        {
            yield return new WaitForSeconds(STRIKE_DELAY);

            // If the owner is gone after the delay, the strike is dropped and no impact is drawn.
            Player owner = GetPlayerWithID(ownerPlayerID);
            if (owner == null)
                yield break;

            if (PhotonNetwork.OfflineMode)
                RPCA_ResolveSunStrike(ownerPlayerID, target.x, target.y);
            else
                NetworkingManager.RPC(
                    typeof(SunStrikeMono),
                    nameof(RPCA_ResolveSunStrike),
                    ownerPlayerID,
                    target.x,
                    target.y
                );
        }

        [UnboundRPC]
        public static void RPCA_BeginSunStrike(int ownerPlayerID, float x, float y)
        {
            Vector3 target = new Vector3(x, y, 0f);
            SunStrikeWarningEffect.Create(target, RADIUS, STRIKE_DELAY, WarningColor);
        }

        [UnboundRPC]
        public static void RPCA_ResolveSunStrike(int ownerPlayerID, float x, float y)
        {
            Player owner = GetPlayerWithID(ownerPlayerID);
            if (owner == null)
                return;

            Vector3 target = new Vector3(x, y, 0f);
            SunStrikeImpactEffect.Create(target, RADIUS, SunColor);

            // Impact visuals run on every client, but damage is applied only on the owner's
            // client.
            bool isOwner = PhotonNetwork.OfflineMode;
            if (!isOwner && owner.data?.view != null)
                isOwner = owner.data.view.IsMine;
            if (!isOwner)
                return;

            DealDamage(owner, target);
        }

        /// <summary>
        /// Hits every active combat player within RADIUS of the center, the owner included, with
        /// three times the owner's bullet damage. Example: projectile damage 55 and gun.damage 1.5
        /// give 82.5, so 247.5 per target.
        /// </summary>
        private static void DealDamage(Player owner, Vector3 center)
        {
            if (PlayerManager.instance == null)
                return;

            foreach (Player target in PlayerManager.instance.players)
            {
                if (!IsValidTarget(owner, target))
                    continue;

                // Only the target's position is measured, and a player exactly 2 units away is
                // still hit.
                float distance = Vector2.Distance(target.transform.position, center);
                if (distance > RADIUS)
                    continue;

                float bulletDamage = GetOwnerBulletDamage(owner);
                float damage = bulletDamage * DAMAGE_MULTIPLIER;
                Vector2 direction = (Vector2)(target.transform.position - center);
                // A target at the center would give a zero direction; straight down is used so the
                // damage vector keeps its length.
                if (direction.sqrMagnitude < 0.001f)
                    direction = Vector2.down;

                // The vector's length is the damage amount and it points away from the center; no
                // weapon object is passed.
                target.data.healthHandler.CallTakeDamage(
                    direction.normalized * damage,
                    center,
                    null,
                    owner,
                    true
                );
            }
        }

        /// <summary>
        /// Reverses what Initialize set up: the block handler, both point hooks, the revive handler
        /// and the cooldown display.
        /// </summary>
        public void Cleanup()
        {
            if (cleaned)
                return;
            cleaned = true;

            if (block != null && blockAction != null)
                block.BlockAction = (Action<BlockTrigger.BlockTriggerType>)Delegate.Remove(block.BlockAction, blockAction);

            GameModeManager.RemoveHook(GameModeHooks.HookPointStart, OnPointReset);
            GameModeManager.RemoveHook(GameModeHooks.HookPointEnd, OnPointReset);

            if (data?.healthHandler != null)
                data.healthHandler.reviveAction -= ResetState;

            if (cooldownUI != null)
            {
                Destroy(cooldownUI.gameObject);
                cooldownUI = null;
            }
        }

        private void OnDestroy()
        {
            Cleanup();
        }

        private static bool IsValidTarget(Player owner, Player target)
        {
            if (owner == null || !IsActiveCombatPlayer(target))
                return false;
            return true;
        }

        /// <summary>
        /// Uses the first projectile's ProjectileHit damage when positive, else 55, times the gun's
        /// damage multiplier; with no gun it is a flat 55.
        /// </summary>
        private static float GetOwnerBulletDamage(Player owner)
        {
            var gun = owner?.data?.weaponHandler?.gun;
            if (gun == null)
                return BASE_BULLET_DAMAGE;

            float bulletBase = BASE_BULLET_DAMAGE;
            if (gun.projectiles != null && gun.projectiles.Length > 0 && gun.projectiles[0] != null
                && gun.projectiles[0].objectToSpawn != null)
            {
                var projectileHit = gun.projectiles[0].objectToSpawn.GetComponent<ProjectileHit>();
                if (projectileHit != null && projectileHit.damage > 0f)
                    bulletBase = projectileHit.damage;
            }

            return bulletBase * gun.damage;
        }

        /// <summary>
        /// A player counts only if its object is active in the hierarchy, it is playing, alive and
        /// not respawning, and its data and health handler exist.
        /// </summary>
        private static bool IsActiveCombatPlayer(Player target)
        {
            if (target == null || target.data == null)
                return false;
            if (!target.gameObject.activeInHierarchy)
                return false;
            if (!target.data.isPlaying || target.data.dead)
                return false;
            if (target.data.healthHandler == null || target.data.healthHandler.isRespawning)
                return false;
            return true;
        }

        /// <summary>
        /// Linear search by playerID; null when no player matches or there is no manager.
        /// </summary>
        private static Player GetPlayerWithID(int playerID)
        {
            if (PlayerManager.instance == null)
                return null;

            foreach (Player player in PlayerManager.instance.players)
            {
                if (player != null && player.playerID == playerID)
                    return player;
            }

            return null;
        }
    }

    internal static class SunStrikeVisualUtil
    {
        /// <summary>
        /// One material shared by every ring and line, created on first use from the
        /// Sprites/Default shader.
        /// </summary>
        private static Material sharedMaterial;

        public static Material Material
        {
            get
            {
                if (sharedMaterial == null)
                    sharedMaterial = new Material(Shader.Find("Sprites/Default"));
                return sharedMaterial;
            }
        }

        /// <summary>
        /// Point above the target at the top of the camera view plus extraHeight, but at least 12
        /// units above the target; with no camera it is 18 plus extraHeight above the target.
        /// </summary>
        public static Vector3 GetSkyPoint(Vector3 target, float extraHeight = 8f)
        {
            Camera cam = MainCam.instance != null ? MainCam.instance.cam : Camera.main;
            if (cam == null)
                return target + Vector3.up * (18f + extraHeight);

            // Viewport (0.5, 1) is the top middle of the screen; the camera's distance to z = 0 is
            // used as the depth.
            Vector3 top = cam.ViewportToWorldPoint(new Vector3(0.5f, 1f, Mathf.Abs(cam.transform.position.z)));
            return new Vector3(target.x, Mathf.Max(top.y + extraHeight, target.y + 12f), target.z);
        }

        /// <summary>
        /// Places the line's existing points evenly around a circle in local space, starting at the
        /// given angle. With notchEvery, every Nth point is pulled in to 88% of the radius;
        /// example: 96 points and 12 give 8 notches, at points 0, 12, up to 84.
        /// </summary>
        public static void DrawRing(LineRenderer line, float radius, float rotation = 0f, float notchEvery = 0f)
        {
            if (line == null)
                return;

            int count = line.positionCount;
            for (int i = 0; i < count; i++)
            {
                float angle = (float)i / count * Mathf.PI * 2f + rotation;
                float scale = notchEvery > 0f && i % Mathf.RoundToInt(notchEvery) == 0 ? 0.88f : 1f;
                line.SetPosition(i, new Vector3(Mathf.Cos(angle) * radius * scale, Mathf.Sin(angle) * radius * scale, 0f));
            }
        }

        /// <summary>
        /// Local-space ring, looped so the last point joins the first; the point count is set here
        /// and DrawRing fills the positions.
        /// </summary>
        public static LineRenderer CreateRing(Transform parent, string name, int points, float width, int sortingOrder)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            LineRenderer line = go.AddComponent<LineRenderer>();
            line.material = Material;
            line.useWorldSpace = false;
            line.loop = true;
            line.positionCount = points;
            line.startWidth = width;
            line.endWidth = width;
            line.sortingLayerName = "MostFront";
            line.sortingOrder = sortingOrder;
            return line;
        }

        /// <summary>
        /// Unlike CreateRing, positions are world coordinates and the line is not looped, for
        /// segments placed each frame.
        /// </summary>
        public static LineRenderer CreateWorldLine(Transform parent, string name, int points, float width, int sortingOrder)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            LineRenderer line = go.AddComponent<LineRenderer>();
            line.material = Material;
            line.useWorldSpace = true;
            line.positionCount = points;
            line.startWidth = width;
            line.endWidth = width;
            line.sortingLayerName = "MostFront";
            line.sortingOrder = sortingOrder;
            return line;
        }
    }

    public class SunStrikeWarningEffect : MonoBehaviour
    {
        /// <summary>
        /// Fields are set right after AddComponent; Start runs later, so it already sees the
        /// radius, duration and color.
        /// </summary>
        public static void Create(Vector3 position, float radius, float duration, Color color)
        {
            GameObject go = new GameObject("SunStrike_Warning");
            go.transform.position = position;
            SunStrikeWarningEffect effect = go.AddComponent<SunStrikeWarningEffect>();
            effect.radius = radius;
            effect.duration = duration;
            effect.color = color;
        }

        private LineRenderer boundaryRing;
        private LineRenderer convergingRing;
        private LineRenderer pulseRing;
        private LineRenderer[] reticleLines;
        private float radius;
        private float duration;
        private float elapsed;
        private Color color;

        private void Start()
        {
            // Sorting orders 44 to 47 stack the pulse ring below the boundary ring, reticle and
            // converging ring.
            boundaryRing = SunStrikeVisualUtil.CreateRing(transform, "SunStrike_BoundaryRing", 96, 0.065f, 45);
            convergingRing = SunStrikeVisualUtil.CreateRing(transform, "SunStrike_ConvergingRing", 72, 0.13f, 47);
            pulseRing = SunStrikeVisualUtil.CreateRing(transform, "SunStrike_PulseRing", 96, 0.04f, 44);

            reticleLines = new LineRenderer[4];
            for (int i = 0; i < reticleLines.Length; i++)
                reticleLines[i] = SunStrikeVisualUtil.CreateWorldLine(transform, $"SunStrike_Reticle_{i}", 2, 0.055f, 46);

            SunStrikeVisualUtil.DrawRing(boundaryRing, radius);
            SunStrikeVisualUtil.DrawRing(convergingRing, radius);
            SunStrikeVisualUtil.DrawRing(pulseRing, radius);
        }

        private void Update()
        {
            elapsed += Time.deltaTime;
            // t runs from 0 to 1 over duration and drives every fade and shrink below.
            float t = Mathf.Clamp01(elapsed / duration);
            // Small 3.5% wobble on the converging ring's radius.
            float breathe = 1f + Mathf.Sin(Time.time * 22f) * 0.035f;
            // Example: radius 2 at t 0.5 gives Lerp(2.1, 0.24, 0.5) = 1.17 before the wobble.
            float convergeRadius = Mathf.Lerp(radius * 1.05f, radius * 0.12f, t) * breathe;
            float pulseRadius = Mathf.Lerp(radius, radius * 0.78f, t);

            // The boundary ring keeps the full radius with 8 notches on 96 points; the converging
            // ring spins backward with 9 notches on 72, the pulse ring forward.
            SunStrikeVisualUtil.DrawRing(boundaryRing, radius, 0f, 12f);
            SunStrikeVisualUtil.DrawRing(convergingRing, convergeRadius, -Time.time * 1.8f, 8f);
            SunStrikeVisualUtil.DrawRing(pulseRing, pulseRadius, Time.time * 0.75f);

            Color warm = new Color(1f, 0.55f, 0.05f, Mathf.Lerp(0.42f, 0.95f, t));
            boundaryRing.startColor = boundaryRing.endColor = warm;

            Color bright = new Color(1f, 0.9f, 0.22f, Mathf.Lerp(0.35f, 1f, t));
            convergingRing.startColor = bright;
            convergingRing.endColor = new Color(color.r, color.g, color.b, bright.a);
            convergingRing.startWidth = convergingRing.endWidth = Mathf.Lerp(0.08f, 0.18f, t);

            // The pulse ring fades out while the others brighten.
            Color ghost = new Color(1f, 0.35f, 0.03f, (1f - t) * 0.45f);
            pulseRing.startColor = pulseRing.endColor = ghost;

            UpdateReticle(t);

            // Removes the whole warning object, rings included, once duration has passed.
            if (elapsed >= duration)
                Destroy(gameObject);
        }

        /// <summary>
        /// Draws four short ticks 90 degrees apart that slowly rotate and slide inward. Example:
        /// radius 2 at t 0 runs each tick from 1.52 to 1.96; at t 1, from 0.72 to 1.0.
        /// </summary>
        private void UpdateReticle(float t)
        {
            if (reticleLines == null)
                return;

            float innerRadius = Mathf.Lerp(radius * 0.22f, radius * 0.14f, t);
            float outerRadius = Mathf.Lerp(radius * 0.76f, radius * 0.36f, t);
            Color reticle = new Color(1f, 0.82f, 0.16f, Mathf.Lerp(0.35f, 0.95f, t));

            for (int i = 0; i < reticleLines.Length; i++)
            {
                LineRenderer line = reticleLines[i];
                if (line == null)
                    continue;

                float angle = i * Mathf.PI * 0.5f + Time.time * 0.08f;
                Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
                // Reticle lines use world space, so the object's position is added.
                Vector3 start = transform.position + direction * outerRadius;
                Vector3 end = transform.position + direction * (outerRadius + innerRadius);

                line.SetPosition(0, start);
                line.SetPosition(1, end);
                line.startColor = reticle;
                line.endColor = new Color(color.r, color.g, color.b, reticle.a * 0.65f);
                line.startWidth = line.endWidth = Mathf.Lerp(0.04f, 0.075f, t);
            }
        }
    }
}
