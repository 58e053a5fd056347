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
/// cooldown). Health multiplies maxHealth and health alike.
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

    internal static void Apply(Player player, CardInfo card)
    {
        var data = player != null ? player.data : null;
        var source = card.sourceCard != null ? card.sourceCard : card;
        if (data == null || source == null) return;

        var g = source.GetComponent<Gun>();
        var gun = data.weaponHandler != null ? data.weaponHandler.gun : null;
        if (g != null && gun != null)
        {
            gun.damage *= g.damage;
            gun.attackSpeed *= g.attackSpeed;
            gun.knockback *= g.knockback;
            gun.projectileSpeed *= g.projectileSpeed;
            gun.slow += g.slow;
            gun.ammo += g.ammo;
            gun.bursts += g.bursts;
            gun.timeBetweenBullets += g.timeBetweenBullets;
            var ammo = gun.GetComponentInChildren<GunAmmo>();
            if (ammo != null && g.ammo != 0) ammo.SetMax(ammo.maxAmmo + g.ammo);
        }

        var s = source.GetComponent<CharacterStatModifiers>();
        if (s != null && data.stats != null)
        {
            data.stats.health *= s.health;
            data.maxHealth *= s.health;
            data.health *= s.health;
            data.stats.movementSpeed *= s.movementSpeed;
            data.stats.lifeSteal += s.lifeSteal;
        }

        var b = source.GetComponent<Block>();
        if (b != null && data.block != null)
        {
            data.block.cdMultiplier *= b.cdMultiplier;
            data.block.cooldown += b.cooldown;
            data.block.healing += b.healing;
        }
    }
}
