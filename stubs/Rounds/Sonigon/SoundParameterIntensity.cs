// Stand-in for Sonigon (the game's sound library): the intensity parameter of a played sound.
namespace Sonigon
{
    public enum UpdateMode
    {
        Once,
        Continuous
    }

    public class SoundParameterIntensity
    {
        public float intensity;

        public UpdateMode updateMode;

        public SoundParameterIntensity(float intensity, UpdateMode updateMode = UpdateMode.Once)
        {
            this.intensity = intensity;
            this.updateMode = updateMode;
        }
    }
}
