/*
 * Defines the KILL LA KILL cards, each tied through ComponentCard<T> to the component named in its
 * type argument. Every card sets its art key, section, rarity, title, description, stat lines and
 * theme colour. Descriptions and stat lines are built from live KlkConfig values each time they
 * are asked for, so the shown numbers follow the configuration. Only Life Fiber Sync overrides
 * Stats to set base stats. Three cards set AllowMultiple. Under CardOffer.Allowed, a card whose
 * cardName the player already holds is offered again only when its allowMultiple flag is set.
 */
using OtherverseCards.Cards;
using UnityEngine;

namespace OtherverseCards.Sections.KillLaKill
{
    /// <summary>
    /// The Decapitation card shows the execute threshold in its description. Its stat lines show
    /// the damage multiplier, the reach and an extra cooldown, the last of them shown as a
    /// drawback.
    /// </summary>
    public class KlkDecapitationCard : ComponentCard<KlkDecapitation>
    {
        protected override string Art => "klk_decapitation";
        protected override string Section => "KILL LA KILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() { return "Decapitation Mode"; }
        /// <summary>
        /// The execute threshold is formatted by KlkText.Pct from the same config entry, so
        /// changing DecapExecuteBelow changes this text without any other edit.
        /// </summary>
        protected override string GetDescription() { return "Scissor Blade grows huge. Slashes execute foes under " + KlkText.Pct(KlkConfig.DecapExecuteBelow.Value) + " HP."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Slash damage", "x" + KlkConfig.DecapDamage.Value.ToString("0.#")),
                S.Good("Reach", S.Pct(KlkConfig.DecapReach.Value)),
                S.Bad("Cooldown", "+" + KlkText.Num(KlkConfig.DecapExtraCooldown.Value) + "s"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary>
    /// KlkPower.Damage and KlkPower.Speed multiply by KamuiDamage and KamuiSpeed only while the
    /// player's KlkKamui reports IsAwake, which is why this card shows those two values as
    /// percentages.
    /// </summary>
    public class KlkKamuiCard : ComponentCard<KlkKamui>
    {
        protected override string Art => "klk_kamui";
        protected override string Section => "KILL LA KILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() { return "Kamui"; }
        /// <summary>
        /// Both the awake time and the cooldown are read from config on each call, so the text
        /// stays in step with the values the component uses.
        /// </summary>
        protected override string GetDescription() { return "Block: awaken " + KlkText.Num(KlkConfig.KamuiSeconds.Value) + "s (" + KlkText.Num(KlkConfig.KamuiCooldown.Value) + "s cd). Deadlier, faster; it drinks blood."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Damage", S.Pct(KlkConfig.KamuiDamage.Value)),
                S.Good("Speed", S.Pct(KlkConfig.KamuiSpeed.Value)),
                S.Bad("Blood cost", KlkText.Pct(KlkConfig.KamuiBlood.Value) + "/s"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary>
    /// The Shippu card has no Stats override and no stat drawback. Its two lines only report the
    /// flight fuel, in seconds, and the flight speed from config.
    /// </summary>
    public class KlkShippuCard : ComponentCard<KlkShippu>
    {
        protected override string Art => "klk_shippu";
        protected override string Section => "KILL LA KILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() { return "Kamui Shippu"; }
        protected override string GetDescription() { return "Hold jump midair to jet-fly. Endless while Kamui is awake."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Flight", KlkText.Num(KlkConfig.ShippuFuel.Value) + "s"),
                S.Good("Flight speed", KlkText.Num(KlkConfig.ShippuSpeed.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary>
    /// Life Fiber Sync is the only card here that also changes base stats. It allows multiple
    /// copies, so the per-copy knit bonus can be collected more than once.
    /// </summary>
    public class KlkLifeFiberCard : ComponentCard<KlkLifeFiber>
    {
        protected override string Art => "klk_life_fiber";
        protected override string Section => "KILL LA KILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;
        /// <summary>
        /// When CardStats.Apply reads these values, health multiplies stats.health, maxHealth and
        /// current health alike, while lifeSteal is added to the player's total.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            stats.health = KlkConfig.FiberHealth.Value;
            // The lifeSteal value is floored at zero, so a negative configured value never lowers
            // the player's life steal.
            stats.lifeSteal = Mathf.Max(0f, KlkConfig.FiberLifeSteal.Value);
        }
        protected override string GetTitle() { return "Life Fiber Sync"; }
        /// <summary>
        /// The per-copy knit value is shown separately from the base knit heal listed in the stat
        /// lines below.
        /// </summary>
        protected override string GetDescription() { return "Life steal. Once a point at low HP fibers knit you (+" + KlkText.Pct(KlkConfig.FiberKnitPerCopy.Value) + "/copy)."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Health", S.Pct(KlkConfig.FiberHealth.Value)),
                S.Good("Life steal", "+" + KlkText.Pct(KlkConfig.FiberLifeSteal.Value)),
                S.Good("Knit heal", KlkText.Pct(KlkConfig.FiberKnitHeal.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary>
    /// Rending allows multiple copies. Each extra copy is shown as adding RendStacksPerCopy to the
    /// stack cap.
    /// </summary>
    public class KlkRendingCard : ComponentCard<KlkRending>
    {
        protected override string Art => "klk_rending";
        protected override string Section => "KILL LA KILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;
        protected override string GetTitle() { return "Rending"; }
        protected override string GetDescription() { return "Hits fray foes: more damage per stack. Full stacks sever their gun."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Per stack", "+" + KlkText.Pct(KlkConfig.RendPerStack.Value)),
                S.Good("Max stacks", Mathf.Clamp(KlkConfig.RendMaxStacks.Value, 1, 20) + " +" + Mathf.Max(0, KlkConfig.RendStacksPerCopy.Value)),
                S.Good("Sever", KlkText.Num(KlkConfig.RendSeverSilence.Value) + "s"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.EvilPurple; }
    }

    /// <summary>
    /// This card's component is KlkRally. KlkRally.Power feeds KlkPower's damage, speed and
    /// cooldown scaling, which matches the description's hit harder, move faster and fire faster.
    /// </summary>
    public class KlkDontLoseCard : ComponentCard<KlkRally>
    {
        protected override string Art => "klk_dont_lose";
        protected override string Section => "KILL LA KILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override bool AllowMultiple => true;
        protected override string GetTitle() { return "Don't Lose Your Way"; }
        /// <summary>
        /// The description joins the two triggers with "or": being behind in rounds, or being under
        /// the RallyLowBelow health fraction.
        /// </summary>
        protected override string GetDescription() { return "Behind in rounds or under " + KlkText.Pct(KlkConfig.RallyLowBelow.Value) + " HP? Hit harder, move and fire faster."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Per round down", "+" + KlkText.Pct(KlkConfig.RallyPerRound.Value)),
                S.Good("Low HP", "+" + KlkText.Pct(KlkConfig.RallyLowBonus.Value)),
                S.Good("Stacks up to", "x" + Mathf.Max(1, KlkConfig.RallyMaxCopies.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
    }

    /// <summary>
    /// Override's stats are a lash damage, a lash interval and the extra Kamui seconds it grants.
    /// Per its description it acts only while Kamui is awake.
    /// </summary>
    public class KlkOverrideCard : ComponentCard<KlkOverride>
    {
        protected override string Art => "klk_override";
        protected override string Section => "KILL LA KILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() { return "Life Fiber Override"; }
        protected override string GetDescription() { return "While Kamui is awake, Life Fibers lash and bind the nearest foe."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Lash damage", KlkText.Num(KlkConfig.OvDamage.Value)),
                S.Good("Lash every", KlkText.Num(KlkConfig.OvInterval.Value) + "s"),
                S.Good("Kamui time", "+" + KlkText.Num(KlkConfig.OvExtraSeconds.Value) + "s"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary>
    /// The Cuts bullets line is a fixed "Yes" and does not read any config value.
    /// </summary>
    public class KlkTwinBladesCard : ComponentCard<KlkTwinBlades>
    {
        protected override string Art => "klk_twin_blades";
        protected override string Section => "KILL LA KILL";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() { return "Twin Scissor Blades"; }
        protected override string GetDescription() { return "Each slash also throws the other half: it spins out and comes back."; }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                S.Good("Blade damage", KlkText.Num(KlkConfig.TwDamage.Value)),
                S.Good("Range", KlkText.Num(KlkConfig.TwRange.Value)),
                S.Good("Cuts bullets", "Yes"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }
}
