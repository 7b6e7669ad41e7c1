// Replacement for CardThemeLib: API.RegisteredTheme, a theme added by name, with its type value and colours.
namespace CardThemeLib.API
{
    internal sealed class RegisteredTheme
    {
        public readonly string name;
        public readonly CardThemeColor.CardThemeColorType type;
        public CardThemeColor colors;

        public RegisteredTheme(string name, CardThemeColor.CardThemeColorType type, CardThemeColor colors)
        {
            this.name = name;
            this.type = type;
            this.colors = colors;
        }
    }
}
