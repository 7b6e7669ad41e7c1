// Stand-in for the game ROUNDS: SilenceHandler, the silence timer; a silenced player can't block.
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class SilenceHandler : MonoBehaviour
{
    public CodeAnimation codeAnim;

    private CharacterData data;
    private float silenceTime;

    private void Awake()
    {
        data = GetComponent<CharacterData>();
    }

    private void Update()
    {
        if (silenceTime <= 0f)
        {
            return;
        }
        silenceTime -= Time.deltaTime;
        if (silenceTime <= 0f)
        {
            StopSilence();
        }
    }

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_AddSilence(float f)
    {
        if (f <= 0f || data.dead || f <= silenceTime)
        {
            return;
        }
        silenceTime = f;
        data.isSilenced = true;
        if (codeAnim != null)
        {
            codeAnim.PlayIn();
        }
    }

    public void StopSilence()
    {
        silenceTime = 0f;
        data.isSilenced = false;
        if (codeAnim != null)
        {
            codeAnim.PlayOut();
        }
    }
}
