/*
 * Defines a card that raises health by 20% and adds one bullet bounce. It registers the gun with
 * ScreenEdgeBounceHelper and scales a per-player friendly-damage multiplier by 0.6. Removal
 * reverses each step: it unregisters the gun, takes the bounce back (never below zero) and divides
 * the multiplier by 0.6. Because the scaling is multiplicative, copies compound: two give 0.36.
 */
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ModdingUtils;
using CardThemeLib.API;
using DalbeVel.MonoBehaviours;

namespace DalbeVel.Cards
{
    public class FriendlyBounceCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // The card framework applies this 1.2 health multiplier; OnAddCard does not touch
            // health.
            statModifiers.health = 1.2f;
        }

        public override void OnAddCard(
            Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            ScreenEdgeBounceHelper.Add(gun);

            // Each copy adds one reflect to the gun; OnRemoveCard takes it back.
            gun.reflects++;

            FriendlyBulletsDealtDamageEffect effect = player.gameObject.GetOrAddComponent<FriendlyBulletsDealtDamageEffect>();
            // GetOrAddComponent keeps a single component per player, so every copy scales the same
            // multiplier.
            effect.multiplier *= 0.6f;

            // Notifies the stat system that the character's stats changed after the edits above.
            characterStats.WasUpdated();
        }

        public override void OnRemoveCard(
            Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            ScreenEdgeBounceHelper.Remove(gun);

            // Clamped so a removal without a matching add cannot push reflects below zero.
            gun.reflects = Mathf.Max(0, gun.reflects - 1);
            // Dividing by 0.6 undoes one copy's scaling; if the component is missing it is created
            // and divided from its starting multiplier.
            player.gameObject.GetOrAddComponent<FriendlyBulletsDealtDamageEffect>().multiplier /= 0.6f;
        }

        protected override string GetTitle()
        {
            return "Friendly Bounce";
        }
        protected override string GetDescription()
        {
            // No description text is given for this card.
            return null;
        }
        protected override GameObject GetCardArt()
        {
            return Assets.FriendlyBounceArt;
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Health",
                    amount = "+20%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Friendly Fire",
                    amount = "-40%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Bounce",
                    amount = "+1",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.PoisonGreen;
        }
        public override string GetModName()
        {
            return "DRON";
        }
    }
}
