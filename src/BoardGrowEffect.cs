/*
 * Base for board appear and disappear animations. Grow ignores calls while an animation is running
 * and lets the subclass start per-ball tweens, each of which raises ballsToGrowOrShrink. Each
 * tween's completion lowers the counter, and when it reaches zero OnGrowEnd runs. The resources
 * Grow acquires from the battery manager are released in OnGrowEnd, which on a shrink also hides
 * the fixed ball and then raises the appeared or disappeared event.
 */
using System;
using UnityEngine;

public abstract class BoardGrowEffect : MonoBehaviourEx
{
	public enum Direction
	{
		Grow,
		Shrink
	}

	protected Board board;

	protected bool isTransforming;

	protected int ballsToGrowOrShrink;

	public int Order = 0;

	public event Action<Direction> OnBoardAnimationStarted;

	public event Action<Board> OnBoardAppeared;

	public event Action<Board> OnBoardDisappeared;

	public abstract LTDescr GrowBall(Ball target, Direction direction, float time, float delay);

	protected abstract void GrowProcess(Direction direction);

	protected override void Awake()
	{
		base.Awake();

		board = GetComponent<Board>();
	}

	public virtual void InitBallForGrow(Ball ball)
	{
		// Balls start hidden, and GrowBall activates them again.
		ball.gameObject.SetActive(false);
	}

	public virtual void InitForGrow()
	{
		for (int i = 0; i < board.balls.Count; i++)
		{
			if (board.balls[i] == board.fixedBall)
			{
				continue;
			}

			InitBallForGrow(board.balls[i]);
		}
	}

	public void Grow(Direction direction)
	{
		if (isTransforming)
		{
			return;
		}

		isTransforming = true;

		InstancesManager.BatteryManager.AcquireResources();

		ballsToGrowOrShrink = 0;

		GrowProcess(direction);

		// When nothing was animated the end runs at once. Otherwise it waits for the last
		// OnBallGrowEnd.
		if (ballsToGrowOrShrink == 0)
		{
			OnGrowEnd(direction);
		}
		else
		{
			InstancesManager.AudioManager.PlaySoundInGroup("Sounds", direction == Direction.Grow ? "flower_grow" : "leaves_whoosh");
		}

		if (OnBoardAnimationStarted != null)
		{
			OnBoardAnimationStarted(direction);
		}
	}

	protected void OnBallGrowEnd(Direction direction, Ball ball)
	{
		if (direction == Direction.Shrink)
		{
			ball.Destroy();
		}

		ball.SetOnInitialPosition();
		ball.MakePixelPerfect();

		ballsToGrowOrShrink--;

		if (ballsToGrowOrShrink == 0)
		{
			OnGrowEnd(direction);
		}
	}

	protected void OnGrowEnd(Direction direction)
	{
		if (direction == Direction.Shrink)
		{
			board.HideFixedBall();
		}

		InstancesManager.BatteryManager.ReleaseResources();

		isTransforming = false;

		Action<Board> method = (direction == Direction.Grow ? OnBoardAppeared : OnBoardDisappeared);

		if (method != null)
		{
			method(board);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		OnBoardAppeared = null;
		OnBoardDisappeared = null;
		OnBoardAnimationStarted = null;
	}
}
