using System;
using System.Linq;
using System.Reflection;
using DalbeVel.Cards;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace DalbeVel.Tests
{
    public class AuraTests : GameTest
    {
        private readonly ITestOutputHelper output;
        public AuraTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Probe()
        {
            Pick(Me, "Planet");
            Host.Run(UnboundLib.GameModes.GameModeManager.TriggerHook("PointStart"));
            
            for (int i = 0; i < 150; i += 1)
            {
                Engine.Step(0.02f);
                if (i % 10 == 0) output.WriteLine($"{i} me {Me.transform.position} enemy {Enemy.transform.position} hp {Enemy.data.health} playing {Me.data.isPlaying} mine {Me.data.view?.IsMine} layer {Me.gameObject.layer}");
            }
        }
    }
}
