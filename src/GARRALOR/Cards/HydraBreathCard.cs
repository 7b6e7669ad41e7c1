/*
 * Makes a card's bullets deal extra poison damage on enemy hits. Adding the card tints projectiles
 * and attaches an object holding HydraBreathBulletVisual to every bullet through objectsToSpawn,
 * and that component is what later identifies these bullets. A Harmony prefix on
 * ProjectileHit.RPCA_DoHit, on the shooter's client only, checks that the target is a living enemy
 * player and off cooldown. It then applies damage worked out by HydraBreathConfig, starts the
 * cooldown for that pair, and broadcasts an UnboundRPC that spawns the cloud and damage number at
 * the target on every client.
 */
using System.Linq;
using DalbeVel.Effects;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class HydraBreathCard : CustomCard
    {
        private const string BulletVisualName = "A_HydraBreathBullet";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // A single copy only; OnRemoveCard removes every marker entry in any case.
            cardInfo.allowMultiple = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            gun.projectileColor = HydraBreathBulletVisual.CORE_COLOR;

            // Электрическая дуга на каждой пуле
            var spawn = gun.objectsToSpawn.ToList();
            // The marker object is created once per card add, and each projectile receives it
            // through AddToProjectile; the hit patch recognises poison bullets only by this
            // component.
            spawn.Add(new ObjectsToSpawn
            {
                AddToProjectile = new GameObject(BulletVisualName, typeof(HydraBreathBulletVisual))
            });
            // objectsToSpawn is an array, so it is copied to a list, extended and written back
            // whole.
            gun.objectsToSpawn = spawn.ToArray();

            // These are set up when the card is added, ahead of the first hit.
            HydraBreathManager.EnsureInitialized();
            HydraBreathPoisonCloud.Prewarm();
            HydraBreathDamageTextEffect.Prewarm();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Entries are matched by the HydraBreathVisual component, not by object name; null
            // entries and all other entries are kept.
            gun.objectsToSpawn = gun.objectsToSpawn
                .Where(o => o == null || o.AddToProjectile == null || o.AddToProjectile.GetComponent<HydraBreathBulletVisual>() == null)
                .ToArray();
        }

        protected override string GetTitle() => HydraBreathConfig.CardTitle;
        /// <summary>
        /// This text is fixed; changing POISON_DAMAGE_RATIO or POISON_COOLDOWN does not update it.
        /// </summary>
        protected override string GetDescription() => "Bullets poison enemies on hit: a toxic cloud deals +50% bullet damage. Each enemy can be poisoned once every 2s.";
        protected override GameObject GetCardArt() => Assets.HydraBreathArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat
            {
                positive = true,
                stat = "Poison Damage",
                amount = "+50%",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            },
            new CardInfoStat
            {
                positive = false,
                stat = "Poison Cooldown",
                amount = "2s",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            }
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
        public override string GetModName() => "BELTAVIK";
    }

    /// <summary>
    /// Попадание пули Hydra Breath во врага: на клиенте владельца (вне кулдауна) наносим урон ядом,
    /// облако и зелёная цифра урона показываются у всех.
    /// </summary>
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    public class HydraBreathHitPatch
    {
        public static void Prefix(
            ProjectileHit __instance,
            Vector2 hitPoint,
            Vector2 hitNormal,
            Vector2 vel,
            int viewID,
            int colliderID,
            bool wasBlocked)
        {
            // Blocked hits and hits with no PhotonView (viewID -1) never poison.
            if (wasBlocked || viewID == -1) return;
            // Searches the bullet and its children for the marker component.
            if (__instance.GetComponentInChildren<HydraBreathBulletVisual>() == null) return;

            Player owner = __instance.ownPlayer;
            if (owner == null || owner.data == null || owner.data.view == null) return;
            // Only the shooter's client applies damage, so it is dealt once and not once per
            // client.
            if (!owner.data.view.IsMine) return;

            PhotonView hitView = PhotonNetwork.GetPhotonView(viewID);
            if (hitView == null) return;

            Player target = hitView.GetComponent<Player>();
            if (target == null || target.data == null || target.data.dead) return;
            // Self hits and teammates are excluded.
            if (target == owner || target.teamID == owner.teamID) return;

            HealthHandler targetHealth = target.GetComponent<HealthHandler>();
            if (targetHealth == null) return;

            // The cooldown starts only after damage proves positive, so a zero-damage gun does not
            // use up the window.
            if (!HydraBreathConfig.IsReady(owner.playerID, target.playerID)) return;

            float poisonDamage = HydraBreathConfig.GetPoisonDamage(owner);
            if (poisonDamage <= 0f) return;

            HydraBreathConfig.StartCooldown(owner.playerID, target.playerID);

            // Vector2.down scaled by the amount carries the damage size; the gun object is passed
            // as the damage source.
            targetHealth.CallTakeDamage(
                Vector2.down * poisonDamage,
                new Vector3(hitPoint.x, hitPoint.y, 0f),
                owner.data.weaponHandler.gun.gameObject,
                owner
            );

            // The RPC carries only visuals; the damage itself was applied once above.
            NetworkingManager.RPC(typeof(HydraBreathHitPatch), nameof(RPC_HydraBreathPoison), target.playerID, poisonDamage);
        }

        [UnboundRPC]
        public static void RPC_HydraBreathPoison(int targetPlayerID, float poisonDamage)
        {
            if (PlayerManager.instance == null || PlayerManager.instance.players == null) return;

            // Each client resolves the target by ID and shows nothing if that player is missing.
            Player target = PlayerManager.instance.players.FirstOrDefault(p => p != null && p.playerID == targetPlayerID);
            if (target == null) return;

            HydraBreathPoisonCloud.Spawn(target);
            // The number appears TEXT_HEIGHT_OFFSET units above the target.
            HydraBreathDamageTextEffect.Show(
                target.transform.position + new Vector3(0f, HydraBreathConfig.TEXT_HEIGHT_OFFSET, 0f),
                poisonDamage);
        }
    }
}
