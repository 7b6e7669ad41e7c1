/*
 * Holds a player's Block.counter at zero for a while after each block, using a per-block list of
 * penalty seconds. AddCurse builds or stacks the list, and StartPostBlockDelay spends its first
 * entry. Two Unbound RPCs replay the start and the end of each delay on every client:
 * StartVisualDelay sweeps a pie timer over the first marker, and RemoveFirstPenalty pops the list
 * and fades that marker. The markers are mesh circles above the player, and UpdateUI rebuilds them
 * from the list after every change. Death only hides them; revive, point start, round start or a
 * missing player tears everything down through Cleanup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;


// ReSharper disable InconsistentNaming

namespace DalbeVel.Cards
{
    public class TrafficLightDebuff : MonoBehaviour
    {

        /// <summary>
        /// Delay in seconds for each upcoming block, with index 0 being the one StartPostBlockDelay
        /// spends next; the UI dots map one to one onto these entries.
        /// </summary>
        private List<float> blockPenalties = new List<float>();
        private Player target;
        private CharacterData data;
        /// <summary>
        /// Set by Initialize and cleared by either cleanup path; Cleanup returns early when it is
        /// false, so that teardown runs once.
        /// </summary>
        private bool active = false;
        /// <summary>
        /// Raised on the blocking client in StartPostBlockDelay and on every client by
        /// StartVisualDelay; while it is set, StartPostBlockDelay ignores further blocks.
        /// </summary>
        public bool IsDelaying { get; private set; } = false;
        private Coroutine delayCoroutine;

        /// <summary>
        /// Last fill fraction (0 to 1) of the pie timer. It is kept even while no mesh exists, so
        /// UpdateUI can restore the fill after rebuilding the dots.
        /// </summary>
        private float currentArcProgress = 0f;
        private Coroutine visualDelayCoroutine;

        /// <summary>
        /// The marker still shrinking in DotDisappearCoroutine; it has already left dotObjects, so
        /// OnDestroy can only reach it through this reference.
        /// </summary>
        private GameObject pendingDestroyDot;

        /// <summary>
        /// Distance between dot centres in local units; UpdateUI centres the row on the container
        /// with it.
        /// </summary>
        private const float DOT_SPACING = 0.38f;
        private const float Y_OFFSET = 1.6f;
        /// <summary>
        /// Rim segments of a full circle, used by the dot, the shadow and a full timer; a partial
        /// timer uses proportionally fewer.
        /// </summary>
        private const int SECTOR_RESOLUTION = 36;
        private const float SECTOR_RADIUS = 0.19f;

        /// <summary>
        /// Dot colours indexed by stack level minus one, clamped to the last entry;
        /// SECTOR_FILL_COLORS is read with the same index so each timer matches its dot.
        /// </summary>
        private static readonly Color[] STACK_COLORS = new Color[]
        {
            new Color(0.25f, 0.72f, 0.32f, 0.85f),
            new Color(0.92f, 0.84f, 0.38f, 0.85f),
            new Color(0.82f, 0.28f, 0.28f, 0.9f),
        };
        private static readonly Color SHADOW_COLOR = new Color(0.1f, 0f, 0.1f, 0.6f);
        private static readonly Color[] SECTOR_FILL_COLORS = new Color[]
        {
            new Color(0.05f, 0.32f, 0.09f, 0.95f),
            new Color(0.45f, 0.38f, 0.06f, 0.95f),
            new Color(0.38f, 0.05f, 0.05f, 0.95f),
        };

        private GameObject uiContainer;
        private Transform wobbleTransform;
        private List<GameObject> dotObjects = new List<GameObject>();

        /// <summary>
        /// The pie timer on the first dot and its mesh. Both are nulled whenever that dot is
        /// rebuilt or detached, so UpdateArcProgress only draws onto the current first dot.
        /// </summary>
        private GameObject clockContainer;
        private Mesh clockFillMesh;


        /// <summary>
        /// Call once after adding the component. It subscribes to revive and to the point and round
        /// start hooks, and Cleanup, CleanupAfterLastBlock and OnDestroy each remove them again.
        /// </summary>
        public void Initialize(Player targetPlayer)
        {
            target = targetPlayer;
            data = targetPlayer.data;

            if (data.healthHandler != null)
                data.healthHandler.reviveAction += OnRevive;

            GameModeManager.AddHook("PointStart", OnPointStart);
            GameModeManager.AddHook("RoundStart", OnRoundStart);

            active = true;
            // CreateUI must run before AddCurse, because AddCurse's UpdateUI draws nothing while
            // uiContainer is null.
            CreateUI();

            AddCurse(TrafficLightCard.AFFECTED_BLOCKS, TrafficLightCard.PENALTY_PER_HIT);
            UpdateUIPosition();
        }

        public bool HasPenalty()
        {
            return active && blockPenalties.Count > 0;
        }

        public void StartPostBlockDelay(Block block)
        {
            // Ignored while a delay is running or when no penalty is left, so each block spends at
            // most one entry.
            if (IsDelaying || blockPenalties.Count == 0) return;
            IsDelaying = true;
            // The entry is only read here. RPC_RemovePenalty is the only path that pops it.
            float penalty = blockPenalties[0];

            NetworkingManager.RPC(typeof(TrafficLightDebuff), nameof(RPC_StartDelay), target.playerID, penalty);

            delayCoroutine = StartCoroutine(PostBlockDelayCoroutine(block, penalty));
        }

        /// <summary>
        /// Forces block.counter back to zero on every frame for penalty seconds of TimeHandler
        /// time; a destroyed block is skipped, but the timer keeps running. With a penalty of 0 the
        /// loop never runs, and the end steps execute inside StartCoroutine itself.
        /// </summary>
        private IEnumerator PostBlockDelayCoroutine(Block block, float penalty)
        {
            float elapsed = 0f;
            while (elapsed < penalty)
            {
                elapsed += TimeHandler.deltaTime;
                if (block != null) block.counter = 0f;
                yield return null;
            }

            IsDelaying = false;
            NetworkingManager.RPC(typeof(TrafficLightDebuff), nameof(RPC_RemovePenalty), target.playerID);
        }

        [UnboundRPC]
        public static void RPC_StartDelay(int targetPlayerID, float penalty)
        {
            // Each client looks up the player by ID and returns silently if the player or the
            // component is already gone.
            var player = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == targetPlayerID);
            if (player == null) return;
            var instance = player.GetComponent<TrafficLightDebuff>();
            if (instance == null) return;
            instance.StartVisualDelay(penalty);
        }

        /// <summary>
        /// Restarts the timer from empty. The earlier sweep is stopped and the dots are rebuilt;
        /// because progress is 0, the fresh timer mesh stays empty until the new sweep draws it.
        /// </summary>
        public void StartVisualDelay(float penalty)
        {
            currentArcProgress = 0f;
            IsDelaying = true;
            
            if (visualDelayCoroutine != null)
            {
                StopCoroutine(visualDelayCoroutine);
                visualDelayCoroutine = null;
            }
            UpdateUI();
            
            visualDelayCoroutine = StartCoroutine(VisualDelayCoroutine(penalty));
        }

        private IEnumerator VisualDelayCoroutine(float penalty)
        {
            float elapsed = 0f;
            while (elapsed < penalty)
            {
                elapsed += TimeHandler.deltaTime;
                // For example, a penalty of 1.2 s after 0.3 s gives 0.25, which is drawn as 9 of
                // 36 segments. A zero penalty skips the loop, so the division never runs, and goes
                // straight to a full circle.
                float progress = Mathf.Clamp01(elapsed / penalty);
                UpdateArcProgress(progress);
                yield return null;
            }
            UpdateArcProgress(1f);
        }

        [UnboundRPC]
        public static void RPC_RemovePenalty(int targetPlayerID)
        {
            var player = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == targetPlayerID);
            if (player == null) return;
            var instance = player.GetComponent<TrafficLightDebuff>();
            if (instance == null) return;
            instance.RemoveFirstPenalty();
        }

        /// <summary>
        /// Runs on every client. The timer is first drawn full on the current first dot; then the
        /// entry and that dot are detached before UpdateUI, so the rebuild neither counts the spent
        /// entry nor destroys the dot that is about to fade.
        /// </summary>
        private void RemoveFirstPenalty()
        {
            IsDelaying = false;
            if (visualDelayCoroutine != null)
            {
                StopCoroutine(visualDelayCoroutine);
                visualDelayCoroutine = null;
            }
            UpdateArcProgress(1f);

            if (blockPenalties.Count > 0)
                blockPenalties.RemoveAt(0);

            bool isLast = blockPenalties.Count == 0;

            GameObject dotToFade = null;
            if (dotObjects.Count > 0)
            {
                dotToFade = dotObjects[0];
                dotObjects.RemoveAt(0);
                // Nulling these before UpdateUI keeps DestroyArcTimer from destroying the timer,
                // which sits under the detached dot and fades with it.
                clockContainer = null;
                clockFillMesh = null;
            }

            UpdateUI();

            // If this was the last entry, teardown waits for the fade to end; when there is no dot
            // to fade, it happens at once.
            if (dotToFade != null)
            {
                pendingDestroyDot = dotToFade;
                StartCoroutine(DotDisappearCoroutine(dotToFade, isLast));
            }
            else if (isLast)
            {
                CleanupAfterLastBlock();
            }
        }

        private IEnumerator DotDisappearCoroutine(GameObject dot, bool callCleanupAfter)
        {
            float duration = 0.2f;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                if (dot == null) yield break;
                
                // Uses Time.deltaTime rather than TimeHandler. The x and y scale shrink linearly
                // to zero over 0.2 s, giving scale 0.5 at 0.1 s.
                elapsed += UnityEngine.Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                
                dot.transform.localScale = new UnityEngine.Vector3(1f - t, 1f - t, 1f);
                
                yield return null;
            }

            if (dot != null) UnityEngine.Object.Destroy(dot);
            // Clears the reference only if no newer fade has taken it over.
            if (pendingDestroyDot == dot) pendingDestroyDot = null;

            if (callCleanupAfter)
            {
                CleanupAfterLastBlock();
            }
        }

        private void OnRevive()
        {
            Cleanup();
        }

        /// <summary>
        /// Adds penalty to the first blocksAffected entries, capping each stacked value at 1.5 s,
        /// and appends uncapped entries past the end. For example, [0.5] with 3 blocks and a
        /// penalty of 0.5 becomes [1.0, 0.5, 0.5], and the same call again gives [1.5, 1.0, 1.0].
        /// </summary>
        public void AddCurse(int blocksAffected, float penalty)
        {
            float maxPenalty = 1.5f;
            for (int i = 0; i < blocksAffected; i++)
            {
                if (i < blockPenalties.Count)
                    blockPenalties[i] = Mathf.Min(blockPenalties[i] + penalty, maxPenalty);
                else
                    blockPenalties.Add(penalty);
            }
            UpdateUI();
        }

        /// <summary>
        /// Returns at once after teardown, so the debuff never carries into a new point.
        /// </summary>
        private IEnumerator OnPointStart(IGameModeHandler gm)
        {
            Cleanup();
            yield break;
        }

        private IEnumerator OnRoundStart(IGameModeHandler gm)
        {
            Cleanup();
            yield break;
        }

        /// <summary>
        /// Teardown once the last entry is spent. Unlike Cleanup it neither stops coroutines nor
        /// clears the list, because by then the list is empty. Destroy(this) then triggers
        /// OnDestroy, which repeats the unsubscribes.
        /// </summary>
        private void CleanupAfterLastBlock()
        {
            active = false;

            if (data != null && data.healthHandler != null)
                data.healthHandler.reviveAction -= OnRevive;

            GameModeManager.RemoveHook("PointStart", OnPointStart);
            GameModeManager.RemoveHook("RoundStart", OnRoundStart);

            DestroyUI();
            Destroy(this);
        }

        /// <summary>
        /// Runs every frame: a lost player triggers teardown, a dead player only hides the markers,
        /// and otherwise they are shown and placed Y_OFFSET above their parent.
        /// </summary>
        private void Update()
        {
            if (target == null)
            {
                Cleanup();
                return;
            }

            if (data != null && data.dead)
            {
                HideUI();
                return;
            }
            else
            {
                ShowUI();
            }

            UpdateUIPosition();
        }

        private void OnDisable()
        {
            HideUI();
        }


        private void HideUI()
        {
            if (uiContainer != null && uiContainer.activeSelf)
                uiContainer.SetActive(false);
        }

        private void ShowUI()
        {
            if (uiContainer != null && !uiContainer.activeSelf)
                uiContainer.SetActive(true);
        }


        /// <summary>
        /// Parents the container to the player's PlayerWobblePosition child when one exists, and
        /// otherwise to the player. Local coordinates are kept, so UpdateUIPosition's offset is
        /// relative to that parent.
        /// </summary>
        private void CreateUI()
        {
            var wobble = target.GetComponentInChildren<PlayerWobblePosition>();
            if (wobble != null)
                wobbleTransform = wobble.transform;

            uiContainer = new GameObject("TrafficLightDebuffUI");

            if (wobbleTransform != null)
                uiContainer.transform.SetParent(wobbleTransform, false);
            else
                uiContainer.transform.SetParent(target.transform, false);
        }

        /// <summary>
        /// Rebuilds every dot from scratch after any change to the list, and returns with nothing
        /// drawn when the list is empty or no container exists.
        /// </summary>
        private void UpdateUI()
        {
            foreach (var d in dotObjects)
                if (d != null) UnityEngine.Object.Destroy(d);
            dotObjects.Clear();
            DestroyArcTimer();

            if (blockPenalties.Count == 0 || uiContainer == null) return;

            // With 3 entries, for example, the width is 0.76 and the start is -0.38, so the dots
            // sit at -0.38, 0 and 0.38.
            float totalWidth = (blockPenalties.Count - 1) * DOT_SPACING;
            float startX = -totalWidth / 2f;

            for (int i = 0; i < blockPenalties.Count; i++)
            {
                float offsetX = startX + i * DOT_SPACING;
                // An entry stacked from two hits rounds to level 2, giving colour index 1; three
                // or more hits clamp to index 2.
                int level = Mathf.RoundToInt(blockPenalties[i] / TrafficLightCard.PENALTY_PER_HIT);
                int colorIndex = Mathf.Clamp(level - 1, 0, STACK_COLORS.Length - 1);
                var color = STACK_COLORS[colorIndex];

                var dot = CreateDot(offsetX, color);
                dotObjects.Add(dot);

                if (i == 0)
                {
                    CreateArcTimer(dot.transform, colorIndex);
                    // Restores the fill when the dots are rebuilt during a running delay, for
                    // example when AddCurse lands mid-delay; the running sweep then keeps drawing
                    // onto the new mesh.
                    if (IsDelaying && currentArcProgress > 0f)
                    {
                        UpdateArcProgress(currentArcProgress);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an empty fan mesh centred on the dot. It is sorted at 102, above the dot (100)
        /// and its shadow (99), and UpdateArcProgress fills it.
        /// </summary>
        private void CreateArcTimer(Transform parentDot, int colorIndex)
        {
            clockContainer = new GameObject("ArcTimer");
            clockContainer.transform.SetParent(parentDot, false);
            clockContainer.transform.localPosition = Vector3.zero;

            var fillGo = new GameObject("ArcFill");
            fillGo.transform.SetParent(clockContainer.transform, false);
            var mf = fillGo.AddComponent<MeshFilter>();
            var mr = fillGo.AddComponent<MeshRenderer>();
            mr.sortingLayerName = "MostFront";
            mr.sortingOrder = 102;
            var fillMat = new Material(Shader.Find("Sprites/Default"));
            fillMat.color = SECTOR_FILL_COLORS[Mathf.Clamp(colorIndex, 0, SECTOR_FILL_COLORS.Length - 1)];
            mr.material = fillMat;
            clockFillMesh = new Mesh { name = "FillSector" };
            mf.mesh = clockFillMesh;
        }

        private void UpdateArcProgress(float progress)
        {
            currentArcProgress = progress;
            if (clockFillMesh == null) return;

            if (progress <= 0f)
            {
                clockFillMesh.Clear();
                return;
            }

            // Draws a clockwise fan from 12 o'clock covering progress × 360°. It uses 36 segments
            // at full progress and otherwise round(progress × 36), with a minimum of 1; for
            // example, 0.5 gives 18 segments over 180°, running from the top round the right side
            // to the bottom.
            int segments = progress >= 1.0f ? SECTOR_RESOLUTION : Mathf.Max(1, Mathf.RoundToInt(progress * SECTOR_RESOLUTION));
            float sweepAngle = Mathf.Min(progress, 1.0f) * 360f;

            var verts = new Vector3[segments + 2];
            var tris = new int[segments * 3];

            // Vertex 0 is the centre and the rim vertices follow; triangle i joins the centre to
            // rim vertices i+1 and i+2.
            verts[0] = Vector3.zero;

            for (int i = 0; i <= segments; i++)
            {
                float t = (float)i / segments;
                float angle = 90f - t * sweepAngle;
                float rad = angle * Mathf.Deg2Rad;
                verts[i + 1] = new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0f) * SECTOR_RADIUS;
            }

            for (int i = 0; i < segments; i++)
            {
                tris[i * 3]     = 0;
                tris[i * 3 + 1] = i + 1;
                tris[i * 3 + 2] = i + 2;
            }

            // Clearing first stops the old triangles from indexing past a shorter new vertex
            // array.
            clockFillMesh.Clear();
            clockFillMesh.vertices  = verts;
            clockFillMesh.triangles = tris;
            clockFillMesh.RecalculateBounds();
        }

        private void DestroyArcTimer()
        {
            clockFillMesh = null;
            if (clockContainer != null)
            {
                UnityEngine.Object.Destroy(clockContainer);
                clockContainer = null;
            }
        }

        /// <summary>
        /// A full fan with the same layout as the timer, in which the last rim vertex repeats the
        /// first to close the circle. Each call returns a new mesh.
        /// </summary>
        private static Mesh BuildCircleMesh(float radius, int segments)
        {
            var verts = new Vector3[segments + 2];
            var tris  = new int[segments * 3];

            verts[0] = Vector3.zero;
            for (int i = 0; i <= segments; i++)
            {
                float angle = 90f - (i / (float)segments) * 360f;
                float rad = angle * Mathf.Deg2Rad;
                verts[i + 1] = new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0f) * radius;
            }
            for (int i = 0; i < segments; i++)
            {
                tris[i * 3]     = 0;
                tris[i * 3 + 1] = i + 1;
                tris[i * 3 + 2] = i + 2;
            }
            var mesh = new Mesh { name = "Circle" };
            mesh.vertices  = verts;
            mesh.triangles = tris;
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Returns a root that holds a shadow, offset slightly right, down and back, and a filled
        /// circle. Destroying the root removes both, together with any timer under it.
        /// </summary>
        private GameObject CreateDot(float xOffset, Color color)
        {
            var root = new GameObject("Dot");
            root.transform.SetParent(uiContainer.transform, false);
            root.transform.localPosition = new Vector3(xOffset, 0f, 0f);

            var shadow = new GameObject("Shadow");
            shadow.transform.SetParent(root.transform, false);
            shadow.transform.localPosition = new Vector3(0.018f, -0.018f, 0.1f);
            var shadowMf = shadow.AddComponent<MeshFilter>();
            var shadowMr = shadow.AddComponent<MeshRenderer>();
            shadowMr.sortingLayerName = "MostFront";
            shadowMr.sortingOrder = 99;
            var shadowMat = new Material(Shader.Find("Sprites/Default"));
            shadowMat.color = SHADOW_COLOR;
            shadowMr.material = shadowMat;
            shadowMf.mesh = BuildCircleMesh(SECTOR_RADIUS, SECTOR_RESOLUTION);

            var dotGo = new GameObject("Circle");
            dotGo.transform.SetParent(root.transform, false);
            dotGo.transform.localPosition = Vector3.zero;
            var mf = dotGo.AddComponent<MeshFilter>();
            var mr = dotGo.AddComponent<MeshRenderer>();
            mr.sortingLayerName = "MostFront";
            mr.sortingOrder = 100;
            var mat = new Material(Shader.Find("Sprites/Default"));
            mat.color = color;
            mr.material = mat;
            mf.mesh = BuildCircleMesh(SECTOR_RADIUS, SECTOR_RESOLUTION);

            return root;
        }

        private void UpdateUIPosition()
        {
            if (uiContainer == null || target == null) return;
            uiContainer.transform.localPosition = new Vector3(0f, Y_OFFSET, 0f);
        }

        private void DestroyUI()
        {
            foreach (var d in dotObjects)
                if (d != null) UnityEngine.Object.Destroy(d);
            dotObjects.Clear();
            DestroyArcTimer();

            if (uiContainer != null)
            {
                UnityEngine.Object.Destroy(uiContainer);
                uiContainer = null;
            }
        }

        /// <summary>
        /// Full teardown for revive, point or round start and a lost player; the active check makes
        /// repeat calls do nothing. Stopping the delay coroutine keeps it from sending its removal
        /// RPC after the list is cleared.
        /// </summary>
        private void Cleanup()
        {
            if (!active) return;
            active = false;

            if (delayCoroutine != null)
            {
                StopCoroutine(delayCoroutine);
                delayCoroutine = null;
            }

            if (visualDelayCoroutine != null)
            {
                StopCoroutine(visualDelayCoroutine);
                visualDelayCoroutine = null;
            }

            IsDelaying = false;

            if (data != null && data.healthHandler != null)
                data.healthHandler.reviveAction -= OnRevive;

            blockPenalties.Clear();
            GameModeManager.RemoveHook("PointStart", OnPointStart);
            GameModeManager.RemoveHook("RoundStart", OnRoundStart);
            DestroyUI();
            Destroy(this);
        }

        /// <summary>
        /// Also covers destruction that does not come through the cleanup paths.
        /// </summary>
        private void OnDestroy()
        {
            if (delayCoroutine != null)
                StopCoroutine(delayCoroutine);
            if (visualDelayCoroutine != null)
                StopCoroutine(visualDelayCoroutine);

            if (data != null && data.healthHandler != null)
                data.healthHandler.reviveAction -= OnRevive;

            GameModeManager.RemoveHook("PointStart", OnPointStart);
            GameModeManager.RemoveHook("RoundStart", OnRoundStart);

            // The fading dot is no longer in dotObjects, so DestroyUI would miss it.
            if (pendingDestroyDot != null)
            {
                UnityEngine.Object.Destroy(pendingDestroyDot);
                pendingDestroyDot = null;
            }

            DestroyUI();
        }
    }
}
