// Stand-in for the game ROUNDS: CardChoiceVisuals, the pick screen (which player's pick it shows; nothing is drawn).
using UnityEngine;

public class CardChoiceVisuals : MonoBehaviour
{
    private static CardChoiceVisuals current;

    public bool isShowinig;
    public int currentPlayerIndex = -1;

    public static CardChoiceVisuals instance
    {
        get
        {
            if (current == null)
            {
                RoundsHost.EnsureGame();
            }
            return current;
        }
    }

    private void Awake()
    {
        current = this;
    }

    public void Show(int pickerID = 0, bool animateIn = false)
    {
        isShowinig = true;
        currentPlayerIndex = pickerID;
    }

    public void Hide()
    {
        isShowinig = false;
        currentPlayerIndex = -1;
    }
}
