/*
 * Implements a piece on a hexagonal board that is fired as a physics body, snaps to a free grid
 * cell when it hits a mounted ball, and then keeps a two-way neighbour list (next) with the balls
 * around it. Awake caches components, Init binds the board and colliders, and the mount methods
 * move a ball between flying and mounted states. Neighbour lists feed breadth-first searches
 * (ReactBaseNoAlloc and StartImpulseAnimation) that share the static globalTimeStamp as a visited
 * mark. Lock states (dandelion, single or double ice) and a field-of-force flag add overlay
 * objects, and several events report shots, matches and destruction to listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Ball : MonoBehaviourEx
{
	/// <summary>
	/// Lock states a ball can carry; FrozenDouble takes two Unlock calls to clear, stepping down to
	/// Frozen first.
	/// </summary>
	public enum LockType
	{
		None = 0,
		Dandelion = 1,
		Frozen = 2,
		FrozenDouble = 3
	}

	/// <summary>
	/// Scale of the ball's vision while frozen; the ice overlay is scaled by its inverse so the
	/// overlay keeps its own size.
	/// </summary>
	private static readonly float frozenScale = 0.75f;

	public static bool isFirstFly = true;

	public static bool isFirstTarget = true;

	/// <summary>
	/// Visit mark shared by every ball: each search increments it, so a ball counts as visited only
	/// when its timeStamp equals the current value, and no per-search reset is needed.
	/// </summary>
	public static int globalTimeStamp;

	public const float spriteSize = 64f;

	public const float stepX = 66f;

	public const float stepY = 57.156f;

	public const float sigma = 0.5f;

	public const float circleRadius = 24f;

	/// <summary>
	/// Set by subclasses or callers; only read here through the IsLocked-style properties of other
	/// code.
	/// </summary>
	[NonSerialized]
	public bool isFlower;

	[NonSerialized]
	public bool isBonus;

	/// <summary>
	/// Fixed balls are passed over by the impulse animation but still relay the search to their
	/// neighbours.
	/// </summary>
	[NonSerialized]
	public bool isFixed;

	[NonSerialized]
	public bool isMounted;

	/// <summary>
	/// Set to true on mount and dismount so OnCollisionEnter2D ignores later contacts.
	/// </summary>
	[NonSerialized]
	public bool blockProcessCollisions;

	[NonSerialized]
	public bool isAction;

	[NonSerialized]
	public int timeStamp;

	[NonSerialized]
	public int id;

	[NonSerialized]
	public LevelModel.BallModel model;

	[NonSerialized]
	private Collider2D[] colliders;

	protected BallVisionLink vision;

	protected GameObject mountedObject;

	protected GameObject fieldOfForceMountedObject;

	protected LockType lockType;

	protected bool isUnderFieldOfForce;

	[NonSerialized]
	public Board board;

	[NonSerialized]
	protected Bounds[] precalculatedBounds;

	protected Board.BoardType boardType;

	protected Vector2 velocity;

	protected Rigidbody2D cachedRigidbody;

	protected bool insideImpulseNow;

	protected Transform cachedTransform;

	[NonSerialized]
	public List<Ball> next = new List<Ball>();

	/// <summary>
	/// The ball's own cell followed by its six hex neighbours: half a column step (33) sideways on
	/// adjacent rows, a full step (66) on the same row.
	/// </summary>
	private Vector2[] cellOffset = new Vector2[7]
	{
		new Vector2(0f, 0f),
		new Vector2(-66f, 0f),
		new Vector2(-33f, 57.156f),
		new Vector2(33f, 57.156f),
		new Vector2(66f, 0f),
		new Vector2(33f, -57.156f),
		new Vector2(-33f, -57.156f)
	};

	protected Vector3 orgLocalPos = Vector3.zero;

	public event Action<Ball> OnIsFrozenChanged;

	public event Action<Ball> OnShoted;

	public event Action<Ball> OnEndOfShoot;

	public event Action<Ball> OnThrown;

	public event Action<Ball> OnDestroyed;

	public event Action<Ball> OnMatch;

	public event Action<Ball> OnNoMatch;

	/// <summary>
	/// Sum of the type counts of all ball subclasses listed here.
	/// </summary>
	public static int AllTypesCount => FlowerBall.TypesCount + TargetBall.TypesCount + SpecialFlowerBall.TypesCount + MushroomBall.TypesCount + SpiderBall.TypesCount + BonusContainerBall.TypesCount;

	public Collider2D[] Colliders => colliders;

	public Bounds[] PrecalculatedBounds => precalculatedBounds;

	public Board.BoardType BoardType => boardType;

	public BallVisionLink Vision => vision;

	/// <summary>
	/// Assigning Lock only stores the value; SetLock is the path that rebuilds the overlay and
	/// raises OnIsFrozenChanged.
	/// </summary>
	public LockType Lock
	{
		get
		{
			return lockType;
		}
		set
		{
			lockType = value;
		}
	}

	public bool IsLocked => lockType != LockType.None;

	public bool IsLockedOrProtected => IsLocked || isUnderFieldOfForce;

	public bool IsUnderFieldOfForce
	{
		get
		{
			return isUnderFieldOfForce;
		}
		set
		{
			isUnderFieldOfForce = value;
		}
	}

	public Vector3 OrgLocalPos => orgLocalPos;

	public virtual bool IsCanBeSwapped => true;

	public Transform CachedTransform => cachedTransform;

	protected override void Awake()
	{
		base.Awake();
		vision = GetComponentInChildren<BallVisionLink>();
		cachedRigidbody = GetComponent<Rigidbody2D>();
		cachedTransform = base.transform;
	}

	/// <summary>
	/// Must run after Awake and before mounting, because mounting reads board and colliders.
	/// </summary>
	public virtual void Init()
	{
		board = BoardsController.GetBoard(boardType);
		InitVision();
		colliders = GetComponents<Collider2D>();
		// Assumes the first collider is a CircleCollider2D. The radius is forced to circleRadius.
		if (colliders.Length != 0)
		{
			CircleCollider2D circleCollider2D = colliders[0] as CircleCollider2D;
			circleCollider2D.radius = circleRadius;
		}
	}

	/// <summary>
	/// Caches bounds of the current colliders; called from PreMountToBoard after the colliders are
	/// re-enabled.
	/// </summary>
	public void InitBounds()
	{
		precalculatedBounds = ColliderWorker.GetBoundsFromColliders(colliders);
	}

	/// <summary>
	/// Re-creates the lock and field-of-force overlays for a ball whose state was set before Init,
	/// using the immediate path so no scale tween plays.
	/// </summary>
	public virtual void InitVision()
	{
		if (Platformer.IsOptimizationNeeded())
		{
			vision.VisionShadow = null;
		}
		if (IsLocked)
		{
			InitLock(true);
		}
		if (isUnderFieldOfForce)
		{
			InitFieldOfForce();
		}
	}

	/// <summary>
	/// Waits one frame, then starts the dandelion animation at a random frame so neighbouring
	/// dandelions do not animate in step.
	/// </summary>
	private IEnumerator SetOduvanFrame()
	{
		yield return new WaitForEndOfFrame();
		mountedObject.GetComponent<tk2dSpriteAnimator>().PlayFromFrame(Randomizer.GetRandValue(0, mountedObject.GetComponent<tk2dSpriteAnimator>().DefaultClip.frames.Length - 5));
	}

	public void SetSprite(string spriteName)
	{
		vision.SetSprite(spriteName);
	}

	public void SetSprite(int spriteID)
	{
		vision.SetSprite(spriteID);
	}

	/// <summary>
	/// First half of mounting: removes the rigidbody but keeps colliders, registers with the board,
	/// and links neighbours. Search radius is 33·multiplier + 33, so with the default multiplier of
	/// 1 it is 66, one column step, catching only adjacent cells.
	/// </summary>
	public virtual void PreMountToBoard(Vector2 position)
	{
		if (cachedRigidbody != null)
		{
			DestroyPhysics(false);
		}
		board.SceneLayer.AddNewGameObject(base.gameObject);
		cachedTransform.parent = board.transform;
		for (int i = 0; i < colliders.Length; i++)
		{
			colliders[i].enabled = true;
		}
		InitBounds();
		orgLocalPos = position;
		isMounted = true;
		blockProcessCollisions = true;
		board.AddBall(this);
		List<Ball> list = board.OverlapCircleAll(board.transform.TransformPoint(position), 33f * GetRadiusMultipler() + 33f);
		for (int j = 0; j < list.Count; j++)
		{
			Ball ball = list[j];
			if (ball != null && ball != this && ball.isMounted && !next.Contains(ball))
			{
				next.Add(ball);
				if (!ball.next.Contains(this))
				{
					ball.next.Add(this);
				}
			}
		}
	}

	/// <summary>
	/// Second half of mounting: the final position is applied first so orgLocalPos records it,
	/// then, unless immediate, the old position is restored and a 0.1 s tween carries the ball to
	/// the cell before MakePixelPerfect runs.
	/// </summary>
	public virtual void PostMountToBoard(Vector2 position, bool immediate = false)
	{
		Vector3 localPosition = cachedTransform.localPosition;
		cachedTransform.localPosition = position;
		cachedTransform.localRotation = Quaternion.identity;
		vision.transform.localRotation = Quaternion.identity;
		orgLocalPos = cachedTransform.localPosition;
		if (immediate)
		{
			MakePixelPerfect();
			return;
		}
		cachedTransform.localPosition = localPosition;
		LeanTween.moveLocal(base.gameObject, position.ToVector3(), 0.1f).setOnComplete((Action)MakePixelPerfect);
	}

	public virtual void MountToBoard(Vector2 position)
	{
		PreMountToBoard(position);
		PostMountToBoard(position, true);
	}

	/// <summary>
	/// No effect on an unmounted ball. Removes this ball from each neighbour's list before clearing
	/// its own, so no neighbour keeps a link to it.
	/// </summary>
	public void DismountFromBoard(bool detach = false, bool destroyCollider = true)
	{
		if (!isMounted)
		{
			return;
		}
		if (detach)
		{
			cachedTransform.parent = SceneLayer.transform;
		}
		DestroyPhysics(destroyCollider);
		isMounted = false;
		blockProcessCollisions = true;
		board.RemoveBall(this);
		for (int i = 0; i < next.Count; i++)
		{
			next[i].next.Remove(this);
		}
		next.Clear();
	}

	/// <summary>
	/// With destroyCollider the collider array is emptied, so later enable loops such as in
	/// PreMountToBoard find nothing to enable; without it the colliders are only disabled.
	/// </summary>
	public void DestroyPhysics(bool destroyCollider = true)
	{
		if (cachedRigidbody != null)
		{
			UnityEngine.Object.Destroy(cachedRigidbody);
			cachedRigidbody = null;
		}
		for (int i = 0; i < colliders.Length; i++)
		{
			if (destroyCollider)
			{
				UnityEngine.Object.Destroy(colliders[i]);
			}
			else
			{
				colliders[i].enabled = false;
			}
		}
		if (destroyCollider)
		{
			colliders = new Collider2D[0];
		}
	}

	/// <summary>
	/// Snaps the local position to a row and column, shifts odd rows by half a step, then tests
	/// that cell and its six neighbours. Example with board x offset 0: local (100, 60) gives row
	/// round(1.05) = 1 and column round(1.52) = 2, so snapped = (165, 57.156). A candidate is taken
	/// if a mounted ball lies within 33 of it and touching if one lies within 66; the closest free
	/// touching cell wins, else the snapped cell is returned. Reparents this ball to the board as a
	/// side effect.
	/// </summary>
	protected Vector2 GetNearestMountPoint(Ball target)
	{
		cachedTransform.parent = board.transform;
		Vector2 snapped = cachedTransform.localPosition;
		int row = Mathf.RoundToInt(snapped.y / stepY);
		int column = Mathf.RoundToInt(snapped.x / stepX + board.transform.localPosition.x);
		snapped.y = (float)row * stepY;
		snapped.x = (float)column * stepX + ((Mathf.Abs(row) % 2 != 1) ? 0f : 33f);
		Vector2 nearest = snapped;
		float nearestDistance = float.MaxValue;
		for (int i = 0; i < cellOffset.Length; i++)
		{
			Vector2 cell = snapped + cellOffset[i];
			Vector2 cellWorldPosition = board.transform.TransformPoint(cell);
			float distance = Vector2.Distance(cell, cachedTransform.localPosition);
			bool isTaken = false;
			bool isTouching = false;
			List<Ball> list = board.OverlapCircleAll(cellWorldPosition, 33f);
			for (int j = 0; j < list.Count; j++)
			{
				Ball ball = list[j];
				if (ball != null && ball != this && ball.isMounted)
				{
					isTaken = true;
				}
			}
			list = board.OverlapCircleAll(cellWorldPosition, 66f);
			for (int k = 0; k < list.Count; k++)
			{
				Ball ball = list[k];
				if (ball != null && ball != this && ball.isMounted)
				{
					isTouching = true;
				}
			}
			if (distance < nearestDistance && isTouching && !isTaken)
			{
				nearestDistance = distance;
				nearest = cell;
			}
		}
		return nearest;
	}

	/// <summary>
	/// Parents the overlay under the vision, one unit in front of it in z, so it follows the
	/// vision's scale and movement.
	/// </summary>
	public void SetMountedObject(GameObject mounted)
	{
		mountedObject = mounted;
		mounted.transform.parent = Vision.transform;
		mounted.transform.localPosition = new Vector3(0f, 0f, -1f);
		if (mountedObject.GetComponent<IceCrashParticles>() != null)
		{
			mountedObject.GetComponent<IceCrashParticles>().Init();
		}
	}

	public virtual void UpdateRotation()
	{
		vision.transform.rotation = Quaternion.identity;
	}

	public virtual float GetRadiusMultipler()
	{
		return 1f;
	}

	public void OnBoardStartsRotating()
	{
		vision.OnBoardStartsRotating();
	}

	/// <summary>
	/// Locked balls are left alone so their frozen scale or hidden alpha is not reset; mounted
	/// balls use the smooth variant.
	/// </summary>
	public virtual void MakePixelPerfect()
	{
		if (!IsLocked && vision != null)
		{
			if (isMounted)
			{
				vision.MakePixelPerfectSmooth();
			}
			else
			{
				vision.MakePixelPerfect();
			}
		}
	}

	/// <summary>
	/// Puts the ball in the scene layer with a fresh dynamic rigidbody. Impulse is direct × 800 ×
	/// speed, and spin is 500 against the sign of direct.x, so a shot to the right spins clockwise.
	/// It opens a score transaction that each collision branch in OnCollisionEnter2D closes.
	/// </summary>
	public virtual void Shoot(Vector2 direct, float speed = 1f, bool isFlowerRain = false)
	{
		cachedTransform.parent = SceneLayer.transform;
		InitTail(isFlowerRain);
		GetComponent<Collider2D>().enabled = true;
		cachedRigidbody = base.gameObject.AddComponent<Rigidbody2D>();
		cachedRigidbody.isKinematic = false;
		cachedRigidbody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
		cachedRigidbody.interpolation = RigidbodyInterpolation2D.Interpolate;
		cachedRigidbody.AddForce(direct * 800f * speed, ForceMode2D.Impulse);
		cachedRigidbody.angularVelocity = -Mathf.Sign(direct.x) * 500f;
		StartCoroutine(MonitorVelocity());
		MPGame.inst.StartScoreTransaction();
		RaiseOnShot();
		if (MPGame.inst.achieveQuickShooter != null && MPGame.inst.achieveQuickShooter.enabled)
		{
			MPGame.inst.achieveQuickShooter.Shoot();
		}
	}

	protected virtual GameObject GetTail(bool isFlowerRain)
	{
		return null;
	}

	protected virtual GameObject GetExplosion()
	{
		return null;
	}

	protected virtual void InitTail(bool isFlowerRain)
	{
	}

	/// <summary>
	/// Records velocity every physics step while the rigidbody exists, so the collision handler has
	/// the velocity from the last step to push the board with.
	/// </summary>
	private IEnumerator MonitorVelocity()
	{
		while (cachedRigidbody != null)
		{
			velocity = cachedRigidbody.velocity;
			yield return new WaitForFixedUpdate();
		}
	}

	protected void RaiseOnShot()
	{
		if (this.OnShoted != null)
		{
			this.OnShoted(this);
		}
	}

	/// <summary>
	/// Does nothing when the type is unchanged, so the event fires only on real changes.
	/// </summary>
	public void SetLock(LockType type)
	{
		if (lockType != type)
		{
			lockType = type;
			InitLock(false);
			if (this.OnIsFrozenChanged != null)
			{
				this.OnIsFrozenChanged(this);
			}
		}
	}

	/// <summary>
	/// Removes any previous overlay at once before building the new one. For ice, vision shrinks to
	/// 0.75 while the overlay gets 1/0.75 ≈ 1.333, which nets to scale 1 because the overlay is a
	/// child of the vision.
	/// </summary>
	protected virtual void InitLock(bool immediate)
	{
		if (mountedObject != null)
		{
			UnityEngine.Object.DestroyImmediate(mountedObject);
		}
		switch (lockType)
		{
		case LockType.Dandelion:
			SetMountedObject(BallsFactory.Instance.InstantiateOduvan());
			StartCoroutine(SetOduvanFrame());
			vision.Alpha = 0f;
			break;
		case LockType.Frozen:
			SetMountedObject(BallsFactory.Instance.InstantiateIce());
			break;
		case LockType.FrozenDouble:
			SetMountedObject(BallsFactory.Instance.InstantiateIceDouble());
			break;
		}
		if (lockType == LockType.Frozen || lockType == LockType.FrozenDouble)
		{
			if (!immediate)
			{
				vision.TweenScale(1f, frozenScale, 0.25f);
			}
			else
			{
				vision.SetScale(frozenScale);
			}
			mountedObject.transform.localScale = Vector3.one * (1f / frozenScale);
		}
	}

	/// <summary>
	/// The field-of-force overlay is parented to the ball itself rather than the vision, at z -2,
	/// so vision scaling does not affect it.
	/// </summary>
	protected virtual void InitFieldOfForce()
	{
		if (fieldOfForceMountedObject != null)
		{
			UnityEngine.Object.DestroyImmediate(fieldOfForceMountedObject);
		}
		fieldOfForceMountedObject = BallsFactory.Instance.InstantiateFieldOfForceAnimation();
		fieldOfForceMountedObject.transform.parent = cachedTransform;
		fieldOfForceMountedObject.transform.localPosition = new Vector3(0f, 0f, -2f);
		if (fieldOfForceMountedObject.GetComponent<IceCrashParticles>() != null)
		{
			fieldOfForceMountedObject.GetComponent<IceCrashParticles>().Init();
		}
	}

	public LTDescr ScaleToOne(float time = 0.25f)
	{
		return vision.TweenScale(1f, time);
	}

	/// <summary>
	/// Returns early when not locked, when shielded by a field of force outside editor mode, or
	/// when under a dark sector. Dandelion fades the ball back in; Frozen tweens to scale 1 and
	/// clears the lock; FrozenDouble tweens to scale 1 and then re-locks as Frozen, which rebuilds
	/// a single ice overlay and shrinks again. The old overlay then fades out over 0.5 s and is
	/// destroyed.
	/// </summary>
	public virtual void Unlock()
	{
		if (!IsLocked || (isUnderFieldOfForce && !LevelEditor.IsEditorMode) || IsUnderDarkSector())
		{
			return;
		}
		if (lockType == LockType.Dandelion)
		{
			vision.AnimateAlpha(1f, 0.25f);
			InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "dandelion_break");
			lockType = LockType.None;
		}
		else if (lockType == LockType.Frozen || lockType == LockType.FrozenDouble)
		{
			LTDescr scaleTween = ScaleToOne();
			InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "ice_break");
			AchievementsController.Instance.DoForAllAchieves(AchievementTypes.Icebreaker, delegate(AchieveCounterData e)
			{
				e.AddValue(1).TryShowNextAchieve();
			});
			if (lockType == LockType.FrozenDouble)
			{
				if (scaleTween != null)
				{
					scaleTween.setOnComplete((Action)delegate
					{
						SetLock(LockType.Frozen);
					});
				}
				else
				{
					SetLock(LockType.Frozen);
				}
			}
			else
			{
				lockType = LockType.None;
				if (scaleTween != null)
				{
					scaleTween.setOnComplete((Action)MakePixelPerfect);
				}
			}
		}
		if (mountedObject != null)
		{
			Tweeners.TweenSpriteAlpha(mountedObject, 0f, 0.5f, true).setOnComplete((Action)delegate
			{
				UnityEngine.Object.Destroy(mountedObject);
			});
			if (mountedObject.GetComponent<IceCrashParticles>() != null)
			{
				mountedObject.GetComponent<IceCrashParticles>().Show();
			}
		}
		if (this.OnIsFrozenChanged != null)
		{
			this.OnIsFrozenChanged(this);
		}
	}

	/// <summary>
	/// Clears the flag before fading the overlay, so IsLockedOrProtected is false from this call
	/// on.
	/// </summary>
	public virtual void BreakFieldOfForce()
	{
		if (isUnderFieldOfForce)
		{
			isUnderFieldOfForce = false;
			if (fieldOfForceMountedObject != null)
			{
				Tweeners.TweenSpriteAlpha(fieldOfForceMountedObject, 0f, 0.5f, true).setOnComplete((Action)delegate
				{
					UnityEngine.Object.Destroy(fieldOfForceMountedObject);
				});
				if (fieldOfForceMountedObject.GetComponent<IceCrashParticles>() != null)
				{
					fieldOfForceMountedObject.GetComponent<IceCrashParticles>().Show();
				}
			}
		}
	}

	/// <summary>
	/// Contacts with a ball mount this ball next to the highest-priority ball at that point; during
	/// flower rain they are ignored. An action ball that is locked is unlocked and the shot still
	/// mounts; an unlocked action ball whose ExecuteAction returns true consumes the shot without
	/// mounting. CollisionSend decides whether the animated second mounting half runs. Kill-zone
	/// contact ends the shot as a miss; any other contact is a wall bounce.
	/// </summary>
	protected virtual void OnCollisionEnter2D(Collision2D collision)
	{
		if (blockProcessCollisions)
		{
			return;
		}
		if (collision.collider.tag == "Ball")
		{
			if (MPGame.inst.isFlowerRain)
			{
				return;
			}
			Ball theMostPriorityBallByPos = BoardsController.GetTheMostPriorityBallByPos(collision.collider.transform.position);
			if (theMostPriorityBallByPos == null)
			{
				return;
			}
			// The mount point is computed before the board is pushed or this ball is registered,
			// so the search sees only previously mounted balls.
			Vector2 nearestMountPoint = GetNearestMountPoint(theMostPriorityBallByPos);
			if (theMostPriorityBallByPos.isAction)
			{
				if (theMostPriorityBallByPos.IsLocked)
				{
					theMostPriorityBallByPos.Unlock();
				}
				else if (theMostPriorityBallByPos.ExecuteAction(this))
				{
					MPGame.inst.EndScoreTransaction();
					return;
				}
			}
			theMostPriorityBallByPos.board.RotateByImpulse(cachedTransform.position, velocity.normalized);
			PreMountToBoard(nearestMountPoint);
			if (CollisionSend(theMostPriorityBallByPos))
			{
				PostMountToBoard(nearestMountPoint);
			}
			MPGame.inst.EndScoreTransaction();
		}
		else if (collision.collider.tag == "KillZone")
		{
			OnKillZone();
			MPGame.inst.NoMatch();
			MPGame.inst.EndScoreTransaction();
			InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "flower_fall");
		}
		else
		{
			InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "flower_rico");
			OnWallsCollision();
		}
	}

	/// <summary>
	/// Raises OnEndOfShoot once and clears it, keeps the colliders but disables them, and hands the
	/// ball back to the gun.
	/// </summary>
	protected virtual void OnKillZone()
	{
		if (this.OnEndOfShoot != null)
		{
			this.OnEndOfShoot(this);
		}
		this.OnEndOfShoot = null;
		DestroyPhysics(false);
		MPGame.inst.gun.LoadNextBall(this);
	}

	protected virtual void OnWallsCollision()
	{
		if (IsMakeBounceScore && !MPGame.inst.isFlowerRain)
		{
			AddBounceScore();
		}
	}

	public virtual bool CollisionSend(Ball collision)
	{
		return true;
	}

	public virtual void OnNeighbourWasReacted()
	{
	}

	/// <summary>
	/// Breadth-first search over next, one ring per pass of the outer loop: ringStart..ringEnd are
	/// the balls found in the previous ring. Example: A with neighbours B and C, where B also links
	/// D: ring 0 is [A], ring 1 adds B and C, ring 2 adds D. The condition is tested per link, so a
	/// neighbour rejected from one ball can still be accepted through another. The caller's list is
	/// cleared and reused.
	/// </summary>
	public void ReactBaseNoAlloc(Func<Ball, bool> condition, ref List<Ball> reactList)
	{
		reactList.Clear();
		Ball.globalTimeStamp++;
		timeStamp = Ball.globalTimeStamp;
		reactList.Add(this);
		int ringStart = 0;
		int ringEnd = 1;
		bool accepted = true;
		while (ringStart < ringEnd)
		{
			for (int i = ringStart; i < ringEnd; i++)
			{
				Ball ball = reactList[i];
				for (int j = 0; j < ball.next.Count; j++)
				{
					if (condition != null)
					{
						// accepted keeps the result of the last call. With a null condition it
						// stays true, so every reachable neighbour is collected. The start ball is
						// always in the result, whatever the condition.
						accepted = condition(ball.next[j]);
					}
					if (accepted && ball.next[j].timeStamp != Ball.globalTimeStamp)
					{
						ball.next[j].timeStamp = Ball.globalTimeStamp;
						reactList.Add(ball.next[j]);
					}
				}
			}
			ringStart = ringEnd;
			ringEnd = reactList.Count;
		}
	}

	public List<Ball> ReactBase(Func<Ball, bool> condition)
	{
		List<Ball> list = new List<Ball>();
		ReactBaseNoAlloc(condition, ref list);
		return list;
	}

	public virtual List<Ball> React()
	{
		return new List<Ball>();
	}

	/// <summary>
	/// Raises OnMatch, then OnEndOfShoot once, then dismounts with colliders destroyed.
	/// </summary>
	public virtual void Match(float delay = 0f)
	{
		if (this.OnMatch != null)
		{
			this.OnMatch(this);
		}
		if (this.OnEndOfShoot != null)
		{
			this.OnEndOfShoot(this);
		}
		this.OnEndOfShoot = null;
		DismountFromBoard();
	}

	/// <summary>
	/// Same event order as Match without the dismount, so the ball stays on the board.
	/// </summary>
	protected void NoMatch()
	{
		if (this.OnNoMatch != null)
		{
			this.OnNoMatch(this);
		}
		if (this.OnEndOfShoot != null)
		{
			this.OnEndOfShoot(this);
		}
		this.OnEndOfShoot = null;
	}

	public virtual void FlyFromBoard()
	{
		DismountFromBoard();
	}

	public virtual bool ExecuteAction(Ball source)
	{
		return true;
	}

	public virtual LTDescr FadeOut(float time)
	{
		return vision.FadeOut(time);
	}

	public virtual LTDescr FadeIn(float time)
	{
		return vision.FadeIn(time);
	}

	public virtual void Throw()
	{
		if (this.OnThrown != null)
		{
			this.OnThrown(this);
		}
	}

	public LTDescr AnimateScale(float dst, float time)
	{
		return vision.TweenScale(dst, time);
	}

	/// <summary>
	/// Moves the particles to this ball's parent before running the action, so the effect outlives
	/// the ball; a ParticlesMonitor is added if missing and started.
	/// </summary>
	private void DetachParticleSystem(ParticleSystem particles, Action action = null)
	{
		if (particles != null)
		{
			particles.transform.parent = cachedTransform.parent;
			if (action != null)
			{
				action();
			}
			ParticlesMonitor particlesMonitor = particles.GetComponent<ParticlesMonitor>();
			if (particlesMonitor == null)
			{
				particlesMonitor = particles.gameObject.AddComponent<ParticlesMonitor>();
			}
			particlesMonitor.StartMonitor();
		}
	}

	public void DetachParticleSystemAndPlay(ParticleSystem particles)
	{
		DetachParticleSystem(particles, delegate
		{
			particles.Play();
		});
	}

	public void DetachParticleSystemAndStop(ParticleSystem particles)
	{
		DetachParticleSystem(particles, delegate
		{
			particles.Stop();
		});
	}

	/// <summary>
	/// A position is under a dark sector when the top board's ball at that position has a
	/// DarkSectorBall component.
	/// </summary>
	public virtual bool IsUnderDarkSector(Vector2 pos)
	{
		Board topBoard = BoardsController.GetBoard(Board.BoardType.Top);
		Ball ballByPos = topBoard.GetBallByPos(pos);
		if (ballByPos != null)
		{
			DarkSectorBall component = ballByPos.GetComponent<DarkSectorBall>();
			return component != null;
		}
		return false;
	}

	public virtual bool IsUnderDarkSector()
	{
		return IsUnderDarkSector(cachedTransform.position);
	}

	public virtual bool IsDestroyByDarkSector()
	{
		return true;
	}

	/// <summary>
	/// Marks the ball busy so StartImpulseAnimation does not start a second pulse on it until
	/// OnImpulseComplete.
	/// </summary>
	protected virtual LTDescr ImpulseMoveAnimation(Vector3 impulse, float time)
	{
		insideImpulseNow = true;
		return LeanTween.moveLocal(vision.gameObject, vision.transform.localPosition + impulse, time).setOnComplete((Action)OnImpulseComplete);
	}

	protected virtual void OnImpulseComplete()
	{
		MoveVisionToOrgPos();
		insideImpulseNow = false;
	}

	protected virtual Vector2 GetImpulseDirection(Transform src, Transform dst)
	{
		return dst.localPosition - src.localPosition;
	}

	public virtual void MoveVisionToOrgPos()
	{
		MoveVisionToOrgPos(0.1f);
	}

	/// <summary>
	/// Offsets above 2 units are tweened back to zero before MakePixelPerfect; smaller ones only
	/// call MakePixelPerfect and the method returns null.
	/// </summary>
	public virtual LTDescr MoveVisionToOrgPos(float time)
	{
		insideImpulseNow = false;
		if (vision.transform.localPosition.magnitude > 2f)
		{
			return LeanTween.moveLocal(vision.gameObject, Vector3.zero, time).setOnComplete((Action)MakePixelPerfect);
		}
		MakePixelPerfect();
		return null;
	}

	/// <summary>
	/// Frozen balls return to 0.75 rather than 1 after the pulse.
	/// </summary>
	public void ScaleToInitialOnComplete()
	{
		float scale = (lockType == LockType.Frozen || lockType == LockType.FrozenDouble) ? frozenScale : 1f;
		AnimateScale(scale, 0.1f);
	}

	public void SetOnInitialPosition()
	{
		cachedTransform.localPosition = orgLocalPos;
	}

	/// <summary>
	/// Walks up to rings 0–6 from this ball and pulses each eligible one. Delay is 0.135 × ring ×
	/// 0.25, so ring 2 starts after 0.0675 s. Push is 21.33 × ((384 − d)/384)²: at d = 66 that is
	/// about 14.6 units. Unlocked balls also scale to 1 + 0.34 × (6 − ring)/6, so 1.34 at ring 0
	/// down to 1.0 at ring 6. Ineligible balls are not pulsed but still pass the search on to their
	/// neighbours.
	/// </summary>
	public void StartImpulseAnimation(Transform ballImpulseTransform, List<Ball> ignoreList = null)
	{
		float pulseTime = 0.135f;
		List<Ball> list = new List<Ball>();
		Ball.globalTimeStamp++;
		timeStamp = Ball.globalTimeStamp;
		list.Add(this);
		int ringStart = 0;
		int ringEnd = 1;
		int ring = 0;
		int maxRing = 6;
		float falloffDistance = (float)maxRing * spriteSize;
		float maxImpulse = 21.333334f;
		while (ringStart < ringEnd && ring <= maxRing)
		{
			for (int i = ringStart; i < ringEnd; i++)
			{
				Ball ball = list[i];
				if (ball != null)
				{
					if (ball.isMounted && !ball.isFixed && !ball.insideImpulseNow && (ignoreList == null || !ignoreList.Contains(ball)))
					{
						float delay = pulseTime * ((float)ring * 0.25f);
						Vector2 direction = GetImpulseDirection(ballImpulseTransform, ball.cachedTransform);
						float falloff = (falloffDistance - direction.magnitude) / falloffDistance;
						Vector3 impulse = direction.normalized * maxImpulse * (falloff * falloff);
						ball.ImpulseMoveAnimation(impulse, pulseTime).setDelay(delay).setEase(LeanTweenType.easeInOutSine).setLoopPingPong()
							.setRepeat(2);
						if (!ball.IsLocked)
						{
							float to = 1f + 0.34f * (((float)maxRing - (float)ring) / (float)maxRing);
							if (ball.Vision != null)
							{
								ball.Vision.TweenScale(to, pulseTime).setDelay(delay).setEase(LeanTweenType.easeInOutSine).setLoopPingPong()
									.setRepeat(2)
									.setOnComplete((Action)ball.ScaleToInitialOnComplete);
							}
						}
					}
					for (int j = 0; j < ball.next.Count; j++)
					{
						if (ball.next[j].timeStamp != Ball.globalTimeStamp)
						{
							ball.next[j].timeStamp = Ball.globalTimeStamp;
							list.Add(ball.next[j]);
						}
					}
				}
			}
			ring++;
			ringStart = ringEnd;
			ringEnd = list.Count;
		}
	}

	/// <summary>
	/// Subclasses return true to show a bounce score on wall hits.
	/// </summary>
	protected virtual bool IsMakeBounceScore => false;

	private void AddBounceScore()
	{
		// The score effect is placed 10 units toward the camera in z and parented beside the ball.
		BounceScore bounceScore = EffectsContainer.Instance.CreateBounceScore(cachedTransform.position + Vector3.forward * -10f);
		bounceScore.transform.parent = cachedTransform.parent;
		bounceScore.Init(this);
	}

	/// <summary>
	/// Dismounts first so neighbours and the board drop their links before the object goes.
	/// </summary>
	public virtual void Destroy()
	{
		DismountFromBoard();
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Clears the events so listeners are released. A ball destroyed while not mounted still gets
	/// its pending OnEndOfShoot, so a shot that never landed is closed. OnDestroyed is raised last,
	/// then cleared.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		StopAllCoroutines();
		this.OnIsFrozenChanged = null;
		this.OnShoted = null;
		this.OnThrown = null;
		if (!isMounted && this.OnEndOfShoot != null)
		{
			this.OnEndOfShoot(this);
		}
		this.OnEndOfShoot = null;
		if (this.OnDestroyed != null)
		{
			this.OnDestroyed(this);
		}
		this.OnDestroyed = null;
	}
}
