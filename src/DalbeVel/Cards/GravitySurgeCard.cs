/*
 * Defines the Gravity Surge card, which raises damage by 30% and health by 50% and is limited to
 * one copy. It is tagged with DalbeVel.GravitySurgeCategory. Its ongoing behaviour lives in
 * GravitySurgeMono, attached to the player on add and destroyed on remove. The 15 s cooldown and
 * the block-triggered pull in the text are display strings and are not set in this file.
 */
using UnityEngine;
using UnboundLib.Cards;
using ModdingUtils;
using CardThemeLib.API;
using DalbeVel.Effects;
using CardChoiceSpawnUniqueCardPatch.CustomCategories;

namespace DalbeVel.Cards
{
    public class GravitySurgeCard : CustomCard
    {
        public static CardInfo cardInfoSelf;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Replaces the whole category array with this single category.
            cardInfo.categories = new CardCategory[] { DalbeVel.GravitySurgeCategory };
            // Marks the card as one that cannot be taken more than once.
            cardInfo.allowMultiple = false;
            // Base multipliers applied by the card framework, matching the +30% damage and +50%
            // health stat lines.
            gun.damage = 1.3f;
            statModifiers.health = 1.5f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Prevents a second GravitySurgeMono if OnAddCard runs again for the same player.
            if (player.gameObject.GetComponent<GravitySurgeMono>() == null)
            {
                player.gameObject.AddComponent<GravitySurgeMono>();
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Destroy removes the component at the end of the current frame, not immediately.
            GravitySurgeMono mono = player.gameObject.GetComponent<GravitySurgeMono>();
            if (mono != null)
            {
                UnityEngine.Object.Destroy(mono);
            }
        }

        protected override string GetTitle()
        {
            return "Gravity Surge";
        }

        protected override string GetDescription()
        {
            // Unity rich-text tags colour and enlarge the first line of the description.
            return "<b><color=#9966CC><size=50>Requires Planet</size></color></b>\nBlock to unleash a massive gravitational pull within a 30m radius for 0.5s.";
        }

        protected override GameObject GetCardArt()
        {
            return Assets.GravitySurgeArt;
        }

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Health",
                    amount = "+50%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Damage",
                    amount = "+30%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                },
                new CardInfoStat()
                {
                    positive = false,
                    stat = "Ability Cooldown",
                    amount = "15s",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            // Fetches the card theme named "Hidden" from CardThemeLib, creating it if it does not
            // exist yet.
            return CardThemeLib.CardThemeLib.instance.CreateOrGetType("Hidden", null);
        }

        public override string GetModName()
        {
            return "BELTAVIK";
        }
    }
}
