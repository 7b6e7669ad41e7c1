/*
 * Adds a coin flip to bullet hits on enemies. The card's add and remove hooks keep one
 * LifeBetEffect per player, with a count of copies, and destroy it when that count falls to zero.
 * When TryTriggerFromBullet is called with the hit player and the damage, the effect checks the
 * target, this client's authority and a 0.25 s cooldown. It then either heals the shooter or deals
 * capped self-damage, and sends the amount through an RPC that draws floating text above the
 * shooter. The cooldown timestamp is cleared at each point end and on revive.
 */
using DalbeVel.Effects;
using DalbeVel.Helper;
using System.Collections;
using System.Linq;
using Photon.Pun;
using ModdingUtils.Extensions;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;

namespace DalbeVel.Cards
{
    /// <summary>Each bullet hit: 50/50 heal 20% of damage or self-damage equal to 10% max HP (min 1, cannot kill).</summary>
    internal class LifeBetCard : CustomCard
    {
        /// <summary>
        /// Fraction of the damage dealt that heads heals; ApplyHeads raises the result to at least
        /// 1.
        /// </summary>
        public const float HealFraction = 0.2f;
        /// <summary>
        /// Fraction of max health taken on tails, before the minimum of 1 and the cap that leaves
        /// the owner at 1 HP.
        /// </summary>
        public const float SelfDamageFraction = 0.1f;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = false;
            gun.damage = 1.5f; // +50%
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;
            LifeBetEffect effect = player.gameObject.GetComponent<LifeBetEffect>();
            if (effect == null) effect = player.gameObject.AddComponent<LifeBetEffect>();
            // Counts held copies so one component serves them all; OnRemoveCard destroys it only
            // when this falls to zero.
            effect.cardCount++;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;
            LifeBetEffect effect = player.GetComponent<LifeBetEffect>();
            if (effect == null) return;
            effect.cardCount--;
            if (effect.cardCount <= 0)
                GameObject.Destroy(effect);
        }

        protected override string GetTitle() => "Life Bet";
        protected override string GetDescription() => "On enemy hit: 50/50 to heal 20% of damage dealt or take self-damage equal to 10% max HP. Can't kill you.";
        protected override GameObject GetCardArt() => Assets.LifeBetArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardInfoStat[] GetStats() => new CardInfoStat[2]
        {
            new CardInfoStat
            {
                positive = true,
                stat = "Damage",
                amount = "+50%",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            },
            new CardInfoStat
            {
                positive = false,
                stat = "Ability Cooldown",
                amount = "0.25s",
                simepleAmount = CardInfoStat.SimpleAmount.notAssigned
            }
        };

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "BELTAVIK";
    }

    public class LifeBetEffect : MonoBehaviour
    {
        public int cardCount;

        private Player owner;
        private CharacterData data;
        /// <summary>
        /// Starts far enough in the past that the first hit always passes the cooldown check, since
        /// Time.time is never negative.
        /// </summary>
        private float lastTriggerTime = -10f;
        private const float TriggerCooldown = 0.25f;

        private void Start()
        {
            owner = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            // Both subscriptions are undone in OnDestroy, which relies on the same cached data
            // reference set here.
            GameModeManager.AddHook("PointEnd", OnPointEnd);
            if (data?.healthHandler != null)
                data.healthHandler.reviveAction += OnRevive;
        }

        /// <summary>
        /// Resolves one bullet hit: damageAmount must be positive and damagedPlayer a living player
        /// on another team. Only the owner's controlling client, or offline play, rolls, so each
        /// hit is resolved once. Hits within 0.25 s of the last roll are ignored. Example: rolls at
        /// 3.00 s and 3.10 s skip the second; a hit at 3.26 s rolls, since 3.26 is not below 3.25.
        /// </summary>
        public void TryTriggerFromBullet(Player damagedPlayer, float damageAmount)
        {
            if (owner == null) owner = GetComponent<Player>();
            if (!IsValidTarget(owner, damagedPlayer) || damageAmount <= 0f) return;
            if (!HasAuthority(owner)) return;
            if (Time.time < lastTriggerTime + TriggerCooldown) return;

            // The timestamp is set before the roll, so a tails that ends up applying nothing still
            // starts the cooldown.
            lastTriggerTime = Time.time;

            // Random.value lies in [0, 1], so the test below 0.5 gives even odds.
            bool heads = UnityEngine.Random.value < 0.5f;
            if (heads)
                ApplyHeads(owner, damageAmount);
            else
                ApplyTails(owner);
        }

        private static void ApplyHeads(Player owner, float damageAmount)
        {
            if (owner?.data?.healthHandler == null || owner.data.dead) return;
            // Example: 30 damage heals 6; 3 damage gives 0.6, which is raised to 1.
            float heal = Mathf.Max(1f, damageAmount * LifeBetCard.HealFraction);
            // Offline, the text handler runs directly; online, it is broadcast with
            // NetworkingManager.RPC so other clients show it too.
            if (PhotonNetwork.OfflineMode)
                RPCA_LifeBetText(owner.playerID, true, heal);
            else
                NetworkingManager.RPC(typeof(LifeBetEffect), nameof(RPCA_LifeBetText), owner.playerID, true, heal);
            owner.data.healthHandler.Heal(heal);
        }

        private static void ApplyTails(Player owner)
        {
            if (owner?.data?.healthHandler == null || owner.data.dead) return;

            // Example: max health 100 gives 10. With 5 HP left, the cap max(0, 5 - 1) = 4 lowers
            // it to 4. At 1 HP or below the cap is 0 and the method returns, so tails never takes
            // the owner below 1 HP.
            float damage = Mathf.Max(1f, owner.data.maxHealth * LifeBetCard.SelfDamageFraction);
            damage = Mathf.Min(damage, Mathf.Max(0f, owner.data.health - 1f));
            if (damage <= 0f) return;

            if (PhotonNetwork.OfflineMode)
                RPCA_LifeBetText(owner.playerID, false, damage);
            else
                NetworkingManager.RPC(typeof(LifeBetEffect), nameof(RPCA_LifeBetText), owner.playerID, false, damage);

            // The damage goes in as an upward vector whose length is the amount, with the owner as
            // the damaging player.
            Vector2 damageForce = Vector2.up * damage;
            owner.data.healthHandler.CallTakeDamage(damageForce, owner.transform.position, null, owner, true);
        }

        [UnboundRPC]
        public static void RPCA_LifeBetText(int playerID, bool heads, float amount)
        {
            // The RPC carries only the player ID, so each client looks the player up; an unknown
            // ID shows nothing.
            Player player = FindPlayer(playerID);
            if (player == null) return;
            Vector3 pos = player.transform.position + Vector3.up * 0.75f;
            if (heads)
                HealTextEffect.Show(pos, amount);
            else
                LifeBetDamageTextEffect.Show(pos, amount);
        }

        /// <summary>
        /// Rejects self, teammates, missing data and a dead player on either side.
        /// </summary>
        private static bool IsValidTarget(Player owner, Player target)
        {
            if (owner == null || target == null || owner == target) return false;
            if (owner.teamID == target.teamID) return false;
            if (owner.data == null || target.data == null) return false;
            if (owner.data.dead || target.data.dead) return false;
            return true;
        }

        private static bool HasAuthority(Player player)
        {
            if (PhotonNetwork.OfflineMode) return true;
            // Online, only the client whose PhotonView for this player is mine counts as having
            // authority.
            return player?.data?.view != null && player.data.view.IsMine;
        }

        private static Player FindPlayer(int playerID)
        {
            // The null-conditional chain yields null when the manager or its player list is
            // missing.
            return PlayerManager.instance?.players?.FirstOrDefault(p => p != null && p.playerID == playerID);
        }

        /// <summary>
        /// Clearing the timestamp lets the first hit after a new point or a revive roll at once.
        /// </summary>
        private void ResetState()
        {
            lastTriggerTime = -10f;
        }

        private void OnRevive()
        {
            ResetState();
        }

        /// <summary>
        /// Registered as a PointEnd hook; it does its work at once and ends without waiting a
        /// frame.
        /// </summary>
        private IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            ResetState();
            yield break;
        }

        private void OnDestroy()
        {
            GameModeManager.RemoveHook("PointEnd", OnPointEnd);
            if (data?.healthHandler != null)
                data.healthHandler.reviveAction -= OnRevive;
        }
    }
}
