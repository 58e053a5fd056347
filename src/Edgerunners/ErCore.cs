/*
 * Shared plumbing for the section's card effects. ErNet sends knockback as an RPC that only the
 * client owning the target applies, reads PlayerVelocity's private velocity and simulated fields
 * by reflection, filters enemy players, and kicks map rigidbodies inside a cone. ErBoosts keeps
 * keyed, timed multipliers on movement speed and gun attack speed. It multiplies them together and
 * applies only the change from what it last applied, so stacking and expiry stay reversible.
 * ErDashRun holds the state of one forced dash.
 */
using System.Collections.Generic;
using System.Reflection;
using OtherverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace OtherverseCards.Sections.Edgerunners;

/// <summary>Network-level effects. The knockback rides one RPC and lands only on the client that
/// owns the target player, and never while that player is blocking.</summary>
public static class ErNet
{
    /// <summary>
    /// Runs the handler locally, then in networked games sends it to the other clients. Each copy
    /// returns early unless the target is local on that client.
    /// </summary>
    internal static void Knock(Player target, Vector2 velocity, float flying)
    {
        if (target == null)
            return;
        ErNet.RPCA_ErKnock(target.playerID, velocity.x, velocity.y, flying);
        if (Players.Networked)
            NetworkingManager.RPC_Others(typeof(ErNet), nameof(RPCA_ErKnock),
                target.playerID, velocity.x, velocity.y, flying);
    }

    [UnboundRPC]
    public static void RPCA_ErKnock(int playerID, float vx, float vy, float flying)
    {
        Player me = Players.ById(playerID);
        // Drops the knock for missing or dead players, and on every client where the target is not
        // local.
        if (me == null || me.data == null || me.data.dead || !Players.IsLocal(me.data))
            return;
        // A blocking target ignores the knock entirely, including its flying time.
        if (me.data.block != null && me.data.block.IsBlocking())
            return;
        try
        {
            PlayerVelocity pv = me.data.playerVel;
            if (VelocityField != null && pv != null)
            {
                Vector2 cur = (Vector2)VelocityField.GetValue(pv);
                Vector2 add = new Vector2(vx, vy);
                // A near-zero push returns before flyingFor is set, so a zero knock changes
                // nothing.
                if (add.sqrMagnitude < 0.0001f)
                    return;
                // A stopped or drifting body gets the hit direction directly, a body already
                // moving along it keeps a bounded share of that speed.
                float along = Mathf.Max(0f, Vector2.Dot(cur, add.normalized));
                // With cur (10,0) and add (0,20), along is 0 and the result is (0,20). With cur
                // (30,0) and add (20,0), along 30 is capped to 8 and the result is (28,0).
                VelocityField.SetValue(pv, add + add.normalized * Mathf.Min(along, 8f));
            }
            if (me.data.healthHandler != null)
                me.data.healthHandler.flyingFor = Mathf.Max(me.data.healthHandler.flyingFor, flying);
        }
        catch (System.Exception e)
        {
            ErLog.Warn("knock", "Knockback failed: " + e.Message);
        }
    }

    /// <summary>
    /// Both fields are looked up by name and may be null. Each user here checks for that: the knock
    /// skips velocity, Simulated treats a missing field as simulated, and Velocity returns zero.
    /// </summary>
    internal static readonly FieldInfo VelocityField =
        HarmonyLib.AccessTools.Field(typeof(PlayerVelocity), "velocity");
    internal static readonly FieldInfo SimulatedField =
        HarmonyLib.AccessTools.Field(typeof(PlayerVelocity), "simulated");

    internal static bool Simulated(CharacterData d) =>
        d != null && d.playerVel != null
        && (SimulatedField == null || (bool)SimulatedField.GetValue(d.playerVel));

    internal static Vector2 Velocity(CharacterData d) =>
        d != null && d.playerVel != null && VelocityField != null
            ? (Vector2)VelocityField.GetValue(d.playerVel)
            : Vector2.zero;

    /// <summary>A live, enemy, active player: the lunge and the shockwave only ever punish
    /// enemies.</summary>
    internal static bool Hittable(Player me, Player other) =>
        !(me == null || other == null || other == me || other.data == null || other.data.dead
        || other.teamID == me.teamID || !other.gameObject.activeInHierarchy);

    internal static bool Blocking(Player p) =>
        p != null && p.data != null && p.data.block != null && p.data.block.IsBlocking();

    internal static Map CurrentMap =>
        MapManager.instance != null && MapManager.instance.currentMap != null
            ? MapManager.instance.currentMap.Map : null;

    /// <summary>Kicks the map's loose bodies inside a cone: full strength up close, half at the
    /// edge, pushed mostly outward with some of the cone's heading.</summary>
    internal static void PushBoxes(Vector2 from, Vector2 dir, float range, float cosHalf, float speed)
    {
        Map map = CurrentMap;
        if (map == null || map.allRigs == null)
            return;
        foreach (Rigidbody2D rig in map.allRigs)
        {
            if (rig == null || !rig.gameObject.activeInHierarchy)
                continue;
            Vector2 offset = rig.position - from;
            float dist = offset.magnitude;
            // cosHalf is the cosine of half the cone angle. Bodies almost exactly at the origin
            // are skipped so offset/dist never divides by near zero.
            if (dist > range || dist < 0.01f || Vector2.Dot(offset / dist, dir) < cosHalf)
                continue;
            // Falls off linearly from 1 at the origin to 0.5 at range. With range 5.5, a box 2.75
            // away gets 0.75.
            float falloff = 1f - 0.5f * dist / range;
            // Mixes 60% outward and 40% heading, then normalizes, so speed times falloff is the
            // full kick.
            rig.velocity += (offset / dist * 0.6f + dir * 0.4f).normalized * speed * falloff;
        }
    }
}

public class ErBoosts : MonoBehaviour
{
    private CharacterData data;
    private float moveApplied = 1f, fireApplied = 1f;
    private Gun gunApplied;

    /// <summary>Keyed buffs: one timed share of movement and of gun recharge per card effect,
    /// expiring on its own without a coroutine.</summary>
    internal static void Set(Player p, string key, float move, float fire, float seconds)
    {
        if (p == null)
            return;
        // One component per player, added on first use and shared by every key.
        ErBoosts b = p.GetComponent<ErBoosts>() ?? p.gameObject.AddComponent<ErBoosts>();
        if (!b.sources.TryGetValue(key, out Src s))
            b.sources[key] = s = new Src();
        // Clamping keeps every share positive, so the ratios Apply divides by never become zero.
        s.Move = Mathf.Clamp(move, 0.05f, 20f);
        s.Fire = Mathf.Clamp(fire, 0.05f, 20f);
        s.Until = Time.time + Mathf.Max(0f, seconds);
        b.Apply();
    }

    internal static void Clear(Player p, string key)
    {
        ErBoosts b = p != null ? p.GetComponent<ErBoosts>() : null;
        if (b == null)
            return;
        if (b.sources.Remove(key))
            b.Apply();
    }

    internal static void ClearAll()
    {
        foreach (ErBoosts b in FindObjectsOfType<ErBoosts>())
        {
            b.sources.Clear();
            b.Apply();
        }
    }

    private sealed class Src { public float Move = 1f, Fire = 1f, Until; }
    private readonly Dictionary<string, Src> sources = new Dictionary<string, Src>();

    private void Awake()
    {
        data = GetComponent<CharacterData>();
    }

    private void Update()
    {
        if (sources.Count == 0)
            return;
        List<string> dead = null;
        foreach (KeyValuePair<string, Src> kv in sources)
        {
            if (Time.time >= kv.Value.Until)
                (dead ?? (dead = new List<string>())).Add(kv.Key);
        }
        if (dead == null)
            return;
        foreach (string k in dead)
            sources.Remove(k);
        Apply();
    }

    private void Apply()
    {
        float m = 1f, f = 1f;
        foreach (Src s in sources.Values)
        {
            m *= s.Move;
            f *= s.Fire;
        }
        if (data == null)
            data = GetComponent<CharacterData>();
        if (data == null || data.stats == null)
            return;
        if (!Mathf.Approximately(m, moveApplied))
        {
            // Relative to the share already applied, so only the change is multiplied in.
            data.stats.movementSpeed *= m / moveApplied;
            moveApplied = m;
        }
        Gun gun = data.weaponHandler != null ? data.weaponHandler.gun : null;
        // When the gun was swapped, the old gun gets its attackSpeed back before the new gun is
        // touched.
        if (gunApplied != null && gunApplied != gun)
        {
            gunApplied.attackSpeed *= fireApplied;
            gunApplied = null;
            fireApplied = 1f;
        }
        if (gun != null && !Mathf.Approximately(f, fireApplied))
        {
            // The total share divides attackSpeed. Going from 1 to 1.6 scales it by 1/1.6, and
            // clearing the buff later multiplies it back by 1.6.
            gun.attackSpeed *= fireApplied / f;
            fireApplied = f;
            gunApplied = f == 1f ? null : gun;
        }
    }

    private void RestoreAll()
    {
        sources.Clear();
        Apply();
    }

    /// <summary>
    /// Disabling or destroying the component drops every buff and undoes its multipliers on stats
    /// and gun.
    /// </summary>
    private void OnDisable() => RestoreAll();
    private void OnDestroy() => RestoreAll();
}

/// <summary>State of one forced dash: owner, direction, speed, remaining distance and time, and
/// the step and end callbacks.</summary>
internal sealed class ErDashRun
{
    public Player Owner;
    public CharacterData Data;
    public PlayerVelocity Pv;
    public Vector2 Dir, StartPos;
    public float Speed, Left, TimeLeft, ExitKeep, StartedAt;
    public int Ticks;
    public bool Seen;
    public string Tag;
    /// <summary>
    /// These callbacks start null and stay so unless a dash sets them.
    /// </summary>
    public System.Action<Vector2, Vector2> OnStep;
    public System.Action OnEnd;
}
