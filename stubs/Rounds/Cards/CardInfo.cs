// Stand-in for the game ROUNDS: CardInfo, a card's name, text, rarity, theme, categories and stat lines.
using UnityEngine;

public class CardInfo : MonoBehaviour
{
    public enum Rarity
    {
        Common,
        Uncommon,
        Rare
    }

    public string cardName = "";
    public string cardDestription = "";
    public CardInfoStat[] cardStats = new CardInfoStat[0];
    public Rarity rarity;
    public CardThemeColor.CardThemeColorType colorTheme;
    public GameObject cardArt;
    public CardCategory[] categories = new CardCategory[0];
    public CardCategory[] blacklistedCategories = new CardCategory[0];
    public bool allowMultiple = true;
    public CardInfo sourceCard;
}
