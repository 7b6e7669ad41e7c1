/*
 * Defines a single-copy card that raises health and jumps and lowers gravity. It also gives the
 * player a SidePortalEffect component, which is added once on pickup and destroyed when the card
 * is removed.
 */
using DalbeVel.Effects;
using UnityEngine;
using UnboundLib.Cards;

namespace DalbeVel.Cards
{
    public class SidePortalCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // The display stats below mirror these values: 1.35 health is +35%, and 0.9 gravity is
            // −10%.
            statModifiers.numberOfJumps = 2;
            statModifiers.gravity = 0.9f;
            statModifiers.health = 1.35f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The check keeps a second copy of the effect from being added.
            if (player.gameObject.GetComponent<SidePortalEffect>() == null)
            {
                SidePortalEffect effect = player.gameObject.AddComponent<SidePortalEffect>();
                // ownerPlayer is assigned after AddComponent returns, so the component's Awake
                // runs before the owner is set.
                effect.ownerPlayer = player;
            }
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data,
            HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            SidePortalEffect effect = player.gameObject.GetComponent<SidePortalEffect>();
            if (effect != null)
            {
                Destroy(effect);
            }
        }

        protected override string GetTitle() => "Side Portal";
        protected override string GetDescription() => "Screen borders act as portals, but they may be unstable — use with caution";
        protected override GameObject GetCardArt() => Assets.SidePortalArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Health", amount = "+35%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Jumps", amount = "+2", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Gravity", amount = "-10%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = false, stat = "HP per portal", amount = "-10%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
        public override string GetModName() => "BELTAVIK";
    }
}
