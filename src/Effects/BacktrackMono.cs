using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using Photon.Pun;
using CooldownUILib;
using DalbeVel;

namespace DalbeVel.Effects
{
    /// <summary>
    /// Backtrack Mono - teleport to position 3 seconds ago when blocking
    /// </summary>
    public class BacktrackMono : MonoBehaviour
    {
        // Backtrack time (seconds)
        private const float BACKTRACK_TIME = 3f;
        // Base cooldown
        private const float BASE_COOLDOWN = 10f;
        // Cooldown reduction per stack
        private const float COOLDOWN_REDUCTION_PER_STACK = 1f;

        // Stacks
        public int stackCount = 1;

        // Cooldown state
        private float cooldownRemaining = 0f;
        private bool isReady = true;

        // === Position recording system ===

        private struct Snapshot
        {
            public Vector3 position;
            public float time;
        }

        // Record interval
        private const float RECORD_INTERVAL = 0.05f;
        // Max history duration (a bit longer than BACKTRACK_TIME)
        private const float HISTORY_DURATION = 4f;

        private float lastRecordTime = 0f;
        /// <summary>
        /// Oldest sample first. HISTORY_DURATION (4 s) exceeds BACKTRACK_TIME (3 s), so a sample
        /// from 3 s ago survives pruning.
        /// </summary>
        private LinkedList<Snapshot> history = new LinkedList<Snapshot>();

        // Components
        private Player player;
        private Block block;
        private CharacterData data;

        // Block callback
        private Action<BlockTrigger.BlockTriggerType> blockAction;

        // Cooldown UI
        private CooldownUILib.CooldownUI cooldownUI;

        // Backtrack preview effect
        private GameObject backtrackPreview;
        private SpriteRenderer previewSprite;
        private static Material ghostMaterial;

        public bool IsHolding => false;

        /// <summary>
        /// Initialization
        /// </summary>
        private void Start()
        {
            player = GetComponent<Player>();
            block = GetComponent<Block>();
            data = GetComponent<CharacterData>();

            // Initialize ghost material
            if (ghostMaterial == null)
            {
                // Shared by all instances and created once, when the first instance starts.
                ghostMaterial = new Material(Shader.Find("Sprites/Default"));
            }

            // Subscribe to block event
            blockAction = OnBlock;
            // Subscribed through a stored delegate so OnDestroy can remove the same instance.
            block.BlockAction += blockAction;

            // Create UI
            if (data.view.IsMine)
            {
                // The UI and preview exist only on the owning client. Elsewhere cooldownUI and
                // backtrackPreview stay null and the null checks skip them.
                cooldownUI = CooldownUI.Create(this.transform, 1f);
                cooldownUI.SetIcon("<", new Color(0.43f, 0.66f, 1f));
                
                // Create backtrack preview
                CreateBacktrackPreview();
            }

            // Hooks
            GameModeManager.AddHook("PointStart", OnPointStart);

            // Handle revive event: clear history
            if (data.healthHandler != null)
            {
                // Paired with the removal in OnDestroy.
                data.healthHandler.reviveAction += OnRevive;
            }
        }

        private void OnRevive()
        {
            // A revive empties history, so no backtrack can reach a spot from before the death.
            ResetState();
        }

        /// <summary>
        /// Point start - reset history
        /// </summary>
        private IEnumerator OnPointStart(IGameModeHandler gm)
        {
            ResetState();
            yield break;
        }

        /// <summary>
        /// Update
        /// </summary>
        private void Update()
        {
            if (player == null || data == null)
            {
                HideAllUI();
                return;
            }

            // Pause when dead
            if (data.dead)
            {
                // No samples are recorded while dead, so history has a gap over that time.
                HideAllUI();
                return;
            }

            // Record position periodically
            if (Time.time - lastRecordTime >= RECORD_INTERVAL)
            {
                RecordSnapshot();
                lastRecordTime = Time.time;
            }

            // Clean old history
            CleanOldHistory();

            // Cooldown countdown
            if (!isReady)
            {
                // The cooldown only counts down while alive, because the dead branch returns
                // earlier.
                cooldownRemaining -= Time.deltaTime;
                if (cooldownRemaining <= 0f)
                {
                    cooldownRemaining = 0f;
                    isReady = true;
                }
            }

            if (data.view.IsMine)
            {
                UpdateUI();
                UpdateBacktrackPreview();
            }
        }

        private void OnDisable()
        {
            HideAllUI();
        }

        /// <summary>
        /// Hide all UI that may show after destroy if tied to player transform
        /// </summary>
        private void HideAllUI()
        {
            cooldownUI?.Hide();
            if (backtrackPreview != null) backtrackPreview.SetActive(false);
        }

        private void ResetState()
        {
            history?.Clear();
            cooldownRemaining = 0f;
            isReady = true; 
            // Zero makes the interval check pass on the next Update once Time.time is at least
            // RECORD_INTERVAL, so recording restarts at once.
            lastRecordTime = 0f;
            HideAllUI();
        }

        /// <summary>
        /// Record a snapshot of current position and time to history
        /// </summary>
        private void RecordSnapshot()
        {
            if (data == null) return;
            if (history == null) return;
            history.AddLast(new Snapshot
            {
                position = transform.position,
                time = Time.time
            });
        }

        /// <summary>
        /// Remove history older than HISTORY_DURATION from the front
        /// </summary>
        private void CleanOldHistory()
        {
            if (history == null) return;
            float cutoff = Time.time - HISTORY_DURATION;
            // Samples are only appended with the current Time.time, so the list is in time order
            // and pruning can stop at the first entry inside the window.
            while (history.Count > 0 && history.First.Value.time < cutoff)
            {
                history.RemoveFirst();
            }
        }

        /// <summary>
        /// Block callback
        /// </summary>
        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            if (data == null || data.dead) return;

            // Cooldown gate
            if (!isReady)
            {
                return;
            }



            // Authority check: only local player executes
            bool isMine = PhotonNetwork.OfflineMode;
            // Offline mode counts as local authority. Online, a missing view leaves isMine false
            // and nothing happens.
            if (!isMine && data.view != null) isMine = data.view.IsMine;
            if (!isMine) return;

            // Only trigger on a normal block
            if (triggerType != BlockTrigger.BlockTriggerType.Default) return;

            // History must not be empty
            if (history == null || history.Count == 0) return;

            // Compute target time: 3 seconds ago
            float targetTime = Time.time - BACKTRACK_TIME;

            // If earliest record is less than 3 seconds ago, use earliest position
            float earliestTime = history.First.Value.time;
            // The clamp lets a short history still give a target. Example: history reset at 8.5 s
            // and a block at 10 s give a target of 7 s, clamped to 8.5 s, the oldest sample.
            float clampedTime = Mathf.Max(targetTime, earliestTime);

            // Find snapshot closest to target time
            Snapshot? targetSnapshot = FindSnapshotAtTime(clampedTime);

            if (!targetSnapshot.HasValue) return;

            // Position difference too small: skip
            if (Vector3.Distance(transform.position, targetSnapshot.Value.position) < 0.5f) return;

            // Broadcast teleport to all clients
            Vector3 origin = transform.position;
            if (PhotonNetwork.OfflineMode)
            {
                // Offline, the static handler is called directly, so both paths run the same code.
                RPC_PerformBacktrack(player.playerID,
                    targetSnapshot.Value.position.x, targetSnapshot.Value.position.y, targetSnapshot.Value.position.z,
                    origin.x, origin.y, origin.z);
            }
            else
            {
                NetworkingManager.RPC(typeof(BacktrackMono), "RPC_PerformBacktrack",
                    player.playerID,
                    targetSnapshot.Value.position.x, targetSnapshot.Value.position.y, targetSnapshot.Value.position.z,
                    origin.x, origin.y, origin.z);
            }

            // Start cooldown
            isReady = false;
            // The cooldown starts only after the RPC is sent, so every early return above leaves
            // the ability ready. A block near the old spot, under 0.5 units away, costs nothing.
            cooldownRemaining = GetCooldown();
        }

        /// <summary>
        /// RPC: teleport to specified position
        /// </summary>
        [UnboundRPC]
        public static void RPC_PerformBacktrack(
            int playerID,
            float px, float py, float pz,
            float ox, float oy, float oz)
        {
            // Runs on every client. The player is looked up by ID and skipped if absent, lacking
            // this component, or dead on this client.
            var target = PlayerManager.instance.players.FirstOrDefault(x => x.playerID == playerID);
            if (target != null)
            {
                var mono = target.GetComponent<BacktrackMono>();
                if (mono != null && target.data != null && !target.data.dead)
                {
                    Vector3 targetPos = new Vector3(px, py, pz);
                    Vector3 originPos = new Vector3(ox, oy, oz);

                    mono.PerformBacktrackLocal(targetPos);

                    // Ghost effect at origin position
                    TeleportPlayerGhostEffect.Create(target, originPos);

                    // Path line from disappearance to arrival
                    TeleportPathEffect.Create(originPos, targetPos, new Color(0.43f, 0.66f, 1f, 1f), target.transform.localScale.x, 0.45f, target);
                }
            }
        }

        /// <summary>
        /// Perform teleport locally
        /// </summary>
        private void PerformBacktrackLocal(Vector3 position)
        {
            if (data == null || data.dead) return;

            // Prevent wall climb
            PlayerCollision pc = player.GetComponent<PlayerCollision>();
            if (pc != null)
            {
                pc.IgnoreWallForFrames(10);
            }

            // Teleport
            Rigidbody2D rb = player.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                // Zeroing velocity makes the player arrive at rest instead of keeping the momentum
                // from before the jump.
                rb.velocity = Vector2.zero;
                rb.position = position; // use position to avoid physics jitter
            }
            this.transform.position = position;

            // Clear history after backtrack
            history?.Clear();
        }

        /// <summary>
        /// Find snapshot closest to target time
        /// </summary>
        private Snapshot? FindSnapshotAtTime(float targetTime)
        {
            if (history == null || history.Count == 0) return null;

            // Picks the recorded sample nearest in time rather than an interpolated point. On a
            // tie OrderBy keeps list order, so the earlier sample wins. With 0.05 s sampling over
            // 4 s this sorts about 80 entries per block.
            return history.OrderBy(s => Mathf.Abs(s.time - targetTime)).First();
        }

        /// <summary>
        /// Compute actual cooldown: 10 - (stacks - 1), min 5
        /// </summary>
        private float GetCooldown()
        {
            // Example: 1 stack gives 10 s, 3 stacks give 8 s, and 6 or more stay at 5 s. A stack
            // count of 0 gives 11 s.
            return Mathf.Max(BASE_COOLDOWN - ((stackCount - 1) * COOLDOWN_REDUCTION_PER_STACK), 5f);
        }

        /// <summary>
        /// Add Mono stack
        /// </summary>
        public void AddStack()
        {
            stackCount++;
        }

        /// <summary>
        /// Remove Mono stack
        /// </summary>
        public void RemoveStack()
        {
            // Floors at zero, never going negative.
            stackCount = Mathf.Max(0, stackCount - 1);
        }

        /// <summary>
        /// Update cooldown UI
        /// </summary>
        private void UpdateUI()
        {
            if (cooldownUI == null) return;

            if (!isReady && cooldownRemaining > 0f)
            {
                cooldownUI.ShowCooldown(cooldownRemaining, GetCooldown());
            }
            else
            {
                cooldownUI.Hide();
            }
        }

        /// <summary>
        /// Create preview effect for backtrack target location
        /// </summary>
        private void CreateBacktrackPreview()
        {
            backtrackPreview = new GameObject("BacktrackPreview");
            previewSprite = backtrackPreview.AddComponent<SpriteRenderer>();
            
            // Use same sprite as player
            var playerSprite = GetComponentInChildren<SpriteRenderer>();
            if (playerSprite != null)
                previewSprite.sprite = playerSprite.sprite;
            
            // Semi-transparent
            Color teamColor = player.GetTeamColors().color;
            teamColor.a = 0.35f;
            previewSprite.color = teamColor;
            previewSprite.material = ghostMaterial;
            previewSprite.sortingLayerName = "MostFront";
            previewSprite.sortingOrder = 40;
            
            backtrackPreview.SetActive(false);
        }

        /// <summary>
        /// Update preview effect position
        /// </summary>
        private void UpdateBacktrackPreview()
        {
            // Require preview and data
            if (backtrackPreview == null || data == null) return;

            // Show: player alive and cooldown ready
            bool shouldShow = isReady && !data.dead && history != null && history.Count > 0;

            if (shouldShow)
            {
                float targetTime = Time.time - BACKTRACK_TIME;
                
                // If history shorter than 3 seconds, use earliest
                float earliestTime = history.First.Value.time;
                float clampedTime = Mathf.Max(targetTime, earliestTime);
                
                // Interpolate position
                Vector3? previewPos = GetInterpolatedPosition(clampedTime);

                // The same 0.5 unit threshold as OnBlock, so the preview is hidden whenever a
                // block would do nothing.
                if (previewPos.HasValue && Vector3.Distance(transform.position, previewPos.Value) >= 0.5f)
                {
                    backtrackPreview.SetActive(true);
                    // Eases toward the target instead of snapping. At 60 fps each frame covers a
                    // quarter of the remaining gap. When reactivated, the preview starts from
                    // wherever it was last left.
                    backtrackPreview.transform.position = Vector3.Lerp(
                        backtrackPreview.transform.position, 
                        previewPos.Value, 
                        Time.deltaTime * 15f
                    );
                    backtrackPreview.transform.localScale = transform.localScale;
                }
                else
                {
                    backtrackPreview.SetActive(false);
                }
            }
            else
            {
                backtrackPreview.SetActive(false);
            }
        }

        /// <summary>
        /// Get interpolated position at specified time
        /// </summary>
        private Vector3? GetInterpolatedPosition(float targetTime)
        {
            if (history == null || history.Count < 2)
            {
                // With one sample, that sample is used; with none, there is no preview.
                return history?.Count > 0 ? (Vector3?)history.First.Value.position : null;
            }

            // Find two snapshots surrounding targetTime
            Snapshot? before = null;
            Snapshot? after = null;

            foreach (var snap in history)
            {
                if (snap.time <= targetTime)
                    before = snap;
                else
                {
                    after = snap;
                    break;
                }
            }

            // A target outside the recorded span falls back to whichever end was found.
            if (!before.HasValue || !after.HasValue)
            {
                return before.HasValue ? (Vector3?)before.Value.position : 
                       (after.HasValue ? (Vector3?)after.Value.position : null);
            }

            // Linear interpolation
            float t = (targetTime - before.Value.time) / (after.Value.time - before.Value.time);
            return Vector3.Lerp(before.Value.position, after.Value.position, t);
        }

        /// <summary>
        /// Spawn ghost effect at specified position
        /// </summary>
        private void SpawnGhostEffect(Vector3 pos)
        {
            Color teamColor = player.GetTeamColors().color;
            GameObject ghostObj = new GameObject("Ghost");
            GhostEffectRunner runner = ghostObj.AddComponent<GhostEffectRunner>();
            runner.Run(pos, transform.localScale, GetComponentInChildren<SpriteRenderer>(), ghostMaterial, teamColor);
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        private void OnDestroy()
        {
            // Remove block subscription
            if (block != null && blockAction != null)
            {
                block.BlockAction -= blockAction;
            }

            // Remove revive subscription
            if (data != null && data.healthHandler != null)
            {
                data.healthHandler.reviveAction -= OnRevive;
            }

            // Remove hook
            GameModeManager.RemoveHook("PointStart", OnPointStart);

            // Destroy UI
            if (cooldownUI != null)
                Destroy(cooldownUI.gameObject);
            
            // Destroy preview
            if (backtrackPreview != null)
                Destroy(backtrackPreview);
        }
    }

    /// <summary>
    /// Local ghost effect runner (player ghost when teleporting)
    /// </summary>
    public class GhostEffectRunner : MonoBehaviour
    {
        private SpriteRenderer sr;
        private float life = 0.8f;
        private float timer = 0f;
        private Color ghostColor;
        private Vector3 initialScale;

        /// <summary>
        /// Must be called in the same frame as AddComponent, because Update reads sr and would fail
        /// if it ran first.
        /// </summary>
        public void Run(Vector3 pos, Vector3 scale, SpriteRenderer source, Material mat, Color color)
        {
            transform.position = pos;
            transform.localScale = scale;
            initialScale = scale;
            ghostColor = color;

            sr = gameObject.AddComponent<SpriteRenderer>();
            if (source != null)
            {
                sr.sprite = source.sprite;
                sr.flipX = source.flipX;
            }
            sr.material = mat;
            sr.color = new Color(ghostColor.r, ghostColor.g, ghostColor.b, 0.6f);
            sr.sortingLayerName = "MostFront";
            sr.sortingOrder = 40;
        }

        private void Update()
        {
            timer += Time.deltaTime;
            // Example: at 0.4 s, progress is 0.5, alpha is 0.3 and scale is 1.15 times the start.
            float progress = timer / life;

            // The object destroys itself once life (0.8 s) has passed.
            if (progress >= 1f)
            {
                Destroy(gameObject);
                return;
            }

            // Fade out
            sr.color = new Color(ghostColor.r, ghostColor.g, ghostColor.b, Mathf.Lerp(0.6f, 0f, progress));
            
            // Scale out slightly
            transform.localScale = initialScale * (1f + progress * 0.3f);
        }
    }
}
