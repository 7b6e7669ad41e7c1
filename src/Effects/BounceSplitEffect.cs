/*
 * Spawns extra networked bullets whenever a bullet from a player carrying a BounceSplitTracker
 * bounces. The Gun.BulletInit postfix runs only on the owner's client, and it hooks OnBulletBounce
 * onto the reflectAction of each eligible bullet. OnBulletBounce works out the direction after the
 * bounce and fans copies out around it. It creates each copy with PhotonNetwork.Instantiate and
 * then sends an RPC to all clients with the copy's view ID, owner ID, position and direction. A
 * static per-owner count limits how many copies live at once. A slot is reserved before each
 * spawn, given back through ReleaseSplitCopy, and ClearActiveSplitCopies wipes all slots.
 */
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace DalbeVel.Cards
{
    /// <summary>
    /// Bounce Split: при каждом отскоке пули владельца появляются копии (по одной на стак, макс. 3)
    /// под углом ±30° (разброс ±12°). Копии не отскакивают, могут ранить владельца и живут 2 с;
    /// одновременно у владельца не больше 6 копий.
    /// </summary>
    public static class BounceSplitEffect
    {
        /// <summary>
        /// Live copies counted per owner playerID; an owner with no entry has zero, and
        /// ReleaseSplitCopy removes entries that reach zero, so every stored count is positive.
        /// </summary>
        private static readonly Dictionary<int, int> activeSplitCopies = new Dictionary<int, int>();

        /// <summary>
        /// Linear scan of PlayerManager's list; returns null when the manager, its list or a
        /// matching player is missing, so every caller must handle null.
        /// </summary>
        public static Player FindPlayer(int playerID)
        {
            if (PlayerManager.instance == null || PlayerManager.instance.players == null) return null;

            foreach (Player player in PlayerManager.instance.players)
            {
                if (player != null && player.playerID == playerID) return player;
            }

            return null;
        }

        /// <summary>
        /// Resets the counts of every owner at once and destroys every copy object in the scene, so
        /// counts and live copies start again from zero together.
        /// </summary>
        public static void ClearActiveSplitCopies()
        {
            activeSplitCopies.Clear();

            BounceSplitNoBounceCopy[] copies = Object.FindObjectsOfType<BounceSplitNoBounceCopy>();
            for (int i = copies.Length - 1; i >= 0; i--)
            {
                if (copies[i] != null) Object.Destroy(copies[i].gameObject);
            }
        }

        /// <summary>
        /// An owner with no entry is ignored, so an extra release can never push a count below
        /// zero.
        /// </summary>
        public static void ReleaseSplitCopy(int ownerPlayerID)
        {
            if (!activeSplitCopies.TryGetValue(ownerPlayerID, out int count)) return;

            count--;
            if (count <= 0) activeSplitCopies.Remove(ownerPlayerID);
            else activeSplitCopies[ownerPlayerID] = count;
        }

        /// <summary>
        /// TryGetValue leaves count at 0 for an unknown owner. When count already equals
        /// BounceSplitCard.MAX_ACTIVE_SPLIT_COPIES, nothing changes and the call returns false;
        /// otherwise the count goes up by one.
        /// </summary>
        private static bool TryReserveSplitCopy(int ownerPlayerID)
        {
            activeSplitCopies.TryGetValue(ownerPlayerID, out int count);
            if (count >= BounceSplitCard.MAX_ACTIVE_SPLIT_COPIES) return false;

            activeSplitCopies[ownerPlayerID] = count + 1;
            return true;
        }

        public static void ApplySplitTrajectory(GameObject bullet, Vector3 position, Vector3 direction)
        {
            if (bullet == null) return;

            // Flattening to the XY plane happens before the length check. A direction that is near
            // zero after flattening leaves the bullet entirely untouched, including its position.
            direction.z = 0f;
            if (direction.sqrMagnitude < 0.0001f) return;
            direction.Normalize();

            bullet.transform.position = position;
            bullet.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);

            MoveTransform move = bullet.GetComponent<MoveTransform>();
            // Keeps the current speed but turns it along the new direction: velocity (3,4,0) with
            // direction (1,0,0) becomes (5,0,0). A bullet with near-zero velocity keeps that
            // velocity.
            if (move != null && move.velocity.sqrMagnitude > 0.0001f)
            {
                move.velocity = direction * move.velocity.magnitude;
            }
        }

        /// <summary>
        /// На каждом клиенте: пуля получает статы оружия владельца (если ещё не получила),
        /// затем становится копией без отскоков с уроном по владельцу и сроком жизни.
        /// </summary>
        public static void ConfigureSplitCopy(GameObject bullet, int ownerPlayerID)
        {
            if (bullet == null) return;

            Player owner = FindPlayer(ownerPlayerID);
            Gun gun = owner?.data?.weaponHandler?.gun;

            ProjectileHit projectileHit = bullet.GetComponent<ProjectileHit>();
            // BulletInit runs only while ProjectileHit has no ownPlayer, so a bullet that is
            // already initialised is not set up twice. This call also triggers
            // BounceSplitBulletInitPatch, which returns early because the client is not the owner
            // or because the copy component is already present.
            if (gun != null && projectileHit != null && projectileHit.ownPlayer == null)
            {
                gun.BulletInit(bullet, 1, 1f, Random.Range(0f, 1f), false);
            }

            // On the owner's client the component already exists from OnBulletBounce, carrying its
            // reservation mark, so it is reused rather than replaced.
            BounceSplitNoBounceCopy copy = bullet.GetComponent<BounceSplitNoBounceCopy>();
            if (copy == null) copy = bullet.AddComponent<BounceSplitNoBounceCopy>();

            copy.Configure(ownerPlayerID);
            copy.RemoveBounceComponents();

            // Each client starts its own destroy timer, with the lifetime taken from
            // BounceSplitCard.
            Object.Destroy(bullet, BounceSplitCard.SPLIT_BULLET_LIFETIME);
        }

        /// <summary>
        /// Отскок пули владельца (вызывается только на его клиенте): создаём копии и рассылаем их настройку.
        /// </summary>
        internal static void OnBulletBounce(GameObject bullet, int ownerPlayerID, HitInfo hit)
        {
            if (bullet == null || hit == null) return;

            Player owner = FindPlayer(ownerPlayerID);
            // The owner's view is required because the configuration RPC is sent through it; a
            // dead owner spawns nothing.
            if (owner == null || owner.data == null || owner.data.view == null || owner.data.dead) return;

            BounceSplitTracker tracker = owner.GetComponent<BounceSplitTracker>();
            if (tracker == null || tracker.stackCount <= 0) return;

            // Copies use the prefab from the gun's first projectile entry. Photon instantiates it
            // by prefab.name, so that name must be resolvable by Photon.
            GameObject prefab = GetBulletPrefab(owner.data.weaponHandler?.gun);
            if (prefab == null) return;

            Vector2 normal = hit.normal.sqrMagnitude > 0.0001f ? hit.normal.normalized : Vector2.up;
            Vector2 baseDirection = GetBounceDirection(bullet, normal);
            // Spawning 0.1 units along the normal keeps the copies off the surface that was just
            // hit.
            Vector3 position = (Vector3)(hit.point + normal * 0.1f);

            // Stack count is clamped to at least 1 and at most MAX_SPLIT_STACKS, then capped per
            // bounce; with both limits at 3, a stackCount of 5 gives 3 copies.
            int splitCount = Mathf.Min(
                Mathf.Clamp(tracker.stackCount, 1, BounceSplitCard.MAX_SPLIT_STACKS),
                BounceSplitCard.MAX_SPLIT_BULLETS_PER_BOUNCE);
            float firstSide = Random.value < 0.5f ? 1f : -1f;

            for (int i = 0; i < splitCount; i++)
            {
                // Reaching the cap ends the whole bounce, and the slots reserved by earlier copies
                // stay taken.
                if (!TryReserveSplitCopy(ownerPlayerID)) return;

                // Copies alternate sides and widen each pair. With firstSide +1 and SPLIT_ANGLE
                // 30, the angles are +30, -30, +60, each with its own jitter added.
                float side = i % 2 == 0 ? firstSide : -firstSide;
                int ring = i / 2 + 1;
                float angle = side * BounceSplitCard.SPLIT_ANGLE * ring
                    + Random.Range(-BounceSplitCard.SPLIT_PATTERN_JITTER, BounceSplitCard.SPLIT_PATTERN_JITTER);
                // Rotating about Z keeps the direction in the 2D plane.
                Vector3 direction = Quaternion.AngleAxis(angle, Vector3.forward) * (Vector3)baseDirection;

                GameObject splitBullet = PhotonNetwork.Instantiate(prefab.name, position, Quaternion.LookRotation(direction, Vector3.up));
                PhotonView splitView = splitBullet != null ? splitBullet.GetComponent<PhotonView>() : null;
                // A failed spawn gives back the slot it just reserved and stops further copies.
                if (splitView == null)
                {
                    ReleaseSplitCopy(ownerPlayerID);
                    if (splitBullet != null) Object.Destroy(splitBullet);
                    return;
                }

                // Added before the RPC, so ConfigureSplitCopy on this client reuses this marked
                // component, and the BulletInit postfix skips the bullet.
                splitBullet.AddComponent<BounceSplitNoBounceCopy>().MarkCountReservation(ownerPlayerID);

                // RpcTarget.All includes this client, so the owner's copy is configured through
                // the same path as everyone else's.
                owner.data.view.RPC("RPCA_ConfigureBounceSplitVolleyBullet", RpcTarget.All,
                    splitView.ViewID, ownerPlayerID, position, direction);
            }
        }

        private static Vector2 GetBounceDirection(GameObject bullet, Vector2 normal)
        {
            MoveTransform move = bullet.GetComponent<MoveTransform>();
            // Falls back to transform.forward when there is no MoveTransform; zero velocity
            // returns the surface normal.
            Vector2 velocity = move != null ? (Vector2)move.velocity : (Vector2)bullet.transform.forward;
            if (velocity.sqrMagnitude < 0.0001f) return normal;

            // Направление после отскока: если скорость ещё смотрит в стену — отражаем её.
            if (Vector2.Dot(velocity, normal) < 0f) velocity = Vector2.Reflect(velocity, normal);
            // For example, velocity (1,-1) against normal (0,1) has a dot product of -1, so it is
            // reflected to (1,1) and normalised to about (0.707,0.707).
            return velocity.normalized;
        }

        /// <summary>
        /// Only the first projectile entry is used; the result is null when there is none.
        /// </summary>
        private static GameObject GetBulletPrefab(Gun gun)
        {
            if (gun == null || gun.projectiles == null || gun.projectiles.Length == 0 || gun.projectiles[0] == null)
                return null;

            return gun.projectiles[0].objectToSpawn;
        }
    }

    /// <summary>
    /// Пули владельца Bounce Split (не копии) слушают свои отскоки.
    /// </summary>
    [HarmonyPatch(typeof(Gun), "BulletInit")]
    public class BounceSplitBulletInitPatch
    {
        public static void Postfix(Gun __instance, GameObject bullet)
        {
            if (__instance == null || bullet == null || __instance.player == null) return;

            Player owner = __instance.player;
            // Only the owning client subscribes, so copies are spawned once, not once per client.
            if (owner.data == null || owner.data.view == null || !owner.data.view.IsMine) return;
            // Bullets from any gun other than the weapon handler's current gun are ignored.
            if (__instance != owner.data.weaponHandler?.gun) return;
            // Only the tracker's presence is checked here; its stack count is read later, at
            // bounce time.
            if (owner.GetComponent<BounceSplitTracker>() == null) return;
            // Split copies never split again.
            if (bullet.GetComponent<BounceSplitNoBounceCopy>() != null) return;

            RayHitReflect reflect = bullet.GetComponent<RayHitReflect>();
            if (reflect == null) return;

            int ownerPlayerID = owner.playerID;
            // Captures the playerID rather than the Player, so the owner is looked up again on
            // each bounce; the handler stays attached for the bullet's lifetime.
            reflect.reflectAction += hit => BounceSplitEffect.OnBulletBounce(bullet, ownerPlayerID, hit);
        }
    }
}
