/*
 * Seven hidden bonus cards, one for each ammo amount from 1 to 7, which AmmoDropCard grants after
 * rolling a random amount. The shared base applies the ammo and a 15% damage boost in SetupCard
 * and fixes rarity, theme, mod tag and disabled status, while each subclass supplies only its
 * AmmoAmount, title and stat text. The titles act as lookup keys: AmmoDropCard finds these cards
 * by exact cardName, so a renamed title makes that roll find nothing.
 */
using UnityEngine;
using UnboundLib.Cards;
using CardThemeLib;
using RarityLib.Utils;
using System.Linq;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Subclasses override only AmmoAmount and the display text; everything that changes the
    /// player's stats lives here, so the seven cards differ only in the ammo they add.
    /// </summary>
    public abstract class AmmoDropBonusBase : CustomCard
    {
        /// <summary>
        /// Read inside SetupCard, so the value a subclass returns is the flat ammo its card adds.
        /// </summary>
        protected abstract int AmmoAmount { get; }

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            gun.ammo = AmmoAmount;
            // Every bonus card also carries a 1.15 damage multiplier, the "+15%" line in each stat
            // list and in the Ammo Drop card's own stats.
            gun.damage = 1.15f;
            // Multiple copies are allowed because each Ammo Drop taken can hand out another bonus
            // card, possibly one the player already holds.
            cardInfo.allowMultiple = true;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected override GameObject GetCardArt() => null;

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
        
        public override string GetModName() => "BELTAVIK";
        
        /// <summary>
        /// Disabled so the bonus cards stay out of the ordinary pick pool; AmmoDropCard's
        /// GetBonusCard searches the hidden card lists for them instead.
        /// </summary>
        public override bool GetEnabled() => false;
    }

    /// <summary>
    /// Granted when AmmoDropCard rolls 1; its title must equal BonusCardNames[0].
    /// </summary>
    public class AmmoDrop_Bonus_1 : AmmoDropBonusBase
    {
        protected override int AmmoAmount => 1;
        /// <summary>
        /// The title "Ammo +1" is the exact string GetBonusCard compares against cardName.
        /// </summary>
        protected override string GetTitle() => "Ammo +1";
        protected override string GetDescription() => "Bonus ammo from Ammo Drop.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Ammo", amount = "+1", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Damage", amount = "+15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    /// <summary>
    /// Granted for a roll of 2, matching BonusCardNames[1]; the remaining classes follow the same
    /// pattern up to 7 at index 6.
    /// </summary>
    public class AmmoDrop_Bonus_2 : AmmoDropBonusBase
    {
        protected override int AmmoAmount => 2;
        protected override string GetTitle() => "Ammo +2";
        protected override string GetDescription() => "Bonus ammo from Ammo Drop.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Ammo", amount = "+2", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Damage", amount = "+15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class AmmoDrop_Bonus_3 : AmmoDropBonusBase
    {
        protected override int AmmoAmount => 3;
        protected override string GetTitle() => "Ammo +3";
        protected override string GetDescription() => "Bonus ammo from Ammo Drop.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Ammo", amount = "+3", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Damage", amount = "+15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    /// <summary>
    /// Each AmmoAmount must agree with the number in its title, because the title is what the roll
    /// selects and AmmoAmount is what is actually applied.
    /// </summary>
    public class AmmoDrop_Bonus_4 : AmmoDropBonusBase
    {
        protected override int AmmoAmount => 4;
        protected override string GetTitle() => "Ammo +4";
        protected override string GetDescription() => "Bonus ammo from Ammo Drop.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Ammo", amount = "+4", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Damage", amount = "+15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class AmmoDrop_Bonus_5 : AmmoDropBonusBase
    {
        protected override int AmmoAmount => 5;
        protected override string GetTitle() => "Ammo +5";
        protected override string GetDescription() => "Bonus ammo from Ammo Drop.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Ammo", amount = "+5", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Damage", amount = "+15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class AmmoDrop_Bonus_6 : AmmoDropBonusBase
    {
        protected override int AmmoAmount => 6;
        protected override string GetTitle() => "Ammo +6";
        protected override string GetDescription() => "Bonus ammo from Ammo Drop.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Ammo", amount = "+6", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Damage", amount = "+15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    /// <summary>
    /// The largest bonus, granted when Random.Range(1, 8) returns its top value of 7 and
    /// BonusCardNames[6] is read.
    /// </summary>
    public class AmmoDrop_Bonus_7 : AmmoDropBonusBase
    {
        protected override int AmmoAmount => 7;
        protected override string GetTitle() => "Ammo +7";
        protected override string GetDescription() => "Bonus ammo from Ammo Drop.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Ammo", amount = "+7", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Damage", amount = "+15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }
}
