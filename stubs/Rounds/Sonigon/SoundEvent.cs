// Stand-in for Sonigon (the game's sound library): a sound event and the containers of clips it plays.
using Sonigon.Internal;
using UnityEngine;

namespace Sonigon
{
    public class SoundEvent : ScriptableObject
    {
        public SoundContainer[] soundContainerArray = new SoundContainer[1];
    }

    public class SoundContainer : ScriptableObject
    {
        public AudioClip[] audioClip = new AudioClip[1];

        public SoundContainerSetting setting = new SoundContainerSetting();
    }
}
