// Stand-in for the game ROUNDS: DelayEvent, which raises its event some seconds after it starts.
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class DelayEvent : MonoBehaviour
{
    public float time = 0.5f;
    public UnityEvent delayedEvent = new UnityEvent();

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(time);
        delayedEvent?.Invoke();
    }
}
