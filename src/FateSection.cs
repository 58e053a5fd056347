/*
 * Registers the FATE card section: Build declares unlock gates and an optional exclusion, builds
 * fifteen cards and then FateNp. One Clear routine resets shared state at battle start and at
 * point end. Each reset step runs inside its own Try, so one failing step is logged and the rest
 * still run. BindConfig has to come before Build, because Build reads FateCfg.RdExclusive.
 */
using OtherverseCards.Core;
using OtherverseCards.Sections.Fate;
using UnboundLib.Cards;

namespace OtherverseCards.Sections
{
    internal static class FateSection
    {
        internal const string Name = "FATE";

        internal static void BindConfig(BepInEx.Configuration.ConfigFile cfg)
        {
            FateCfg.Bind(cfg);
            FateNpCfg.Bind(cfg);
        }

        internal static void Build()
        {
            // The gates are declared before any card is built. Gates can chain: Excalibur or Gae
            // Bolg unlocks Mana Burst, and Mana Burst unlocks Rider Class.
            CardGate.RequireAny("Avalon", "Excalibur");
            CardGate.RequireAny("Enuma Elish", "Gate of Babylon");
            CardGate.RequireAny("Unlimited Blade Works", "Trace On");
            CardGate.RequireAny("Mana Burst", "Saber Class", "Excalibur", "Gae Bolg");
            CardGate.RequireAny("Excalibur Galatine", "Excalibur");
            CardGate.RequireAny("Rider Class", "Mana Burst");
            // This passes separate single-name groups instead of a list of alternatives.
            CardGate.RequireEach("Lord Camelot", new[] { "Excalibur" }, new[] { "Rho Aias" });
            CardGate.RequireEach("Sword Barrel", new[] { "Trace On" }, new[] { "Gate of Babylon" });

            // The setting is read only when Build runs.
            if (FateCfg.RdExclusive.Value)
                CardGate.Exclusive("Rider Class", "Saber Class");

            CustomCard.BuildCard<FateExcaliburCard>();
            CustomCard.BuildCard<FateBabylonCard>();
            CustomCard.BuildCard<FateGaeBolgCard>();
            CustomCard.BuildCard<FateRhoAiasCard>();
            CustomCard.BuildCard<FateTraceCard>();
            CustomCard.BuildCard<FateCommandSealCard>();
            CustomCard.BuildCard<FateSaberCard>();

            CustomCard.BuildCard<FateAvalonCard>();
            CustomCard.BuildCard<FateEnumaCard>();
            CustomCard.BuildCard<FateUbwCard>();
            CustomCard.BuildCard<FateManaBurstCard>();
            CustomCard.BuildCard<FateGalatineCard>();
            CustomCard.BuildCard<FateRiderCard>();
            CustomCard.BuildCard<FateCamelotCard>();
            CustomCard.BuildCard<FateSwordBarrelCard>();

            // The count in this message is fixed text. It matches the seven plus eight BuildCard
            // calls above, so it must be edited by hand when a card is added.
            Plugin.Log?.LogInfo("[FATE] Section built: 15 cards.");

            FateNp.Build();
        }

        /// <summary>
        /// Both entry points share Clear. The flag decides whether the rearm block runs, and it is
        /// also forwarded to FateNp.Clear.
        /// </summary>
        internal static void OnBattleStart() { Clear(battleStart: true); }
        internal static void OnPointEnd() { Clear(battleStart: false); }

        /// <summary>
        /// Reset section state. Rearming only happens at battle start.
        /// </summary>
        private static void Clear(bool battleStart)
        {
            // These clears run at both battle start and point end.
            Try(() => FateState.Clear());
            Try(() => FateBlades.ClearAll());
            Try(() => FateSpear.ClearAll());
            Try(() => FateRhoShield.ClearAll());
            Try(() => FateExcaliburBeam.ClearAll());
            Try(() => FateExcaliburChargeFx.ClearAll());
            Try(() => FateEnumaDrill.ClearAll());
            Try(() => FateEnumaChargeFx.ClearAll());
            Try(() => FateUbwField.ClearAll());
            Try(() => FateCommandSealEffect.EndAllBuffs());
            Try(() => FateManaBurstEffect.StopAll());
            Try(() => FateGalatineSunFx.ClearAll());
            Try(() => FateRiderEffect.ResetAll());
            Try(() => FateEmpoweredShot.ClearAll());
            Try(() => FateNp.Clear(battleStart));

            // At point end the method stops here. Rearming, the Trace reset and the Command Seal
            // refill happen only at battle start.
            if (!battleStart)
                return;

            Try(() => FateExcaliburEffect.RearmAll());
            Try(() => FateEnumaEffect.RearmAll());
            Try(() => FateRhoAiasEffect.RearmAll());
            Try(() => FateGaeBolgEffect.RearmAll());
            Try(() => FateTraceEffect.ResetAll());
            Try(() => FateCommandSealEffect.RefillAll());
        }

        /// <summary>
        /// Runs one reset step and logs any exception through FateLog.Warn instead of throwing it.
        /// This keeps a failing step from skipping the steps after it.
        /// </summary>
        private static void Try(System.Action a)
        {
            try { a(); }
            catch (System.Exception e) { FateLog.Warn("Round reset", e); }
        }
    }
}
