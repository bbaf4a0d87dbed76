/*
 * A single-type special flower whose id follows the target range (9, with targets at 6–8). When
 * cleared toward a goal it pulses and drifts 200 units away from the board centre. It then either
 * flies to its goal counter or fades out. When dropped it is recorded as a drop match and plays
 * the separate sound once.
 */
using UnityEngine; 

public class SpecialFlowerBall : BoardActiveBall
{
	public static int TypesCount = 1;
	public static int StartId
	{
		get
		{
			return TargetBall.LastId;
		}
	}
	public static int LastId
	{
		get
		{
			return StartId + TypesCount;
		}
	}

	public static string GetSpriteName (int bid, bool defaultSprite = false)
	{
		// Only the "/0" suffix depends on the flag; bid is ignored.
		return "flower_special" + (defaultSprite ? "/0" : string.Empty);
	}

	public override void Init ()
	{
		base.Init ();
		name = "SpecialFlowerBall";
		id = StartId;
	}	

	public override void InitVision()
	{
		base.InitVision ();
		// Random.Range with int bounds excludes the upper one, so the variant is "/0" or "/1".
		SetSprite (GetSpriteName(id, false) + "/" + UnityEngine.Random.Range(0,2));
	}

	public override void FlyFromBoardImpl (bool isTarget)
	{
		if (isTarget) {
			MoveToTopLayer();
			
			Vector3 vDir = new Vector3(transform.position.x - board.transform.position.x, transform.position.y - board.transform.position.y, 0).normalized;

			LeanTween.scale (gameObject, new Vector3(1.1f, 1.1f, 1.1f), 0.5f);
			// The second scale tween waits for the first to finish, giving a 1.1 pulse that
			// returns to normal size after one second.
			LeanTween.scale (gameObject, Vector3.one, 0.5f).setDelay(0.5f);
			TargetCounter counter = MPGame.GameInterface.GetCounter (id);
			if (counter != null && counter.IsFlyTarget)
			{
				LeanTween.move (gameObject, transform.position + vDir * 200f, 1f)
					.setEase(LeanTweenType.easeOutQuad).setOnComplete(FlyToTarget);
			}
			else
			{
				FadeOut(1f);
				LeanTween.move (gameObject, transform.position + vDir * 200f, 1f)
					.setEase(LeanTweenType.easeOutQuad).setOnComplete(OnFlightCompleted);
			}
			if (isFirstTarget) {
				InstancesManager.AudioManager.PlaySoundInGroup ("Sounds", "flower_separate");
				isFirstTarget = false;
			}
		} else {
			base.FlyFromBoardImpl(isTarget);
			MPGame.inst.AddFlower (model, MPGame.MatchType.Drop);
            if (isFirstFly)
			{
				InstancesManager.AudioManager.PlaySoundInGroup ("Sounds", "flower_separate");
				isFirstFly = false;
			}
		}
	}

	void FlyToTarget()
	{
		StopRotation();
		// The counter is looked up again because this runs after the one-second drift.
		TargetCounter counter = MPGame.GameInterface.GetCounter (id);
		if (counter != null && counter.IsFlyTarget)
		{
			Vector3 targetLocalPos = GetTargetCounterPosition (counter);
			LeanTween.move (gameObject, targetLocalPos, 1f)
				.setEase(LeanTweenType.easeOutExpo).setOnComplete(OnFlightCompleted);

			FadeOut(1f);
		}
		else
		{
			OnFlightCompleted();
		}
	}

	public static bool IsSpecialBall (int id) 
	{
		return id >= StartId && id < StartId+TypesCount;
	}
}
