/*
 * Keeps the balls of one board and their per-type counts in step as balls are added and removed,
 * and raises an event for each change. A fixed anchor ball decides mounting: balls no longer
 * attached to it fly off. The largest force-field group, together with the balls it shields,
 * decides which flower types can still be picked for the next shot. The board turns either by a
 * tweened swing from a hit or in a constant loop that pauses during a shot and resumes when the
 * shot ends or is canceled. Appearing, disappearing and refilling are handed to a BoardGrowEffect
 * component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using Debug = UnityEngine.Debug;

public class Board : MonoBehaviourEx
{
	public enum BoardType
	{
		Main,
		Top
	}

	public BoardType type;

	[NonSerialized]
	public FixedBall fixedBall;

	[NonSerialized]
	public List<Ball> balls = new List<Ball>();

	[NonSerialized]
	public List<TypeCounter> ballsTypeCount;

	[NonSerialized]
	public bool IsRotating;

	[NonSerialized]
	public bool ConstantlyRotated;

	[NonSerialized]
	public bool CollisionRotated;

	[HideInInspector]
	public BoardGrowEffect boardGrowEffect;

	/// <summary>
	/// Holds the result of the last UpdateTheLargestFieldOfForce, which
	/// GetAllBallsUnderFieldOfForce and CheckFieldOfForce read.
	/// </summary>
	public List<Ball> maxFieldOfForce;

	public float rotateImpulseCoef = 0.3f;
	
	public float rotationTime = 2.5f;

	protected AntiFlowerSequence antiFlowerSequence;

	protected Transform cachedTransform;

	/// <summary>
	/// A reused buffer that GetMountedBalls fills in CheckObjectsMount and that is cleared
	/// afterwards, so its capacity is sized once in Awake.
	/// </summary>
	private List<Ball> mountList = new List<Ball>();

	public static Board Main
	{
		get { return BoardsController.GetBoard(BoardType.Main); }
	}

	public event Action OnStartRotateConstantly;

	public event Action OnStopRotateConstantly;

	public event Action OnBoardChanged;

	public event Action OnBoardRotationEnded;

	public event Action<int> OnFrozenCountChanged;

	public event Action<int> OnBallTypeCountChanged;

	public event Action OnBoardCleared;

	public event Action OnBoardRecreated;

	protected override void Awake()
	{
		base.Awake();

		// Presizes the mount buffer to the reference width divided by the ball sprite size,
		// squared, to limit reallocation.
		mountList.Capacity = Mathf.FloorToInt(InstancesManager.Settings.gameReferenceResolution.width / Ball.spriteSize) * Mathf.FloorToInt(InstancesManager.Settings.gameReferenceResolution.width / Ball.spriteSize);

		cachedTransform = transform;
		BoardsController.RegisterBoard(this);

		// Falls back to the grow-from-center effect when the object has no effect component.
		boardGrowEffect = GetComponent<BoardGrowEffect>();
		if (boardGrowEffect == null)
		{
			boardGrowEffect = gameObject.AddComponent<BoardGrowFromCenterEffect>();
		}
	}

	public void InitTypes(LevelModel model)
	{
		// For example, with 3 types and probabilities [0.5, 0.2], the entries become id0 p0, id1
		// p0.5, id2 p0.2 and id3 p0. Types past the end of the model list get zero probability and
		// are never picked.
		ballsTypeCount = new List<TypeCounter>(Ball.AllTypesCount + 1);
		ballsTypeCount.Add(new TypeCounter(0, 0));

		for (int i = 0; i < Ball.AllTypesCount; i++)
		{
			ballsTypeCount.Add(new TypeCounter(i + 1, i < model.flowersShotProbability.Count ? model.flowersShotProbability[i] : 0));
		}
	}

	public void AddBall(Ball ball)
	{
		balls.Add(ball);

		if (ballsTypeCount != null)
		{
			ballsTypeCount[ball.id].Inc();
		}

		// Subscribed here and unsubscribed in RemoveBall, so the frozen count is reported again
		// whenever a board ball's frozen state flips.
		ball.OnIsFrozenChanged += OnIsFrozenChanged;

		if (OnBoardChanged != null)
		{
			OnBoardChanged();
		}
	}

	public void RemoveBall(Ball ball)
	{
		balls.Remove(ball);

		if (ballsTypeCount != null)
		{
			ballsTypeCount[ball.id].Dec();

			if (OnBallTypeCountChanged != null)
			{
				OnBallTypeCountChanged(ball.id);
			}
		}

		ball.OnIsFrozenChanged -= OnIsFrozenChanged;

		// A board that holds only its fixed ball counts as empty, and the anchor's collider is
		// then turned off.
		if (IsEmpty())
		{
			if (fixedBall != null)
			{
				fixedBall.GetComponent<Collider2D>().enabled = false;
			}

			if (OnBoardCleared != null)
			{
				OnBoardCleared();
			}
		}

		if (OnBoardChanged != null)
		{
			OnBoardChanged();
		}
	}

	private void OnIsFrozenChanged(Ball ball)
	{
		if (OnFrozenCountChanged != null)
		{
			OnFrozenCountChanged(GetFrozenCount());
		}
	}

	public void Clean()
	{
		// Walks backwards, destroys immediately and skips entries that are already destroyed.
		// Counters and frozen-state subscriptions are not touched here.
		for (int i = balls.Count - 1; i >= 0; i--)
		{
			if (balls[i] != null)
			{
				DestroyImmediate(balls[i].gameObject);
			}
		}

		balls.Clear();
	}

	public void CheckObjectsMount()
	{
		if (fixedBall == null)
		{
			return;
		}

		fixedBall.GetMountedBalls(ref mountList);

		// The index only advances for kept balls, so each unmounted ball has to leave balls during
		// FlyFromBoard for the loop to move on.
		for (int i = 0; i < balls.Count; )
		{
			if (!mountList.Contains(balls[i]))
			{
				balls[i].FlyFromBoard();
			}
			else
			{
				i++;
			}
		}

		mountList.Clear();

		if (IsEmpty())
		{
			if (fixedBall != null)
			{
				fixedBall.GetComponent<Collider2D>().enabled = false;
			}

			if (OnBoardCleared != null)
			{
				OnBoardCleared();
			}
		}
	}

	protected List<Ball> GetTheLargestFieldOfForce()
	{
		if (fixedBall == null)
		{
			return new List<Ball>();
		}

		// Sorts balls in place with the one farthest from the fixed ball first, so the group
		// returned is the one reached from the outermost ball under a field of force.
		balls.Sort((a, b) => { return Vector2.Distance(b.transform.localPosition, fixedBall.transform.localPosition).CompareTo(Vector2.Distance(a.transform.localPosition, fixedBall.transform.localPosition)); });
		
		for (int i = 0; i < balls.Count; i++)
		{
			Ball ball = balls[i];

			if (ball.IsUnderFieldOfForce)
			{
				// Returns what ReactBase collects from that ball using the IsUnderFieldOfForce
				// filter.
				return ball.ReactBase(b => { return b.IsUnderFieldOfForce; });
			}
		}

		return new List<Ball>();
	}

	public void UpdateTheLargestFieldOfForce()
	{
		maxFieldOfForce = GetTheLargestFieldOfForce();
	}

	protected List<Ball> GetAllBallsUnderFieldOfForce()
	{
		// Assumes UpdateTheLargestFieldOfForce has run at least once, since maxFieldOfForce is
		// dereferenced here. An anchorless board has no force group.
		if (fixedBall == null || maxFieldOfForce.Count == 0)
		{
			return new List<Ball>();
		}

		// Collects from the fixed ball with a filter that rejects members of the force group, then
		// appends the group itself.
		List<Ball> result = fixedBall.ReactBase(b => { return !maxFieldOfForce.Contains(b); });
		result.AddRange(maxFieldOfForce);

		return result;
	}

	public void CheckFieldOfForce()
	{
		if (fixedBall == null)
		{
			return;
		}

		List<Ball> allBalls = GetAllBallsUnderFieldOfForce();

		// When the force set covers every ball on the board, the largest field is broken and
		// recomputed.
		if (balls.Count == allBalls.Count)
		{
			for (int i = 0; i < maxFieldOfForce.Count; i++)
			{
				maxFieldOfForce[i].BreakFieldOfForce();
			}

			UpdateTheLargestFieldOfForce();
		}
	}

	public bool CheckIsBallUnderCoverOfFieldOfForce(Ball ball)
	{
		if (fixedBall == null)
		{
			return false;
		}

		List<Ball> allBalls = GetAllBallsUnderFieldOfForce();

		return allBalls.Contains(ball);
	}

	public void RotateByImpulse(Vector2 pos, Vector2 force)
	{
		if (!CollisionRotated)
		{
			return;
		}

		if (ConstantlyRotated)
		{
			StartRotateConstantly();
		}
		else
		{
			IsRotating = false;

			// The two Vector2 values become Vector3 values with z 0, so only cross.z is non-zero
			// and its sign picks the turn direction. For example, an offset of (1,0) and a force
			// of (0,2) give z = 2, so the angle is -2 * 0.3 = -0.6 degrees.
			Vector3 cross = Vector3.Cross((Vector2)transform.position - pos, force);
			float angle = (cross.z > 0 ? -1f : 1f) * cross.magnitude * rotateImpulseCoef;

			for (int i = 0; i < balls.Count; i++)
			{
				balls[i].OnBoardStartsRotating();
			}

			// Cancels any running tween on this object before starting the new one, so two tweens
			// never write the angle at the same time.
			LeanTween.cancel(gameObject);

			LeanTween.value(gameObject, transform.eulerAngles.z, transform.eulerAngles.z + angle, rotationTime).setEase(LeanTweenType.easeOutBack).setOnUpdate(OnRotationUpdate).setOnComplete(RotateCompleted);
		}
	}

	public void StartRotateConstantly()
	{
		if (fixedBall == null)
		{
			return;
		}

		if (IsRotating)
		{
			return;
		}

		ConstantlyRotated = true;
		// RotateConstantly runs while IsRotating is still false, which gives the short eased
		// warm-up. Setting IsRotating afterwards makes the following cycles the full 30-second
		// turns.
		RotateConstantly();
		IsRotating = true;

		// Rotation stops when the gun is about to shoot. OnPreShoot unsubscribes itself, so each
		// start covers one shot.
		Gun.inst.OnPreShoot += OnPreShoot;

		if (OnStartRotateConstantly != null)
		{
			OnStartRotateConstantly();
		}
	}

	private void OnPreShoot()
	{
		Gun.inst.OnPreShoot -= OnPreShoot;

		if (IsRotating)
		{
			LeanTween.cancel(gameObject);
		}

		IsRotating = false; 

		// Either end event restarts rotation. OnShootEnd removes both handlers, so only the first
		// event to arrive acts.
		MPGame.inst.OnZeroScoreTransactionCount += OnShootEnd;
		MPGame.inst.OnShotCanceled += OnShootEnd;
	}

	private void OnShootEnd()
	{
		MPGame.inst.OnZeroScoreTransactionCount -= OnShootEnd;
		MPGame.inst.OnShotCanceled -= OnShootEnd;

		if (ConstantlyRotated)
		{
			StartRotateConstantly();
		}
	}

	protected void RotateConstantly()
	{
		if (!ConstantlyRotated)
		{
			return;
		}

		LeanTween.cancel(gameObject);

		LTDescr description;
		if (IsRotating)
		{
			// A full clockwise turn over 30 seconds. Completion calls this method again, so it
			// loops until ConstantlyRotated is cleared or the tween is cancelled.
			description = LeanTween.value(gameObject, transform.eulerAngles.z, transform.eulerAngles.z - 360, 30);
		}
		else
		{
			// Warm-up: 4.5 degrees over 0.75 seconds, easing in.
			description = LeanTween.value(gameObject, transform.eulerAngles.z, transform.eulerAngles.z - 4.5f, 0.75f).setEase(LeanTweenType.easeInQuad);
		}

		description.setOnUpdate(OnRotationUpdate).setOnComplete(RotateConstantly);
	}

	public void StopRotateConstantly()
	{
		// Detaches the shot-end handlers so that a pending shot cannot restart rotation after the
		// stop.
		MPGame.inst.OnZeroScoreTransactionCount -= OnShootEnd;
		MPGame.inst.OnShotCanceled -= OnShootEnd;

		ConstantlyRotated = false;

		if (IsRotating)
		{
			LeanTween.cancel(gameObject);
		}

		IsRotating = false;

		if (OnStopRotateConstantly != null)
		{
			OnStopRotateConstantly();
		}
	}

	public void PauseRotateConstantly(bool pause)
	{
		if (pause)
		{
			if (IsRotating)
			{
				LeanTween.cancel(gameObject);
			}
		}
		else
		{
			// Resumes only while ConstantlyRotated is set. IsRotating stays true during a pause,
			// so this goes straight into the 30-second loop.
			RotateConstantly();
		}
	}

	private void RotateCompleted()
	{
		for (int i = 0; i < balls.Count; i++)
		{
			if (!balls[i].isFixed)
			{
				balls[i].MakePixelPerfect();
			}
		}

		if (OnBoardRotationEnded != null)
		{
			OnBoardRotationEnded();
		}

		// After an impulse swing, constant rotation resumes if it was active. RotateByImpulse
		// cleared IsRotating, so the start guard lets it through.
		if (ConstantlyRotated)
		{
			StartRotateConstantly();
		}
	}

	private void OnRotationUpdate(float value)
	{
		// Drives the rigidbody rather than the transform, so physics follows the turning board.
		GetComponent<Rigidbody2D>().MoveRotation(value);

		for (int i = 0; i < balls.Count; i++)
		{
			balls[i].UpdateRotation();
		}
	}

	/// <summary>
	/// Requires fixedBall. Moves the board origin onto the anchor and zeroes the anchor's local
	/// offset before snapping the other balls.
	/// </summary>
	public void MakePixelPerfect()
	{
		fixedBall.MakePixelPerfect();
		transform.position = fixedBall.transform.position;
		fixedBall.transform.localPosition = Vector3.zero; 

		for (int i = 0; i < balls.Count; i++)
		{
			if (!balls[i].isFixed)
			{
				balls[i].MakePixelPerfect();
			}
		}
	}

	public void InitForGrow()
	{
		if (boardGrowEffect != null)
		{
			boardGrowEffect.InitForGrow();
		}
	}

	public void Grow(BoardGrowEffect.Direction direction)
	{
		if (boardGrowEffect != null)
		{
			boardGrowEffect.Grow(direction);
		}
	}

	public List<TypeCounter> GetExistingFlowersTypes()
	{
		List<TypeCounter> result = new List<TypeCounter>();

		List<Ball> allBalls = GetAllBallsUnderFieldOfForce();

		if (ballsTypeCount != null)
		{
			for (int i = 1; i < ballsTypeCount.Count; i++)
			{
				TypeCounter typeCounter = ballsTypeCount[i];

				// Types with no balls or zero probability are dropped. For the rest, shielded
				// balls are subtracted: a count of 5 with 2 shielded leaves 3 available, and a
				// type whose balls are all shielded is dropped.
				if (typeCounter.Count != 0 && typeCounter.Probability > 0)
				{
					if (allBalls.Count > 0)
					{
						int remainer = typeCounter.Count;

						for (int j = 0; j < allBalls.Count; j++)
						{
							if (allBalls[j] != null && allBalls[j].id == typeCounter.ID)
							{
								remainer--;

								if (remainer <= 0)
								{
									break;
								}
							}
						}

						if (remainer > 0)
						{
							result.Add(new TypeCounter(typeCounter.ID, typeCounter.Probability, remainer));
						}
					}
					else
					{
						// When no balls are shielded, the board's own counter object goes into the
						// result rather than a copy.
						result.Add(typeCounter);
					}
				}
			}
		}

		return result;
	}

	public int GetExistingFlowerID()
	{
		// During flower rain this always yields id 1. Id 1 is also the fallback when no bucket
		// catches the random value.
		if (!MPGame.inst.isFlowerRain)
		{
			ChallengeController.Instance.CheckChallengeMode(MPGame.inst.targets);

			if (MPGame.inst.PredefinedFlowerOrder != null)
			{
				// A predefined order takes precedence. A result of -1 falls through to the random
				// pick.
				int shellID = MPGame.inst.PredefinedFlowerOrder.GetNextShellID();

				if (shellID != -1)
				{
					return shellID;
				}
			}
		
			List<TypeCounter> types = GetExistingFlowersTypes();

			if (ChallengeController.Instance.IsChallengeEnabled())
			{
				types = ChallengeController.Instance.CalculateChallengeFlowerProbability(types);
			}

			if (antiFlowerSequence == null)
			{
				antiFlowerSequence = new AntiFlowerSequence();
			}

			types = antiFlowerSequence.ControlSequence(types);

			// Weighted pick. With probabilities 1 and 3 the range is 4, and a draw of 2.5 lands in
			// [1, 4), which picks the second type.
			float range = 0f;

			for (int i = 0; i < types.Count; i++)
			{
				range += types[i].Probability;
			}

			float rand = Randomizer.GetRandValue(0, range);
			range = 0f;

			for (int i = 0; i < types.Count; i++)
			{
				if (rand >= range && rand < range + types[i].Probability)
				{
					int flowerId = types[i].ID;

					// Records the pick so that AntiFlowerSequence can reshape later candidate
					// lists.
					antiFlowerSequence.AddSequence(flowerId);

					return types[i].ID;
				}

				range += types[i].Probability;
			}
		}

		return 1;
	}

	public bool IsFlowerExists(int flowerID, bool considerFieldOfForce)
	{
		// Ids past the end of the counter list count as absent. ballsTypeCount must already be
		// initialised.
		if (flowerID >= ballsTypeCount.Count)
		{
			return false;
		}

		int remainer = ballsTypeCount[flowerID].Count;

		// When considerFieldOfForce is set, shielded balls of this type are subtracted in the same
		// way as in GetExistingFlowersTypes.
		if (considerFieldOfForce && remainer > 0)
		{
			List<Ball> allBalls = GetAllBallsUnderFieldOfForce();

			for (int j = 0; j < allBalls.Count; j++)
			{
				if (allBalls[j] != null && allBalls[j].id == flowerID)
				{
					remainer--;

					if (remainer <= 0)
					{
						break;
					}
				}
			}
		}

		return remainer > 0;
	}

	public bool IsEmpty()
	{
		return balls.Count == 0 || (balls.Count == 1 && balls[0] == fixedBall);
	}

	public int GetFrozenCount()
	{
		int count = 0;

		for (int i = 0; i < balls.Count; i++)
		{
			// Counts IsLocked balls, which is the value reported through OnFrozenCountChanged.
			if (balls[i].IsLocked)
			{
				count++;
			}
		}

		return count;
	}

	public Ball GetBallByPos(Vector2 pos)
	{
		// Works in board-local space. Each precalculated bound is shifted by the ball's
		// OrgLocalPos and treated as a circle of radius extents.x, and the first hit is returned.
		Vector2 localBallPosition = transform.InverseTransformPoint(pos);

		for (int i = 0; i < balls.Count; i++)
		{
			var boundsArray = balls[i].PrecalculatedBounds;

			for (int j = 0; j < boundsArray.Length; j++)
			{
				var bounds = boundsArray[j];
				bounds.center += balls[i].OrgLocalPos;

				if (Vector2.Distance(bounds.center, localBallPosition) <= bounds.extents.x)
				{
					return balls[i];
				}
			}
		}

		return null;
	}

	public List<Ball> OverlapCircleAll(Vector2 point, float radius)
	{
	    var bufferedBalls = new List<Ball>(8);
		Vector2 ballLocalPosition = Vector2.zero;

        for (int i = 0; i < balls.Count; i++)
        {
            ballLocalPosition.x = balls[i].CachedTransform.localPosition.x;
            ballLocalPosition.y = balls[i].CachedTransform.localPosition.y;

            for(int vi=0;vi<balls[i].Colliders.Length;vi++)
            {
                // Adds each collider offset to the ball's local position and converts the result
                // to world space. The break adds a ball at most once.
                Vector2 worldPos = cachedTransform.TransformPoint(ballLocalPosition + balls[i].Colliders[vi].offset);

                if ((worldPos - point).magnitude <= radius + balls[i].Colliders[vi].bounds.extents.x)
                {            
                    bufferedBalls.Add(balls[i]);
                    break;
                }
            }

        }

	    return bufferedBalls;
	}

	public void HideFixedBall()
	{
		if (fixedBall == null)
		{
			return;
		}

		fixedBall.Hide();

		// Removed from the list directly rather than through RemoveBall, so type counts and board
		// events are left untouched.
		balls.Remove(fixedBall);
		fixedBall = null;
	}

	public int Regen(LevelModel level)
	{
		float offset = 0;

		int ring = 1;

		// Turns the anchor collider back on after RemoveBall or CheckObjectsMount turned it off on
		// an empty board.
		if (IsEmpty())
		{
			if (fixedBall != null)
			{
				fixedBall.GetComponent<Collider2D>().enabled = true;
			}

			if (OnBoardRecreated != null)
			{
				OnBoardRecreated();
			}
		}

		var recreated = new List<KeyValuePair<Ball, float>>();

		// Widens the search radius by 66 units per ring until some ball is recreated or ring
		// reaches 10. For example, a slot 100 units out is skipped at ring 1 (limit 66.5) and
		// taken at ring 2 (limit 132.5). The loop ends after the first pass that recreates
		// anything, so every recreated ball gets offset 0.
		while (recreated.Count == 0 && ring < 10)
		{
			int count = recreated.Count;

			for (int i = 0; i < level.balls.Count; i++)
			{
				var biter = level.balls[i];

				if (biter.targetBoardType == type)
				{
					if (biter.position.magnitude < (66f * ring) + 0.5f)
					{
						var position = (Vector2)(transform.localToWorldMatrix * biter.position);
						var ballWorldPosition = new Vector2(transform.localPosition.x + position.x, transform.localPosition.y + position.y);
						Ball b = GetBallByPos(ballWorldPosition);

						// A slot is refilled when no ball covers it or when the ball there is not
						// mounted.
						if (b == null || !b.isMounted)
						{
							recreated.Add(new KeyValuePair<Ball, float>(biter.Create(), offset)); ;
						}
					}
				}
			}

			if (recreated.Count != count)
			{
				offset += 0.5f;
			}

			ring++;
		}

		for (int i = 0; i < recreated.Count; i++)
		{
			var b = recreated[i];
			boardGrowEffect.GrowBall(b.Key, BoardGrowEffect.Direction.Grow, 0.5f, b.Value).setOnComplete(b.Key.MakePixelPerfect);
		}

		// Returns one past the last ring that was searched.
		return ring;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		mountList.Clear();

		OnBoardChanged = null;

		OnBoardRotationEnded = null;

		OnFrozenCountChanged = null;

		OnBallTypeCountChanged = null;

		OnBoardCleared = null;

		OnBoardRecreated = null;

		// The singletons may already be gone during teardown, so each one is checked before
		// unsubscribing.
		if (Gun.inst != null)
		{
			Gun.inst.OnPreShoot -= OnPreShoot;
		}

		if (MPGame.inst != null)
		{	
			MPGame.inst.OnZeroScoreTransactionCount -= OnShootEnd;
			MPGame.inst.OnShotCanceled -= OnShootEnd;
		}
	}

	public class TypeCounter
	{
		public int Count;
		public int ID = -1;
		public float Probability = 1;

		public TypeCounter(int id, float prob)
		{
			ID = id;
			Probability = prob;
		}

		public TypeCounter(int id, float prob, int count) : this(id, prob)
		{
			Count = count;
		}

		public void Inc()
		{
			Count++;
		}

		public void Dec()
		{
			Count--;
			// Clamped at zero so that a removal without a matching add cannot make a count
			// negative.
			if (Count < 0)
			{
				Count = 0;
			}
		}
	}
}
