/*
 * Makes a player immune to damage from explosions he caused. The card itself only adds or removes
 * the marker component SafetyDetonatorEffect, and two Harmony patches do the work. The Explode
 * patch keeps the spawner of the exploding attack in a static field while Explosion.Explode runs.
 * The CallTakeDamage patch compares that owner with the player being hit, falling back to
 * ExplosionDamageContext.CurrentOwner when no owner is set. When the two match and the player
 * carries the marker, the damage call is skipped and a rate-limited orange shield flash plays.
 */
using DalbeVel.Effects;
using HarmonyLib;
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class ImmunitySafetyDetonatorCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            var immunityCategory = CardChoiceSpawnUniqueCardPatch.CustomCategories.CustomCardCategories.instance.CardCategory("ImmunityCards");
            cardInfo.categories = new CardCategory[] { immunityCategory };
            cardInfo.allowMultiple = false;
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player.gameObject.GetComponent<SafetyDetonatorEffect>() == null)
            {
                // The presence test keeps one marker per player.
                player.gameObject.AddComponent<SafetyDetonatorEffect>();
            }
            ImmunityHelper.CheckUnlockImmunityMaster(player);
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            SafetyDetonatorEffect effect = player.gameObject.GetComponent<SafetyDetonatorEffect>();
            if (effect != null)
            {
                GameObject.Destroy(effect);
            }
            ImmunityHelper.CheckLockImmunityMaster(player);
        }
        protected override string GetTitle() => "Immunity: Safety Detonator";
        protected override string GetDescription() => "Your own explosions can't hurt you.\n<color=green>Explosion Self Damage Immunity</color>";
        protected override UnityEngine.GameObject GetCardArt() => Assets.SafetyDetonator_Art;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
        public override string GetModName() => "BELTAVIK";
    }

    /// <summary>
    /// Holds no data: its presence on the player's object is the whole flag that
    /// SafetyDetonatorDamagePatch tests.
    /// </summary>
    public class SafetyDetonatorEffect : MonoBehaviour
    {
    }

    /// <summary>
    /// Remembers whose explosion is dealing damage while Explosion.Explode runs.
    /// </summary>
    [HarmonyPatch(typeof(Explosion), nameof(Explosion.Explode))]
    internal class SafetyDetonatorExplosionPatch
    {
        /// <summary>
        /// Shared by both patches; non-null only while an Explode call is running, then restored to
        /// whatever it was before.
        /// </summary>
        internal static Player currentDetonator = null;

        /// <summary>
        /// Harmony hands __state from the prefix to the finalizer, so an explosion triggered inside
        /// another one puts the outer owner back when it ends.
        /// </summary>
        [HarmonyPrefix]
        private static void Prefix(Explosion __instance, out Player __state)
        {
            __state = currentDetonator;
            SpawnedAttack spawnedAttack = __instance != null ? __instance.GetComponent<SpawnedAttack>() : null;
            // An explosion with no SpawnedAttack records a null owner, so this path never skips
            // damage from it.
            currentDetonator = spawnedAttack != null ? spawnedAttack.spawner : null;
        }

        /// <summary>
        /// A Harmony finalizer runs even when Explode throws, so the field is not left holding this
        /// explosion's owner.
        /// </summary>
        [HarmonyFinalizer]
        private static void Finalizer(Player __state)
        {
            currentDetonator = __state;
        }
    }

    /// <summary>
    /// Skips the damage that a holder of Safety Detonator takes from an explosion of his own:
    /// the game's Explosion or the mod's own (Bomberman's mines set ExplosionDamageContext).
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), "CallTakeDamage")]
    internal class SafetyDetonatorDamagePatch
    {
        /// <summary>
        /// One static time for all players: a flash for one player suppresses another player's
        /// flash within the same 0.15 s.
        /// </summary>
        private static float lastEffectTime = 0f;
        private const float EFFECT_COOLDOWN = 0.15f;

        [HarmonyPrefix]
        private static bool Prefix(HealthHandler __instance, Player ___player)
        {
            Player detonator = SafetyDetonatorExplosionPatch.currentDetonator;
            if (detonator == null && ExplosionDamageContext.IsExplosion)
            {
                detonator = ExplosionDamageContext.CurrentOwner;
            }
            if (detonator == null || ___player == null) return true;
            if (detonator != ___player) return true;
            if (___player.GetComponent<SafetyDetonatorEffect>() == null) return true;

            PlayResistEffect(___player);
            // Returning false skips the original CallTakeDamage, so none of the hit's damage is
            // applied.
            return false;
        }

        private static void PlayResistEffect(Player player)
        {
            // Only the flash is limited. With hits at 1.00 s and 1.10 s, both deal no damage, but
            // only the first flashes, because 0.10 is less than 0.15.
            if (Time.time - lastEffectTime < EFFECT_COOLDOWN) return;
            lastEffectTime = Time.time;

            Color color = new Color(1f, 0.45f, 0.1f, 1f);
            ShieldEffect.PlayShieldEffect(player, color, 0.8f, 0.8f);
        }
    }
}
