/*
 * Checks Edgerunners card rules through the game's offer and round hooks rather than through a
 * single card's effect. Each test builds a two-player battle with Battle.Start, then either picks
 * cards and inspects GameHost.Offer, or sets input flags, calls damage and hooks directly, and
 * advances time with Battle.Run. Results are read back as health, Second Heart charges, movement
 * speed or camera position. The Plugin collection is shared with EdgerunnersTests, so xUnit never
 * runs the two classes in parallel.
 */
using System.Linq;
using OtherverseCards.Sections.Edgerunners;
using UnityEngine;
using Xunit;

namespace OtherverseCards.Tests
{
    /// <summary>Edgerunners gates through the game's card offer, the round resets and the rules a card's job rests on.</summary>
    [Collection("Plugin")]
    public class EdgerunnersRulesTests
    {
        /// <summary>
        /// True when any card in GameHost.Offer(p) has exactly this cardName.
        /// </summary>
        private static bool Offered(Player p, string title) => GameHost.Offer(p).Any(c => c.cardName == title);

        [Fact]
        public void GatedCardsAreOfferedOnlyOnceTheirPrerequisitesAreHeld()
        {
            var me = Battle.Start()[0];
            string[] gated =
            {
                "Sandevistan Overdrive", "Smart Gun Link", "Short Circuit", "Second Heart", "Cyberpsychosis",
                "Time Snap", "Projectile Launcher", "Afterimage Blades", "Full Borg",
            };
            // Before any pick none of the gated cards is offered, while the base Sandevistan is.
            Assert.All(gated, t => Assert.False(Offered(me, t), t));
            Assert.True(Offered(me, "Sandevistan"));

            Battle.Pick(me, "Sandevistan");
            Assert.True(Offered(me, "Sandevistan Overdrive"));
            Assert.True(Offered(me, "Cyberpsychosis"));
            // One Sandevistan opens Overdrive and Cyberpsychosis. Time Snap shows up only after
            // Overdrive is also picked, and Afterimage Blades only after Mantis Blades.
            Assert.False(Offered(me, "Time Snap"));
            Assert.False(Offered(me, "Afterimage Blades"));
            Battle.Pick(me, "Sandevistan Overdrive");
            Assert.True(Offered(me, "Time Snap"));

            Battle.Pick(me, "Mantis Blades");
            Assert.True(Offered(me, "Afterimage Blades"));
            Assert.True(Offered(me, "Projectile Launcher"));
            // One arm: the other arm cyberware is shut out.
            Assert.False(Offered(me, "Gorilla Arms"));
            Assert.False(Offered(me, "Monowire"));

            Battle.Pick(me, "Kiroshi Optics");
            Assert.True(Offered(me, "Smart Gun Link"));
            Assert.True(Offered(me, "Short Circuit"));
            Battle.Pick(me, "Subdermal Armor");
            Assert.True(Offered(me, "Second Heart"));
            // Subdermal Armor alone opens Second Heart. Full Borg appears only once Cyberskeleton
            // is held as well.
            Assert.False(Offered(me, "Full Borg"));
            Battle.Pick(me, "Cyberskeleton");
            Assert.True(Offered(me, "Full Borg"));
        }

        [Fact]
        public void UsedChargesStayUsedAtPointEndAndReturnAtBattleStart()
        {
            var p = Battle.Start("Sandevistan", "Second Heart");
            var me = p[0].data;
            var foe = p[1].data;
            me.input.shieldWasPressed = true;
            // A 150 hit on a 100-health foe is lethal, so the 50 left shows Second Heart spent its
            // charge on a revive.
            foe.healthHandler.CallTakeDamage(Vector2.up * 150f, p[1].transform.position, null, p[0]);
            Assert.Equal(50f, foe.health, 2);
            // By 2.2 s the plain Sandevistan burst started by the block has ended;
            // EdgerunnersTests sees speed back to 1 at that time.
            Battle.Run(p, 2.2f);

            GameHost.Hook("PointEnd");
            Assert.Equal(0, foe.GetComponent<ErSecondHeart>().Charges);
            // The block itself is ready again; the burst is not.
            me.block.counter = me.block.Cooldown();
            me.input.shieldWasPressed = true;
            Battle.Run(p, 0.1f);
            // Speed stays at the base 1, so PointEnd did not refill the burst.
            Assert.Equal(1f, me.stats.movementSpeed, 3);

            GameHost.Hook("BattleStart");
            Assert.Equal(1, foe.GetComponent<ErSecondHeart>().Charges);
            me.block.counter = me.block.Cooldown();
            me.input.shieldWasPressed = true;
            Battle.Run(p, 0.1f);
            // After BattleStart the same block gives the 1.5 burst speed again.
            Assert.Equal(1.5f, me.stats.movementSpeed, 3);
        }

        [Fact]
        public void ABlockedMantisLungeStrikesSparksInsteadOfASlash()
        {
            var p = Battle.Start("Mantis Blades", null, null, new Vector2(-6f, -7.5f));
            // The foe blocks first and gets 0.04 s for its block to be up before the lunge
            // arrives.
            p[1].data.input.shieldWasPressed = true;
            Battle.Run(p, 0.04f);
            // The camera position is taken after the foe's block, so any shake from the lunge
            // alone shows as a difference.
            Vector2 rest = Camera.main.transform.position;
            p[0].data.input.shieldWasPressed = true;
            Battle.Run(p, 0.2f);
            // A slash would shake the camera.
            Assert.Equal(rest, (Vector2)Camera.main.transform.position);
        }

        [Fact]
        public void AChainLungeOnATargetOnTopOfTheOwnerSlicesInPlaceForFullDamage()
        {
            // The chain's aim to a target 0.002 away is 0.2 long: too short to dash.
            var p = Battle.Start("Mantis Blades", null, new Vector2(-6f, -7.5f), new Vector2(-5.5f, -7.5f));
            p[0].GetComponent<ErMantis>().Lunge(new Vector2(0.2f, 0f), 1f, 1f);
            // 100 health less the 60 slash leaves 40, the same as a full lunge in
            // MantisBladesLungeThroughAndSliceTheEnemy.
            Assert.Equal(40f, p[1].data.health, 2);
        }

        [Fact]
        public void SecondHeartIgnoresBlockedAndNonLethalHits()
        {
            var p = Battle.Start(null, "Second Heart");
            var foe = p[1].data;
            var heart = p[1].GetComponent<ErSecondHeart>();
            p[0].data.input.shootWasPressed = true;
            Battle.Run(p, 0.6f);
            // One 55 bullet leaves 45 and keeps the charge, since it was not lethal.
            Assert.Equal(45f, foe.health, 2);
            Assert.Equal(1, heart.Charges);

            // A killing hit into a block, then a huge hit that may not kill.
            foe.input.shieldWasPressed = true;
            Battle.Run(p, 0.04f);
            foe.healthHandler.CallTakeDamage(Vector2.up * 100f, p[1].transform.position, null, p[0]);
            // Health stays at 45, so the block stopped the 100 hit and the charge was not touched.
            Assert.Equal(45f, foe.health, 2);
            Battle.Run(p, 0.3f);
            foe.healthHandler.CallTakeDamage(Vector2.up * 500f, p[1].transform.position, null, p[0], false);
            // Health ends at 1 rather than 0 and the charge is still 1, so a hit that cannot kill
            // does not spend Second Heart.
            Assert.Equal(1f, foe.health, 2);
            Assert.Equal(1, heart.Charges);
        }
    }
}
