using Photon.Pun;
using UnityEngine;

namespace OtherverseCards.Util
{
    internal static class Players
    {
        /// <summary>In an online room; false offline.</summary>
        internal static bool Networked => !PhotonNetwork.OfflineMode && PhotonNetwork.InRoom;

        /// <summary>The player with this id; null for -1 or an unknown id.</summary>
        internal static Player ById(int id)
        {
            if (id < 0 || PlayerManager.instance == null || PlayerManager.instance.players == null) return null;
            foreach (var p in PlayerManager.instance.players)
                if (p != null && p.playerID == id) return p;
            return null;
        }

        /// <summary>Whether this client owns the character; false for null.</summary>
        internal static bool IsLocal(CharacterData d) => d != null && d.view != null && d.view.IsMine;

        /// <summary>Body radius in world units: the body circle times the player's scale (0.5 at scale 1).</summary>
        internal static float Radius(Player p)
        {
            var body = p != null ? p.GetComponent<CircleCollider2D>() : null;
            if (body == null) return 0.5f;
            var s = body.transform.lossyScale;
            return body.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
        }
    }
}
