/*
 * Hooks Blackwall Gateway into bullet hits and sets up the three Edgerunners finale cards. A
 * Harmony prefix and postfix on ProjectileHit.RPCA_DoHit pass only locally controlled, unblocked
 * hits on enemies to the owner's ErBlackwall. ErFinale builds the cards and resets their shared
 * state at battle start and point end. ErFinaleConfig binds the BepInEx settings that the card
 * classes read for stats and text, so Bind has to run before any card reads them.
 */
using System;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using UnboundLib.Cards;
using UnityEngine;
using OtherverseCards.Cards;
using OtherverseCards.Core;

namespace OtherverseCards.Sections.Edgerunners
{
    /// <summary>
    /// Blackwall Gateway's trigger: a bullet hit on the client that controls
    /// the bullet, on an enemy who did not block it, hands the target to the card.
    /// </summary>
    [HarmonyPatch(typeof(ProjectileHit), nameof(ProjectileHit.RPCA_DoHit))]
    internal static class ErFinaleHitPatch
    {
        /// <summary>
        /// Harmony runs prefixes in priority order, so Priority.Last makes this one run after the
        /// others; __runOriginal then shows whether any earlier prefix skipped the original hit.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        private static void Prefix(bool __runOriginal, out bool __state)
        {
            // The flag is handed to the postfix through __state, because the postfix runs whether
            // or not the original did.
            __state = __runOriginal;
        }

        /// <summary>
        /// ___hasControl is the instance's private hasControl field, which Harmony injects by its
        /// triple-underscore name.
        /// </summary>
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, int viewID, bool wasBlocked, bool __state)
        {
            // Stops if the hit was cancelled, if this client does not control the bullet, if
            // viewID is -1, or if the shot was blocked. The control check means the breach is
            // handled on one client per hit and not repeated on every client that gets the RPC.
            if (!__state || !___hasControl || __instance == null || viewID == -1 || wasBlocked) return;

            try
            {
                // The component lookup uses the bullet's owner, not the player who was hit.
                Player owner = __instance.ownPlayer;
                var gateway = owner != null ? owner.GetComponent<ErBlackwall>() : null;
                if (gateway == null) return;

                var target = PhotonView.Find(viewID)?.GetComponent<Player>();
                // Skips the owner, teammates and any target that ErNet.Blocking reports as
                // blocking at this moment.
                if (target == null || target == owner || target.teamID == owner.teamID || ErNet.Blocking(target)) return;

                // Passes both players on, and ErBlackwall decides what the hit does.
                gateway.OnHit(owner, target);
            }
            catch (Exception e)
            {
                // The catch keeps an exception from escaping through the postfix into the hit RPC,
                // so a fault only logs a warning.
                ErLog.Warn("finalehit", "Blackwall hit: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Cyberskeleton is a military exoframe: it lets harder impacts slam
    /// the ground, so hard landings reward you without ending the round.
    /// Full Borg stacks on it for a shoulder full of micro-missiles.
    /// Blackwall Gateway opens a door into the Blackwall when your bullets
    /// connect — an ICE ambush that bites whoever walked into it.
    /// </summary>
    internal static class ErFinale
    {
        internal static void Build()
        {
            // Each card type is built from its ComponentCard subclass, which pairs it with its
            // behaviour component.
            CustomCard.BuildCard<ErCyberskeletonCard>();
            CustomCard.BuildCard<ErFullBorgCard>();
            CustomCard.BuildCard<ErBlackwallCard>();

            // Runs after all three cards are built and passes CardGate three card names.
            CardGate.RequireAny("Full Borg", "Cyberskeleton", "Cyberpsychosis");
        }

        internal static void OnBattleStart()
        {
            // Each of the three card behaviours is rearmed or reset at the start of every battle,
            // and then the breach effects are cleared.
            ErCyberskeleton.RearmAll();
            ErFullBorg.ResetAll();
            ErBlackwall.RearmAll();
            ErBreachFx.ClearAll();
        }

        internal static void OnPointEnd()
        {
            // Any breach still open closes.
            ErBlackwall.CancelAll();
            ErBreachFx.ClearAll();
        }
    }

    /// <summary>Settings of the three finale cards.</summary>
    internal static class ErFinaleConfig
    {
        /// <summary>
        /// These entries stay null until Bind runs, so any card reading .Value earlier would throw.
        /// </summary>
        internal static ConfigEntry<float> SkHealth, SkDamage, SkSlamDamage, SkSlamRadius, SkSlamLaunch, SkMinAir, SkMinImpact, SkCooldown;
        internal static ConfigEntry<bool> SkReload;
        internal static ConfigEntry<int> FbShots, FbMissiles;
        internal static ConfigEntry<float> FbTaken, FbMove;
        internal static ConfigEntry<float> BwCooldown, BwDamage, BwDamagePerCopy, BwMissingShare, BwDelay;
        internal static ConfigEntry<int> BwMaxCopies;

        /// <summary>
        /// Each entry is bound with a section, key, default and description. Cards read .Value each
        /// time they need it, so their stats and text follow the current setting.
        /// </summary>
        internal static void Bind(ConfigFile cfg)
        {
            const string sk = "EDGERUNNERS - Cyberskeleton";
            SkHealth = cfg.Bind(sk, "HealthMultiplier", 1.4f, "Max health multiplier of the card.");
            SkDamage = cfg.Bind(sk, "DamageMultiplier", 1.2f, "Gun damage multiplier of the card.");
            SkSlamDamage = cfg.Bind(sk, "SlamDamage", 35f,
                "Damage of the landing shockwave at its centre (up to +50% on very hard landings; vanilla bullet = 55).");
            SkSlamRadius = cfg.Bind(sk, "SlamRadius", 4.5f,
                "Radius of the landing shockwave (up to +30% on very hard landings).");
            SkSlamLaunch = cfg.Bind(sk, "SlamLaunchSpeed", 26f,
                "Speed enemies in the shockwave are thrown up and away at.");
            SkMinAir = cfg.Bind(sk, "MinAirSeconds", 0.4f,
                "You must have been airborne at least this long for a landing to slam.");
            SkMinImpact = cfg.Bind(sk, "MinImpactSpeed", 12f,
                "Falling speed needed at touchdown for a landing to slam.");
            SkCooldown = cfg.Bind(sk, "Cooldown", 2.5f, "Seconds between two slams.");
            SkReload = cfg.Bind(sk, "SlamReloads", true, "A slam also reloads your gun instantly.");

            const string fb = "EDGERUNNERS - Full Borg";
            FbShots = cfg.Bind(fb, "ShotsPerSalvo", 3,
                "Every this many attacks, the shoulder pods fire a salvo (2 to 8).");
            FbMissiles = cfg.Bind(fb, "MissilesPerSalvo", 2,
                "Micro-missiles per salvo (1 to 6). They use the Projectile Launcher missile numbers (EDGERUNNERS - Projectile Launcher).");
            FbTaken = cfg.Bind(fb, "DamageTakenMultiplier", 0.75f,
                "Damage you take from every hit (0.75 = 25% less).");
            FbMove = cfg.Bind(fb, "MoveSpeedMultiplier", 0.9f, "Movement speed multiplier of the card (a heavy chassis).");

            const string bw = "EDGERUNNERS - Blackwall Gateway";
            BwCooldown = cfg.Bind(bw, "Cooldown", 3f, "Seconds between two breaches (the first bullet hit after it is ready opens one).");
            BwDamage = cfg.Bind(bw, "Damage", 20f, "Flat damage of the breach's bite.");
            BwDamagePerCopy = cfg.Bind(bw, "DamagePerExtraCopy", 10f, "Flat bite damage added by each extra copy.");
            BwMaxCopies = cfg.Bind(bw, "MaxCopiesCounted", 3, "Copies past this add nothing more.");
            BwMissingShare = cfg.Bind(bw, "MissingHealthShare", 0.35f,
                "The bite also deals this share of the target's MISSING health (0.35 = 35%).");
            BwDelay = cfg.Bind(bw, "BiteDelay", 0.35f,
                "Seconds between the breach opening and the bite (a block in time stops it).");
        }
    }

    /// <summary>
    /// Cyberskeleton — a hard landing slams the ground, so a precise jump
    /// becomes damage instead of just another fall.
    /// </summary>
    public class ErCyberskeletonCard : ComponentCard<ErCyberskeleton>
    {
        protected override string Art => "er_cyberskeleton";
        protected override string Section => "EDGERUNNERS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Multipliers are floored at 0.1, so a configured 0 gives 0.1 and never zeroes health
            // or damage.
            stats.health = Mathf.Max(0.1f, ErFinaleConfig.SkHealth.Value);
            gun.damage = Mathf.Max(0.1f, ErFinaleConfig.SkDamage.Value);
        }

        protected override string GetTitle() => "Cyberskeleton";

        protected override string GetDescription()
        {
            // The description changes with SlamReloads, so the card only claims a reload when that
            // setting is on.
            return ErFinaleConfig.SkReload.Value
                ? "Military exoframe. Hard landings slam a shockwave and reload you."
                : "Military exoframe. Hard landings slam a shockwave around you.";
        }

        protected override CardInfoStat[] GetStats()
        {
            // Health and damage are shown from the raw setting, while Stats applies the 0.1 floor,
            // so a setting below 0.1 is displayed lower than what is applied.
            return new[]
            {
                S.Good("Health", S.Pct(ErFinaleConfig.SkHealth.Value)),
                S.Good("Damage", S.Pct(ErFinaleConfig.SkDamage.Value)),
                S.Good("Slam damage", ErText.Num(ErFinaleConfig.SkSlamDamage.Value)),
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }

    /// <summary>
    /// Full Borg — the whole chassis. Trade handling for a tougher body and a
    /// shoulder rig that answers your attacks with micro-missiles.
    /// </summary>
    public class ErFullBorgCard : ComponentCard<ErFullBorg>
    {
        protected override string Art => "er_fullborg";
        protected override string Section => "EDGERUNNERS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // The speed multiplier is clamped to 0.1..3, so a setting of 5 applies 3 and a setting
            // of 0 applies 0.1.
            stats.movementSpeed = Mathf.Clamp(ErFinaleConfig.FbMove.Value, 0.1f, 3f);
        }

        protected override string GetTitle() => "Full Borg";

        protected override string GetDescription()
        {
            // The attack count comes from ErFullBorg.Shots and not straight from FbShots.Value.
            return $"Full borg: every {ErFullBorg.Shots} attacks, shoulder pods fire micro-missiles.";
        }

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Missiles", ErFullBorg.Missiles.ToString()),
                S.Good("Damage taken", S.Pct(Mathf.Clamp(ErFinaleConfig.FbTaken.Value, 0.1f, 2f))),
                S.Bad("Move speed", S.Pct(Mathf.Clamp(ErFinaleConfig.FbMove.Value, 0.1f, 3f))),
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    /// <summary>
    /// Blackwall Gateway — once its cooldown is up, a bullet hit opens a
    /// breach into the Blackwall that bites the enemy it struck. Stacks.
    /// </summary>
    public class ErBlackwallCard : ComponentCard<ErBlackwall>
    {
        protected override string Art => "er_blackwall";
        protected override string Section => "EDGERUNNERS";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Letting a player take more than one copy is what makes the per-copy bite damage
        /// reachable.
        /// </summary>
        protected override bool AllowMultiple => true;

        protected override string GetTitle() => "Blackwall Gateway";

        protected override string GetDescription()
        {
            // The cooldown is formatted by ErText.Sec from the live setting, so the text changes
            // when the setting does.
            return $"Every {ErText.Sec(ErFinaleConfig.BwCooldown.Value)} a bullet hit opens a Blackwall breach that bites. Stacks.";
        }

        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Bite damage", ErText.Num(ErFinaleConfig.BwDamage.Value) + " +" + ErText.Num(ErFinaleConfig.BwDamagePerCopy.Value)),
                S.Good("Missing HP", "+" + ErText.Pct01(Mathf.Max(0f, ErFinaleConfig.BwMissingShare.Value))),
                S.Good("Cooldown", ErText.Sec(ErFinaleConfig.BwCooldown.Value)),
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }
}
