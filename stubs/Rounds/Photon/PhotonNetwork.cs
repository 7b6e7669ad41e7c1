// Stand-in for Photon PUN (offline): PhotonNetwork, the one local client that is master and owns every view.
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static bool OfflineMode = true;

        public static bool IsMasterClient
        {
            get { return true; }
        }

        public static bool InRoom
        {
            get { return false; }
        }

        public static Photon.Realtime.Player LocalPlayer { get; } = new Photon.Realtime.Player(1, true);

        public static double Time
        {
            get { return UnityEngine.Time.time; }
        }

        public static PhotonView GetPhotonView(int viewID)
        {
            return PhotonView.Find(viewID);
        }

        // Offline, a networked prefab is one the game registered under its name.
        public static void RegisterPrefab(GameObject prefab)
        {
            if (prefab != null)
            {
                prefabs[prefab.name] = prefab;
            }
        }

        /// <summary>
        /// Prefabs come only from RegisterPrefab in this stub, not from a Resources folder as PUN's
        /// default pool loads them, and group and data are ignored.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            GameObject prefab;
            if (!prefabs.TryGetValue(prefabName, out prefab) || prefab == null)
            {
                Debug.LogError("PhotonNetwork.Instantiate: no prefab named " + prefabName);
                return null;
            }
            GameObject copy = Object.Instantiate(prefab, position, rotation);
            copy.SetActive(true);
            return copy;
        }
    }
}
