/*
 * Tags spark bullets and remembers recent sparks so that their hits don't trigger counter-sparks.
 * A hit counts as a spark if a VengefulSparkMarker sits anywhere in the damaging object's
 * hierarchy, or if it matches a suppression token. RPC_FireSpark records each token with its
 * source, target, expected damage and an expiry 2 s ahead on the shared clock.
 * ShouldSuppressCounterSpark consumes the first live token whose players match and whose damage is
 * close enough. Tokens live in one static list shared by every player in the process and are
 * pruned on each register or check.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalbeVel.MonoBehaviors
{
    public class VengefulSparkMarker : MonoBehaviour
    {
        private const double SuppressionLifetime = 2.0;
        /// <summary>
        /// Damage must be within 40% of the expected value, but the tolerance is never tighter than
        /// 0.75. Example: expected 15 gives a tolerance of 6, so hits from 9 to 21 match; expected
        /// 1 gives 0.75, so hits from 0.25 to 1.75 match.
        /// </summary>
        private const float DamageTolerancePercent = 0.40f;
        private const float MinDamageTolerance = 0.75f;
        private struct SuppressionToken
        {
            public readonly int SourcePlayerID;
            public readonly int TargetPlayerID;
            public readonly float ExpectedDamage;
            public readonly double ExpiresAt;

            public SuppressionToken(int sourcePlayerID, int targetPlayerID, float expectedDamage, double expiresAt)
            {
                SourcePlayerID = sourcePlayerID;
                TargetPlayerID = targetPlayerID;
                ExpectedDamage = expectedDamage;
                ExpiresAt = expiresAt;
            }
        }

        /// <summary>
        /// Created lazily by GetMarkerPrefab, kept hidden and persistent across scene loads, and
        /// recreated if it has been destroyed.
        /// </summary>
        private static GameObject _markerPrefab;
        private static readonly List<SuppressionToken> SuppressionTokens = new List<SuppressionToken>();

        public static ObjectsToSpawn CreateObjectsToSpawn()
        {
            return new ObjectsToSpawn
            {
                AddToProjectile = GetMarkerPrefab()
            };
        }

        public static void AttachTo(GameObject obj)
        {
            // A null object, or one that already has a marker, is left alone, so repeated calls
            // add at most one component.
            if (obj == null || obj.GetComponent<VengefulSparkMarker>() != null)
                return;

            obj.AddComponent<VengefulSparkMarker>();
        }

        public static void RegisterSuppression(int sourcePlayerID, int targetPlayerID, float expectedDamage)
        {
            // Expired tokens are pruned before adding, and a negative expected damage is stored as
            // 0.
            CleanupSuppressionTokens();
            SuppressionTokens.Add(new SuppressionToken(
                sourcePlayerID,
                targetPlayerID,
                Mathf.Max(0f, expectedDamage),
                VengefulSparkEffect.GetSynchronizedTime() + SuppressionLifetime));
        }

        public static bool ShouldSuppressCounterSpark(GameObject damagingWeapon, Player damagedPlayer, Player damagingPlayer, Vector2 damage)
        {
            if (damagingWeapon != null && HasMarker(damagingWeapon))
                return true;

            if (damagedPlayer == null || damagingPlayer == null)
                return false;

            CleanupSuppressionTokens();

            int sourcePlayerID = damagingPlayer.playerID;
            int targetPlayerID = damagedPlayer.playerID;
            float receivedDamage = damage.magnitude;

            // Scanning from the end checks the newest tokens first and lets RemoveAt run without
            // skipping entries. Only one token is consumed per matching hit.
            for (int i = SuppressionTokens.Count - 1; i >= 0; i--)
            {
                var token = SuppressionTokens[i];
                if (token.SourcePlayerID != sourcePlayerID || token.TargetPlayerID != targetPlayerID)
                    continue;

                float tolerance = Mathf.Max(MinDamageTolerance, token.ExpectedDamage * DamageTolerancePercent);
                if (Mathf.Abs(receivedDamage - token.ExpectedDamage) > tolerance)
                    continue;

                SuppressionTokens.RemoveAt(i);
                return true;
            }

            return false;
        }

        public static GameObject GetMarkerPrefab()
        {
            if (_markerPrefab == null)
            {
                _markerPrefab = new GameObject("VengefulSpark_Marker");
                _markerPrefab.AddComponent<VengefulSparkMarker>();
                _markerPrefab.hideFlags = HideFlags.HideAndDontSave;
                GameObject.DontDestroyOnLoad(_markerPrefab);
            }

            return _markerPrefab;
        }

        /// <summary>
        /// Searches the object itself, its descendants, its ancestors, and finally everything under
        /// its root transform. The child searches use Unity's default of skipping inactive objects.
        /// </summary>
        public static bool HasMarker(GameObject obj)
        {
            if (obj == null)
                return false;

            if (obj.GetComponent<VengefulSparkMarker>() != null)
                return true;
            if (obj.GetComponentInChildren<VengefulSparkMarker>() != null)
                return true;
            if (obj.GetComponentInParent<VengefulSparkMarker>() != null)
                return true;

            // Also check the root transform's children
            var root = obj.transform.root;
            if (root != null && root.GetComponentInChildren<VengefulSparkMarker>() != null)
                return true;

            return false;
        }

        /// <summary>
        /// Removes tokens whose expiry is at or before the current shared time.
        /// </summary>
        private static void CleanupSuppressionTokens()
        {
            double now = VengefulSparkEffect.GetSynchronizedTime();
            for (int i = SuppressionTokens.Count - 1; i >= 0; i--)
            {
                if (SuppressionTokens[i].ExpiresAt <= now)
                {
                    SuppressionTokens.RemoveAt(i);
                }
            }
        }
    }
}
