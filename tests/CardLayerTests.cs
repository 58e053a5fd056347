using OtherverseCards.Cards;
using OtherverseCards.Sections.Fate;
using UnityEngine;
using Xunit;

namespace OtherverseCards.Tests
{
    [Collection("Plugin")]
    public class CardLayerTests
    {
        [Fact]
        public void StatCardMultipliesThePlayersStatsPerCopy()
        {
            var p = Battle.Start("Saber Class,Saber Class")[0];
            Assert.Equal(100f * 1.25f * 1.25f, p.data.maxHealth, 2);
            Assert.Equal(1.2f * 1.2f, p.data.weaponHandler.gun.damage, 3);
            Assert.Equal(0.85f * 0.85f, p.data.block.cdMultiplier, 3);
        }

        [Fact]
        public void ComponentCardAddsItsEffectOnceAndCopiesCountEachCopy()
        {
            var p = Battle.Start("Rho Aias,Rho Aias")[0];
            Assert.Single(p.GetComponents<FateRhoAiasEffect>());
            Assert.Equal(2, Copies.Of<FateRhoAiasEffect>(p));

            var card = GameHost.Card("Rho Aias");
            GameHost.Remove(p, card);
            Assert.NotNull(p.GetComponent<FateRhoAiasEffect>());
            Assert.Equal(1, Copies.Of<FateRhoAiasEffect>(p));
            GameHost.Remove(p, card);
            Assert.Null(p.GetComponent<FateRhoAiasEffect>());
        }
    }
}
