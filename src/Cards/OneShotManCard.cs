/*
 * Trades ammo and reload time for damage. SetupCard sets the card's gun damage and added reload
 * time, while OnAddCard writes the magazine size straight onto the player's GunAmmo. Nothing is
 * changed on removal, and the stat lines are fixed text.
 */
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class OneShotManCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A damage multiplier of 3 is shown as +200%, since three times the damage is two
            // hundred percent more.
            gun.damage = 3f;
            // An added reload time of 1 appears as +1s on the card.
            gun.reloadTimeAdd = 1f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // This is assigned directly when the card is taken, so it replaces the player's
            // current maximum instead of adding to it.
            gunAmmo.maxAmmo = 1;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected override string GetTitle() => "One Shot Man";
        protected override string GetDescription() => "One bullet is all you need.";
        protected override GameObject GetCardArt() => Assets.OneShotMan_Art;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Damage", amount = "+200%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Max Ammo", amount = "1", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Reload Time", amount = "+1s", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        public override string GetModName() => "GARRALOR";
    }
}
