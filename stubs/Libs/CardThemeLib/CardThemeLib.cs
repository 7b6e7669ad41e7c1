// Replacement for CardThemeLib: CreateOrGetType, card themes added by name beside the game's own.
using System;
using System.Collections.Generic;
using CardThemeLib.API;

namespace CardThemeLib
{
    public class CardThemeLib
    {
        public static readonly CardThemeLib instance = new CardThemeLib();

        private readonly Dictionary<string, RegisteredTheme> themes = new Dictionary<string, RegisteredTheme>();

        // The name of a theme, the game's own or a registered one (the example host lists cards with it).
        public string NameOf(CardThemeColor.CardThemeColorType type)
        {
            foreach (RegisteredTheme t in themes.Values)
            {
                if (t.type == type)
                {
                    return t.name;
                }
            }
            return type.ToString();
        }

        // The theme type registered under name, registered now (a CardThemeColorType value after the game's own,
        // with the given colours) if it is new; the game's own themes answer to their names too.
        public CardThemeColor.CardThemeColorType CreateOrGetType(string name, CardThemeColor theme = null)
        {
            if (themes.TryGetValue(name, out RegisteredTheme existing))
            {
                if (theme != null && existing.colors == null)
                {
                    theme.themeType = existing.type;
                    existing.colors = theme;
                }
                return existing.type;
            }
            if (Enum.TryParse(name, out CardThemeColor.CardThemeColorType own))
            {
                return own;
            }
            int next = 0;
            foreach (int v in Enum.GetValues(typeof(CardThemeColor.CardThemeColorType)))
            {
                next = Math.Max(next, v + 1);
            }
            foreach (RegisteredTheme t in themes.Values)
            {
                next = Math.Max(next, (int)t.type + 1);
            }
            RegisteredTheme added = new RegisteredTheme(name, (CardThemeColor.CardThemeColorType)next, theme);
            if (theme != null)
            {
                theme.themeType = added.type;
            }
            themes[name] = added;
            return added.type;
        }
    }
}
