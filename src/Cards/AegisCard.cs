/*
 * A rare, single-copy card that lowers the holder's health and attaches an AegisShieldMono
 * component while the card is held. OnAddCard adds that component to the player's GameObject and
 * OnRemoveCard destroys it again, so the two calls must stay paired or the component outlives the
 * card. The remaining overrides only supply the title, description, art, rarity, stat lines,
 * colour theme and mod tag shown on the card.
 */
using System;
using UnityEngine;
using CardThemeLib;
using UnboundLib.Cards;
using RarityLib.Utils;
using DalbeVel.Effects;

namespace DalbeVel.Cards
{
    public class AegisCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // allowMultiple false keeps a player from holding two copies, which would otherwise
            // attach a second AegisShieldMono through OnAddCard.
            cardInfo.allowMultiple = false;
            // A 0.9 health multiplier is what the "-10%" Health line in GetStats describes.
            statModifiers.health = 0.9f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            player.gameObject.AddComponent<AegisShieldMono>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            AegisShieldMono shieldComponent = player.gameObject.GetComponent<AegisShieldMono>();
            // The null check covers a player whose component is already gone, so removal then does
            // nothing instead of failing.
            if (shieldComponent != null)
            {
                UnityEngine.Object.Destroy(shieldComponent);
            }
        }

        protected override string GetTitle()
        {
            return "Aegis";
        }

        protected override string GetDescription()
        {
            return "Blocking grants <color=#ff4500>invulnerability</color> for 2s.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.Aegis_Art;
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = false,
                    stat = "Ability Cooldown",
                    amount = "15s",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Health",
                    amount = "-10%",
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
            return "BELTAVIK";
        }
    }
}
