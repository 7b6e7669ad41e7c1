/*
 * Makes the holder's bullets break the map where they bounce. The card adds a bounce and hooks one
 * shoot action per gun, stored in the static shootActions map. Each fired projectile that has a
 * ProjectileHit then gets a DestroyerProjectileBreakHandler, initialized with the pieces-per-hit
 * count that DestroyerChunkManager returns for the shooting player. The hook is added on add or
 * reassign, at most once per gun, and taken off when the last copy is removed.
 */
using System;
using System.Collections.Generic;
using UnboundLib.Cards;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class DestroyerCard : CustomCard
    {
        public const string CardName = "Destroyer";

        // The shoot action subscribed on each holder's gun, so that it is added once and can be taken off.
        private static readonly Dictionary<Gun, Action<GameObject>> shootActions = new Dictionary<Gun, Action<GameObject>>();

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Copies stack: each copy adds another bounce and, by the stat text, another piece
            // broken per hit.
            cardInfo.allowMultiple = true;
            // The map breaks where a bullet bounces.
            gun.reflects = 1;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            AttachBreakHandlers(player, gun);
        }

        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            AttachBreakHandlers(player, gun);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The card being removed is still counted here: unhook only when it is the last one.
            if (CardCheck.Amount(player, CardName) > 1) return;

            DetachBreakHandlers(gun);
        }

        private static void AttachBreakHandlers(Player player, Gun gun)
        {
            // With no player or no gun there is nothing to hook.
            if (player == null || gun == null) return;

            // Entries for guns that Unity has destroyed are purged first, so dead entries do not
            // pile up in the static map.
            RemoveDestroyedGuns();
            // A gun that is already hooked is left alone. A second copy or a reassign must not
            // subscribe a second action, or every shot would set up its handler twice.
            if (shootActions.ContainsKey(gun)) return;

            // The lambda captures the player, so the breaks-per-hit count is looked up at every
            // shot rather than fixed when the hook is made.
            Action<GameObject> action = projectile => AddBreakHandler(player, projectile);
            // The same delegate instance is stored because unsubscribing needs that exact
            // instance; a newly built lambda would not match.
            shootActions[gun] = action;
            gun.ShootPojectileAction += action;
        }

        private static void DetachBreakHandlers(Gun gun)
        {
            if (gun == null) return;

            Action<GameObject> action;
            // If no action is stored, the gun was never hooked and nothing is removed.
            if (shootActions.TryGetValue(gun, out action))
            {
                gun.ShootPojectileAction -= action;
                shootActions.Remove(gun);
            }
        }

        private static void AddBreakHandler(Player player, GameObject projectile)
        {
            if (player == null || projectile == null) return;

            // The handler reads ProjectileHit from its own GameObject, so it goes on the projectile itself.
            ProjectileHit projectileHit = projectile.GetComponent<ProjectileHit>();
            // A projectile without a ProjectileHit gets no break handler.
            if (projectileHit == null) return;

            DestroyerProjectileBreakHandler handler = projectile.GetComponent<DestroyerProjectileBreakHandler>();
            // An existing handler is reused and initialized again rather than adding a second one.
            if (handler == null)
            {
                handler = projectile.AddComponent<DestroyerProjectileBreakHandler>();
            }

            handler.Initialize(projectileHit, DestroyerChunkManager.GetBreaksPerHit(player));
        }

        private static void RemoveDestroyedGuns()
        {
            // The list is created only when a dead key is found, so the usual case allocates
            // nothing.
            List<Gun> destroyed = null;
            foreach (Gun key in shootActions.Keys)
            {
                // Unity overloads == so that a destroyed Gun compares equal to null while its
                // entry stays in the dictionary.
                if (key == null)
                {
                    if (destroyed == null) destroyed = new List<Gun>();
                    destroyed.Add(key);
                }
            }

            if (destroyed == null) return;

            // Keys are removed after the loop because changing a Dictionary while enumerating its
            // keys throws.
            for (int i = 0; i < destroyed.Count; i++)
            {
                shootActions.Remove(destroyed[i]);
            }
        }

        protected override string GetTitle() => CardName;
        protected override string GetDescription() => "Where your bullets bounce, the map breaks apart. More copies break more pieces per hit (up to 5).";
        protected override GameObject GetCardArt() => Assets.DestroyerArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = true, stat = "Bounces", amount = "+1", simepleAmount = CardInfoStat.SimpleAmount.notAssigned },
                new CardInfoStat { positive = true, stat = "Map Pieces Broken per Hit", amount = "+1", simepleAmount = CardInfoStat.SimpleAmount.notAssigned }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
        public override string GetModName() => "DRON";
    }
}
