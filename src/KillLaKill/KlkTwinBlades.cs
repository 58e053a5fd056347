using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using OtherverseCards.Core;
using OtherverseCards.Util;

namespace OtherverseCards.Sections.KillLaKill
{
    /// <summary>
    /// Twin Scissor Blades: every Scissor Blade slash also throws a returning blade along the aim
    /// from the slash origin. KlkRpcTwinCut plays a blade cut's effects on every client.
    /// </summary>
    public class KlkTwinBlades : MonoBehaviour
    {
        /// <summary>
        /// Ids are counted per client and sent with the throw, so every peer's boomerang carries
        /// the same id as the owner's.
        /// </summary>
        private static int nextId;
        private Player player;
        private CharacterData data;

        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
        }

        internal void Throw(Vector2 origin, Vector2 aim, bool decap)
        {
            // Only the owning, living client starts a throw. The RPC then spawns the blade on
            // every client, including this one.
            if (data == null || !Players.IsLocal(data) || data.dead) return;
            int id = ++nextId;
            KlkRpcTwinThrow(player.playerID, id, origin.x, origin.y, aim.x, aim.y, decap);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(KlkTwinBlades), nameof(KlkRpcTwinThrow),
                    new object[] { player.playerID, id, origin.x, origin.y, aim.x, aim.y, decap });
            KlkLog.Once("twin", "Twin Scissor Blades: first throw.");
        }

        [UnboundRPC]
        public static void KlkRpcTwinThrow(int ownerID, int id, float ox, float oy, float ax, float ay, bool decap)
        {
            var owner = Players.ById(ownerID);
            // A dead owner spawns no blade on that client.
            if (owner == null || owner.data == null || owner.data.dead) return;
            var aim = new Vector2(ax, ay);
            // A near-zero aim falls back to facing right, so normalizing it cannot produce a zero
            // direction.
            if (aim.sqrMagnitude < 1e-4f) aim = Vector2.right;
            var go = new GameObject("OV_KlkTwinBlade");
            go.transform.position = new Vector3(ox, oy, 0f);
            go.AddComponent<KlkBoomerang>().Init(owner, id, aim.normalized, decap);
        }

        /// <summary>Every peer runs this for a Twin cut — flash, sound, threads and shake; a blocked cut only sparks.</summary>
        [UnboundRPC]
        public static void KlkRpcTwinCut(float x, float y, float dx, float dy, bool blocked)
        {
            var p = new Vector2(x, y);
            var aim = new Vector2(dx, dy);
            // A blocked cut only throws sparks back against the aim. It has no sound, flash,
            // threads or shake.
            if (blocked) { Fx.Sparks(p, -aim, 90f, 6, 5f, 10f, KlkColors.White, 0.25f, 0.12f); return; }
            Sfx.Play("klk_snip", 0.7f, Random.Range(1.1f, 1.25f));
            Fx.Flash(p, 1.8f, KlkColors.A(KlkColors.Hot, 0.9f), 0.14f);
            KlkFx.Threads(p, 6, 10f, 0.8f, 0.3f);
            Fx.Shake(aim * 0.5f);
        }
    }
}
