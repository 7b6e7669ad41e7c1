// Stand-in for Sonigon (the game's sound library): the sound manager, which plays nothing.
using UnityEngine;

namespace Sonigon
{
    public class SoundManager : MonoBehaviour
    {
        private static SoundManager instance;

        public static SoundManager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("SoundManager");
                    Object.DontDestroyOnLoad(go);
                    instance = go.AddComponent<SoundManager>();
                }
                return instance;
            }
        }

        // The transform sounds are parented to when they play at a position.
        public Transform GetTransform()
        {
            return transform;
        }

        // Sounds play nothing here: there is no audio device.
        public void Play(SoundEvent soundEvent, Transform owner, params SoundParameterIntensity[] soundParameters)
        {
        }

        public void PlayAtPosition(SoundEvent soundEvent, Transform owner, Transform position, params SoundParameterIntensity[] soundParameters)
        {
        }
    }
}
