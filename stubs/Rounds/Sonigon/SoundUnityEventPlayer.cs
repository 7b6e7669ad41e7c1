// Stand-in for Sonigon (the game's sound library): SoundUnityEventPlayer, which plays its start sound when it starts (playing nothing).
using Sonigon;
using UnityEngine;

namespace SoundImplementation
{
    public class SoundUnityEventPlayer : MonoBehaviour
    {
        public SoundEvent soundStart;

        private void Start()
        {
            if (soundStart != null)
            {
                SoundManager.Instance.Play(soundStart, transform);
            }
        }
    }
}
