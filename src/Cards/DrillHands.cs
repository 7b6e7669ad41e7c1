/*
 * Lets the holder's bullets pass through walls at the cost of damage. The damage multiplier comes
 * from SetupCard, while the wall flag is switched on when the card is added or reassigned and off
 * when it is removed. Only one copy can be held.
 */
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class DrillHands : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // A damage multiplier. 0.8 is the -20% stat line, so a 50-damage shot does 40.
            gun.damage = 0.8f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // This is a flag on the holder's gun, not a multiplied stat, so the hooks must switch
            // it on and off themselves.
            gun.ignoreWalls = true;
        }

        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Reassignment sets the flag again so that a returned card keeps its effect.
            gun.ignoreWalls = true;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // A player can hold only one copy, so the flag is cleared without checking a copy
            // count.
            gun.ignoreWalls = false;
        }

        protected override string GetTitle() => "Drill Hands";
        protected override string GetDescription() => "Your bullets drill straight through walls.";
        protected override GameObject GetCardArt() => Assets.DrillHands_Art;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Bullets", amount = "Through walls", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Damage", amount = "-20%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        public override string GetModName() => "GARRALOR";
    }
}
