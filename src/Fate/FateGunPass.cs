using System;
using OtherverseCards.Core;
using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Sections.Fate;

/// <summary>
/// Static helper that refills the owner's real gun; it only acts on the local client, so remote
/// copies of a player are never reloaded from here.
/// </summary>
internal static class FateGunPass
{
    /// <summary>
    /// Reloads the local owner's real gun at once, logging the first reload
    /// for each cause.
    /// </summary>
    internal static void Reload(Player p, string why)
    {
        // Any missing link in player, data or weapon handler, or a remote player, turns the call
        // into a silent no-op.
        if (p == null || p.data == null || !Players.IsLocal(p.data) || p.data.weaponHandler == null) return;
        var gun = p.data.weaponHandler.gun;
        var ammo = gun != null ? gun.GetComponentInChildren<GunAmmo>() : null;
        if (ammo == null) return;
        ammo.ReloadAmmo(true);
        FateLog.Once("reload " + why,
            "Gun pass: " + why + " reloaded the gun for the first time.");
    }
}

/// <summary>
/// "The Next Shot Is Special": a one-shot charge on the player's gun. Armed by
/// movement techniques such as Mana Burst, it multiplies the damage of the
/// first volley fired before it expires and makes those bullets visibly
/// special.
/// </summary>
internal static class FateEmpoweredShot
{
    /// <summary>Pellets of a shotgun blast all run ApplyProjectileStats from
    /// one RPC_Shoot, but spawn staggered over several frames; this keeps
    /// their damage consistent once the first pellet has taken the charge.</summary>
    private const float VolleyWindow = 0.06f;

    /// <summary>
    /// Keyed by playerID, so at most one charge per player; arming again replaces the old charge,
    /// including one already mid-volley.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<int, Charge> Charges =
        new System.Collections.Generic.Dictionary<int, Charge>();

    /// <summary>
    /// Only the local, living owner arms a charge; remote clients never hold one, and the setup
    /// patch also skips non-local guns.
    /// </summary>
    internal static void Arm(Player p, float mult, float seconds, Color tint, string why)
    {
        if (p == null || p.data == null || p.data.dead || !Players.IsLocal(p.data)) return;
        // A multiplier of 1 or less, or a non-positive window, would arm nothing useful, so it is
        // ignored.
        if (mult <= 1f || seconds <= 0f) return;
        // Caps clamp the charge: 7x over 20 s is stored as 5x for 8 s. The log line below still
        // prints the unclamped multiplier.
        Charges[p.playerID] = new Charge
        {
            Mult = Mathf.Min(mult, 5f),
            Until = Time.time + Mathf.Min(seconds, 8f),
            Tint = tint,
            Why = why,
        };
        FateLog.Once("arm " + why,
            string.Format("Gun pass: {0} armed an empowered shot for the first time (x{1:0.##}).", why, mult));
    }

    internal static void ClearAll()
    {
        Charges.Clear();
    }

    /// <summary>
    /// Two phases: before firing, the charge waits until Until; the first bullet switches it to
    /// Firing, and every bullet until VolleyUntil is boosted. The next bullet after that window
    /// drops the charge.
    /// </summary>
    internal static void OnBulletSetup(Player owner, GameObject obj)
    {
        if (!Charges.TryGetValue(owner.playerID, out Charge c)) return;
        float now = Time.time;
        if (c.Firing)
        {
            // An expired volley is only removed lazily, when the next bullet is set up, so the
            // entry lingers until then.
            if (now > c.VolleyUntil) { Charges.Remove(owner.playerID); return; }
        }
        else
        {
            if (now > c.Until) { Charges.Remove(owner.playerID); return; }
            // Starting the volley happens before the ProjectileHit check, so a bullet without one
            // still uses up the charge's waiting phase.
            c.Firing = true;
            c.VolleyUntil = now + VolleyWindow;
        }
        var hit = obj.GetComponent<ProjectileHit>();
        if (hit == null) return;
        // Damage is multiplied once per bullet; with a 0.06 s window, a 4-pellet blast spawned
        // over 3 frames gets all 4 pellets boosted.
        hit.damage *= c.Mult;
        // Reuses an existing marker so a bullet set up twice keeps a single glow.
        var empowered = obj.GetComponent<FateEmpoweredBullet>() ?? obj.AddComponent<FateEmpoweredBullet>();
        empowered.Init(c.Tint);
        FateLog.Once("shot " + c.Why,
            string.Format("Gun pass: first empowered shot from {0} (x{1:0.##}).", c.Why, c.Mult));
    }

    /// <summary>
    /// Runs locally on the hitting client and through RPC on the others; failures are logged rather
    /// than thrown into the networking layer.
    /// </summary>
    [UnboundLib.Networking.UnboundRPC]
    public static void FateEmpowerFx(float x, float y, float r, float g, float b)
    {
        try
        {
            var at = new Vector2(x, y);
            var col = new Color(r, g, b, 1f);
            Fx.Flash(at, 2.2f, new Color(r, g, b, 0.8f), 0.18f);
            Fx.Ring(at, 0.3f, 1.8f, col, 0.25f);
            Fx.Star(at, 1.4f, Color.Lerp(col, Color.white, 0.4f), 0.3f);
            Sfx.Play("fate_impact", 0.7f, UnityEngine.Random.Range(1.05f, 1.2f));
        }
        catch (Exception ex) { FateLog.Warn("Empowered shot FX", ex); }
    }

    /// <summary>
    /// Reference type, so the Firing and VolleyUntil writes in OnBulletSetup change the stored
    /// entry without reinserting it.
    /// </summary>
    private sealed class Charge
    {
        public float Until;
        public float Mult = 1f;
        public float VolleyUntil;
        public Color Tint;
        public string Why;
        public bool Firing;
    }
}

/// <summary>
/// The visible half of an empowered shot: a bright tinted glow that follows
/// the projectile (its scale divided out so it keeps its size when the bullet
/// is scaled), plus the hit flash.
/// </summary>
public class FateEmpoweredBullet : MonoBehaviour
{
    internal Color Tint = Color.white;
    /// <summary>
    /// Set on the first enemy hit so that a bullet passing through several targets flashes only
    /// once.
    /// </summary>
    internal bool Flashed;
    private SpriteRenderer glow;

    internal void Init(Color tint)
    {
        Tint = tint;
        if (glow == null)
        {
            // Parented to the bullet, so the glow is destroyed with it and follows it without
            // extra work.
            glow = Fx.MakeSprite("OV_FateEmpoweredGlow", Visuals.GlowSprite,
                new Color(tint.r, tint.g, tint.b, 0.85f), 16, transform);
        }
        glow.transform.localPosition = Vector3.zero;
    }

    private void Update()
    {
        if (glow == null) return;
        var s = transform.lossyScale;
        // The bullet's scale is divided out: at lossyScale 2 the glow's local scale is 0.5, so its
        // world size stays the same. A near-zero scale skips the division to avoid infinity.
        float inv = Mathf.Abs(s.x) > 0.001f ? 1f / Mathf.Abs(s.x) : 1f;
        // Pulses between 0.75x and 1.25x.
        float k = (1f + 0.25f * Mathf.Sin(Time.time * 28f)) * inv;
        glow.transform.localScale = new Vector3(k, k, 1f);
    }
}

[HarmonyLib.HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
internal static class FateEmpoweredSetupPatch
{
    /// <summary>
    /// Runs after the game has applied its own projectile stats, so the multiplier scales the final
    /// damage.
    /// </summary>
    private static void Postfix(Gun __instance, GameObject obj)
    {
        if (obj == null || __instance == null) return;
        try
        {
            var owner = __instance.player;
            if (owner == null || owner.data == null || !Players.IsLocal(owner.data)) return;
            FateEmpoweredShot.OnBulletSetup(owner, obj);
        }
        catch (Exception ex) { FateLog.Warn("Empowered shot", ex); }
    }
}

/// <summary>
/// Hit flash for empowered shots. The charge itself was already consumed in
/// the setup patch, so this is cosmetic: one flash per bullet on an enemy,
/// played locally and sent to other clients so they see it as well.
/// </summary>
[HarmonyLib.HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
internal static class FateEmpoweredHitPatch
{
    private static void Postfix(ProjectileHit __instance, bool ___hasControl,
        Vector2 hitPoint, int viewID, bool wasBlocked)
    {
        // Only the client with control over the bullet acts, which keeps it from sending duplicate
        // RPCs. Blocked hits and hits with no target view are skipped.
        if (!___hasControl || wasBlocked || viewID == -1 || __instance == null) return;
        try
        {
            var marker = __instance.GetComponent<FateEmpoweredBullet>();
            if (marker == null || marker.Flashed) return;
            var view = Photon.Pun.PhotonView.Find(viewID);
            var target = view != null ? view.GetComponent<Player>() : null;
            var owner = __instance.ownPlayer;
            // Self hits, teammates and non-player objects get no flash.
            if (target == null || owner == null || target == owner || target.teamID == owner.teamID) return;
            marker.Flashed = true;
            var c = marker.Tint;
            FateEmpoweredShot.FateEmpowerFx(hitPoint.x, hitPoint.y, c.r, c.g, c.b);
            // The local call plays the flash first; the others get it only in a networked game.
            if (Players.Networked)
                UnboundLib.NetworkingManager.RPC_Others(typeof(FateEmpoweredShot), nameof(FateEmpoweredShot.FateEmpowerFx),
                    hitPoint.x, hitPoint.y, c.r, c.g, c.b);
        }
        catch (Exception ex) { FateLog.Warn("Empowered shot hit", ex); }
    }
}
