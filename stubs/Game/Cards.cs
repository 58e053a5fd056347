// Stand-in for the host game (ROUNDS): cards, their stat lines and colours, the card offer and the stat rules of a pick.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class CardInfo : MonoBehaviour
{
    public enum Rarity
    {
        Common,
        Uncommon,
        Rare
    }

    public string cardName;
    public string cardDescription;
    public Rarity rarity;
    public CardThemeColor.CardThemeColorType colorTheme;
    public CardInfoStat[] cardStats = new CardInfoStat[0];
    public GameObject cardArt;
    public CardInfo sourceCard;
    public bool allowMultiple;
}

[Serializable]
public class CardInfoStat
{
    public bool positive;
    public string stat;
    public string amount;
}

public class CardThemeColor
{
    public enum CardThemeColorType
    {
        DestructiveRed,
        FirepowerYellow,
        DefensiveBlue,
        TechWhite,
        EvilPurple,
        PoisonGreen,
        NatureBrown,
        ColdBlue,
        MagicPink
    }
}

/// <summary>The card pool and the game's rule of which cards a player may be offered.</summary>
public static class CardOffer
{
    /// <summary>Every built card (CustomCard.BuildCard adds here).</summary>
    public static readonly List<CardInfo> Cards = new List<CardInfo>();

    /// <summary>The game's own rule: a card the player holds is not offered again unless allowMultiple.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool Allowed(Player player, CardInfo card)
    {
        if (card == null) return false;
        if (card.allowMultiple || player == null || player.data == null) return true;
        foreach (var held in player.data.currentCards)
            if (held != null && (held == card || held.cardName == card.cardName)) return false;
        return true;
    }

    public static List<CardInfo> For(Player player)
    {
        var list = new List<CardInfo>();
        foreach (var card in Cards)
            if (card != null && Allowed(player, card)) list.Add(card);
        return list;
    }
}

/// <summary>
/// What a pick does to the player's stats. Multipliers multiply (Gun damage, attackSpeed, knockback,
/// projectileSpeed; CharacterStatModifiers health, movementSpeed; Block cdMultiplier); counts and amounts
/// add (Gun ammo, bursts, slow, timeBetweenBullets; CharacterStatModifiers lifeSteal; Block healing,
/// cooldown). Health multiplies maxHealth and health alike. Removing a card undoes its pick.
/// </summary>
internal static class CardStats
{
    /// <summary>The values of a card that changes nothing.</summary>
    internal static void Neutral(Gun gun, CharacterStatModifiers stats, Block block)
    {
        gun.damage = 1f;
        gun.attackSpeed = 1f;
        gun.knockback = 1f;
        gun.projectileSpeed = 1f;
        gun.slow = 0f;
        gun.ammo = 0;
        gun.bursts = 0;
        gun.timeBetweenBullets = 0f;
        stats.health = 1f;
        stats.movementSpeed = 1f;
        stats.lifeSteal = 0f;
        block.cooldown = 0f;
        block.cdMultiplier = 1f;
        block.healing = 0f;
    }

    internal static void Apply(Player player, CardInfo card, bool add)
    {
        var data = player != null ? player.data : null;
        var source = card.sourceCard != null ? card.sourceCard : card;
        if (data == null || source == null) return;
        int sign = add ? 1 : -1;

        var g = source.GetComponent<Gun>();
        var gun = data.weaponHandler != null ? data.weaponHandler.gun : null;
        if (g != null && gun != null)
        {
            gun.damage = Mul(gun.damage, g.damage, add);
            gun.attackSpeed = Mul(gun.attackSpeed, g.attackSpeed, add);
            gun.knockback = Mul(gun.knockback, g.knockback, add);
            gun.projectileSpeed = Mul(gun.projectileSpeed, g.projectileSpeed, add);
            gun.slow += sign * g.slow;
            gun.ammo += sign * g.ammo;
            gun.bursts += sign * g.bursts;
            gun.timeBetweenBullets += sign * g.timeBetweenBullets;
            var ammo = gun.GetComponentInChildren<GunAmmo>();
            if (ammo != null && g.ammo != 0) ammo.SetMax(ammo.maxAmmo + sign * g.ammo);
        }

        var s = source.GetComponent<CharacterStatModifiers>();
        if (s != null && data.stats != null)
        {
            float f = Mul(1f, s.health, add);
            data.stats.health *= f;
            data.maxHealth *= f;
            data.health *= f;
            data.stats.movementSpeed = Mul(data.stats.movementSpeed, s.movementSpeed, add);
            data.stats.lifeSteal += sign * s.lifeSteal;
        }

        var b = source.GetComponent<Block>();
        if (b != null && data.block != null)
        {
            data.block.cdMultiplier = Mul(data.block.cdMultiplier, b.cdMultiplier, add);
            data.block.cooldown += sign * b.cooldown;
            data.block.healing += sign * b.healing;
        }
    }

    private static float Mul(float value, float by, bool add)
    {
        if (add) return value * by;
        return by != 0f ? value / by : value;
    }
}
