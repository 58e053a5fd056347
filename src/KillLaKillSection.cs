/*
 * Registers the KILL LA KILL section. It holds the card title constants shared by the cards and
 * the gates, and BindConfig binds the config and declares the gates. Build creates thirteen cards
 * plus KlkFinale. OnBattleStart and OnPointEnd reset the finale, the shared projectile effects and
 * each player's components. None of these calls is wrapped in try, so an exception stops the
 * remaining resets and reaches the caller.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using OtherverseCards.Core;
using OtherverseCards.Sections.KillLaKill;
using UnboundLib.Cards;

namespace OtherverseCards.Sections
{
    internal static class KillLaKillSection
    {
        internal const string Name = "KILL LA KILL";

        /// <summary>
        /// The same constants serve as card titles through GetTitle and as gate keys, so a title
        /// renamed here stays matched in both places.
        /// </summary>
        internal const string OneStar      = "One-Star Uniform";
        internal const string TwoStar      = "Two-Star Uniform";
        internal const string ThreeStar    = "Three-Star Uniform";
        internal const string ScissorBlade = "Scissor Blade";
        internal const string Decapitation = "Decapitation Mode";
        internal const string Kamui        = "Kamui";
        internal const string Shippu       = "Kamui Shippu";
        internal const string LifeFiber    = "Life Fiber Sync";
        internal const string Rending      = "Rending";
        internal const string DontLose     = "Don't Lose Your Way";
        internal const string Override     = "Life Fiber Override";
        internal const string TwinBlades   = "Twin Scissor Blades";
        internal const string KamuiBlade   = "Kamui Scissor Blade";

        internal static void BindConfig(ConfigFile cfg)
        {
            KlkConfig.Bind(cfg);

            // Here the gates are declared during config binding, before any card is built. The
            // ranks form a chain: One-Star unlocks Two-Star, and Two-Star unlocks Three-Star.
            CardGate.RequireAny(TwoStar, OneStar);
            CardGate.RequireAny(ThreeStar, TwoStar);
            CardGate.RequireAny(Decapitation, ScissorBlade);
            CardGate.RequireAny(Shippu, Kamui);
            CardGate.RequireAny(Override, Kamui);
            CardGate.RequireAny(TwinBlades, ScissorBlade);
            // Passes one group for Kamui and a separate group for Scissor Blade.
            CardGate.RequireEach(KamuiBlade, new[] { Kamui }, new[] { ScissorBlade });

            KlkFinale.BindConfig(cfg);
        }

        internal static void Build()
        {
            CustomCard.BuildCard<KlkOneStarCard>();
            CustomCard.BuildCard<KlkTwoStarCard>();
            CustomCard.BuildCard<KlkThreeStarCard>();
            CustomCard.BuildCard<KlkScissorBladeCard>();
            CustomCard.BuildCard<KlkDecapitationCard>();
            CustomCard.BuildCard<KlkKamuiCard>();
            CustomCard.BuildCard<KlkShippuCard>();
            CustomCard.BuildCard<KlkLifeFiberCard>();
            CustomCard.BuildCard<KlkRendingCard>();
            CustomCard.BuildCard<KlkDontLoseCard>();
            CustomCard.BuildCard<KlkOverrideCard>();
            CustomCard.BuildCard<KlkTwinBladesCard>();
            CustomCard.BuildCard<KlkKamuiBladeCard>();

            KlkFinale.Build();
        }

        /// <summary>
        /// Runs the finale reset first, then clears the shared effects, then resets each player.
        /// </summary>
        internal static void OnBattleStart()
        {
            KlkFinale.OnBattleStart();

            KlkRending.ClearAll();
            KlkBoomerang.ClearAll();
            KlkSlashWave.ClearAll();

            // A player may lack any of these components, so each one is null-checked separately.
            foreach (var player in AllPlayers())
            {
                var go = player.gameObject;

                var kamui = go.GetComponent<KlkKamui>();
                if (kamui != null) kamui.ResetForBattle();

                var shippu = go.GetComponent<KlkShippu>();
                if (shippu != null) shippu.ResetForBattle();

                var life = go.GetComponent<KlkLifeFiber>();
                if (life != null) life.ResetForBattle();

                var blade = go.GetComponent<KlkScissorBlade>();
                if (blade != null) blade.ResetForBattle();

                // Rally counts are recounted only at battle start.
                var rally = go.GetComponent<KlkRally>();
                if (rally != null) rally.RecountRounds();
            }
        }

        /// <summary>
        /// Point end resets only Kamui and Shippu. Life Fiber, the blade and Rally keep their state
        /// across points.
        /// </summary>
        internal static void OnPointEnd()
        {
            KlkFinale.OnPointEnd();
            KlkRending.ClearAll();
            KlkBoomerang.ClearAll();
            KlkSlashWave.ClearAll();

            foreach (var player in AllPlayers())
            {
                var go = player.gameObject;

                var kamui = go.GetComponent<KlkKamui>();
                if (kamui != null) kamui.ResetForBattle();

                var shippu = go.GetComponent<KlkShippu>();
                if (shippu != null) shippu.ResetForBattle();
            }
        }

        /// <summary>
        /// Yields nothing when the PlayerManager or its list is missing, and skips null entries. It
        /// loops over a copy of the list taken when enumeration starts, so the list can change
        /// during the loop without breaking the foreach.
        /// </summary>
        private static IEnumerable<Player> AllPlayers()
        {
            var pm = PlayerManager.instance;
            if (pm == null) yield break;
            if (pm.players == null) yield break;

            foreach (var p in new List<Player>(pm.players))
                if (p != null) yield return p;
        }
    }
}
