/*
 * Builds the on-screen effects and the stat buff for a blood-pact mechanic. The mark visual pulses
 * its child line renderers and, once a reveal period has passed, hides itself on clients that do
 * not control the marked owner. The bonus-damage and overdraw visuals are spawned by static Play
 * methods. Each creates a GameObject at a player, adds sprite children from generated textures
 * cached in static fields, follows that player every frame and destroys itself when its timer runs
 * out. The overdraw visual tracks one Active instance per player id in a static map, and every
 * Play call cancels that instance first. The buff effect reads stack counters from a BloodPactMono
 * on the same object and turns them into reversible stat modifiers and a regeneration change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using DalbeVel.MonoBehaviours;
using ClassesManagerReborn.Util;
using Photon.Pun;
using Photon.Realtime;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using ModdingUtils;
using ModdingUtils.MonoBehaviours;
using ModdingUtils.Extensions;
using ModdingUtils.Utils;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.UI;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Drives a pulsing mark made of the LineRenderers found under this object; Init should be
    /// called right after the children are in place.
    /// </summary>
    public class BloodPactMarkVisual : MonoBehaviour
    {
        private LineRenderer[] lines;
        /// <summary>
        /// Colors the renderers had when cached, so each frame's alpha factor multiplies the
        /// original color instead of the previous frame's result, which would fade the lines toward
        /// zero.
        /// </summary>
        private Color[] lineBaseColors;
        private int ownerID = -1;
        private Color baseColor;
        private float seed;
        private float createdAt;
        /// <summary>
        /// Seconds every client may see the mark before it is hidden from non-owners; 10 is used
        /// only if Init never sets it.
        /// </summary>
        private float publicRevealDuration = 10f;
        /// <summary>
        /// Latch that stops UpdateVisibility from rechecking once the renderers are turned off;
        /// nothing in this class turns them back on.
        /// </summary>
        private bool hiddenForNonOwner;

        /// <summary>
        /// Resets the reveal clock to now, so calling Init again restarts the public period.
        /// </summary>
        public void Init(Color color, int ownerID, float publicRevealDuration)
        {
            baseColor = color;
            this.ownerID = ownerID;
            this.publicRevealDuration = publicRevealDuration;
            createdAt = Time.time;
            hiddenForNonOwner = false;
            // Random phase keeps several marks from pulsing in step.
            seed = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            lines = GetComponentsInChildren<LineRenderer>();
            CacheLineColors();
        }

        private void Update()
        {
            // Retries the child lookup when Init found no renderers or was never called, for
            // example when the lines are added after Init.
            if (lines == null || lines.Length == 0)
            {
                lines = GetComponentsInChildren<LineRenderer>();
                CacheLineColors();
            }

            // Scale swings between 0.87 and 0.97 about 0.56 times a second.
            float pulse = 0.92f + Mathf.Sin(Time.time * 3.5f + seed) * 0.05f;
            transform.localScale = Vector3.one * pulse;

            // Alpha factor swings between 0.78 and 0.98, faster than the scale pulse.
            float alpha = 0.88f + Mathf.Sin(Time.time * 5f + seed) * 0.1f;
            UpdateVisibility();
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i] == null)
                    continue;

                // Falls back to the Init color when the cache is missing or shorter than the
                // renderer array.
                Color color = lineBaseColors != null && i < lineBaseColors.Length ? lineBaseColors[i] : baseColor;
                // Color is a struct, so this scales only the local copy, not the cached base.
                color.a *= alpha;
                lines[i].startColor = color;
                lines[i].endColor = color;
            }
        }

        private void UpdateVisibility()
        {
            // Nothing happens during the reveal period or after the mark is already hidden.
            if (hiddenForNonOwner || Time.time - createdAt < publicRevealDuration)
                return;

            Player owner = BloodPactMono.FindPlayer(ownerID);
            // The mark stays visible offline, when the owner id is not found, when the owner has
            // no photon view, and on the client that owns the owner's view.
            bool ownerIsLocal = PhotonNetwork.OfflineMode || owner == null || owner.data?.view == null || owner.data.view.IsMine;
            if (ownerIsLocal)
                return;

            SetRenderersEnabled(false);
            hiddenForNonOwner = true;
        }

        private void SetRenderersEnabled(bool enabled)
        {
            // The true argument includes inactive children, so renderers that are switched off now
            // are also covered.
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] != null)
                    renderers[i].enabled = enabled;
            }
        }

        /// <summary>
        /// Snapshot of each line's current startColor; null entries take the Init color so indexes
        /// stay aligned with lines.
        /// </summary>
        private void CacheLineColors()
        {
            if (lines == null)
            {
                lineBaseColors = null;
                return;
            }

            lineBaseColors = new Color[lines.Length];
            for (int i = 0; i < lines.Length; i++)
                lineBaseColors[i] = lines[i] != null ? lines[i].startColor : baseColor;
        }
    }

    /// <summary>
    /// Short sprite burst that follows a player: a 0.5 s inward windup or a 0.32 s outward impact,
    /// chosen by which static Play method created it.
    /// </summary>
    public class BloodPactBonusDamageVisual : MonoBehaviour
    {
        private const float WindupDuration = 0.5f;
        private const float ImpactDuration = 0.32f;
        /// <summary>
        /// Index 0 is always the core and later entries are the shards in creation order; the
        /// update methods depend on this layout to tell them apart.
        /// </summary>
        private readonly List<SpriteRenderer> sprites = new List<SpriteRenderer>();
        /// <summary>
        /// Textures are built once on first use and shared by every instance.
        /// </summary>
        private static Sprite diamondSprite;
        private static Sprite circleSprite;

        private Player target;
        private float timer;
        private bool impact;

        public static void PlayWindup(Player target)
        {
            if (target == null)
                return;

            GameObject gameObject = new GameObject("BloodPactBonusDamageWindup");
            gameObject.transform.position = target.transform.position;
            BloodPactBonusDamageVisual visual = gameObject.AddComponent<BloodPactBonusDamageVisual>();
            visual.Init(target, false);
        }

        public static void PlayImpact(Player target)
        {
            if (target == null)
                return;

            GameObject gameObject = new GameObject("BloodPactBonusDamageImpact");
            gameObject.transform.position = target.transform.position;
            BloodPactBonusDamageVisual visual = gameObject.AddComponent<BloodPactBonusDamageVisual>();
            visual.Init(target, true);
        }

        /// <summary>
        /// The mode is fixed here and never changes, so one instance plays only one of the two
        /// animations.
        /// </summary>
        private void Init(Player targetPlayer, bool impactEffect)
        {
            target = targetPlayer;
            impact = impactEffect;

            if (impact)
                CreateImpact();
            else
                CreateWindup();
        }

        private void CreateWindup()
        {
            // Core sits at sorting order 220, below the shards at 230 to 235.
            AddSprite("Core", circleSprite ?? (circleSprite = CreateCircleSprite()), Vector3.zero, Vector3.one * 0.65f, new Color(1f, 0.04f, 0.02f, 0.24f), 220);
            for (int i = 0; i < 6; i++)
            {
                float angle = Mathf.PI * 2f * i / 6f;
                Vector3 localPosition = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * 1.1f;
                // Shards alternate red and orange; the 1.1 radius is only a starting value,
                // because UpdateWindup places them again on the first frame.
                SpriteRenderer shard = AddSprite("BloodShard_" + i, diamondSprite ?? (diamondSprite = CreateDiamondSprite()), localPosition, Vector3.one * 0.34f, i % 2 == 0 ? new Color(1f, 0.05f, 0.02f, 0.95f) : new Color(1f, 0.62f, 0.05f, 0.9f), 230 + i);
                // Turns each diamond to point along its spoke.
                shard.transform.rotation = Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg);
            }
        }

        private void CreateImpact()
        {
            AddSprite("ImpactCore", circleSprite ?? (circleSprite = CreateCircleSprite()), Vector3.zero, Vector3.one * 1.15f, new Color(1f, 0.03f, 0.02f, 0.45f), 240);
            for (int i = 0; i < 10; i++)
            {
                float angle = Mathf.PI * 2f * i / 10f;
                Vector3 localPosition = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * 0.25f;
                SpriteRenderer shard = AddSprite("ImpactShard_" + i, diamondSprite ?? (diamondSprite = CreateDiamondSprite()), localPosition, Vector3.one * 0.42f, i % 2 == 0 ? new Color(1f, 0.02f, 0.02f, 1f) : new Color(1f, 0.75f, 0.08f, 0.95f), 250 + i);
                shard.transform.rotation = Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg);
            }
        }

        /// <summary>
        /// Passing false to SetParent keeps the given position and scale relative to this effect,
        /// so the sprite moves and rotates with it.
        /// </summary>
        private SpriteRenderer AddSprite(string name, Sprite sprite, Vector3 localPosition, Vector3 scale, Color color, int sortingOrder)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.SetParent(transform, false);
            gameObject.transform.localPosition = localPosition;
            gameObject.transform.localScale = scale;

            SpriteRenderer renderer = gameObject.AddComponent<SpriteRenderer>();
            renderer.sprite = sprite;
            renderer.color = color;
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = sortingOrder;
            sprites.Add(renderer);
            return renderer;
        }

        private void Update()
        {
            // Removes the effect at once if the player is gone or dead, ending the animation
            // early.
            if (target == null || target.data == null || target.data.dead)
            {
                Destroy(gameObject);
                return;
            }

            // Follows the player's position; Play only set the starting position.
            transform.position = target.transform.position;
            timer += Time.deltaTime;

            if (impact)
                UpdateImpact();
            else
                UpdateWindup();
        }

        private void UpdateWindup()
        {
            float t = Mathf.Clamp01(timer / WindupDuration);
            // Spins the whole burst from 0 to 130 degrees over the windup.
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(0f, 130f, t));

            for (int i = 0; i < sprites.Count; i++)
            {
                SpriteRenderer renderer = sprites[i];
                if (renderer == null)
                    continue;

                if (i == 0)
                {
                    renderer.transform.localScale = Vector3.one * Mathf.Lerp(0.35f, 1.05f, t);
                    Color color = renderer.color;
                    color.a = Mathf.Lerp(0.18f, 0.5f, t);
                    renderer.color = color;
                    continue;
                }

                // Sprite i is shard i minus 1, so this repeats the spoke angle used when it was
                // created.
                float angle = (i - 1) * Mathf.PI * 2f / 6f;
                // Shards move inward from radius 1.25 to 0.38 as they grow and become opaque; at t
                // = 0.5 the radius is 0.815.
                float radius = Mathf.Lerp(1.25f, 0.38f, t);
                renderer.transform.localPosition = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * radius;
                renderer.transform.localScale = Vector3.one * Mathf.Lerp(0.28f, 0.52f, t);
                Color tint = renderer.color;
                tint.a = Mathf.Lerp(0.35f, 1f, t);
                renderer.color = tint;
            }

            if (timer >= WindupDuration)
                Destroy(gameObject);
        }

        private void UpdateImpact()
        {
            float t = Mathf.Clamp01(timer / ImpactDuration);
            // Ease-out curve: t = 0.5 gives 0.75, so the burst expands fast at first and then
            // slows.
            float eased = 1f - Mathf.Pow(1f - t, 2f);

            for (int i = 0; i < sprites.Count; i++)
            {
                SpriteRenderer renderer = sprites[i];
                if (renderer == null)
                    continue;

                if (i == 0)
                {
                    // Core grows from 0.7 to 1.8 along the eased curve, while its alpha fades
                    // linearly to zero.
                    renderer.transform.localScale = Vector3.one * Mathf.Lerp(0.7f, 1.8f, eased);
                    Color core = renderer.color;
                    core.a = Mathf.Lerp(0.55f, 0f, t);
                    renderer.color = core;
                    continue;
                }

                float angle = (i - 1) * Mathf.PI * 2f / 10f;
                float radius = Mathf.Lerp(0.25f, 1.55f, eased);
                renderer.transform.localPosition = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * radius;
                // Scale and alpha follow plain t rather than eased, so the shards shrink and fade
                // at a steady rate while flying outward.
                renderer.transform.localScale = Vector3.one * Mathf.Lerp(0.5f, 0.08f, t);
                Color tint = renderer.color;
                tint.a = Mathf.Lerp(1f, 0f, t);
                renderer.color = tint;
            }

            if (timer >= ImpactDuration)
                Destroy(gameObject);
        }

        /// <summary>
        /// Soft diamond: alpha falls off with L1 distance from the center over 15.36 pixels. The
        /// pixels nearest the center are at distance 1, giving alpha about 0.93, and the corners
        /// clamp to 0. At 32 pixels per unit the sprite is one world unit wide.
        /// </summary>
        private static Sprite CreateDiamondSprite()
        {
            Texture2D texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[32 * 32];
            Vector2 center = new Vector2(15.5f, 15.5f);

            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    float distance = (Mathf.Abs(x - center.x) + Mathf.Abs(y - center.y)) / 15.36f;
                    float alpha = Mathf.Clamp01(1f - distance);
                    pixels[y * 32 + x] = new Color(1f, 1f, 1f, alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 32f);
        }

        /// <summary>
        /// Round glow: alpha is 1 minus the Euclidean distance divided by 16, then squared. A pixel
        /// 8 pixels from the center gets 0.5 squared, which is 0.25, so the edge is softer than a
        /// linear falloff.
        /// </summary>
        private static Sprite CreateCircleSprite()
        {
            Texture2D texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[32 * 32];
            Vector2 center = new Vector2(15.5f, 15.5f);

            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    float distance = Vector2.Distance(new Vector2(x, y), center) / 16f;
                    float alpha = Mathf.Clamp01(1f - distance);
                    pixels[y * 32 + x] = new Color(1f, 1f, 1f, alpha * alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 32f);
        }
    }

    /// <summary>
    /// Ring-and-shard effect around a player in three modes: Active is a shrinking countdown ring
    /// with a warning icon for a given duration, Success is a 0.42 s green burst and Fail is a 0.34
    /// s red collapse.
    /// </summary>
    public class BloodPactOverdrawVisual : MonoBehaviour
    {
        private enum Mode
        {
            Active,
            Success,
            Fail
        }

        /// <summary>
        /// Holds only Active instances; Success and Fail are never registered, so Cancel cannot
        /// remove them.
        /// </summary>
        private static readonly Dictionary<int, BloodPactOverdrawVisual> activeByPlayer = new Dictionary<int, BloodPactOverdrawVisual>();
        private readonly List<SpriteRenderer> sprites = new List<SpriteRenderer>();
        private static Sprite squareSprite;
        private static Sprite shardSprite;

        private Player target;
        private Mode mode;
        private float timer;
        private float duration;
        /// <summary>
        /// Copy of the id taken at Init, so OnDestroy can clear the map even after target is gone.
        /// </summary>
        private int playerID = -1;
        /// <summary>
        /// The ring is a LineRenderer and is not in the sprites list.
        /// </summary>
        private LineRenderer ring;

        public static void PlayActive(Player target, float duration)
        {
            if (target == null)
                return;

            // Removes the player's previous Active visual before the new one is registered.
            Cancel(target);
            GameObject gameObject = new GameObject("BloodPactOverdrawActive");
            gameObject.transform.position = target.transform.position;
            BloodPactOverdrawVisual visual = gameObject.AddComponent<BloodPactOverdrawVisual>();
            visual.Init(target, Mode.Active, duration);
            activeByPlayer[target.playerID] = visual;
        }

        public static void PlaySuccess(Player target)
        {
            if (target == null)
                return;

            // Cancelling first means success replaces a running countdown instead of drawing over
            // it.
            Cancel(target);
            GameObject gameObject = new GameObject("BloodPactOverdrawSuccess");
            gameObject.transform.position = target.transform.position;
            BloodPactOverdrawVisual visual = gameObject.AddComponent<BloodPactOverdrawVisual>();
            visual.Init(target, Mode.Success, 0.42f);
        }

        public static void PlayFail(Player target)
        {
            if (target == null)
                return;

            Cancel(target);
            GameObject gameObject = new GameObject("BloodPactOverdrawFail");
            gameObject.transform.position = target.transform.position;
            BloodPactOverdrawVisual visual = gameObject.AddComponent<BloodPactOverdrawVisual>();
            visual.Init(target, Mode.Fail, 0.34f);
        }

        public static void Cancel(Player target)
        {
            if (target == null)
                return;

            if (activeByPlayer.TryGetValue(target.playerID, out BloodPactOverdrawVisual visual) && visual != null)
                Destroy(visual.gameObject);
            // Removes the entry even when the stored visual was already destroyed, so no stale
            // entry is left behind.
            activeByPlayer.Remove(target.playerID);
        }

        private void Init(Player targetPlayer, Mode visualMode, float visualDuration)
        {
            target = targetPlayer;
            playerID = target != null ? target.playerID : -1;
            mode = visualMode;
            // Keeps durations at 0.1 s or more, which prevents division by zero in the timer
            // fractions; a duration of 0 becomes 0.1.
            duration = Mathf.Max(0.1f, visualDuration);

            CreateRing(mode == Mode.Success ? new Color(0.2f, 1f, 0.28f, 0.92f) : new Color(1f, 0.03f, 0.02f, 0.94f), mode == Mode.Active ? 0.1f : 0.13f);
            // Active holds sprites 0 to 7 as shards plus 8 and 9 for the icon; Success and Fail
            // hold 12 shards and no icon.
            int shardCount = mode == Mode.Active ? 8 : 12;
            for (int i = 0; i < shardCount; i++)
            {
                float angle = Mathf.PI * 2f * i / shardCount;
                // Active shards start outside the ring; burst shards start near the center.
                float radius = mode == Mode.Active ? 1.38f : 0.35f;
                Vector3 localPosition = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * radius;
                Color color = mode == Mode.Success
                    ? (i % 2 == 0 ? new Color(0.2f, 1f, 0.28f, 0.95f) : new Color(1f, 0.78f, 0.1f, 0.9f))
                    : (i % 2 == 0 ? new Color(1f, 0.02f, 0.02f, 0.95f) : new Color(0.45f, 0f, 0f, 0.9f));
                SpriteRenderer shard = AddSprite("OverdrawShard_" + i, shardSprite ?? (shardSprite = CreateShardSprite()), localPosition, Vector3.one * 0.35f, color, 260 + i);
                shard.transform.rotation = Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg);
            }
            if (mode == Mode.Active)
                CreateDangerIcon();
        }

        /// <summary>
        /// Must run after mode is set, because the starting radius depends on it.
        /// </summary>
        private void CreateRing(Color color, float width)
        {
            GameObject gameObject = new GameObject("OverdrawRing");
            gameObject.transform.SetParent(transform, false);
            ring = gameObject.AddComponent<LineRenderer>();
            ring.useWorldSpace = false;
            ring.loop = true;
            // 72 points closed into a loop, one every 5 degrees, placed in local space so the ring
            // moves with this object.
            ring.positionCount = 72;
            ring.startWidth = width;
            ring.endWidth = width;
            ring.material = new Material(Shader.Find("Sprites/Default"));
            ring.startColor = color;
            ring.endColor = color;
            ring.sortingLayerName = "MostFront";
            ring.sortingOrder = 258;
            DrawRing(mode == Mode.Active ? 1.32f : 0.45f);
        }

        private void CreateDangerIcon()
        {
            Sprite square = squareSprite ?? (squareSprite = CreateSquareSprite());
            // The bar and dot together draw an exclamation mark above the player; their order
            // matters because UpdateActive tells them apart by index.
            AddSprite("OverdrawBangBar", square, new Vector3(0f, 1.48f, 0f), new Vector3(0.12f, 0.34f, 1f), new Color(1f, 0.02f, 0.02f, 0.98f), 280);
            AddSprite("OverdrawBangDot", square, new Vector3(0f, 1.18f, 0f), new Vector3(0.13f, 0.13f, 1f), new Color(1f, 0.78f, 0.08f, 0.98f), 281);
        }

        private SpriteRenderer AddSprite(string name, Sprite sprite, Vector3 localPosition, Vector3 scale, Color color, int sortingOrder)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.SetParent(transform, false);
            gameObject.transform.localPosition = localPosition;
            gameObject.transform.localScale = scale;

            SpriteRenderer renderer = gameObject.AddComponent<SpriteRenderer>();
            renderer.sprite = sprite;
            renderer.color = color;
            renderer.sortingLayerName = "MostFront";
            renderer.sortingOrder = sortingOrder;
            sprites.Add(renderer);
            return renderer;
        }

        private void Update()
        {
            // Unlike the bonus-damage visual, this one also keeps running while the player is
            // dead, as long as the player data exists.
            if (target == null || target.data == null)
            {
                Destroy(gameObject);
                return;
            }

            transform.position = target.transform.position;
            timer += Time.deltaTime;

            switch (mode)
            {
                case Mode.Active:
                    UpdateActive();
                    break;
                case Mode.Success:
                    UpdateSuccess();
                    break;
                case Mode.Fail:
                    UpdateFail();
                    break;
            }
        }

        private void UpdateActive()
        {
            // Countdown fraction: with a 2 s duration, 1 s in gives 0.5.
            float fillT = Mathf.Clamp01(timer / duration);
            float pulse = 1f + Mathf.Sin(Time.time * 16f) * 0.035f;
            // The ring shrinks from 1.32 to 0.42 with a 3.5 percent jitter; at fillT 0.5 the base
            // radius is 0.87.
            float radius = Mathf.Lerp(1.32f, 0.42f, fillT) * pulse;
            DrawRing(radius);

            // Green fades from 0.08 to 0 and alpha from 0.95 to 0.55 as the countdown fills, while
            // the line thins from 0.11 to 0.06.
            Color ringColor = new Color(1f, Mathf.Lerp(0.08f, 0f, fillT), 0.02f, Mathf.Lerp(0.95f, 0.55f, fillT));
            ring.startColor = ringColor;
            ring.endColor = ringColor;
            ring.startWidth = Mathf.Lerp(0.11f, 0.06f, fillT);
            ring.endWidth = ring.startWidth;

            // Only the first eight sprites are orbiting shards; the rest are icon parts.
            int shardCount = Mathf.Min(8, sprites.Count);
            for (int i = 0; i < shardCount; i++)
            {
                SpriteRenderer shard = sprites[i];
                if (shard == null)
                    continue;

                // Shards orbit 0.14 outside the shrinking ring, turning at 1.8 radians a second.
                float angle = (Mathf.PI * 2f * i / shardCount) + Time.time * 1.8f;
                shard.transform.localPosition = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * (radius + 0.14f);
                shard.transform.localScale = Vector3.one * Mathf.Lerp(0.3f, 0.48f, fillT);
                Color color = shard.color;
                color.a = Mathf.Lerp(0.8f, 1f, 1f - Mathf.Abs(Mathf.Sin(Time.time * 8f + i)));
                shard.color = color;
            }

            for (int i = shardCount; i < sprites.Count; i++)
            {
                SpriteRenderer icon = sprites[i];
                if (icon == null)
                    continue;

                float danger = 0.85f + Mathf.Sin(Time.time * 12f) * 0.15f;
                // Each frame scales from the fixed base size, so the danger pulse between 0.7 and
                // 1.0 does not build up.
                icon.transform.localScale = (i == shardCount ? new Vector3(0.12f, 0.34f, 1f) : new Vector3(0.13f, 0.13f, 1f)) * danger;
            }

            if (timer >= duration)
                Destroy(gameObject);
        }

        private void UpdateSuccess()
        {
            float t = Mathf.Clamp01(timer / duration);
            float eased = 1f - Mathf.Pow(1f - t, 2f);
            // The ring expands from 0.45 to 1.75 along an ease-out curve while it fades.
            DrawRing(Mathf.Lerp(0.45f, 1.75f, eased));

            Color ringColor = new Color(0.15f, 1f, 0.28f, Mathf.Lerp(0.95f, 0f, t));
            ring.startColor = ringColor;
            ring.endColor = ringColor;
            UpdateBurstSprites(t, eased, 0.35f, 1.65f, new Color(0.2f, 1f, 0.28f, 1f));

            if (timer >= duration)
                Destroy(gameObject);
        }

        private void UpdateFail()
        {
            float t = Mathf.Clamp01(timer / duration);
            // Squaring t starts the collapse slowly and speeds it up toward the end.
            float collapse = t * t;
            DrawRing(Mathf.Lerp(0.8f, 0.08f, collapse));

            Color ringColor = new Color(0.42f, 0f, 0f, Mathf.Lerp(1f, 0f, t));
            ring.startColor = ringColor;
            ring.endColor = ringColor;
            // Shards fall inward from 0.9 to 0.05, the reverse of the success burst.
            UpdateBurstSprites(t, collapse, 0.9f, 0.05f, new Color(0.55f, 0f, 0f, 1f));

            if (timer >= duration)
                Destroy(gameObject);
        }

        /// <summary>
        /// Used only by Success and Fail, where every sprite is a shard, so all of them are spread
        /// evenly around the circle.
        /// </summary>
        private void UpdateBurstSprites(float t, float eased, float startRadius, float endRadius, Color tint)
        {
            for (int i = 0; i < sprites.Count; i++)
            {
                SpriteRenderer shard = sprites[i];
                if (shard == null)
                    continue;

                float angle = Mathf.PI * 2f * i / sprites.Count;
                float radius = Mathf.Lerp(startRadius, endRadius, eased);
                shard.transform.localPosition = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * radius;
                shard.transform.localScale = Vector3.one * Mathf.Lerp(0.5f, 0.08f, t);
                // Even shards take the tint; odd shards keep the color they were created with, and
                // only their alpha changes.
                Color color = i % 2 == 0 ? tint : shard.color;
                color.a = Mathf.Lerp(1f, 0f, t);
                shard.color = color;
            }
        }

        /// <summary>
        /// Does nothing before CreateRing has made the ring.
        /// </summary>
        private void DrawRing(float radius)
        {
            if (ring == null)
                return;

            for (int i = 0; i < ring.positionCount; i++)
            {
                float angle = Mathf.PI * 2f * i / ring.positionCount;
                ring.SetPosition(i, new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f));
            }
        }

        private void OnDestroy()
        {
            // Removes the entry only if it still points to this instance. Destroy is deferred, so
            // a replaced visual that dies after PlayActive has registered its successor must not
            // remove the successor.
            if (playerID >= 0 && activeByPlayer.TryGetValue(playerID, out BloodPactOverdrawVisual visual) && visual == this)
                activeByPlayer.Remove(playerID);
        }

        /// <summary>
        /// A 1x1 pixel region at 1 pixel per unit gives a one-unit square, so the localScale given
        /// in CreateDangerIcon is its size in world units.
        /// </summary>
        private static Sprite CreateSquareSprite()
        {
            return Sprite.Create(Texture2D.whiteTexture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 1f);
        }

        /// <summary>
        /// Same soft-diamond texture as the bonus-damage shards, but cached separately.
        /// </summary>
        private static Sprite CreateShardSprite()
        {
            Texture2D texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[32 * 32];
            Vector2 center = new Vector2(15.5f, 15.5f);

            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    float distance = (Mathf.Abs(x - center.x) + Mathf.Abs(y - center.y)) / 15.36f;
                    float alpha = Mathf.Clamp01(1f - distance);
                    pixels[y * 32 + x] = new Color(1f, 1f, 1f, alpha);
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 32f);
        }
    }

    /// <summary>
    /// Turns the BloodPactMono stack counters into reversible stat modifiers and adds regeneration
    /// directly to the HealthHandler, adding only what changed.
    /// </summary>
    public class BloodPactBuffEffect : ReversibleEffect
    {
        private BloodPactMono mono;
        private HealthHandler healthHandler;
        /// <summary>
        /// The -1 values never match a real stack count, so the first active frame always rebuilds.
        /// </summary>
        private int lastEdge = -1;
        private int lastTempo = -1;
        private int lastRush = -1;
        private int lastSurge = -1;
        private int lastFlow = -1;
        private int lastGuard = -1;
        private int lastLeech = -1;
        private int lastMend = -1;
        /// <summary>
        /// Regeneration this effect has added so far, so it can later be adjusted or removed
        /// without touching regeneration from other sources.
        /// </summary>
        private float appliedRegen = 0f;

        public override void OnAwake()
        {
            // Sets the base class life count to int.MaxValue so that a life limit is effectively
            // never reached.
            SetLivesToEffect(int.MaxValue);
        }

        public override void OnStart()
        {
            // The base class must not apply the still-empty modifiers at start; OnUpdate fills
            // them in and applies them the first time the buff is active.
            applyImmediately = false;
            mono = GetComponent<BloodPactMono>();
            healthHandler = GetComponent<HealthHandler>();
        }

        public override void OnUpdate()
        {
            // Runs every frame while the buff is off; once cleared this costs little, because no
            // modifiers are active and the regeneration change is zero.
            if (mono == null || !mono.BloodBuffActive) { ClearAll(); return; }

            // Change detection, so modifiers are rebuilt only when a stack count changes or after
            // they were cleared.
            bool needRebuild = !modifiersActive
                || lastEdge  != mono.bloodEdgeStacks  || lastTempo != mono.bloodTempoStacks
                || lastRush  != mono.bloodRushStacks   || lastSurge != mono.bloodSurgeStacks
                || lastFlow  != mono.bloodFlowStacks   || lastGuard != mono.bloodGuardStacks
                || lastLeech != mono.bloodLeechStacks;

            if (needRebuild)
            {
                // Old modifiers are reverted before new values are written; otherwise the new
                // multipliers would apply on top of the old ones.
                if (modifiersActive) ClearModifiers(true);

                // Each Edge stack adds 50 percent: 2 stacks give a multiplier of 2.0.
                gunStatModifier.damage_mult = 1f + 0.5f * mono.bloodEdgeStacks;
                // Tempo divides the multiplier: 2 stacks give 1 / 1.5, about 0.667.
                gunStatModifier.attackSpeed_mult = mono.bloodTempoStacks > 0
                    ? 1f / (1f + 0.25f * mono.bloodTempoStacks) : 1f;
                characterStatModifiersModifier.movementSpeed_mult = 1f + 0.25f * mono.bloodRushStacks;
                gunStatModifier.projectileSpeed_mult = 1f + 1f * mono.bloodSurgeStacks;
                // Each Flow stack removes 25 percent with a floor of 0.2: 2 stacks give 0.5, and 4
                // stacks give 0, which is clamped to 0.2. Guard below uses the same rule.
                gunAmmoStatModifier.reloadTimeMultiplier_mult = mono.bloodFlowStacks > 0
                    ? Mathf.Max(1f - 0.25f * mono.bloodFlowStacks, 0.2f) : 1f;
                blockModifier.cdMultiplier_mult = mono.bloodGuardStacks > 0
                    ? Mathf.Max(1f - 0.25f * mono.bloodGuardStacks, 0.2f) : 1f;
                // Leech adds a flat 0.5 life steal per stack.
                characterStatModifiersModifier.lifeSteal_add = 0.5f * mono.bloodLeechStacks;

                ApplyModifiers();

                // Records the counts that were applied, so the next frame rebuilds only on a
                // change.
                lastEdge  = mono.bloodEdgeStacks;  lastTempo = mono.bloodTempoStacks;
                lastRush  = mono.bloodRushStacks;   lastSurge = mono.bloodSurgeStacks;
                lastFlow  = mono.bloodFlowStacks;   lastGuard = mono.bloodGuardStacks;
                lastLeech = mono.bloodLeechStacks;
            }

            // Mend: regeneration — отдельно (HealthHandler, не ModdingUtils)
            if (lastMend != mono.bloodMendStacks)
            {
                // 10 regeneration per Mend stack: 3 stacks ask for 30.
                ApplyRegen(10f * mono.bloodMendStacks);
                lastMend = mono.bloodMendStacks;
            }
        }

        /// <summary>
        /// Both paths remove the modifiers and the added regeneration, so a disabled or destroyed
        /// effect leaves no stats behind.
        /// </summary>
        public override void OnOnDisable() { ClearAll(); }
        public override void OnOnDestroy() { ClearAll(); }

        private void ApplyRegen(float newRegen)
        {
            if (healthHandler == null) return;
            // Adds only the difference: going from 30 to 10 adds -20, and ApplyRegen(0) subtracts
            // everything this effect added. With no HealthHandler, nothing changes and the record
            // stays as it was.
            healthHandler.regeneration += newRegen - appliedRegen;
            appliedRegen = newRegen;
        }

        private void ClearAll()
        {
            if (modifiersActive) ClearModifiers(true);
            ApplyRegen(0f);
            // Resetting to -1 makes the next active frame rebuild every modifier and reapply
            // regeneration.
            lastEdge = lastTempo = lastRush = lastSurge = lastFlow = lastGuard = lastLeech = lastMend = -1;
        }
    }
}
