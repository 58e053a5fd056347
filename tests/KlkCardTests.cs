/*
 * Runs each Kill la Kill card in a battle, mostly with both players placed by hand, and asserts
 * health, position, block state, silence and object counts. In and X shorten access to input and x
 * position. Ground counts the enabled static colliders of the current map at a point, which shows
 * whether the terrain there was cut. Several tests first hold block for one GameHost step to
 * awaken Kamui and then act while it is awake.
 */
using System.Linq;
using OtherverseCards.Sections.KillLaKill;
using UnityEngine;
using Xunit;

namespace OtherverseCards.Tests
{
    /// <summary>Kill la Kill: each card in a battle run the way the example runs it.</summary>
    [Collection("Plugin")]
    public class KlkCardTests
    {
        /// <summary>
        /// The default placement is 6 units apart on the floor line y = −7.5.
        /// </summary>
        private static readonly Vector2 Left = new Vector2(-3f, -7.5f), Right = new Vector2(3f, -7.5f);

        private static GeneralInput In(Player p) => p.data.input;

        private static float X(Player p) => p.transform.position.x;

        /// <summary>
        /// Only enabled colliders without an attached rigidbody that contain the point are counted,
        /// so 0 means nothing solid is left there.
        /// </summary>
        private static int Ground(Vector2 at) =>
            MapManager.instance.currentMap.Map.GetComponentsInChildren<Collider2D>().Count(c => c.enabled && c.attachedRigidbody == null && c.OverlapPoint(at));

        [Fact]
        public void OneStarUniformRaisesHealthAndBulletDamage()
        {
            var p = Battle.Start("One-Star Uniform", null, Left, Right);
            // Max health is 125, compared to two decimal places.
            Assert.Equal(125f, p[0].data.maxHealth, 2);

            In(p[0]).shootWasPressed = true;
            Battle.Run(p, 0.5f);

            // 55 × 1.15 = 63.25, leaving 36.75.
            Assert.Equal(100 - 55 * 1.15, p[1].data.health, 0.1);
        }

        [Fact]
        public void TwoStarUniformRaisesHealthDamageAndSpeed()
        {
            var p = Battle.Start("Two-Star Uniform");
            In(p[0]).shootWasPressed = true;
            In(p[0]).direction = Vector3.left;
            In(p[1]).direction = Vector3.right;
            Battle.Run(p, 1.2f);

            Assert.Equal(135f, p[0].data.maxHealth, 2);
            Assert.Equal(100 - 55 * 1.25, p[1].data.health, 0.1);
            // Both ran apart for the same time; the wearer covered about 10% more ground.
            Assert.True(-10f - X(p[0]) > 1.07f * (X(p[1]) - 10f), $"{X(p[0])} vs {X(p[1])}");
        }

        [Fact]
        public void ThreeStarUniformRaisesHealthAndShortensBlockCooldown()
        {
            var p = Battle.Start("Three-Star Uniform");
            // Both players block at once, so both cooldowns start together.
            In(p[0]).shieldWasPressed = In(p[1]).shieldWasPressed = true;
            Battle.Run(p, 3.2f);
            In(p[0]).shieldWasPressed = In(p[1]).shieldWasPressed = true;
            // A single step after the second press shows which player could block again.
            GameHost.Step();

            Assert.Equal(150f, p[0].data.maxHealth, 2);
            // 4 s x 0.75: the wearer blocks again after 3.2 s, the other player not yet.
            Assert.True(p[0].data.block.IsBlocking());
            Assert.False(p[1].data.block.IsBlocking());
        }

        [Fact]
        public void ScissorBladeSlashHitsTheFoeInFrontAndCutsItsBulletAndAThinPlatform()
        {
            var p = Battle.Start("Scissor Blade", null, new Vector2(-10f, -7.5f), new Vector2(-7f, -7.5f));
            // A thin platform, 0.5 wide and 2 tall, is parented to the map so that Ground counts
            // it; it stands just right of player two at x = −7.
            var platform = new GameObject("Platform");
            platform.transform.SetParent(MapManager.instance.currentMap.Map.transform, false);
            platform.transform.position = new Vector3(-6.7f, -5.5f, 0f);
            platform.transform.localScale = new Vector3(0.5f, 2f, 1f);
            platform.AddComponent<BoxCollider2D>().size = Vector2.one;

            In(p[1]).shootWasPressed = true;
            GameHost.Step();
            Assert.Single(Object.FindObjectsOfType<ProjectileHit>());
            In(p[0]).shieldWasPressed = true;
            GameHost.Step();

            Assert.Empty(Object.FindObjectsOfType<ProjectileHit>());
            // A point inside the platform must be empty after the slash.
            Assert.Equal(0, Ground(new Vector2(-6.7f, -5.6f)));
            Assert.Equal(1, Ground(new Vector2(-6.7f, -9.4f))); // the floor under the fan is too thick to cut
            // 55 left of 100 means the slash dealt 45.
            Assert.Equal(55f, p[1].data.health, 1);
            Battle.Run(p, 0.3f);
            // Player two started at −7, so ending past −5 means it was knocked back.
            Assert.True(X(p[1]) > -5f, "knocked back to " + X(p[1]));
        }

        [Fact]
        public void DecapitationModeReachesFartherAndExecutesALowFoe()
        {
            var p = Battle.Start("Scissor Blade,Decapitation Mode", "One-Star Uniform", new Vector2(-10f, -7.5f), new Vector2(-4f, -7.5f));
            // 6 units away: past the plain reach (4.6 + body). 45 x 2.2 = 99 would leave 11 of 125,
            // under the 20% line, so the hit is made lethal.
            p[1].data.health = 110f;
            In(p[0]).shieldWasPressed = true;
            Battle.Run(p, 0.1f);

            Assert.True(p[1].data.dead);
        }

        [Fact]
        public void KamuiAwakensOnBlockForMoreDamageAndSpeedWhileBloodDrains()
        {
            var p = Battle.Start("Kamui", null, new Vector2(-10f, -7.5f), new Vector2(0f, -7.5f));
            In(p[0]).shieldWasPressed = true;
            // One step with block held awakens Kamui before the shooting and running start.
            GameHost.Step();
            In(p[0]).shootWasPressed = true;
            In(p[0]).direction = Vector3.left;
            In(p[1]).direction = Vector3.right;
            Battle.Run(p, 1f);

            // 55 × 1.6 = 88, leaving 12.
            Assert.Equal(100 - 55 * 1.6, p[1].data.health, 0.1);
            // Starting from 0, player two must cover less than 1/1.2 of the wearer's distance.
            Assert.True(-10f - X(p[0]) > 1.2f * X(p[1]), $"{X(p[0])} vs {X(p[1])}");
            // 5% of max health a second.
            Assert.Equal(95, p[0].data.health, 0.5);
        }

        [Fact]
        public void KamuiShippuFliesOnFuelAndEndlesslyWhileKamuiIsAwake()
        {
            var p = Battle.Start("Kamui Shippu");
            // Jump is both pressed and held, so the flight continues.
            In(p[0]).jumpWasPressed = In(p[0]).jumpIsPressed = true;
            Battle.Run(p, 1.5f);
            // A plain jump is back on the ground after 0.9 s.
            Assert.True(p[0].transform.position.y > -5f, "at " + p[0].transform.position);
            // After 3.6 s in all, the fuel is spent and the wearer is back on y = −7.5.
            Battle.Run(p, 2.1f);
            Assert.Equal(-7.5f, p[0].transform.position.y, 1);

            // The second battle has Kamui awake, and the wearer is still above −4 after the same
            // 3.6 s.
            var q = Battle.Start("Kamui,Kamui Shippu");
            In(q[0]).shieldWasPressed = true;
            GameHost.Step();
            In(q[0]).jumpWasPressed = In(q[0]).jumpIsPressed = true;
            Battle.Run(q, 3.6f);
            Assert.True(q[0].transform.position.y > -4f, "at " + q[0].transform.position);
        }

        [Fact]
        public void LifeFiberSyncKnitsAtLowHealthAndStealsLife()
        {
            var p = Battle.Start("Life Fiber Sync", null, Left, Right);
            Assert.Equal(125f, p[0].data.maxHealth, 2);
            In(p[1]).shootWasPressed = true;
            Battle.Run(p, 0.4f);
            In(p[1]).shootWasPressed = true;
            Battle.Run(p, 2f);

            // 125 - 110 = 15, under 30%: the fibers knit 40% of max health back.
            Assert.Equal(15 + 50, p[0].data.health, 0.5);
            In(p[0]).shootWasPressed = true;
            Battle.Run(p, 0.4f);
            // Lifesteal of 30% of the 55 dealt: 65 + 16.5 = 81.5.
            Assert.Equal(65 + 55 * 0.3, p[0].data.health, 0.5);
        }

        [Fact]
        public void RendingStacksRaiseDamageTakenAndFullStacksSilence()
        {
            var p = Battle.Start("Rending", null, Left, Right);
            // 1000 health keeps the target alive through all five shots.
            p[1].data.maxHealth = p[1].data.health = 1000f;
            var taken = new float[5];
            for (int i = 0; i < 5; i++)
            {
                float before = p[1].data.health;
                In(p[0]).shootWasPressed = true;
                // The third shot empties the magazine: wait out the reload.
                Battle.Run(p, i == 2 ? 1.8f : 0.4f);
                taken[i] = before - p[1].data.health;
            }

            // Each stack adds 8%: 55, 59.4, 63.8, 68.2, then 72.6.
            for (int i = 0; i < 5; i++) Assert.Equal(55 * (1 + 0.08 * i), taken[i], 0.1);
            Assert.True(p[1].data.isSilenced);
        }

        [Fact]
        public void DontLoseYourWayBoostsDamageAndFireRateWhenBehindOrLow()
        {
            var p = Battle.Start("Don't Lose Your Way", null, Left, Right);
            // SetRounds followed by a BattleStart hook puts the round standing in place before the
            // first shot.
            GameHost.SetRounds(1, 2);
            GameHost.Hook("BattleStart");
            In(p[0]).shootWasPressed = true;
            Battle.Run(p, 0.4f);

            // Two rounds behind: +40% damage, half of it as fire rate.
            Assert.Equal(100 - 55 * 1.4, p[1].data.health, 0.1);
            // The 0.3 s base cooldown is divided by 1.2, half of the +40%, giving 0.25 s.
            Assert.Equal(0.3 / 1.2, p[0].data.weaponHandler.gun.usedCooldown, 0.001);
            // Under 40% health adds 30% more.
            p[0].data.health = 30f;
            // usedCooldown changes as soon as health is set, with no step in between: 1.2 + 0.15 =
            // 1.35.
            Assert.Equal(0.3 / 1.35, p[0].data.weaponHandler.gun.usedCooldown, 0.001);
        }

        [Fact]
        public void LifeFiberOverrideLashesPullsAndBindsTheFoeWhileKamuiIsAwake()
        {
            var p = Battle.Start("Kamui,Life Fiber Override", null, new Vector2(-4f, -7.5f), new Vector2(4f, -7.5f));
            Battle.Run(p, 0.5f);
            // Until Kamui is awake, half a second passes with no lash.
            Assert.Equal(100f, p[1].data.health);

            In(p[0]).shieldWasPressed = true;
            Battle.Run(p, 0.5f);

            // 14 × 1.6 = 22.4 from the lash.
            Assert.Equal(100 - 14 * 1.6, p[1].data.health, 0.1);
            Assert.True(p[1].data.isSilenced);
            Battle.Run(p, 0.2f);
            // Player two started at x = 4, so ending under 3 means it was pulled in.
            Assert.True(X(p[1]) < 3f, "pulled to " + X(p[1]));
        }

        [Fact]
        public void TwinScissorBladesCutGoingOutAndComingBack()
        {
            var p = Battle.Start("Scissor Blade,Twin Scissor Blades", null, new Vector2(-4f, -7.5f), new Vector2(4f, -7.5f));
            In(p[0]).shieldWasPressed = true;
            Battle.Run(p, 0.35f);

            // Beyond the slash's reach: only the thrown blade hits, once out and once back.
            Assert.Equal(78f, p[1].data.health, 1);
            Battle.Run(p, 1f);
            // 56 after the return, so each pass deals 22, and the boomerang is gone afterwards.
            Assert.Equal(56f, p[1].data.health, 1);
            Assert.Empty(Object.FindObjectsOfType<KlkBoomerang>());
        }

        [Fact]
        public void KamuiScissorBladeSlashAwakensKamuiAndAwakeSlashesSendWaves()
        {
            // TryGetValue leaves the count at 0 if no wave has been created yet.
            World.Created.TryGetValue("OV_KlkKamuiWave", out int waves);
            var p = Battle.Start("Kamui,Scissor Blade,Kamui Scissor Blade", null, new Vector2(-4f, -7.5f), new Vector2(5f, -7.5f));
            In(p[0]).shieldWasPressed = true;
            Battle.Run(p, 0.5f);

            Assert.True(p[0].GetComponent<KlkKamui>().IsAwake);
            // 9 units away, past the slash: the wave hits for 30 x 1.6; the echo swing sends a second wave.
            Assert.Equal(100 - 30 * 1.6, p[1].data.health, 0.1);
            // Exactly two new waves: one from the slash and one from the echo swing.
            Assert.Equal(waves + 2, World.Created["OV_KlkKamuiWave"]);
        }

        [Fact]
        public void SenketsuKisaragiFansNeedlesWithEveryShotWhileKamuiIsAwake()
        {
            // Close enough for all three needles of the 24° fan to land.
            var p = Battle.Start("Kamui,Senketsu Kisaragi", null, new Vector2(-1.5f, -7.5f), new Vector2(1.5f, -7.5f));
            // 500 health lets the whole volley be counted.
            p[1].data.maxHealth = p[1].data.health = 500f;
            In(p[0]).shieldWasPressed = true;
            GameHost.Step();
            In(p[0]).shootWasPressed = true;
            Battle.Run(p, 0.6f);

            // Max health is 130 with these cards.
            Assert.Equal(130f, p[0].data.maxHealth, 2);
            // The bullet and three needles of 10, all x1.6 while awake.
            Assert.Equal(500 - 55 * 1.6 - 3 * 16, p[1].data.health, 0.1);
        }

        [Fact]
        public void ShinraKoketsuSyncWindowMakesBulletsHitHarderAndHeal()
        {
            var p = Battle.Start("Shinra-Koketsu", null, new Vector2(-4f, -7.5f), new Vector2(4f, -7.5f));
            // Low health leaves room to measure the heal.
            p[0].data.health = 50f;
            p[1].data.maxHealth = p[1].data.health = 500f;
            In(p[0]).shieldWasPressed = true;
            GameHost.Step();
            In(p[0]).shootWasPressed = true;
            Battle.Run(p, 0.5f);

            // 55 x 1.5, and 30% of it healed.
            Assert.Equal(500 - 82.5, p[1].data.health, 0.1);
            Assert.Equal(50 + 82.5 * 0.3, p[0].data.health, 0.1);
            // After the 1.2 s window a shot is plain again.
            Battle.Run(p, 1f);
            In(p[0]).shootWasPressed = true;
            Battle.Run(p, 0.5f);
            // The second shot is a plain 55 and heals nothing.
            Assert.Equal(500 - 82.5 - 55, p[1].data.health, 0.1);
            Assert.Equal(50 + 82.5 * 0.3, p[0].data.health, 0.1);
        }

        [Fact]
        public void ScourgeRegaliaWhipsNearbyFoesOnceChargedByDamageTaken()
        {
            var p = Battle.Start("Scourge Regalia", null, Left, Right);
            In(p[1]).shootWasPressed = true;
            Battle.Run(p, 0.3f);

            // One 55 bullet takes the wearer to 45 and charges the whip, which hits player two for
            // 60.
            Assert.Equal(45f, p[0].data.health, 1);
            Assert.Equal(40f, p[1].data.health, 1);
            Battle.Run(p, 0.3f);
            // Player two started at x = 3, so ending past 6 means it was launched.
            Assert.True(X(p[1]) > 6f, "launched to " + X(p[1]));
        }
    }
}
