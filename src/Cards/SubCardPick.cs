using ModdingUtils.Extensions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnboundLib.GameModes;
using UnityEngine;

namespace DalbeVel.Cards
{
    // The extra pick that a class card (Calibrate, Immunize, Phenomenal Balance, Dominion) hands out, as Elastic: Charge
    // does: each copy adds one to the card's stack; at the end of a pick round the stack is spent on picks of the
    // player's own, during which the class's cards are open and all others closed.
    internal static class SubCardPick
    {
        // The card's stack in the player's DalbeVel data, e.g. `d => ref d.calibrateStacks`.
        internal delegate ref int Stack(global::DalbeVel.Extensions.CharacterStatModifiersAdditionalData data);

        private static ref int Count(Player player, Stack stack)
        {
            return ref stack(global::DalbeVel.Extensions.CharacterStatModifiersExtension.GetAdditionalData(player.data.stats));
        }

        // OnAddCard: one more extra pick, and the class's cards open on the player's next pick.
        internal static void Add(Player player, Stack stack, CardCategory subCards, CardCategory nonSubCards)
        {
            Count(player, stack) += 1;
            OpenOnNextPickStart(player, subCards, nonSubCards);
        }

        private static void OpenOnNextPickStart(Player player, CardCategory subCards, CardCategory nonSubCards)
        {
            GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickStart, (gm) => { DalbeVel.instance.StartCoroutine(Pick(player, subCards, nonSubCards)); return new List<object>().GetEnumerator(); });
        }

        private static IEnumerator Pick(Player player, CardCategory subCards, CardCategory nonSubCards)
        {
            while (!CardChoice.instance.IsPicking)
            {
                yield return null;
            }
            if (CardChoice.instance.pickrID == player.playerID)
            {
                List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
                if (blacklist.Contains(subCards))
                {
                    blacklist.Add(nonSubCards);
                    blacklist.Remove(subCards);
                }
                GameModeManager.AddOnceHook(GameModeHooks.HookPlayerPickEnd, (gm) => EndPick(player, subCards, nonSubCards));
            }
            else
            {
                OpenOnNextPickStart(player, subCards, nonSubCards);
            }
        }

        private static IEnumerator EndPick(Player player, CardCategory subCards, CardCategory nonSubCards)
        {
            List<CardCategory> blacklist = player.data.stats.GetAdditionalData().blacklistedCategories;
            if (!blacklist.Contains(subCards))
            {
                blacklist.Add(subCards);
                blacklist.Remove(nonSubCards);
            }
            yield break;
        }

        // The PlayerPickEnd hook: each player's stack spent, one pick at a time.
        internal static IEnumerator ExtraPicks(Stack stack)
        {
            Player[] players = PlayerManager.instance.players.ToArray();
            for (int index = 0; index < players.Length; index++)
            {
                Player player = players[index];
                while (Count(player, stack) > 0)
                {
                    Count(player, stack) -= 1;
                    yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickStart);
                    int playerIndex = Enumerable.Range(0, PlayerManager.instance.players.Count).Where(i => PlayerManager.instance.players[i].playerID == player.playerID).First();
                    CardChoiceVisuals.instance.Show(playerIndex, true);
                    yield return CardChoice.instance.DoPick(1, player.playerID, PickerType.Player);
                    yield return new WaitForSecondsRealtime(0.1f);
                    yield return GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickEnd);
                    yield return new WaitForSecondsRealtime(0.1f);
                }
            }
            yield break;
        }
    }
}
