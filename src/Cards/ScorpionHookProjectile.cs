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
	public class ScorpionHookProjectile : RayHitEffect
	{
		private int hookID = -1;
		private int ownerPlayerID = -1;
		private int targetPlayerID = -1;
		private Vector2 initialDirection = Vector2.right;
		private float fixedSpeed = 120f;
		private bool hitPlayer;
		private bool stopped;
		private ProjectileHit projectileHit;
		private MoveTransform move;
		private Vector3 spawnPosition;
		private Vector3 lastPosition;
		private float elapsed;
		private float fadeElapsed;
		private bool detachedAfterRange;
		private static readonly Color SCORPION_YELLOW = new Color(1f, 0.82f, 0.08f, 1f);
		private const float MAX_LIFETIME = 1.35f;
		private const float DETACHED_FADE_LIFETIME = 0.65f;
		private const float HIT_DISTANCE = 0.85f;
		private static readonly Dictionary<int, ScorpionHookProjectile> ActiveHooks = new Dictionary<int, ScorpionHookProjectile>();

		private static int wallLayerMask = -1;

		private static int playerLayerMask = -1;

		private struct PlayerHit
		{
			public bool HasHit;
			public Player Target;
			public Vector2 Point;
			public float Distance;
		}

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
			if ((UnityEngine.Object)projectileHit != (UnityEngine.Object)null && projectileHit.effects != null && !projectileHit.effects.Contains(this))
			{
				projectileHit.effects.Insert(0, this);
			}
			ConfigureProjectileCompatibility();
			ApplyVisuals();
			EnforceHookStats();
		}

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
			if ((UnityEngine.Object)projectileHit != (UnityEngine.Object)null && projectileHit.effects != null && !projectileHit.effects.Contains(this))
			{
				projectileHit.effects.Insert(0, this);
			}
			ConfigureProjectileCompatibility();
			ApplyVisuals();
			EnforceHookStats();
		}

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
			Player playerWithID = ScorpionHookMono.GetPlayerWithID(ownerPlayerID);
			Player playerWithID2 = ScorpionHookMono.GetPlayerWithID(targetPlayerID);
			if (!IsValidTarget(playerWithID, playerWithID2) || elapsed >= 1.35f)
			{
				ClearHook();
				return;
			}
			if (HasOwnerAuthority(playerWithID))
			{
				if (CheckInitialOverlap(playerWithID) || MoveAndCheckCollision(playerWithID))
				{
					return;
				}
			}
			else if (CheckInitialOverlapVisual(playerWithID) || MoveAndPredictCollisionVisual(playerWithID))
			{
				return;
			}
			if (Vector3.Distance(spawnPosition, base.transform.position) >= 50f)
			{
				DetachAfterRange();
			}
		}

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

		private void UpdateDetachedFade()
		{
			fadeElapsed += Time.deltaTime;
			float a = Mathf.Clamp01(fadeElapsed / 0.65f);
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

		private bool HasOwnerAuthority(Player owner = null)
		{
			if (PhotonNetwork.OfflineMode)
			{
				return true;
			}
			Player obj = owner ?? ScorpionHookMono.GetPlayerWithID(ownerPlayerID);
			Photon.Pun.PhotonView val = ((obj != null) ? obj.data?.view : null);
			return val != null && obj.data.view.IsMine;
		}

		private void EnforceHookStats()
		{
			RayHitReflect component = GetComponent<RayHitReflect>();
			if (component != null)
			{
				component.reflects = 0;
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

		private void ConfigureProjectileCompatibility()
		{
			Player playerWithID = ScorpionHookMono.GetPlayerWithID(ownerPlayerID);
			if (projectileHit != null)
			{
				projectileHit.ownPlayer = playerWithID;
				projectileHit.ownWeapon = (((UnityEngine.Object)((playerWithID != null) ? playerWithID.data?.weaponHandler?.gun : null) != (UnityEngine.Object)null) ? playerWithID.data.weaponHandler.gun.gameObject : playerWithID?.gameObject);
				if (projectileHit.effects == null)
				{
					projectileHit.effects = new List<RayHitEffect>();
				}
			}
			RayHitReflect component = GetComponent<RayHitReflect>();
			if (component != null)
			{
				component.reflects = 0;
			}
			RayCastTrail component2 = GetComponent<RayCastTrail>();
			if (component2 != null)
			{
				component2.enabled = false;
				component2.teamID = ownerPlayerID;
				component2.mask = (LayerMask)GetWallLayerMask();
				component2.playerMask = (LayerMask)GetPlayerLayerMask();
			}
		}

		private bool MoveAndCheckCollision(Player owner)
		{
			Vector2 vector = base.transform.position;
			float num = fixedSpeed * Time.deltaTime;
			if (num <= 0.001f)
			{
				return false;
			}
			float num2 = Vector2.Distance(spawnPosition, vector);
			float num3 = 50f - num2;
			if (num3 <= 0f)
			{
				DetachAfterRange();
				return true;
			}
			float num4 = Mathf.Min(num, num3);
			Vector2 vector2 = initialDirection;
			RaycastHit2D firstWallHit = GetFirstWallHit(vector, vector2, num4);
			PlayerHit firstPlayerHit = GetFirstPlayerHit(owner, vector, vector2, num4);
			if (firstWallHit.collider != null && (!firstPlayerHit.HasHit || firstWallHit.distance <= firstPlayerHit.Distance))
			{
				SendWallHit(firstWallHit.point);
				return true;
			}
			if (firstPlayerHit.HasHit)
			{
				if (firstPlayerHit.Target.data?.block != null && firstPlayerHit.Target.data.block.IsBlocking())
				{
					SendBlockHit(firstPlayerHit.Target.playerID, firstPlayerHit.Point, -vector2);
				}
				else
				{
					TryStartPull(owner, firstPlayerHit.Target);
				}
				return true;
			}
			Vector2 vector3 = vector + vector2 * num4;
			base.transform.position = new Vector3(vector3.x, vector3.y, base.transform.position.z);
			base.transform.rotation = Quaternion.LookRotation(new Vector3(vector2.x, vector2.y, 0f), Vector3.forward);
			lastPosition = base.transform.position;
			return false;
		}

		private void MoveVisualOnly()
		{
			float num = Vector2.Distance(spawnPosition, base.transform.position);
			float num2 = 50f - num;
			if (num2 <= 0f)
			{
				DetachAfterRange();
				return;
			}
			float num3 = Mathf.Min(fixedSpeed * Time.deltaTime, num2);
			Vector2 vector = base.transform.position;
			Vector2 vector2 = vector + initialDirection * num3;
			base.transform.position = new Vector3(vector2.x, vector2.y, base.transform.position.z);
			base.transform.rotation = Quaternion.LookRotation(new Vector3(initialDirection.x, initialDirection.y, 0f), Vector3.forward);
			lastPosition = base.transform.position;
		}

		private bool MoveAndPredictCollisionVisual(Player owner)
		{
			Vector2 vector = base.transform.position;
			float num = fixedSpeed * Time.deltaTime;
			if (num <= 0.001f)
			{
				return false;
			}
			float num2 = Vector2.Distance(spawnPosition, vector);
			float num3 = 50f - num2;
			if (num3 <= 0f)
			{
				DetachAfterRange();
				return true;
			}
			float num4 = Mathf.Min(num, num3);
			Vector2 vector2 = initialDirection;
			RaycastHit2D firstWallHit = GetFirstWallHit(vector, vector2, num4);
			PlayerHit firstPlayerHit = GetFirstPlayerHit(owner, vector, vector2, num4);
			if (firstWallHit.collider != null && (!firstPlayerHit.HasHit || firstWallHit.distance <= firstPlayerHit.Distance))
			{
				ScorpionChainVisual.DetachFromHook(hookID, firstWallHit.point, vector2);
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

		private bool CheckInitialOverlap(Player owner)
		{
			if (elapsed > 0.05f)
			{
				return false;
			}
			Collider2D[] array = Physics2D.OverlapCircleAll(base.transform.position, HIT_DISTANCE, GetPlayerLayerMask());
			foreach (Collider2D val2 in array)
			{
				Transform transform = ((val2 != null) ? val2.transform : null);
				Player val3 = ((transform != null) ? (transform.GetComponent<Player>() ?? transform.GetComponentInParent<Player>()) : null);
				if (IsValidTarget(owner, val3))
				{
					Vector2 point = val3.transform.position;
					if (val3.data?.block != null && val3.data.block.IsBlocking())
					{
						SendBlockHit(val3.playerID, point, -initialDirection);
					}
					else
					{
						TryStartPull(owner, val3);
					}
					return true;
				}
			}
			return false;
		}

		private bool CheckInitialOverlapVisual(Player owner)
		{
			if (elapsed > 0.05f)
			{
				return false;
			}
			Collider2D[] array = Physics2D.OverlapCircleAll(base.transform.position, HIT_DISTANCE, GetPlayerLayerMask());
			foreach (Collider2D val2 in array)
			{
				Transform transform = ((val2 != null) ? val2.transform : null);
				Player val3 = ((transform != null) ? (transform.GetComponent<Player>() ?? transform.GetComponentInParent<Player>()) : null);
				if (IsValidTarget(owner, val3))
				{
					hitPlayer = true;
					ScorpionChainVisual.RetargetHookToPlayer(hookID, val3.playerID);
					DestroyLocal();
					return true;
				}
			}
			return false;
		}

		private static RaycastHit2D GetFirstWallHit(Vector2 from, Vector2 direction, float distance)
		{
			RaycastHit2D[] array = Physics2D.RaycastAll(from, direction, distance, GetWallLayerMask());
			RaycastHit2D val = default(RaycastHit2D);
			foreach (RaycastHit2D val3 in array.OrderBy((RaycastHit2D h) => h.distance))
			{
				Collider2D collider = val3.collider;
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
					return val3;
				}
			}
			return val;
		}

		private PlayerHit GetFirstPlayerHit(Player owner, Vector2 from, Vector2 direction, float distance)
		{
			RaycastHit2D[] array = Physics2D.CircleCastAll(from, HIT_DISTANCE, direction, distance, GetPlayerLayerMask());
			PlayerHit result = default(PlayerHit);
			foreach (RaycastHit2D item in array.OrderBy((RaycastHit2D h) => h.distance))
			{
				Transform transform = item.transform;
				Player val = ((transform != null) ? (transform.GetComponent<Player>() ?? transform.GetComponentInParent<Player>()) : null);
				if (!IsValidTarget(owner, val))
				{
					continue;
				}
				result.Target = val;
				result.Point = ((item.point != Vector2.zero) ? item.point : ((Vector2)val.transform.position));
				result.Distance = item.distance;
				result.HasHit = true;
				break;
			}
			return result;
		}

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

		[UnboundRPC]
		public static void RPCA_StopHookAtPoint(int hookID, float x, float y, float dirX, float dirY)
		{
			if (ActiveHooks.TryGetValue(hookID, out var value) && !(value == null))
			{
				ScorpionChainVisual.DetachFromHook(hookID, new Vector3(x, y, 0f), new Vector3(dirX, dirY, 0f));
				value.StopLocal(new Vector2(x, y), fadeOut: true);
			}
		}

		[UnboundRPC]
		public static void RPCA_BlockHook(int hookID, int blockerPlayerID, float x, float y, float normalX, float normalY)
		{
			if (!ActiveHooks.TryGetValue(hookID, out var value) || value == null)
			{
				return;
			}
			Player val = ScorpionHookMono.GetPlayerWithID(blockerPlayerID);
			Vector2 vector = new Vector2(x, y);
			Vector2 vector2 = new Vector2(normalX, normalY);
			if (((val != null) ? val.data?.block : null) != null && value.projectileHit != null && value.projectileHit.ownPlayer != null)
			{
				val.data.block.DoBlock(value.gameObject, new Vector3(vector2.x, vector2.y, 0f), vector);
			}
			value.StopLocal(vector, fadeOut: true);
		}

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

		private void ApplyVisuals()
		{
			if ((UnityEngine.Object)projectileHit != (UnityEngine.Object)null)
			{
				projectileHit.projectileColor = SCORPION_YELLOW;
			}
			SpriteRenderer[] componentsInChildren = GetComponentsInChildren<SpriteRenderer>();
			foreach (SpriteRenderer val in componentsInChildren)
			{
				if (!((UnityEngine.Object)val == (UnityEngine.Object)null))
				{
					val.color = SCORPION_YELLOW;
				}
			}
			TrailRenderer[] componentsInChildren2 = GetComponentsInChildren<TrailRenderer>();
			foreach (TrailRenderer val2 in componentsInChildren2)
			{
				if (!((UnityEngine.Object)val2 == (UnityEngine.Object)null))
				{
					val2.startColor = SCORPION_YELLOW;
					val2.endColor = new Color(SCORPION_YELLOW.r, SCORPION_YELLOW.g, SCORPION_YELLOW.b, 0f);
				}
			}
			SetTeamColor[] componentsInChildren3 = GetComponentsInChildren<SetTeamColor>();
			foreach (SetTeamColor val3 in componentsInChildren3)
			{
				if ((UnityEngine.Object)val3 != (UnityEngine.Object)null)
				{
					val3.enabled = false;
				}
			}
		}

		private void ApplyAlpha(float alpha)
		{
			SpriteRenderer[] componentsInChildren = GetComponentsInChildren<SpriteRenderer>();
			foreach (SpriteRenderer val in componentsInChildren)
			{
				if (!((UnityEngine.Object)val == (UnityEngine.Object)null))
				{
					Color color = val.color;
					color.a = alpha;
					val.color = color;
				}
			}
			TrailRenderer[] componentsInChildren2 = GetComponentsInChildren<TrailRenderer>();
			foreach (TrailRenderer val2 in componentsInChildren2)
			{
				if (!((UnityEngine.Object)val2 == (UnityEngine.Object)null))
				{
					Color startColor = val2.startColor;
					Color endColor = val2.endColor;
					startColor.a = alpha;
					endColor.a = 0f;
					val2.startColor = startColor;
					val2.endColor = endColor;
				}
			}
		}

		public override HasToReturn DoHitEffect(HitInfo hit)
		{
			if (hitPlayer || hit == null || (UnityEngine.Object)hit.transform == (UnityEngine.Object)null)
			{
				return HasToReturn.canContinue;
			}
			Player val = hit.transform.GetComponent<Player>() ?? hit.transform.GetComponentInParent<Player>();
			if ((UnityEngine.Object)val == (UnityEngine.Object)null || val.playerID == ownerPlayerID)
			{
				return HasToReturn.canContinue;
			}
			Player playerWithID = ScorpionHookMono.GetPlayerWithID(ownerPlayerID);
			if (!IsValidTarget(playerWithID, val))
			{
				return HasToReturn.canContinue;
			}
			bool flag = PhotonNetwork.OfflineMode;
			if (!flag && (UnityEngine.Object)playerWithID.data?.view != (UnityEngine.Object)null)
			{
				flag = playerWithID.data.view.IsMine;
			}
			if (!flag)
			{
				return HasToReturn.canContinue;
			}
			TryStartPull(playerWithID, val);
			return HasToReturn.canContinue;
		}

		private void TryStartPull(Player owner, Player target)
		{
			if (hitPlayer || !IsValidTarget(owner, target))
			{
				return;
			}
			bool flag = PhotonNetwork.OfflineMode;
			if (!flag && (UnityEngine.Object)owner.data?.view != (UnityEngine.Object)null)
			{
				flag = owner.data.view.IsMine;
			}
			if (flag)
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

		private void ClearHook()
		{
			if ((UnityEngine.Object)base.gameObject == (UnityEngine.Object)null)
			{
				return;
			}
			if (PhotonNetwork.OfflineMode)
			{
				RPCA_ClearHook(hookID);
				return;
			}
			Player playerWithID = ScorpionHookMono.GetPlayerWithID(ownerPlayerID);
			if (HasOwnerAuthority(playerWithID))
			{
				NetworkingManager.RPC(typeof(ScorpionHookProjectile), "RPCA_ClearHook", hookID);
			}
			else
			{
				DestroyLocal();
			}
		}

		[UnboundRPC]
		public static void RPCA_StartPull(int ownerPlayerID, int targetPlayerID, int hookID)
		{
			Player playerWithID = ScorpionHookMono.GetPlayerWithID(ownerPlayerID);
			Player playerWithID2 = ScorpionHookMono.GetPlayerWithID(targetPlayerID);
			if (IsValidTarget(playerWithID, playerWithID2))
			{
				ScorpionChainVisual.RetargetHookToPlayer(hookID, targetPlayerID);
				RPCA_ClearHook(hookID);
				TextEffectPool<ScorpionGetOverHereTextEffect>.Show(playerWithID.transform.position + new Vector3(0f, 0.5f, 0f));
				BELTAVIKSoundHelper.PlayScorpionGetOverHere(playerWithID);
				bool flag = PhotonNetwork.OfflineMode;
				if (!flag && (UnityEngine.Object)((playerWithID2 != null) ? playerWithID2.data?.view : null) != (UnityEngine.Object)null)
				{
					flag = playerWithID2.data.view.IsMine;
				}
				if (flag)
				{
					ScorpionPullEffect.StartOrRefresh(ownerPlayerID, targetPlayerID, hookID);
				}
				ScorpionImpactEffect.Create(playerWithID2.transform.position, playerWithID2.transform.localScale.x);
			}
		}

		[UnboundRPC]
		public static void RPCA_ClearHook(int hookID)
		{
			if (ActiveHooks.TryGetValue(hookID, out var value) && !(value == null))
			{
				value.DestroyLocal();
			}
		}

		public static Transform GetHookTransform(int hookID)
		{
			if (!ActiveHooks.TryGetValue(hookID, out var value) || value == null)
			{
				return null;
			}
			return value.transform;
		}

		public static void ClearOwnerLocal(int ownerPlayerID)
		{
			ScorpionHookProjectile[] array = ActiveHooks.Values.ToArray();
			ScorpionHookProjectile[] array2 = array;
			foreach (ScorpionHookProjectile val in array2)
			{
				if ((UnityEngine.Object)val != (UnityEngine.Object)null && val.ownerPlayerID == ownerPlayerID)
				{
					val.DestroyLocal();
				}
			}
		}

		public static void ClearAllLocal()
		{
			ScorpionHookProjectile[] array = ActiveHooks.Values.ToArray();
			ScorpionHookProjectile[] array2 = array;
			foreach (ScorpionHookProjectile val in array2)
			{
				if ((UnityEngine.Object)val != (UnityEngine.Object)null)
				{
					val.DestroyLocal();
				}
			}
			ActiveHooks.Clear();
		}

		private void DestroyLocal()
		{
			if (hookID >= 0)
			{
				ActiveHooks.Remove(hookID);
			}
			if ((UnityEngine.Object)base.gameObject != (UnityEngine.Object)null)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}

		private void OnDestroy()
		{
			if (hookID >= 0 && ActiveHooks.TryGetValue(hookID, out var value) && value == this)
			{
				ActiveHooks.Remove(hookID);
			}
		}

		private static bool IsValidTarget(Player owner, Player target)
		{
			return !((UnityEngine.Object)owner == (UnityEngine.Object)null || (UnityEngine.Object)target == (UnityEngine.Object)null || owner == target || owner.teamID == target.teamID || (UnityEngine.Object)owner.data == (UnityEngine.Object)null || (UnityEngine.Object)target.data == (UnityEngine.Object)null || (owner.data.dead || target.data.dead || !owner.data.isPlaying || !target.data.isPlaying));
		}
	}
}
