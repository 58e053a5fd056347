/*
 * Registers a BepInEx plugin for Rounds that binds settings, resets tuned values when the stored
 * config version is older, sets up map support, applies Harmony patches and then builds three card
 * sections. Awake binds each section's settings before the version check, so their keys are
 * covered by the reset. Start builds the sections and hooks battle start and point end, forwarding
 * each event to the three sections in the same fixed order.
 */
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnboundLib.GameModes;

namespace OtherverseCards
{
    [BepInDependency("com.willis.rounds.unbound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("io.olavim.rounds.mapsextended", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(ModId, ModName, Version)]
    [BepInProcess("Rounds.exe")]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModId = "com.dalvovik.rounds.otherversecards";
        public const string ModName = "Otherverse Cards";
        public const string Version = "0.5.0";

        // TEST BUILD flag: true for all cards common so the whole set is
        // playable in QUICK GAME. False restores the intended rarity spread.
        public const bool AllCommon = true;

        /// <summary>
        /// Returns Common whenever AllCommon is set, otherwise the rarity passed in; with AllCommon
        /// true, Rarity(Rare) yields Common.
        /// </summary>
        internal static CardInfo.Rarity Rarity(CardInfo.Rarity normal)
        {
            return AllCommon ? CardInfo.Rarity.Common : normal;
        }
        internal static Plugin Instance;
        internal static ManualLogSource Log;
        internal static ConfigEntry<float> SoundVolume;

        // config is saved to disk, so updates don't overwrite tuned
        // values on their own. Bump ConfigVersion to reset users' tuned
        // numbers to current defaults on update.
        private const int ConfigVersion = 3;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            SoundVolume = Config.Bind("Sound", "Volume", 1f,
                "Volume of this mod's sounds, on top of the game's SFX slider.");

            Sections.EdgerunnersSection.BindConfig(Config);
            Sections.FateSection.BindConfig(Config);
            Sections.KillLaKillSection.BindConfig(Config);

            // Bound after the sections so Config.Keys already holds their entries; a missing entry
            // reads as 0, so a fresh install also runs the reset.
            var cfgVer = Config.Bind("Meta", "ConfigVersion", 0,
                "Internal. Lets updates reset tuned defaults.");
            if (cfgVer.Value < ConfigVersion)
            {
                foreach (var def in new List<ConfigDefinition>(Config.Keys))
                {
                    // Skipping Meta keeps the version entry from being reset to 0, which would
                    // trigger the reset again on every launch.
                    if (def.Section == "Meta") continue;
                    Config[def].BoxedValue = Config[def].DefaultValue;
                }
                // Storing and saving the new version makes the reset run once per ConfigVersion
                // increase.
                cfgVer.Value = ConfigVersion;
                Config.Save();
            }
            Maps.MapKit.Init(this, Config, Logger, "OtherverseCards");

            new Harmony(ModId).PatchAll();
            Logger.LogWarning("TEST BUILD: every Otherverse card is Common.");
        }

        private void Start()
        {
            Sections.EdgerunnersSection.Build();
            Sections.FateSection.Build();
            Sections.KillLaKillSection.Build();

            Maps.MapKit.Start();
            GameModeManager.AddHook("BattleStart", OnBattleStart);
            GameModeManager.AddHook("PointEnd", OnPointEnd);
        }

        /// <summary>
        /// The hooks do their work synchronously and end at once, so they add no wait to the game
        /// mode's flow.
        /// </summary>
        private IEnumerator OnBattleStart(IGameModeHandler gm)
        {
            Sections.EdgerunnersSection.OnBattleStart();
            Sections.FateSection.OnBattleStart();
            Sections.KillLaKillSection.OnBattleStart();
            yield break;
        }

        private IEnumerator OnPointEnd(IGameModeHandler gm)
        {
            Sections.EdgerunnersSection.OnPointEnd();
            Sections.FateSection.OnPointEnd();
            Sections.KillLaKillSection.OnPointEnd();
            yield break;
        }
    }
}
