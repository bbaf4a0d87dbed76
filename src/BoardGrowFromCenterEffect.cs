/*
 * Animates the visual of each non-fixed ball between the board center and its place, staggering
 * each start by ring distance at 66 units per ring. Growing starts the inner balls first, and
 * shrinking starts the outer ones first.
 */
using UnityEngine;

public class BoardGrowFromCenterEffect : BoardGrowEffect
{
	public const float deltaTime = 0.5f;

	public const float delayTime = 0.5f;

	public static Vector3 initialScale = new Vector3(0.25f, 0.25f, 1f);

	public override LTDescr GrowBall(Ball target, Direction direction, float time, float delay)
	{
		if (target == board.fixedBall)
		{
			return null;
		}

		target.gameObject.SetActive(true);

		Vector3 to = target.Vision.transform.InverseTransformPoint(board.fixedBall.transform.position);
		Vector3 from = Vector3.zero;

		LeanTweenType easeScale = LeanTweenType.easeInBack;
		LeanTweenType easeMove = LeanTweenType.easeInExpo;

		if (direction == Direction.Grow)
		{
			from = target.Vision.transform.localScale;
			to = Vector3.zero;

			// A grow starts at the board center at quarter scale, then tweens back to the visual's
			// own scale and a zero local offset.
			target.Vision.transform.position = new Vector3(board.transform.position.x, board.transform.position.y, target.Vision.transform.position.z);

			target.Vision.transform.localScale = initialScale;

			easeScale = LeanTweenType.easeOutBack;
			easeMove = LeanTweenType.easeOutExpo;
		}

		// On a shrink the scale target stays zero and the move targets the fixed ball's position
		// in the visual's local space. The move tween is returned so the caller attaches
		// completion to it.
		LeanTween.scale(target.Vision.gameObject, from, time).setDelay(delay).setEase(easeScale);
		return LeanTween.moveLocal(target.Vision.gameObject, to, time).setDelay(delay).setEase(easeMove);
	}

	protected override void GrowProcess(Direction direction)
	{
		float maxRadius = 0;

		for (int i = 0; i < board.balls.Count; i++)
		{
			if (board.balls[i] == board.fixedBall)
			{
				continue;
			}

			float delta = 0;

			if (direction == Direction.Grow)
			{
				delta = (board.balls[i].model.position.magnitude / 66f);
			}
			else
			{
				delta = (board.balls[i].transform.localPosition.magnitude / 66f);
			}

			if (delta > maxRadius)
			{
				maxRadius = delta;
			}
		}

		for (int i = 0; i < board.balls.Count; i++)
		{
			var biter = board.balls[i];

			if (biter == board.fixedBall)
			{
				continue;
			}

			ballsToGrowOrShrink++;

			float circleLevel = 0;

			if (direction == Direction.Grow)
			{
				circleLevel = (board.balls[i].model.position.magnitude / 66f);
			}
			else
			{
				circleLevel = (board.balls[i].transform.localPosition.magnitude / 66f);
			}

			float timeOffset;

			// For example, with maxRadius 3 and a ball at ring 1 the offset is (3 - 1) / 3 =
			// 0.667, so a shrink waits 0.333 s and a grow uses 1 - 0.667 and waits 0.167 s. When
			// maxRadius is below one ring, every ball starts together.
			if (maxRadius < 1)
			{
				timeOffset = 0;
			}
			else
			{
				timeOffset = (maxRadius - circleLevel) / maxRadius;
			}

			if (direction == Direction.Grow)
			{
				timeOffset = 1 - timeOffset;
			}

			float delay = timeOffset * deltaTime;

			GrowBall(biter, direction, deltaTime, delay).setOnComplete(() => OnBallGrowEnd(direction, biter));
		}
	}
}
