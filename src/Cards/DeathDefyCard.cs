/*
 * Counts the copies of the card a player holds through a stack counter on a DeathDefyMono, which
 * the card text ties to a per-battle revive chance. The first copy creates the component with one
 * stack, each later copy adds a stack, and each removal takes one away. When the count reaches
 * zero, the component's temporary respawns are cleared and the component is destroyed.
 */
using UnityEngine;
using UnboundLib.Cards;
using DalbeVel.Effects;

namespace DalbeVel.Cards
{
    public class DeathDefyCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Copies stack, so the hooks below count them instead of switching a single effect on
            // and off.
            cardInfo.allowMultiple = true;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            DeathDefyMono existing = player.gameObject.GetComponent<DeathDefyMono>();
            // On the first copy the new component starts at one stack. On later copies AddStack
            // raises the count, for example from 2 to 3.
            if (existing == null)
            {
                DeathDefyMono mono = player.gameObject.AddComponent<DeathDefyMono>();
                mono.stackCount = 1;
            }
            else
            {
                existing.AddStack();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            DeathDefyMono mono = player.gameObject.GetComponent<DeathDefyMono>();
            if (mono != null)
            {
                // One stack comes off for each removed copy. With 1 stack left the count drops to
                // 0, and the component is torn down below.
                mono.RemoveStack();
                if (mono.stackCount <= 0)
                {
                    // This is called before Destroy, while the component and its state still
                    // exist.
                    mono.ClearTempRespawns();
                    Object.Destroy(mono);
                }
            }
        }

        protected override string GetTitle() => "Defy Death";
        protected override string GetDescription() => "At the start of each battle, a chance to gain an extra life for the round. Each revive halves the chance and rolls again.";
        protected override GameObject GetCardArt() => Assets.DefyDeathArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat
            {
                // Display text only: 20% base and +20% per extra stack, capped at 60%. By this
                // text, three stacks reach the cap.
                positive = true,
                stat = "Revive Chance",
                amount = "20%",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            },
            new CardInfoStat
            {
                positive = true,
                stat = "Per Stack",
                amount = "+20% (max 60%)",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string GetModName() => "BELTAVIK";
    }
}
