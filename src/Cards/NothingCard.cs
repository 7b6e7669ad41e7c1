using System.Collections;
using DalbeVel.Effects;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;

namespace DalbeVel.Cards
{
    public class NothingCard : CustomCard
    {
        public const string CardName = "Nothing";

        private static bool hooksRegistered;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;

            if (!hooksRegistered)
            {
                // NothingMono is destroyed at every PointEnd; put it back on each player whose Nothings still count down.
                GameModeManager.AddHook(GameModeHooks.HookBattleStart, ReattachNothingMonos);
                hooksRegistered = true;
            }
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;

            EnsureMono(player);
            // The card is not among the player's cards yet: count them on the next frame.
            Unbound.Instance.ExecuteAfterFrames(1, () => SyncTimers(player, true));
        }

        public override void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;

            EnsureMono(player);
            Unbound.Instance.ExecuteAfterFrames(1, () => SyncTimers(player, false));
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            if (player == null) return;

            // A transformation removes the Nothing itself and has already dropped its timer.
            if (NothingTimerManager.IsInReplaceOperation(player)) return;

            // Every held card gets OnRemoveCard when any one card is taken away; only the count of Nothings
            // the player is left with says how many timers go.
            Unbound.Instance.ExecuteAfterFrames(1, () => SyncTimers(player, false));
        }

        // One timer per Nothing held: the oldest timers go for Nothings taken away, a new one starts for a new
        // Nothing; with It Becomes All a newly taken Nothing turns into All at once.
        private static void SyncTimers(Player player, bool isNewPick)
        {
            if (player == null || NothingTimerManager.IsInReplaceOperation(player)) return;

            int count = CardCheck.Amount(player, CardName);
            while (NothingTimerManager.GetTimerCount(player) > count)
            {
                NothingTimerManager.RemoveOldestTimer(player);
            }

            if (!NothingTimerManager.IsNewNothingCard(player, count)) return;

            if (NothingTimerManager.HasItBecomesAll(player))
            {
                if (isNewPick)
                {
                    NothingTimerManager.TransformImmediatelyToAll(player);
                }
                return;
            }

            NothingTimerManager.RegisterTimer(player);
            EnsureMono(player);
        }

        private static void EnsureMono(Player player)
        {
            if (player == null) return;
            player.gameObject.GetOrAddComponent<NothingMono>();
        }

        private static IEnumerator ReattachNothingMonos(IGameModeHandler gm)
        {
            if (PlayerManager.instance?.players == null)
                yield break;

            foreach (Player player in PlayerManager.instance.players)
            {
                if (player != null && NothingTimerManager.GetTimerCount(player) > 0)
                {
                    EnsureMono(player);
                }
            }
        }

        protected override string GetTitle() => CardName;
        protected override string GetDescription() => "It does nothing. Yet.\nAfter 10 minutes it becomes Something.";
        protected override GameObject GetCardArt() => Assets.NothingArt;
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[] { };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        public override string GetModName() => "IS";
    }
}
