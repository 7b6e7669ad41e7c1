/*
 * Checks that starting the mod registers 198 cards from it, 32 of them hidden, with Aegis in
 * NonAuraCards, and that picking Minigun by name gives Me only that card, changes its gun's stats,
 * and gives the enemy nothing.
 */
using System.Linq;
using UnboundLib.Utils;
using UnityEngine;
using Xunit;

namespace DalbeVel.Tests
{
    public class PluginTests : GameTest
    {
        [Fact]
        public void StartRegistersEveryCardWithItsCategoryPass()
        {
            Assert.Equal(198, CardManager.cards.Values.Count(Host.FromMod));
            Assert.Equal(32, DalbeVel.hiddenCards.Count);
            CardInfo aegis = CardManager.cards.Values.Single(c => c.cardInfo.cardName == "Aegis").cardInfo;
            Assert.Contains(aegis.categories, c => c.name == "NonAuraCards");
        }

        [Fact]
        public void ACardPickedByTitleReachesThePlayerWithItsStats()
        {
            Gun gun = Me.data.weaponHandler.gun;
            float damage = gun.damage;
            int ammo = gun.GetComponentInChildren<GunAmmo>().maxAmmo;

            Pick(Me, "Minigun");

            Assert.Equal("Minigun", Me.data.currentCards.Single().cardName);
            // The base values were read before the pick, so these checks hold for any starting
            // damage or ammo.
            Assert.Equal(damage * 0.15f, gun.damage, 4);
            Assert.Equal(ammo + 20, gun.GetComponentInChildren<GunAmmo>().maxAmmo);
            Assert.Empty(Enemy.data.currentCards);
        }
    }
}
