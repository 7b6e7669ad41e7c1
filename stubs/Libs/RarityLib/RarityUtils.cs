// Replacement for RarityLib: RarityUtils, rarities added by name beside the game's Common, Uncommon and Rare.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RarityLib.Utils
{
    public static class RarityUtils
    {
        // A registered rarity: its CardInfo.Rarity value, its weight relative to Common (1), and its colours.
        internal sealed class Rarity
        {
            public string name;
            public CardInfo.Rarity value;
            public float relativeRarity;
            public Color color;
            public Color colorOff;
        }

        private static readonly Dictionary<string, Rarity> rarities = new Dictionary<string, Rarity>();

        // Registers a new rarity (a CardInfo.Rarity value after the game's own) and returns it;
        // a name that is already registered keeps its value.
        public static CardInfo.Rarity AddRarity(string name, float relativeRarity, Color color, Color colorOff)
        {
            if (rarities.TryGetValue(name, out Rarity existing))
            {
                return existing.value;
            }
            int next = 0;
            foreach (int v in Enum.GetValues(typeof(CardInfo.Rarity)))
            {
                next = Math.Max(next, v + 1);
            }
            foreach (Rarity r in rarities.Values)
            {
                next = Math.Max(next, (int)r.value + 1);
            }
            Rarity added = new Rarity
            {
                name = name,
                value = (CardInfo.Rarity)next,
                relativeRarity = relativeRarity,
                color = color,
                colorOff = colorOff
            };
            rarities[name] = added;
            return added.value;
        }

        // The name of a rarity, the game's own or a registered one (the example host lists cards with it).
        public static string NameOf(CardInfo.Rarity rarity)
        {
            foreach (Rarity r in rarities.Values)
            {
                if (r.value == rarity)
                {
                    return r.name;
                }
            }
            return rarity.ToString();
        }

        // The rarity registered under name; the game's own rarities answer to their names too.
        public static CardInfo.Rarity GetRarity(string name)
        {
            if (rarities.TryGetValue(name, out Rarity r))
            {
                return r.value;
            }
            if (Enum.TryParse(name, out CardInfo.Rarity own))
            {
                return own;
            }
            Debug.LogError("[RarityUtils] no rarity named " + name + "; using Common");
            return CardInfo.Rarity.Common;
        }
    }
}
