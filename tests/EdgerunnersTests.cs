/*
 * Plays one short battle per Edgerunners card and checks its effect in numbers. Each test builds
 * players with Battle.Start, which takes comma-separated card lists and optional positions,
 * presses input flags and advances time with Battle.Run. It then compares health, speed, gun stats
 * or spawn counts with values worked from the base figures these tests rely on: 100 health, 55
 * bullet damage, 0.3 attack speed and 40 bullet speed. Missiles are counted through World.Created
 * as a difference from a count taken before the battle, because that tally keeps growing across
 * tests.
 */
using System.Collections.Generic;
using OtherverseCards.Sections.Edgerunners;
using UnityEngine;
using Xunit;

namespace OtherverseCards.Tests
{
    /// <summary>One battle per Edgerunners card, run as the example runs it: picks, battle start, input, frames.</summary>
    [Collection("Plugin")]
    public class EdgerunnersTests
    {
        /// <summary>A place on the default map's ground (players stand at y = -7.5).</summary>
        private static Vector2 At(float x) => new Vector2(x, -7.5f);

        /// <summary>
        /// Zero for a name never created. World.Created counts every creation of that name, so
        /// callers subtract a count taken earlier.
        /// </summary>
        private static int Created(string name) => World.Created.TryGetValue(name, out int n) ? n : 0;

        /// <summary>
        /// Counts ProjectileHit components on active objects, which these tests treat as bullets in
        /// flight.
        /// </summary>
        private static int BulletsInFlight() => Object.FindObjectsOfType<ProjectileHit>().Length;

        [Fact]
        public void SandevistanBurstSpeedsHolderSlowsNearbyEnemyAndItsBullet()
        {
            var p = Battle.Start("Sandevistan", null, null, At(-2f));
            var me = p[0].data;
            var foe = p[1].data;
            me.input.shieldWasPressed = true;
            Battle.Run(p, 0.4f);
            // During the burst own speed goes from 1 to 1.5 and the attack delay becomes 0.3 / 1.6
            // = 0.1875. The nearby foe is slowed to 0.6.
            Assert.Equal(1.5f, me.stats.movementSpeed, 3);
            Assert.Equal(0.3f / 1.6f, me.weaponHandler.gun.attackSpeed, 3);
            Assert.Equal(0.6f, foe.stats.movementSpeed, 3);

            // Unslowed, this bullet would land in under 0.2 s.
            foe.input.shootWasPressed = true;
            Battle.Run(p, 0.3f);
            // Health still at 100 after 0.3 s, with the bullet alive as the one ErSlowedBullet,
            // shows the foe's shot was slowed.
            Assert.Equal(100f, me.health);
            Assert.Single(Object.FindObjectsOfType<ErSlowedBullet>());

            Battle.Run(p, 1.5f);
            // At 2.2 s in all, the burst is over and both values are back to base.
            Assert.Equal(1f, me.stats.movementSpeed, 3);
            Assert.Equal(0.3f, me.weaponHandler.gun.attackSpeed, 3);
        }

        [Fact]
        public void OverdriveDashesAlongAimAndLengthensTheBurst()
        {
            var p = Battle.Start("Sandevistan,Sandevistan Overdrive");
            var me = p[0].data;
            me.input.shieldWasPressed = true;
            Battle.Run(p, 0.3f);
            // The dash along the aim must carry x past -4 within 0.3 s.
            Assert.True(p[0].transform.position.x > -4f, "no dash: x " + p[0].transform.position.x);

            Battle.Run(p, 2.0f);
            // At 2.3 s the burst is still running, although without Overdrive it ends by 2.2 s. By
            // 2.8 s it has ended.
            Assert.Equal(1.5f, me.stats.movementSpeed, 3);
            Battle.Run(p, 0.5f);
            Assert.Equal(1f, me.stats.movementSpeed, 3);
        }

        [Fact]
        public void MantisBladesLungeThroughAndSliceTheEnemy()
        {
            var p = Battle.Start("Mantis Blades", null, null, At(-4f));
            p[0].data.input.shieldWasPressed = true;
            Battle.Run(p, 0.4f);
            // The 60 slash takes 100 down to 40, and x past -5 shows the owner moved toward and
            // through the foe at -4.
            Assert.Equal(40f, p[1].data.health, 2);
            Assert.True(p[0].transform.position.x > -5f, "no lunge: x " + p[0].transform.position.x);
        }

        [Fact]
        public void GorillaArmsPunchDamagesAndLaunchesTheEnemyInFront()
        {
            var p = Battle.Start("Gorilla Arms", null, null, At(-7f));
            // Gorilla Arms raises max health from 100 to 120 and sets gun knockback to 1.3.
            Assert.Equal(120f, p[0].data.maxHealth, 2);
            Assert.Equal(1.3f, p[0].data.weaponHandler.gun.knockback, 3);
            p[0].data.input.shieldWasPressed = true;
            Battle.Run(p, 0.4f);
            // The punch deals 35 (120 to 65) and throws the foe from x -7 to past 0.
            Assert.Equal(65f, p[1].data.health, 2);
            Assert.True(p[1].transform.position.x > 0f, "not launched: x " + p[1].transform.position.x);
        }

        [Fact]
        public void MonowireLashDamagesPullsTheEnemyAndCutsItsBullet()
        {
            var p = Battle.Start("Monowire", null, null, At(0f));
            p[1].data.input.shootWasPressed = true;
            Battle.Run(p, 0.04f);
            // After 0.04 s the foe's one bullet is in the air. After 0.02 s of lash it is gone and
            // the foe has lost 40 (100 to 60).
            Assert.Equal(1, BulletsInFlight());
            p[0].data.input.shieldWasPressed = true;
            Battle.Run(p, 0.02f);
            Assert.Equal(0, BulletsInFlight());
            Assert.Equal(60f, p[1].data.health, 2);
            Battle.Run(p, 0.3f);
            // The foe started at x 0; the pull must bring it below -3.
            Assert.True(p[1].transform.position.x < -3f, "not pulled: x " + p[1].transform.position.x);
        }

        [Fact]
        public void KiroshiOpticsFiresFasterBulletsThatSometimesCrit()
        {
            // A fixed seed makes which shots crit repeatable.
            Random.InitState(1);
            var p = Battle.Start("Kiroshi Optics,Kiroshi Optics,Kiroshi Optics");
            var damage = new List<float>();
            var speed = new List<float>();
            // Records the damage and speed of each bullet as it is fired.
            p[0].data.weaponHandler.gun.ShootPojectileAction += b =>
            {
                damage.Add(b.GetComponent<ProjectileHit>().damage);
                speed.Add(b.GetComponent<MoveTransform>().localForce.magnitude);
            };
            for (int i = 0; i < 10; i++)
            {
                p[0].data.input.shootWasPressed = true;
                Battle.Run(p, 0.4f);
            }
            // Ten presses 0.4 s apart must give at least 6 shots. Each deals 55, or 99 on a crit
            // (55 × 1.8), and this seed must give at least one crit.
            Assert.True(damage.Count >= 6, "shots " + damage.Count);
            Assert.All(damage, d => Assert.True(Mathf.Approximately(d, 55f) || Mathf.Approximately(d, 99f), "damage " + d));
            Assert.Contains(damage, d => Mathf.Approximately(d, 99f));
            // Each copy multiplies bullet speed by 1.25.
            Assert.All(speed, v => Assert.Equal(40f * 1.25f * 1.25f * 1.25f, v, 2));
        }

        [Fact]
        public void SubdermalArmorCutsDamageTakenPerCopyDownToTheFloor()
        {
            var p = Battle.Start("Subdermal Armor,Subdermal Armor",
                "Subdermal Armor,Subdermal Armor,Subdermal Armor,Subdermal Armor,Subdermal Armor");
            // Two copies give 169 = 100 × 1.3 × 1.3, which matches the 130 a single copy gives in
            // the Short Circuit test.
            Assert.Equal(169f, p[0].data.maxHealth, 1);
            p[0].data.input.shootWasPressed = true;
            p[1].data.input.shootWasPressed = true;
            Battle.Run(p, 0.7f);
            // Two copies cut a 55 hit to 55 × 0.85² ≈ 39.74. Five would give 0.85⁵ ≈ 0.44, so the
            // 0.5 floor applies and that foe takes 27.5.
            Assert.Equal(169f - 55f * 0.85f * 0.85f, p[0].data.health, 2);
            Assert.Equal(p[1].data.maxHealth - 55f * 0.5f, p[1].data.health, 2);
        }

        [Fact]
        public void SmartGunLinkBendsAnOffAimBulletIntoTheEnemy()
        {
            var p = Battle.Start("Smart Gun Link");
            // The aim is tilted about 7° above level. aim: false is passed in every test that sets
            // aimDirection itself.
            p[0].data.input.aimDirection = new Vector2(1f, 0.12f).normalized;
            p[0].data.input.shootWasPressed = true;
            Battle.Run(p, 1f, aim: false);
            // The bent bullet hits for 55 × 1.1 = 60.5, leaving 39.5.
            Assert.Equal(100f - 55f * 1.1f, p[1].data.health, 2);
        }

        [Fact]
        public void ShortCircuitShocksJamsAndLocksBlockOncePerTargetCooldown()
        {
            var p = Battle.Start("Short Circuit", "Subdermal Armor");
            var foe = p[1].data;
            p[0].data.input.shootWasPressed = true;
            Battle.Run(p, 0.6f);
            // The foe with one Subdermal Armor has 130 health and takes (55 + 12 shock) × 0.85 =
            // 56.95, leaving 73.05. It is silenced right after.
            Assert.Equal(130f - (55f + 12f) * 0.85f, foe.health, 2);
            Assert.True(foe.isSilenced);

            Battle.Run(p, 0.6f);
            // 1.2 s after the shot, the silence has worn off.
            Assert.False(foe.isSilenced);
            foe.input.shieldWasPressed = true;
            p[0].data.input.shootWasPressed = true;
            Battle.Run(p, 0.6f);
            Assert.False(foe.block.IsBlocking());
            // The second hit comes inside the per-target cooldown: no shock.
            Assert.Equal(130f - (55f * 2f + 12f) * 0.85f, foe.health, 2);
        }

        [Fact]
        public void SecondHeartRevivesFromALethalHitAndIsBrieflyInvulnerable()
        {
            var p = Battle.Start(null, "Second Heart");
            var foe = p[1].data;
            // Two 55 hits 0.4 s apart add up to 110, more than 100, and the second one triggers
            // the revive at 50.
            for (int i = 0; i < 2; i++)
            {
                p[0].data.input.shootWasPressed = true;
                Battle.Run(p, 0.4f);
            }
            Battle.Run(p, 0.3f);
            Assert.False(foe.dead);
            Assert.Equal(50f, foe.health, 2);

            p[0].data.input.shootWasPressed = true;
            Battle.Run(p, 0.6f);
            // A third hit soon after the revive still leaves 50, from the brief invulnerability.
            Assert.Equal(50f, foe.health, 2);
        }

        [Fact]
        public void CyberpsychosisHitsHarderFiresAndMovesFasterAndTakesMoreEachBattle()
        {
            var p = Battle.Start(null, "Cyberpsychosis");
            var psycho = p[1].data;
            // Cyberpsychosis gives speed 1.25 and an attack delay of 0.3 × 0.75 = 0.225.
            Assert.Equal(1.25f, psycho.stats.movementSpeed, 3);
            Assert.Equal(0.3f * 0.75f, psycho.weaponHandler.gun.attackSpeed, 3);
            GameHost.Hook("BattleStart");

            p[0].data.input.shootWasPressed = true;
            psycho.input.shootWasPressed = true;
            Battle.Run(p, 0.7f);
            // The psycho's bullet hits for 55 × 1.5 = 82.5, leaving 17.5.
            Assert.Equal(100f - 55f * 1.5f, p[0].data.health, 2);
            // Second battle start: 1 + 2 x 0.1 damage taken.
            Assert.Equal(100f - 55f * 1.2f, psycho.health, 2);
        }

        [Fact]
        public void TimeSnapReturnsBurstDamageWhenTheBurstEnds()
        {
            var p = Battle.Start("Sandevistan,Time Snap", "Gorilla Arms");
            p[0].data.input.shieldWasPressed = true;
            Battle.Run(p, 0.4f);
            p[0].data.input.shootWasPressed = true;
            Battle.Run(p, 0.7f);
            // Gorilla Arms gives the foe 120, so one 55 bullet during the burst leaves 65.
            Assert.Equal(65f, p[1].data.health, 2);

            Battle.Run(p, 1.0f);
            // When the burst ends, Time Snap deals half the burst's 55 plus 25: 65 − 52.5 = 12.5.
            Assert.Equal(65f - (55f * 0.5f + 25f), p[1].data.health, 2);
        }

        [Fact]
        public void ProjectileLauncherBlockFiresMissilesThatBlastTheEnemy()
        {
            int before = Created("OV_ErMissile");
            var p = Battle.Start("Projectile Launcher");
            p[0].data.input.shieldWasPressed = true;
            Battle.Run(p, 2f);
            // One block spawns two missiles, and the foe's total loss must fall between 22 and 44.
            Assert.Equal(2, Created("OV_ErMissile") - before);
            Assert.InRange(p[1].data.health, 100f - 44f, 100f - 22f);
        }

        [Fact]
        public void AfterimageBladesStartsABurstWithAStrongerLungeAndChainsAnother()
        {
            var p = Battle.Start("Sandevistan,Mantis Blades,Afterimage Blades", "Gorilla Arms", null, At(-2f));
            p[0].data.input.shieldWasPressed = true;
            Battle.Run(p, 0.3f);
            // The burst-opening lunge deals 60 × 1.3 = 78 to the 120-health foe, leaving 42, and
            // burst speed 1.5 is on.
            Assert.Equal(120f - 60f * 1.3f, p[1].data.health, 2);
            Assert.Equal(1.5f, p[0].data.stats.movementSpeed, 3);

            Battle.Run(p, 1.2f);
            // Within 1.2 s more, a chained lunge must finish the foe off.
            Assert.True(p[1].data.dead, "no chain lunge: health " + p[1].data.health);
        }

        [Fact]
        public void CyberskeletonLandingSlamsNearbyEnemyAndReloads()
        {
            var p = Battle.Start("Cyberskeleton", null, null, At(-7f));
            var me = p[0].data;
            // Aiming straight up keeps the shots off the foe, so only the slam can hurt it. After
            // three shots the gun is reloading.
            me.input.aimDirection = Vector2.up;
            for (int i = 0; i < 3; i++)
            {
                me.input.shootWasPressed = true;
                Battle.Run(p, 0.34f, aim: false);
            }
            Assert.True(me.weaponHandler.gun.isReloading);
            me.input.jumpWasPressed = true;
            Battle.Run(p, 1f, aim: false);
            // The jump's landing near the foe at x -7 must cost it 20 to 40 and end the reload.
            Assert.InRange(p[1].data.health, 60f, 80f);
            Assert.False(me.weaponHandler.gun.isReloading);
        }

        [Fact]
        public void FullBorgFiresASalvoEveryThirdShotAndTakesLessDamage()
        {
            int before = Created("OV_ErMissile");
            var p = Battle.Start("Full Borg");
            var me = p[0].data;
            // Full Borg lowers speed to 0.9.
            Assert.Equal(0.9f, me.stats.movementSpeed, 3);
            me.input.aimDirection = Vector2.up;
            for (int i = 0; i < 3; i++)
            {
                me.input.shootWasPressed = true;
                Battle.Run(p, 0.4f, aim: false);
            }
            // The third shot fires a salvo of two missiles.
            Assert.Equal(2, Created("OV_ErMissile") - before);
            p[1].data.input.aimDirection = Vector2.left;
            p[1].data.input.shootWasPressed = true;
            Battle.Run(p, 2f, aim: false);
            Assert.InRange(p[1].data.health, 100f - 44f, 100f - 22f);
            // The foe's bullet, aimed left, hits for 55 × 0.75 = 41.25.
            Assert.Equal(100f - 55f * 0.75f, me.health, 2);
        }

        [Fact]
        public void BlackwallGatewayBitesAfterAHitScalingWithMissingHealth()
        {
            var p = Battle.Start("Blackwall Gateway");
            p[0].data.input.shootWasPressed = true;
            Battle.Run(p, 0.55f);
            Assert.Equal(45f, p[1].data.health, 2);
            Battle.Run(p, 0.5f);
            // The first hit leaves 45. 0.5 s later the bite deals 20 plus 0.35 × the 55 missing =
            // 39.25, leaving 5.75.
            Assert.Equal(45f - (20f + 55f * 0.35f), p[1].data.health, 2);
        }
    }
}
