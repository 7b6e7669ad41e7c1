// Stand-in for the game ROUNDS: CodeAnimation, the scripted pop-in visual of stun and silence (state only; nothing is drawn).
using UnityEngine;

public class CodeAnimationInstance
{
    public enum AnimationUse
    {
        None,
        In,
        Out
    }
}

public class CodeAnimation : MonoBehaviour
{
    public CodeAnimationInstance[] animations = new CodeAnimationInstance[0];
    public CodeAnimationInstance.AnimationUse currentState;
    public bool isPlaying;

    public void PlayIn()
    {
        currentState = CodeAnimationInstance.AnimationUse.In;
        isPlaying = true;
    }

    public void PlayOut()
    {
        currentState = CodeAnimationInstance.AnimationUse.Out;
        isPlaying = false;
    }
}
