/*
 * Defines the stackable Planet card, which is tracked through two separate counters on the player.
 * The first copy adds GravityFieldMono, and each further copy calls AddStack on it. Every copy
 * raises PlanetRegenMono.stackCount. After adding, it rechecks whether Gravity Surge and Arc Field
 * should unlock. Removal reverses this: each counter drops by one, its component is destroyed once
 * its count runs out, and only then are the lock checks run.
 */
using UnityEngine;
using UnboundLib.Cards;
using DalbeVel.Effects;

namespace DalbeVel.Cards
{
    public class PlanetCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Multiple copies are allowed, which is why both components count stacks instead of
            // being added once.
            cardInfo.allowMultiple = true;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            GravityFieldMono gravityField = player.gameObject.GetComponent<GravityFieldMono>();
            if (gravityField == null)
            {
                player.gameObject.AddComponent<GravityFieldMono>();
            }
            else
            {
                gravityField.AddStack();
            }

            PlanetRegenMono regen = player.gameObject.GetComponent<PlanetRegenMono>();
            if (regen == null)
            {
                regen = player.gameObject.AddComponent<PlanetRegenMono>();
            }
            // Reassigned on every add, so the field is set even on a component created by an
            // earlier copy.
            regen.player = player;
            // Two copies give 2. Removing one leaves 1, and the component stays.
            regen.stackCount++;

            // The helpers see Planet through GravityFieldMono, which is on the player now.
            GravitySurgeHelper.CheckUnlockGravitySurge(player);
            ArcFieldHelper.CheckUnlockArcField(player);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Defaults to true, so with no GravityFieldMono present the lock check treats this as
            // the last copy.
            bool isLastStack = true;
            GravityFieldMono gravityField = player.gameObject.GetComponent<GravityFieldMono>();
            if (gravityField != null)
            {
                // RemoveStack reports whether this was the last stack. Only then is the gravity
                // field destroyed.
                isLastStack = gravityField.RemoveStack();
                if (isLastStack)
                {
                    UnityEngine.Object.Destroy(gravityField);
                }
            }

            PlanetRegenMono regen = player.gameObject.GetComponent<PlanetRegenMono>();
            if (regen != null)
            {
                regen.stackCount--;
                // Uses <= 0 rather than == 0, so a count that went below zero still removes the
                // component.
                if (regen.stackCount <= 0)
                {
                    UnityEngine.Object.Destroy(regen);
                }
            }

            // isLastStack is passed in explicitly, so the helper is told whether the final copy
            // just left rather than having to work it out itself.
            GravitySurgeHelper.CheckLockGravitySurgeOnStackRemove(player, isLastStack);
            // "Planet" names the card being removed for Arc Field's lock check.
            ArcFieldHelper.CheckLockArcField(player, "Planet");
        }

        protected override string GetTitle()
        {
            return "Planet";
        }

        protected override string GetDescription()
        {
            // Display text. The 30m range and 1% rate are not set in this class.
            return "Your gravity pulls enemies toward you from up to 30m away. While hurt, regenerate 1% of your max HP every second.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.PlanetArt;
        }

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Regen",
                    amount = "+1% HP/s",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }

        public override string GetModName()
        {
            return "BELTAVIK";
        }
    }
}
