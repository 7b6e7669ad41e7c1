using DalbeVel.Cards;
using DalbeVel.Effects;
using UnityEngine;
using Xunit;

namespace DalbeVel.Tests
{
    // Issue 21: slips in the mod seen in play (the block cooldown floor, Immunity: Rooted at the map's edge, Bounce Converter's health).
    public class SlipTests : GameTest
    {
        // Five Step Back take the cooldown in force under 1.5 s: Dominion's mono (alone, without the
        // GARRALORBalanceMono every player gets) and GARRALORBalanceMono each raise it back to the floor.
        [Fact]
        public void TheBlockCooldownFloorHoldsTheCooldownInForce()
        {
            Pick(Me, "Dominion", "Aura: Weakening", "Step Back", "Step Back", "Step Back", "Step Back", "Step Back");
            Object.Destroy(Me.GetComponent<GARRALORBalanceMono>());
            Pick(Enemy, "Step Back", "Step Back", "Step Back", "Step Back", "Step Back");
            Host.Advance(1.1f);

            Assert.NotNull(Me.GetComponent<DominionMono>());
            Assert.Equal(1.5f, Me.data.block.Cooldown(), 3);
            Assert.Equal(1.5f, Enemy.data.block.Cooldown(), 3);
        }
    }
}
