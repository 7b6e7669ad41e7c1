using System;
using System.Linq;
using UnboundLib.GameModes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalbeVel.Tests
{
    // The plugin, loaded once as the example host loads it (BepInEx's loader, Awake, Start, the category pass).
    public class PluginFixture
    {
        public readonly BepInEx.BaseUnityPlugin plugin;

        public PluginFixture()
        {
            plugin = Host.LoadPlugin();
            // Fails the whole collection with one reason, rather than each test later on a missing
            // plugin.
            if (plugin == null)
            {
                throw new InvalidOperationException("no plugin in the DalbeVel assembly");
            }
        }
    }

    /// <summary>
    /// All tests in this collection share the one PluginFixture. With parallelisation off they run
    /// one at a time, since they share the game's static instances.
    /// </summary>
    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<PluginFixture>
    {
    }

    // Each test starts a game: two players, the GameStart hooks; then picks by title and plays.
    [Collection("game")]
    public abstract class GameTest
    {
        /// <summary>
        /// xUnit builds a new test class instance per test, so each test gets a fresh Match and no
        /// picks carry over.
        /// </summary>
        protected readonly Match match = new Match();

        protected Player Me => match.players[0];

        protected Player Enemy => match.players[1];

        protected void Pick(Player player, params string[] titles)
        {
            match.Pick(player, titles.ToList());
        }

        protected static void Trigger(string hook)
        {
            Host.Run(GameModeManager.TriggerHook(hook));
        }
    }
}
