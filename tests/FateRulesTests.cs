/*
 * Checks which cards the host offers, the round hooks, and two rules that cards share. Offer turns
 * the host's offer into card names, and Battle.Pick adds cards to a player so later offers change.
 * The config test starts the example as a separate dotnet process pointed at a temporary directory
 * and reads the offer lines it prints. The other tests call GameHost hooks directly to stand in
 * for round boundaries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using OtherverseCards.Sections.Fate;
using UnityEngine;
using Xunit;

namespace OtherverseCards.Tests
{
    /// <summary>The Fate gates through the game's card offer, the round resets and the rules cards rest on.</summary>
    [Collection("Plugin")]
    public class FateRulesTests
    {
        /// <summary>
        /// Cards a fresh player must not be offered; the gating test looks each one up by name in
        /// the current offer.
        /// </summary>
        private static readonly string[] Gated =
        {
            "Avalon", "Enuma Elish", "Unlimited Blade Works", "Mana Burst", "Excalibur Galatine", "Rider Class",
            "Lord Camelot", "Sword Barrel", "Caladbolg II",
        };

        private static List<string> Offer(Player p) => GameHost.Offer(p).Select(c => c.cardName).ToList();

        [Fact]
        public void GatedCardsAreOfferedOnceTheirCardsAreHeldAndRiderShutsOutSaber()
        {
            var p = Battle.Start();
            Assert.Contains("Excalibur", Offer(p[0]));
            Assert.All(Gated, t => Assert.DoesNotContain(t, Offer(p[0])));

            Battle.Pick(p[0], "Excalibur");
            // Holding only Excalibur opens exactly these three gated cards; Where keeps Gated's
            // order, so the comparison is ordered.
            Assert.Equal(new[] { "Avalon", "Mana Burst", "Excalibur Galatine" }, Gated.Where(Offer(p[0]).Contains));
            Battle.Pick(p[0], "Rho Aias,Trace On");
            Assert.Contains("Lord Camelot", Offer(p[0]));
            Assert.Contains("Unlimited Blade Works", Offer(p[0]));
            Assert.Contains("Caladbolg II", Offer(p[0]));
            // With Excalibur, Rho Aias and Trace On held, Sword Barrel is still closed; it opens
            // once Gate of Babylon and Mana Burst are also held.
            Assert.DoesNotContain("Sword Barrel", Offer(p[0]));
            Battle.Pick(p[0], "Gate of Babylon,Mana Burst");
            Assert.Contains("Sword Barrel", Offer(p[0]));
            Assert.Contains("Enuma Elish", Offer(p[0]));
            Assert.Contains("Rider Class", Offer(p[0]));

            // One class: Saber held keeps Rider out, Rider held keeps Saber out.
            Battle.Pick(p[0], "Saber Class");
            Assert.DoesNotContain("Rider Class", Offer(p[0]));
            // Player two picks two cards and then Rider Class.
            Battle.Pick(p[1], "Gae Bolg,Mana Burst,Rider Class");
            Assert.DoesNotContain("Saber Class", Offer(p[1]));
        }

        [Fact]
        public void RiderSaberExclusivityTurnedOffInTheConfigOffersBoth()
        {
            // A fresh GUID per run keeps this config directory apart from any other.
            string dir = Path.Combine(Path.GetTempPath(), "ov-fate-cfg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // The file is named after Plugin.ModId and holds a Meta section plus a Rider Class
                // section with exclusivity turned off.
                File.WriteAllText(Path.Combine(dir, Plugin.ModId + ".cfg"),
                    "[Meta]\nConfigVersion = 3\n\n[FATE - Rider Class]\nExclusiveWithSaberClass = false\n");
                // A separate start of the host (the example): the setting is read when the cards are built.
                var run = Process.Start(new ProcessStartInfo("dotnet")
                {
                    ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "--config", dir,
                        "--p1", "Rider Class", "--p2", "Saber Class,Mana Burst", "--offer", "--seconds", "0" },
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                });
                // Reading output to the end before WaitForExit keeps the child from stalling on a
                // full output pipe.
                string output = run.StandardOutput.ReadToEnd();
                run.WaitForExit();

                // Only lines starting with "offer p" count; exactly two are expected, player one's
                // first, so Saber is offered to the Rider holder and Rider to the Saber holder.
                var offers = output.Split('\n').Where(l => l.StartsWith("offer p")).ToList();
                Assert.Equal(2, offers.Count);
                Assert.Contains("Saber Class", offers[0]);
                Assert.Contains("Rider Class", offers[1]);
            }
            finally
            {
                // Deletes the directory recursively even if an assertion failed.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void PointEndClearsEffectsAndBattleStartAlsoRearmsAndRefills()
        {
            var p = Battle.Start("Rho Aias,Command Seal,Saber Class", "Trace On");
            var rho = p[0].GetComponent<FateRhoAiasEffect>();
            var seal = p[0].GetComponent<FateCommandSealEffect>();
            for (int i = 0; i < 2; i++)
            {
                p[1].data.input.shootWasPressed = true; // 125 -> 15: a seal burns
                Battle.Run(p, 0.5f);
            }
            p[0].data.input.shieldWasPressed = true;
            Battle.Run(p, 0.3f);
            Assert.NotNull(FateRhoShield.ActiveOn(p[0]));
            // Player two's Trace On has gathered two swords by now.
            Assert.Equal(2, p[1].GetComponent<FateTraceEffect>().count);

            // PointEnd removes the shield, the invulnerability and the seal's damage buff, but
            // leaves the spent seal, the empty gauge and the traced swords as they were.
            GameHost.Hook("PointEnd");
            Assert.Null(FateRhoShield.ActiveOn(p[0]));
            Assert.False(FateState.IsInvulnerable(p[0]));
            Assert.Equal(1.2f, p[0].data.weaponHandler.gun.damage, 0.001f); // the seal's buff ended
            Assert.Equal(1, seal.seals);
            Assert.Equal(0, rho.GaugeLit);
            Assert.Equal(2, p[1].GetComponent<FateTraceEffect>().count);

            // BattleStart relights the gauge and clears the traced swords.
            GameHost.Hook("BattleStart");
            Assert.Equal(1, rho.GaugeLit);
            Assert.Equal(0, p[1].GetComponent<FateTraceEffect>().count);
        }

        [Fact]
        public void TheSpearsCurseRejectsAvalonsHealUntilItEnds()
        {
            var p = Battle.Start("Avalon", "Gae Bolg");
            p[1].data.input.shootWasPressed = true;
            Battle.Run(p, 0.8f);
            float wounded = p[0].data.health; // 125 - 55 - 38
            p[0].data.input.shieldWasPressed = true;
            // 4.1 s covers the block and the whole curse, and no heal lands in that time.
            Battle.Run(p, 4.1f);
            Assert.Equal(wounded, p[0].data.health);
            p[0].data.input.shieldWasPressed = true; // the curse (2.5 s) is over
            Battle.Run(p, 0.1f);
            Assert.Equal(wounded + 25f, p[0].data.health, 0.1f);
        }

        [Fact]
        public void ABlockedTrampleIsTheReducedEffectWithoutAShake()
        {
            var p = Battle.Start("Rider Class", null, p2At: new Vector2(-2f, -7.5f));
            Vector2 rest = Camera.main.transform.position;
            p[0].data.input.direction = Vector3.right;
            Battle.Run(p, 0.6f);
            p[1].data.input.shieldWasPressed = true; // blocking when the rider reaches it (about 0.7 s)
            Battle.Run(p, 0.9f);
            // This is exact equality, so a blocked trample must not move the camera at all.
            Assert.Equal(rest, (Vector2)Camera.main.transform.position);
        }
    }
}
