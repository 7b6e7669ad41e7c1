/*
 * Wraps a player to the opposite map edge when they cross a border, in place of the game's
 * out-of-bounds handling. Map bounds live in a static cache that is refreshed at most every 0.2 s,
 * from MapsExtended's getters found by reflection, else from the custom map size, else from fixed
 * defaults. On the owning client, Update checks for a border crossing, a held block, a wall at the
 * exit and the cooldown, and re-enables the player's OutOfBoundsHandler whenever the wrap is
 * declined. TryWrap moves the player locally and sends RPCA_WrapPlayer. RPCA_WrapPlayer places the
 * player, pushes them out of walls, spawns a ghost at the source and charges health once.
 */
using HarmonyLib;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;

namespace DalbeVel.Effects;

public class SidePortalEffect : MonoBehaviour
{
    // ── Constants ──────────────────────────────────────────────────────────

    private const float MIN_UPWARD_VEL       = 12f;
    /// <summary>
    /// Radius and upward offset of the circle probed around an exit point; any collider in the wall
    /// mask there cancels the wrap.
    /// </summary>
    private const float WALL_CHECK_RADIUS    = 0.6f;
    private const float WALL_CHECK_Y_OFFSET  = 0.2f;
    /// <summary>
    /// Fraction of max health charged per wrap, so a 100-HP player loses 10.
    /// </summary>
    private const float HP_COST_PERCENT      = 0.1f;
    /// <summary>
    /// Seconds after a wrap during which new wraps are refused and the vanilla handler takes over
    /// instead.
    /// </summary>
    private const float WRAP_SPAM_GUARD      = 0.05f;

    // ── Fields ─────────────────────────────────────────────────────────────

    public Player ownerPlayer;

    private CharacterData          data;
    /// <summary>
    /// Counts down by frame time in Update and is zeroed by ResetState at point start, point end
    /// and revive.
    /// </summary>
    private float                  wrapCooldown = 0f;
    /// <summary>
    /// The owner's OutOfBoundsHandler, found lazily. It is disabled only while a wrap is being
    /// performed, and re-enabled on every declining path and in OnDestroy.
    /// </summary>
    private OutOfBoundsHandler     oobHandler;
    private Block                  block;
    private PlayerCollision        playerCollision;  // for wall mask
    private int                    playerLayerMask;  // 1 << ownerPlayer.gameObject.layer
    /// <summary>
    /// Set by the PointStart and PointEnd hooks; only gates Update when not in offline mode.
    /// </summary>
    private bool                   _pointActive = false;
    /// <summary>
    /// Rate-limits the NO PORTAL log to once per second; the initial -99 lets the first message
    /// through.
    /// </summary>
    private float                  _lastBlockedLog = -99f;

    // ── Map bounds cache ───────────────────────────────────────────────────

    private const  float                       UNIT_RATIO       = 0.037037037f;
    /// <summary>
    /// Cache lifetime in game seconds. The cache is static, so all instances share one refresh.
    /// </summary>
    private const  float                       BOUNDS_CACHE_TTL = 0.2f;

    /// <summary>
    /// Defaults describe a centered 71.12 × 40 area and are used until the first successful
    /// refresh.
    /// </summary>
    private static float xMin = -35.56f, xMax = 35.56f, yMin = -20f, yMax = 20f;
    /// <summary>
    /// -999 makes the first GetBounds call refresh immediately; OnPointStart resets it the same
    /// way.
    /// </summary>
    private static float boundsLastRefresh = -999f;
    /// <summary>
    /// Bounds are logged only when xMin changes, and float.MinValue guarantees the first refresh
    /// logs.
    /// </summary>
    private static float loggedXMin        = float.MinValue;

    // MapsExt runtime method handles — probed lazily on first RefreshBoundsCache
    private static bool          mapsExtProbed   = false;
    /// <summary>
    /// Reflection handles into MapsExtended; each stays null when the assembly, type or member is
    /// absent.
    /// </summary>
    private static MethodInfo    s_getCustomMap  = null;
    private static PropertyInfo  s_settingsProp  = null;
    private static PropertyInfo  s_mapSizeProp   = null;
    private static MethodInfo    s_getMinX       = null;
    private static MethodInfo    s_getMaxX       = null;
    private static MethodInfo    s_getMinY       = null;
    private static MethodInfo    s_getMaxY       = null;

    /// <summary>
    /// Runs at most once per process: the flag is set before any lookup, so a failure is not
    /// retried. Exceptions are swallowed, leaving whatever handles were found.
    /// </summary>
    private static void ProbeMapExtensions()
    {
        if (mapsExtProbed) return;
        mapsExtProbed = true;
        try
        {
            var asm = AppDomain.CurrentDomain.GetAssemblies()
                        .FirstOrDefault(a => a.GetName().Name == "MapsExtended");
            if (asm == null) return;
            var mgrType      = asm.GetType("MapsExt.MapManagerExtensions");
            s_getCustomMap   = mgrType?.GetMethod("GetCurrentCustomMap",
                                   BindingFlags.Public | BindingFlags.Static);
            var customMapType   = asm.GetType("MapsExt.CustomMap");
            var customSetType   = asm.GetType("MapsExt.CustomMapSettings");
            s_settingsProp   = customMapType?.GetProperty("Settings", BindingFlags.Public | BindingFlags.Instance);
            s_mapSizeProp    = customSetType?.GetProperty("MapSize",  BindingFlags.Public | BindingFlags.Instance);
            // The patch class is matched by simple type name, and the first match supplies the
            // four private static getters.
            foreach (var t in asm.GetTypes())
            {
                if (t.Name != "OutOfBoundsHandler_Patch") continue;
                s_getMinX = t.GetMethod("GetMinX", BindingFlags.NonPublic | BindingFlags.Static);
                s_getMaxX = t.GetMethod("GetMaxX", BindingFlags.NonPublic | BindingFlags.Static);
                s_getMinY = t.GetMethod("GetMinY", BindingFlags.NonPublic | BindingFlags.Static);
                s_getMaxY = t.GetMethod("GetMaxY", BindingFlags.NonPublic | BindingFlags.Static);
                break;
            }
        }
        catch {}
    }

    /// <summary>
    /// Uses the four MapsExtended getters only when all were found and every call and float cast
    /// succeeds. Any exception falls through to the map-size fallback, which always yields bounds
    /// centered on the origin.
    /// </summary>
    private static void RefreshBoundsCache()
    {
        ProbeMapExtensions();
        if (s_getMinX != null && s_getMaxX != null && s_getMinY != null && s_getMaxY != null)
        {
            try
            {
                xMin = (float)s_getMinX.Invoke(null, null);
                xMax = (float)s_getMaxX.Invoke(null, null);
                yMin = (float)s_getMinY.Invoke(null, null);
                yMax = (float)s_getMaxY.Invoke(null, null);
                boundsLastRefresh = Time.time;
                if (xMin != loggedXMin)
                {
                    loggedXMin = xMin;
                    DalbeVel.Log($"[SidePortal] BOUNDS (MapsExt): X[{xMin:F2}, {xMax:F2}]  Y[{yMin:F2}, {yMax:F2}]");
                }
                return;
            }
            catch {}
        }
        // Fallback: half-extents from the custom map size if available, else defaults (35.56 × 20.0, centered)
        float halfW = 35.56f, halfH = 20f;
        try
        {
            if (s_getCustomMap != null)
            {
                // GetCurrentCustomMap is invoked as a static method taking MapManager.instance as
                // its argument.
                var map     = s_getCustomMap.Invoke(null, new object[] { MapManager.instance });
                if (map != null && s_settingsProp != null && s_mapSizeProp != null)
                {
                    var settings = s_settingsProp.GetValue(map);
                    if (settings != null)
                    {
                        var sizeVal = s_mapSizeProp.GetValue(settings);
                        if (sizeVal is Vector2 ms)
                        {
                            // UNIT_RATIO scales MapSize to world units. A MapSize of (1920, 1080)
                            // gives halfW = 1920 × 0.037037037 / 2 ≈ 35.56 and halfH = 20,
                            // matching the defaults.
                            halfW = ms.x * UNIT_RATIO / 2f;
                            halfH = ms.y * UNIT_RATIO / 2f;
                        }
                    }
                }
            }
        }
        catch {}
        // Reached when the getters are missing or threw. Without a readable custom map size the
        // defaults are reused.
        xMin = -halfW; xMax = halfW;
        yMin = -halfH; yMax = halfH;
        boundsLastRefresh = Time.time;
        if (xMin != loggedXMin)
        {
            loggedXMin = xMin;
            DalbeVel.Log($"[SidePortal] BOUNDS (fallback): X[{xMin:F2}, {xMax:F2}]  Y[{yMin:F2}, {yMax:F2}]");
        }
    }

    /// <summary>
    /// Refreshes the shared cache if it is older than BOUNDS_CACHE_TTL, then copies the four values
    /// out.
    /// </summary>
    private static void GetBounds(out float xMin_, out float xMax_, out float yMin_, out float yMax_)
    {
        if (Time.time - boundsLastRefresh > BOUNDS_CACHE_TTL) RefreshBoundsCache();
        xMin_ = SidePortalEffect.xMin;
        xMax_ = SidePortalEffect.xMax;
        yMin_ = SidePortalEffect.yMin;
        yMax_ = SidePortalEffect.yMax;
    }

    private static Material s_ghostMat;
    /// <summary>
    /// One material shared by all ghosts, created on first use.
    /// </summary>
    private static Material GetGhostMat()
    {
        if (s_ghostMat == null)
            s_ghostMat = new Material(Shader.Find("Sprites/Default"));
        return s_ghostMat;
    }

    // ── Lifecycle ──────────────────────────────────────────────────────────

    private void Start()
    {
        // Falls back to a Player on the same GameObject. Every later lookup is null-conditional,
        // so a missing owner leaves data null and Update does nothing.
        if (ownerPlayer == null) ownerPlayer = GetComponent<Player>();
        data            = ownerPlayer?.data;
        block           = ownerPlayer?.GetComponent<Block>();
        playerCollision = ownerPlayer?.GetComponent<PlayerCollision>();
        // Own-layer bit, removed from wall masks so the player's collider never counts as a
        // blocking wall.
        playerLayerMask = (ownerPlayer != null) ? (1 << ownerPlayer.gameObject.layer) : 0;
        // Hooks and the revive handler registered here are removed in OnDestroy with the same
        // delegates.
        GameModeManager.AddHook("PointStart", OnPointStart);
        GameModeManager.AddHook("PointEnd",   OnPointEnd);
        if (data?.healthHandler != null)
            data.healthHandler.reviveAction += OnRevive;
    }

    private void OnDestroy()
    {
        // Hands border handling back to the vanilla handler when this component goes away.
        if (oobHandler != null) oobHandler.enabled = true;
        GameModeManager.RemoveHook("PointStart", OnPointStart);
        GameModeManager.RemoveHook("PointEnd",   OnPointEnd);
        if (data?.healthHandler != null)
            data.healthHandler.reviveAction -= OnRevive;
    }

    private void FindAndDisableOobHandler()
    {
        // If no handler matches, oobHandler stays null and the search repeats on the next eligible
        // Update.
        if (oobHandler != null || ownerPlayer == null) return;
        foreach (var h in FindObjectsOfType<OutOfBoundsHandler>())
        {
            // Reads the handler's non-public data field through Harmony's Traverse and matches it
            // to the owner by playerID.
            var playerID = (Traverse.Create(h).Field("data").GetValue() as CharacterData)?.player?.playerID;
            if (playerID == ownerPlayer.playerID)
            {
                oobHandler          = h;
                oobHandler.enabled  = false;
                break;
            }
        }
    }

    // ── Lifecycle helpers ──────────────────────────────────────────────────

    private System.Collections.IEnumerator OnPointStart(IGameModeHandler gm)
    {
        // Forces the next GetBounds to re-read bounds, so a new map's size is picked up.
        boundsLastRefresh = -999f; // invalidate bounds cache at round start
        _pointActive      = true;
        ResetState();
        yield break;
    }
    private System.Collections.IEnumerator OnPointEnd(IGameModeHandler gm)
    {
        _pointActive = false;
        ResetState();
        yield break;
    }
    private void OnRevive()
    {
        ResetState();
    }

    private void ResetState()
    {
        wrapCooldown = 0f;
    }

    // ── Update ─────────────────────────────────────────────────────────────

    private void Update()
    {
        // Dead, not-yet-playing or uninitialised players are skipped without touching the vanilla
        // handler.
        if (ownerPlayer == null || data == null || data.dead) return;
        if (!data.isPlaying) return;

        // In online mode, only the owning client runs this effect.
        if (!data.view.IsMine && !PhotonNetwork.OfflineMode)
        {
            if (oobHandler != null && !oobHandler.enabled) oobHandler.enabled = true;
            return;
        }

        // Online, the portal is only active while a point is running.
        if (!_pointActive && !PhotonNetwork.OfflineMode)
        {
            if (oobHandler != null && !oobHandler.enabled) oobHandler.enabled = true;
            return;
        }

        // Searching here means the handler is found on the first frame the portal is actually
        // eligible.
        if (oobHandler == null) FindAndDisableOobHandler();

        // Floors at zero, so a 0.05 s guard clears within a few frames.
        wrapCooldown = Mathf.Max(0f, wrapCooldown - Time.deltaTime);

        Vector3 pos   = ownerPlayer.transform.position;
        GetBounds(out float xMin_, out float xMax_, out float yMin_, out float yMax_);

        float         newXPos = pos.x, newYPos = pos.y;
        bool          isXAxis = false, fromTop = false, fromBottom = false;
        bool          hitBorder = false;

        // Checks run in order x-right, x-left, top, bottom, so one axis wraps per frame. With
        // X[-35.56, 35.56] and x = 36, newXPos = 36 - 71.12 = -35.12.
        if (pos.x > xMax_) { newXPos = pos.x - (xMax_ - xMin_); isXAxis = true;  hitBorder = true; }
        else if (pos.x < xMin_) { newXPos = pos.x + (xMax_ - xMin_); isXAxis = true;  hitBorder = true; }
        else if (pos.y > yMax_) { newYPos = pos.y - (yMax_ - yMin_);  fromTop = true;    hitBorder = true; }
        else if (pos.y < yMin_) { newYPos = pos.y + (yMax_ - yMin_);  fromBottom = true; hitBorder = true; }

        // Restore default OOB wrap when not at a border
        if (!hitBorder)
        {
            if (oobHandler != null && !oobHandler.enabled) oobHandler.enabled = true;
            return;
        }

        // Block held → defer to vanilla OOB handling
        bool isBlocking = block != null && block.IsBlocking();
        if (isBlocking)
        {
            if (oobHandler != null && !oobHandler.enabled) oobHandler.enabled = true;
            return;
        }

        // Safety pre-check: compute the exit position, then wall-check it.
        // The portal is suppressed when the exit overlaps a wall or the cooldown is running.
        float destX = Mathf.Clamp(newXPos, xMin_ + 0.2f, xMax_ - 0.2f);
        // Horizontal wraps keep y but clamp it 2 units inside the bounds. Vertical wraps place the
        // player 2 units inside the opposite edge whatever the overshoot; a top exit with Y[-20,
        // 20] gives destY = -18.
        float destY = isXAxis
            ? Mathf.Clamp(newYPos, yMin_ + 2f, yMax_ - 2f)
            : (fromTop ? yMin_ + 2f : yMax_ - 2f);

        // Wall mask excludes the player's own layer.
        int wallMask = (playerCollision != null
                        ? (int)playerCollision.mask
                        : LayerMask.GetMask("Default")) & ~playerLayerMask;
        // Probe centred 0.2 above the exit with radius 0.6; any hit suppresses the wrap for this
        // frame.
        Collider2D destCheck = Physics2D.OverlapCircle(
            new Vector2(destX, destY + WALL_CHECK_Y_OFFSET), WALL_CHECK_RADIUS, wallMask);
        // Either a wall or the cooldown falls back to vanilla handling this frame, and the check
        // reruns next frame.
        if (destCheck != null || wrapCooldown > 0f)
        {
            if (Time.time - _lastBlockedLog >= 1f)
            {
                _lastBlockedLog = Time.time;
                string reason = destCheck != null
                    ? $"wall '{destCheck.name}' (layer {destCheck.gameObject.layer}) at check ({destX:F2}, {destY + WALL_CHECK_Y_OFFSET:F2})"
                    : $"cooldown {wrapCooldown:F3}s";
                DalbeVel.Log($"[SidePortal] NO PORTAL: pos=({pos.x:F2},{pos.y:F2})  dest=({destX:F2},{destY:F2})  reason={reason}");
            }
            if (oobHandler != null && !oobHandler.enabled) oobHandler.enabled = true;
            return;
        }

        // Used only in the log; the logged destination is the pre-clamp newXPos and newYPos.
        string axis = isXAxis
            ? (pos.x > xMax_ ? "right→left" : "left→right")
            : (fromTop ? "top→bottom" : "bottom→top");
        DalbeVel.Log($"[SidePortal] PORTAL: {axis}  from ({pos.x:F2},{pos.y:F2}) → dest ({newXPos:F2},{newYPos:F2})  bounds X[{xMin_:F2},{xMax_:F2}] Y[{yMin_:F2},{yMax_:F2}]");
        // Disabled before moving so the vanilla handler does not also act on the out-of-bounds
        // position.
        if (oobHandler != null) oobHandler.enabled = false;
        TryWrap(new Vector3(newXPos, newYPos, pos.z), isXAxis, fromTop, fromBottom);
    }

    /// <summary>
    /// Recomputes the clamped exit with bounds re-read from the cache and repeats the wall probe.
    /// It then sets the cooldown, moves the owner locally and sends the same placement to other
    /// clients.
    /// </summary>
    private void TryWrap(Vector3 destPos, bool isXAxis, bool fromTop, bool fromBottom)
    {
        GetBounds(out float xMin_, out float xMax_, out float yMin_, out float yMax_);
        destPos.x = Mathf.Clamp(destPos.x, xMin_ + 0.2f, xMax_ - 0.2f);

        if (!isXAxis)
            destPos.y = fromTop ? yMin_ + 2f : yMax_ - 2f;
        else
            destPos.y = Mathf.Clamp(destPos.y, yMin_ + 2f, yMax_ - 2f);

        // Safety re-check — abort if something collidable is at the destination
        int wallMask = (playerCollision != null
                        ? (int)playerCollision.mask
                        : LayerMask.GetMask("Default")) & ~playerLayerMask;
        Collider2D destCheck = Physics2D.OverlapCircle(
            new Vector2(destPos.x, destPos.y + WALL_CHECK_Y_OFFSET), WALL_CHECK_RADIUS, wallMask);
        if (destCheck != null)
        {
            DalbeVel.Log($"[SidePortal] SAFETY ABORT: dest ({destPos.x:F2},{destPos.y + WALL_CHECK_Y_OFFSET:F2}) hit '{destCheck.name}' (layer {destCheck.gameObject.layer})");
            if (oobHandler != null) oobHandler.enabled = true;
            return;
        }

        // Set only after the safety check passes, so an aborted wrap leaves no cooldown.
        wrapCooldown = WRAP_SPAM_GUARD;

        // Source position passed along so every client can spawn the ghost where the player left.
        Vector3 oldPos = ownerPlayer.transform.position;

        // Snap position + optional velocity correction before RPC
        playerCollision?.IgnoreWallForFrames(2);
        var rb = ownerPlayer.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            Vector2 vel = rb.velocity;
            // A top exit lands near the bottom with at least 12 upward speed, so vel.y = -5
            // becomes 12. A bottom exit lands near the top with vertical speed zeroed.
            if (fromTop    && vel.y < MIN_UPWARD_VEL) vel.y = MIN_UPWARD_VEL;
            if (fromBottom)                            vel.y = 0f;
            rb.velocity  = vel;
            rb.position  = new Vector2(destPos.x, destPos.y);
        }
        ownerPlayer.transform.position = destPos;
        DalbeVel.Log($"[SidePortal] RPC SENT: player {ownerPlayer.playerID}  dest ({destPos.x:F2},{destPos.y:F2})  from ({oldPos.x:F2},{oldPos.y:F2})");

        // Offline, the RPC method runs directly; online it goes through Unbound's
        // NetworkingManager with identical arguments.
        if (PhotonNetwork.OfflineMode)
            RPCA_WrapPlayer(ownerPlayer.playerID, destPos.x, destPos.y, destPos.z, fromTop, fromBottom, oldPos.x, oldPos.y);
        else
            NetworkingManager.RPC(typeof(SidePortalEffect), nameof(RPCA_WrapPlayer),
                ownerPlayer.playerID, destPos.x, destPos.y, destPos.z, fromTop, fromBottom, oldPos.x, oldPos.y);
    }

    // ── Static RPC + helpers ───────────────────────────────────────────────

    [UnboundRPC]
    public static void RPCA_WrapPlayer(int playerID, float x, float y, float z,
        bool fromTop, bool fromBottom, float oldX, float oldY)
    {
        // Unknown player IDs and dead players are ignored.
        var targetPlayer = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == playerID);
        if (targetPlayer == null || targetPlayer.data.dead) return;

        // Snap position + velocity correction on all receiving clients
        targetPlayer.GetComponent<PlayerCollision>()?.IgnoreWallForFrames(2);
        var rb = targetPlayer.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            Vector2 vel = rb.velocity;
            if (fromTop    && vel.y < MIN_UPWARD_VEL) vel.y = MIN_UPWARD_VEL;
            if (fromBottom)                            vel.y = 0f;
            rb.velocity  = vel;
            rb.position  = new Vector2(x, y);
        }

        targetPlayer.transform.position = new Vector3(x, y, z);
        DalbeVel.Log($"[SidePortal] RPC RECV: player {playerID} placed at ({x:F2},{y:F2})");

        // If the player ended up overlapping a wall, move them to a safe exit
        var pc = targetPlayer.GetComponent<PlayerCollision>();
        int wallMask = ((pc != null ? (int)pc.mask : LayerMask.GetMask("Default")))
                       & ~(1 << targetPlayer.gameObject.layer);
        var circleCol = targetPlayer.GetComponent<CircleCollider2D>();
        // Collider radius in world units, scaled by the x scale only; 0.5 is used when there is no
        // CircleCollider2D.
        float radius  = circleCol != null ? circleCol.radius * targetPlayer.transform.localScale.x : 0.5f;
        // The extra 0.1 treats a near-touch as penetration as well.
        if (Physics2D.OverlapCircle(new Vector2(x, y), radius + 0.1f, wallMask) != null)
        {
            // Both the transform and the Rigidbody2D position are moved to the exit, which keeps
            // them in agreement.
            Vector2 exit = FindSafeExit(new Vector2(x, y), radius, wallMask);
            DalbeVel.Log($"[SidePortal] WALL PENETRATION: inside wall at ({x:F2},{y:F2}) → safe exit ({exit.x:F2},{exit.y:F2})");
            targetPlayer.transform.position = new Vector3(exit.x, exit.y, z);
            if (rb != null) rb.position = exit;
        }
        else
        {
            DalbeVel.Log($"[SidePortal] TELEPORT OK: player {playerID} at ({x:F2},{y:F2}) — no wall overlap");
        }

        // Spawn ghost effect at the source position
        SpawnPortalGhost(targetPlayer, new Vector3(oldX, oldY, z));

        // HP cost at teleport-time (only once, on the authoritative client)
        if (targetPlayer.data.view.IsMine || PhotonNetwork.OfflineMode)
        {
            // With maxHealth 150 the cost is 15, dealt as an upward damage vector of that length.
            float dmg = targetPlayer.data.maxHealth * HP_COST_PERCENT;
            DalbeVel.Log($"[SidePortal] HP COST: -{dmg:F1}  (before: {targetPlayer.data.health:F1} / {targetPlayer.data.maxHealth:F1})");
            // Runs only on the owner's client, or locally offline, so the damage is applied once
            // rather than once per receiver.
            targetPlayer.data.healthHandler.CallTakeDamage(
                Vector2.up * dmg,
                targetPlayer.transform.position,
                null, null, true);
        }
    }

    /// <summary>Raycast 8 directions from insidePos; return nearest wall-surface +(radius+0.2) that
    /// is within map bounds and not overlapping another wall.</summary>
    private static Vector2 FindSafeExit(Vector2 insidePos, float radius, int wallMask)
    {
        GetBounds(out float xMin_, out float xMax_, out float yMin_, out float yMax_);
        const float RAY_DIST = 15f;
        var dirs = new Vector2[]
        {
            Vector2.right, Vector2.left, Vector2.up, Vector2.down,
            new Vector2( 1f, 1f).normalized, new Vector2(-1f, 1f).normalized,
            new Vector2( 1f,-1f).normalized, new Vector2(-1f,-1f).normalized,
        };
        float    best     = float.MaxValue;
        Vector2  bestPos  = insidePos;
        foreach (var dir in dirs)
        {
            // Each ray starts 15 units out and points back toward insidePos, so the hit is the
            // wall surface seen from outside.
            var hit = Physics2D.Raycast(insidePos + dir * RAY_DIST, -dir, RAY_DIST, wallMask);
            if (hit.collider == null) continue;
            // Example: dir = right, surface hit at x = 3 from insidePos x = 0 with radius 0.5
            // gives a candidate at x = 3.7. If no direction qualifies, insidePos is returned
            // unchanged.
            Vector2 candidate = hit.point + dir * (radius + 0.2f);
            if (candidate.x < xMin_ || candidate.x > xMax_ || candidate.y < yMin_ || candidate.y > yMax_) continue;
            if (Physics2D.OverlapCircle(candidate, radius * 0.9f, wallMask) != null) continue;
            float d = Vector2.Distance(insidePos, candidate);
            if (d < best) { best = d; bestPos = candidate; }
        }
        return bestPos;
    }

    /// <summary>
    /// Builds a fresh GameObject per wrap and hands its GhostEffectRunner the source position,
    /// player scale, first child SpriteRenderer, shared material and team colour.
    /// </summary>
    private static void SpawnPortalGhost(Player player, Vector3 atPosition)
    {
        var go  = new GameObject("PortalGhost");
        var run = go.AddComponent<GhostEffectRunner>();
        var col = player.GetTeamColors().color;
        var sr  = player.GetComponentInChildren<SpriteRenderer>();
        run.Run(atPosition, player.transform.localScale, sr, GetGhostMat(), col);
    }
}

/// <summary>
/// Per-object stack counter starting at 1; AddStack and RemoveStack each change it by exactly one.
/// </summary>
public class SoulPiercerMono : MonoBehaviour
{
    public int stackCount = 1;
    public void AddStack()    => stackCount++;
    public void RemoveStack() => stackCount--;
}
