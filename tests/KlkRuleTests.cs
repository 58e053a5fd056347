using System.Linq;
using OtherverseCards.Sections.KillLaKill;
using UnityEngine;
using Xunit;

namespace OtherverseCards.Tests
{
    /// <summary>Kill la Kill: the offer gates, the battle-start/point-end resets and the rules the cards rest on.</summary>
    [Collection("Plugin")]
    public class KlkRuleTests
    {
        private static GeneralInput In(Player p) => p.data.input;

        private static string[] Offered(Player p, string[] among) =>
            GameHost.Offer(p).Select(c => c.cardName).Where(among.Contains).ToArray();

        [Fact]
        public void GatedCardsAreOfferedOnlyOnceTheirPrerequisitesAreHeld()
        {
            var p = Battle.Start();
            string[] gated = { "Two-Star Uniform", "Three-Star Uniform", "Decapitation Mode", "Kamui Shippu",
                "Life Fiber Override", "Twin Scissor Blades", "Kamui Scissor Blade", "Senketsu Kisaragi" };
            Assert.Empty(Offered(p[0], gated));

            Battle.Pick(p[0], "One-Star Uniform,Kamui");
            // Kamui Scissor Blade needs Scissor Blade as well.
            Assert.Equal(new[] { "Two-Star Uniform", "Kamui Shippu", "Life Fiber Override", "Senketsu Kisaragi" }, Offered(p[0], gated));

            Battle.Pick(p[0], "Two-Star Uniform,Scissor Blade");
            Assert.Equal(gated, Offered(p[0], gated));
            Assert.Empty(Offered(p[1], gated));
        }

        [Fact]
        public void BattleStartRecallsThrownBladesRefuelsShippuAndRearmsTheKnit()
        {
            var p = Battle.Start("Scissor Blade,Twin Scissor Blades,Kamui Shippu,Life Fiber Sync", null, new Vector2(-4f, -7.5f), new Vector2(4f, -7.5f));
            In(p[0]).shieldWasPressed = true;
            GameHost.Step();
            Assert.Single(Object.FindObjectsOfType<KlkBoomerang>());
            GameHost.Hook("BattleStart");
            GameHost.Step();
            Assert.Empty(Object.FindObjectsOfType<KlkBoomerang>());

            p[0].data.health = 20f;
            Battle.Run(p, 2f);
            p[0].data.health = 20f;
            GameHost.Hook("BattleStart");
            Battle.Run(p, 2f);
            // Knit again: 40% of 125.
            Assert.Equal(70, p[0].data.health, 0.5);

            In(p[0]).jumpWasPressed = In(p[0]).jumpIsPressed = true;
            Battle.Run(p, 2.3f);
            GameHost.Hook("BattleStart");
            Battle.Run(p, 1.2f);
            // 3.5 s aloft on a 2.5 s tank: refilled at battle start.
            Assert.True(p[0].transform.position.y > -6f, "at " + p[0].transform.position);
        }

        [Fact]
        public void PointEndEndsKamuiSyncAndScourgeChargeButNotTheSpentKnit()
        {
            var p = Battle.Start("Kamui,Shinra-Koketsu,Scourge Regalia,Life Fiber Sync", null, new Vector2(-3f, -7.5f), new Vector2(3f, -7.5f));
            p[0].data.health = 20f;
            Battle.Run(p, 2f);
            p[0].data.healthHandler.CallTakeDamage(Vector2.right * 30f, p[0].transform.position, null, p[1]);
            In(p[0]).shieldWasPressed = true;
            GameHost.Step();

            GameHost.Hook("PointEnd");
            float health = p[0].data.health;
            In(p[0]).shootWasPressed = true;
            Battle.Run(p, 0.5f);
            // Kamui asleep (no drain, no bonus) and the sync window shut: a plain bullet, life steal only.
            Assert.Equal(health + 55 * 0.3, p[0].data.health, 0.01);
            Assert.Equal(45f, p[1].data.health, 1);
            // The charge of 30 is gone: 30 more does not fill the shackles.
            p[0].data.healthHandler.CallTakeDamage(Vector2.right * 30f, p[0].transform.position, null, p[1]);
            Battle.Run(p, 0.1f);
            Assert.Equal(45f, p[1].data.health, 1);
            // The knit stays spent until the next battle.
            p[0].data.health = 20f;
            Battle.Run(p, 1f);
            Assert.Equal(20f, p[0].data.health, 2);
        }

        [Fact]
        public void KamuiDrainStopsAtItsFloorAndABlockInsideItsCooldownDoesNotReawaken()
        {
            var p = Battle.Start("Kamui,Three-Star Uniform");
            p[0].data.health = 30f;
            In(p[0]).shieldWasPressed = true;
            Battle.Run(p, 3.2f);

            // 7.5 a second for 3 s would leave 7.5: it stops at 15% of 150.
            Assert.Equal(22.5f, p[0].data.health, 2);
            // The 3 s block cooldown is over, Kamui's 4 s cooldown is not.
            In(p[0]).shieldWasPressed = true;
            GameHost.Step();
            Assert.True(p[0].data.block.IsBlocking());
            Assert.False(p[0].GetComponent<KlkKamui>().IsAwake);
        }
    }
}
