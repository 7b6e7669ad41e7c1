// Stand-in for the game ROUNDS: CardInfoStat, one stat line printed on a card.
using System;

[Serializable]
public class CardInfoStat
{
    public enum SimpleAmount
    {
        notAssigned,
        aLittleBitOf,
        Some,
        aLotOf,
        aHugeAmountOf,
        slightlyLower,
        lower,
        aLotLower,
        slightlySmaller,
        smaller
    }

    public bool positive;
    public string stat;
    public string amount;
    public SimpleAmount simepleAmount;
}
