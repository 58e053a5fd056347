// Stand-in for the host game (ROUNDS): the gun, its ammo and the weapon handler.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;
}

/// <summary>
/// The gun. On the player: damage, knockback and projectileSpeed are multipliers (bullet damage
/// 55 x damage x damageM, bullet speed 40 u/s x projectileSpeed), attackSpeed the seconds between
/// shots, ammo the rounds added to GunAmmo.maxAmmo, bursts the shots per attack (0 or 1 = one),
/// slow the share of speed a hit takes for a second. On a card: the values a pick applies (see CardStats).
/// </summary>
public class Gun : MonoBehaviour
{
    public const float BaseDamage = 55f;
    public const float BaseSpeed = 40f;

    public Player player;
    public float damage = 1f;
    public float attackSpeed = 0.3f;
    public float knockback = 1f;
    public float slow;
    public float projectileSpeed = 1f;
    public int ammo;
    public int bursts;
    public float timeBetweenBullets;
    public bool isReloading;
    public Action<GameObject> ShootPojectileAction;

    internal float sinceAttack = 1000f;
    private GunAmmo gunAmmo;

    /// <summary>Seconds between attacks.</summary>
    public float usedCooldown
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get { return attackSpeed; }
    }

    private void Update()
    {
        sinceAttack += TimeHandler.deltaTime;
    }

    /// <summary>Whether the cooldown is over (readyAmount seconds early counts).</summary>
    public bool IsReady(float readyAmount = 0f) => sinceAttack + readyAmount >= usedCooldown;

    /// <summary>
    /// Fires unless dead, silenced, stunned, reloading, cooling down or out of ammo (forceAttack skips
    /// those checks and the ammo). One bullet per shot, bursts shots timeBetweenBullets apart.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Attack(float charge, bool forceAttack = false, float damageM = 1f)
    {
        var data = player != null ? player.data : null;
        if (data == null || data.dead) return false;
        if (!forceAttack)
        {
            if (data.isSilenced || data.isStunned || isReloading || !IsReady(0f)) return false;
            if (gunAmmo == null) gunAmmo = GetComponentInChildren<GunAmmo>();
            if (gunAmmo != null && !gunAmmo.Use()) return false;
        }
        sinceAttack = 0f;
        Fire(damageM);
        int shots = Mathf.Max(1, bursts);
        if (shots > 1) StartCoroutine(Burst(shots - 1, damageM));
        return true;
    }

    private IEnumerator Burst(int left, float damageM)
    {
        for (int i = 0; i < left; i++)
        {
            if (timeBetweenBullets > 0f) yield return new WaitForSeconds(timeBetweenBullets);
            if (player == null || player.data == null || player.data.dead) yield break;
            Fire(damageM);
        }
    }

    private void Fire(float damageM)
    {
        Vector2 dir = Aim();
        float radius = 0.5f;
        var body = player.GetComponent<CircleCollider2D>();
        if (body != null) radius = body.radius * Mathf.Abs(player.transform.lossyScale.x);

        var obj = new GameObject("Bullet");
        Vector2 at = (Vector2)player.transform.position + dir * (radius + 0.3f);
        obj.transform.position = new Vector3(at.x, at.y, 0f);
        obj.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
        var sr = obj.AddComponent<SpriteRenderer>();
        sr.sprite = PlayerManager.BodySprite();
        sr.color = Color.white;
        obj.transform.localScale = new Vector3(0.25f, 0.25f, 1f);
        obj.AddComponent<MoveTransform>();
        obj.AddComponent<ProjectileHit>();

        ApplyProjectileStats(obj, 1, damageM, UnityEngine.Random.value);
        ShootPojectileAction?.Invoke(obj);
    }

    private Vector2 Aim()
    {
        var input = player.data.input;
        Vector2 aim = input != null ? (Vector2)input.aimDirection : Vector2.zero;
        if (aim.sqrMagnitude > 1e-6f) return aim.normalized;
        return player.teamID == 1 ? Vector2.left : Vector2.right;
    }

    /// <summary>Gives a new bullet its damage, owner and launch velocity (along the bullet's facing).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyProjectileStats(GameObject obj, int numOfProj, float damageM, float randomSeed)
    {
        if (obj == null) return;
        var hit = obj.GetComponent<ProjectileHit>();
        if (hit != null)
        {
            hit.damage = BaseDamage * damage * damageM;
            hit.ownPlayer = player;
            hit.ownWeapon = gameObject;
            hit.knockback = knockback;
            hit.slow = slow;
            hit.SetControl(player == null || player.data == null || player.data.view == null || player.data.view.IsMine);
        }
        var move = obj.GetComponent<MoveTransform>();
        if (move != null) move.localForce = obj.transform.right * (BaseSpeed * projectileSpeed);
    }
}

/// <summary>The magazine: maxAmmo rounds; the last shot starts a reload of reloadTime seconds.</summary>
public class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    public float reloadTime = 1.5f;

    private int currentAmmo = 3;
    private float reloadLeft;
    private Gun gun;

    private void Awake()
    {
        gun = GetComponent<Gun>();
    }

    public void ReloadAmmo(bool playSound = true)
    {
        currentAmmo = maxAmmo;
        reloadLeft = 0f;
        if (gun != null) gun.isReloading = false;
    }

    internal void SetMax(int max)
    {
        maxAmmo = Mathf.Max(1, max);
        currentAmmo = maxAmmo;
    }

    /// <summary>Takes one round; false when empty (a reload starts).</summary>
    internal bool Use()
    {
        if (currentAmmo <= 0)
        {
            StartReload();
            return false;
        }
        currentAmmo--;
        if (currentAmmo <= 0) StartReload();
        return true;
    }

    private void StartReload()
    {
        if (gun == null || gun.isReloading) return;
        gun.isReloading = true;
        reloadLeft = reloadTime;
    }

    private void Update()
    {
        if (gun == null || !gun.isReloading) return;
        reloadLeft -= TimeHandler.deltaTime;
        if (reloadLeft <= 0f) ReloadAmmo(false);
    }
}
