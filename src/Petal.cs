/*
 * Pooled petal sprite that plays a burst when a flower pops. Without a target it flies outward,
 * fades and returns to the pool. With a target it bursts briefly, then spirals toward
 * targetPosition while Update places the sprite on a circle whose radius and angle are tweened.
 * Each petal that arrives or is force-completed decrements a shared PetalsCounter, and when the
 * count reaches zero the flower is added to the game as a match. The spawner must set flowerId,
 * targetPosition, hasTarget and counter before calling Execute.
 */
using System;
using UnityEngine;

public class Petal : PoolMonoBehaviourEx
{
	public tk2dSprite sprite;

	[NonSerialized]
	public int flowerId = 1;
	[NonSerialized]
	public Vector3 targetPosition;
	[NonSerialized]
	public bool hasTarget = false;
	[NonSerialized]
	public PetalsCounter counter = null;

	private static float lastMoveTime;

	private float moveTime = 1f;

	private bool isMoving = false;
	private float radius = 0f;
	private float rotation = 0f;


	/// <summary>
	/// Cancels every tween on both objects and unhooks the events, so a recycled petal cannot
	/// finish a stale animation or get events meant for its earlier use.
	/// </summary>
	public override void OnPush()
	{
		base.OnPush();
		LeanTween.cancel(gameObject);
		LeanTween.cancel(sprite.gameObject);
		hasTarget = false;
		isMoving = false;
		radius = 0f;
		rotation = 0f;
		WindowsManager.OnDeviceOrientationWillBeChanged -= OnDeviceOrientationWillBeChanged;
		LevelsManager.OnLevelEnding -= OnLevelEnding;
	}

	public void Execute()
	{
		var timeMin = 0.6f;
		var timeMax = 0.9f;
		sprite.SetSprite("petal_" + flowerId);
		transform.eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(0f, 360f));

		// Burst distance is up to 40 units for targeted petals and up to 300 (40 × 7.5) for free
		// ones.
		var burstPosition = transform.position + transform.right * UnityEngine.Random.Range(0f, 40f) * (hasTarget ? 1f : 7.5f);

		// Targeted petals burst in half the time: 0.3 to 0.45 seconds instead of 0.6 to 0.9.
		var time = Randomizer.GetRandValue(timeMin, timeMax) * (hasTarget ? 0.5f : 1f);
		LeanTween.scale(gameObject, Vector3.one * Randomizer.GetRandValue(0.8f, 1.1f), time).setEase(LeanTweenType.easeOutSine).setFrom(Vector3.one * 0.25f);
		if (hasTarget)
		{
			LeanTween.move(gameObject, burstPosition, time).setEase(LeanTweenType.easeInCubic);
			sprite.TweenSpriteAlpha(0f, 1f, time).setEase(LeanTweenType.easeOutSine).setOnComplete(() => Move());

			// Only targeted petals subscribe, since only they reach OnMoveCompleted and the
			// counter; an orientation change or level end completes them at once.
			WindowsManager.OnDeviceOrientationWillBeChanged += OnDeviceOrientationWillBeChanged;
			LevelsManager.OnLevelEnding += OnLevelEnding;
		}
		else
		{
			LeanTween.move(gameObject, burstPosition, time).setEase(LeanTweenType.easeOutCubic);
			Hide(time);
		}
	}

	private void OnLevelEnding()
	{
		ForceComplete();
	}

	private void OnDeviceOrientationWillBeChanged(WindowsManager.DeviceScreenOrientation current)
	{
		ForceComplete();
	}

	/// <summary>
	/// Stops the flight but still counts the petal as arrived, so the counter can reach zero.
	/// </summary>
	private void ForceComplete()
	{
		LeanTween.cancel(gameObject);
		LeanTween.cancel(sprite.gameObject);
		OnMoveCompleted();
	}


	void Move()
	{
		isMoving = true;
		var maxRadius = UnityEngine.Random.Range(0f, 100f);
		// Travel to the target starts halfway through moveTime while the radius first grows and
		// then shrinks back to 0, so the petal settles on the target when the second radius tween
		// calls OnMoveCompleted.
		LeanTween.move(gameObject, targetPosition, moveTime / 2f).setEase(LeanTweenType.easeInSine).setDelay(moveTime / 2f);

		LeanTween.value(gameObject, val =>
		{
			radius = val;
		}, 0f, maxRadius, moveTime / 2f).setEase(LeanTweenType.easeOutSine).setOnComplete(() =>
		{
			LeanTween.value(gameObject, val =>
			{
				radius = val;
			}, maxRadius, 0f, moveTime / 2f).setEase(LeanTweenType.easeOutCirc).setOnComplete(OnMoveCompleted);
		});

		LeanTween.value(gameObject, val =>
		{
			rotation = val;
		}, 0f, 720f * Mathf.Deg2Rad, moveTime * 1.5f).setEase(LeanTweenType.easeInOutSine);
		sprite.TweenSpriteAlpha(1f, 0f, moveTime).setDelay(moveTime / 2f);
	}

	private void OnMoveCompleted()
	{
		if (counter != null)
		{
			counter.Decrement();
		}
		Push();
	}

	void Hide(float time)
	{
		sprite.TweenSpriteAlpha(1f, 0f, time).setEase(LeanTweenType.easeInCubic).setOnComplete(() =>
		{
			Push();
		});
	}

	void Update()
	{
		if (isMoving)
		{
			sprite.transform.localPosition = new Vector3(Mathf.Cos(rotation), Mathf.Sin(rotation)) * radius;
		}
	}

	public class PetalsCounter
	{
		public int Count = PetalsCount;
		public LevelModel.BallModel Model;

		public PetalsCounter(int pcount, LevelModel.BallModel model)
		{
			Count = pcount;
			Model = model;
		}

		public static int PetalsCount
		{
			get
			{
				if (Platformer.IsOptimizationNeeded())
				{
					return 3;
				}
				return 8;
			}
		}

		public bool Decrement()
		{
			Count--;
			if (Count <= 0)
			{
				MPGame.inst.AddFlower(Model, MPGame.MatchType.Match);
				return true;
			}
			return false;
		}
	}
}
