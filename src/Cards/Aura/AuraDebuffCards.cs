/*
 * Defines the hidden debuff cards as plain and "(Boss)" pairs over one abstract base that fixes
 * their shared settings. Most pairs change stats only in SetupCard, writing a factor or an offset
 * into the card's gun, block or stat modifiers. The description and stat row state that value as a
 * percentage or a count. Weakened, Slow Step and Blood Rot instead go through three intermediate
 * bases: these attach or update a component on the player in OnAddCard and undo the same amount in
 * OnRemoveCard. In each pair the Boss card differs from the plain one only in its title, its text
 * and a stronger value.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    /// <summary>
    /// The hidden debuff cards that the Aura cards hand to the holder's enemies.
    /// "X" is the plain form; "X (Boss)" the stronger one, given while the holder holds two or more auras.
    /// </summary>
    public abstract class AuraDebuffCardBase : CustomCard
    {
        /// <summary>
        /// allowMultiple is true for every card here, so one player can hold the same debuff more
        /// than once. Subclasses that override SetupCard call this base first so the flag stays
        /// set.
        /// </summary>
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }

        /// <summary>
        /// The empty hooks suit the stat-only cards, which need no per-player work; the three
        /// component bases override both.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected override GameObject GetCardArt() => null;

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        /// <summary>
        /// Every debuff card shares this theme, common rarity and null art.
        /// </summary>
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;

        public override string GetModName() => "BELTAVIK";

        /// <summary>
        /// False for every debuff card; none of the subclasses overrides it.
        /// </summary>
        public override bool GetEnabled() => false;
    }

    /// <summary>
    /// Weakened: the victim heals less, through WeakenedHealMono.
    /// </summary>
    public abstract class WeakenedDebuffCardBase : AuraDebuffCardBase
    {
        /// <summary>
        /// The share of healing removed, passed unchanged to both AddWeakness and RemoveWeakness:
        /// 0.3 for the plain card, 0.5 for the Boss card.
        /// </summary>
        protected abstract float HealReduction { get; }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Reuses the player's one WeakenedHealMono and adds it only on first need. Holding
            // Weakened and Weakened (Boss) feeds both 0.3 and 0.5 into that same component.
            WeakenedHealMono weakened = player.gameObject.GetComponent<WeakenedHealMono>();
            if (weakened == null)
            {
                weakened = player.gameObject.AddComponent<WeakenedHealMono>();
            }
            weakened.AddWeakness(HealReduction);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Takes back exactly the amount that was added. With no component present there is
            // nothing to undo, and the component itself stays on the player.
            WeakenedHealMono weakened = player.gameObject.GetComponent<WeakenedHealMono>();
            if (weakened != null)
            {
                weakened.RemoveWeakness(HealReduction);
            }
        }
    }

    /// <summary>
    /// Slow Step: the victim moves slower, through SlowStepEffect.
    /// </summary>
    public abstract class SlowStepDebuffCardBase : AuraDebuffCardBase
    {
        /// <summary>
        /// The speed factor handed to SlowStepEffect: 0.85 for the plain card, 0.7 for the Boss
        /// card.
        /// </summary>
        protected abstract float MovementFactor { get; }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            SlowStepEffect slow = player.gameObject.GetComponent<SlowStepEffect>();
            if (slow == null)
            {
                slow = player.gameObject.AddComponent<SlowStepEffect>();
            }
            // AddSlow also receives the player's CharacterData; RemoveSlow later takes back only
            // the factor.
            slow.AddSlow(data, MovementFactor);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            SlowStepEffect slow = player.gameObject.GetComponent<SlowStepEffect>();
            if (slow != null)
            {
                slow.RemoveSlow(MovementFactor);
            }
        }
    }

    /// <summary>
    /// Blood Rot: each hit the victim deals takes a share of its damage from the victim's own health, through BloodRotEffect.
    /// </summary>
    public abstract class BloodRotDebuffCardBase : AuraDebuffCardBase
    {
        /// <summary>
        /// The share of each hit's damage that BloodRotEffect takes from the dealer's own health:
        /// 0.15 for the plain card, 0.3 for the Boss card.
        /// </summary>
        protected abstract float Drain { get; }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Adds to the player's shared drain total, so copies sum. Blood Rot plus Blood Rot
            // (Boss) adds 0.15 + 0.3 = 0.45 to whatever the field held.
            player.gameObject.GetOrAddComponent<BloodRotEffect>().drain += Drain;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Subtracts exactly what OnAddCard added, so adding and then removing the same card
            // leaves drain as it was.
            player.gameObject.GetOrAddComponent<BloodRotEffect>().drain -= Drain;
        }
    }

    public class WeakenedDebuffCard : WeakenedDebuffCardBase
    {
        /// <summary>
        /// This value is what reaches WeakenedHealMono; the stat row below only shows it on the
        /// card.
        /// </summary>
        protected override float HealReduction => 0.3f;
        protected override string GetTitle() => "Weakened";
        protected override string GetDescription() => "You receive 30% less healing. Given by an enemy's Aura: Weakening.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Healing", amount = "-30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class SoftRicochetDebuffCard : AuraDebuffCardBase
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            base.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            // A damage factor per bounce: 0.7 keeps 70% of the damage at each bounce, which is the
            // 30% loss the description states.
            gun.dmgMOnBounce = 0.7f;
        }
        protected override string GetTitle() => "Soft Ricochet";
        protected override string GetDescription() => "Your bullets lose 30% damage on each bounce. Given by an enemy's Aura: Soft Ricochet.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Damage per Bounce", amount = "-30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class ColdWaterDebuffCard : AuraDebuffCardBase
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            base.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            // A factor on bullet speed: 0.8 is the 20% slowdown of the description.
            gun.projectileSpeed = 0.8f;
        }
        protected override string GetTitle() => "Cold Water";
        protected override string GetDescription() => "Your bullets fly 20% slower. Given by an enemy's Aura: Cold Water.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Bullet Speed", amount = "-20%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class HeavyHandsDebuffCard : AuraDebuffCardBase
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            base.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            // A larger attackSpeed means slower fire here: 1.25 is the description's 25% slower
            // shooting.
            gun.attackSpeed = 1.25f;
        }
        protected override string GetTitle() => "Heavy Hands";
        protected override string GetDescription() => "You shoot 25% slower. Given by an enemy's Aura: Heavy Hands.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Attack Speed", amount = "-25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class OverheatedDebuffCard : AuraDebuffCardBase
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            base.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            // A factor on reload time: 1.3 makes reloading take 30% longer.
            gun.reloadTime = 1.3f;
        }
        protected override string GetTitle() => "Overheated";
        protected override string GetDescription() => "Your gun takes 30% longer to reload. Given by an enemy's Aura: Overheated.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Reload Time", amount = "+30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class DeathSentenceDebuffCard : AuraDebuffCardBase
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            base.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            // Set on the stat modifiers rather than on the gun: 0.85 of health, the 15% cut.
            statModifiers.health = 0.85f;
        }
        protected override string GetTitle() => "Death Sentence";
        protected override string GetDescription() => "You have 15% less health. Given by an enemy's Aura: Death Sentence.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Health", amount = "-15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class BrokenBurstDebuffCard : AuraDebuffCardBase
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            base.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            // An offset rather than a factor: one round taken off the gun's capacity.
            gun.ammo = -1;
        }
        protected override string GetTitle() => "Broken Burst";
        protected override string GetDescription() => "Your gun holds 1 bullet less. Given by an enemy's Aura: Broken Burst.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Ammo", amount = "-1", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class BloodRotDebuffCard : BloodRotDebuffCardBase
    {
        /// <summary>
        /// 15% of the damage in each hit comes back off the holder's own health, through the shared
        /// drain total.
        /// </summary>
        protected override float Drain => 0.15f;
        protected override string GetTitle() => "Blood Rot";
        protected override string GetDescription() => "Damage you deal drains 15% of it from your own health. Given by an enemy's Aura: Blood Rot.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Lifesteal", amount = "-15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class SlowStepDebuffCard : SlowStepDebuffCardBase
    {
        /// <summary>
        /// The holder moves at 0.85 of normal speed.
        /// </summary>
        protected override float MovementFactor => 0.85f;
        protected override string GetTitle() => "Slow Step";
        protected override string GetDescription() => "You move 15% slower. Given by an enemy's Aura: Slow Step.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Movement Speed", amount = "-15%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class SuppressionDebuffCard : AuraDebuffCardBase
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            base.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            // Set on the block rather than on the gun: 1.25 makes the block cooldown 25% longer.
            block.cdMultiplier = 1.25f;
        }
        protected override string GetTitle() => "Suppression";
        protected override string GetDescription() => "Your block takes 25% longer to recharge. Given by an enemy's Aura: Suppression.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Block Cooldown", amount = "+25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class WeakenedBossDebuffCard : WeakenedDebuffCardBase
    {
        /// <summary>
        /// 0.5 in place of the plain card's 0.3: half of each heal is lost.
        /// </summary>
        protected override float HealReduction => 0.5f;
        protected override string GetTitle() => "Weakened (Boss)";
        protected override string GetDescription() => "You receive 50% less healing. Given by an enemy's Aura: Weakening, held with another aura.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Healing", amount = "-50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class SoftRicochetBossDebuffCard : AuraDebuffCardBase
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            base.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            // 0.5 in place of the plain card's 0.7: half the damage is kept at each bounce.
            gun.dmgMOnBounce = 0.5f;
        }
        protected override string GetTitle() => "Soft Ricochet (Boss)";
        protected override string GetDescription() => "Your bullets lose 50% damage on each bounce. Given by an enemy's Aura: Soft Ricochet, held with another aura.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Damage per Bounce", amount = "-50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class ColdWaterBossDebuffCard : AuraDebuffCardBase
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            base.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            // 0.65 in place of the plain card's 0.8: bullets fly 35% slower, which is not double
            // the plain card's 20%.
            gun.projectileSpeed = 0.65f;
        }
        protected override string GetTitle() => "Cold Water (Boss)";
        protected override string GetDescription() => "Your bullets fly 35% slower. Given by an enemy's Aura: Cold Water, held with another aura.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Bullet Speed", amount = "-35%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class HeavyHandsBossDebuffCard : AuraDebuffCardBase
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            base.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            // 1.5 doubles the plain card's 25% slower fire to 50%.
            gun.attackSpeed = 1.5f;
        }
        protected override string GetTitle() => "Heavy Hands (Boss)";
        protected override string GetDescription() => "You shoot 50% slower. Given by an enemy's Aura: Heavy Hands, held with another aura.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Attack Speed", amount = "-50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class OverheatedBossDebuffCard : AuraDebuffCardBase
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            base.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            // 1.6 doubles the plain card's 30% reload penalty to 60%.
            gun.reloadTime = 1.6f;
        }
        protected override string GetTitle() => "Overheated (Boss)";
        protected override string GetDescription() => "Your gun takes 60% longer to reload. Given by an enemy's Aura: Overheated, held with another aura.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Reload Time", amount = "+60%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class DeathSentenceBossDebuffCard : AuraDebuffCardBase
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            base.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            // 0.7 of health, twice the plain card's 15% cut.
            statModifiers.health = 0.7f;
        }
        protected override string GetTitle() => "Death Sentence (Boss)";
        protected override string GetDescription() => "You have 30% less health. Given by an enemy's Aura: Death Sentence, held with another aura.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Health", amount = "-30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class BrokenBurstBossDebuffCard : AuraDebuffCardBase
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            base.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            // Two rounds fewer, twice the plain card's offset.
            gun.ammo = -2;
        }
        protected override string GetTitle() => "Broken Burst (Boss)";
        protected override string GetDescription() => "Your gun holds 2 bullets less. Given by an enemy's Aura: Broken Burst, held with another aura.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Ammo", amount = "-2", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class BloodRotBossDebuffCard : BloodRotDebuffCardBase
    {
        /// <summary>
        /// 0.3, twice the plain card's 0.15. With Blood Rot also held, the two drains add up to
        /// 0.45.
        /// </summary>
        protected override float Drain => 0.3f;
        protected override string GetTitle() => "Blood Rot (Boss)";
        protected override string GetDescription() => "Damage you deal drains 30% of it from your own health. Given by an enemy's Aura: Blood Rot, held with another aura.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Lifesteal", amount = "-30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class SlowStepBossDebuffCard : SlowStepDebuffCardBase
    {
        /// <summary>
        /// 0.7, twice the plain card's 15% slowdown, handed to the same SlowStepEffect.
        /// </summary>
        protected override float MovementFactor => 0.7f;
        protected override string GetTitle() => "Slow Step (Boss)";
        protected override string GetDescription() => "You move 30% slower. Given by an enemy's Aura: Slow Step, held with another aura.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Movement Speed", amount = "-30%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }

    public class SuppressionBossDebuffCard : AuraDebuffCardBase
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            base.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            // 1.5, twice the plain card's 25% longer block cooldown.
            block.cdMultiplier = 1.5f;
        }
        protected override string GetTitle() => "Suppression (Boss)";
        protected override string GetDescription() => "Your block takes 50% longer to recharge. Given by an enemy's Aura: Suppression, held with another aura.";
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Block Cooldown", amount = "+50%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
    }
}
