/*
 * Gives its holder stun immunity by keeping an AntiStunMono on the player's object while the card
 * is held. The component is destroyed on removal. ImmunityHelper's unlock check follows each add
 * and its lock check each removal.
 */
using DalbeVel.Effects;
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class ImmunityUnstoppableCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Shares the single "ImmunityCards" category object with the other immunity cards;
            // allowMultiple false keeps a holder from being offered it again.
            var immunityCategory = CardChoiceSpawnUniqueCardPatch.CustomCategories.CustomCardCategories.instance.CardCategory("ImmunityCards");
            cardInfo.categories = new CardCategory[] { immunityCategory };
            cardInfo.allowMultiple = false;
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The check stops a second AntiStunMono from being added if OnAddCard runs again for
            // the same player.
            if (player.gameObject.GetComponent<AntiStunMono>() == null)
            {
                player.gameObject.AddComponent<AntiStunMono>();
            }
            // Follows the add so that the check counts this card's immunity.
            ImmunityHelper.CheckUnlockImmunityMaster(player);
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            AntiStunMono mono = player.gameObject.GetComponent<AntiStunMono>();
            if (mono != null)
            {
                // Destroying the component ends the stun immunity together with the card.
                GameObject.Destroy(mono);
            }
            ImmunityHelper.CheckLockImmunityMaster(player);
        }
        protected override string GetTitle() => "Immunity: Unstoppable";
        protected override string GetDescription() => "Nothing can stop you.\n<color=green>Stun Immunity</color>";
        protected override UnityEngine.GameObject GetCardArt() => Assets.Unstoppable_Art;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            // Empty, so the card lists no stats and relies on its description.
            return new CardInfoStat[] { };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
        public override string GetModName() => "BELTAVIK";
    }
}
