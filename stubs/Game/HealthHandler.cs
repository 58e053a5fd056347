// Stand-in for the host game (ROUNDS): damage, healing, death, blocking and silence.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Health. CallTakeDamage and TakeDamage end in DoDamage: a blocking target soaks the hit unless
/// ignoreBlock; health falls by the damage vector's length; the dealer heals by lifeSteal x dealt;
/// at 0 the character dies (lethal = false leaves at least 1).
/// </summary>
public class HealthHandler : MonoBehaviour
{
    /// <summary>Seconds the character is still flying from a launch: movement control and friction are weak meanwhile.</summary>
    public float flyingFor;
    public bool isRespawning;

    private CharacterData data;

    private void Awake()
    {
        data = GetComponent<CharacterData>();
    }

    private void Update()
    {
        if (flyingFor > 0f) flyingFor = Mathf.Max(0f, flyingFor - TimeHandler.deltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
    {
        DoDamage(damage, position, damagingWeapon, damagingPlayer, lethal, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
    {
        DoDamage(damage, position, damagingWeapon, damagingPlayer, lethal, ignoreBlock);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon, Player damagingPlayer, bool lethal, bool ignoreBlock)
    {
        if (data == null || data.dead) return;
        if (!ignoreBlock && data.block != null && data.block.IsBlocking()) return;
        float amount = damage.magnitude;
        if (amount <= 0f) return;

        float before = data.health;
        data.health -= amount;
        if (!lethal) data.health = Mathf.Max(data.health, Mathf.Min(before, 1f));
        float dealt = Mathf.Max(0f, before - Mathf.Max(0f, data.health));

        var dealer = damagingPlayer != null ? damagingPlayer.data : null;
        if (dealer != null && dealer != data && !dealer.dead && dealer.stats != null && dealer.stats.lifeSteal > 0f
            && dealer.healthHandler != null)
            dealer.healthHandler.Heal(dealt * dealer.stats.lifeSteal);

        if (data.health <= 0f) Die();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Heal(float healAmount)
    {
        if (data == null || data.dead || healAmount <= 0f) return;
        data.health = Mathf.Min(data.maxHealth, data.health + healAmount);
    }

    private void Die()
    {
        data.health = 0f;
        data.dead = true;
        if (data.playerVel != null) data.playerVel.Velocity = Vector2.zero;
    }
}

/// <summary>
/// Block: TryBlock, when off cooldown and not silenced, starts a 0.3 s blocking window, heals
/// `healing` and invokes BlockAction. counter counts seconds since the last block; ready at Cooldown().
/// </summary>
public class Block : MonoBehaviour
{
    public const float Window = 0.3f;

    public Action BlockAction;
    public float counter = 1000f;
    public float sinceBlock = 1000f;
    /// <summary>Base cooldown in seconds (on a card: seconds added).</summary>
    public float cooldown = 4f;
    public float cdMultiplier = 1f;
    /// <summary>Health restored by every block.</summary>
    public float healing;

    private CharacterData data;

    private void Awake()
    {
        data = GetComponent<CharacterData>();
    }

    private void Update()
    {
        float dt = TimeHandler.deltaTime;
        counter += dt;
        sinceBlock += dt;
    }

    public bool IsBlocking() => sinceBlock < Window;

    public float Cooldown() => cooldown * cdMultiplier;

    public bool TryBlock()
    {
        if (data == null || data.dead || data.isSilenced || counter < Cooldown()) return false;
        counter = 0f;
        sinceBlock = 0f;
        if (healing > 0f && data.healthHandler != null) data.healthHandler.Heal(healing);
        BlockAction?.Invoke();
        return true;
    }
}

/// <summary>Silence: no blocking and no shooting while it lasts.</summary>
public class SilenceHandler : MonoBehaviour
{
    private CharacterData data;
    private float left;

    private void Awake()
    {
        data = GetComponent<CharacterData>();
    }

    public void RPCA_AddSilence(float time)
    {
        if (data == null || data.dead || time <= 0f) return;
        left = Mathf.Max(left, time);
        data.isSilenced = true;
    }

    private void Update()
    {
        if (left <= 0f) return;
        left -= TimeHandler.deltaTime;
        if (left <= 0f && data != null) data.isSilenced = false;
    }
}
