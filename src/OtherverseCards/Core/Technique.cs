using OtherverseCards.Util;
using UnityEngine;

namespace OtherverseCards.Core
{
    /// <summary>
    /// Base of the effect components a card puts on a player. It declares only Awake, so
    /// subclasses keep their own Start/Update/LateUpdate/OnDisable/OnDestroy.
    /// </summary>
    public abstract class Technique : MonoBehaviour
    {
        protected Player player;
        protected CharacterData data;

        /// <summary>Subclasses call base.Awake() first.</summary>
        protected virtual void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            if (data == null && player != null) data = player.data;
        }

        /// <summary>True on the owner's client.</summary>
        protected bool IsLocal => Players.IsLocal(data);

        protected bool Alive => player != null && data != null && !data.dead;

        /// <summary>The owner's gun; null without a weapon handler.</summary>
        protected Gun Gun => data != null && data.weaponHandler != null ? data.weaponHandler.gun : null;

        /// <summary>
        /// The owner's aim as a unit vector. Without an aim it falls back to the horizontal
        /// move direction, then to the right.
        /// </summary>
        protected Vector2 AimOwner()
        {
            if (data != null && data.input != null)
            {
                Vector2 aim = data.input.aimDirection;
                if (aim.sqrMagnitude > 1e-4f) return aim.normalized;
                float x = data.input.direction.x;
                if (Mathf.Abs(x) > 0.01f) return new Vector2(Mathf.Sign(x), 0f);
            }
            return Vector2.right;
        }

        /// <summary>A living player that is neither the owner nor on the owner's team.</summary>
        protected bool IsEnemy(Player p)
        {
            if (p == null || p == player || p.data == null || p.data.dead) return false;
            return player == null || p.teamID != player.teamID;
        }

        /// <summary>The gun's damage multiplier; 1 without a gun.</summary>
        internal static float DamageScale(Gun g) => g != null ? g.damage : 1f;

        /// <summary>
        /// Free distance from `from` along dir to the first map ground, or max when there is none
        /// within max. normal is the ground's surface normal (zero without a hit).
        /// </summary>
        internal static float CastTerrain(Vector2 from, Vector2 dir, float max, out Vector2 normal)
        {
            return Cast(from, dir, max, out float dist, out _, out normal) ? dist : max;
        }

        /// <summary>Whether map ground lies within dist along dir; point and normal of the hit.</summary>
        internal static bool CastTerrainHit(Vector2 from, Vector2 dir, float dist, out Vector2 point, out Vector2 normal)
        {
            return Cast(from, dir, dist, out _, out point, out normal);
        }

        private static bool Cast(Vector2 from, Vector2 dir, float max, out float dist, out Vector2 point, out Vector2 normal)
        {
            dist = max;
            point = from;
            normal = Vector2.zero;
            if (!(max > 0f) || dir.sqrMagnitude < 1e-8f) return false;
            dir = dir.normalized;
            point = from + dir * max;
            var map = CurrentMap();
            bool found = false;
            foreach (var h in Physics2D.RaycastAll(from, dir, max))
            {
                if (!IsGround(h.collider, map) || (found && h.distance >= dist)) continue;
                found = true;
                dist = h.distance;
                point = h.point;
                normal = h.normal;
            }
            return found;
        }

        private static Transform CurrentMap()
        {
            var mm = MapManager.instance;
            if (mm == null || mm.currentMap == null || mm.currentMap.Map == null) return null;
            return mm.currentMap.Map.transform;
        }

        /// <summary>Ground: an enabled solid static collider (no rigidbody) under the current map.</summary>
        private static bool IsGround(Collider2D c, Transform map)
        {
            if (map == null || c == null || !c.enabled || c.isTrigger || c.attachedRigidbody != null) return false;
            for (var t = c.transform; t != null; t = t.parent)
                if (t == map) return true;
            return false;
        }
    }
}
