/*
 * Each test starts a battle with Battle.Start, giving the first string's cards to player one and
 * the optional second string's cards to player two. It sets input flags on data.input, advances
 * time with Battle.Run or a single GameHost step, and then asserts health, positions, terrain
 * counts, camera offsets or effect fields. A flag is set again before every further press rather
 * than left on. Expected health is written as arithmetic on base numbers, so each card's factor
 * can be read off the assertion: 100 health, 125 with Saber Class, and a 55 bullet.
 */
using OtherverseCards.Sections.Fate;
using UnityEngine;
using Xunit;

namespace OtherverseCards.Tests
{
    /// <summary>One battle per Fate card, run as the example runs it: picks, battle start, input, frames.</summary>
    [Collection("Plugin")]
    public class FateCardsTests
    {
        [Fact]
        public void ExcaliburBlockChargesABeamThatHurtsLaunchesCarvesAndStacks()
        {
            // Player two gets Saber Class, so it starts at 125, as the still-charging check
            // confirms.
            var p = Battle.Start("Excalibur,Excalibur", "Saber Class");
            // The terrain count is taken before the beam fires, so a larger count afterwards means
            // ground was cut.
            int ground = Battle.Terrain();
            p[0].data.input.shieldWasPressed = true;
            Battle.Run(p, 0.3f);
            Assert.Equal(125f, p[1].data.health); // still charging
            // The camera position after the charge but before the hit is the rest point that both
            // shake checks compare against.
            Vector2 rest = Camera.main.transform.position;

            Battle.Run(p, 0.3f);
            Assert.True(Vector2.Distance(rest, Camera.main.transform.position) > 0.1f, "the hit shakes the camera");
            // After 1.3 s in all, the five ticks have landed: 90 × 1.3 = 117, leaving 125 − 117 =
            // 8.
            Battle.Run(p, 0.7f);
            // 90 over five ticks, +30% for the second copy.
            Assert.Equal(125f - 117f, p[1].data.health, 0.1f);
            Assert.True(p[1].transform.position.x > 15f, "launched along the beam");
            Assert.True(Battle.Terrain() > ground, "the beam cut the ground");
            Assert.Equal(0, p[0].GetComponent<FateExcaliburEffect>().GaugeLit); // cooling down
            // A further second with no input lets the shake die out, and the camera must return to
            // within 0.01 of the rest point.
            Battle.Run(p, 1f);
            Assert.True(Vector2.Distance(rest, Camera.main.transform.position) < 0.01f, "the camera is back at rest");
        }

        [Fact]
        public void GateOfBabylonShotOpensPortalsWhoseBladesHitTheTarget()
        {
            var p = Battle.Start("Gate of Babylon", "Saber Class");
            p[0].data.input.shootWasPressed = true;
            // 1.5 s covers the bullet and the portal blades: 125 − 55 − 45 = 25 is expected.
            Battle.Run(p, 1.5f);
            // The bullet (55) and three blades of 15.
            Assert.Equal(125f - 55f - 3 * 15f, p[1].data.health, 0.1f);
        }

        [Fact]
        public void GaeBolgSpearIgnoresTheBlockAndCursesHealing()
        {
            // No cards for player two, so the target starts at 100.
            var p = Battle.Start("Gae Bolg");
            p[0].data.input.shootWasPressed = true;
            // The 0.34 s wait makes player two's block begin while the shots are in flight; the
            // expected 62 contains the spear's 38 but no 55 from the bullet.
            Battle.Run(p, 0.34f);
            p[1].data.input.shieldWasPressed = true; // blocks while bullet and spear arrive
            Battle.Run(p, 0.6f);

            Assert.Equal(100f - 38f, p[1].data.health, 0.1f);
            Assert.True(FateState.IsCursed(p[1])); // what the curse does: FateRulesTests
        }

        [Fact]
        public void RhoAiasPetalsSoakEnemyBulletsOneEach()
        {
            var p = Battle.Start("Rho Aias");
            p[0].data.input.shieldWasPressed = true;
            p[1].data.input.shootWasPressed = true;
            // The second shot is fired 0.5 s after the first, once the block window has passed.
            Battle.Run(p, 0.5f);
            p[1].data.input.shootWasPressed = true;
            Battle.Run(p, 1f);

            // Both bullets arrive after the block window; the shield takes them.
            Assert.Equal(100f, p[0].data.health);
            // Seven petals at the start, one lost per bullet.
            Assert.Equal(7 - 2, FateRhoShield.PetalsLeft(p[0]));
        }

        [Fact]
        public void TraceOnGathersSwordsOverTimeAndABlockFiresThem()
        {
            var p = Battle.Start("Trace On", "Saber Class");
            var trace = p[0].GetComponent<FateTraceEffect>();
            // 3.2 s of idle time is expected to gather exactly five swords in the effect's count
            // field.
            Battle.Run(p, 3.2f);
            Assert.Equal(5, trace.count);

            p[0].data.input.shieldWasPressed = true;
            // A single 0.02 s step after the block press is enough for every gathered sword to be
            // launched, so the count drops to zero.
            Battle.Run(p, 0.02f);
            Assert.Equal(0, trace.count);
            Battle.Run(p, 1f);
            // Five swords of 22 each: 125 − 110 = 15.
            Assert.Equal(125f - 5 * 22f, p[1].data.health, 0.1f);
        }

        [Fact]
        public void CommandSealBurnsBelowTheThresholdAndRefillsPerBattle()
        {
            // Both cards go to player one, and player two has none, so its shots are plain 55
            // bullets against player one's 125.
            var p = Battle.Start("Command Seal,Saber Class");
            var seal = p[0].GetComponent<FateCommandSealEffect>();
            for (int i = 0; i < 3; i++)
            {
                p[1].data.input.shootWasPressed = true;
                Battle.Run(p, 0.4f);
            }
            Battle.Run(p, 0.5f);

            // 125 - 55 - 55 = 15, below 35%: healed by 35% of 125; the third bullet lands while invulnerable.
            Assert.Equal(15f + 43.75f, p[0].data.health, 0.1f);
            // One seal has been spent; the refill further down brings the count back to 2.
            Assert.Equal(1, seal.seals);
            // Gun damage is 1.2 from Saber Class times 1.35 from the burned seal, 1.62 in all.
            Assert.Equal(1.2f * 1.35f, p[0].data.weaponHandler.gun.damage, 0.001f);
            Assert.Equal(1.25f, p[0].data.stats.movementSpeed, 0.001f);

            // Calling the BattleStart hook directly, with no battle run, is enough to refill the
            // seals.
            GameHost.Hook("BattleStart");
            Assert.Equal(2, seal.seals);
        }

        [Fact]
        public void SaberClassRaisesDamageHealthAndShortensTheBlockCooldown()
        {
            var p = Battle.Start("Saber Class");
            p[0].data.input.shootWasPressed = true;
            Battle.Run(p, 1f);

            Assert.Equal(125f, p[0].data.maxHealth, 0.01f);
            // Block cooldown goes from 4 s to 3.4 s, a 15% cut.
            Assert.Equal(4f * 0.85f, p[0].data.block.Cooldown(), 0.001f);
            // 55 × 1.2 = 66, so the card-less opponent is left at 34.
            Assert.Equal(100f - 55f * 1.2f, p[1].data.health, 0.1f);
        }

        [Fact]
        public void AvalonBlockHealsAndExcaliburChargeMakesInvulnerable()
        {
            var p = Battle.Start("Excalibur,Avalon");
            p[0].data.input.aimDirection = Vector3.up; // the beam goes up, clear of p2's bullets
            p[1].data.input.shootWasPressed = true;
            Battle.Run(p, 0.5f, aim: false);
            p[1].data.input.shootWasPressed = true; // lands at about 1.0 s, after the block window
            Battle.Run(p, 0.1f, aim: false);
            // Only the first bullet has landed so far: 125 − 55 = 70.
            Assert.Equal(125f - 55f, p[0].data.health, 0.1f);

            p[0].data.input.shieldWasPressed = true;
            Battle.Run(p, 0.1f, aim: false);
            // Within 0.1 s of the block, Avalon heals 25, taking health from 70 to 95.
            Assert.Equal(70f + 25f, p[0].data.health, 0.1f);
            // The second bullet lands during the following 0.6 s while Excalibur is charging, and
            // health stays at 95.
            Battle.Run(p, 0.6f, aim: false);
            Assert.Equal(95f, p[0].data.health, 0.1f);
        }

        [Fact]
        public void EnumaElishDrillTunnelsAndBurstsOnTheEnemy()
        {
            var p = Battle.Start("Gate of Babylon,Enuma Elish");
            int ground = Battle.Terrain();
            p[0].data.input.shieldWasPressed = true;
            // 2 s covers the drill's travel through the ground and the burst on the enemy.
            Battle.Run(p, 2f);

            // 60 at the centre, half at the edge of the burst.
            Assert.InRange(p[1].data.health, 100f - 60f, 100f - 30f);
            // (10, −7.5) is player two's default start; being more than 3 units from it counts as
            // launched.
            Assert.True(Vector2.Distance(p[1].transform.position, new Vector2(10f, -7.5f)) > 3f, "launched");
            Assert.True(Battle.Terrain() > ground, "tunnel and crater cut the ground");
        }

        [Fact]
        public void UnlimitedBladeWorksUnfoldsOnAFullSetAndRainsBlades()
        {
            var p = Battle.Start("Trace On,Unlimited Blade Works");
            // At 2.7 s the set of swords is not yet complete, so no field exists.
            Battle.Run(p, 2.7f);
            Assert.Empty(Object.FindObjectsOfType<FateUbwField>());

            Battle.Run(p, 1.3f); // seven swords at 2.8 s
            Assert.Single(Object.FindObjectsOfType<FateUbwField>());
            float taken = 100f - p[1].data.health;
            // The damage must be a whole number of 14s and at least two blades, with a tolerance
            // of 0.01 of a blade for float error; for example, 42 gives 3.0 and passes, while 35
            // gives 2.5 and fails.
            Assert.True(taken >= 14f * 2 - 0.1f && Mathf.Abs(taken / 14f - Mathf.Round(taken / 14f)) < 0.01f, "rain of 14s: " + taken);
        }

        [Fact]
        public void ManaBurstAirJumpDashesThroughTheEnemyAndEmpowersTheNextShot()
        {
            // Both players hold Saber Class, so the target starts at 125 and player one's damage
            // carries ×1.2; player two is placed at x = −4 for the dash to cross.
            var p = Battle.Start("Saber Class,Mana Burst", "Saber Class", p2At: new Vector2(-4f, -7.5f));
            p[0].data.input.jumpWasPressed = true;
            Battle.Run(p, 0.14f);
            p[0].data.input.jumpWasPressed = true; // in the air, no jumps left
            Battle.Run(p, 0.3f);
            // The dash hit is 15 × 1.2 = 18.
            Assert.Equal(125f - 15f * 1.2f, p[1].data.health, 0.1f);
            Assert.True(p[0].transform.position.x > -4f, "dashed past the enemy");

            p[0].data.input.shootWasPressed = true;
            Battle.Run(p, 0.5f);
            // The empowered shot is 55 × 1.2 × 1.25 = 82.5, on top of the earlier 18, leaving
            // 24.5.
            Assert.Equal(125f - 18f - 55f * 1.2f * 1.25f, p[1].data.health, 0.1f);
        }

        [Fact]
        public void GalatineSunBurstsWhereTheBeamStruck()
        {
            var p = Battle.Start("Excalibur,Excalibur Galatine");
            p[0].data.input.shieldWasPressed = true;
            // Player two begins blocking 0.48 s into the charge, then 0.72 s more runs out the
            // beam and the sun.
            Battle.Run(p, 0.48f);
            p[1].data.input.shieldWasPressed = true; // blocks the first beam ticks, so stays put
            Battle.Run(p, 0.72f);

            // Two beam ticks of 18 land after the block; the sun bursts 0.45 s after the beam.
            Assert.True(Mathf.Abs(p[1].transform.position.x - 10f) < 0.5f, "not launched");
            // Health must end below 100 − 36 − 40 = 24, so the sun alone adds more than 40.
            Assert.True(p[1].data.health < 100f - 2 * 18f - 40f, "sun damage: " + p[1].data.health);
        }

        [Fact]
        public void RiderClassTramplesAnEnemyItRunsInto()
        {
            // null leaves player two without cards at 100 health, placed at x = −2 in the rider's
            // path.
            var p = Battle.Start("Rider Class", null, p2At: new Vector2(-2f, -7.5f));
            Assert.Equal(120f, p[0].data.maxHealth, 0.01f);
            // Holding right for 1 s drives the rider into player two.
            p[0].data.input.direction = Vector3.right;
            Battle.Run(p, 1f);

            // One trample deals 25.
            Assert.Equal(100f - 25f, p[1].data.health, 0.1f);
            Assert.True(p[1].transform.position.y > -7f, "thrown up");
        }

        [Fact]
        public void LordCamelotChargeRaisesTheShieldAndBrokenPetalsStrengthenTheBeam()
        {
            // Player two fires before the block so that its first bullet arrives during the
            // charge; its second shot comes 0.15 s into the charge.
            var p = Battle.Start("Excalibur,Rho Aias,Lord Camelot", "Saber Class");
            p[1].data.input.shootWasPressed = true;
            Battle.Run(p, 0.2f);
            p[0].data.input.shieldWasPressed = true;
            Battle.Run(p, 0.15f);
            p[1].data.input.shootWasPressed = true;
            Battle.Run(p, 1.5f);

            // 7 + 3 petals, two broken by bullets: the beam deals 90 x (1 + 2 x 0.15).
            Assert.Equal(8, FateRhoShield.PetalsLeft(p[0]));
            Assert.Equal(100f, p[0].data.health);
            // 90 × 1.3 = 117, the same total as with two Excalibur copies.
            Assert.Equal(125f - 117f, p[1].data.health, 0.1f);
        }

        [Fact]
        public void SwordBarrelVolleysTraceSwordsAndATraceBlockAddsPortalBlades()
        {
            // Four Saber Class copies raise player two's health, so the starting value is read
            // rather than hard-coded.
            var p = Battle.Start("Trace On,Gate of Babylon,Sword Barrel", "Saber Class,Saber Class,Saber Class,Saber Class");
            var trace = p[0].GetComponent<FateTraceEffect>();
            float hp = p[1].data.health;
            p[0].data.input.shootWasPressed = true;
            Battle.Run(p, 0.1f);
            // One shot gathers one traced sword.
            Assert.Equal(1, trace.count);

            p[0].data.input.shieldWasPressed = true;
            Battle.Run(p, 1.2f);
            // Bullet and three blades, then one traced sword (22 x 1.25) and one portal blade (15).
            Assert.Equal(hp - 55f - 45f - 27.5f - 15f, p[1].data.health, 0.1f);
        }

        [Fact]
        public void KnightOfOwnerFiresFasterWithMoreAmmoDamageAndMarkedBullets()
        {
            var p = Battle.Start("Knight of Owner");
            var gun = p[0].data.weaponHandler.gun;
            // Fire cooldown is 0.3 s × 0.8 = 0.24 s.
            Assert.Equal(0.3f * 0.8f, gun.usedCooldown, 0.001f);
            Assert.Equal(6, gun.GetComponent<GunAmmo>().maxAmmo);

            p[0].data.input.shootWasPressed = true;
            Battle.Run(p, 0.02f);
            // After one 0.02 s step, the live bullet already carries the FateBulletSkin component.
            Assert.NotNull(Object.FindObjectOfType<ProjectileHit>().GetComponent<FateBulletSkin>());
            Battle.Run(p, 1f);
            // 55 × 1.15 = 63.25, leaving 36.75.
            Assert.Equal(100f - 55f * 1.15f, p[1].data.health, 0.1f);
        }

        [Fact]
        public void CaladbolgShotBecomesAnArrowThatDetonatesWithACrater()
        {
            var p = Battle.Start("Trace On,Caladbolg II", "Saber Class");
            int ground = Battle.Terrain();
            p[0].data.input.shootWasPressed = true;
            Battle.Run(p, 1f);

            // Arrow 55 x 1.5 plus the burst (40, a little less off centre).
            Assert.InRange(125f - p[1].data.health, 82.5f + 35f, 82.5f + 40f);
            Assert.True(Battle.Terrain() > ground, "crater");

            Assert.Equal(0, p[0].GetComponent<FateCaladbolgEffect>().GaugeLit); // cooling down
        }

        [Fact]
        public void ZabaniyaThirdHitCrushesTheHeartAndExecutesALowTarget()
        {
            var p = Battle.Start("Zabaniya", "Saber Class,Saber Class,Saber Class,Saber Class");
            float hp = p[1].data.health; // 244
            for (int i = 0; i < 2; i++)
            {
                p[0].data.input.shootWasPressed = true;
                Battle.Run(p, 0.4f);
            }
            Battle.Run(p, 0.3f);
            // Two hits of 55: 244 − 110 = 134.
            Assert.Equal(hp - 110f, p[1].data.health, 0.1f);

            // Third hit: 55 leaves 79; the crush (30 + 12% of 244) would leave 20, under 15% of 244: executed.
            p[0].data.input.shootWasPressed = true;
            Battle.Run(p, 0.7f);
            Assert.True(p[1].data.dead);
        }
    }
}
