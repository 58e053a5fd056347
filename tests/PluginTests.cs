/*
 * Checks plug-in start-up as a whole. It counts the cards the plug-in builds and checks their
 * rarity. It checks that one BattleStart hook clears state in the Edgerunners, Fate and Kill la
 * Kill sections. It checks that an outdated config is reset once, using separate runs of the
 * example host. It checks that long card titles are shrunk only for this plug-in's own cards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using OtherverseCards.Sections.Edgerunners;
using OtherverseCards.Sections.Fate;
using OtherverseCards.Sections.KillLaKill;
using UnboundLib.Cards;
using UnityEngine;
using Xunit;

namespace OtherverseCards.Tests
{
    [Collection("Plugin")]
    public class PluginTests
    {
        [Fact]
        public void StartBuildsAllCardsCommonAndBattleStartReachesEverySection()
        {
            // The owning assembly of each card's CustomCard component is compared, so cards
            // defined elsewhere, such as OtherModCard below, are left out.
            var own = CardOffer.Cards.Where(c => c.GetComponent<CustomCard>().GetType().Assembly == typeof(Plugin).Assembly).ToList();
            Assert.Equal(51, own.Count);
            Assert.All(own, c => Assert.Equal(CardInfo.Rarity.Common, c.rarity));

            var players = Battle.Start("Cyberpsychosis");
            var psycho = players[0].GetComponent<ErPsycho>();
            // Battle.Start has already fired BattleStart once, so the count is read here and must
            // grow by exactly one.
            int battles = psycho.Battles;
            // State is set in two more sections so that the single hook below has something to
            // clear in each.
            FateState.SetInvulnerable(players[1], 60f);
            KlkRending.KlkRpcFray(players[1].playerID, 3, 60f, false);

            GameHost.Hook("BattleStart");

            Assert.Equal(battles + 1, psycho.Battles);
            Assert.False(FateState.IsInvulnerable(players[1]));
            Assert.Equal(0, KlkRending.StacksOn(players[1]));
        }

        [Fact]
        public void ConfigVersionBelowCurrentResetsTunedValuesOnce()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ov-cfg-" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(dir, Plugin.ModId + ".cfg");
            Directory.CreateDirectory(dir);
            try
            {
                // The file claims version 2 and holds a tuned volume of 0.5.
                File.WriteAllText(file, "[Meta]\nConfigVersion = 2\n\n[Sound]\nVolume = 0.5\n");
                StartHost(dir);
                string saved = File.ReadAllText(file);
                // The first start raises the version to 3, puts Volume back to 1 and writes
                // sections absent from the old file.
                Assert.Contains("ConfigVersion = 3", saved);
                Assert.Contains("Volume = 1", saved);
                Assert.Contains("[FATE - Excalibur]", saved);

                // Replacing only the volume keeps "ConfigVersion = 3", so this second start must
                // leave the tuned 0.5 alone.
                File.WriteAllText(file, saved.Replace("Volume = 1", "Volume = 0.5"));
                StartHost(dir);
                Assert.Contains("Volume = 0.5", File.ReadAllText(file));
            }
            finally
            {
                // The finally block removes the temporary folder even when an assertion fails.
                Directory.Delete(dir, true);
            }
        }

        /// <summary>A separate start of the host (the example), since the plug-in starts once per process.</summary>
        private static void StartHost(string configDir)
        {
            string exe = Path.Combine(AppContext.BaseDirectory, "Example.dll");
            // "--seconds 0" makes the host start, write its config and exit without running
            // frames.
            var run = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { exe, "--config", configDir, "--seconds", "0" },
                RedirectStandardOutput = true,
                UseShellExecute = false,
            });
            // Draining the redirected output before waiting keeps a full pipe from stalling the
            // child process.
            run.StandardOutput.ReadToEnd();
            run.WaitForExit();
            Assert.Equal(0, run.ExitCode);
        }

        /// <summary>A card of another mod (this test assembly).</summary>
        private sealed class OtherModCard : CustomCard
        {
            /// <summary>
            /// The title is the same as one of the plug-in's long titles, so only the owning
            /// assembly differs between the two cards.
            /// </summary>
            protected override string GetTitle() => "Sandevistan Overdrive";
            protected override string GetDescription() => "";
            protected override CardInfoStat[] GetStats() => new CardInfoStat[0];
            protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
            protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
            protected override GameObject GetCardArt() => null;
        }

        [Fact]
        public void CardTextFitsLongTitlesAndLeavesOtherModsAlone()
        {
            GameHost.Reset();
            var shortTitle = GameHost.Show(GameHost.Card("Kamui")).nameText;
            var longTitle = GameHost.Show(GameHost.Card("Sandevistan Overdrive")).nameText;
            Assert.True(longTitle.fontSize < shortTitle.fontSize);
            // Measuring with unbounded width and height gives the unwrapped text width, which must
            // fit in the name box.
            Assert.True(longTitle.GetPreferredValues(longTitle.text, float.PositiveInfinity, float.PositiveInfinity).x <= longTitle.rectTransform.rect.width);

            var other = new GameObject("OtherModCard");
            other.AddComponent<OtherModCard>();
            var info = other.AddComponent<CardInfo>();
            info.cardName = "Sandevistan Overdrive";
            info.cardStats = new CardInfoStat[0];
            var untouched = GameHost.Show(info).nameText;
            // The hand-built card keeps the same font size as the short title "Kamui", so its long
            // name was not shrunk.
            Assert.Equal(shortTitle.fontSize, untouched.fontSize);
        }
    }
}
