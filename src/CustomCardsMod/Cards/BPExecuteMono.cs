/*
 * Implements two Blood Pact card effects and the seal status that one of them applies.
 * BPExecuteMono and BPSealMono hold per-player flags, and their static RPC handlers run on every
 * client. The Execute handler refills the executor's health and ammo. The seal handler attaches or
 * refreshes a BPSealedMono on the victim. BPSealedMono counts its timer down each frame and keeps
 * a ring visual only while that timer is positive, and BPSealVisualPulse animates the ring.
 * Players are looked up by playerID, so each handler returns early when no matching player is
 * found.
 */
using UnityEngine;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using ModdingUtils.Extensions;
using HarmonyLib;

namespace DalbeVel.Cards
{
    // Execute: if you were the last to damage a marked player and they die, heal to full and reload.
    public class BPExecuteMono : MonoBehaviour
    {
        private Player player;
        public bool HasExecute { get; set; } = false;

        private void Start() => player = GetComponent<Player>();

        /// <summary>
        /// True when this client should act for the player: always true offline, also true when no
        /// photon view is reachable, and otherwise true only on the view's owner. The death patch
        /// uses this so that only one client sends the reward RPC.
        /// </summary>
        public bool IsMine() => PhotonNetwork.OfflineMode || player?.data?.view == null || player.data.view.IsMine;

        [UnboundRPC]
        public static void RPCA_ApplyExecuteReward(int playerID)
        {
            // The RPC carries only an int, so each client resolves the player from it. An unknown
            // ID or missing data makes the call a no-op.
            Player executor = PlayerManager.instance?.players?.Find(pl => pl != null && pl.playerID == playerID);
            if (executor == null || executor.data == null) return;
            // Health is set straight to maxHealth rather than increased, so the reward is a full
            // heal however much was lost.
            executor.data.health = executor.data.maxHealth;
            executor.data.weaponHandler?.gun?.GetComponentInChildren<GunAmmo>()?.ReloadAmmo(false);
            BloodPactMono.StartPulse(executor.transform, new Color(0.6f, 0f, 0.1f, 0.85f), 1.4f, 0.3f);
            BloodPactMono.StartPulse(executor.transform, new Color(0.15f, 0.95f, 0.3f, 0.9f), 1.9f, 0.55f);
        }
    }

    // Seal: chance on each marked hit to stop the target from blocking for a while.
    public class BPSealMono : MonoBehaviour
    {
        private Player player;
        public bool HasSeal { get; set; } = false;

        private void Start() => player = GetComponent<Player>();

        [UnboundRPC]
        public static void RPCA_ApplySeal(int victimID)
        {
            Player victim = PlayerManager.instance?.players?.Find(p => p?.playerID == victimID);
            if (victim == null) return;
            // GetOrAddComponent reuses an existing seal component, so a second seal restarts the
            // 2-second timer instead of stacking a second one.
            victim.gameObject.GetOrAddComponent<BPSealedMono>().ApplySeal(2f);
            BloodPactMono.StartPulse(victim.transform, new Color(0.5f, 0f, 0.8f, 0.8f), 1.5f, 0.45f);
        }
    }

    public class BPSealedMono : MonoBehaviour
    {
        private float sealTimer;
        private GameObject sealVisual;
        /// <summary>
        /// BPSealBlockPatch reads this to cancel blocks while the timer is positive.
        /// </summary>
        public bool IsSealed => sealTimer > 0f;

        public void ApplySeal(float duration)
        {
            // The new duration overwrites the remaining time rather than adding to it. A 2s seal
            // applied with 0.5s left leaves 2s, not 2.5s.
            sealTimer = duration;
            EnsureSealVisual();
        }

        private void Update()
        {
            if (sealTimer > 0f)
            {
                // The timer is clamped at zero, so IsSealed turns false exactly once and the
                // visual is removed on that frame. The component itself stays on the player for
                // later seals.
                sealTimer = Mathf.Max(0f, sealTimer - Time.deltaTime);
                if (sealTimer <= 0f) DestroySealVisual();
            }
        }

        private void OnDestroy() => DestroySealVisual();

        private void EnsureSealVisual()
        {
            // This guard stops a refreshed seal from spawning a second ring.
            if (sealVisual != null) return;
            sealVisual = new GameObject("BPSealVisual");
            sealVisual.transform.SetParent(transform, false);
            sealVisual.transform.localPosition = Vector3.zero;

            SpriteRenderer parentSprite = GetComponentInChildren<SpriteRenderer>();
            int sortingLayerId = parentSprite != null ? parentSprite.sortingLayerID : 0;
            // The ring is drawn five sorting orders above the player's sprite so it is not hidden
            // behind it. Without a sprite it falls back to layer 0, order 5.
            int sortingOrder = parentSprite != null ? parentSprite.sortingOrder + 5 : 5;

            GameObject circleObject = new GameObject("SealCircle");
            circleObject.transform.SetParent(sealVisual.transform, false);
            LineRenderer circle = circleObject.AddComponent<LineRenderer>();
            // Local-space points make the ring move with its parent instead of staying where it
            // was drawn.
            circle.useWorldSpace = false;
            circle.loop = true;
            int segments = 48;
            circle.positionCount = segments;
            circle.startWidth = 0.07f;
            circle.endWidth = 0.07f;
            circle.material = new Material(Shader.Find("Sprites/Default"));
            circle.startColor = new Color(0.6f, 0f, 1f, 0.9f);
            circle.endColor = new Color(0.6f, 0f, 1f, 0.9f);
            circle.sortingLayerID = sortingLayerId;
            circle.sortingOrder = sortingOrder;
            for (int i = 0; i < segments; i++)
            {
                // The ring uses 48 evenly spaced points on a radius of 1.15 local units, and loop
                // joins the last point back to the first.
                float angle = 2f * Mathf.PI * i / segments;
                circle.SetPosition(i, new Vector3(Mathf.Cos(angle) * 1.15f, Mathf.Sin(angle) * 1.15f, 0f));
            }
            sealVisual.AddComponent<BPSealVisualPulse>().Init(new Color(0.6f, 0f, 1f, 0.9f));
        }

        private void DestroySealVisual()
        {
            if (sealVisual != null) Destroy(sealVisual);
            sealVisual = null;
        }
    }

    public class BPSealVisualPulse : MonoBehaviour
    {
        private LineRenderer[] lines;
        private Color baseColor;
        private float seed;

        public void Init(Color color)
        {
            baseColor = color;
            seed = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            lines = GetComponentsInChildren<LineRenderer>();
        }

        private void Update()
        {
            // If Init has not run yet or found no renderers, the search is repeated here.
            if (lines == null || lines.Length == 0) lines = GetComponentsInChildren<LineRenderer>();

            Transform parent = transform.parent;
            // pulse swings between 0.9 and 1.0. The seed offsets each ring so that several rings
            // do not pulse in step.
            float pulse = 0.95f + Mathf.Sin(Time.time * 6f + seed) * 0.05f;
            if (parent != null)
            {
                Vector3 s = parent.lossyScale;
                // Dividing by the parent's world scale keeps the ring at roughly the same world
                // size when the player grows or shrinks. The 0.001 floor avoids dividing by zero.
                // Example: a parent scale of 2 with pulse 1 gives a local scale of 0.5.
                float invX = 1f / Mathf.Max(0.001f, Mathf.Abs(s.x));
                float invY = 1f / Mathf.Max(0.001f, Mathf.Abs(s.y));
                transform.localScale = new Vector3(pulse * invX, pulse * invY, 1f);
            }
            else
            {
                transform.localScale = Vector3.one * pulse;
            }

            Color c = baseColor;
            // The alpha factor runs from 0.4 to 0.9, so with a base alpha of 0.9 the ring fades
            // between 0.36 and 0.81.
            c.a = baseColor.a * (0.65f + Mathf.Sin(Time.time * 9f + seed) * 0.25f);
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i] == null) continue;
                lines[i].startColor = c;
                lines[i].endColor = c;
            }
        }
    }
}
