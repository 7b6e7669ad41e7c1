using System.Linq;
using DalbeVel.Cards;
using DalbeVel.Effects;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace DalbeVel.Tests
{
    public class BeltavikFirstTests : GameTest
    {
        private readonly ITestOutputHelper output;

        public BeltavikFirstTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        [Fact]
        public void Explore()
        {
            Pick(Me, "Blazing Trail", "Scorch");
            output.WriteLine(string.Join(",", Me.data.currentCards.Select(c => c.cardName)));
            Host.Advance(0.1f);
            Trigger(GameModeHooks.HookBattleStart);
            Trigger(GameModeHooks.HookPointStart);
            GameManager.instance.battleOngoing = true;
            Host.Advance(1f);
            output.WriteLine($"fire near me {TrailFire.FindNearestFire(Me.transform.position, 2f, Me.playerID)?.transform.position}");
            Enemy.transform.position = Me.transform.position + new Vector3(0.3f, 0, 0);
            Host.Advance(1f);
            output.WriteLine($"burn {Enemy.GetComponent<BurnEffect>() != null} hp {Enemy.data.health}");
            Enemy.transform.position = new Vector3(8, -8.5f, 0);
            Me.data.aimDirection = new Vector3(0.3f, -1f, 0).normalized;
            Me.data.weaponHandler.gun.Attack(0f);
            Host.Advance(1f);
            for (int x = -8; x < 10; x++) output.WriteLine($"{x} {TrailFire.FindNearestFire(new Vector3(x, -9, 0), 0.5f, Me.playerID)?.transform.position}");
        }
    }
}
