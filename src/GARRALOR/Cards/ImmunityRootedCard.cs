/*
 * Gives its holder knockback immunity by keeping an AntiKnockbackMono on the player's object while
 * the card is held. OnRemoveCard destroys that component. ImmunityHelper's unlock check runs after
 * each add and its lock check after each removal.
 */
using DalbeVel.Effects;
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class ImmunityRootedCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // CustomCardCategories hands back one shared CardCategory per name, so every card
            // asking for "ImmunityCards" lands in the same category.
            var immunityCategory = CardChoiceSpawnUniqueCardPatch.CustomCategories.CustomCardCategories.instance.CardCategory("ImmunityCards");
            cardInfo.categories = new CardCategory[] { immunityCategory };
            // With allowMultiple false, a player who already holds this card is not offered a
            // second copy.
            cardInfo.allowMultiple = false;
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Checking first keeps one component per player if OnAddCard runs again for the same
            // player.
            if (player.gameObject.GetComponent<AntiKnockbackMono>() == null)
            {
                player.gameObject.AddComponent<AntiKnockbackMono>();
            }
            // Runs after the component is in place, so the check sees this card's immunity on the
            // player.
            ImmunityHelper.CheckUnlockImmunityMaster(player);
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            AntiKnockbackMono mono = player.gameObject.GetComponent<AntiKnockbackMono>();
            if (mono != null)
            {
                GameObject.Destroy(mono);
            }
            ImmunityHelper.CheckLockImmunityMaster(player);
        }
        protected override string GetTitle() => "Immunity: Rooted";
        protected override string GetDescription() => "Nothing can push you around.\n<color=green>Knockback Immunity</color>";
        protected override UnityEngine.GameObject GetCardArt() => Assets.Rooted_Art;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            // An empty array means the card shows no stat rows; only the description's rich-text
            // line names the effect.
            return new CardInfoStat[] { };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
        public override string GetModName() => "BELTAVIK";
    }
}
