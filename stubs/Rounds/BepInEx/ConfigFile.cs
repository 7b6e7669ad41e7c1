// Stand-in for BepInEx (ships with the game's mod setup): the plugin's config file (the mod reads no entries).
namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
        }

        public string ConfigFilePath { get; }
    }
}
