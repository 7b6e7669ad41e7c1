/*
 * Two paired result cards share one art asset. The Blessing raises health, damage and move speed,
 * and the Curse lowers all three. Each sets only stat multipliers in SetupCard, keeps empty add
 * and remove hooks, and is kept out of the normal draw because GetEnabled returns false. Both can
 * be held more than once, so their multipliers stack on each other.
 */
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class BlackPillBlessingCard : CustomCard
    {
        /// <summary>
        /// The title is a public constant that GetTitle also returns, so a lookup by name and the
        /// title shown on the card cannot drift apart.
        /// </summary>
        public const string CardName = "Black Pill: Blessing";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // These are multipliers on the player's stats: 1.3 takes a max health of 100 to 130,
            // and a second Blessing takes it to 169.
            statModifiers.health = 1.3f;
            gun.damage = 1.3f;
            statModifiers.movementSpeed = 1.1f;
        }

        /// <summary>
        /// There is no per-player logic here; the whole effect comes from the multipliers set in
        /// SetupCard.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        /// <summary>
        /// Returning false keeps the card out of the regular random pool, so a player only gets it
        /// by being handed it directly.
        /// </summary>
        public override bool GetEnabled() => false;

        protected override string GetTitle() => CardName;
        protected override string GetDescription() => "The pill was kind to you.";
        protected override GameObject GetCardArt() => Assets.BlackPillArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// The display text is written by hand, so if a multiplier in SetupCard changes, the
        /// matching amount here must change with it.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Health", amount = "+30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Damage", amount = "+30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Move Speed", amount = "+10%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
        public override string GetModName() => "IS";
    }

    public class BlackPillCurseCard : CustomCard
    {
        public const string CardName = "Black Pill: Curse";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
            // These are the Curse's multipliers. Held together with a Blessing, health ends at 1.3
            // × 0.75 = 0.975 of its value.
            statModifiers.health = 0.75f;
            gun.damage = 0.75f;
            statModifiers.movementSpeed = 0.9f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        public override bool GetEnabled() => false;

        protected override string GetTitle() => CardName;
        protected override string GetDescription() => "The pill was bitter.";
        protected override GameObject GetCardArt() => Assets.BlackPillArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Health", amount = "-25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Damage", amount = "-25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "Move Speed", amount = "-10%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string GetModName() => "IS";
    }
}
