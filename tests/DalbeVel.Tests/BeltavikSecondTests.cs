using System.Linq;
using DalbeVel.Cards;
using DalbeVel.Effects;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace DalbeVel.Tests
{
    public class BeltavikSecondTests : GameTest
    {
        private readonly ITestOutputHelper output;

        public BeltavikSecondTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        [Fact]
        public void Explore()
        {
            Pick(Me, "Earthspears");
            output.WriteLine("after pick: " + (Me.GetComponent<EarthspearsEffect>() != null));
            Host.Advance(0.1f);
            output.WriteLine("after frame: " + (Me.GetComponent<EarthspearsEffect>() != null));
            Trigger(GameModeHooks.HookBattleStart);
            output.WriteLine("after battle: " + (Me.GetComponent<EarthspearsEffect>() != null));
            Trigger(GameModeHooks.HookGameEnd);
            output.WriteLine("after gameend: " + (Me.GetComponent<EarthspearsEffect>() != null));
            output.WriteLine(string.Join(",", Me.GetComponentsInChildren<MonoBehaviour>().Select(m => m.GetType().Name)));
        }
    }
}
