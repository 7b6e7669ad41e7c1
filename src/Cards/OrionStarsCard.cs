/*
 * Turns the bullets of a player holding this card into stars. Taking the card attaches an empty
 * OrionStarsEffect marker to the player. A Harmony postfix on Gun.BulletInit looks for that marker
 * on each new bullet. On the client that owns the shooter, it adds OrionStarsNoPlayerBounce and
 * OrionStarsBulletMono to the bullet and then sends the bullet's Photon view ID by RPC, so other
 * clients configure their copy of the same bullet. ConfigureStar checks the IsConfigured flag, so
 * a bullet reached by more than one call is set up once.
 */
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class OrionStarsCard : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Пули владельца становятся звёздами (см. OrionStarsBulletInitPatch)
            player.gameObject.GetOrAddComponent<OrionStarsEffect>();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            OrionStarsEffect effect = player.gameObject.GetComponent<OrionStarsEffect>();
            if (effect != null)
            {
                // Once the marker is gone the postfix skips later bullets. Bullets already fired
                // keep their star components.
                Object.Destroy(effect);
            }
        }

        protected override string GetTitle() => "Orion Stars";
        protected override string GetDescription() => "Bullets slow to a stop and hang in the air as stars. An armed star dashes at the nearest enemy within 7m in sight.";
        protected override GameObject GetCardArt() => Assets.OrionStarsArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Rare;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat
            {
                positive = true,
                stat = "Homing Radius",
                amount = "7m",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            },
            new CardInfoStat
            {
                positive = false,
                stat = "Bullets Stop",
                amount = "0.3s",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            }
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
        public override string GetModName() => "BELTAVIK";
    }

    /// <summary>
    /// Метка игрока с картой Orion Stars.
    /// </summary>
    public class OrionStarsEffect : MonoBehaviour
    {
    }

    /// <summary>
    /// Каждая пуля владельца Orion Stars получает OrionStarsBulletMono и OrionStarsNoPlayerBounce:
    /// локально и через RPC на остальных клиентах (по view ID пули).
    /// </summary>
    [HarmonyPatch(typeof(Gun), "BulletInit")]
    public class OrionStarsBulletInitPatch
    {
        public static void Postfix(Gun __instance, GameObject bullet)
        {
            // If any needed reference is missing, the patch returns without doing anything.
            if (__instance == null || bullet == null || __instance.player == null) return;

            Player owner = __instance.player;
            // Only the client whose Photon view owns the shooter configures the bullet and sends
            // the RPC, so each bullet is announced from one place.
            if (owner.data == null || owner.data.view == null || !owner.data.view.IsMine) return;
            // Guns other than the one held by the player's weapon handler are skipped.
            if (__instance != owner.data.weaponHandler?.gun) return;
            if (owner.GetComponent<OrionStarsEffect>() == null) return;

            ConfigureStar(bullet);

            PhotonView pv = bullet.GetComponent<PhotonView>();
            if (pv == null) return;

            // The view ID is the only value sent; each receiver finds the bullet by it.
            NetworkingManager.RPC(typeof(OrionStarsBulletInitPatch), nameof(RPC_SetOrionStarsBullet), pv.ViewID);
        }

        [UnboundRPC]
        public static void RPC_SetOrionStarsBullet(int bulletViewID)
        {
            PhotonView bulletView = PhotonNetwork.GetPhotonView(bulletViewID);
            // If no view with that ID exists on this client, the RPC does nothing.
            if (bulletView == null) return;

            ConfigureStar(bulletView.gameObject);
        }

        /// <summary>
        /// Идемпотентно: пуля настраивается один раз.
        /// </summary>
        private static void ConfigureStar(GameObject bullet)
        {
            OrionStarsBulletMono star = bullet.GetComponent<OrionStarsBulletMono>();
            // This returns early only when a star component exists and is already configured. A
            // star component without the flag is finished below instead of being replaced.
            if (star != null && star.IsConfigured) return;

            // The no-bounce effect is added only if it is missing, so repeated calls never add a
            // second one.
            if (bullet.GetComponent<OrionStarsNoPlayerBounce>() == null)
                bullet.AddComponent<OrionStarsNoPlayerBounce>();

            if (star == null)
                star = bullet.AddComponent<OrionStarsBulletMono>();

            star.IsConfigured = true;
        }
    }
}
