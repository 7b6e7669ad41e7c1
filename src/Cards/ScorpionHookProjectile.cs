/*
 * Drives a hook projectile that travels in a straight line at a fixed speed from where it spawned,
 * looking each frame for the first wall or enemy player within that frame's step. On the owner's
 * client, hits are decided here and sent out as RPCs: a wall stops the hook and fades it out, a
 * blocking player triggers a block, and any other valid enemy starts a pull. Other clients move
 * the hook themselves and predict the same hits, but only to update the chain and hook visuals.
 * Each hook is registered by id in a static dictionary so the static RPC handlers and the chain
 * visuals can find it. A hook detaches after 50 units of travel and is cleared after 1.35 seconds.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using DalbeVel.Effects;
using DalbeVel.Helper;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Photon.Pun;

namespace DalbeVel.Cards
{
	/// <summary>
	/// Acts as a RayHitEffect and also moves itself. It zeroes the projectile's damage and force so
	/// the hit RPCs below decide everything the hook does.
	/// </summary>
	public class ScorpionHookProjectile : RayHitEffect
	{
		/// <summary>
		/// The value -1 means the hook was never registered, so DestroyLocal and OnDestroy leave
		/// the dictionary alone.
		/// </summary>
		private int hookID = -1;
		private int ownerPlayerID = -1;
		private int targetPlayerID = -1;
		/// <summary>
		/// The only direction used for stepping, casting and detached flight. Initialize normalises
		/// it and nothing changes it afterwards.
		/// </summary>
		private Vector2 initialDirection = Vector2.right;
		/// <summary>
		/// Speed in units per second. EnforceHookStats rescales the MoveTransform velocity to this
		/// value every frame.
		/// </summary>
		private float fixedSpeed = 120f;
		/// <summary>
		/// Set when a pull has been requested or predicted. Any later hit and all further Update
		/// work are ignored once it is set.
		/// </summary>
		private bool hitPlayer;
		/// <summary>
		/// Set by StopLocal. After that, Update does nothing except hold the velocity at zero.
		/// </summary>
		private bool stopped;
		private ProjectileHit projectileHit;
		private MoveTransform move;
		private Vector3 spawnPosition;
		private Vector3 lastPosition;
		private float elapsed;
		private float fadeElapsed;
		/// <summary>
		/// Set once the hook has travelled its 50-unit range. From then on Update only fades it
		/// out.
		/// </summary>
		private bool detachedAfterRange;
		private static readonly Color SCORPION_YELLOW = new Color(1f, 0.82f, 0.08f, 1f);
		private const float MAX_LIFETIME = 1.35f;
		private const float DETACHED_FADE_LIFETIME = 0.65f;
		private const float HIT_DISTANCE = 0.85f;
		/// <summary>
		/// Maps hook ids to their live hooks, shared by all instances. Static RPC handlers use it
		/// to find the hook an id refers to, and they do nothing when the id is missing.
		/// </summary>
		private static readonly Dictionary<int, ScorpionHookProjectile> ActiveHooks = new Dictionary<int, ScorpionHookProjectile>();

		/// <summary>
		/// The value -1 means not computed yet. GetWallLayerMask fills it on first use.
		/// </summary>
		private static int wallLayerMask = -1;

		private static int playerLayerMask = -1;

		/// <summary>
		/// Result of a player cast. HasHit is false and the other fields are left at their defaults
		/// when no valid target was found.
		/// </summary>
		private struct PlayerHit
		{
			public bool HasHit;
			public Player Target;
			public Vector2 Point;
			public float Distance;
		}

		/// <summary>
		/// Registers the hook under its id, replacing any hook already stored there. It also
		/// records the spawn point used for range checks and puts this effect first in
		/// ProjectileHit.effects. A direction whose squared length is 0.001 or less falls back to
		/// right: for example, (0.01, 0.01) has a squared length of 0.0002, so it becomes (1, 0).
		/// </summary>
		public void Initialize(int id, int ownerID, int targetID, Vector2 direction, float speed)
		{
			hookID = id;
			ownerPlayerID = ownerID;
			targetPlayerID = targetID;
			initialDirection = ((direction.sqrMagnitude > 0.001f) ? direction.normalized : Vector2.right);
			fixedSpeed = speed;
			projectileHit = GetComponent<ProjectileHit>();
			move = GetComponent<MoveTransform>();
			spawnPosition = base.transform.position;
			lastPosition = base.transform.position;
			ActiveHooks[hookID] = this;
			if (projectileHit != null && projectileHit.effects != null && !projectileHit.effects.Contains(this))
			{
				projectileHit.effects.Insert(0, this);
			}
			ConfigureProjectileCompatibility();
			ApplyVisuals();
			EnforceHookStats();
		}

		/// <summary>
		/// Repeats the component lookup and setup. The Contains check stops the hook from being
		/// inserted into effects a second time when Initialize has already run. The positions are
		/// only filled in if they are still zero.
		/// </summary>
		private void Start()
		{
			projectileHit = GetComponent<ProjectileHit>();
			move = GetComponent<MoveTransform>();
			if (spawnPosition == Vector3.zero)
			{
				spawnPosition = base.transform.position;
			}
			if (lastPosition == Vector3.zero)
			{
				lastPosition = base.transform.position;
			}
			if (projectileHit != null && projectileHit.effects != null && !projectileHit.effects.Contains(this))
			{
				projectileHit.effects.Insert(0, this);
			}
			ConfigureProjectileCompatibility();
			ApplyVisuals();
			EnforceHookStats();
		}

		/// <summary>
		/// EnforceHookStats runs before the early returns, so a stopped hook keeps a zero velocity.
		/// Lifetime and target validity are checked before any movement. Only the owner's client
		/// goes on to send RPCs; the other branch only changes local visuals.
		/// </summary>
		private void Update()
		{
			EnforceHookStats();
			if (hitPlayer || stopped)
			{
				return;
			}
			if (detachedAfterRange)
			{
				UpdateDetachedFade();
				return;
			}
			elapsed += Time.deltaTime;
			Player owner = ScorpionHookMono.GetPlayerWithID(ownerPlayerID);
			Player target = ScorpionHookMono.GetPlayerWithID(targetPlayerID);
			if (!IsValidTarget(owner, target) || elapsed >= MAX_LIFETIME)
			{
				ClearHook();
				return;
			}
			if (HasOwnerAuthority(owner))
			{
				if (CheckInitialOverlap(owner) || MoveAndCheckCollision(owner))
				{
					return;
				}
			}
			else if (CheckInitialOverlapVisual(owner) || MoveAndPredictCollisionVisual(owner))
			{
				return;
			}
			// Measured after this frame's step, so a step that ends exactly at 50 units detaches
			// on the same frame.
			if (Vector3.Distance(spawnPosition, base.transform.position) >= 50f)
			{
				DetachAfterRange();
			}
		}

		/// <summary>
		/// Switches the hook to a fading, non-colliding flight. It starts at 35 percent alpha, and
		/// UpdateDetachedFade finishes the fade.
		/// </summary>
		private void DetachAfterRange()
		{
			detachedAfterRange = true;
			fadeElapsed = 0f;
			ApplyAlpha(0.35f);
			if (move != null)
			{
				move.enabled = false;
				move.DontRunStart = true;
				move.gravity = 0f;
				move.drag = 0f;
				move.velocity = new Vector3(initialDirection.x, initialDirection.y, 0f) * fixedSpeed;
			}
		}

		/// <summary>
		/// Fades alpha linearly from 0.35 to 0 over 0.65 seconds. For example, at fadeElapsed 0.325
		/// the ratio is 0.5, which gives alpha 0.175. The hook is cleared once the ratio reaches 1.
		/// </summary>
		private void UpdateDetachedFade()
		{
			fadeElapsed += Time.deltaTime;
			float a = Mathf.Clamp01(fadeElapsed / DETACHED_FADE_LIFETIME);
			ApplyAlpha(Mathf.Lerp(0.35f, 0f, a));
			if (move != null)
			{
				move.velocity = new Vector3(initialDirection.x, initialDirection.y, 0f) * fixedSpeed;
			}
			else
			{
				base.transform.position += new Vector3(initialDirection.x, initialDirection.y, 0f) * fixedSpeed * Time.deltaTime;
			}
			if (a >= 1f)
			{
				ClearHook();
			}
		}

		/// <summary>
		/// Offline play always has authority. Online, authority requires that the owner exists, has
		/// a PhotonView and that the view IsMine.
		/// </summary>
		private bool HasOwnerAuthority(Player owner = null)
		{
			if (PhotonNetwork.OfflineMode)
			{
				return true;
			}
			Player ownerPlayer = owner ?? ScorpionHookMono.GetPlayerWithID(ownerPlayerID);
			Photon.Pun.PhotonView view = ((ownerPlayer != null) ? ownerPlayer.data?.view : null);
			return view != null && ownerPlayer.data.view.IsMine;
		}

		/// <summary>
		/// Reapplied every frame so the hook stays harmless, never reflects, and moves at a
		/// constant speed. A nonzero velocity keeps its direction but is set to fixedSpeed: for
		/// example, (3, 4, 0) at speed 120 becomes (72, 96, 0). A near-zero velocity is replaced
		/// with initialDirection times fixedSpeed.
		/// </summary>
		private void EnforceHookStats()
		{
			RayHitReflect reflect = GetComponent<RayHitReflect>();
			if (reflect != null)
			{
				reflect.reflects = 0;
			}
			if (projectileHit != null)
			{
				projectileHit.unblockable = false;
				projectileHit.destroyOnBlock = true;
				projectileHit.damage = 0f;
				projectileHit.force = 0f;
				projectileHit.stun = 0f;
				projectileHit.movementSlow = 0f;
				projectileHit.sendCollisions = false;
				projectileHit.bulletCanDealDeamage = false;
				projectileHit.isAllowedToSpawnObjects = false;
			}
			if (!(move != null))
			{
				return;
			}
			move.DontRunStart = true;
			move.gravity = 0f;
			move.drag = 0f;
			move.localForce = Vector3.zero;
			move.worldForce = Vector3.zero;
			move.multiplier = 1f;
			move.simulateGravity = 1;
			if (stopped)
			{
				move.velocity = Vector3.zero;
			}
			else if (move.velocity.sqrMagnitude < 0.001f)
			{
				move.velocity = new Vector3(initialDirection.x, initialDirection.y, 0f) * fixedSpeed;
			}
			else
			{
				move.velocity = move.velocity.normalized * fixedSpeed;
			}
		}

		/// <summary>
		/// Fills in the owner fields on ProjectileHit. The weapon is the owner's gun object when
		/// there is one, otherwise the owner's own object. The RayCastTrail is disabled, and the
		/// layer masks are still copied onto it.
		/// </summary>
		private void ConfigureProjectileCompatibility()
		{
			Player owner = ScorpionHookMono.GetPlayerWithID(ownerPlayerID);
			if (projectileHit != null)
			{
				projectileHit.ownPlayer = owner;
				projectileHit.ownWeapon = ((((owner != null) ? owner.data?.weaponHandler?.gun : null) != null) ? owner.data.weaponHandler.gun.gameObject : owner?.gameObject);
				if (projectileHit.effects == null)
				{
					projectileHit.effects = new List<RayHitEffect>();
				}
			}
			RayHitReflect reflect = GetComponent<RayHitReflect>();
			if (reflect != null)
			{
				reflect.reflects = 0;
			}
			RayCastTrail trail = GetComponent<RayCastTrail>();
			if (trail != null)
			{
				trail.enabled = false;
				trail.teamID = ownerPlayerID;
				trail.mask = (LayerMask)GetWallLayerMask();
				trail.playerMask = (LayerMask)GetPlayerLayerMask();
			}
		}

		/// <summary>
		/// Moves one step on the owner's client, or sends the hit it finds. The step is the smaller
		/// of speed times deltaTime and the remaining range. For example, speed 120 and deltaTime
		/// 0.02 give 2.4 units, but with 49 units already travelled the step is cut to 1. Returns
		/// true when this frame ended in a hit or a detach.
		/// </summary>
		private bool MoveAndCheckCollision(Player owner)
		{
			Vector2 position = base.transform.position;
			float frameDistance = fixedSpeed * Time.deltaTime;
			if (frameDistance <= 0.001f)
			{
				return false;
			}
			float travelled = Vector2.Distance(spawnPosition, position);
			float remainingRange = 50f - travelled;
			if (remainingRange <= 0f)
			{
				DetachAfterRange();
				return true;
			}
			float stepDistance = Mathf.Min(frameDistance, remainingRange);
			Vector2 direction = initialDirection;
			RaycastHit2D firstWallHit = GetFirstWallHit(position, direction, stepDistance);
			PlayerHit firstPlayerHit = GetFirstPlayerHit(owner, position, direction, stepDistance);
			// The wall wins a tie: when the distances are equal, the hook stops at the wall
			// instead of hitting the player behind it.
			if (firstWallHit.collider != null && (!firstPlayerHit.HasHit || firstWallHit.distance <= firstPlayerHit.Distance))
			{
				SendWallHit(firstWallHit.point);
				return true;
			}
			if (firstPlayerHit.HasHit)
			{
				// Against a blocking target, the block is sent with the reversed travel direction
				// as the normal instead of starting a pull.
				if (firstPlayerHit.Target.data?.block != null && firstPlayerHit.Target.data.block.IsBlocking())
				{
					SendBlockHit(firstPlayerHit.Target.playerID, firstPlayerHit.Point, -direction);
				}
				else
				{
					TryStartPull(owner, firstPlayerHit.Target);
				}
				return true;
			}
			Vector2 next = position + direction * stepDistance;
			base.transform.position = new Vector3(next.x, next.y, base.transform.position.z);
			// Points the transform's forward axis along the travel direction.
			base.transform.rotation = Quaternion.LookRotation(new Vector3(direction.x, direction.y, 0f), Vector3.forward);
			lastPosition = base.transform.position;
			return false;
		}

		/// <summary>
		/// Takes the same capped step as the owner's path, but without any casts.
		/// </summary>
		private void MoveVisualOnly()
		{
			float travelled = Vector2.Distance(spawnPosition, base.transform.position);
			float remainingRange = 50f - travelled;
			if (remainingRange <= 0f)
			{
				DetachAfterRange();
				return;
			}
			float stepDistance = Mathf.Min(fixedSpeed * Time.deltaTime, remainingRange);
			Vector2 position = base.transform.position;
			Vector2 next = position + initialDirection * stepDistance;
			base.transform.position = new Vector3(next.x, next.y, base.transform.position.z);
			base.transform.rotation = Quaternion.LookRotation(new Vector3(initialDirection.x, initialDirection.y, 0f), Vector3.forward);
			lastPosition = base.transform.position;
		}

		/// <summary>
		/// Prediction for clients that are not the owner. It runs the same casts but acts only
		/// locally, with no RPCs. A wall detaches the chain and fades the hook. A player retargets
		/// the chain and destroys the hook at once, without checking whether that player is
		/// blocking.
		/// </summary>
		private bool MoveAndPredictCollisionVisual(Player owner)
		{
			Vector2 position = base.transform.position;
			float frameDistance = fixedSpeed * Time.deltaTime;
			if (frameDistance <= 0.001f)
			{
				return false;
			}
			float travelled = Vector2.Distance(spawnPosition, position);
			float remainingRange = 50f - travelled;
			if (remainingRange <= 0f)
			{
				DetachAfterRange();
				return true;
			}
			float stepDistance = Mathf.Min(frameDistance, remainingRange);
			Vector2 direction = initialDirection;
			RaycastHit2D firstWallHit = GetFirstWallHit(position, direction, stepDistance);
			PlayerHit firstPlayerHit = GetFirstPlayerHit(owner, position, direction, stepDistance);
			if (firstWallHit.collider != null && (!firstPlayerHit.HasHit || firstWallHit.distance <= firstPlayerHit.Distance))
			{
				ScorpionChainVisual.DetachFromHook(hookID, firstWallHit.point, direction);
				StopLocal(firstWallHit.point, fadeOut: true);
				return true;
			}
			if (firstPlayerHit.HasHit)
			{
				hitPlayer = true;
				ScorpionChainVisual.RetargetHookToPlayer(hookID, firstPlayerHit.Target.playerID);
				DestroyLocal();
				return true;
			}
			MoveVisualOnly();
			return false;
		}

		/// <summary>
		/// Only runs during the first 0.05 seconds of flight. It catches enemies already within
		/// HIT_DISTANCE of the hook, using the target's position as the hit point. The first valid
		/// collider found decides the result.
		/// </summary>
		private bool CheckInitialOverlap(Player owner)
		{
			if (elapsed > 0.05f)
			{
				return false;
			}
			Collider2D[] overlaps = Physics2D.OverlapCircleAll(base.transform.position, HIT_DISTANCE, GetPlayerLayerMask());
			foreach (Collider2D col in overlaps)
			{
				Transform transform = ((col != null) ? col.transform : null);
				Player target = ((transform != null) ? (transform.GetComponent<Player>() ?? transform.GetComponentInParent<Player>()) : null);
				if (IsValidTarget(owner, target))
				{
					Vector2 point = target.transform.position;
					if (target.data?.block != null && target.data.block.IsBlocking())
					{
						SendBlockHit(target.playerID, point, -initialDirection);
					}
					else
					{
						TryStartPull(owner, target);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The visual version of the initial overlap check. A valid enemy in range retargets the
		/// chain and destroys the local hook.
		/// </summary>
		private bool CheckInitialOverlapVisual(Player owner)
		{
			if (elapsed > 0.05f)
			{
				return false;
			}
			Collider2D[] overlaps = Physics2D.OverlapCircleAll(base.transform.position, HIT_DISTANCE, GetPlayerLayerMask());
			foreach (Collider2D col in overlaps)
			{
				Transform transform = ((col != null) ? col.transform : null);
				Player target = ((transform != null) ? (transform.GetComponent<Player>() ?? transform.GetComponentInParent<Player>()) : null);
				if (IsValidTarget(owner, target))
				{
					hitPlayer = true;
					ScorpionChainVisual.RetargetHookToPlayer(hookID, target.playerID);
					DestroyLocal();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Walks the hits from nearest to farthest, skipping colliders that belong to a player or
		/// to any hook. If none is left, it returns a default hit whose collider is null, and
		/// callers test that.
		/// </summary>
		private static RaycastHit2D GetFirstWallHit(Vector2 from, Vector2 direction, float distance)
		{
			RaycastHit2D[] hits = Physics2D.RaycastAll(from, direction, distance, GetWallLayerMask());
			RaycastHit2D noHit = default(RaycastHit2D);
			foreach (RaycastHit2D hit in hits.OrderBy((RaycastHit2D h) => h.distance))
			{
				Collider2D collider = hit.collider;
				if (!(collider == null))
				{
					if (collider.GetComponentInParent<Player>() != null)
					{
						continue;
					}
					if (collider.GetComponentInParent<ScorpionHookProjectile>() != null)
					{
						continue;
					}
					return hit;
				}
			}
			return noHit;
		}

		/// <summary>
		/// Casts a circle with radius HIT_DISTANCE along the step and keeps the nearest valid
		/// enemy. If the reported point is zero, the target's position is used instead.
		/// </summary>
		private PlayerHit GetFirstPlayerHit(Player owner, Vector2 from, Vector2 direction, float distance)
		{
			RaycastHit2D[] hits = Physics2D.CircleCastAll(from, HIT_DISTANCE, direction, distance, GetPlayerLayerMask());
			PlayerHit result = default(PlayerHit);
			foreach (RaycastHit2D hit in hits.OrderBy((RaycastHit2D h) => h.distance))
			{
				Transform transform = hit.transform;
				Player target = ((transform != null) ? (transform.GetComponent<Player>() ?? transform.GetComponentInParent<Player>()) : null);
				if (!IsValidTarget(owner, target))
				{
					continue;
				}
				result.Target = target;
				result.Point = ((hit.point != Vector2.zero) ? hit.point : ((Vector2)target.transform.position));
				result.Distance = hit.distance;
				result.HasHit = true;
				break;
			}
			return result;
		}

		/// <summary>
		/// Offline, the handler is called directly. Online, the stop point and direction are sent
		/// through NetworkingManager.RPC as separate floats.
		/// </summary>
		private void SendWallHit(Vector2 point)
		{
			if (PhotonNetwork.OfflineMode)
			{
				RPCA_StopHookAtPoint(hookID, point.x, point.y, initialDirection.x, initialDirection.y);
			}
			else
			{
				NetworkingManager.RPC(typeof(ScorpionHookProjectile), "RPCA_StopHookAtPoint", hookID, point.x, point.y, initialDirection.x, initialDirection.y);
			}
		}

		private void SendBlockHit(int blockerPlayerID, Vector2 point, Vector2 normal)
		{
			if (PhotonNetwork.OfflineMode)
			{
				RPCA_BlockHook(hookID, blockerPlayerID, point.x, point.y, normal.x, normal.y);
			}
			else
			{
				NetworkingManager.RPC(typeof(ScorpionHookProjectile), "RPCA_BlockHook", hookID, blockerPlayerID, point.x, point.y, normal.x, normal.y);
			}
		}

		/// <summary>
		/// Ignores ids that are no longer registered, for example a hook that was already destroyed
		/// on this client.
		/// </summary>
		[UnboundRPC]
		public static void RPCA_StopHookAtPoint(int hookID, float x, float y, float dirX, float dirY)
		{
			if (ActiveHooks.TryGetValue(hookID, out var hook) && !(hook == null))
			{
				ScorpionChainVisual.DetachFromHook(hookID, new Vector3(x, y, 0f), new Vector3(dirX, dirY, 0f));
				hook.StopLocal(new Vector2(x, y), fadeOut: true);
			}
		}

		/// <summary>
		/// DoBlock is only called when the blocker has a block component and the hook has an owner.
		/// The hook stops and fades in every case where it is still registered.
		/// </summary>
		[UnboundRPC]
		public static void RPCA_BlockHook(int hookID, int blockerPlayerID, float x, float y, float normalX, float normalY)
		{
			if (!ActiveHooks.TryGetValue(hookID, out var hook) || hook == null)
			{
				return;
			}
			Player blocker = ScorpionHookMono.GetPlayerWithID(blockerPlayerID);
			Vector2 point = new Vector2(x, y);
			Vector2 normal = new Vector2(normalX, normalY);
			if (((blocker != null) ? blocker.data?.block : null) != null && hook.projectileHit != null && hook.projectileHit.ownPlayer != null)
			{
				blocker.data.block.DoBlock(hook.gameObject, new Vector3(normal.x, normal.y, 0f), point);
			}
			hook.StopLocal(point, fadeOut: true);
		}

		/// <summary>
		/// Runs only once, because the stopped flag guards it. It snaps the hook to the point and
		/// zeroes its velocity. With fadeOut false, the hook stays where it is and is not destroyed
		/// here.
		/// </summary>
		private void StopLocal(Vector2 point, bool fadeOut)
		{
			if (!stopped)
			{
				stopped = true;
				base.transform.position = new Vector3(point.x, point.y, base.transform.position.z);
				if (move != null)
				{
					move.velocity = Vector3.zero;
				}
				if (fadeOut)
				{
					StartCoroutine(ClearStoppedHook());
				}
			}
		}

		/// <summary>
		/// Fades alpha from 1 to 0 over 0.65 seconds, one step per frame, then destroys the hook.
		/// </summary>
		private IEnumerator ClearStoppedHook()
		{
			float timer = 0f;
			while (timer < 0.65f)
			{
				timer += Time.deltaTime;
				ApplyAlpha(Mathf.Lerp(1f, 0f, Mathf.Clamp01(timer / 0.65f)));
				yield return null;
			}
			DestroyLocal();
		}

		/// <summary>
		/// Computed once and cached. If none of the named layers exist, GetMask returns 0, and the
		/// mask falls back to every layer except the player layers.
		/// </summary>
		private static int GetWallLayerMask()
		{
			if (wallLayerMask == -1)
			{
				wallLayerMask = LayerMask.GetMask("Default", "Obstacle", "IgnorePlayer");
				if (wallLayerMask == 0)
				{
					wallLayerMask = ~LayerMask.GetMask("Player", "PlayerObjectCollider");
				}
			}
			return wallLayerMask;
		}

		/// <summary>
		/// If the player layers are missing, the mask falls back to the complement of the wall
		/// mask.
		/// </summary>
		private static int GetPlayerLayerMask()
		{
			if (playerLayerMask == -1)
			{
				playerLayerMask = LayerMask.GetMask("Player", "PlayerObjectCollider");
				if (playerLayerMask == 0)
				{
					playerLayerMask = ~GetWallLayerMask();
				}
			}
			return playerLayerMask;
		}

		/// <summary>
		/// Tints the projectile, its sprites and its trails yellow. Each trail's end colour keeps
		/// the hue but has zero alpha.
		/// </summary>
		private void ApplyVisuals()
		{
			if (projectileHit != null)
			{
				projectileHit.projectileColor = SCORPION_YELLOW;
			}
			foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>())
			{
				if (!(sprite == null))
				{
					sprite.color = SCORPION_YELLOW;
				}
			}
			foreach (TrailRenderer trail in GetComponentsInChildren<TrailRenderer>())
			{
				if (!(trail == null))
				{
					trail.startColor = SCORPION_YELLOW;
					trail.endColor = new Color(SCORPION_YELLOW.r, SCORPION_YELLOW.g, SCORPION_YELLOW.b, 0f);
				}
			}
			foreach (SetTeamColor teamColor in GetComponentsInChildren<SetTeamColor>())
			{
				if (teamColor != null)
				{
					teamColor.enabled = false;
				}
			}
		}

		/// <summary>
		/// Only the sprite alpha and the trail start alpha follow the given value. The trail end
		/// alpha is always set to 0.
		/// </summary>
		private void ApplyAlpha(float alpha)
		{
			foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>())
			{
				if (!(sprite == null))
				{
					Color color = sprite.color;
					color.a = alpha;
					sprite.color = color;
				}
			}
			foreach (TrailRenderer trail in GetComponentsInChildren<TrailRenderer>())
			{
				if (!(trail == null))
				{
					Color startColor = trail.startColor;
					Color endColor = trail.endColor;
					startColor.a = alpha;
					endColor.a = 0f;
					trail.startColor = startColor;
					trail.endColor = endColor;
				}
			}
		}

		/// <summary>
		/// The hook as a RayHitEffect. It always returns canContinue, and it only requests a pull
		/// on the client that has authority over the owner. IsValidTarget ensures owner is not null
		/// before owner.data is read.
		/// </summary>
		public override HasToReturn DoHitEffect(HitInfo hit)
		{
			if (hitPlayer || hit == null || hit.transform == null)
			{
				return HasToReturn.canContinue;
			}
			Player target = hit.transform.GetComponent<Player>() ?? hit.transform.GetComponentInParent<Player>();
			if (target == null || target.playerID == ownerPlayerID)
			{
				return HasToReturn.canContinue;
			}
			Player owner = ScorpionHookMono.GetPlayerWithID(ownerPlayerID);
			if (!IsValidTarget(owner, target))
			{
				return HasToReturn.canContinue;
			}
			bool isOwnerLocal = PhotonNetwork.OfflineMode;
			if (!isOwnerLocal && owner.data?.view != null)
			{
				isOwnerLocal = owner.data.view.IsMine;
			}
			if (!isOwnerLocal)
			{
				return HasToReturn.canContinue;
			}
			TryStartPull(owner, target);
			return HasToReturn.canContinue;
		}

		/// <summary>
		/// hitPlayer is set before the RPC is sent, so a second hit in this frame or a later one
		/// cannot start a second pull. Clients that are not the owner do nothing here.
		/// </summary>
		private void TryStartPull(Player owner, Player target)
		{
			if (hitPlayer || !IsValidTarget(owner, target))
			{
				return;
			}
			bool isOwnerLocal = PhotonNetwork.OfflineMode;
			if (!isOwnerLocal && owner.data?.view != null)
			{
				isOwnerLocal = owner.data.view.IsMine;
			}
			if (isOwnerLocal)
			{
				hitPlayer = true;
				if (PhotonNetwork.OfflineMode)
				{
					RPCA_StartPull(ownerPlayerID, target.playerID, hookID);
				}
				else
				{
					NetworkingManager.RPC(typeof(ScorpionHookProjectile), "RPCA_StartPull", ownerPlayerID, target.playerID, hookID);
				}
			}
		}

		/// <summary>
		/// Offline, the hook is cleared directly. The owner's client broadcasts the clear to
		/// everyone. Any other client only destroys its own copy.
		/// </summary>
		private void ClearHook()
		{
			if (base.gameObject == null)
			{
				return;
			}
			if (PhotonNetwork.OfflineMode)
			{
				RPCA_ClearHook(hookID);
				return;
			}
			Player owner = ScorpionHookMono.GetPlayerWithID(ownerPlayerID);
			if (HasOwnerAuthority(owner))
			{
				NetworkingManager.RPC(typeof(ScorpionHookProjectile), "RPCA_ClearHook", hookID);
			}
			else
			{
				DestroyLocal();
			}
		}

		/// <summary>
		/// Runs on every client and checks the pair again before acting. It moves the chain to the
		/// target, removes the hook, and plays the text and sound at the owner. Only the target's
		/// own client, or offline play, starts the pull effect. The impact effect is created
		/// everywhere.
		/// </summary>
		[UnboundRPC]
		public static void RPCA_StartPull(int ownerPlayerID, int targetPlayerID, int hookID)
		{
			Player owner = ScorpionHookMono.GetPlayerWithID(ownerPlayerID);
			Player target = ScorpionHookMono.GetPlayerWithID(targetPlayerID);
			if (IsValidTarget(owner, target))
			{
				ScorpionChainVisual.RetargetHookToPlayer(hookID, targetPlayerID);
				RPCA_ClearHook(hookID);
				TextEffectPool<ScorpionGetOverHereTextEffect>.Show(owner.transform.position + new Vector3(0f, 0.5f, 0f));
				BELTAVIKSoundHelper.PlayScorpionGetOverHere(owner);
				bool isTargetLocal = PhotonNetwork.OfflineMode;
				if (!isTargetLocal && ((target != null) ? target.data?.view : null) != null)
				{
					isTargetLocal = target.data.view.IsMine;
				}
				if (isTargetLocal)
				{
					ScorpionPullEffect.StartOrRefresh(ownerPlayerID, targetPlayerID, hookID);
				}
				ScorpionImpactEffect.Create(target.transform.position, target.transform.localScale.x);
			}
		}

		[UnboundRPC]
		public static void RPCA_ClearHook(int hookID)
		{
			if (ActiveHooks.TryGetValue(hookID, out var hook) && !(hook == null))
			{
				hook.DestroyLocal();
			}
		}

		/// <summary>
		/// Returns null for unknown ids and for hooks that have already been destroyed.
		/// </summary>
		public static Transform GetHookTransform(int hookID)
		{
			if (!ActiveHooks.TryGetValue(hookID, out var hook) || hook == null)
			{
				return null;
			}
			return hook.transform;
		}

		/// <summary>
		/// Iterates over a copy of the values, because DestroyLocal removes entries from the
		/// dictionary during the loop.
		/// </summary>
		public static void ClearOwnerLocal(int ownerPlayerID)
		{
			foreach (ScorpionHookProjectile hook in ActiveHooks.Values.ToArray())
			{
				if (hook != null && hook.ownerPlayerID == ownerPlayerID)
				{
					hook.DestroyLocal();
				}
			}
		}

		/// <summary>
		/// Clear also drops entries whose hook object is already gone.
		/// </summary>
		public static void ClearAllLocal()
		{
			foreach (ScorpionHookProjectile hook in ActiveHooks.Values.ToArray())
			{
				if (hook != null)
				{
					hook.DestroyLocal();
				}
			}
			ActiveHooks.Clear();
		}

		/// <summary>
		/// Removes the id from the dictionary first, so RPCs arriving later find nothing. In Unity,
		/// Destroy takes effect at the end of the frame.
		/// </summary>
		private void DestroyLocal()
		{
			if (hookID >= 0)
			{
				ActiveHooks.Remove(hookID);
			}
			if (base.gameObject != null)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}

		/// <summary>
		/// Removes the entry only if it still points to this instance, so a newer hook registered
		/// under the same id is kept.
		/// </summary>
		private void OnDestroy()
		{
			if (hookID >= 0 && ActiveHooks.TryGetValue(hookID, out var hook) && hook == this)
			{
				ActiveHooks.Remove(hookID);
			}
		}

		/// <summary>
		/// A target is valid only if both players exist and differ, are on different teams, have
		/// data, are alive and are playing.
		/// </summary>
		private static bool IsValidTarget(Player owner, Player target)
		{
			return !(owner == null || target == null || owner == target || owner.teamID == target.teamID || owner.data == null || target.data == null || (owner.data.dead || target.data.dead || !owner.data.isPlaying || !target.data.isPlaying));
		}
	}
}
