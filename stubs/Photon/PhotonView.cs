// Stand-in for Photon PUN (Photon.Pun): offline views with unique ids; this process owns every view.
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        private static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        private static int nextId = 1001;

        public int ViewID { get; private set; }

        public bool IsMine => true;

        private void Awake()
        {
            ViewID = nextId++;
            views[ViewID] = this;
        }

        private void OnDestroy()
        {
            if (views.TryGetValue(ViewID, out var v) && ReferenceEquals(v, this)) views.Remove(ViewID);
        }

        /// <summary>The live view with this id, or null.</summary>
        public static PhotonView Find(int viewID)
        {
            return views.TryGetValue(viewID, out var v) && v != null ? v : null;
        }
    }

    public static class PhotonNetwork
    {
        public static bool OfflineMode { get; set; } = true;

        public static bool InRoom => false;
    }
}
