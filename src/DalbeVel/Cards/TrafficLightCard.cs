/*
 * Makes hits from the card's projectiles slow the victim's blocking. The card adds damage, speed
 * and ammo, counts copies on a TrafficLightOwnerEffect marker, and on the first copy adds a
 * TrafficLightProjectile to gun.objectsToSpawn. That component tints each shot purple. When a shot
 * hits a living player, or is blocked (a Harmony postfix on Block.blocked), the attacker's client
 * sends RPC_ApplyTrafficLightDebuff, which adds a TrafficLightDebuff to the target or stacks a
 * curse onto the existing one. A prefix and postfix on Block.TryBlock then refuse blocks while the
 * debuff IsDelaying, and start a post-block delay on the victim's own client, with __state
 * carrying that decision from the prefix to the postfix.
 */
using HarmonyLib;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.Networking;
using ModdingUtils.Extensions;
using ClassesManagerReborn.Util;
using ClassesManagerReborn;

namespace DalbeVel.Cards
{    [HarmonyPatch(typeof(Block), "blocked")]
    public class TrafficLightBlockedPatch
    {
        public static void Postfix(Block __instance, GameObject projectile)
        {
            if (projectile == null) return;

            // Ищем TrafficLightProjectile в снаряде
            TrafficLightProjectile trafficLight = projectile.GetComponentInChildren<TrafficLightProjectile>();
            if (trafficLight == null) return;

            // Получаем ProjectileHit
            ProjectileHit projectileHit = projectile.GetComponent<ProjectileHit>();
            if (projectileHit == null) return;

            // Получаем владельца снаряда (атакующего)
            Player damagingPlayer = projectileHit.ownPlayer;
            if (damagingPlayer == null) return;

            // Получаем жертву (защищающегося)
            Player victim = __instance.GetComponent<Player>();
            if (victim == null || victim.data.dead) return;

            // ✅ ВАЖНО: Только владелец атакующего снаряда применяет дебафф
            if (damagingPlayer.data.view.IsMine)
            {
                NetworkingManager.RPC(typeof(TrafficLightProjectile), "RPC_ApplyTrafficLightDebuff", victim.playerID);
            }
        }
    }

    /// <summary>
    /// ПАТЧИ: Управление задержкой врага
    /// </summary>
    [HarmonyPatch(typeof(Block), "TryBlock")]
    public class TrafficLightTryBlockPatch
    {
        /// <summary>
        /// Returning false makes Harmony skip the original TryBlock, which is how an active delay
        /// blocks the input.
        /// </summary>
        public static bool Prefix(Block __instance, ref bool __state)
        {
            __state = false;

            TrafficLightDebuff debuff = __instance.GetComponent<TrafficLightDebuff>();
            if (debuff == null) return true;

            if (debuff.IsDelaying) return false;

            // The cooldown check runs before the original method, so it tests whether the block is
            // ready on this call. Only the victim's own client flags it, so the delay starts once.
            if (debuff.HasPenalty() && __instance.counter >= __instance.Cooldown())
            {
                Player player = __instance.GetComponent<Player>();
                if (player != null && player.data.view.IsMine)
                    __state = true;
            }

            return true;
        }

        /// <summary>
        /// Harmony runs this postfix even when the prefix skipped the original, but __state is then
        /// false and nothing happens.
        /// </summary>
        public static void Postfix(Block __instance, bool __state)
        {
            if (!__state) return;
            TrafficLightDebuff debuff = __instance.GetComponent<TrafficLightDebuff>();
            if (debuff == null) return;
            debuff.StartPostBlockDelay(__instance);
        }
    }

    /// <summary>
    /// Карта Traffic Light - снаряд с визуальными эффектами цвета
    /// </summary>
    public class TrafficLightCard : CustomCard
    {
        /// <summary>
        /// The penalty and block count are what the RPC passes to AddCurse on every hit after the
        /// first. 3 × 0.5 matches the 1.5 s cap in the description.
        /// </summary>
        public const float PENALTY_PER_HIT = 0.5f;
        public const int AFFECTED_BLOCKS = 3;
        public const int MAX_STACKS = 3;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            // This value is set on the card's setup gun and matches the "+25%" Damage stat line.
            gun.damage = 1.25f; // +25% damage
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            // The speed is multiplied here and divided by the same 1.25 on removal, and the two
            // extra rounds are likewise subtracted, so adding and then removing the card restores
            // the original values.
            gun.projectileSpeed *= 1.25f; // +25% скорость снаряда
            ammo.maxAmmo += 2; // +2 патрона

            // ✅ ВАЖНО: Снаряд (с перекраской) присоединяется к gun.objectsToSpawn и наследует его
            TrafficLightOwnerEffect ownerEffect = player.gameObject.GetComponent<TrafficLightOwnerEffect>();
            if (ownerEffect == null)
            {
                ownerEffect = player.gameObject.AddComponent<TrafficLightOwnerEffect>();
                
                // Добавляем TrafficLightProjectile к gun.objectsToSpawn (как ice shot, electric bullet)
                var spawn = gun.objectsToSpawn.ToList();
                spawn.Add(new ObjectsToSpawn
                {
                    AddToProjectile = new GameObject("TrafficLight_Debuff", typeof(TrafficLightProjectile))
                });
                gun.objectsToSpawn = spawn.ToArray();
            }

            // The count is raised on every add, including the first, so the first copy leaves it
            // at 1.
            ownerEffect.cardCount++;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo ammo, CharacterData d, HealthHandler h, Gravity g, Block b, CharacterStatModifiers s)
        {
            gun.projectileSpeed /= 1.25f; // Возвращаем скорость
            ammo.maxAmmo -= 2;

            TrafficLightOwnerEffect ownerEffect = player.GetComponent<TrafficLightOwnerEffect>();
            if (ownerEffect == null) return;

            ownerEffect.cardCount--;
            // The marker is destroyed when the count falls to zero; the objectsToSpawn entry is
            // not touched here.
            if (ownerEffect.cardCount <= 0) Destroy(ownerEffect);
        }

        protected override string GetTitle() => "Traffic Light";
        protected override string GetDescription() => "Each hit delays enemy blocks by 0.5s. Affects next 3 blocks, stacks up to 1.5s.";
        protected override GameObject GetCardArt() => Assets.TrafficLightArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats() => new CardInfoStat[]
        {
            new CardInfoStat { positive = true, stat = "Bullet Speed", amount = "+25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Damage", amount = "+25%", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
            new CardInfoStat { positive = true, stat = "Ammo", amount = "+2", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
        public override string GetModName() => "BELTAVIK";
    }

    /// <summary>
    /// Компонент-маркер на владельце (показывает, что владелец может применять цветной дебафф)
    /// </summary>
    public class TrafficLightOwnerEffect : MonoBehaviour
    {
        public int cardCount = 0;
    }

    /// <summary>
    /// Компонент на снаряде для наложения дебаффа
    /// </summary>
    public class TrafficLightProjectile : RayHitEffect
    {
        private Player owner;
        /// <summary>
        /// One static colour is shared by every shot; the trail fades to alpha 0.2 of it.
        /// </summary>
        private static readonly Color EFFECT_COLOR = new Color(0.6f, 0.2f, 0.8f, 1f);

        private void Start()
        {
            ProjectileHit projectileHit = GetComponentInParent<ProjectileHit>();
            if (projectileHit == null) return;
            owner = projectileHit.ownPlayer;
            // A shot with no owner keeps its normal colour and, because owner stays null, never
            // sends the debuff.
            if (owner == null) return;
            ColorizeProjectile(projectileHit, EFFECT_COLOR);
        }

        private void ColorizeProjectile(ProjectileHit projectile, Color c)
        {
            if (projectile == null) return;

            projectile.projectileColor = c;

            // Only the first SpriteRenderer, TrailRenderer and LineRenderer found under the
            // projectile are recoloured.
            SpriteRenderer sr = projectile.gameObject.GetComponentInChildren<SpriteRenderer>();
            if (sr != null) sr.color = c;

            TrailRenderer tr = projectile.gameObject.GetComponentInChildren<TrailRenderer>();
            if (tr != null) { tr.startColor = c; tr.endColor = new Color(c.r, c.g, c.b, 0.2f); }

            LineRenderer lr = projectile.gameObject.GetComponentInChildren<LineRenderer>();
            if (lr != null) { lr.startColor = c; lr.endColor = c; }
        }

        /// <summary>
        /// При попадании в живого игрока владелец снаряда отправляет дебафф
        /// </summary>
        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // Unity's bool conversion treats both a missing and a destroyed transform as false.
            if (!hit.transform) return HasToReturn.canContinue;

            Player victim = hit.transform.GetComponent<Player>();
            if (victim == null || victim.data.dead) return HasToReturn.canContinue;

            // ✅ ВАЖНО: Только владелец снаряда применяет дебафф
            if (owner != null && owner.data.view.IsMine)
            {
                // nameof keeps the RPC name tied to the method below if it is renamed.
                NetworkingManager.RPC(typeof(TrafficLightProjectile), nameof(RPC_ApplyTrafficLightDebuff), victim.playerID);
            }

            // canContinue is returned on every path, so this effect never stops the projectile's
            // other hit handling.
            return HasToReturn.canContinue;
        }

        /// <summary>
        /// RPC для применения дебаффа на всех клиентах
        /// </summary>
        [UnboundRPC]
        public static void RPC_ApplyTrafficLightDebuff(int targetPlayerID)
        {
            // The target is matched by playerID, and an ID with no matching player is ignored.
            Player target = PlayerManager.instance.players.FirstOrDefault(p => p.playerID == targetPlayerID);
            if (target == null) return;

            TrafficLightDebuff debuff = target.GetComponent<TrafficLightDebuff>();
            
            if (debuff != null)
            {
                // Уже есть дебафф - добавляем штраф в стак
                debuff.AddCurse(TrafficLightCard.AFFECTED_BLOCKS, TrafficLightCard.PENALTY_PER_HIT);
            }
            else
            {
                // Создаем новый дебафф
                debuff = target.gameObject.AddComponent<TrafficLightDebuff>();
                // The first hit only adds and initialises the debuff. AddCurse with
                // AFFECTED_BLOCKS and PENALTY_PER_HIT is used only when a debuff is already
                // present.
                debuff.Initialize(target);
            }
        }
    }
}
