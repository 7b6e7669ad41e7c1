// Stand-in for Sonigon (the game's sound library): a container's settings.
namespace Sonigon.Internal
{
    public class SoundContainerSetting
    {
        public bool volumeIntensityEnable;
    }
}
