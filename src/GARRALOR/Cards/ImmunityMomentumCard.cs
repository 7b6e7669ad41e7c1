/*
 * An immunity card that attaches an AntiSlowMono to the player while the card is held. Add
 * installs the component only when none is present, and remove destroys the one it finds. After
 * either change, ImmunityHelper is asked to re-check the master unlock, so the unlock check always
 * sees the updated component state.
 */
using DalbeVel.Effects;
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class ImmunityMomentumCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Looks up the ImmunityCards category by name. Because allowMultiple is false, the
            // card can be picked only once.
            var immunityCategory = CardChoiceSpawnUniqueCardPatch.CustomCategories.CustomCardCategories.instance.CardCategory("ImmunityCards");
            cardInfo.categories = new CardCategory[] { immunityCategory };
            cardInfo.allowMultiple = false;
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Guards against adding a duplicate AntiSlowMono.
            if (player.gameObject.GetComponent<AntiSlowMono>() == null)
            {
                player.gameObject.AddComponent<AntiSlowMono>();
            }
            ImmunityHelper.CheckUnlockImmunityMaster(player);
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            AntiSlowMono mono = player.gameObject.GetComponent<AntiSlowMono>();
            if (mono != null)
            {
                // Destroys only the component, not the player object.
                GameObject.Destroy(mono);
            }
            ImmunityHelper.CheckLockImmunityMaster(player);
        }
        protected override string GetTitle() => "Immunity: Momentum";
        protected override string GetDescription() => "Nothing can slow you down.\n<color=green>Slow Immunity</color>";
        protected override UnityEngine.GameObject GetCardArt() => Assets.Momentum_Art;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
        public override string GetModName() => "BELTAVIK";
    }
}
