/*
 * Builds a common card that raises max health through its template, adds 3 regeneration per copy
 * on pick, and keeps one ExtendedGuardMono per player whose stackCount follows the copies held.
 * Removal subtracts the same regeneration, lowers the stack, and destroys the component once the
 * count reaches zero.
 */
using TMPro;
using UnboundLib.Cards;
using UnboundLib;
using UnboundLib.GameModes;
using DalbeVel.Effects;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class ExtendedGuardCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Health multiplier of 1.15; 100 max health becomes 115.
            statModifiers.health = 1.15f;
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Flat and additive, so two copies give +6 and each removal takes back exactly 3.
            health.regeneration += 3f;
            var mono = player.gameObject.GetComponent<ExtendedGuardMono>();
            if (mono != null)
            {
                // Later copies raise the stack on the existing component.
                mono.AddStack();
            }
            else
            {
                var newMono = player.gameObject.AddComponent<ExtendedGuardMono>();
                // The first copy creates the component and sets its count to 1 directly.
                newMono.stackCount = 1;
            }
        }
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Subtracts unconditionally, mirroring the add.
            health.regeneration -= 3f;
            var mono = player.gameObject.GetComponent<ExtendedGuardMono>();
            if (mono != null)
            {
                mono.RemoveStack();
                // Uses <= so a count pushed below zero also removes the component.
                if (mono.stackCount <= 0)
                {
                    // Destroy is inherited through the card's MonoBehaviour base and is deferred
                    // to the end of the frame.
                    Destroy(mono);
                }
            }
        }
        protected override string GetTitle()
        {
            return "Extended Guard";
        }
        protected override string GetDescription()
        {
            return "Your blocks have a chance to last twice as long.";
        }
        protected override GameObject GetCardArt()
        {
            return Assets.ExtendedGuardArt;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Crit Block Chance",
                    amount = "25%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "Health",
                    amount = "+15%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "Life Regen",
                    amount = "+3",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DefensiveBlue;
        }
        public override string GetModName()
        {
            return "BELTAVIK";
        }
    }
}
