/*
 * Card that trades movement speed and reload time for large random damage and bullet-speed
 * multipliers and a one- or two-round magazine. The rolls come from a Random seeded with the
 * player's ID and card count, so the same inputs give the same values.
 */
using System;
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    class UnstableGunCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Displayed as -30% move speed.
            statModifiers.movementSpeed = 0.7f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health,
            Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            gun.projectileColor = new Color(1f,0f,0f,1f);
            // For example, player 2 holding 5 cards gets seed 2005; any client with the same ID
            // and count draws the same sequence.
            System.Random rnd = new System.Random(player.playerID * 1000 + data.currentCards.Count);

            // Next's upper bound is exclusive, so each roll is 3 or 4, shown as +200-300%. The
            // draw order of damage, then speed, then ammo fixes which roll each stat gets.
            gun.damage *= rnd.Next(3, 5);

            gun.projectileSpeed *= rnd.Next(3, 5);

            gunAmmo.reloadTimeMultiplier *= 2.5f;

            // Assigned rather than multiplied, so it replaces any max ammo set earlier with 1 or
            // 2.
            gunAmmo.maxAmmo = rnd.Next(1, 3);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health,
            Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected override string GetTitle()
        {
            return "unstable gun";
        }
        protected override string GetDescription()
        {
            return "Careful! It's extremely unstable.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.unstable_gun_Art;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }
        /// <summary>
        /// Display text only; these figures repeat the numbers in SetupCard and OnAddCard.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "DMG",
                    amount = "+200-300%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "Bullet Speed",
                    amount = "+200-300%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Reload Time",
                    amount = "+150%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Max Ammo",
                    amount = "1-2",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Move Speed",
                    amount = "-30%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }
        public override string GetModName()
        {
            return "GARRALOR";
        }
    }
}
