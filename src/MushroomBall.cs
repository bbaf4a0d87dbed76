/*
 * Mushroom board pieces of four types, whose ids follow the special flower range: with targets at
 * 6–8 and the special flower at 9, mushroom ids run 10 to 13. Each has a separate sprite that
 * squashes on a self-repeating timer. When the ball is cleared toward a goal, that sprite detaches
 * and flies to the goal counter while the body fades. Dropped mushrooms are recorded as drop
 * matches instead.
 */
using UnityEngine;
using System.Collections;

public class MushroomBall : BoardActiveBall
{
	public tk2dSprite mushroomSprite;

	[System.NonSerialized]
	public int MushroomID;

	public static int TypesCount = 4;
	public static int StartId
	{
		get
		{
			return SpecialFlowerBall.LastId;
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
		// Id 10 gives "Mushroom_1" and id 13 gives "Mushroom_4"; defaultSprite is ignored.
		return "Mushroom_" + (bid - StartId + 1);
	}

	public override void Init ()
	{
		// The id is set before base.Init, so anything base.Init reads already sees the mushroom
		// id.
		id = StartId + MushroomID;
		base.Init ();
		name = "MushroomBall_" + MushroomID;
	}

	public override void InitVision()
	{
		base.InitVision ();

		mushroomSprite.SetSprite (GetSpriteName (id));
		
		AnimateRubber ();
		StartCoroutine(SetRandomFrame());
	}

	private IEnumerator SetRandomFrame()
	{
		// Waits until the end of the current frame before picking a random start frame, so
		// mushrooms do not animate in step.
		yield return new WaitForEndOfFrame ();
		tk2dSpriteAnimator animator = Vision.GetComponent<tk2dSpriteAnimator>();
		animator.PlayFromFrame(Randomizer.GetRandValue(0, animator.DefaultClip.frames.Length-5));
	}

	public void AnimateRubber()
	{
		LeanTween.scale (mushroomSprite.gameObject, new Vector3(1.2f, 0.9f, 1.0f), Randomizer.GetRandValue(0.2f, 0.5f))
			.setLoopPingPong().setRepeat(6).setEase(LeanTweenType.easeInOutSine);

		// Reschedules itself, so the squash loop recurs every 10–25 seconds for as long as the
		// object lives.
		Invoke ("AnimateRubber", Randomizer.GetRandValue(10f, 25f));
	}

	public override void FlyFromBoardImpl (bool isTarget)
	{
		if (isTarget) {
			MoveToTopLayer ();

			LeanTween.cancel(gameObject);
			
			// Reparenting the sprite out of the ball lets it fly on its own while the ball body
			// fades and doubles in size.
			mushroomSprite.transform.parent = transform.parent;

			Vision.AnimateAlpha(0, 0.5f);

			LeanTween.scale (gameObject, Vector3.one * 2, 0.5f);

			FlyToTarget();
			
			if (isFirstTarget) {
				InstancesManager.AudioManager.PlaySoundInGroup ("Sounds", "flower_separate");
				isFirstTarget = false;
			}
		} else {
			base.FlyFromBoardImpl(isTarget);
			MPGame.inst.AddFlower (model, MPGame.MatchType.Drop);
		}
	}

	void FlyToTarget()
	{
		StopRotation ();
			
 		TargetCounter counter = MPGame.GameInterface.GetCounter (id);
		// When no counter exists for this id, no flight starts.
		if (counter != null)
		{
			if (counter.IsFlyTarget)
			{
				Vector3 targetLocalPos = GetTargetCounterPosition (counter);

				TargetBall.FlyByPath (mushroomSprite.gameObject, board.transform.position, targetLocalPos, 1.5f)
					.setEase(LeanTweenType.easeInQuad).setOnComplete(OnFlightCompleted);
			}
			else
			{
				Vector3 vDir = new Vector3(mushroomSprite.transform.position.x - board.transform.position.x, mushroomSprite.transform.position.y - board.transform.position.y, 0).normalized;

				LeanTween.move(mushroomSprite.gameObject, mushroomSprite.transform.position + vDir * 500f, 2.5f)
					.setEase(LeanTweenType.easeOutExpo).setOnComplete(OnFlightCompleted);
			}
		}
	}

	protected override void OnFlightCompleted()
	{
		base.OnFlightCompleted ();

		Tweeners.TweenSpriteAlpha (mushroomSprite, 0, 1f).setOnComplete(()=> {Destroy (mushroomSprite.gameObject);});
	}

	public static bool IsMushroomBall (int id) 
	{
		return id >= StartId && id < StartId+TypesCount;
	}
}
