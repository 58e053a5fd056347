/*
 * Registers the three Noble Phantasm cards and resets their per-round state. Clear wipes the
 * Zabaniya stacks and destroys the heartbeat markers together with their sprites. Only at battle
 * start does it also rearm Caladbolg. FateOwnerCard turns the Knight of Owner config into gun
 * stats, and its card text uses the same clamps.
 */
using UnityEngine;
using UnboundLib.Cards;
using OtherverseCards.Core;
using OtherverseCards.Cards;

namespace OtherverseCards.Sections.Fate
{
    internal static class FateNp
    {
        internal static void Build()
        {
            CardGate.RequireAny("Caladbolg II", "Trace On", "Unlimited Blade Works");
            CustomCard.BuildCard<FateOwnerCard>();
            CustomCard.BuildCard<FateCaladbolgCard>();
            CustomCard.BuildCard<FateZabaniyaCard>();
            Plugin.Log?.LogInfo("[FATE] Wave-2 Noble Phantasms built: 3 cards.");
        }

        /// <summary>Per-round state cleared (Zabaniya stacks and marks);
        /// battleStart also rearms Caladbolg.</summary>
        internal static void Clear(bool battleStart)
        {
            // Stacks, expiry times and per-target locks are emptied on every live Zabaniya
            // component.
            FateZabaniyaEffect.ClearAll();
            FateZabMarkFx.ClearAll();
            if (battleStart) FateCaladbolgEffect.RearmAll();
        }
    }

    /// <summary>Knight of Owner: +firerate, +ammo, +damage. Stacks.</summary>
    public class FateOwnerCard : ComponentCard<FateOwnerEffect>
    {
        protected override string Art { get { return "fate_owner"; } }
        protected override string Section { get { return "FATE"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        protected override bool AllowMultiple { get { return true; } }
        /// <summary>
        /// The clamps are applied here at build time, so the values written into the gun stay
        /// within 0.2..2 cooldown, 0..20 ammo and at least 0.1 damage.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // config values clamped to sane ranges
            gun.attackSpeed = Mathf.Clamp(FateNpCfg.OwnFireCooldown.Value, 0.2f, 2f);
            gun.ammo = Mathf.Clamp(FateNpCfg.OwnAmmo.Value, 0, 20);
            gun.damage = Mathf.Max(0.1f, FateNpCfg.OwnDamage.Value);
        }
        protected override string GetTitle() { return "Knight of Owner"; }
        protected override string GetDescription() { return "Your gun becomes a Noble Phantasm, black veins and all. Stacks."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Fire rate", S.Pct(1f / Mathf.Clamp(FateNpCfg.OwnFireCooldown.Value, 0.2f, 2f))),
                S.Good("Ammo", "+" + Mathf.Clamp(FateNpCfg.OwnAmmo.Value, 0, 20)),
                S.Good("Damage", S.Pct(FateNpCfg.OwnDamage.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
    }
}
