// Stand-in for the game ROUNDS: StunHandler, the stun timer; a stunned player can't move, shoot or block.
using System.Runtime.CompilerServices;
using UnityEngine;

public class StunHandler : MonoBehaviour
{
    public CodeAnimation codeAnim;

    private CharacterData data;
    private float stunTime;

    private void Awake()
    {
        data = GetComponent<CharacterData>();
    }

    private void Update()
    {
        if (stunTime <= 0f)
        {
            return;
        }
        stunTime -= Time.deltaTime;
        if (stunTime <= 0f)
        {
            StopStun();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddStun(float f)
    {
        if (f <= 0f || data.dead || f <= stunTime)
        {
            return;
        }
        stunTime = f;
        data.isStunned = true;
        if (codeAnim != null)
        {
            codeAnim.PlayIn();
        }
    }

    public void StopStun()
    {
        stunTime = 0f;
        data.isStunned = false;
        if (codeAnim != null)
        {
            codeAnim.PlayOut();
        }
    }
}
