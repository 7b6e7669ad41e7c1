// Stand-in for the game ROUNDS: BlockTrigger, a component on a player that acts when that player blocks, and the kinds of block.
using UnityEngine;
using UnityEngine.Events;

public class BlockTrigger : MonoBehaviour
{
    public enum BlockTriggerType
    {
        Default,
        Echo,
        Empower,
        ShieldCharge,
        Wall
    }

    public UnityEvent triggerEvent = new UnityEvent();

    // Called by Block.DoBlock on the blocking player's triggers.
    public void DoBlock(BlockTriggerType triggerType)
    {
        triggerEvent?.Invoke();
    }
}
