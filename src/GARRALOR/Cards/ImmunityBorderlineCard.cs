/*
 * An immunity card that attaches an OobImmunityMono to the player while the card is held. Add
 * installs the component only when it is missing, so the player never gets a second copy. Remove
 * destroys whichever copy GetComponent returns. Both paths then ask ImmunityHelper to re-check the
 * master unlock.
 */
using DalbeVel.Effects;
using UnityEngine;
using UnboundLib.Cards;
using Photon.Pun;


namespace DalbeVel.Cards
{
    class ImmunityBorderlineCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Resolves the ImmunityCards category by name. With allowMultiple false, a player can
            // take this card only once.
            var immunityCategory = CardChoiceSpawnUniqueCardPatch.CustomCategories.CustomCardCategories.instance.CardCategory("ImmunityCards");
            cardInfo.categories = new CardCategory[] { immunityCategory };
            cardInfo.allowMultiple = false;
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Avoids stacking a second OobImmunityMono if one is already on the player.
            if (player.gameObject.GetComponent<OobImmunityMono>() == null)
            {
                player.gameObject.AddComponent<OobImmunityMono>();
            }
            ImmunityHelper.CheckUnlockImmunityMaster(player);
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            OobImmunityMono mono = player.gameObject.GetComponent<OobImmunityMono>();
            if (mono != null)
            {
                // Removes only the component; the player object stays.
                GameObject.Destroy(mono);
            }
            // Runs after the component is gone, so the unlock check sees the player without this
            // immunity.
            ImmunityHelper.CheckLockImmunityMaster(player);
        }
        protected override string GetTitle() => "Immunity: Borderline";
        protected override string GetDescription() => "The edge of the screen can't hurt you.\n<color=green>Border Damage Immunity</color>";
        protected override UnityEngine.GameObject GetCardArt() => Assets.ImmunityBorderlineArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[] { };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
        public override string GetModName() => "BELTAVIK";
    }
}
