/*
 * Shows and hides a board by fading the visual of each non-fixed ball, and counts every fade it
 * starts so the base class can finish when the last one completes.
 */
using UnityEngine;

public class BoardAlphaAppearEffect : BoardGrowEffect
{
	private const float time = 0.5f;

	public override LTDescr GrowBall(Ball target, Direction direction, float growTime, float delay)
	{
		if (target == board.fixedBall)
		{
			return null;
		}

		target.gameObject.SetActive(true);
		target.Vision.gameObject.ZeroAlpha();

		LTDescr result;
		if (direction == Direction.Grow)
		{
			result = target.FadeIn(growTime);
		}
		else
		{
			// A shrink starts from full opacity after the zero-alpha reset above.
			target.Vision.Alpha = 1f;
			result = target.FadeOut(growTime);
		}

		return result;
	}

	protected override void GrowProcess(Direction direction)
	{
		for (int i = 0; i < board.balls.Count; i++)
		{
			var biter = board.balls[i];

			if (biter == board.fixedBall)
			{
				continue;
			}

			LTDescr animation = GrowBall(biter, direction, time, 0);

			if (animation != null)
			{
				ballsToGrowOrShrink++;
				animation.setOnComplete(()=>OnBallGrowEnd(direction, biter));
			}
		}
	}
}
