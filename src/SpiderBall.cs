/*
 * A spider that eats balls sent to it through ExecuteAction. Each eaten ball is pulled into its
 * mouth and destroyed, while bombs fire their bonus instead; the third ball kills the spider. Its
 * look moves from happy to warned to sick to dead by swapping Spine skins, driven by
 * eatenBallsCount and the end of the eating animation. Every ExecuteAction call opens a score
 * transaction, which OnEatingComplete, Die or FlyFromBoardImpl close. isEating and executing track
 * which eat is still playing.
 */
using UnityEngine;
using Spine;

public class SpiderBall : BoardActiveBall 
{
	protected Spine.Unity.SkeletonAnimation skeleton;

	protected int eatenBallsCount = 0;
	protected bool executing = false;
	protected bool isEating = false;

	public static int TypesCount = 1;
	public static int StartId
	{
		get
		{
			return MushroomBall.LastId;
		}
	}
	
	public static int LastId
	{
		get
		{
			return StartId + TypesCount;
		}
	}

	public override void Init ()
	{
		base.Init ();
		name = "SpiderBall";
		if (GetComponent<Collider2D>() != null)
		{
			CircleCollider2D collider = GetComponent<Collider2D>() as CircleCollider2D;
			// The hit area is 35% wider than the authored circle.
			collider.radius *= 1.35f;
		}
		
		id = StartId;
		isAction = true;
	}

	public override void InitVision ()
	{
		base.InitVision ();

		skeleton = Vision.GetComponent<Spine.Unity.SkeletonAnimation>();

		skeleton.AddSkin("spider_happy_body");
		skeleton.AddSkin("spider_happy_mouth");
		skeleton.AddSkin("spider_eyes");

		skeleton.state.Complete += new Spine.AnimationState.TrackEntryDelegate(OnEatingComplete);
		// Starting paused and unpausing after a random delay of up to a second keeps spiders from
		// animating in step.
		skeleton.paused = true;

		Invoke ("Unpause", Randomizer.GetRandValue (0f, 1f));
		if (Lock == LockType.Dandelion)
		{
			skeleton.skeleton.A = 0f;
		}
	}

	void Unpause()
	{
		skeleton.paused = false;
	}

	public override void Unlock ()
	{
		// Read before base.Unlock so the check uses the lock the spider had.
		LockType prevType = Lock;
		base.Unlock ();
		if (prevType == LockType.Dandelion) {
			Tweeners.TweenSkeletonAlpha (skeleton, 1f, 0.25f);
		}
	}

	public override bool ExecuteAction (Ball source)
	{
		// Set while the third eat is in progress, since case 2 leaves it true until Die; later
		// balls still open a transaction and are reported as handled without being eaten.
		if (executing)
		{
			MPGame.inst.StartScoreTransaction();
			return true;
		}
		
		executing = true;
		MPGame.inst.StartScoreTransaction();
		
		skeleton.skeleton.SetSkin(skeleton.initialSkinName);
		skeleton.skeleton.SetToSetupPose();
		
		// A previous eat is still playing and the new eating animation replaces it, so its
		// transaction is closed here.
		if (isEating)
		{
			MPGame.inst.EndScoreTransaction();
		}
		skeleton.state.SetAnimation (0, "eating", false);
		isEating = true;
		
		// The count is read before the increment below. The first ball keeps the happy body and
		// the second shows the warn body. The third shows the sick body and queues no waiting
		// loop.
		switch (eatenBallsCount)
		{
		case 0:
			skeleton.AddSkin("spider_happy_body");
			skeleton.state.AddAnimation(0, "waiting", true, 0f);
			executing = false;
			break;
		case 1:
			skeleton.AddSkin("spider_warn_body");
			skeleton.state.AddAnimation(0, "waiting", true, 0f);
			executing = false;
			break;
		case 2:
			skeleton.AddSkin("spider_sick_body");
			break;
		}
		skeleton.AddSkin("spider_eating_mouth");
		skeleton.AddSkin("spider_eyes");
		
		source.DismountFromBoard(false, true);
		source.DestroyPhysics(true);
		if (source.Vision.VisionShadow != null)
		{
			source.Vision.VisionShadow.IsEnabled = false;
		}
		if (source is FlowerBall)
		{
			(source as FlowerBall).DetachTail();
		}

		Vector3 vDir = (source.transform.position - Vision.transform.position).Z(0);
		// Lunges a third of the way toward the source in 0.15 s: for a ball 90 units away the
		// vision moves 30 units, then OnCatch runs with that ball.
		LeanTween.move (Vision.gameObject, Vision.transform.position + vDir.normalized * vDir.magnitude / 3f, 0.15f)
			.setEase(LeanTweenType.easeOutBack).setOnCompleteParam(source).setOnComplete(OnCatch);
		
		eatenBallsCount++;

		InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "spider_eat");
		return true;
	}

	void OnCatch(object param)
	{
		Ball source = param as Ball;

		// The swallow lasts exactly as long as the eating animation.
		float time = skeleton.state.Data.SkeletonData.FindAnimation("eating").Duration;
		
		source.transform.parent = this.transform;
		// Parented to the spider and pushed to z -2 relative to it, then shrunk, spun and faded
		// while it moves to the mouth at (0, -7).
		source.transform.localPosition = source.transform.localPosition.Z(-2);
		MoveVisionToOrgPos (0.15f);
		
		LeanTween.moveLocal(source.gameObject, new Vector3(0, -7, -2), time);
		source.AnimateScale (0.2f, time);
		
		LeanTween.rotateAroundLocal (source.gameObject, Vector3.forward, 360, time).setLoopClamp();
		source.FadeOut (time).setEase (LeanTweenType.easeInExpo).setOnComplete (()=>
			{
			if (source is Bomb)
			{
				(source as Bomb).ExecuteBonus(this);
			}
			else
			{
				source.Destroy();
				MPGame.inst.NeutralMatch();
			}
		});
	}

	void OnEatingComplete(TrackEntry trackEntry)
	{
		// Other animations, such as waiting and dying, also end here and are ignored.
		if (trackEntry.Animation.Name != "eating")
		{
			return;
		}
		isEating = false;
		skeleton.skeleton.SetSkin(skeleton.initialSkinName);
		skeleton.skeleton.SetToSetupPose();
		switch (eatenBallsCount)
		{
		case 1:
			skeleton.AddSkin("spider_warn_body");
			skeleton.AddSkin("spider_warn_mouth");
			skeleton.AddSkin("spider_eyes");
			break;
		case 2:
			skeleton.AddSkin("spider_sick_body");
			skeleton.AddSkin("spider_sick_mouth");
			skeleton.AddSkin("spider_eyes");
			break;
		// The third ball kills the spider, and Die decides what follows.
		case 3:
			skeleton.AddSkin("spider_sick_body");
			skeleton.AddSkin("spider_dead_face");
			skeleton.state.SetAnimation(0, "dying", false);
			Die();
			return;
		}

		MPGame.inst.EndScoreTransaction();
	}

	void Die()
	{
		bool isFlowerGoal = MPGame.inst.IsFlowerGoal(id);

		DismountFromBoard (true, true);
		if (isFlowerGoal)
		{
			FlyFromBoard();
			MPGame.inst.EndScoreTransaction();
		}
		else
		{
			FlyDown();
			InstancesManager.AudioManager.PlaySoundInGroup ("Sounds", "spider_die");
		}
		// Lets the board re-check which pieces are still mounted once the spider leaves.
		board.CheckObjectsMount();

		executing = false;
	}

	/// <summary>
	/// Left empty, so ordinary matching does not remove the spider.
	/// </summary>
	public override void Match (float delay = 0)
	{
	}

	public override void FlyFromBoardImpl (bool isTarget)
	{
		if (isEating)
		{
			MPGame.inst.EndScoreTransaction();
		}
		skeleton.skeleton.SetSkin(skeleton.initialSkinName);
		skeleton.skeleton.SetToSetupPose();
		skeleton.AddSkin("spider_sick_body");
		skeleton.AddSkin("spider_dead_face");
		skeleton.state.SetAnimation(0, "dying", false);

		if (isTarget) {
			MoveToTopLayer();

			LeanTween.cancel(gameObject);
			LeanTween.scale (gameObject, Vector3.one * 2, 0.5f);

			FlyToTarget();
		} else {
			cachedTransform.parent = SceneLayer.transform;
			FlyDown();
		}
	}

	void FlyToTarget()
	{
		StopRotation();
 		TargetCounter counter = MPGame.GameInterface.GetCounter (id);
		if (counter != null)
		{
			if (counter.IsFlyTarget)
			{
				Vector3 targetLocalPos = GetTargetCounterPosition (counter);
				skeleton.transform.parent = this.transform.parent;
				
				TargetBall.FlyByPath (skeleton.gameObject, board.transform.position, targetLocalPos, 1.5f)
					.setEase(LeanTweenType.easeInQuad).setOnComplete(OnFlightCompleted);

				Tweeners.TweenSkeletonAlpha (skeleton, 0f, 0.25f).setDelay (1.25f);
			}
			else
			{
				FlyDown(true);
			}
		}																
	}
	
	void FlyDown(bool moveVision = false)
	{
		GameObject go = moveVision ? skeleton.gameObject : gameObject;
		
		// Falls 800 units over 1–1.5 s after a 0.2–0.3 s delay, spinning once every two seconds.
		float time = 1f + Randomizer.GetRandValue(0f, 0.5f);
		float delay = 0.2f + Randomizer.GetRandValue(0f, 0.1f);
		go.transform.localPosition = go.transform.localPosition.Z (go.transform.localPosition.z - 2);
		LeanTween.rotateAroundLocal (go.gameObject, Vector3.forward, 360.0f, 2.0f)
			.setDelay(delay).setLoopClamp();
		LeanTween.moveLocalY(go.gameObject, transform.localPosition.y - 800, time)
			.setDelay(delay).setEase(LeanTweenType.easeInSine)
			.setOnComplete(OnFlightCompleted);
	}

	protected override void OnFlightCompleted ()
	{
		base.OnFlightCompleted ();
		Destroy (skeleton.gameObject);
	}

	public override void MakePixelPerfect()
	{
		Vision.transform.localPosition = Vector3.zero;
		// Recentres the vision on the ball and rounds its world position.
		Vision.transform.position = Vision.transform.position.Round(false);
	}

	public static bool IsSpiderBall (int id) 
	{
		return id == StartId;
	}

	public static string GetSpriteName (int bid, bool defaultSprite = false)
	{
		return "TargetSpider";
	}
}
