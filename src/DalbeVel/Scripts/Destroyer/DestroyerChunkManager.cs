/*
 * Breaks solid, static map sprites into polygon chunks when projectiles hit them, and keeps that
 * breakage the same on every peer. On the first hit of a map, PrepareCurrentMap filters the map's
 * colliders and sorts them by a hierarchy path, so peers with identical map hierarchies derive the
 * same integer object IDs. It also splits a map-wide chunk budget among those objects, but it
 * splits nothing yet. TryBreak runs on the peer that controls the shot and sends one event with
 * object ID, hit point, radius, event ID and seed. RPCA_BreakChunks drops repeated events, clips
 * the target's exact collider shape into a grid of chunks on first use, marks a few protected
 * two-chunk towers and passes the hit to BreakAround. All state lives in static fields, which
 * ResetAllLocal empties whenever PrepareCurrentMap sees a new level ID or map instance.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace DalbeVel
{
    /// <summary>
    /// All members are static, so one set of chunk tables and counters exists per process and is
    /// shared by every object and every incoming event handled here.
    /// </summary>
    public static class DestroyerChunkManager
    {
        private const float DamageThreshold = 0f; // Any positive damage hit can pierce enough HP to trigger chunk removal.
        private const float TargetChunkSize = 0.7f; // Larger shards reduce total crack line error relative to each map section's diagonal span.
        private const float MaxChunkWorldSize = 1.25f; // Oversized broken cells are an artifact, not an intended break mode.
        private const float MinObjectSize = 0.45f; // Avoid over-fragmenting small map decorations.
        private const int MaxCellsPerAxis = 96; // Upper bound for one object before its own chunk budget is applied.
        private const int BaseMaxChunksPerObject = 80; // Fixed maps keep the original budget even when corridor colliders are elongated.
        private const int MaxDynamicChunksPerObject = 1400; // Generated MapsExtended colliders can be much larger and must break almost everywhere.
        /// <summary>
        /// With the 0.4 fraction, the per-object cap works out to 480 chunks at a 1200 budget and
        /// 960 at a 2400 budget; budgets in between scale linearly.
        /// </summary>
        private const float MaxObjectBudgetFraction = 0.4f; // No single map object may consume too much of a fixed 1200- or 2400-chunk pool.
        /// <summary>
        /// Budget used when the bounds area is at most StandardBoundsArea, when the area is
        /// degenerate, and after every reset.
        /// </summary>
        private const int StandardTotalChunks = 1200;
        /// <summary>
        /// Ceiling for the total budget, reached once a map's bounds area is at least twice
        /// StandardBoundsArea.
        /// </summary>
        private const int MaxDynamicTotalChunks = 2400;
        private const float ProtectedSeedChunkFraction = 0.05f; // 5% seed chunks remain undestroyed, the chunks above them become rare protected towers.
        private const int ProtectedClusterTargetSize = 2; // Keep decorative chains to two vertically adjacent chunks.
        /// <summary>
        /// Clipped pieces smaller than this area are discarded; the same value also guards the
        /// map-area and seed-spacing calculations against zero.
        /// </summary>
        private const float MinChunkPolygonArea = 0.01f;
        /// <summary>
        /// Shared tolerance: points closer than this are merged, and near-straight vertices are
        /// dropped. Vertical neighbours must differ in height by more than this, and grid-reduction
        /// choices within this are treated as ties.
        /// </summary>
        private const float PolygonPointEpsilon = 0.001f;
        private const float MaskTexturePixelsPerUnit = 48f; // Exact polygon materialization should not degrade the large factory maps with a fixed low-resolution mask.
        /// <summary>
        /// Each mask axis is clamped to 8..48 pixels, so at 48 pixels per unit the mask size
        /// matches the chunk only for sides between about 0.17 and 1.0 units; GetChunkSpriteScale
        /// stretches it otherwise.
        /// </summary>
        private const int MinMaskTexturePixels = 8;
        private const int MaxMaskTexturePixels = 48;
        /// <summary>
        /// A const flag, so setting it to false makes the bodies of the logging helpers
        /// unreachable; the helpers disable warning CS0162 for that case.
        /// </summary>
        private const bool DiagnosticsEnabled = true;
        /// <summary>
        /// Upper limit on the break count carried by one hit; GetBreaksPerHit and TryBreak both
        /// clamp to 1..5.
        /// </summary>
        internal const int MaxBreaksPerHit = 5;
        /// <summary>
        /// Multiplies the MapsExtended MapSize vector into world units in GetMapBoundsSize.
        /// </summary>
        private const float UnitRatio = 0.037037037f;
        private const float DefaultHalfWidth = 35.56f;
        private const float DefaultHalfHeight = 20f;
        /// <summary>
        /// Equals 71.12 times 40, the fallback bounds GetMapBoundsSize returns, so a map of that
        /// size gets a scale of exactly 1 and the standard budget.
        /// </summary>
        private const float StandardBoundsArea = 2844.8f;



        /// <summary>
        /// Unity instance ID of the prepared map's GameObject; paired with preparedMapID so that
        /// reloading the same level ID with a fresh map object still triggers a rebuild.
        /// </summary>
        private static int preparedMapInstanceID;

        /// <summary>
        /// Chunks created so far on the prepared map across all objects; materialization stops
        /// adding cells once this reaches totalChunkBudget.
        /// </summary>
        private static int totalChunks;
        /// <summary>
        /// Bounds measured by CalculateTotalChunkBudget, read back only by the preparation log
        /// line.
        /// </summary>
        private static float preparedBoundsWidth;
        private static float preparedBoundsHeight;

        /// <summary>
        /// Counter for this peer's outgoing break events; on receipt it is combined with owner and
        /// map ID to recognise repeated deliveries.
        /// </summary>
        private static int nextEventID;
        /// <summary>
        /// Set before probing starts, so a failed or partial reflection lookup is not retried for
        /// the rest of the session.
        /// </summary>
        private static bool mapsExtendedProbed;
        /// <summary>
        /// Cached reflection handles into the MapsExtended assembly; each stays null when that
        /// assembly or member is absent, and GetMapBoundsSize checks them before use.
        /// </summary>
        private static System.Reflection.MethodInfo getCustomMap;
        private static System.Reflection.PropertyInfo settingsProp;
        private static System.Reflection.PropertyInfo mapSizeProp;
        private static System.Reflection.MethodInfo getMinX;
        private static System.Reflection.MethodInfo getMaxX;
        private static System.Reflection.MethodInfo getMinY;
        private static System.Reflection.MethodInfo getMaxY;

        /// <summary>
        /// Scratch list used only while PrepareCurrentMap runs; it is sorted, budgeted, copied into
        /// candidatesById and then cleared.
        /// </summary>
        private static readonly List<Candidate> candidates = new List<Candidate>(128);
        /// <summary>
        /// Objects already split into chunks, keyed by candidate ID; an ID appears here only after
        /// materialization succeeded.
        /// </summary>
        private static readonly Dictionary<int, DestroyerChunkObject> objectsById = new Dictionary<int, DestroyerChunkObject>();
        /// <summary>
        /// The candidate ID is the position in the path-sorted list, so it is the value sent in
        /// events and must agree across peers.
        /// </summary>
        private static readonly Dictionary<int, Candidate> candidatesById = new Dictionary<int, Candidate>();
        /// <summary>
        /// Reverse lookup from an original map collider to its candidate ID, used for hits that
        /// land before that object is chunked.
        /// </summary>
        private static readonly Dictionary<Collider2D, int> objectIdsByCollider = new Dictionary<Collider2D, int>();
        /// <summary>
        /// Keys built by MakeSeed from owner, map ID and event ID; cleared on every reset, so
        /// deduplication covers one prepared map.
        /// </summary>
        private static readonly HashSet<int> processedEvents = new HashSet<int>();

        private static int preparedMapID = -1; // Persists across runtime disable/enable so existing map polygons are never rebuilt twice.
        /// <summary>
        /// Recomputed from the map bounds on each preparation and always between 1200 and 2400.
        /// </summary>
        private static int totalChunkBudget = StandardTotalChunks;

        /// <summary>
        /// Only strictly positive damage qualifies; zero, negative or NaN damage returns false.
        /// </summary>
        public static bool CanBreak(float totalDamage)
        {
            return totalDamage > DamageThreshold;
        }

        /// <summary>
        /// Counts cards whose cardName is exactly "Destroyer", so duplicates add up; a missing
        /// player, data or card list counts as zero.
        /// </summary>
        internal static int CountDestroyerCards(Player player)
        {
            if (player == null || player.data == null || player.data.currentCards == null)
            {
                return 0;
            }

            int count = 0;
            for (int i = 0; i < player.data.currentCards.Count; i++)
            {
                CardInfo card = player.data.currentCards[i];
                if (card != null && card.cardName == "Destroyer")
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Zero cards still yield one break, and more than five are capped: for example 0 gives 1,
        /// 3 gives 3 and 7 gives 5.
        /// </summary>
        internal static int GetBreaksPerHit(Player player)
        {
            return Mathf.Clamp(CountDestroyerCards(player), 1, MaxBreaksPerHit);
        }

        /// <summary>
        /// Entry point for a projectile hit: screens out player hits and unusable projectiles, then
        /// forwards the owner's ID and the damage product to TryBreak.
        /// </summary>
        internal static void TryBreakFromProjectile(
            HitInfo hitInfo,
            ProjectileHit projectileHit,
            int breakCount)
        {
            // A hit on a transform carrying a Player component is never treated as map geometry.
            Player hitPlayer = hitInfo.transform?.GetComponent<Player>() is Player
                ? hitInfo.transform.GetComponent<Player>()
                : null;
            if (hitPlayer != null)
            {
                return;
            }
            Collider2D hitCollider = hitInfo.collider;
            GameObject hitObject = hitCollider != null ? hitCollider.gameObject : null;
            if (hitCollider == null || hitObject == null)
            {
                return;
            }

            if (projectileHit == null)
            {
                return;
            }
            // Breaking needs the shooting player, whose playerID seeds the break and identifies
            // the event on every peer.
            Player owner = projectileHit.ownPlayer;
            if (owner == null || owner.data == null)
            {
                return;
            }

            // Base damage times the projectile's multiplier; CanBreak only needs this product to
            // be above zero, and GetBreakRadius later maps it to a radius.
            float totalDamage = projectileHit.damage * projectileHit.dealDamageMultiplierr;
            if (!CanBreak(totalDamage))
            {
                return;
            }

            TryBreak(hitCollider, hitInfo.point, totalDamage, owner.playerID, projectileHit, breakCount);
        }

        /// <summary>
        /// Writes through the plugin logger when diagnostics are on; a null logger drops the
        /// message without error.
        /// </summary>
        internal static void LogDiagnostic(string message)
        {
#pragma warning disable CS0162
            if (DiagnosticsEnabled)
            {
                DalbeVel.ModLogger?.LogInfo(message);
            }
#pragma warning restore CS0162
        }

        /// <summary>
        /// Warning-level twin of LogDiagnostic, used for budget shortfalls, failed materialization,
        /// oversized cells and empty masks.
        /// </summary>
        internal static void LogDiagnosticWarning(string message)
        {
#pragma warning disable CS0162
            if (DiagnosticsEnabled)
            {
                DalbeVel.ModLogger?.LogWarning(message);
            }
#pragma warning restore CS0162
        }

        /// <summary>
        /// Returns true at once when the current level ID and map instance match the prepared pair.
        /// Otherwise it resets everything and rebuilds the candidate table and budgets, without
        /// creating any chunks.
        /// </summary>
        public static bool PrepareCurrentMap()
        {
            Map map = GetCurrentMap();
            if (map == null)
            {
                return false;
            }

            // Both IDs are recorded, so either a level change or a new map object counts as a
            // different map.
            int mapID = MapManager.instance.currentLevelID;
            int mapInstanceID = map.gameObject.GetInstanceID();
            if (preparedMapID == mapID && preparedMapInstanceID == mapInstanceID)
            {
                return true;
            }

            // Starting a new map always starts from clean collider/renderer state.
            ResetAllLocal();
            preparedMapID = mapID;
            preparedMapInstanceID = mapInstanceID;
            totalChunks = 0;
            // Must run before AssignCandidateBudgets, which derives its per-object cap from
            // totalChunkBudget.
            totalChunkBudget = CalculateTotalChunkBudget();

            candidates.Clear();
            candidatesById.Clear();
            objectIdsByCollider.Clear();

            // Includes colliders on every child; IsValidMapCollider then drops triggers and
            // dynamic, scripted, invisible or tiny colliders.
            Collider2D[] colliders = map.GetComponentsInChildren<Collider2D>();
            for (int i = 0; i < colliders.Length; i++)
            {
                Collider2D collider = colliders[i];
                SpriteRenderer renderer;
                if (!IsValidMapCollider(collider, out renderer))
                {
                    continue;
                }

                // The path joins zero-padded sibling indices and the collider's index among the
                // colliders on its GameObject, e.g. "0001/0003#00", so two colliders on one object
                // get different paths.
                candidates.Add(new Candidate
                {
                    Collider = collider,
                    Renderer = renderer,
                    Path = GetStablePath(map.transform, collider.transform) + "#" + GetColliderComponentIndex(collider).ToString("D2")
                });
            }

            // Ordinal sorting on the path makes each object ID depend only on the hierarchy, not
            // on the order Unity returns components, so peers with identical maps agree on IDs.
            candidates.Sort((a, b) => string.CompareOrdinal(a.Path, b.Path));
            // Budgets are assigned after sorting because the scaling pass depends on list order,
            // so every peer computes the same budget for the same ID.
            AssignCandidateBudgets(candidates);
            // Candidate is a struct, so the dictionary holds copies that carry the budgets just
            // assigned.
            for (int i = 0; i < candidates.Count; i++)
            {
                candidatesById[i] = candidates[i];
                objectIdsByCollider[candidates[i].Collider] = i;
            }

            // These totals feed only the log line: assigned is what chunks may use, and estimated
            // is the uncapped grid count.
            int assignedBudget = 0;
            int estimatedBudget = 0;
            for (int i = 0; i < candidates.Count; i++)
            {
                assignedBudget += candidates[i].ChunkBudget;
                estimatedBudget += candidates[i].EstimatedChunks;
            }

            LogDiagnostic(
                string.Format(
                    "[Destroyer] Prepared map id={0} instance={1}: candidates={2}, chunkBudget={3}, assignedBudget={4}, estimatedBudget={5}, mapBounds={6:F2}x{7:F2}",
                    preparedMapID,
                    preparedMapInstanceID,
                    candidatesById.Count,
                    totalChunkBudget,
                    assignedBudget,
                    estimatedBudget,
                    preparedBoundsWidth,
                    preparedBoundsHeight));
            // The scratch list is emptied because candidatesById now holds the copies.
            candidates.Clear();
            // False when the map has no breakable collider; callers then drop the hit.
            return candidatesById.Count > 0;
        }

        /// <summary>
        /// Runs on the deciding peer and turns one hit into one broadcast event; the event is
        /// applied through RPCA_BreakChunks, which this peer calls directly when offline.
        /// </summary>
        public static void TryBreak(Collider2D hitCollider, Vector2 hitPoint, float totalDamage, int ownerPlayerID, ProjectileHit projectileHit, int breakCount)
        {
            if (hitCollider == null || totalDamage <= 0f)
            {
                return;
            }
            // Authority goes to offline play, to the owner of the projectile's PhotonView, or
            // otherwise to the owner of the shooting player's view. The peer that controls the
            // shot sends the break, not every peer that sees the collision.
            bool breakAuthority = PhotonNetwork.OfflineMode ||
                                  (projectileHit != null && projectileHit.view != null && projectileHit.view.IsMine);
            if (!breakAuthority && projectileHit != null &&
                projectileHit.ownPlayer != null && projectileHit.ownPlayer.data?.view != null)
            {
                breakAuthority = projectileHit.ownPlayer.data.view.IsMine;
            }

            if (!breakAuthority)
            {
                return;
            }

            // Prepares lazily on the first hit of a map; receivers run the same preparation again
            // inside the event handler.
            if (!PrepareCurrentMap())
            {
                return;
            }

            int objectID;
            // Hits on a collider that is neither a chunk, a chunked object nor a prepared
            // candidate are ignored.
            if (!TryGetObjectID(hitCollider, out objectID))
            {
                return;
            }

            // The event ID comes from this peer's counter and the seed hashes it with owner and
            // object. Repeated hits on one object therefore get different seeds, and every
            // receiver uses the same seed.
            int eventID = NextEventID();
            int seed = MakeSeed(ownerPlayerID, objectID, eventID);
            // Example: 55 damage gives 55/1050 ≈ 0.052 and a radius of about 0.62 + 0.63 × 0.052 ≈
            // 0.653; 1050 damage or more gives the 1.25 maximum.
            float radius = GetBreakRadius(totalDamage);
            int clampedBreakCount = Mathf.Clamp(breakCount, 1, MaxBreaksPerHit);
            // Offline there is no network, so the handler runs directly with the same arguments
            // the event would carry.
            if (PhotonNetwork.OfflineMode)
            {
                RPCA_BreakChunks(ownerPlayerID, preparedMapID, objectID, hitPoint.x, hitPoint.y, radius, eventID, seed, clampedBreakCount);
                return;
            }

            // The argument order must match the RPCA_BreakChunks parameter list exactly.
            NetworkingManager.RPC(typeof(DestroyerChunkManager), nameof(RPCA_BreakChunks), new object[]
            {
                ownerPlayerID,
                preparedMapID,
                objectID,
                hitPoint.x,
                hitPoint.y,
                radius,
                eventID,
                seed,
                clampedBreakCount
            });
        }

        /// <summary>
        /// Applies a break on each receiving peer: checks the level, prepares the map if needed,
        /// drops repeated events, materializes the target object on first use and breaks chunks
        /// around the hit point.
        /// </summary>
        [UnboundRPC]
        public static void RPCA_BreakChunks(int ownerPlayerID, int mapID, int objectID, float hitX, float hitY, float radius, int eventID, int seed, int breakCount)
        {
            // An event for a different level, such as one arriving after a map change, is ignored.
            if (MapManager.instance == null || MapManager.instance.currentLevelID != mapID)
            {
                return;
            }

            if (!PrepareCurrentMap())
            {
                return;
            }

            // Event IDs are unique only within the sending peer's counter, so the key also mixes
            // in owner and map; a second delivery of the same triple returns here.
            int eventKey = MakeSeed(ownerPlayerID, mapID, eventID);
            if (!processedEvents.Add(eventKey))
            {
                return;
            }

            DestroyerChunkObject target;
            // Materialization happens here on the first break of each object, so chunks exist only
            // for objects that were actually hit.
            if (!EnsureMaterialized(objectID, out target))
            {
                return;
            }

            Vector2 hitPoint = new Vector2(hitX, hitY);
            // The radius is floored at 0.15 whatever the sender passed; seed and breakCount go
            // unchanged to BreakAround.
            target.BreakAround(hitPoint, Mathf.Max(0.15f, radius), seed, breakCount);
        }

        /// <summary>
        /// Restores every chunked object, removes all debris and protected-flash objects in the
        /// scene, and returns every table and counter to its unprepared state; nextEventID and the
        /// reflection cache are left as they are.
        /// </summary>
        public static void ResetAllLocal()
        {
            // RestoreAndDestroyChunks must run before the dictionaries are cleared, since
            // objectsById is the only record of chunked objects.
            foreach (DestroyerChunkObject materialized in objectsById.Values)
            {
                if (materialized != null)
                {
                    materialized.RestoreAndDestroyChunks();
                }
            }

            // Found by type across the whole scene rather than tracked, then destroyed while
            // walking the array backwards.
            DestroyerDebris[] debris = UnityEngine.Object.FindObjectsOfType<DestroyerDebris>();
            for (int i = debris.Length - 1; i >= 0; i--)
            {
                if (debris[i] != null)
                {
                    UnityEngine.Object.Destroy(debris[i].gameObject);
                }
            }

            DestroyerProtectedFlash[] flashes = UnityEngine.Object.FindObjectsOfType<DestroyerProtectedFlash>();
            for (int i = flashes.Length - 1; i >= 0; i--)
            {
                if (flashes[i] != null)
                {
                    UnityEngine.Object.Destroy(flashes[i].gameObject);
                }
            }

            objectsById.Clear();
            candidatesById.Clear();
            objectIdsByCollider.Clear();
            processedEvents.Clear();
            candidates.Clear();
            // With the prepared ID at -1 and instance 0, the next PrepareCurrentMap compares the
            // current map against no prepared map.
            preparedMapID = -1;
            preparedMapInstanceID = 0;
            totalChunks = 0;
            totalChunkBudget = StandardTotalChunks;
            preparedBoundsWidth = 0f;
            preparedBoundsHeight = 0f;
        }

        /// <summary>
        /// Null when MapManager or its current map is missing, which makes preparation and
        /// materialization fail.
        /// </summary>
        private static Map GetCurrentMap()
        {
            if (MapManager.instance == null || MapManager.instance.currentMap == null)
            {
                return null;
            }

            return MapManager.instance.currentMap.Map;
        }

        /// <summary>
        /// Accepts only enabled, solid, active colliders that are not already chunks or under a
        /// chunked object and not on players or spawned attacks. They must also not be moving or
        /// scripted, must be drawn by an enabled sprite with at least half opacity, be at least
        /// 0.45 units on both axes, and not carry a disabled SFPolygon.
        /// </summary>
        private static bool IsValidMapCollider(Collider2D collider, out SpriteRenderer renderer)
        {
            renderer = null;
            if (collider == null || !collider.enabled || collider.isTrigger)
            {
                return false;
            }

            // Chunk colliders and colliders under a chunked object are excluded, so a rebuild
            // never chunks the chunks themselves.
            if (!collider.gameObject.activeInHierarchy ||
                collider.GetComponent<DestroyerChunk>() != null ||
                collider.GetComponentInParent<DestroyerChunkObject>() != null)
            {
                return false;
            }

            if (collider.GetComponentInParent<Player>() != null ||
                collider.GetComponentInParent<SpawnedAttack>() != null ||
                HasDynamicOrScriptedMapObject(collider))
            {
                return false;
            }

            // The SpriteRenderer must sit on the collider's own GameObject; it is the sprite
            // handed to the chunked object later.
            renderer = collider.GetComponent<SpriteRenderer>();
            if (renderer == null || renderer.sprite == null || !renderer.enabled || renderer.color.a < 0.5f)
            {
                return false;
            }

            Bounds bounds = collider.bounds; // World bounds capture the map's intentional scale, including tiny/large anchors.
            // Example: a 3 × 0.4 ledge is rejected because its height is below 0.45.
            if (bounds.size.x < MinObjectSize || bounds.size.y < MinObjectSize)
            {
                return false;
            }

            // An SFPolygon that exists but is inactive rules the collider out; having no SFPolygon
            // does not.
            SFPolygon polygon = collider.GetComponent<SFPolygon>();
            if (polygon != null && !polygon.isActiveAndEnabled)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any of these components on the collider, an ancestor or a descendant marks the object as
        /// physical, networked, animated, moving or damaging, and it stays unbreakable.
        /// </summary>
        private static bool HasDynamicOrScriptedMapObject(Collider2D collider)
        {
            return HasComponentAround<Rigidbody2D>(collider) ||
                   HasComponentAround<Joint2D>(collider) ||
                   HasComponentAround<NetworkPhysicsObject>(collider) ||
                   HasComponentAround<PhotonMapObject>(collider) ||
                   HasComponentAround<MapObjet_Rope>(collider) ||
                   HasComponentNamedAround(collider, "Animator") ||
                   HasComponentNamedAround(collider, "Animation") ||
                   HasComponentAround<CodeAnimation>(collider) ||
                   HasComponentAround<CurveAnimation>(collider) ||
                   HasComponentAround<MoveTransform>(collider) ||
                   HasComponentAround<DamageBox>(collider) ||
                   HasComponentAround<Damagable>(collider) ||
                   HasComponentAround<DestructibleBoxDestruction>(collider);
        }

        /// <summary>
        /// GetComponentInParent and GetComponentInChildren both also check the collider's own
        /// GameObject.
        /// </summary>
        private static bool HasComponentAround<T>(Collider2D collider) where T : Component
        {
            return collider.GetComponentInParent<T>() != null || collider.GetComponentInChildren<T>() != null;
        }

        /// <summary>
        /// Compares exact runtime type names on the collider, its ancestors and its descendants,
        /// inactive ones included; a subclass with a different name does not match.
        /// </summary>
        private static bool HasComponentNamedAround(Collider2D collider, string typeName)
        {
            Component[] parentComponents = collider.GetComponentsInParent<Component>(true);
            for (int i = 0; i < parentComponents.Length; i++)
            {
                if (parentComponents[i] != null && parentComponents[i].GetType().Name == typeName)
                {
                    return true;
                }
            }

            Component[] childComponents = collider.GetComponentsInChildren<Component>(true);
            for (int i = 0; i < childComponents.Length; i++)
            {
                if (childComponents[i] != null && childComponents[i].GetType().Name == typeName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the existing chunked object if it is still alive, otherwise builds one from the
        /// candidate table; an unknown ID or a missing map fails.
        /// </summary>
        private static bool EnsureMaterialized(int objectID, out DestroyerChunkObject target)
        {
            // Unity's null check also catches an object that was destroyed while still in the
            // dictionary.
            if (objectsById.TryGetValue(objectID, out target) && target != null)
            {
                return true;
            }

            target = null;
            Candidate candidate;
            if (!candidatesById.TryGetValue(objectID, out candidate))
            {
                return false;
            }

            Map map = GetCurrentMap();
            if (map == null)
            {
                return false;
            }

            return CreateChunksForCandidate(map, candidate, objectID, out target);
        }

        /// <summary>
        /// Splits one candidate into a grid of clipped polygon chunks within both its own budget
        /// and what is left of the map budget, then marks protected clusters and activates the
        /// chunked visual.
        /// </summary>
        private static bool CreateChunksForCandidate(
            Map map,
            Candidate candidate,
            int objectID,
            out DestroyerChunkObject owner)
        {
            owner = null;
            Collider2D collider = candidate.Collider;
            SpriteRenderer sourceRenderer = candidate.Renderer;
            if (collider == null || sourceRenderer == null)
            {
                return false;
            }

            Bounds bounds = collider.bounds;
            // Same formula as EstimateDesiredChunks: bounds of 5 × 2 give 8 columns and 3 rows.
            // Bounds are the world-aligned box, so rotated or irregular shapes leave some cells
            // empty.
            int columns = Mathf.Clamp(Mathf.CeilToInt(bounds.size.x / TargetChunkSize), 1, MaxCellsPerAxis);
            int rows = Mathf.Clamp(Mathf.CeilToInt(bounds.size.y / TargetChunkSize), 1, MaxCellsPerAxis);
            // Example: a candidate budget of 24 with 15 chunks left on the map yields 15; once the
            // map budget is used up this is 0 and the object is skipped.
            int objectChunkBudget = Mathf.Min(candidate.ChunkBudget, Mathf.Max(0, totalChunkBudget - totalChunks));
            if (objectChunkBudget <= 0)
            {
                LogDiagnosticWarning(
                    string.Format(
                        "[Destroyer] Materialize skipped no budget: object={0}, candidateBudget={1}, totalChunks={2}/{3}, collider={4}, bounds={5:F2}x{6:F2}",
                        objectID,
                        candidate.ChunkBudget,
                        totalChunks,
                        totalChunkBudget,
                        collider.GetType().Name,
                        bounds.size.x,
                        bounds.size.y));
                return false;
            }

            // Example: 8 × 3 cells over 5 × 2 units with a budget of 20 become 6 × 3, because
            // removing a column grows the largest cell side less than removing a row.
            ReduceGridToBudget(ref columns, ref rows, objectChunkBudget, bounds.size.x, bounds.size.y);

            // Cells divide the bounds evenly, so 6 × 3 cells over 5 × 2 units are each about 0.83
            // × 0.67.
            float columnWidth = bounds.size.x / columns;
            float rowHeight = bounds.size.y / rows;
            if (columnWidth <= 0f || rowHeight <= 0f)
            {
                return false;
            }

            // The owner component sits on the original collider's GameObject, where TryGetObjectID
            // finds it on later hits to that collider.
            owner = collider.gameObject.AddComponent<DestroyerChunkObject>();
            owner.Initialize(objectID, collider, sourceRenderer, collider.GetComponent<SFPolygon>(), collider.GetComponent<SpriteMask>());

            int chunkIndex = 0;
            // Rows run upward from bounds.min.y and columns rightward from bounds.min.x; both
            // loops also stop if the map budget fills mid-object, leaving the remaining cells
            // unchunked.
            for (int row = 0; row < rows && totalChunks < totalChunkBudget; row++)
            {
                for (int column = 0; column < columns && totalChunks < totalChunkBudget; column++)
                {
                    // Each cell is centred half a cell in from the bounds minimum; for example,
                    // column 0 of 0.83-wide cells sits about 0.42 right of the left edge.
                    Vector2 center = new Vector2(
                        bounds.min.x + columnWidth * (column + 0.5f),
                        bounds.min.y + rowHeight * (row + 0.5f));

                    // Null means the source shape covers too little of this cell; the cell is
                    // skipped without advancing chunkIndex, so indices stay contiguous over the
                    // chunks actually created.
                    DestroyerChunk chunk = CreateChunk(map, owner, sourceRenderer, center, columnWidth, rowHeight, chunkIndex);
                    if (chunk == null)
                    {
                        continue;
                    }

                    owner.Chunks.Add(chunk);
                    chunkIndex++;
                    totalChunks++;
                }
            }

            // Happens when every cell clips to nothing, for instance when the collider is not a
            // polygon, box or circle collider. The owner is removed and the object is not
            // recorded, so a later hit tries again.
            if (owner.Chunks.Count == 0)
            {
                LogDiagnosticWarning(
                    string.Format(
                        "[Destroyer] Materialize failed: object={0}, collider={1}, grid={2}x{3}, objectBudget={4}, bounds={5:F2}x{6:F2}, cell={7:F2}x{8:F2}",
                        objectID,
                        collider.GetType().Name,
                        columns,
                        rows,
                        objectChunkBudget,
                        bounds.size.x,
                        bounds.size.y,
                        columnWidth,
                        rowHeight));
                UnityEngine.Object.Destroy(owner);
                owner = null;
                return false;
            }

            // Protection is decided only after all chunks exist, since clusters need vertical
            // neighbours, and before the visual is activated.
            int protectedClusterCount = AssignProtectedChunkClusters(owner);
            int protectedChunkCount = CountProtectedChunks(owner);

            LogDiagnostic(
                string.Format(
                    "[Destroyer] Materialized object={0}: collider={1}, renderer={2}, grid={3}x{4}, chunks={5}, protected={6}, protectedClusters={7}, objectBudget={8}, totalChunks={9}/{10}, bounds={11:F2}x{12:F2}, cell={13:F2}x{14:F2}",
                    objectID,
                    collider.GetType().Name,
                    sourceRenderer.name,
                    columns,
                    rows,
                    owner.Chunks.Count,
                    protectedChunkCount,
                    protectedClusterCount,
                    objectChunkBudget,
                    totalChunks,
                    totalChunkBudget,
                    bounds.size.x,
                    bounds.size.y,
                    columnWidth,
                    rowHeight));

            // Warns when the larger cell side exceeds 1.375 units, which happens when budget
            // reduction pushed cells far beyond the 0.7 target.
            if (Mathf.Max(columnWidth, rowHeight) > 1.375f)
            {
                LogDiagnosticWarning(
                    string.Format(
                        "[Destroyer] Large chunk cells remain: object={0}, cell={1:F2}x{2:F2}, maxTarget={3:F2}, objectBudget={4}, remainingBudget={5}",
                        objectID,
                        columnWidth,
                        rowHeight,
                        MaxChunkWorldSize,
                        objectChunkBudget,
                        totalChunkBudget - totalChunks));
            }

            // Recorded only after the visual is activated, so objectsById holds only fully built
            // objects.
            owner.ActivateChunkedVisual(map);
            objectsById[objectID] = owner;
            return true;
        }

        /// <summary>
        /// Marks about 5% of the chunks as seeds, and the chunk directly above each one as well,
        /// forming two-chunk protected towers; returns how many complete pairs were made.
        /// </summary>
        private static int AssignProtectedChunkClusters(DestroyerChunkObject owner)
        {
            if (owner == null || owner.Chunks.Count < ProtectedClusterTargetSize)
            {
                return 0; // One exact-polygon chunk cannot form a protected cluster.
            }

            // The hash uses only the map ID, object ID and a fixed salt, so the same object
            // materialized with the same chunks gets the same protected set.
            int seed = MakeSeed(preparedMapID, owner.ObjectID, 9109);
            float requestedSeeds = owner.Chunks.Count * ProtectedSeedChunkFraction;
            // The fractional part becomes a chance of one extra seed: 30 chunks request 1.5 seeds,
            // giving one seed always and a second when Hash01 falls below 0.5.
            int seedTarget = Mathf.FloorToInt(requestedSeeds);
            if (Hash01(seed, owner.Chunks.Count) < requestedSeeds - seedTarget)
            {
                seedTarget++;
            }

            if (seedTarget <= 0)
            {
                LogDiagnostic(
                    string.Format(
                        "[Destroyer] Protected clusters object={0}: clusters=0, protected=0/{1}, seedTarget=0, mode=seed+above",
                        owner.ObjectID,
                        owner.Chunks.Count));
                return 0;
            }

            // Each cluster contributes two chunks, so each seed targets two protected chunks,
            // capped by the chunk count.
            int targetProtectedChunks = Mathf.Min(
                owner.Chunks.Count,
                seedTarget * ProtectedClusterTargetSize);
            List<DestroyerChunk> clusterSeeds = SelectProtectedSeeds(owner.Chunks, seedTarget, seed);

            int protectedClusters = 0;
            int protectedChunks = 0;
            for (int index = 0; index < clusterSeeds.Count && protectedChunks < targetProtectedChunks; index++)
            {
                DestroyerChunk clusterSeed = clusterSeeds[index];
                // Skips a seed that an earlier cluster already took as its upper chunk.
                if (clusterSeed == null || clusterSeed.IsProtected)
                {
                    continue;
                }

                // Direction 1 searches upward, and the search ignores protected chunks, so towers
                // never share a chunk.
                DestroyerChunk above = FindVerticalNeighbor(owner.Chunks, clusterSeed, 1);
                if (above == null)
                {
                    continue; // Keep the two-chunk cluster mandatory.
                }

                int newlyProtected = 0;
                if (ProtectChunk(clusterSeed))
                {
                    newlyProtected++;
                }
                if (ProtectChunk(above))
                {
                    newlyProtected++;
                }

                // Only pairs in which both chunks were newly protected count toward the totals.
                if (newlyProtected == ProtectedClusterTargetSize)
                {
                    protectedChunks += newlyProtected;
                    protectedClusters++;
                }
            }

            LogDiagnostic(
                string.Format(
                    "[Destroyer] Protected clusters object={0}: clusters={1}, protected={2}/{3}, seedTarget={4}, requestedSeeds={5}, mode=seed+above",
                    owner.ObjectID,
                    protectedClusters,
                    protectedChunks,
                    owner.Chunks.Count,
                    seedTarget,
                    clusterSeeds.Count));
            return protectedClusters;
        }

        /// <summary>
        /// Picks up to seedTarget chunks that have an unprotected chunk above, in hash-shuffled
        /// order and preferring well-spaced ones; the spacing relaxes step by step, so the target
        /// is met whenever enough eligible chunks exist.
        /// </summary>
        private static List<DestroyerChunk> SelectProtectedSeeds(
            List<DestroyerChunk> chunks,
            int seedTarget,
            int seed)
        {
            // Only chunks with an upper neighbour can start a tower.
            List<DestroyerChunk> candidates = new List<DestroyerChunk>(chunks.Count);
            for (int chunkIndex = 0; chunkIndex < chunks.Count; chunkIndex++)
            {
                if (chunks[chunkIndex] != null &&
                    FindVerticalNeighbor(chunks, chunks[chunkIndex], 1) != null)
                {
                    candidates.Add(chunks[chunkIndex]);
                }
            }

            // Deterministic pseudo-random order keeps seeds spread over maps whose chunk indices are grouped by row/column.
            candidates.Sort((a, b) =>
            {
                float hashA = Hash01(seed, a.ChunkIndex);
                float hashB = Hash01(seed, b.ChunkIndex);
                int comparison = hashA.CompareTo(hashB);
                return comparison != 0 ? comparison : a.ChunkIndex.CompareTo(b.ChunkIndex);
            });

            List<DestroyerChunk> selected = new List<DestroyerChunk>(seedTarget);
            Bounds candidateBounds = CalculateChunkBounds(candidates);
            float candidateArea = Mathf.Max(MinChunkPolygonArea, candidateBounds.size.x * candidateBounds.size.y);
            // Ideal spacing is 0.65 times the side of the square each seed would get: a 10 × 4
            // span with 2 seeds gives √20 × 0.65 ≈ 2.91, relaxed to about 2.18, then 1.45, and
            // finally 0, where any unselected candidate is accepted.
            float ideal = Mathf.Sqrt(candidateArea / Mathf.Max(1, seedTarget)) * 0.65f;
            float[] relaxedDistances = new float[] { ideal, ideal * 0.75f, ideal * 0.5f, 0f };

            // Each pass rescans the shuffled list from the start, so earlier candidates in hash
            // order win at every spacing level.
            for (int distanceIndex = 0; distanceIndex < relaxedDistances.Length && selected.Count < seedTarget; distanceIndex++)
            {
                float minDistanceSqr = relaxedDistances[distanceIndex] * relaxedDistances[distanceIndex];
                for (int candidateIndex = 0; candidateIndex < candidates.Count && selected.Count < seedTarget; candidateIndex++)
                {
                    DestroyerChunk candidate = candidates[candidateIndex];
                    if (candidate == null || ContainsChunk(selected, candidate) || !IsFarEnoughFromSeeds(candidate, selected, minDistanceSqr))
                    {
                        continue;
                    }

                    selected.Add(candidate);
                }
            }

            return selected;
        }

        /// <summary>
        /// Union of the chunks' boxes built from Center and Size, each side at least 0.01; an empty
        /// or all-null list gives a zero-size box at the origin.
        /// </summary>
        private static Bounds CalculateChunkBounds(List<DestroyerChunk> chunks)
        {
            Bounds result = new Bounds(Vector3.zero, Vector3.zero);
            bool hasAny = false;
            for (int index = 0; index < chunks.Count; index++)
            {
                DestroyerChunk chunk = chunks[index];
                if (chunk == null)
                {
                    continue;
                }

                Vector2 center = chunk.Center;
                Vector2 size = chunk.Size;
                Bounds chunkBounds = new Bounds(
                    new Vector3(center.x, center.y, 0f),
                    new Vector3(Mathf.Max(0.01f, size.x), Mathf.Max(0.01f, size.y), 0f));
                // Starting from the first chunk, not from the initial zero box, keeps the origin
                // out of the union.
                if (!hasAny)
                {
                    result = chunkBounds;
                    hasAny = true;
                }
                else
                {
                    result.Encapsulate(chunkBounds);
                }
            }

            return result;
        }

        /// <summary>
        /// Linear reference search; the selected list never holds more than seedTarget entries.
        /// </summary>
        private static bool ContainsChunk(List<DestroyerChunk> chunks, DestroyerChunk chunk)
        {
            for (int i = 0; i < chunks.Count; i++)
            {
                if (chunks[i] == chunk)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A zero spacing accepts every candidate. Otherwise the candidate must be at least the
        /// spacing away from every seed chosen so far, compared as squared distances.
        /// </summary>
        private static bool IsFarEnoughFromSeeds(
            DestroyerChunk candidate,
            List<DestroyerChunk> selected,
            float minDistanceSqr)
        {
            if (minDistanceSqr <= 0f)
            {
                return true;
            }

            for (int i = 0; i < selected.Count; i++)
            {
                DestroyerChunk selectedSeed = selected[i];
                if (selectedSeed != null && (candidate.Center - selectedSeed.Center).sqrMagnitude < minDistanceSqr)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when this call switched the chunk from unprotected to protected.
        /// </summary>
        private static bool ProtectChunk(DestroyerChunk chunk)
        {
            if (chunk != null && !chunk.IsProtected)
            {
                chunk.SetProtected(true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Finds the closest unprotected chunk above (positive direction) or below (negative) the
        /// seed. A candidate must differ in height by more than 0.001 and sit at most 0.75 times
        /// the larger Size.x away horizontally.
        /// </summary>
        private static DestroyerChunk FindVerticalNeighbor(
            List<DestroyerChunk> chunks,
            DestroyerChunk seed,
            int direction)
        {
            if (chunks == null || seed == null)
            {
                return null;
            }

            DestroyerChunk best = null;
            float bestScore = float.PositiveInfinity;
            for (int i = 0; i < chunks.Count; i++)
            {
                DestroyerChunk candidate = chunks[i];
                if (candidate == null || candidate == seed || candidate.IsProtected)
                {
                    continue;
                }

                float dy = candidate.Center.y - seed.Center.y;
                bool isCorrectDirection = direction < 0
                    ? dy < -PolygonPointEpsilon
                    : dy > PolygonPointEpsilon;
                if (!isCorrectDirection)
                {
                    continue;
                }

                float horizontalDistance = Mathf.Abs(candidate.Center.x - seed.Center.x);
                float maximumHorizontalOffset = Mathf.Max(seed.Size.x, candidate.Size.x) * 0.75f;
                if (horizontalDistance > maximumHorizontalOffset)
                {
                    continue;
                }

                // Horizontal offset costs four times as much as height. With the seed at (0, 0), a
                // chunk at (0, 0.7) scores 0.7, one at (0, 1.4) scores 1.4 and one at (0.3, 0.7)
                // scores 1.9, so the directly stacked neighbour wins.
                float score = Mathf.Abs(dy) + horizontalDistance * 4f;
                if (score < bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }

            return best;
        }

        /// <summary>
        /// Counts protected chunks for the log, skipping null entries; a null owner counts zero.
        /// </summary>
        private static int CountProtectedChunks(DestroyerChunkObject owner)
        {
            int count = 0;
            if (owner == null)
            {
                return count;
            }

            for (int i = 0; i < owner.Chunks.Count; i++)
            {
                DestroyerChunk chunk = owner.Chunks[i];
                if (chunk != null && chunk.IsProtected)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Records how much of a candidate's scaled budget was lost to flooring, so leftover chunks
        /// go to the largest losses first.
        /// </summary>
        private struct BudgetRemainder
        {
            public int Index;
            public float Fraction;
        }

        /// <summary>
        /// A value type: code that changes a budget must write the modified copy back into its
        /// list.
        /// </summary>
        private struct Candidate
        {
            public Collider2D Collider;
            public SpriteRenderer Renderer;
            public string Path;
            /// <summary>
            /// Uncapped grid size from EstimateDesiredChunks; ChunkBudget is that value after
            /// capping and any scaling.
            /// </summary>
            public int EstimatedChunks;
            public int ChunkBudget;
        }

        /// <summary>
        /// Caps each candidate's wish at the per-object limit. If the sum still exceeds the map
        /// budget, it scales all budgets proportionally, floors them and hands out the leftover by
        /// largest remainder.
        /// </summary>
        private static void AssignCandidateBudgets(List<Candidate> sortedCandidates)
        {
            if (sortedCandidates == null || sortedCandidates.Count == 0)
            {
                return;
            }

            // Example: a 1200 budget gives a cap of 480, and a 2400 budget gives 960.
            int maxChunksPerObject = Mathf.Clamp(
                Mathf.FloorToInt(totalChunkBudget * MaxObjectBudgetFraction),
                BaseMaxChunksPerObject,
                MaxDynamicChunksPerObject);
            int desiredSum = 0;
            for (int i = 0; i < sortedCandidates.Count; i++)
            {
                Candidate candidate = sortedCandidates[i];
                int desired = EstimateDesiredChunks(candidate.Collider);
                candidate.EstimatedChunks = desired;
                candidate.ChunkBudget = Mathf.Clamp(desired, 1, maxChunksPerObject);
                // The write-back is required because candidate is a struct copy.
                sortedCandidates[i] = candidate;
                desiredSum += candidate.ChunkBudget;
            }

            // When everything fits, each object keeps its capped grid size.
            if (desiredSum <= totalChunkBudget)
            {
                LogDiagnostic(
                    string.Format(
                        "[Destroyer] Candidate budgets fit: assigned={0}/{1}, candidates={2}, perObjectCap={3}",
                        desiredSum,
                        totalChunkBudget,
                        sortedCandidates.Count,
                        maxChunksPerObject));
                return;
            }

            int assignedSum = 0;
            // Worked case with a 1200 budget and capped wishes of 480, 480 and 300: the sum 1260
            // gives a scale of about 0.952. The floored budgets 457, 457 and 285 sum to 1199, and
            // the single leftover goes to the 300 candidate, whose fraction 0.71 is largest,
            // ending at 286.
            float scale = (float)totalChunkBudget / desiredSum;
            List<BudgetRemainder> remainders = new List<BudgetRemainder>(sortedCandidates.Count);

            for (int i = 0; i < sortedCandidates.Count; i++)
            {
                Candidate candidate = sortedCandidates[i];
                float scaled = candidate.ChunkBudget * scale;
                int floor = Mathf.FloorToInt(scaled);
                // A candidate whose scaled share floors to zero still gets one chunk while the
                // running total is below the map budget.
                if (floor <= 0 && candidate.ChunkBudget > 0 && assignedSum < totalChunkBudget)
                {
                    floor = 1;
                }

                candidate.ChunkBudget = Mathf.Min(floor, candidate.ChunkBudget);
                sortedCandidates[i] = candidate;
                assignedSum += candidate.ChunkBudget;
                remainders.Add(new BudgetRemainder { Index = i, Fraction = scaled - Mathf.Floor(scaled) });
            }

            // Highest fractions first; each candidate receives at most one extra chunk, and never
            // more than its capped wish.
            remainders.Sort((a, b) => b.Fraction.CompareTo(a.Fraction));
            int remaining = Mathf.Max(0, totalChunkBudget - assignedSum);
            for (int i = 0; i < remainders.Count && remaining > 0; i++)
            {
                int index = remainders[i].Index;
                Candidate candidate = sortedCandidates[index];
                int desired = Mathf.Clamp(candidate.EstimatedChunks, 1, maxChunksPerObject);
                if (candidate.ChunkBudget >= desired)
                {
                    continue;
                }

                candidate.ChunkBudget++;
                sortedCandidates[index] = candidate;
                remaining--;
            }

            // The logged assigned figure is the map budget minus whatever the remainder pass could
            // not place.
            LogDiagnosticWarning(
                string.Format(
                    "[Destroyer] Candidate budgets scaled: desired={0}, assigned={1}/{2}, candidates={3}, scale={4:F3}, perObjectCap={5}",
                    desiredSum,
                    totalChunkBudget - remaining,
                    totalChunkBudget,
                    sortedCandidates.Count,
                    scale,
                    maxChunksPerObject));
        }

        /// <summary>
        /// Returns columns × rows of 0.7-unit cells over the world bounds, each axis clamped to
        /// 1..96, so one object asks for at most 9216 cells before capping; a null collider asks
        /// for none.
        /// </summary>
        private static int EstimateDesiredChunks(Collider2D collider)
        {
            if (collider == null)
            {
                return 0;
            }

            Bounds bounds = collider.bounds; // Match the exact same cell count that materialization will use.
            int columns = Mathf.Clamp(Mathf.CeilToInt(bounds.size.x / TargetChunkSize), 1, MaxCellsPerAxis);
            int rows = Mathf.Clamp(Mathf.CeilToInt(bounds.size.y / TargetChunkSize), 1, MaxCellsPerAxis);
            return Mathf.Max(1, columns * rows);
        }

        /// <summary>
        /// Scales the standard 1200 budget by the map area relative to StandardBoundsArea, never
        /// below 1200 or above 2400. Bounds of 100 × 50 give 5000 / 2844.8 ≈ 1.758 and a budget of
        /// 2109.
        /// </summary>
        private static int CalculateTotalChunkBudget()
        {
            GetMapBoundsSize(out float width, out float height);
            preparedBoundsWidth = width;
            preparedBoundsHeight = height;

            float area = Mathf.Max(0f, width) * Mathf.Max(0f, height);
            // A zero or near-zero area falls back to the standard budget.
            if (area <= MinChunkPolygonArea)
            {
                return StandardTotalChunks;
            }

            // Generated rectangular maps scale up to 2400 total chunks; fixed maps remain at the original 1200.
            float scale = Mathf.Max(1f, area / StandardBoundsArea);
            int scaledChunks = Mathf.RoundToInt(StandardTotalChunks * scale);
            return Mathf.Clamp(scaledChunks, StandardTotalChunks, MaxDynamicTotalChunks);
        }

        /// <summary>
        /// Tries the MapsExtended out-of-bounds limits first, then the current custom map's MapSize
        /// scaled by UnitRatio, then the fixed 71.12 × 40 fallback; an exception in any reflective
        /// call drops to the next source.
        /// </summary>
        private static void GetMapBoundsSize(out float width, out float height)
        {
            ProbeMapsExtended();

            if (getMinX != null && getMaxX != null && getMinY != null && getMaxY != null)
            {
                try
                {
                    // The static getters are invoked without an instance and unboxed as floats; a
                    // different return type throws and is caught below.
                    float minX = (float)getMinX.Invoke(null, null);
                    float maxX = (float)getMaxX.Invoke(null, null);
                    float minY = (float)getMinY.Invoke(null, null);
                    float maxY = (float)getMaxY.Invoke(null, null);
                    // Abs keeps the size positive even if minimum and maximum come back swapped.
                    width = Mathf.Abs(maxX - minX);
                    height = Mathf.Abs(maxY - minY);
                    return;
                }
                catch
                {
                }
            }

            if (getCustomMap != null && settingsProp != null && mapSizeProp != null && MapManager.instance != null)
            {
                try
                {
                    // GetCurrentCustomMap is invoked as a static method with the MapManager as its
                    // only argument; a null anywhere along the chain skips this source.
                    object customMap = getCustomMap.Invoke(null, new object[] { MapManager.instance });
                    object settings = customMap != null ? settingsProp.GetValue(customMap) : null;
                    object rawSize = settings != null ? mapSizeProp.GetValue(settings) : null;
                    if (rawSize is Vector2 rawVector)
                    {
                        width = Mathf.Abs(rawVector.x * UnitRatio);
                        height = Mathf.Abs(rawVector.y * UnitRatio);
                        return;
                    }
                }
                catch
                {
                }
            }

            width = 71.12f; // NormalMap/FactoryLevel default measured fallback.
            height = 40f;
        }

        /// <summary>
        /// Finds the loaded assembly named MapsExtended and caches the reflection members
        /// GetMapBoundsSize needs; the flag makes this run once per process.
        /// </summary>
        private static void ProbeMapsExtended()
        {
            if (mapsExtendedProbed)
            {
                return;
            }

            mapsExtendedProbed = true;
            try
            {
                System.Reflection.Assembly assembly = null;
                System.Reflection.Assembly[] assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
                for (int i = 0; i < assemblies.Length; i++)
                {
                    System.Reflection.Assembly candidateAssembly = assemblies[i];
                    if (candidateAssembly != null && candidateAssembly.GetName().Name == "MapsExtended")
                    {
                        assembly = candidateAssembly;
                        break;
                    }
                }

                // Without the assembly every handle stays null, and only the fixed fallback size
                // is used.
                if (assembly == null)
                {
                    return;
                }

                System.Type managerType = assembly.GetType("MapsExt.MapManagerExtensions");
                getCustomMap = managerType?.GetMethod("GetCurrentCustomMap", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

                System.Type customMapType = assembly.GetType("MapsExt.CustomMap");
                System.Type settingsType = assembly.GetType("MapsExt.CustomMapSettings");
                settingsProp = customMapType?.GetProperty("Settings", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                mapSizeProp = settingsType?.GetProperty("MapSize", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

                // GetTypes can throw; the custom-map handles were assigned before this point, so
                // they survive such a failure.
                System.Type[] types = assembly.GetTypes();
                for (int i = 0; i < types.Length; i++)
                {
                    System.Type type = types[i];
                    // The patch type is matched by simple name in any namespace, and the first
                    // match wins.
                    if (type == null || type.Name != "OutOfBoundsHandler_Patch")
                    {
                        continue;
                    }

                    getMinX = type.GetMethod("GetMinX", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                    getMaxX = type.GetMethod("GetMaxX", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                    getMinY = type.GetMethod("GetMinY", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                    getMaxY = type.GetMethod("GetMaxY", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                    break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates a GameObject at the cell centre on the source's layer and depth, gives it a
        /// polygon collider clipped from the source shape and attaches a DestroyerChunk. When
        /// nothing of the shape lies in the cell, it destroys the object and returns null.
        /// </summary>
        private static DestroyerChunk CreateChunk(
            Map map,
            DestroyerChunkObject owner,
            SpriteRenderer sourceRenderer,
            Vector2 center,
            float width,
            float height,
            int chunkIndex)
        {

            GameObject chunkObject = new GameObject(string.Format("DestroyerChunk_{0}_{1}", owner.ObjectID, chunkIndex));
            // Copying the layer makes layer-based collision and raycast masks treat the chunk like
            // the original collider.
            chunkObject.layer = owner.OriginalCollider.gameObject.layer;
            chunkObject.transform.position = new Vector3(center.x, center.y, sourceRenderer.transform.position.z);
            chunkObject.transform.rotation = Quaternion.identity;
            // Parented under the map with its world position kept. The collider paths are stored
            // as world points minus the cell centre, so they line up with the shape through this
            // position and the identity rotation.
            chunkObject.transform.SetParent(map.transform, true);
            chunkObject.transform.localScale = Vector3.one;

            List<Vector2[]> chunkPaths;
            Collider2D chunkCollider = CreateChunkCollider(chunkObject, owner.OriginalCollider, center, width, height, out chunkPaths);
            if (chunkCollider == null)
            {
                UnityEngine.Object.Destroy(chunkObject);
                return null;
            }

            DestroyerChunk chunk = chunkObject.AddComponent<DestroyerChunk>();
            // The chunk receives the cell centre, half the cell width and height, and the clipped
            // local paths.
            chunk.Initialize(owner, chunkIndex, chunkCollider, center, new Vector2(width * 0.5f, height * 0.5f), chunkPaths);
            return chunk;
        }

        /// <summary>
        /// Builds the cell rectangle from centre and size, then gives the chunk one
        /// PolygonCollider2D path per source outline that survives clipping.
        /// </summary>
        private static Collider2D CreateChunkCollider(
            GameObject chunkObject,
            Collider2D sourceCollider,
            Vector2 center,
            float width,
            float height,
            out List<Vector2[]> localPaths)
        {
            localPaths = new List<Vector2[]>(1);
            Rect rect = Rect.MinMaxRect(
                center.x - width * 0.5f,
                center.y - height * 0.5f,
                center.x + width * 0.5f,
                center.y + height * 0.5f);

            List<Vector2[]> clippedPaths = GetClippedColliderPaths(sourceCollider, rect, center);
            if (clippedPaths.Count > 0)
            {
                PolygonCollider2D polygonCollider = chunkObject.AddComponent<PolygonCollider2D>();
                polygonCollider.pathCount = clippedPaths.Count;
                for (int i = 0; i < clippedPaths.Count; i++)
                {
                    polygonCollider.SetPath(i, clippedPaths[i]);
                }

                localPaths = clippedPaths;
                return polygonCollider;
            }

            return null; // Exact source geometry is the only legal source. Never invent a rectangular chunk that may lose a nearby wall.
        }

        /// <summary>
        /// Converts the source collider's outline to world space and clips it to the cell. Polygon
        /// colliders contribute each of their paths, boxes their four corners and circles a
        /// 20-sided approximation, while any other collider type yields an empty list.
        /// </summary>
        private static List<Vector2[]> GetClippedColliderPaths(
            Collider2D sourceCollider,
            Rect rect,
            Vector2 chunkCenter)
        {
            List<Vector2[]> result = new List<Vector2[]>(2);

            PolygonCollider2D polygonCollider = sourceCollider as PolygonCollider2D;
            if (polygonCollider != null)
            {
                for (int pathIndex = 0; pathIndex < polygonCollider.pathCount; pathIndex++)
                {
                    Vector2[] source = polygonCollider.GetPath(pathIndex);
                    List<Vector2> world = new List<Vector2>(source.Length);
                    for (int pointIndex = 0; pointIndex < source.Length; pointIndex++)
                    {
                        // The collider offset is added in local space before TransformPoint, so
                        // the position, rotation and scale of the collider's transform all apply.
                        world.Add(polygonCollider.transform.TransformPoint(source[pointIndex] + polygonCollider.offset));
                    }

                    AddClippedPath(result, world, rect, chunkCenter);
                }

                return result;
            }

            BoxCollider2D boxCollider = sourceCollider as BoxCollider2D;
            if (boxCollider != null)
            {
                Vector2 halfSize = boxCollider.size * 0.5f;
                Vector2 offset = boxCollider.offset;
                // Corners are listed bottom-left, top-left, top-right, bottom-right;
                // AddClippedPath reverses them if the clipped result winds negatively.
                List<Vector2> world = new List<Vector2>(4)
                {
                    boxCollider.transform.TransformPoint(offset + new Vector2(-halfSize.x, -halfSize.y)),
                    boxCollider.transform.TransformPoint(offset + new Vector2(-halfSize.x, halfSize.y)),
                    boxCollider.transform.TransformPoint(offset + new Vector2(halfSize.x, halfSize.y)),
                    boxCollider.transform.TransformPoint(offset + new Vector2(halfSize.x, -halfSize.y))
                };
                AddClippedPath(result, world, rect, chunkCenter);
            }

            CircleCollider2D circleCollider = sourceCollider as CircleCollider2D;
            if (circleCollider != null)
            {
                // Twenty points 18 degrees apart, so chunks cut from a circle follow this 20-gon
                // outline.
                const int segments = 20;
                List<Vector2> world = new List<Vector2>(segments);
                for (int i = 0; i < segments; i++)
                {
                    float angle = i * Mathf.PI * 2f / segments;
                    Vector2 localPoint = circleCollider.offset + new Vector2(
                        Mathf.Cos(angle) * circleCollider.radius,
                        Mathf.Sin(angle) * circleCollider.radius);
                    world.Add(circleCollider.transform.TransformPoint(localPoint));
                }
                AddClippedPath(result, world, rect, chunkCenter);
            }

            return result;
        }

        /// <summary>
        /// Clips one world outline to the cell and cleans it, then rejects it if it has fewer than
        /// three points, less than 0.01 area or no triangle. A kept path is turned to positive
        /// winding and stored relative to the chunk centre.
        /// </summary>
        private static void AddClippedPath(
            List<Vector2[]> paths,
            List<Vector2> worldPath,
            Rect rect,
            Vector2 chunkCenter)
        {
            List<Vector2> clipped = SanitizePolygon(ClipPolygonToRect(worldPath, rect));
            float area = GetPolygonArea(clipped);
            if (clipped.Count < 3 || Mathf.Abs(area) < MinChunkPolygonArea)
            {
                return;
            }

            // Shoelace area is positive for counter-clockwise order in a y-up space, so reversing
            // puts every stored path in that order.
            if (area < 0f)
            {
                clipped.Reverse();
            }

            // Triangulate gets a copy, and fewer than three entries in its result mean no usable
            // triangle.
            if (DestroyerVisualMesh.Triangulate(new List<Vector2>(clipped)).Count < 3)
            {
                return;
            }

            Vector2[] local = new Vector2[clipped.Count];
            for (int i = 0; i < clipped.Count; i++)
            {
                // Example: with the chunk centre at (2, 1), the world point (2.35, 1.35) is stored
                // as (0.35, 0.35).
                local[i] = clipped[i] - chunkCenter;
            }

            paths.Add(local);
        }

        /// <summary>
        /// Removes NaN or infinite points and consecutive or wrap-around duplicates within 0.001.
        /// It then repeatedly strips spikes and near-straight vertices until nothing changes or
        /// fewer than three points remain.
        /// </summary>
        private static List<Vector2> SanitizePolygon(List<Vector2> polygon)
        {
            List<Vector2> sanitized = new List<Vector2>(polygon.Count);
            float duplicateEpsilonSqr = PolygonPointEpsilon * PolygonPointEpsilon;

            for (int i = 0; i < polygon.Count; i++)
            {
                Vector2 point = polygon[i];
                if (float.IsNaN(point.x) || float.IsNaN(point.y) || float.IsInfinity(point.x) || float.IsInfinity(point.y))
                {
                    continue;
                }

                if (sanitized.Count == 0 || (sanitized[sanitized.Count - 1] - point).sqrMagnitude > duplicateEpsilonSqr)
                {
                    sanitized.Add(point);
                }
            }

            if (sanitized.Count > 1 && (sanitized[0] - sanitized[sanitized.Count - 1]).sqrMagnitude <= duplicateEpsilonSqr)
            {
                sanitized.RemoveAt(sanitized.Count - 1);
            }

            // For n points left after deduplication, the pass repeats at most n² times, which
            // bounds the loop.
            int guard = sanitized.Count * sanitized.Count;
            bool changed;
            do
            {
                changed = false;
                for (int i = sanitized.Count - 1; i >= 0 && sanitized.Count >= 3; i--)
                {
                    Vector2 previous = sanitized[(i - 1 + sanitized.Count) % sanitized.Count];
                    Vector2 current = sanitized[i];
                    Vector2 next = sanitized[(i + 1) % sanitized.Count];
                    Vector2 a = current - previous;
                    Vector2 b = next - current;

                    // A vertex goes when its neighbours coincide, which is a spike, or when |a ×
                    // b| is within 0.001 times the longer edge, meaning the shorter edge times the
                    // sine of the turn is at most 0.001.
                    if ((next - previous).sqrMagnitude <= duplicateEpsilonSqr ||
                        Mathf.Abs(Cross(a, b)) <= PolygonPointEpsilon * Mathf.Max(a.magnitude, b.magnitude))
                    {
                        sanitized.RemoveAt(i);
                        changed = true;
                    }
                }
            }
            while (changed && guard-- > 0);

            return sanitized;
        }

        /// <summary>
        /// Sutherland–Hodgman clipping against the rectangle's left, right, bottom and top edges in
        /// turn; each stage feeds the next, and an outline wholly outside any edge ends as an empty
        /// list.
        /// </summary>
        private static List<Vector2> ClipPolygonToRect(List<Vector2> polygon, Rect rect)
        {
            List<Vector2> clipped = ClipPolygon(
                polygon,
                p => p.x >= rect.xMin,
                (a, b) => IntersectVertical(a, b, rect.xMin));
            clipped = ClipPolygon(
                clipped,
                p => p.x <= rect.xMax,
                (a, b) => IntersectVertical(a, b, rect.xMax));
            clipped = ClipPolygon(
                clipped,
                p => p.y >= rect.yMin,
                (a, b) => IntersectHorizontal(a, b, rect.yMin));
            clipped = ClipPolygon(
                clipped,
                p => p.y <= rect.yMax,
                (a, b) => IntersectHorizontal(a, b, rect.yMax));
            return clipped;
        }

        /// <summary>
        /// One clipping stage. It walks every edge, starting with the closing edge from the last
        /// point, keeps inside points and adds the boundary crossing whenever an edge enters or
        /// leaves the inside half-plane.
        /// </summary>
        private static List<Vector2> ClipPolygon(
            List<Vector2> input,
            System.Func<Vector2, bool> inside,
            System.Func<Vector2, Vector2, Vector2> intersect)
        {
            List<Vector2> output = new List<Vector2>(input.Count + 2);
            if (input.Count == 0)
            {
                return output;
            }

            Vector2 previous = input[input.Count - 1];
            bool previousInside = inside(previous);
            for (int i = 0; i < input.Count; i++)
            {
                Vector2 current = input[i];
                bool currentInside = inside(current);

                if (currentInside)
                {
                    if (!previousInside)
                    {
                        output.Add(intersect(previous, current));
                    }

                    output.Add(current);
                }
                else if (previousInside)
                {
                    output.Add(intersect(previous, current));
                }

                previous = current;
                previousInside = currentInside;
            }

            return output;
        }

        /// <summary>
        /// Point where segment a–b meets the vertical line at x, with y interpolated: a (0, 0), b
        /// (2, 4) and x 1 give (1, 2). A near-vertical segment returns a's y, and t is clamped so
        /// the result stays between the endpoints.
        /// </summary>
        private static Vector2 IntersectVertical(Vector2 a, Vector2 b, float x)
        {
            float dx = b.x - a.x;
            if (Mathf.Abs(dx) < 0.0001f)
            {
                return new Vector2(x, a.y);
            }

            float t = Mathf.Clamp01((x - a.x) / dx);
            return new Vector2(x, Mathf.Lerp(a.y, b.y, t));
        }

        /// <summary>
        /// Horizontal counterpart of IntersectVertical, interpolating x at height y with the same
        /// near-parallel fallback and clamping.
        /// </summary>
        private static Vector2 IntersectHorizontal(Vector2 a, Vector2 b, float y)
        {
            float dy = b.y - a.y;
            if (Mathf.Abs(dy) < 0.0001f)
            {
                return new Vector2(a.x, y);
            }

            float t = Mathf.Clamp01((y - a.y) / dy);
            return new Vector2(Mathf.Lerp(a.x, b.x, t), y);
        }

        /// <summary>
        /// Signed shoelace area, positive for counter-clockwise points: (0,0), (1,0), (1,1), (0,1)
        /// sum to 2 and return 1. Fewer than three points give zero.
        /// </summary>
        private static float GetPolygonArea(List<Vector2> polygon)
        {
            float area = 0f;
            for (int i = 0; i < polygon.Count; i++)
            {
                Vector2 a = polygon[i];
                Vector2 b = polygon[(i + 1) % polygon.Count];
                area += a.x * b.y - b.x * a.y;
            }

            return area * 0.5f;
        }

        /// <summary>
        /// Z component of the 2D cross product; its sign tells which way b turns relative to a.
        /// </summary>
        private static float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }

        /// <summary>
        /// Removes one column or row at a time until the grid fits the budget, each time choosing
        /// the removal that leaves the smaller largest cell side. A 1 × 1 grid is never reduced, so
        /// a budget below one is treated as one.
        /// </summary>
        private static void ReduceGridToBudget(
            ref int columns,
            ref int rows,
            int chunkBudget,
            float width,
            float height)
        {
            chunkBudget = Mathf.Max(1, chunkBudget);
            while (columns * rows > chunkBudget)
            {
                bool canReduceColumns = columns > 1;
                bool canReduceRows = rows > 1;
                if (!canReduceColumns && !canReduceRows)
                {
                    return;
                }

                bool reduceColumns;
                if (!canReduceRows)
                {
                    reduceColumns = true;
                }
                else if (!canReduceColumns)
                {
                    reduceColumns = false;
                }
                else
                {
                    float maxSizeAfterColumnReduction = Mathf.Max(width / (columns - 1), height / rows);
                    float maxSizeAfterRowReduction = Mathf.Max(width / columns, height / (rows - 1));

                    // Budgeting chooses the reduction that requires the smallest regrowth of the final chunk cells.
                    float sizeDifference = Mathf.Abs(maxSizeAfterColumnReduction - maxSizeAfterRowReduction);
                    if (sizeDifference > PolygonPointEpsilon)
                    {
                        reduceColumns = maxSizeAfterColumnReduction <= maxSizeAfterRowReduction;
                    }
                    else
                    {
                        // When both directions cause the same enlargement, the proportional result is the wider axis.
                        reduceColumns = columns >= rows;
                    }
                }

                if (reduceColumns)
                {
                    columns--;
                }
                else
                {
                    rows--;
                }
            }
        }

        /// <summary>
        /// Resolves a hit collider to its object ID: a chunk's collider maps to its owner, a
        /// collider carrying the owner component maps directly, and any other collider falls back
        /// to the preparation table; returns false with -1 when nothing matches.
        /// </summary>
        private static bool TryGetObjectID(Collider2D collider, out int objectID)
        {
            objectID = -1;
            if (collider == null)
            {
                return false;
            }

            DestroyerChunk chunk = collider.GetComponent<DestroyerChunk>();
            if (chunk != null && chunk.Owner != null)
            {
                objectID = chunk.Owner.ObjectID;
                return true;
            }

            DestroyerChunkObject owner = collider.GetComponent<DestroyerChunkObject>();
            if (owner != null)
            {
                objectID = owner.ObjectID;
                return true;
            }

            return objectIdsByCollider.TryGetValue(collider, out objectID);
        }

        /// <summary>
        /// Damage from 0 to 1050 maps linearly onto radii from 0.62 to 1.25, clamped at both ends.
        /// </summary>
        private static float GetBreakRadius(float totalDamage)
        {
            float strength = Mathf.InverseLerp(0f, 1050f, totalDamage);
            return Mathf.Lerp(0.62f, MaxChunkWorldSize, strength);
        }

        /// <summary>
        /// Pre-increments and skips zero when the counter wraps around, so zero is never sent as an
        /// event ID.
        /// </summary>
        private static int NextEventID()
        {
            nextEventID++;
            if (nextEventID == 0)
            {
                nextEventID = 1;
            }

            return nextEventID;
        }

        /// <summary>
        /// Order-sensitive polynomial hash with wrapping arithmetic: (1, 2, 3) gives ((17 × 31 + 1)
        /// × 31 + 2) × 31 + 3 = 507473.
        /// </summary>
        private static int MakeSeed(int a, int b, int c)
        {
            unchecked
            {
                int seed = 17;
                seed = seed * 31 + a;
                seed = seed * 31 + b;
                seed = seed * 31 + c;
                return seed;
            }
        }

        /// <summary>
        /// Deterministic integer mix of seed and value. Xor-shifts and multiplications scramble the
        /// bits, then the low 24 bits are divided by 16777215, giving a value from 0 to 1
        /// inclusive.
        /// </summary>
        internal static float Hash01(int seed, int value)
        {
            unchecked
            {
                uint x = (uint)(seed ^ (value * 73244475));
                x ^= x >> 16;
                x *= 0x7feb352d;
                x ^= x >> 15;
                x *= 0x846ca68b;
                x ^= x >> 16;
                return (x & 0x00ffffff) / (float)0x00ffffff;
            }
        }

        /// <summary>
        /// Rasterizes the chunk's local paths into a white-on-transparent mask sprite by testing
        /// each pixel centre against the paths. Returns null with no texture when the chunk has no
        /// paths, a side of 0.001 or less, or no covered pixel.
        /// </summary>
        internal static Sprite CreateChunkMaskSprite(DestroyerChunk chunk, string name, out Texture2D texture, out int filledPixels)
        {
            texture = null;
            filledPixels = 0;

            if (chunk == null || chunk.LocalPaths == null || chunk.LocalPaths.Count == 0)
            {
                return null;
            }

            Vector2 size = chunk.Size;
            if (size.x <= PolygonPointEpsilon || size.y <= PolygonPointEpsilon)
            {
                return null;
            }

            // Example: a 0.7-unit side gives ceil(33.6) = 34 pixels; sides over 1 unit hit the
            // 48-pixel cap, and sides under about 0.17 units hit the 8-pixel floor.
            int width = Mathf.Clamp(Mathf.CeilToInt(size.x * MaskTexturePixelsPerUnit), MinMaskTexturePixels, MaxMaskTexturePixels);
            int height = Mathf.Clamp(Mathf.CeilToInt(size.y * MaskTexturePixelsPerUnit), MinMaskTexturePixels, MaxMaskTexturePixels);
            Color32[] pixels = new Color32[width * height];
            Color32 empty = new Color32(0, 0, 0, 0);
            Color32 filled = new Color32(255, 255, 255, 255);

            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = empty;
            }

            Vector2 half = size * 0.5f;
            for (int y = 0; y < height; y++)
            {
                // Pixel centres map evenly onto the span from -Size/2 to +Size/2 around the chunk
                // centre, which is the origin of the local paths.
                float localY = Mathf.Lerp(-half.y, half.y, (y + 0.5f) / height);
                for (int x = 0; x < width; x++)
                {
                    float localX = Mathf.Lerp(-half.x, half.x, (x + 0.5f) / width);
                    if (!PointInAnyPath(new Vector2(localX, localY), chunk.LocalPaths))
                    {
                        continue;
                    }

                    pixels[y * width + x] = filled;
                    filledPixels++;
                }
            }

            if (filledPixels == 0)
            {
                LogDiagnosticWarning(
                    string.Format(
                        "[Destroyer] Empty exact mask: object={0} chunk={1} size={2:F3}x{3:F3} paths={4}",
                        chunk.Owner?.ObjectID ?? -1,
                        chunk.ChunkIndex,
                        size.x,
                        size.y,
                        chunk.LocalPaths.Count));
                return null;
            }

            // Point filtering keeps mask edges hard and clamping stops edge pixels from wrapping.
            // Apply with makeNoLongerReadable drops the CPU copy after upload.
            texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.name = name + "_Texture";
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.SetPixels32(pixels);
            texture.Apply(false, true);

            // Pivot at the centre and 48 pixels per unit, so the sprite spans width/48 by
            // height/48 units, which GetChunkSpriteScale compares with the chunk size.
            Sprite sprite = Sprite.Create(
                texture,
                new Rect(0f, 0f, width, height),
                new Vector2(0.5f, 0.5f),
                MaskTexturePixelsPerUnit);
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// Per-axis factor that stretches the sprite's world size to the chunk's Size: a 34-pixel
        /// sprite is 34/48 ≈ 0.708 units wide, so a 0.7 chunk gets about 0.988. Degenerate sizes
        /// scale by 1.
        /// </summary>
        internal static Vector3 GetChunkSpriteScale(DestroyerChunk chunk, Sprite sprite)
        {
            if (chunk == null || sprite == null)
            {
                return Vector3.one;
            }

            Vector2 spriteSize = new Vector2(
                sprite.rect.width / sprite.pixelsPerUnit,
                sprite.rect.height / sprite.pixelsPerUnit);
            float x = spriteSize.x > PolygonPointEpsilon ? chunk.Size.x / spriteSize.x : 1f;
            float y = spriteSize.y > PolygonPointEpsilon ? chunk.Size.y / spriteSize.y : 1f;
            return new Vector3(x, y, 1f);
        }

        /// <summary>
        /// Union test: the point counts when any path with at least three points contains it.
        /// </summary>
        private static bool PointInAnyPath(Vector2 point, List<Vector2[]> paths)
        {
            for (int pathIndex = 0; pathIndex < paths.Count; pathIndex++)
            {
                Vector2[] path = paths[pathIndex];
                if (path != null && path.Length >= 3 && PointInPath(point, path))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Even-odd ray cast toward positive x: each edge that spans the point's height and crosses
        /// to its right flips the result, so an odd count means inside.
        /// </summary>
        private static bool PointInPath(Vector2 point, Vector2[] path)
        {
            bool result = false;
            int previous = path.Length - 1;
            for (int i = 0; i < path.Length; i++)
            {
                Vector2 a = path[i];
                Vector2 b = path[previous];
                if ((a.y > point.y) != (b.y > point.y) &&
                    point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y + 0.000001f) + a.x)
                {
                    result = !result;
                }

                previous = i;
            }

            return result;
        }

        /// <summary>
        /// Builds a path of zero-padded sibling indices from just below root down to transform,
        /// e.g. "0002/0010"; padding to four digits makes ordinal sorting match numeric order.
        /// </summary>
        private static string GetStablePath(Transform root, Transform transform)
        {
            string result = transform.GetSiblingIndex().ToString("D4");
            Transform current = transform.parent;
            while (current != null && current != root)
            {
                result = current.GetSiblingIndex().ToString("D4") + "/" + result;
                current = current.parent;
            }

            return result;
        }

        /// <summary>
        /// Position of this collider among the Collider2D components on its GameObject, or 0 if not
        /// found; it separates several colliders on one object in the stable path.
        /// </summary>
        private static int GetColliderComponentIndex(Collider2D collider)
        {
            Collider2D[] components = collider.GetComponents<Collider2D>();
            for (int i = 0; i < components.Length; i++)
            {
                if (components[i] == collider)
                {
                    return i;
                }
            }

            return 0;
        }
    }
}
