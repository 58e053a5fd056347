/*
 * Registers the EDGERUNNERS card section: Build creates the fourteen cards, declares which cards
 * unlock others through CardGate, and then builds ErFinale. OnBattleStart and OnPointEnd reset the
 * section's per-round state. Build reads ErConfig.OneArmCyberware, so BindConfig has to run before
 * Build.
 */
using OtherverseCards.Core;
using OtherverseCards.Sections.Edgerunners;
using UnboundLib.Cards;

namespace OtherverseCards.Sections
{
    internal static class EdgerunnersSection
    {
        internal const string Name = "EDGERUNNERS";

        internal static void BindConfig(BepInEx.Configuration.ConfigFile cfg)
        {
            ErConfig.Bind(cfg);
            ErFinaleConfig.Bind(cfg);
        }

        /// <summary>
        /// Lists the six base cyberware titles. It is passed as the alternatives for
        /// Cyberpsychosis, so owning any one of them is enough to unlock it.
        /// </summary>
        private static readonly string[] Chrome =
        {
            "Sandevistan", "Mantis Blades", "Gorilla Arms", "Monowire",
            "Kiroshi Optics", "Subdermal Armor",
        };

        internal static void Build()
        {
            CustomCard.BuildCard<ErSandevistanCard>();
            CustomCard.BuildCard<ErMantisCard>();
            CustomCard.BuildCard<ErGorillaCard>();
            CustomCard.BuildCard<ErMonowireCard>();
            CustomCard.BuildCard<ErKiroshiCard>();
            CustomCard.BuildCard<ErSubdermalCard>();
            CustomCard.BuildCard<ErOverdriveCard>();
            CustomCard.BuildCard<ErSmartLinkCard>();
            CustomCard.BuildCard<ErShortCircuitCard>();
            CustomCard.BuildCard<ErSecondHeartCard>();
            CustomCard.BuildCard<ErPsychoCard>();
            CustomCard.BuildCard<ErTimeSnapCard>();
            CustomCard.BuildCard<ErLauncherCard>();
            CustomCard.BuildCard<ErAfterimageCard>();

            // The first argument is the gated card and the rest are alternatives. The gates chain
            // together: Sandevistan unlocks Sandevistan Overdrive, which in turn unlocks Time
            // Snap.
            CardGate.RequireAny("Sandevistan Overdrive", "Sandevistan");
            CardGate.RequireAny("Smart Gun Link", "Kiroshi Optics");
            CardGate.RequireAny("Short Circuit", "Kiroshi Optics", "Monowire");
            CardGate.RequireAny("Second Heart", "Subdermal Armor");
            CardGate.RequireAny("Cyberpsychosis", Chrome);
            CardGate.RequireAny("Time Snap", "Sandevistan Overdrive");
            CardGate.RequireAny("Projectile Launcher", "Mantis Blades", "Gorilla Arms", "Monowire");
            // Unlike the RequireAny calls, this passes separate groups, each holding one name.
            CardGate.RequireEach("Afterimage Blades",
                new[] { "Sandevistan" }, new[] { "Mantis Blades" });

            // The setting is read only when Build runs, so changing it later has no effect until
            // Build runs again.
            if (ErConfig.OneArmCyberware.Value)
                CardGate.Exclusive("Mantis Blades", "Gorilla Arms", "Monowire");

            ErFinale.Build();
        }

        internal static void OnBattleStart()
        {
            // A single try covers every reset. An exception from one step skips all the steps
            // after it and is logged as a warning, not rethrown.
            try
            {
                ErDash.ClearAll();
                ErBoosts.ClearAll();
                // The Rearm calls run only at battle start. OnPointEnd never repeats them.
                ErSandevistan.RearmAll();
                ErSecondHeart.RearmAll();
                ErShortCircuit.ClearAll();
                ErPsycho.OnBattleStart();
                ErTimeSnap.ClearAll();
                ErLauncher.RearmAll();
                ErMissile.ClearAll();
                ErFinale.OnBattleStart();
            }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[EDGERUNNERS] battle start: " + e); }
        }

        internal static void OnPointEnd()
        {
            try
            {
                // Only transient state is cleared here. Whatever the battle-start rearms restored
                // stays as it is across points in the same battle.
                ErDash.ClearAll();
                ErBoosts.ClearAll();               // an unspent boost must not leak past the round
                ErTimeSnap.ClearAll();
                ErMissile.ClearAll();
                ErFinale.OnPointEnd();
            }
            catch (System.Exception e) { Plugin.Log?.LogWarning("[EDGERUNNERS] point end: " + e); }
        }
    }
}
