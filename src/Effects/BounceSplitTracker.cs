/*
 * Per-player component holding the Bounce Split stack count, plus an RPC that finds a networked
 * bullet by view ID, sets its trajectory and configures it as a split copy.
 */
using UnityEngine;
using Photon.Pun;

namespace DalbeVel.Cards
{
    public class BounceSplitTracker : MonoBehaviour
    {
        public int stackCount = 1;

        [PunRPC]
        public void RPCA_ConfigureBounceSplitVolleyBullet(int bulletViewID, int ownerPlayerID, Vector3 position, Vector3 direction)
        {
            PhotonView bulletView = PhotonView.Find(bulletViewID);
            if (bulletView == null) return;

            BounceSplitEffect.ApplySplitTrajectory(bulletView.gameObject, position, direction);
            BounceSplitEffect.ConfigureSplitCopy(bulletView.gameObject, ownerPlayerID);
        }
    }
}
