/*
 * Gives a player a timed crit block. ActivateCritBlockFromRPC starts a 0.6 s window during which
 * Update holds the Block's sinceBlock at zero. It also shows a pulsing gold hexagon, drawn by a
 * child LineRenderer, that fades over the same 0.6 s. State is cleared at point start and on
 * revive, and the ring is hidden while the player is dead. Crit chance scales with stackCount
 * through GetCritChance, which this class itself does not read. Handlers subscribed in Start are
 * removed in OnDestroy.
 */
using System.Collections;
using UnboundLib;
using UnboundLib.GameModes;
using UnityEngine;

namespace DalbeVel.Effects
{
    public class ExtendedGuardMono : MonoBehaviour
    {
        // =====================================================================
        // КОНСТАНТЫ И ЗАКЛАДКИ
        // =====================================================================
        private const float BASE_CRIT_CHANCE = 0.25f;
        private const float CRIT_CHANCE_PER_STACK = 0.15f;
        private const float MAX_CRIT_CHANCE = 0.75f;
        private const float CRIT_BLOCK_DURATION = 0.6f;
        private const float CRIT_VISUAL_DURATION = 0.6f;

        /// <summary>
        /// Number of copies held; AddStack and RemoveStack change it by one, with no floor.
        /// </summary>
        public int stackCount = 1;

        // =====================================================================
        // ПЕРЕМЕННЫЕ СОСТОЯНИЯ
        // =====================================================================
        private Player player;
        private Block block;
        private CharacterData data;

        /// <summary>
        /// Kept in a field so OnDestroy can unsubscribe the same delegate instance that Start
        /// added.
        /// </summary>
        private System.Action<BlockTrigger.BlockTriggerType> blockAction;

        private float critVisualTimer = 0f;
        private bool isCritBlock = false;
        private float critBlockTimer = 0f;

        private GameObject critVisual;
        private LineRenderer critRenderer;

        // =====================================================================
        // ЖИЗНЕННЫЙ ЦИКЛ И ЛОГИКА
        // =====================================================================
        private void Start()
        {
            player = GetComponent<Player>();
            block = GetComponent<Block>();
            data = GetComponent<CharacterData>();

            blockAction = OnBlock;
            block.BlockAction += blockAction;

            CreateCritVisual();

            // Registers with the game mode so every point start clears any crit window or visible
            // ring carried over from the last point.
            GameModeManager.AddHook(GameModeHooks.HookPointStart, OnPointStart);

            if (data.healthHandler != null)
            {
                data.healthHandler.reviveAction += OnRevive;
            }
        }

        private void OnRevive()
        {
            ResetState();
        }

        private IEnumerator OnPointStart(IGameModeHandler gm)
        {
            ResetState();
            yield break;
        }

        public float GetCritChance()
        {
            // Example: 1 stack gives 0.25, 3 stacks give 0.25 + 2 × 0.15 = 0.55, and 5 stacks give
            // 0.85, capped to 0.75; with 0 stacks the result is 0.10.
            float effectiveChance = BASE_CRIT_CHANCE + ((stackCount - 1) * CRIT_CHANCE_PER_STACK);
            return Mathf.Min(effectiveChance, MAX_CRIT_CHANCE);
        }

        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
        }

        // =====================================================================
        // УНИВЕРСАЛЬНЫЙ КРИТ-МЕТОД СИНХРОНИЗАЦИИ ЧЕРЕЗ RPC
        // =====================================================================
        public void ActivateCritBlockFromRPC()
        {
            // Restarting the timer at zero means a second activation inside the window extends it
            // to a full 0.6 s from now.
            isCritBlock = true;
            critBlockTimer = 0f;
            ShowCritVisual();
        }

        private void Update()
        {
            if (player == null || data == null) return;

            // A dead player's window does not advance; the ring is hidden, but isCritBlock and its
            // timer stay as they are until the next reset.
            if (data.dead)
            {
                HideCritVisual();
                return;
            }

            if (isCritBlock)
            {
                // The window advances by TimeHandler.deltaTime, whereas the ring below counts down
                // with Time.deltaTime.
                critBlockTimer += TimeHandler.deltaTime;

                if (critBlockTimer < CRIT_BLOCK_DURATION)
                {
                    // Resetting sinceBlock every frame makes the block read as having just
                    // happened for as long as the window lasts.
                    block.sinceBlock = 0f;
                }
                else
                {
                    isCritBlock = false;
                }
            }

            if (critVisualTimer > 0f)
            {
                critVisualTimer -= Time.deltaTime;
                UpdateCritVisual();

                if (critVisualTimer <= 0f)
                {
                    HideCritVisual();
                }
            }
        }

        private void ResetState()
        {
            isCritBlock = false;
            critVisualTimer = 0f;
            critBlockTimer = 0f;
            HideCritVisual();
        }

        private void CreateCritVisual()
        {
            critVisual = new GameObject("ExtendedGuardCrit");
            critVisual.transform.SetParent(transform);
            critVisual.transform.localPosition = Vector3.zero;

            critRenderer = critVisual.AddComponent<LineRenderer>();
            critRenderer.useWorldSpace = false;
            critRenderer.loop = true;
            critRenderer.startWidth = 0.2f;
            critRenderer.endWidth = 0.2f;
            critRenderer.positionCount = 6;
            critRenderer.material = new Material(Shader.Find("Sprites/Default"));
            critRenderer.sortingLayerName = "MostFront";
            critRenderer.sortingOrder = 100;

            for (int i = 0; i < 6; i++)
            {
                // Six vertices at 60° steps, offset by −90° so the first vertex sits directly
                // below the centre; UpdateCritVisual rescales this unit hexagon each frame.
                float angle = i / 6f * Mathf.PI * 2 - Mathf.PI / 2;
                critRenderer.SetPosition(i, new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0));
            }

            critVisual.SetActive(false);
        }

        private void ShowCritVisual()
        {
            critVisualTimer = CRIT_VISUAL_DURATION;
            if (critVisual != null) critVisual.SetActive(true);
        }

        private void UpdateCritVisual()
        {
            if (critRenderer == null) return;

            // progress runs from 1 at activation down to 0 at expiry, so alpha falls from 1 to 0.3
            // and width from 0.25 to 0.1; halfway gives alpha 0.65 and width 0.175.
            float progress = critVisualTimer / CRIT_VISUAL_DURATION;
            // Radius oscillates between 1.275 and 1.725 around 1.5, at 15 radians per second of
            // Time.time.
            float pulse = 1f + Mathf.Sin(Time.time * 15f) * 0.15f;
            float radius = 1.5f * pulse;

            for (int i = 0; i < 6; i++)
            {
                float angle = i / 6f * Mathf.PI * 2 - Mathf.PI / 2;
                critRenderer.SetPosition(i, new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0));
            }

            float alpha = Mathf.Lerp(0.3f, 1f, progress);
            Color color = new Color(1f, 0.85f, 0.2f, alpha);
            critRenderer.startColor = color;
            critRenderer.endColor = color;

            float width = Mathf.Lerp(0.1f, 0.25f, progress);
            critRenderer.startWidth = width;
            critRenderer.endWidth = width;
        }

        private void HideCritVisual()
        {
            if (critVisual != null) critVisual.SetActive(false);
        }

        public void AddStack() => stackCount++;
        public void RemoveStack() => stackCount--;

        private void OnDestroy()
        {
            if (block != null && blockAction != null)
            {
                block.BlockAction -= blockAction;
            }

            if (data != null && data.healthHandler != null)
            {
                data.healthHandler.reviveAction -= OnRevive;
            }

            GameModeManager.RemoveHook("PointStart", OnPointStart);

            // The ring is a child GameObject created in Start, so it is destroyed explicitly along
            // with the component.
            if (critVisual != null) Destroy(critVisual);
        }
    }
}
