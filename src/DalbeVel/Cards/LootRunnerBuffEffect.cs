/*
 * Grants a player timed stat buffs and debuffs per LootRunnerBuffType and keeps them reflected in
 * stats, a per-type cooldown HUD and a spinning ring around the player. Apply finds or adds the
 * single component on the player and adds seconds to the buff or debuff timer table. Each frame
 * OnUpdate counts both tables down, then clears and reapplies the whole modifier set from
 * whichever types are still timed, so stats are recomputed rather than adjusted step by step. When
 * both tables empty, or the player dies or leaves play, modifiers are removed and the HUD and ring
 * are hidden or destroyed.
 */
using ModdingUtils.MonoBehaviours;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class LootRunnerBuffEffect : ReversibleEffect
    {
        /// <summary>
        /// Buff strengths. A debuff uses the reciprocal (move speed 1.5 becomes about 0.667), so a
        /// matching buff and debuff on one type cancel to 1.
        /// </summary>
        private const float MoveSpeedMultiplier = 1.5f;
        private const float DamageMultiplier = 2f;
        private const float AttackSpeedMultiplier = 2f;
        private const float BulletSpeedMultiplier = 3f;
        private const int AmmoBonus = 5;
        private const float VisualRotationSpeed = 160f;
        private const float VisualPulseSpeed = 5f;

        /// <summary>
        /// Seconds left per type. A type can sit in both tables at once, and presence of a key is
        /// what activates its effect.
        /// </summary>
        private readonly Dictionary<LootRunnerBuffType, float> buffTimers = new Dictionary<LootRunnerBuffType, float>();
        private readonly Dictionary<LootRunnerBuffType, float> debuffTimers = new Dictionary<LootRunnerBuffType, float>();
        /// <summary>
        /// HUD entries per type, made only on the client that owns the player (or offline) and
        /// reused across frames.
        /// </summary>
        private readonly Dictionary<LootRunnerBuffType, CooldownUILib.CooldownUI> buffUIs = new Dictionary<LootRunnerBuffType, CooldownUILib.CooldownUI>();

        private GameObject visualObject;
        private SpriteRenderer visualRenderer;
        /// <summary>
        /// Static, so every instance shares one generated sprite and one material.
        /// </summary>
        private static Sprite visualSprite;
        private static Material visualMaterial;

        /// <summary>
        /// Entry point for other code. A null player is ignored, and repeated calls reuse the
        /// existing component, so a player never gets two copies.
        /// </summary>
        public static void Apply(Player target, LootRunnerBuffType buffType, float duration, bool isBuff)
        {
            if (target == null)
            {
                return;
            }

            LootRunnerBuffEffect effect = target.gameObject.GetComponent<LootRunnerBuffEffect>();
            if (effect == null)
            {
                effect = target.gameObject.AddComponent<LootRunnerBuffEffect>();
            }

            effect.SetTimedEffect(buffType, duration, isBuff);
        }

        public override void OnAwake()
        {
            // Lives are set to the maximum so lifetime is governed by the timers here, and
            // modifiers are applied through RebuildModifiers rather than on start.
            SetLivesToEffect(int.MaxValue);
            this.applyImmediately = false;
        }

        public override void OnStart()
        {
            CreateLocalUI();
            CreateVisual();
        }

        public override void OnUpdate()
        {
            // Dead or inactive players lose every timer, not just the current modifiers.
            if (player == null || player.data == null || player.data.dead || !player.data.isPlaying)
            {
                ClearAllBuffs();
                return;
            }

            if (!HasAnyActiveEffect())
            {
                ClearCurrentModifiers();
                return;
            }

            // Counting down before the second emptiness check lets the frame that expires the last
            // timer also hide the HUD and destroy the ring.
            TickTimers(buffTimers);
            TickTimers(debuffTimers);

            if (!HasAnyActiveEffect())
            {
                ClearCurrentModifiers();
                HideAllBuffUI();
                DestroyVisual();
                return;
            }

            // Rebuilding every frame keeps stats in step as individual types expire while others
            // remain.
            RebuildModifiers();
            UpdateLocalUI();
            UpdateVisual();
        }

        public override void OnOnDestroy()
        {
            ClearCurrentModifiers();
            DestroyLocalUI();
            DestroyVisual();
        }

        public override void OnOnDisable()
        {
            ClearCurrentModifiers();
            DestroyLocalUI();
            DestroyVisual();
        }

        private void SetTimedEffect(LootRunnerBuffType buffType, float duration, bool isBuff)
        {
            Dictionary<LootRunnerBuffType, float> targetTimers = isBuff ? buffTimers : debuffTimers;
            // Durations stack: 3 s left plus a new 5 s gives 8 s. Modifiers are rebuilt at once so
            // the change shows before the next update.
            targetTimers[buffType] = (targetTimers.ContainsKey(buffType) ? targetTimers[buffType] : 0f) + duration;
            RebuildModifiers();
        }

        private void RebuildModifiers()
        {
            // Old modifiers are removed first so values are never layered on top of the previous
            // rebuild.
            ClearCurrentModifiers();
            if (!HasAnyActiveEffect())
            {
                return;
            }

            characterStatModifiersModifier.movementSpeed_mult = GetTimedMultiplier(LootRunnerBuffType.MoveSpeed, MoveSpeedMultiplier);
            gunStatModifier.damage_mult = GetTimedMultiplier(LootRunnerBuffType.Damage, DamageMultiplier);
            // Attack speed passes its values inverted: a buff gives 0.5 and a debuff gives 2, with
            // both giving 1.
            gunStatModifier.attackSpeed_mult = GetTimedMultiplier(LootRunnerBuffType.AttackSpeed, 1f / AttackSpeedMultiplier, AttackSpeedMultiplier);
            gunStatModifier.projectileSpeed_mult = GetTimedMultiplier(LootRunnerBuffType.BulletSpeed, BulletSpeedMultiplier);
            gunAmmoStatModifier.maxAmmo_add = GetAmmoDelta();
            ApplyModifiers();
        }

        private void ClearAllBuffs()
        {
            buffTimers.Clear();
            debuffTimers.Clear();
            ClearCurrentModifiers();
            HideAllBuffUI();
            DestroyVisual();
        }

        /// <summary>
        /// Keys are copied to a list because changing or removing dictionary entries while
        /// enumerating it would throw. A timer at 0.01 with a 0.016 frame drops to zero or below
        /// and is removed.
        /// </summary>
        private static void TickTimers(Dictionary<LootRunnerBuffType, float> targetTimers)
        {
            List<LootRunnerBuffType> buffTypes = targetTimers.Keys.ToList();
            foreach (LootRunnerBuffType buffType in buffTypes)
            {
                targetTimers[buffType] -= Time.deltaTime;
                if (targetTimers[buffType] <= 0f)
                {
                    targetTimers.Remove(buffType);
                }
            }
        }

        private bool HasAnyActiveEffect()
        {
            return buffTimers.Count > 0 || debuffTimers.Count > 0;
        }

        private float GetTimedMultiplier(LootRunnerBuffType buffType, float buffMultiplier)
        {
            return GetTimedMultiplier(buffType, buffMultiplier, 1f / buffMultiplier);
        }

        private float GetTimedMultiplier(LootRunnerBuffType buffType, float buffMultiplier, float debuffMultiplier)
        {
            float multiplier = 1f;
            if (buffTimers.ContainsKey(buffType))
            {
                multiplier *= buffMultiplier;
            }

            if (debuffTimers.ContainsKey(buffType))
            {
                multiplier *= debuffMultiplier;
            }

            return multiplier;
        }

        /// <summary>
        /// A buff adds 5 max ammo. A debuff removes up to 5 but never takes total max ammo below 1.
        /// maxAmmo is read after ClearCurrentModifiers has run, so it excludes this effect's own
        /// previous add.
        /// </summary>
        private int GetAmmoDelta()
        {
            int buffDelta = buffTimers.ContainsKey(LootRunnerBuffType.Ammo) ? AmmoBonus : 0;
            if (!debuffTimers.ContainsKey(LootRunnerBuffType.Ammo))
            {
                return buffDelta;
            }

            // Example: maxAmmo 3 with only the debuff gives removable 2 and a delta of -2, leaving
            // 1. With the buff as well, removable is 7 and the delta is 5 - 5 = 0.
            int baseAmmo = gunAmmo != null ? gunAmmo.maxAmmo : 1;
            int removableAmmo = Mathf.Max(0, baseAmmo + buffDelta - 1);
            return buffDelta - Mathf.Min(AmmoBonus, removableAmmo);
        }

        private void ClearCurrentModifiers()
        {
            // The guard avoids reverting modifiers that were never applied, such as on the frames
            // after everything has expired.
            if (this.modifiersActive)
            {
                ClearModifiers(true);
            }
        }

        private void CreateLocalUI()
        {
            if (player == null || player.data == null)
            {
                return;
            }

            // Online, only the owner of the player's view gets HUD entries. Other clients see only
            // the ring.
            if (!PhotonNetwork.OfflineMode && (player.data.view == null || !player.data.view.IsMine))
            {
                return;
            }

            // One entry per enum value is made up front and hidden, then shown by UpdateLocalUI
            // only while its type is timed.
            foreach (LootRunnerBuffType buffType in Enum.GetValues(typeof(LootRunnerBuffType)))
            {
                GetOrCreateBuffUI(buffType);
            }
        }

        private void UpdateLocalUI()
        {
            if (player == null || player.data == null)
            {
                return;
            }

            // If ownership no longer holds, existing entries are hidden rather than destroyed.
            if (!PhotonNetwork.OfflineMode && (player.data.view == null || !player.data.view.IsMine))
            {
                HideAllBuffUI();
                return;
            }

            foreach (LootRunnerBuffType buffType in Enum.GetValues(typeof(LootRunnerBuffType)))
            {
                CooldownUILib.CooldownUI buffUI = GetOrCreateBuffUI(buffType);
                if (buffUI == null)
                {
                    continue;
                }

                bool isDebuff;
                float remaining = GetDisplayedRemaining(buffType, out isDebuff);
                if (remaining > 0f)
                {
                    // The icon is reset each frame because the same entry switches between buff
                    // and debuff colours as the longer timer changes.
                    buffUI.SetIcon(GetBuffUIIcon(buffType), isDebuff ? GetDebuffColor(buffType) : GetBuffColor(buffType));
                    buffUI.ShowActive(remaining);
                }
                else
                {
                    buffUI.Hide();
                }
            }
        }

        private void DestroyLocalUI()
        {
            foreach (CooldownUILib.CooldownUI buffUI in buffUIs.Values)
            {
                if (buffUI != null)
                {
                    // The HUD objects are parented to the player, so they are destroyed explicitly
                    // when this component goes away.
                    UnityEngine.Object.Destroy(buffUI.gameObject);
                }
            }

            buffUIs.Clear();
        }

        private void HideAllBuffUI()
        {
            foreach (CooldownUILib.CooldownUI buffUI in buffUIs.Values)
            {
                buffUI?.Hide();
            }
        }

        private CooldownUILib.CooldownUI GetOrCreateBuffUI(LootRunnerBuffType buffType)
        {
            // The second test catches entries whose Unity object was destroyed elsewhere; such a
            // slot is recreated and overwritten.
            if (buffUIs.TryGetValue(buffType, out CooldownUILib.CooldownUI existingUI) && existingUI != null)
            {
                return existingUI;
            }

            if (player == null)
            {
                return null;
            }

            CooldownUILib.CooldownUI buffUI = CooldownUILib.CooldownUI.Create(player.transform, 1f);
            buffUI.SetIcon(GetBuffUIIcon(buffType), GetBuffColor(buffType));
            buffUI.Hide();
            buffUIs[buffType] = buffUI;
            return buffUI;
        }

        /// <summary>
        /// Three-letter code per type, with "LR" for any value not listed.
        /// </summary>
        private static string GetBuffCode(LootRunnerBuffType buffType)
        {
            switch (buffType)
            {
                case LootRunnerBuffType.MoveSpeed:
                    return "SPD";
                case LootRunnerBuffType.Damage:
                    return "DMG";
                case LootRunnerBuffType.AttackSpeed:
                    return "ATK";
                case LootRunnerBuffType.BulletSpeed:
                    return "BSP";
                case LootRunnerBuffType.Ammo:
                    return "AMO";
                default:
                    return "LR";
            }
        }

        /// <summary>
        /// Single-letter icon text shown in the HUD entry.
        /// </summary>
        private static string GetBuffUIIcon(LootRunnerBuffType buffType)
        {
            switch (buffType)
            {
                case LootRunnerBuffType.MoveSpeed:
                    return "S";
                case LootRunnerBuffType.Damage:
                    return "D";
                case LootRunnerBuffType.AttackSpeed:
                    return "A";
                case LootRunnerBuffType.BulletSpeed:
                    return "B";
                case LootRunnerBuffType.Ammo:
                    return "M";
                default:
                    return "L";
            }
        }

        /// <summary>
        /// Default colour per type, also the base for GetDebuffColor.
        /// </summary>
        private static Color GetBuffColor(LootRunnerBuffType buffType)
        {
            switch (buffType)
            {
                case LootRunnerBuffType.MoveSpeed:
                    return new Color(0.10f, 0.75f, 1f, 1f);
                case LootRunnerBuffType.Damage:
                    return new Color(1f, 0.18f, 0.12f, 1f);
                case LootRunnerBuffType.AttackSpeed:
                    return new Color(1f, 0.85f, 0.05f, 1f);
                case LootRunnerBuffType.BulletSpeed:
                    return new Color(0.45f, 0.35f, 1f, 1f);
                case LootRunnerBuffType.Ammo:
                    return new Color(0.20f, 1f, 0.35f, 1f);
                default:
                    return Color.white;
            }
        }

        /// <summary>
        /// A missing key reads as 0. The longer of the two timers is shown, and a tie counts as a
        /// buff.
        /// </summary>
        private float GetDisplayedRemaining(LootRunnerBuffType buffType, out bool isDebuff)
        {
            buffTimers.TryGetValue(buffType, out float buffRemaining);
            debuffTimers.TryGetValue(buffType, out float debuffRemaining);
            isDebuff = debuffRemaining > buffRemaining;
            return Mathf.Max(buffRemaining, debuffRemaining);
        }

        /// <summary>
        /// Pushes the type colour toward red: red at least 0.75, green and blue quartered.
        /// MoveSpeed (0.10, 0.75, 1) becomes (0.75, 0.1875, 0.25).
        /// </summary>
        private static Color GetDebuffColor(LootRunnerBuffType buffType)
        {
            Color baseColor = GetBuffColor(buffType);
            return new Color(Mathf.Max(0.75f, baseColor.r), baseColor.g * 0.25f, baseColor.b * 0.25f, 1f);
        }

        private void CreateVisual()
        {
            // The guard lets UpdateVisual call this every frame without making duplicates.
            // DestroyVisual clears the field so a new ring can follow.
            if (visualObject != null || player == null)
            {
                return;
            }

            visualObject = new GameObject("LootRunnerBuffVisual");
            visualObject.transform.SetParent(player.transform);
            visualObject.transform.localPosition = Vector3.zero;
            visualObject.transform.localScale = Vector3.one * 1.45f;

            visualRenderer = visualObject.AddComponent<SpriteRenderer>();
            visualRenderer.sprite = GetVisualSprite();
            visualRenderer.material = GetVisualMaterial();
            visualRenderer.color = new Color(0.55f, 1f, 0.85f, 0.55f);
            // Drawn on the "MostFront" layer at order 110 so the ring is sorted above the player.
            visualRenderer.sortingLayerName = "MostFront";
            visualRenderer.sortingOrder = 110;
        }

        private void UpdateVisual()
        {
            if (visualObject == null)
            {
                CreateVisual();
            }

            if (visualObject == null || visualRenderer == null)
            {
                return;
            }

            visualObject.transform.Rotate(0f, 0f, VisualRotationSpeed * Time.deltaTime);
            // Scale oscillates between 1.23 and 1.47, replacing the 1.45 set in CreateVisual, and
            // alpha between 0.30 and 0.60.
            float pulse = 1.35f + Mathf.Sin(Time.time * VisualPulseSpeed) * 0.12f;
            visualObject.transform.localScale = Vector3.one * pulse;
            // Any active debuff turns the whole ring red, even if buffs are also running. The
            // alpha passed here is overwritten just below.
            Color visualColor = debuffTimers.Count > 0
                ? new Color(1f, 0.15f, 0.12f, visualRenderer.color.a)
                : new Color(0.55f, 1f, 0.85f, visualRenderer.color.a);
            visualColor.a = 0.45f + Mathf.Sin(Time.time * VisualPulseSpeed) * 0.15f;
            visualRenderer.color = visualColor;
        }

        private void DestroyVisual()
        {
            if (visualObject == null)
            {
                return;
            }

            // The references are cleared so later calls to CreateVisual and UpdateVisual see the
            // ring as gone.
            UnityEngine.Object.Destroy(visualObject);
            visualObject = null;
            visualRenderer = null;
        }

        /// <summary>
        /// Built once and cached in the static field. Destroying a ring does not free this texture.
        /// </summary>
        private static Sprite GetVisualSprite()
        {
            if (visualSprite != null)
            {
                return visualSprite;
            }

            // Alpha at each pixel comes from its distance to the centre 31.5, the midpoint of the
            // 0 to 63 pixel grid. The ring fades linearly to zero 3 px either side of radius 24,
            // so it covers radius 21 to 27.
            Texture2D texture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            Vector2 center = new Vector2(31.5f, 31.5f);

            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    float distance = Vector2.Distance(new Vector2(x, y), center);
                    float ring = Mathf.Clamp01(1f - Mathf.Abs(distance - 24f) / 3f);
                    // |sin(6θ)| peaks 12 times around the circle, so alpha on the ring varies
                    // between 0.55 and 1 to give 12 brighter shards.
                    float shards = Mathf.Abs(Mathf.Sin(Mathf.Atan2(y - center.y, x - center.x) * 6f));
                    float alpha = Mathf.Clamp01(ring * (0.55f + shards * 0.45f));
                    texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }

            texture.Apply();
            // At 32 pixels per unit the 64 px sprite is 2 units wide before the transform scale,
            // with its pivot at the centre of the player.
            visualSprite = Sprite.Create(texture, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 32f);
            return visualSprite;
        }

        private static Material GetVisualMaterial()
        {
            if (visualMaterial != null)
            {
                return visualMaterial;
            }

            // Shared across instances like the sprite, using Unity's default sprite shader.
            visualMaterial = new Material(Shader.Find("Sprites/Default"));
            return visualMaterial;
        }
    }
}
