/*
 * A card that grants bullet self-damage immunity through a marker component. While the card is
 * held, the player carries an empty SafemodeEffect, which SafemodePatch checks before cancelling
 * damage dealt by the player's own weapon. The card is tagged with ImmunityMasterCategory and
 * ImmunityCards, uses a theme named "Hidden", and does not call ImmunityHelper on add or remove.
 */
using UnityEngine;
using HarmonyLib;
using CardThemeLib;
using UnboundLib;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class ImmunityControlledFireCard : CustomCard
    {
        public static CardInfo cardInfoSelf;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Both categories come from static members on DalbeVel rather than a lookup by name.
            cardInfo.categories = new CardCategory[] { DalbeVel.ImmunityMasterCategory, DalbeVel.ImmunityCards };
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Adds the marker only if it is missing, so removal has a single component to destroy.
            if (player.gameObject.GetComponent<SafemodeEffect>() == null)
            {
                player.gameObject.AddComponent<SafemodeEffect>();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            SafemodeEffect effect = player.gameObject.GetComponent<SafemodeEffect>();
            if (effect != null)
            {
                // Once the marker is gone, SafemodePatch lets self-damage through again.
                Object.Destroy(effect);
            }
        }

        protected override string GetTitle()
        {
            return "Immunity: Controlled Fire";
        }

        protected override string GetDescription()
        {
            return "<b><color=#9966CC><size=50>Any Immunity + Any Immunity</size></color></b>\nYou are unaffected by your own fire.\n<color=green>Bullet Self Damage Immunity</color>";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.ControlledFire_Art;
        }

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            // Creates the "Hidden" theme type on first use and returns the existing one
            // afterwards.
            return CardThemeLib.CardThemeLib.instance.CreateOrGetType("Hidden");
        }

        public override string GetModName()
        {
            return "BELTAVIK";
        }
    }

    /// <summary>
    /// A marker with no behaviour. Only its presence on the player matters, and SafemodePatch
    /// checks for it with GetComponent.
    /// </summary>
    public class SafemodeEffect : MonoBehaviour
    {
    }
}
