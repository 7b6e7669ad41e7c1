// Stand-in for the game ROUNDS: CardThemeColor, a card theme's colours and the enum that names the themes.
using UnityEngine;

public class CardThemeColor
{
    public enum CardThemeColorType
    {
        DestructiveRed,
        FirepowerYellow,
        DefensiveBlue,
        TechWhite,
        EvilPurple,
        PoisonGreen,
        NatureBrown,
        ColdBlue,
        MagicPink
    }

    public CardThemeColorType themeType;
    public Color bgColor;
    public Color targetColor;
}
