/*
 * Defines the three KILL LA KILL cards on top of ComponentCard<T>, each paired with the component
 * type in its generic argument. Titles, descriptions and stat lines read the KlkFinaleConfig
 * entries each time they are built, so they show the values current at that moment. Only Kisaragi
 * changes a base stat, and only Shinra and Scourge override AllowMultiple to true. Several
 * displayed values use the same clamps as the code that uses them, so the card text matches the
 * effect.
 */
using OtherverseCards.Cards;
using UnityEngine;

namespace OtherverseCards.Sections.KillLaKill
{
    public class KlkKisaragiCard : ComponentCard<KlkKisaragi>
    {
        protected override string Art { get { return "klk_kisaragi"; } }
        protected override string Section { get { return "KILL LA KILL"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // The health multiplier is floored at 0.1, so a zero or negative config value cannot
            // wipe out max health. For example, 1.3 stays 1.3 and -1 becomes 0.1.
            stats.health = Mathf.Max(0.1f, KlkFinaleConfig.KsHealth.Value);
        }

        protected override string GetTitle() { return "Senketsu Kisaragi"; }

        protected override string GetDescription() { return "While Kamui is awake, every shot also fires a fan of fiber needles."; }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Needles", KlkKisaragi.Needles.ToString()),
                S.Good("Needle damage", KlkText.Num(KlkFinaleConfig.KsDamage.Value)),
                S.Good("Health", S.Pct(KlkFinaleConfig.KsHealth.Value))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    public class KlkShinraCard : ComponentCard<KlkShinra>
    {
        protected override string Art { get { return "klk_shinra"; } }
        protected override string Section { get { return "KILL LA KILL"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// Stacking is allowed; the per-copy bonus in the stats describes what extra copies add.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }

        protected override string GetTitle() { return "Shinra-Koketsu"; }

        protected override string GetDescription()
        {
            // The sync window is put into the text at build time, so a later config change only
            // shows on cards built after it.
            return "After a block your shots sync for " + KlkText.Num(KlkFinaleConfig.ShWindow.Value) + "s: more damage, hits heal you.";
        }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Synced damage", "+" + KlkText.Pct(Mathf.Max(0f, KlkFinaleConfig.ShDamage.Value))),
                S.Good("Per copy", "+" + KlkText.Pct(Mathf.Max(0f, KlkFinaleConfig.ShDamagePerCopy.Value))),
                S.Good("Heal on hit", KlkText.Pct(Mathf.Clamp01(KlkFinaleConfig.ShHeal.Value)))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }
    }

    public class KlkScourgeCard : ComponentCard<KlkScourge>
    {
        protected override string Art { get { return "klk_scourge"; } }
        protected override string Section { get { return "KILL LA KILL"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// Stacking is allowed here as well; ScPerCopy describes what each extra copy adds.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }

        protected override string GetTitle() { return "Scourge Regalia"; }

        protected override string GetDescription() { return "Damage you take charges the shackles; full, they whip foes nearby."; }

        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Charge at", KlkText.Num(KlkFinaleConfig.ScCharge.Value) + " dmg"),
                S.Good("Whip damage", KlkText.Num(KlkFinaleConfig.ScDamage.Value)),
                S.Good("Per copy", "+" + KlkText.Pct(Mathf.Max(0f, KlkFinaleConfig.ScPerCopy.Value)))
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }
}
